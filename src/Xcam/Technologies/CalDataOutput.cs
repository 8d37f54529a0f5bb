namespace Xcam.Technologies
{
    using Demographics = Xcam.Demographics;
    using Util = Xcam.Utils.Util;
    using Xcam;
    using System.Xml;

    /// <summary>
    /// Class designed to handle the output of calibrated values.
    /// </summary>
    /// <seealso cref="Xcam.Utils.XmlHelper" />
    public class CalDataOutput : Xcam.Technologies.ICalData
    {
        /// <summary>
        /// Stays 0 unless a calOutputValue element is parsed or SetCalOutput is called.
        /// </summary>
        private double mCalOutputValue;

        /// <summary>
        /// Called to parse all the incoming XML for this object.
        /// </summary>
        /// <param name="aNode"> node containing information to parse
        /// </param>
        public virtual void ParseXml(System.Xml.XmlNode aNode)
        {
            foreach (XmlNode curr in aNode.ChildNodes)
            {
                // If calOutputValue appears more than once, the last one parsed wins.
                if (curr.Name == "calOutputValue")
                {
                    mCalOutputValue = Xcam.Utils.XmlHelper.GetValue<double>(curr);
                }
                else
                {
                    // Any other child element goes to the unknown-node handler instead of failing
                    // the parse.
                    Xcam.Utils.XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            }
        }

        public double CalOutput
        {
            get { return mCalOutputValue; }
        }

        /// <summary>
        /// Finish the initialization; nothing to do.
        /// </summary>
        internal virtual void CompleteInit()
        {
        }

        /// <summary>
        /// Do any initializations / calculations that are only done once per period.
        /// </summary>
        /// <param name="demographic"> Demographics object which contains population information.
        /// </param>
        /// <param name="period"> Model period
        /// </param>
        /// <seealso cref="Xcam.Demographics.Demographic" />
        internal virtual void InitCalc(Demographics.Demographic demographic, int period)
        {
        }

        /// <summary>
        /// Sets the calibrated value
        /// </summary>
        /// <param name="cal"> the calibrated value
        /// </param>
        internal void SetCalOutput(double cal)
        {
            // Overwrites any value read from XML.
            mCalOutputValue = cal;
        }

        public static string XmlNameStatic
        {
            get
            {
                return "CalDataOutput";
            }
        }
    }
}
