using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Xcam.Solutions
{
    /// <summary>
    /// F·F for the log excess-demand function F: the value the solvers' line search drives
    /// down. It keeps the last F it evaluated, so a caller need not run the model again.
    /// </summary>
    class FdotF : SclFVec
    {
        private LogEDFun _F;
        private DenseVector _lastF;

        public FdotF(LogEDFun F)
        {
            _F = F;
        }

        /// <summary>
        /// Runs the model at x and returns F(x)·F(x).
        /// </summary>
        public override double Execute(DenseVector x)
        {
            _lastF = new DenseVector(x.Count);
            _F.Execute(x, _lastF);
            return _lastF.DotProduct(_lastF);
        }

        /// <summary>
        /// F at the point of the last Execute.
        /// </summary>
        public Vector<double> LastF => _lastF;
    }
}
