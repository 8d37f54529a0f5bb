/*
 * Holds one population per model year, keyed by the year as a string, and serves them by model
 * period by converting the period to a year through Modeltime. After XML parsing, CompleteInit
 * walks the populations in key order and hands each one the previous entry's surviving female and
 * male arrays. Visitors go through either one period's population or all of them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Xcam.Utils;

namespace Xcam.Demographics
{
    public class Demographic : IParsable, IVisitable, IRoundTrippable
    {
        /// <summary>
        /// Sorted by string key. For years with the same number of digits this order is
        /// chronological, and CompleteInit relies on it to find the "previous" year.
        /// </summary>
        private SortedDictionary<string, Population> _populations = new SortedDictionary<string, Population>();

        public static string XmlNameStatic { get { return "demographics"; } }

        public void ParseXml(XmlNode demoNode)
        {
            // parse populations
            foreach (XmlNode child in demoNode.ChildNodes) {
                if (child.Name == PopulationXcam.XmlNameStatic) {
                    XmlHelper.ParseContainerNode<Population, PopulationXcam>(child, _populations, "year");
                }
                else {
                    // Any child not named populationMiniCAM is reported as unknown, so only that
                    // population type is read here.
                    XmlHelper.ProcessUnknownNode(this, child.Name);
                }
            }
        }

        internal void CompleteInit()
        {
            Modeltime mt = Modeltime.Instance;
            for (int per = 0, numPeriods = mt.MaxPeriod; per < numPeriods; ++per) {
                string year = mt.PeriodToYear(per).ToString();
                // The indexer throws KeyNotFoundException when a model period's year has no
                // population, so a missing year fails here before any population is initialized.
                Population curr = _populations[year];
            }

            // Cycle the popultion data and try to propogate down any necessary calcluated population values.
            for (int count = 0; count < _populations.Count; ++count) {
                KeyValuePair<string, Population> entry = _populations.ElementAt(count);
                Population curPop = entry.Value;
                if (count == 0) { // First year can't have any.
                    curPop.CompleteInit();
                }
                else {
                    // We do know about the previous year which may newSurvPop data.
                    Population prevPop = _populations.ElementAt(count - 1).Value;
                    // The first entry gets the null defaults. For example, the third entry
                    // receives the second entry's survivor arrays, which are null when the second
                    // entry is a PopulationXcam.
                    curPop.CompleteInit(prevPop.GetSurvFemalePop(), prevPop.GetSurvMalePop());
                }
            }
        }

        /// <summary>Return population for the given period.</summary>
        public double GetTotal(int period)
        {
            Population curPop = GetPopulationFromPeriod(period);
            return curPop.Total;
        }

        public void SetTotal(int period, int total)
        {
            Population curPop = GetPopulationFromPeriod(period);
            curPop.Total = total;
        }

        public void Accept(IVisitor visitor, int period)
        {
            visitor.StartVisitDemographic(this, period);

            // A period of -1 visits every population at its own period; period itself stays as
            // passed for EndVisit.
            if (period == -1) {
                foreach (Population curPop in _populations.Values) {
                    // Each population's own year is turned back into a period, so the visitor sees
                    // the period that matches that population.
                    int popPeriod = Modeltime.Instance.YearToPeriod(curPop.Year);
                    curPop.Accept(visitor, popPeriod);
                }
            }
            else {
                GetPopulationFromPeriod(period).Accept(visitor, period);
            }

            visitor.EndVisitDemographic(this, period);
        }

        public Population GetPopulationFromPeriod(int period)
        {
            int currentYear = Modeltime.Instance.PeriodToYear(period);
            // Throws KeyNotFoundException if no population is stored for that period's year, so
            // GetTotal, SetTotal and Accept throw too.
            return _populations[currentYear.ToString()];
        }
        
        public Demographic Clone()
        {
            Demographic newClone = this.MemberwiseClone() as Demographic;
            // A fresh dictionary of cloned populations keeps the clone from sharing Population
            // objects with the original. Population.Clone is itself a memberwise copy.
            newClone._populations = new SortedDictionary<string, Population>();
            foreach( var entry in _populations ) {
                newClone._populations.Add( entry.Key, entry.Value.Clone() );
            }

            return newClone;
        }
    }
}
