/*
 * Contract for allocating land among products: find a product's leaf, read allocations per period,
 * take profit rates per region and product, and compute final allocations.
 */
using Xcam.Functions;
using Xcam.Sectors;
using Xcam.Utils;

namespace Xcam.LandAllocators
{
    public interface ILandAllocator: IParsable, IVisitable, IRoundTrippable
    {
        LandAllocatorItem FindProductLeaf(string productName);
        double GetLandAllocation(string productName, int period);
        void SetProfitRate(string regionName, string productName, double profitRate, int period);
        void CalcFinalLandAllocation(string regionName, int period);
    }
}
