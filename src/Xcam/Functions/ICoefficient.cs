/*
 * Round-trippable coefficient value with initialization, read-write access and cloning.
 */
using Xcam.Utils;

namespace Xcam.Functions
{
    public interface ICoefficient: IRoundTrippable
    {
        void CompleteInit();
        double Coefficient { get; set; }
        ICoefficient Clone();
    }
}
