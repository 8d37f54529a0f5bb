using MathNet.Numerics.LinearAlgebra.Double;

namespace Xcam.Solutions
{
    /// <summary>
    /// A scalar function of a vector, the function a line search minimises.
    /// </summary>
    abstract class SclFVec
    {
        public abstract double Execute(DenseVector x);
    }
}
