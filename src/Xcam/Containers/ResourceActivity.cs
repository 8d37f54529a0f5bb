/*
 * Wraps one region's resource as a dependency-finder activity. In a calibration period with
 * calibration active, Calc first calibrates the resource with a visitor and then computes its
 * supply from the region's GDP.
 */
using Xcam.Markets;
using Xcam.Resources;
using Xcam.Utils;

namespace Xcam.Containers
{
    /// <summary>
    /// Activity that calculates the supply of a resource.
    /// </summary>
    internal class ResourceActivity : IActivity
    {
        private Resource _resource;
        private GDP _gdp;
        private string _regionName;
        private Marketplace _marketplace;

        public ResourceActivity(Resource resource, GDP gdp, string regionName, Marketplace marketplace)
        {
            _resource = resource;
            _gdp = gdp;
            _regionName = regionName;
            _marketplace = marketplace;
        }

        public string Description => $"{_regionName} {_resource.Name}";

        public override string ToString()
        {
            return $"ResourceActivity: {Description}";
        }

        public void Calc(int period)
        {
            // A period counts as calibration up to and including the final calibration period.
            bool doingCalibration = period <= Modeltime.Instance.FinalCalibrationPeriod;

            if (Configuration.Instance.IsCalibrationActive & doingCalibration)
            {
                CalibrateResourceVisitor visitor = new CalibrateResourceVisitor(_regionName, _marketplace);
                _resource.Accept(visitor, period);
            }

            // Supply is calculated in every period, whether or not calibration ran.
            _resource.CalcSupply(_regionName, _gdp, period);
        }
    }
}
