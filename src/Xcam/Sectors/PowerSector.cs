using Xcam.Containers;
using Xcam.LandAllocators;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Sectors
{
    /// <summary>
    /// Supply sector that adds no behaviour of its own; each override only calls the base.
    /// </summary>
    public class PowerSector : SupplySector
    {
        public PowerSector( string regionName ) : base( regionName )
        {
        }
        public static string XmlNameStatic { get { return "powersector"; } }

        // Complete the initialization.
        // @param aRegionInfo Regional information.
        // @param aLandAllocator The regional LandAllocator.
        // @param aRegionMarketPlace The regional market place.
        internal override void CompleteInit( Info regionInfo, LandAllocator landAllocator, Marketplace marketplace )
        {
            base.CompleteInit( regionInfo, landAllocator, marketplace );
        }

        // Calculate and set the price of the supply sector.
        internal override void CalcFinalSupplyPrice( GDP gdp, int period )
        {
            base.CalcFinalSupplyPrice( gdp, period );
        }

        // Supply good to markets.
        internal override void Supply( GDP gdp, int period )
        {
            base.Supply( gdp, period );
        }

        #region MiscMethodsAndMembers
        // Clone this sector.
        public override Sector Clone()
        {
            // The base clone is the concrete runtime type, so the cast keeps the PowerSector.
            return base.Clone() as PowerSector;
        }
        #endregion
    }
}
