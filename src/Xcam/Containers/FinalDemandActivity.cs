/*
 * Binds one final demand to the GDP, demographic, region and marketplace it needs, so a period
 * calculation can run through the IActivity interface. Description combines the region and the
 * final demand name.
 */
using Xcam.Sectors;
using Xcam.Markets;
using Xcam.Demographics;

namespace Xcam.Containers
{
    class FinalDemandActivity : IActivity
    {
        public FinalDemandActivity(FinalDemand finalDemand, GDP gdp,
                                   Demographic demographic,
                                   string regionName, Marketplace marketplace)
        {
            _finalDemand = finalDemand;
            _gdp = gdp;
            _demographic = demographic;
            _regionName = regionName;
            _marketplace = marketplace;
        }

        public override string ToString()
        {
            return "FinalDemandActivity: " + Description;
        }

        public string Description
        {
            get { return _regionName + " " + _finalDemand.Name; }
        }

        /// <summary>
        /// Every period is passed through, period 0 included, and all the work is delegated to
        /// SetFinalDemand.
        /// </summary>
        public void Calc(int period) {
            _finalDemand.SetFinalDemand(_regionName, _demographic, _gdp, period, _marketplace);
        }

        private FinalDemand _finalDemand;
        private GDP _gdp;
        private Demographic _demographic;
        private string _regionName;
        private Marketplace _marketplace;
    }
} // namespace Xcam.Containers
