using System;

using Common;
using Xcam.Utils;
using Xcam.Containers;

namespace Xcam.CarbonModels
{
	/// <summary>
    /// SimpleCarbonCalc model to assess carbon sequestration with simple averaging approach for 
	/// above and below ground carbon density.
	/// </summary>
	public class LandCarbonDensity : SimpleCarbonCalc
	{
		/// <summary>
        /// Defines average above ground and below ground carbon densities.
        /// </summary>
        double _avgAboveGroundCarbon;

        double _avgBelowGroundCarbon;

        /// <summary>
        /// A mature age of 1 means the carbon stock reaches its value at once, with no growth
        /// curve.
        /// </summary>
        int _matureAge = 1;

		public LandCarbonDensity()
		{
		}

        public static string XmlNameStatic { get { return "land-carbon-densities"; } }
        public override string XmlName { get { return LandCarbonDensity.XmlNameStatic; } }

        public override void ParseXml( System.Xml.XmlNode aNode )
        {
            foreach( System.Xml.XmlNode node in aNode.ChildNodes )
            {
                if( node.Name == "above-ground-carbon-density" )
                {
                    this._avgAboveGroundCarbon = XmlHelper.GetValue<double>( node );
                }
                else if( node.Name == "below-ground-carbon-density" )
                {
                    this._avgBelowGroundCarbon = XmlHelper.GetValue<double>( node );
                }
                else if( node.Name == "mature-age" )
                {
                    double age = XmlHelper.GetValue<double>( node );
                    // A fractional mature age is rounded to the nearest year, so 2.5 becomes 2
                    // under banker's rounding.
                    this._matureAge = (int)Math.Round( age );
                }
                else
                {
                    XmlHelper.ProcessUnknownNode( this, node.Name );
                }
            }
        }


		public override void CompleteInit( double privateDiscountRateLand )
		{
            // Must run after ParseXml so the sigmoid table matches the parsed mature age.
            SetMatureAge( this._matureAge ); // Initialize the sigmoids
            _privateDiscountRate = privateDiscountRateLand;
        }

		public override void SetMatureAge( int matureAge )
		{
			this._matureAge = matureAge;

            // A mature age of 1 means no sigmoid is needed
            if( _matureAge > 1 )
            {
			    precalc_sigmoid_diff( matureAge );
            }
		}
        
		// Calculates the sigmoid term for each time step and saves the result in a vector.
		// This is done upfront for the run since all land uses of the same mature age
		// will use the sigmoid.
		private void precalc_sigmoid_diff( int matureAge )
		{
            // Tables are shared by mature age, so each age is computed only once.
            if( _precalcSigmoidHelper.ContainsKey( matureAge) )
            {
                return;
            }

            // Get the start and end years
            int startYear = CarbonModelUtil.StartYear;
            int endYear   = CarbonModelUtil.EndYear;
            int numYears = endYear - startYear + 1;
            double[] tempSigmoidHelper = new double[ numYears ];

            // The sigmoid formula is:
            // StockFraction(t) = (1 - exp( -3*t / (TimeScale) ) )^2
            // This can also be written in terms of the cumulative stock fraction between 
            // two end points as:
            // stockfrac(start,end) = sigmoid(end-begin) - sigmoid(start-begin)
            
            // Sigmoid value at zero
            double prevSigSum = Math.Pow( 1 - Math.Exp( - 0.0 / matureAge ), 2 );

            // Loop through all time steps
            for( int currYear = startYear; currYear <= endYear; ++currYear )
            {
                int currIndex = currYear - startYear;

                // Calculate the sigmoid
                double currentSigSum = Math.Pow( ( 1 - Math.Exp( -3.0 * ( currIndex + 1 ) / matureAge ) ), 2 );

                // Now take the difference to get the increment
                tempSigmoidHelper[ currIndex ] = currentSigSum - prevSigSum;

                // Assign the current sum to prev sum for next loop
                prevSigSum = currentSigSum;
            }

            _precalcSigmoidHelper.Add( matureAge, tempSigmoidHelper );
		}

		/// <summary>
		/// Set actual above ground carbon density value.
		/// </summary>
		/// <param name="aAboveGroundCarbonDensity"> Avg above ground carbon density value.</param>
		/// <param name="aYear"> Year for which to set avg above ground carbon density.</param>
		private void SetActualAboveGroundCarbonDensity( double aAboveGroundCarbonDensity, int aYear )
		{
			// The year argument is ignored, so the density is the same for all years.
			this._avgAboveGroundCarbon = aAboveGroundCarbonDensity;
		}

		/// <summary>
		/// Set actual below ground carbon density value.
		/// </summary>
		/// <param name="aBelowGroundCarbonDensity"> Avg below ground carbon density value.</param>
		/// <param name="aYear"> Year for which to set avg below ground carbon density.</param>
		private void SetActualBelowGroundCarbonDensity( double aBelowGroundCarbonDensity, int aYear )
		{
			this._avgBelowGroundCarbon = aBelowGroundCarbonDensity;
		}

		// Functions to access carbon density value.
		public override MyValue GetActualAboveGroundCarbonDensity( int year )
		{
			return (MyValue)_avgAboveGroundCarbon;
		}

		public override MyValue GetActualBelowGroundCarbonDensity( int year )
		{
			return (MyValue)_avgBelowGroundCarbon;
		}

        public override int MatureAge { get { return _matureAge; } }
	}
}
