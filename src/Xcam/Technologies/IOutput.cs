using Common;
using System;
using System.Collections.Generic;
using Xcam.Containers;
using Xcam.LandAllocators;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Utils;
using static Common.PeriodDataTable;

namespace Xcam.Technologies
{
    /// <summary>
    /// Output of a technology, kept per period as physical and currency amounts.
    /// </summary>
    public interface IOutput : IParsable, INamed, IInterpolatable, IRoundTrippable, IVisitable
    {

        // Output functions are used to calculate demand from sector inputs and subsector markets when the sector is an endogenous producer.
        // default behavior is supported so that any output can be used as endogenous
        IOutput Clone();
        void CompleteInit(string sectorName, string regionName, Info subsectorInfo, bool mustExists, Marketplace marketplace);
        void InitCalc(string regionName, string sectorName, int period);
        double GetPhysicalOutput(int period);
        void SetPhysicalOutput(double primaryOutput, string regionName, ICaptureComponent captureComponent, int period);

        double GetValue(string regionName, ICaptureComponent captureComponent, int period);
        double GetEmissionsPerOutput(string ghgName, int period);
        void PostCalc(string regionName, int period);
        void SendLandAllocator(ILandAllocator landAllocator, string name);
        /// <summary>
        /// Returns a list of name and value pairs worked out from the primary output, rather than a
        /// single number.
        /// </summary>
        List<Tuple<string, double>> CalcPhysicalOutput(double primaryOutput, string regionName, ICaptureComponent captureComponent, int period);
        double GetCurrencyOutput(int period);
        string XmlReportingName { get; }
        /// <summary>
        /// Physical output kept per period as MyValue.
        /// </summary>
        PeriodVector<MyValue> PhysicalOutputs { get; }
        string GetOutputUnits(string regionName);

        void PresentDataTable(PeriodDataTable table, PeriodDataTable vintageTable, int period);
    }
}
