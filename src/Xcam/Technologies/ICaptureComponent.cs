/*
 * Contract for an emissions capture component attached to a technology. It is initialized per
 * region and sector, can adjust the technology's inputs, prices storage per gas and reports each
 * gas's removal fraction. Separate methods compute and read sequestered amounts from total
 * emissions per period, and implementations are matched by XML name and cloned.
 */
using Common;
using System.Collections.Generic;
using Xcam.Functions;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Technologies
{
    public interface ICaptureComponent : IParsable
    {
        bool IsSameType(string xmlName);
        void CompleteInit(string regionName, string sectorName, Marketplace marketplace);
        void InitCalc(string regionName, string sectorName, string fuelName, int period);
        ICaptureComponent Clone();
        void AdjustInputs(string regionName, List<IInput> inputs, int period);
        double GetStorageCost(string regionName, string ghgName, int period);
        double GetRemoveFraction(string ghgName);
        double CalcSequesteredAmount(string regionName, string ghgName, double totalEmissions, int period);
        double GetSequesteredAmount(string ghgName, bool getGeologic, int period);
        string XmlName { get; }

        List<ParameterDef> GetParameters(int period);
    }
}
