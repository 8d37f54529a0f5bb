using Xcam.LandAllocators;
using Xcam.Markets;

namespace Xcam.Containers
{
    /// <summary>
    /// Activity that calculates the land shares, allocation and land-use change emissions of a
    /// region's land allocator.
    /// </summary>
    internal class LandAllocatorActivity : IActivity
    {
        private LandAllocator _landAllocator;
        private string _regionName;
        private Marketplace _marketplace;

        public LandAllocatorActivity(LandAllocator landAllocator, string regionName, Marketplace marketplace)
        {
            _landAllocator = landAllocator;
            _regionName = regionName;
            _marketplace = marketplace;
        }

        public string Description => $"{_regionName} {_landAllocator.Name}";

        public override string ToString()
        {
            return $"LandAllocatorActivity: {Description}";
        }

        public void Calc(int period)
        {
            // Calibration periods are calibrated inside the land allocator itself.
            _landAllocator.CalcFinalLandAllocation(_regionName, period);
        }
    }
}
