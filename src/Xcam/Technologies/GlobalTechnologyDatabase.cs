namespace Xcam.Technologies
{
    using Common;
    using Logger = Xcam.Utils.Logger;
    using TupleComparer = Xcam.Utils.TupleComparer;
    using Util = Xcam.Utils.Util;
    using XmlHelper = Xcam.Utils.XmlHelper;

    /// <summary>
    /// A global database containing technology representations for Xcam.  Each Technology
    /// has a list of year-specific implementations.  The Technology class is Containable
    /// so that it can be used as a list item in an XMLContainer  
    /// </summary>
    /// <remarks>
    /// The internal dictionary is a sorted dictionary with a key that is a tuple of (sectorName,subsectorName).
    /// Each item in the dictionary is a list of containers, each representing one technology at one place in time.
    /// </remarks>
    public class GlobalTechnologyDatabase : Xcam.Utils.IRoundTrippable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GlobalTechnologyDatabase()
        {
            // Keys are (sector, subsector) pairs ordered by TupleComparer.
            mTechnologyList = new System.Collections.Generic.SortedDictionary
        <System.Tuple<string,string>, System.Collections.Generic.List<ITechnologyContainer>>(new Xcam.Utils.TupleComparer());
        }

        // part of IRoundTrippable

        /// <summary>
        /// XML name for technology database
        /// </summary>
        public static string XmlNameStatic
        {
            get
            {
                return "global-technology-database";
            }
        }

        /// <summary>
        /// Parse in the technologies.  Each technology parsed is added to the database
        /// and surrounding information (sector and subsector), is stored as attributes 
        /// of the technology.
        /// </summary>
        public virtual void ParseXml(System.Xml.XmlNode aNode)
        {
            foreach (System.Xml.XmlNode curr in aNode.ChildNodes)
            {
                if (curr.Name == "location-info")
                {
                    string sectorName = XmlHelper.GetAttr<string>(curr, "sector-name");
                    string subsectorName = XmlHelper.GetAttr<string>(curr, "subsector-name");

                    // A location-info missing either name is logged, and all the technologies
                    // inside it are skipped. Parsing then continues with the next element.
                    if (string.IsNullOrEmpty(sectorName))
                    {
                        string error = string.Format("Missing sector-name attribute while parsing location-info in {0}", XmlNameStatic);
                        Logger.Default.Log(Logger.Level.Error, error);
                    }
                    else if (string.IsNullOrEmpty(subsectorName))
                    {
                        string error = string.Format("Missing subsector-name attribute while parsing location-info in {0}", XmlNameStatic);
                        Logger.Default.Log(Logger.Level.Error, error);
                    }
                    else
                    {
                        // Iterate through all technology nodes
                        foreach (System.Xml.XmlNode techNode in curr.ChildNodes)
                        {
                            // Make sure the element contains technologies.
                            if (!TechnologyContainer.HasTechnologyType(techNode.Name))
                            {
                                XmlHelper.ProcessUnknownNode(this, techNode.Name);
                                continue;
                            }

                            // The list for a pair is created only when a technology node is found,
                            // so a location-info with none adds no entry. Repeated location-info
                            // blocks for the same pair share one list.
                            var sectorSubsectorInfo = System.Tuple.Create(sectorName, subsectorName);

                            System.Collections.Generic.List<ITechnologyContainer> techList;
                            if (mTechnologyList.ContainsKey(sectorSubsectorInfo))
                            {
                                techList = mTechnologyList[sectorSubsectorInfo];
                            }
                            else
                            {
                                techList = new System.Collections.Generic.List<ITechnologyContainer>();
                                mTechnologyList.Add(sectorSubsectorInfo, techList);
                            }
                            // The "name" attribute identifies each container within the list for
                            // the pair.
                            Xcam.Utils.XmlHelper.ParseContainerNode<ITechnologyContainer>(techNode, techList, new TechnologyContainer(), "name");
                        } // end foreach
                    } // end if all good
                }
                else
                {
                    XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            } // end foreach
        }

        #region Private Member variables

        private System.Collections.Generic.SortedDictionary
        <System.Tuple<string,string>, System.Collections.Generic.List<ITechnologyContainer>> mTechnologyList;

        #endregion


        internal ITechnologyContainer GetTechnology(string sectorName, string subsectorName, string techName)
        {
            // Building sectors use the technologies of the standard building sector.
            if (Common.XcamSectorUtil.IsBuildingSector(sectorName))
            {
                // Building sectors are looked up under their standard building sector, so the
                // error message below reports the mapped sector name.
                sectorName = Common.XcamSectorUtil.GetStdBuildingSector(sectorName);
            }

            var sectorSubsectorName = System.Tuple.Create(sectorName, subsectorName);
            if (mTechnologyList.ContainsKey(sectorSubsectorName))
            {
                foreach (var technologyContainer in mTechnologyList[sectorSubsectorName])
                {
                    // Names must match exactly, case included. The first match in parse order is
                    // returned.
                    if (technologyContainer.Name == techName)
                    {
                        return technologyContainer;
                    }
                }
            }

            // If we have got to this point, we did not find one.
            string error = string.Format("Could not find global technology for sector: {0}, subsector: {1}, technology: {2}",
                   sectorName, subsectorName, techName);
            Logger.Default.Log(Logger.Level.Error, error);
            // Callers get null on a miss, after the error has been logged.
            return null;
        }
    }
}
