/*
 * Keeps every vintage of one named technology, keyed by vintage year, and maps each model period
 * to the vintage built in that period. ParseXml creates vintages or parses into existing ones, and
 * it also collects share and share-weight interpolation rules and the available-year bounds.
 * CompleteInit must run next: it drops vintages outside the bounds, fills each missing model
 * period by cloning or interpolating neighbouring vintages, and finishes every vintage. InitCalc
 * runs once per period; in the first period after calibration it also interpolates share weights
 * and shares. The output, energy and emission queries add up the vintages still operating in a
 * period, walking back no further than the final calibration period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Emissions;
using Xcam.Functions;
using Xcam.LandAllocators;
using Xcam.Utils;
using Xcam.Sectors;
using Xcam.Demographics;
using Xcam.Markets;

namespace Xcam.Technologies
{
    public class TechnologyContainer : ITechnologyContainer
    {
        private string _name;
        private Marketplace _marketplace;
        /// <summary>
        /// A value of -1 means no bound was given, and every check against these two years first
        /// tests for -1. Both are read from the initial-available-year and final-available-year
        /// elements.
        /// </summary>
        private int _initialAvailableYear = -1;
        private int _finalAvailableYear = -1;

        /// <summary>
        /// Rules are applied in list order, and a share-weight rule node with a true delete
        /// attribute empties this list.
        /// </summary>
        private List<InterpolationRule> _shareWeightInterpRules = new List<InterpolationRule>();
        /// <summary>
        /// A SortedDictionary keeps vintages in ascending year order, which InterpolateVintage
        /// relies on when scanning by index and Accept relies on when it stops early.
        /// </summary>
        private SortedDictionary<int, ITechnology> _vintages = new SortedDictionary<int, ITechnology>();
        private List<InterpolationRule> _shareInterpRules = new List<InterpolationRule>();
        /// <summary>
        /// After CompleteInit each period holds the vintage whose year is that period's year, an
        /// interpolated one, or EmptyTechnology when the year lies outside the available range.
        /// </summary>
        private PeriodVector<ITechnology> _vintagesByPeriod = new PeriodVector<ITechnology>();
        /// <summary>
        /// Years created by InterpolateVintage, used by InterpolateShareWeights to find runs of
        /// interpolated periods that have no parsed share weight.
        /// </summary>
        private List<int> _interpolatedTechYears = new List<int>();

        public TechnologyContainer()
        {
        }

        /// <summary>
        /// The name is set here because CreateVintage passes _name to every new vintage; the
        /// parameterless constructor leaves it null until ParseXml reads it.
        /// </summary>
        public TechnologyContainer(string name)
        {
            _name = name;
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public override string ToString()
        {
            return GetType().Name + ": " + _name;
        }

        /// <summary>
        /// Tells whether an XML element name is one of the technology element names listed here.
        /// </summary>
        public static bool HasTechnologyType(string nodeName)
        {
            return (nodeName == DefaultTechnology.XmlNameStatic ||
                nodeName == IntermittentTechnology.XmlNameStatic ||
                nodeName == TranTechnology.XmlNameStatic ||
                nodeName == AgProductionTechnology.XmlNameStatic ||
                nodeName == AgProductionTechnology.XmlNameStatic ||
                nodeName == PassThroughTechnology.XmlNameStatic ||
                nodeName == UnmanagedLandTechnology.XmlNameStatic);
        }

        public virtual void ParseXml(XmlNode techNode)
        {
            string techType = techNode.Name;
            // A stub node has no type of its own, so it takes the type of the earliest vintage
            // already parsed. That requires at least one earlier parse, which the assert checks.
            if (techType == StubTechnologyContainer.XmlNameStatic)
            {
                Util.Assert(_vintages.Count > 0);
                techType = _vintages.Values.ElementAt(0).XmlName;
            }

            // The name is read before the children are looped over so that vintages created below
            // are constructed with it.
            _name = XmlHelper.GetAttr<string>(techNode, "name");
            foreach (XmlNode aNode in techNode.ChildNodes)
            {
                if (aNode.Name == Technology.XmlVintageName)
                {
                    CreateAndParseVintage(aNode, techType);
                }
                else if (aNode.Name == InterpolationRule.XmlNameStatic)
                {
                    // Interpolation rules with any other apply-to value fall through both branches
                    // and are ignored.
                    if (XmlHelper.GetAttr<string>(aNode, "apply-to") == "share-weight")
                    {
                        if (XmlHelper.IsAttrTrue(aNode, "delete"))
                        {
                            // Clearing drops every share-weight rule collected so far, including
                            // those from earlier parses of this container. The delete node itself
                            // adds no rule.
                            _shareWeightInterpRules.Clear();
                        }
                        else
                        {
                            InterpolationRule rule = new InterpolationRule();
                            rule.ParseXml(aNode);
                            _shareWeightInterpRules.Add(rule);
                        }
                    }
                    else if (XmlHelper.GetAttr<string>(aNode, "apply-to") == "share")
                    {
                        var rule = new InterpolationRule();
                        rule.ParseXml(aNode);
                        _shareInterpRules.Add(rule);
                    }
                }
                else if (aNode.Name == "initial-available-year")
                {
                    _initialAvailableYear = XmlHelper.GetValue<int>(aNode);
                }
                else if (aNode.Name == "final-available-year")
                {
                    _finalAvailableYear = XmlHelper.GetValue<int>(aNode);
                }
                else 
                {
                    // Any child not matched above is handed to ProcessUnknownNode rather than
                    // failing here.
                    XmlHelper.ProcessUnknownNode(this, aNode.Name);
                }
            }
        }

        /// <summary>
        /// A year already present reuses the existing vintage object. A later parse (such as a stub
        /// node or InterpolateAndParse) therefore overlays its values on that vintage instead of
        /// replacing it.
        /// </summary>
        private void CreateAndParseVintage(XmlNode node, string techType)
        {
            // the "year" attribute is somewhat of a misnomer - we can think of it more as a "vintage tag". it is
            // also used to describe when a particular technology is expected to retire.
            int techYear = XmlHelper.GetAttr<int>(node, "year"); // the year construct of operation of this vintage or tech

            ITechnology vintage;
            if (!_vintages.ContainsKey(techYear))
            {
                vintage = CreateVintage(techType, techYear);
                _vintages[techYear] = vintage;
            }
            else
            {
                vintage = _vintages[techYear];
            }

            vintage.ParseXml(node);
        }

        /// <summary>
        /// Maps an element name to a concrete technology class and constructs it with this
        /// container's name and the vintage year. Names not handled here throw
        /// ApplicationException.
        /// </summary>
        private ITechnology CreateVintage(string techType, int techYear)
        {
            ITechnology vintage;
            if (techType == DefaultTechnology.XmlNameStatic)
            {
                vintage = new DefaultTechnology(_name, techYear);
            }
            else if (techType == IntermittentTechnology.XmlNameStatic)
            {
                vintage = new IntermittentTechnology(_name, techYear);
            }
            else if (techType == TranTechnology.XmlNameStatic)
            {
                vintage = new TranTechnology(_name, techYear);
            }
            else if (techType == AgProductionTechnology.XmlNameStatic)
            {
                vintage = new AgProductionTechnology(_name, techYear);
            }
            else if (techType == PassThroughTechnology.XmlNameStatic)
            {
                vintage = new PassThroughTechnology(_name, techYear);
            }
            else if (techType == UnmanagedLandTechnology.XmlNameStatic)
            {
                vintage = new UnmanagedLandTechnology(_name, techYear);
            }
            else if (techType == ResourceReserveTechnology.XmlNameStatic)
            {
                vintage = new ResourceReserveTechnology(_name, techYear);
            }
            else
            {
                throw new ApplicationException(string.Format("TechnologyContainer.CreateAndParseVintage:unknown techtype: {0}", techType));
            }
            return vintage;
        }

        /// <summary>
        /// The steps must run in this order: prune vintages by the available range, build the
        /// period map, interpolate the gaps, then finish all vintages. This lets interpolated
        /// vintages also receive CompleteInit.
        /// </summary>
        public virtual void CompleteInit(string regionName, string sectorName, string subsectorName, Info subsectorInfo, LandAllocator landAllocator, Marketplace marketplace)
        {
            _marketplace = marketplace;

            // Go through each in initial,final avail range or vintage key and add or remove them
            List<int> vintagesToDelete = new List<int>();
            foreach (var kvp in _vintages)
            {
                int techYear = kvp.Key;
                // A vintage before the initial year is added to the delete list and is not mapped
                // to a period.
                if (_initialAvailableYear != -1 && techYear < _initialAvailableYear)
                {
                    string txt = String.Format("Removing technology {0} vintage {1} since it is before the intial year {2}", _name, techYear, _initialAvailableYear);
                    Logger.Default.Log(Logger.Level.Debug, txt);
                    vintagesToDelete.Add(techYear);
                }
                else if (_finalAvailableYear != -1 && techYear > _finalAvailableYear)
                {
                    string txt = String.Format("Removing technology {0} vintage {1} since it is after the final investment year {2}", _name, techYear, _finalAvailableYear);
                    Logger.Default.Log(Logger.Level.Debug, txt);
                    vintagesToDelete.Add(techYear);
                }
                else if (Modeltime.Instance.IsModelYear(techYear))
                {
                    _vintagesByPeriod[Modeltime.Instance.YearToPeriod(techYear)] = kvp.Value;
                }
            }

            // remove any vintages that are not needed
            foreach (int year in vintagesToDelete)
            {
                // Deletion waits until the loop is done, because removing from a SortedDictionary
                // while enumerating it throws InvalidOperationException.
                _vintages.Remove(year);
            }

            // generate the interpolated vintages
            for (int period = 0; period < _vintagesByPeriod.Length; period++)
            {
                int year = Modeltime.Instance.PeriodToYear(period);
                // Periods outside the available range get the EmptyTechnology placeholder, so the
                // period map holds no null there. Later code compares against this placeholder to
                // skip such periods.
                if (_initialAvailableYear != -1 && year < _initialAvailableYear
                    || _finalAvailableYear != -1 && year > _finalAvailableYear)
                {
                    _vintagesByPeriod[period] = EmptyTechnology.Instance;
                }
                else if (_vintagesByPeriod[period] == null)
                {
                    // The base period must come from input, because here a missing base-period
                    // vintage is fatal rather than interpolated.
                    if (period == 0)
                    {
                        throw new ApplicationException("Missing a necessary technology in the base year.\n"
                                + string.Format("Region: {0}, Sector: {1}, Subsector: {2}, Technology: {3}", regionName, sectorName, subsectorName, _name));
                    }
                    // Passing false lets a year earlier than every vintage fall back to the first
                    // vintage instead of failing.
                    InterpolateVintage(year, false);
                }
            }

            // This loop covers every remaining vintage, including interpolated ones and those in
            // non-model years.
            foreach (ITechnology tech in _vintages.Values)
            {
                tech.CompleteInit(regionName, sectorName, subsectorName, subsectorInfo, landAllocator, marketplace);
            }
        }

        /// <summary>
        /// Builds a vintage for year by cloning the nearest vintage at or before it and
        /// interpolating toward the next one. Trace with vintages 2005, 2020 and 2035: year 2010
        /// clones 2005 and interpolates with 2020. Year 2040 reaches the last index with 2035 not
        /// above 2040, so it clones 2035 with no interpolation. Year 2000 gives prevIndex -1, which
        /// is reset to 0 unless mustUsePrev is set. With no vintages at all, tech stays null and
        /// the method throws.
        /// </summary>
        private void InterpolateVintage(int year, bool mustUsePrev)
        {
            // The year must be new, since the Add further down throws on a duplicate key.
            Util.Assert(!_vintages.ContainsKey(year));

            ITechnology tech = null;
            ITechnology nextTech = null;
            for (int i = 0; i < _vintages.Count; i++)
            {
                int techYear = _vintages.Keys.ElementAt(i);
                // The scan stops at the first vintage later than year, or at the last vintage when
                // none is later.
                if (techYear > year || i == _vintages.Count - 1)
                {
                    int prevIndex = techYear > year ? i - 1 : i;
                    if (prevIndex < 0)
                    {
                        if (mustUsePrev)
                        {
                            // if no tech earlier than year, mustUsePrev means we have to stop looking
                            break;
                        }
                        else
                        {
                            // mustUsePrev is true when a technology input defines its efficiency as a function
                            // of the output of the producing technology. we don't want to cause a circularity
                            // so we use the technology to the right of the year. if there is no technology
                            // to the right, we just use the closest technology (which is the first).
                            prevIndex = 0;
                        }
                    }
                    tech = _vintages.Values.ElementAt(prevIndex);
                    if (prevIndex >= _vintages.Count - 1)
                    {
                        // there is no technology to the right, which wouldn't happen unless mustUsePrev is false
                        break;
                    }
                    nextTech = _vintages.Values.ElementAt(prevIndex + 1);
                    break;
                }
            }
            if (tech == null)
            {
                string text = string.Format("Could not find a vintage before {0} to interpolate from.", year);
                Logger.Default.Log(Logger.Level.Severe, text);
                throw new ApplicationException(text);
            }
            // The clone gets its new year before DoInterpolation, so it is interpolated as a
            // vintage of that year.
            ITechnology newTech = tech.Clone();
            newTech.Year = year;
            if (nextTech != null)
            {
                newTech.DoInterpolation((Technology)tech, (Technology)nextTech);
            }
            _vintages.Add(year, newTech);
            // This record is what lets InterpolateShareWeights tell interpolated periods from
            // parsed ones.
            _interpolatedTechYears.Add(year);

            // Years outside the model's period grid, which can arrive through InterpolateAndParse,
            // are kept as vintages but not mapped to a period.
            if (Modeltime.Instance.IsModelYear(year))
            {
                _vintagesByPeriod[Modeltime.Instance.YearToPeriod(year)] = newTech;
            }
        }

        public virtual void InitCalc(string regionName, string sectorName, Info subsecInfo, Demographic demographic, int period)
        {
            // After the base period, copy the Ghg Parameters from the prior vintage to the current vintage.
            if (period > 0 && _vintagesByPeriod[period - 1] != EmptyTechnology.Instance && _vintagesByPeriod[period] != EmptyTechnology.Instance)
            {
                var prevTech = _vintagesByPeriod[period - 1];
                var ghgNames = prevTech.GHGNames;
                for (int ghgNum = 0, numGhg = prevTech.NumbGHGs; ghgNum < numGhg; ghgNum++)
                {
                    _vintagesByPeriod[period].CopyGHGParameters(prevTech.GetGHG(ghgNames[ghgNum]));
                }
                _vintagesByPeriod[period].InitTechVintageVector();
            }

            // One info object is shared across the loop, and IsFirstTech is true only for the
            // earliest vintage, the first one visited in ascending year order.
            PreviousPeriodInfo previousSharesInfo = new PreviousPeriodInfo(null, 1, true);

            // Every vintage is initialized each period, not only the one for this period.
            foreach (ITechnology vintage in _vintages.Values)
            {
                vintage.InitCalc(regionName, sectorName, subsecInfo, demographic, previousSharesInfo, period);
                previousSharesInfo.IsFirstTech = false;
            }

            // InterpolateShareWeights checks the period itself; both it and InterpolateShares act
            // only in the first period after final calibration.
            InterpolateShareWeights(period);
            if (period == Modeltime.Instance.FinalCalibrationPeriod + 1)
            {
                if (_shareInterpRules.Count > 0)
                {
                    InterpolateShares(period);
                }
            }
        }

        /// <summary>
        /// Each share rule writes into the shares vector in list order. Afterward only periods
        /// whose share was initialized get InterpolatedShare set, and the others keep what they
        /// had.
        /// </summary>
        private void InterpolateShares(int period)
        {
            PeriodVector<MyValue> shares = new PeriodVector<MyValue>();
            PeriodVector<MyValue> oldShares = new PeriodVector<MyValue>();

            foreach (InterpolationRule currRule in _shareInterpRules)
            {
                currRule.ApplyInterpolations(shares, oldShares);
            }
            for (int p = 0; p < _vintagesByPeriod.Length; p++)
            {
                Technology tech = _vintagesByPeriod[p] as Technology;
                if (shares[p].IsInited)
                {
                    tech.InterpolatedShare = shares[p];
                }
            }
        }
        
        /// <summary>
        /// Builds a share weight for every period in the first post-calibration period. Calibration
        /// periods start from the calibrated ShareWeight and later periods from the parsed one. The
        /// rules then apply in order, and any gaps left at interpolated vintages are filled before
        /// every weight is written back.
        /// </summary>
        private void InterpolateShareWeights(int period)
        {
            Modeltime modeltime = Modeltime.Instance;
            if (period != modeltime.FinalCalibrationPeriod + 1)
            {
                return;
            }

            PeriodVector<MyValue> shareWeights = new PeriodVector<MyValue>();
            PeriodVector<MyValue> parsedShareWeights = new PeriodVector<MyValue>();
            for (int p = 0; p < _vintagesByPeriod.Length; p++)
            {
                parsedShareWeights[p] = _vintagesByPeriod[p].ParsedShareWeight;
                if (p <= modeltime.FinalCalibrationPeriod)
                {
                    shareWeights[p] = _vintagesByPeriod[p].ShareWeight;
                }
                else
                {
                    shareWeights[p] = parsedShareWeights[p];
                }
            }
            foreach (InterpolationRule currRule in _shareWeightInterpRules)
            {
                currRule.ApplyInterpolations(shareWeights, parsedShareWeights); 
            }
            for (int p = 0; p < _vintagesByPeriod.Length; p++)
            {
                int year = modeltime.PeriodToYear(p);
                bool isInterpolated = _interpolatedTechYears.Contains(year);
                // Only interpolated vintages that no rule reached are filled here. Parsed vintages
                // keep their own value, initialized or not.
                if (!shareWeights[p].IsInited & isInterpolated)
                {
                    int prevYear = modeltime.PeriodToYear(p - 1);
                    int pos = p;
                    int nextYear = year;
                    // Searches forward for the first period whose vintage was not interpolated.
                    // Example: if periods 3 and 4 are interpolated and 5 is not, period 3 is
                    // computed from periods 2 and 5, and then period 4 from the just-filled period
                    // 3 and period 5.
                    while (isInterpolated && pos < modeltime.MaxPeriod)
                    {
                        ++pos;
                        if(pos < modeltime.MaxPeriod)
                        {
                            nextYear = modeltime.PeriodToYear(pos);
                            isInterpolated = _interpolatedTechYears.Contains(nextYear);
                        }
                    }
                    // If every period up to the end is interpolated, pos runs to MaxPeriod and the
                    // previous period's weight is copied unchanged.
                    if(pos == modeltime.MaxPeriod)
                    {
                        shareWeights[p] = shareWeights[p - 1];
                    }
                    else
                    {
                        shareWeights[p] = (MyValue)Util.LinearInterpolateY(year, prevYear, nextYear, shareWeights[p - 1], shareWeights[pos]); 
                    }
                }
                if (p > modeltime.FinalCalibrationPeriod) // period is in future
                {
                    // From the first future period on, an uninitialized weight for the period
                    // being calculated throws.
                    if (!shareWeights[period].IsInited)
                    {
                        string text = string.Format("Found uninitialized share weight in tech: {0} in period {1}", _name, period);
                        Logger.Default.Log(Logger.Level.Severe, text);
                        throw new ApplicationException(text);
                    }
                }
                // Every period is written back, so a rule that changed a calibration-period weight
                // also changes that vintage.
                _vintagesByPeriod[p].ShareWeight = shareWeights[p];
            }
        }

        /// <summary>
        /// Returns the vintage mapped to the period, which after CompleteInit may be the
        /// EmptyTechnology placeholder.
        /// </summary>
        public ITechnology GetNewVintageTechnology(int period)
        {
            return _vintagesByPeriod[period];
        }

        public virtual void PostCalc(string regionName, int period)
        {
            foreach (ITechnology tech in _vintages.Values)
            {
                tech.PostCalc(regionName, period);
            }
        }

        /// <summary>
        /// Visits vintages in ascending year order up to a cutoff year, passing them all the same
        /// period. A period of -1 visits every vintage with the last model period.
        /// </summary>
        public virtual void Accept(IVisitor visitor, int period)
        {
            Modeltime modeltime = Modeltime.Instance;
            int finalVintageYear = 0;
            int finalPeriod;
            if (period == -1)
            {
                // if not using technology share interpolation for future
                // then need to visit the last vintage
                finalVintageYear = _vintages.Keys.ElementAt(_vintages.Count - 1);
                finalPeriod = modeltime.MaxPeriod - 1;
            }
            else
            {
                int year = modeltime.PeriodToYear(period);
                if (year < _initialAvailableYear)
                {
                    return;
                }
                if (_finalAvailableYear != -1 && year > _finalAvailableYear)
                {
                    // if not using technology share interpolation for future
                    // then need to visit the last vintage
                    finalVintageYear = _vintages.Keys.ElementAt(_vintages.Count - 1);
                }
                else
                {
                    // The cutoff is one year past the period's year. For example, period year 2020
                    // visits vintages keyed 2021 and earlier, and the sorted order lets the loop
                    // break at the first later key.
                    finalVintageYear = year + 1;
                }

                finalPeriod = period;
            }

            foreach (var vintage in _vintages)
            {
                if (vintage.Key > finalVintageYear)
                {
                    break;
                }
                vintage.Value.Accept(visitor, finalPeriod);
            }
        }

        /// <summary>
        /// Creates any vintage that the node's children name but that does not exist yet, then
        /// parses the node so its values overlay those vintages. Children whose year reads as 0 are
        /// skipped.
        /// </summary>
        public virtual void InterpolateAndParse(XmlNode aNode)
        {
            //1. Create interpolated vintages.
            foreach (XmlNode childNode in aNode.ChildNodes)
            {
                int year = XmlHelper.GetAttr<int>(childNode, "year");
                if (year != 0 && !_vintages.ContainsKey(year))
                {
                    // Passing true means a year with no earlier vintage makes InterpolateVintage
                    // throw instead of borrowing a later vintage.
                    InterpolateVintage(year, true);
                }
            }
            //2. Parse 
            ParseXml(aNode);
        }

        public virtual ITechnologyContainer Clone()
        {
            // MemberwiseClone copies fields by reference, so each collection that must belong to
            // the clone alone is replaced below.
            TechnologyContainer clone = this.MemberwiseClone() as TechnologyContainer;

            // we need to reset the periodvector as we will be making new techs
            clone._vintagesByPeriod = new PeriodVector<ITechnology>();
            // The clone starts with no record of interpolated years.
            clone._interpolatedTechYears = new List<int>();

            clone._shareWeightInterpRules = new List<InterpolationRule>();
            foreach (InterpolationRule rule in _shareWeightInterpRules)
            {
                // Each share-weight rule is cloned so the clone's rules can change independently.
                clone._shareWeightInterpRules.Add(rule.Clone());
            }

            clone._vintages = new SortedDictionary<int, ITechnology>();
            foreach(var kvp in _vintages)
            {
                // Each vintage is cloned, so the two containers share no vintage objects.
                ITechnology vintage = kvp.Value.Clone();
                clone._vintages.Add(kvp.Key, vintage);
                // Periods are assigned by vintage year; non-model years are not mapped.
                if (Modeltime.Instance.IsModelYear(kvp.Key))
                {
                    clone._vintagesByPeriod[Modeltime.Instance.YearToPeriod(kvp.Key)] = vintage;
                }
            }

            return clone;
        }

        //returns an enumerable that returns operating vintages from operating technologies from 
        //start period to end period
        public IEnumerable<ITechnology> VintageIterator(int startPeriod, int endPeriod)
        {
            // Walks from startPeriod down to endPeriod inclusive and yields the vintages still
            // operating in startPeriod. Example: VintageIterator(5, 2) checks periods 5, 4, 3 and
            // 2. A start below the end yields nothing.
            for (int period = startPeriod; period >= endPeriod; --period)
            {
                ITechnology vintage = _vintagesByPeriod[period];
                if (vintage.IsOperating(startPeriod))
                {
                    yield return vintage;
                }
            }
        }

        public List<InterpolationRule> ShareWeightInterpolationRules
        {
            get
            {
                return _shareWeightInterpRules;
            }
        }

        public List<InterpolationRule> ShareInterpolationRules
        {
            get
            {
                return _shareInterpRules;
            }
        }

        public virtual void PresentDataTable(PeriodDataTable table, PeriodDataTable vintageTable)
        {
            // The table gets one block of rows for this container, filled per period from that
            // period's new vintage. Rows for inputs, outputs, emissions and capture are added by
            // name as they appear.
            PeriodDataRow shareWeight = table.AddRow(GetType().Name, "<share-weight");
            PeriodDataRow shareInSubsec = table.AddRow($"({_name})", "share-in-subsec");
            PeriodDataRow shareInSector = table.AddRow("", "share-in-sector");
            PeriodDataRow cost = table.AddRow("", "Cost");
            PeriodDataRow lifetime = table.AddRow("", "<Lifetime");
            PeriodDataRow fixedOutput = table.AddRow("", "<FixedOutput");
            PeriodDataRow calDataOutput = table.AddRow("", "<CalDataOutput");
            PeriodDataRow pMultiplier = table.AddRow("", "<pMultiplier");
            PeriodDataRow alphaZero = table.AddRow("", "AlphaZero");
            PeriodDataRow capacityFactor = table.AddRow("", "<CapacityFactor");

            for (int period = 0; period < Modeltime.Instance.MaxPeriod; period++)
            {
                Technology vintage = GetNewVintageTechnology(period) as Technology;
                shareWeight.SetData(period, vintage.ShareWeight);
                shareInSubsec.SetData(period, vintage.ShareInSubsector);
                shareInSector.SetData(period, vintage.ShareInSector);

                // Costs is indexed by period, so only this period's entry is shown.
                cost.SetData(period, vintage.Costs[period]);

                lifetime.SetData(period, vintage.LifeTimeYears);
                fixedOutput.SetData(period, vintage.FixedOutput);
                calDataOutput.SetData(period, vintage.CalOutput);
                pMultiplier.SetData(period, vintage.PMultiplier);
                alphaZero.SetData(period, vintage.AlphaZero);
                capacityFactor.SetData(period, vintage.CapacityFactor);

                ICaptureComponent component = vintage.CaptureComponent;
                if (component != null)
                {
                    double sequesteredAmount = component.GetSequesteredAmount("CO2", false, period);
                    table.SetData(period, sequesteredAmount, component.GetType().Name, "seq-amount");
                }

                foreach (IInput input in vintage.Inputs)
                {
                    input.PresentDataTable(table, vintageTable, period);
                    EnergyInput energyIn = input as EnergyInput;
                    if (energyIn != null)
                    {
                        // The input's own rows come from PresentDataTable, and this adds the
                        // demand summed over all vintages still operating in the period.
                        double energy = GetEnergyInputByName(input.Name, period);
                        table.SetData(period, energy, energyIn.DisplayName, "v-Demand");
                    }
                }
                foreach (IOutput output in vintage.Outputs)
                {
                    output.PresentDataTable(table, vintageTable, period);

                    // The output type is part of the row id, so outputs of the same name but
                    // different types get separate rows.
                    string id = output.GetType().Name + "[" + output.Name + "]";
                    // Physical output is summed across operating vintages, the same way as the
                    // energy demand above.
                    double phyOutput = GetOutput(output.Name, period);
                    table.SetData(period, phyOutput, id, "v-PhysicalOutput");
                }
                foreach (Emission emission in vintage.GHGs)
                {
                    double emissionValue = emission.GetEmission(period);
                    table.SetData(period, emissionValue, emission.Name, "emission");

                    CO2Emission co2Emission = emission as CO2Emission;
                    if (co2Emission != null)
                    {
                        double inputEmission = co2Emission.GetInputEmission(period);
                        double outputEmission = co2Emission.GetOutputEmission(period);
                        table.SetData(period, inputEmission, emission.Name, "input");
                        table.SetData(period, outputEmission, emission.Name, "output");
                    }

                    NonCO2Emission nonCO2Emission = emission as NonCO2Emission;
                    if (nonCO2Emission != null)
                    {
                        foreach (EmissionsControl emissionsControl in nonCO2Emission.EmissionsControls)
                        {
                            MACControl macCurve = emissionsControl as MACControl;
                            if (macCurve != null)
                            {
                                foreach (DataPoint dataPoint in (macCurve.MacCurve.PointSet as ExplicitPointSet).Points)
                                {
                                    GenericDataRow newRow = new GenericDataRow();
                                    newRow.Column0 = dataPoint.X;
                                    newRow.Column1 = dataPoint.Y;
                                }
                            }
                        }
                    }
                }

                //vintage table
                AddVintageRows(vintageTable, vintage);
            }
        }

        /// <summary>
        /// Adds one block of rows for a single vintage, filled across all periods with its
        /// production state, its output and, where present, a shutdown coefficient.
        /// </summary>
        private void AddVintageRows(PeriodDataTable table, Technology tech)
        {
            PeriodDataRow productionStateRow = table.AddRow($"{tech.Year}", "ProductionState");
            PeriodDataRow outputRow = table.AddRow("", "Output");
            PeriodDataRow shutdownCoefRow = table.AddRow("", "ShutdownCoef");
            PeriodDataRow costRow = table.AddRow(tech.Costs, "", "Cost");

            for (int period = 0; period < Modeltime.Instance.MaxPeriod; period++)
            {
                IProductionState productionState = tech.ProductionState[period];
                if (productionState != null)
                {
                    string id = productionState.GetType().Name;
                    // The cell shows the state's type name with as many trailing characters
                    // removed as the row's Column1 text holds.
                    productionStateRow.PeriodData[period] = id.Substring(0, id.Length - productionStateRow.Column1.Length);
                    outputRow.SetData(period, productionState.Output);

                    VintageProductionState vps = productionState as VintageProductionState;
                    if (vps != null)
                    {
                        shutdownCoefRow.SetData(period, vps.ShutdownCoef);
                    }
                }
            }
        }

        // Back propagate a correction to the input coefficient from the lower sector that
        // was caused by the upper sector calibration
        internal void UpdateCoef(string inputSectorName, double coef)
        {
            // Period 0 is skipped, so the base-period vintage keeps its coefficient.
            for (int p = 1; p < Modeltime.Instance.MaxPeriod; p++)
            {
                Technology tech = _vintagesByPeriod[p] as Technology;
                tech.UpdateCoef(inputSectorName, coef);
            }
        }

        // returns EnergyInput by input name aggregated across all vintage
        // needed for reporting demands for energy inputs (ie. oil)
        private double GetEnergyInputByName(string inputName, int period)
        {
            // Sums physical demand for the named input over the vintages operating in period,
            // walking back only to the final calibration period.
            double sum = 0;
            foreach (var vintage in VintageIterator(period, Modeltime.Instance.FinalCalibrationPeriod))
            {
                Technology tech = vintage as Technology;
                EnergyInput ei = tech.GetInputByName(inputName) as EnergyInput;
                sum += ei.GetPhysicalDemand(period);
            }
            return sum;
        }

        // returns demanded energy by input name aggregated across all vintage and inputs
        // needed to determine energy sunk cost by input
        public Dictionary<string, double> GetEnergyInputMap(int period)
        {
            // Accumulates demand per input name over the operating vintages. Each name gets a zero
            // entry before its first addition, so the same input found in several vintages is
            // added up.
            Dictionary<string, double> energyInputMap = new Dictionary<string, double>();

            foreach (var vintage in VintageIterator(period, Modeltime.Instance.FinalCalibrationPeriod))
            {
                Technology tech = vintage as Technology;
                foreach (var keyValue in tech.GetEnergyInputMap(period))
                {
                    if (!energyInputMap.ContainsKey(keyValue.Key))
                    {
                        energyInputMap.Add(keyValue.Key, 0);
                    }
                    energyInputMap[keyValue.Key] += keyValue.Value;
                }
            }
            return energyInputMap;
        }

        public double GetOutput(string outputName, int period)
        {
            double sum = 0;
            // Sums the named output over the operating vintages. The iterator stops at the final
            // calibration period, so older vintages are not counted.
            foreach (var vintage in VintageIterator(period, Modeltime.Instance.FinalCalibrationPeriod))
            {
                Technology tech = vintage as Technology;
                IOutput op = tech.GetOutputByName(outputName);
                sum += op.GetPhysicalOutput(period);
            }
            return sum;
        }

        public double GetPrimaryOutput(int period)
        {
            double sum = 0;
            // The foreach casts each vintage to Technology as it is enumerated.
            foreach (Technology vintage in VintageIterator(period, Modeltime.Instance.FinalCalibrationPeriod))
            {
                sum += vintage.GetOutput(period);
            }
            return sum;
        }

        public double GetCO2Emission(int period)
        {
            double sum = 0;
            foreach (var vintage in VintageIterator(period, Modeltime.Instance.FinalCalibrationPeriod))
            {
                Technology tech = vintage as Technology;
                foreach (Emission ghg in tech.GHGs)
                {
                    // Only the first gas named CO2 in each vintage is counted; the break skips any
                    // later ones.
                    if (ghg.Name == "CO2")
                    {
                        sum += ghg.GetEmission(period);
                        break;
                    }
                }
            }
            return sum;
        }

        // returns emissions aggregated across all vintages
        // needed to determine emissions sunk cost by gas
        public Dictionary<string, double> GetEmissionMap(int period)
        {
            Dictionary<string, double> gasEmissionMap = new Dictionary<string, double>();
            foreach (var vintage in VintageIterator(period, Modeltime.Instance.FinalCalibrationPeriod))
            {
                Technology tech = vintage as Technology;
                foreach (Emission ghg in tech.GHGs)
                {
                    // Emissions are keyed by gas name, and a gas present in several vintages has
                    // its emissions added together.
                    if (!gasEmissionMap.ContainsKey(ghg.Name))
                    {
                        gasEmissionMap.Add(ghg.Name, 0);
                    }
                    gasEmissionMap[ghg.Name] += ghg.GetEmission(period);
                }
            }
            return gasEmissionMap;
        }
    }
}
