using Common;
using Xcam.CarbonModels;
using Xcam.Climates;
using Xcam.Utils;
using Modeltime = Xcam.Utils.Modeltime;

namespace Xcam.Emissions
{
	/// <summary>
	/// Summer class for cumulative emissions for the world.
	/// </summary>
	class LUCEmissionsSummer : DefaultVisitor
	{
		/// <summary>
		/// Gets emissions by period.
		/// </summary>
		/// <param name="year">The year</param>
		internal double GetEmissions( int year )
		{
			return _emissionsByYear[ year ];
		}

		/// <summary>
		/// The ghg to sum emissions from.
		/// </summary>
		string _ghgName;

		/// <summary>
		/// Emissions data.
		/// </summary>
		YearVector<MyValue> _emissionsByYear;

		/// <summary>
		/// Initializes a new instance of the <see cref="LUCEmissionsSummer"/> class.
		/// </summary>
		/// <param name="ghgName">The GHG name to be summed for.</param>
		public LUCEmissionsSummer( string ghgName )
		{
			_ghgName = ghgName;
			
			// The vector covers the whole model range so that any year in a time step can be
			// indexed.
			int startYear = Modeltime.Instance.StartYear;
			int endYear = Modeltime.Instance.EndYear;
			_emissionsByYear = new YearVector<MyValue>( startYear, endYear );
		}

		/// <summary>
		/// Method that gets called when visiting carbon calc.
		/// </summary>
		/// <param name="carbonCalc">The carbon calc.</param>
		/// <param name="period">The period.</param>
		public override void StartVisitCarbonCalc( ICarbonCalc carbonCalc, int period )
		{
            int fYear = Modeltime.Instance.PeriodToYear( period );

            if( _ghgName == "CO2NetLandUse" ) {
                // Adds every year in the period's time step. For example, with a 5-year step
                // ending 2020, it covers 2016 through 2020.
                for( int i = fYear - Modeltime.Instance.GetTimeStep( period ) + 1; i <= fYear; i++ ) {
                    _emissionsByYear[ i ] += carbonCalc.GetNetLandUseChangeEmission( i );
                }
            }

            else if ( _ghgName == MagiccModel.NetDefor80sName ) {
                double netDefor80s = 0.0;
                // Averages adjacent yearly values for 1980–1990, giving a trapezoid sum over ten
                // intervals, then divides by 10 for a yearly mean.
                for ( int i = 1980; i < 1990; i++ ) {
                    netDefor80s += ( carbonCalc.GetNetLandUseChangeEmission( i ) + carbonCalc.GetNetLandUseChangeEmission( i + 1 ) ) / 2;
                }
                // Each visit adds this amount to the period's end year, so visiting more than one
                // carbon calc adds their contributions together.
                _emissionsByYear[ fYear ] += netDefor80s / 10;
            }
		}

		/// <summary>
		/// Gets if the emissions were set.
		/// </summary>
		/// <returns><c>true</c>, if emissions are set, <c>false</c> otherwise.</returns>
		/// <param name="year">The year.</param>
		internal bool AreEmissionsSet( int year )
		{
			// A year that no visit has reached reads as not set.
			return _emissionsByYear[ year ].IsInited;
		}
	}
}
