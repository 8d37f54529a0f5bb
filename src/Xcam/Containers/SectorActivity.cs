/*
 * Splits one region sector's calculation into a price activity and a demand activity. CompleteInit
 * registers these two separately with the dependency finder. Both call back into this object,
 * which holds the sector, GDP, region name and marketplace they share.
 */
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Utils;

namespace Xcam.Containers
{
    /// <summary>
    /// Activity that makes sector prices and outputs available
    /// through separate price and demand activities.
    /// </summary>
    internal class SectorActivity : IActivity
    {
        private Sector _sector;
        private GDP _gdp;
        private string _regionName;
        private IActivity _priceActivity;
        private IActivity _demandActivity;
        private Marketplace _marketplace;

        public SectorActivity(Sector sector, GDP gdp, string regionName, Marketplace marketplace)
        {
            _sector = sector;
            _gdp = gdp;
            _regionName = regionName;
            _marketplace = marketplace;
            _priceActivity = new SectorPriceActivity(this);
            _demandActivity = new SectorDemandActivity(this);
        }

        public IActivity SectorDemandActivity => _demandActivity;

        public IActivity SectorPriceActivity => _priceActivity;

        public string Description => $"{_regionName} {_sector.Name}";

        public override string ToString()
        {
            return $"SectorActivity: {Description}";
        }

        public void Calc(int period)
        {

            // Sector calculation is split into the price and demand activities.
            Util.Assert(false, nameof(SectorActivity) + "." + nameof(Calc));
        }

        internal void SetPrices(int period)
        {
            bool doingCalibration = period <= Modeltime.Instance.FinalCalibrationPeriod;
            // In calibration periods with calibration active, share weights are calibrated before
            // the price is computed, so the price reflects the calibrated weights.
            if (Configuration.Instance.IsCalibrationActive & doingCalibration)
            {
                CalibrateShareWeightVisitor visitor = new CalibrateShareWeightVisitor(_regionName, _gdp, _marketplace);
                _sector.Accept(visitor, period);
            }

            _sector.CalcFinalSupplyPrice(_gdp, period);
        }

        internal void SetDemand(int period)
        {
            // Sets the sector's output from the prices computed by SetPrices.
            _sector.Supply(_gdp, period);
        }
    }
}
