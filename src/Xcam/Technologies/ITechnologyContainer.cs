/*
 * Holds the vintages of a technology. It is initialized, calculated and post-calculated per
 * period, and returns the new-vintage technology for a period. It enumerates vintages from a start
 * period to an optional end period, interpolates from XML, and presents technology and vintage
 * data tables.
 */
using Common;
using System.Collections.Generic;
using System.Xml;
using Xcam.Containers;
using Xcam.Demographics;
using Xcam.LandAllocators;
using Xcam.Markets;
using Xcam.Utils;
using static Common.PeriodDataTable;

namespace Xcam.Technologies
{
    public interface ITechnologyContainer : IParsable, INamed, IVisitable, IRoundTrippable
    {
        void CompleteInit(string regionName, string sectorName, string name, Info info, LandAllocator landAllocator, Marketplace marketplace);
        void InitCalc(string regionName, string sectorName, Info subsecInfo, Demographic aDemographics, int period);
        void PostCalc(string regionName, int period);
        ITechnologyContainer Clone();
        ITechnology GetNewVintageTechnology(int period);
        void InterpolateAndParse(XmlNode item);
        IEnumerable<ITechnology> VintageIterator(int startPeriod, int endPeriod = 0);
        void PresentDataTable(PeriodDataTable techTable, PeriodDataTable vintageTable);
    }
}
