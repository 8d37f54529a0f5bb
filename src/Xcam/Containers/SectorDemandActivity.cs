namespace Xcam.Containers
{
    /// <summary>
    /// Supply sector demand activity.
    /// The second part of the supply sector calc. that became modularized into an activity.
    /// "demand" is the method that sets outputs, using price.
    /// </summary>
    internal class SectorDemandActivity : IActivity
    {
        private SectorActivity _sectorActivity;

        public SectorDemandActivity(SectorActivity sectorActivity)
        {
            _sectorActivity = sectorActivity;

        }
        public string Description => _sectorActivity.Description + " Demand";

        public override string ToString()
        {
            return "SectorDemandActivity: " + Description;
        }

        public void Calc(int period)
        {
            // Uses the prices set by the matching SectorPriceActivity, which shares this same
            // SectorActivity.
            _sectorActivity.SetDemand(period);
        }
    }
}
