using System;

namespace Xcam.Utils
{
    /// <summary>
	/// Implements a normalized supply curve p^e/(m^e+p^e): the fraction of the maximum supply rises asymptotically
	/// from 0 at a low price toward 1 at a high price, and is 0.5 at the mid price.
	/// Output lies between 0 and 1 and, for a positive exponent, strictly increases with price.
    /// The high and low asymptotes are fixed to be 1 and 0.
    /// </summary>
    class CostCurve
    {
        /// <summary>
        /// Caches midPrice raised to curveExponent; each setter marks it stale so the power is
        /// recomputed only after a change.
        /// </summary>
        private double _midPrice;
        private double _curveExponent;
        private double _cachedValue;
        private bool _dirty;

        /// <summary>
        /// Gets or sets the mid price.
        /// </summary>
        /// <description> The input value at which the value is 50% between the high and low asymptote. </description>
        public double MidPrice {
            get { return _midPrice; }
            set { _midPrice = value; _dirty = true; /* recalc on Calulate */ }
        }

        /// <summary>
		/// Gets or sets the curve exponent.
		/// </summary>
		/// <description> The curvature of the transformation. Increasing the exponent, decreases the speed at which the value asymptotically approaches 
        /// either asymptote. This value must be strictly positive; hence, the curve itself is an increasing function of price. Values near zero imply 
        /// slower convergence on a single asymptote. Larger values imply faster convergence on a single asymptote. </description> 
        public double CurveExponent {
            get { return _curveExponent; }
            set { _curveExponent = value; _dirty = true; /* recalc on Calulate */ }
        }

        /// <summary>
        /// Calculate a normalized point on the curve given the price and the curve parameters (fixed asymptotes).
        /// </summary>
        /// <param name="price"> The input price dependent value to the normalized curve. </param>
        /// <returns></returns>
        internal double Calculate(double price) {
            // Zero or negative prices give 0 without reaching Pow, which would give 0 or NaN for
            // non-positive bases.
            if(price <= 0.0) 
                return 0.0;
            

            //Cache the denominator, since we are using equal costs for a number of years
            if(_dirty){
                // A freshly built object has _dirty false and a cache of 0, so until a setter runs
                // the result is 1 for every positive price.
                _cachedValue = Math.Pow(_midPrice, _curveExponent);
                _dirty = false;
            }

            double tempPower = Math.Pow(price, _curveExponent);
            // p^e/(m^e+p^e): at price equal to the mid price the result is 0.5; with m=2, e=2 and
            // p=4 it is 16/20 = 0.8, so for positive exponents the result rises with price.
            return tempPower / (_cachedValue + tempPower);
        }
    }
}
