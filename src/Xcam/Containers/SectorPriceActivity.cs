using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Containers
{
    /// <summary>
    /// Supply sector price activity.
    /// The first part of supply sector calc. code that has been modularized into an activity.
    /// </summary>
    internal class SectorPriceActivity : IActivity
    {
        private SectorActivity _sectorActivity;

        public SectorPriceActivity(SectorActivity sectorActivity)
        {
            _sectorActivity = sectorActivity;
        }

        public string Description => _sectorActivity.Description + " Price";

        public override string ToString()
        {
            return "SectorPriceActivity: " + Description;
        }

        public void Calc(int period)
        {
            // This is the price half of a sector's calculation. It is registered separately so it
            // can run apart from the demand half.
            _sectorActivity.SetPrices(period);
        }
    }
}
