using System.Collections.Generic;
using Common;
using Xcam.Utils;

namespace Xcam.Emissions
{
	/// <summary>
	/// Summer class for cumulative emissions for the world.
	/// </summary>
	class EmissionsSummer : DefaultVisitor
	{
		/// <summary>
		/// Gets emissions by period.
		/// </summary>
		/// <param name="period">Period.</param>
		internal double GetEmissions( int period ) { return _emissionsByPeriod[ period ]; }

		/// <summary>
		/// Method that gets called when visiting a NonCO2Emission.
		/// </summary>
		/// <param name="ghg">The visted Emission.</param>
		/// <param name="period">The period.</param>
		public override void StartVisitGHG( Emission ghg, int period ) 
		{
			// Only count shared gases, like CO2.
			if( ghg.Name == _ghgName ) {
				// Periods with no matching gas are never added to, so their entry stays
				// uninitialised.
				_emissionsByPeriod[ period ] += ghg.GetEmission( period );
			}
		}

		/// <summary>
		/// The ghg to sum emissions from.
		/// </summary>
		string _ghgName;

		/// <summary>
		/// Emissions data.
		/// </summary>
		PeriodVector<MyValue> _emissionsByPeriod = new PeriodVector<MyValue>();

		/// <summary>
		/// Initializes a new instance of the <see cref="EmissionsSummer"/> class.
		/// </summary>
		/// <param name="ghgName">The GHG name to be summed for.</param>
		public EmissionsSummer( string ghgName ) { _ghgName = ghgName; }
	}
    
	/// <summary>
	/// A class to wrap EmissionsSummers, whose emissions it adds together, for gases that
	/// have multiple underlying gases, e.g. CO2 Abs.
	/// </summary>
	class GroupedEmissionsSummer : DefaultVisitor
	{
		/// <summary>
		/// The summers that each visited gas is passed to.
		/// </summary>
		List<EmissionsSummer> _emissionsSummers = new List<EmissionsSummer>();

		/// <summary>
		/// Adds a summer whose gas is summed with the others.
		/// </summary>
		/// <param name="summer">The summer.</param>
		internal void AddEmissionsSummer( EmissionsSummer summer ) { _emissionsSummers.Add( summer ); }

		/// <summary>
		/// Passes the visited gas to every summer; each counts only its own gas.
		/// </summary>
		/// <param name="ghg">The visted Emission.</param>
		/// <param name="period">The period.</param>
		public override void StartVisitGHG( Emission ghg, int period )
		{
			foreach( EmissionsSummer summer in _emissionsSummers ) {
				summer.StartVisitGHG( ghg, period );
			}
		}

		/// <summary>
		/// Gets the emissions of all the summers added together.
		/// </summary>
		/// <param name="period">Period.</param>
		internal double GetEmissions( int period )
		{
			double sum = 0;
			foreach( EmissionsSummer summer in _emissionsSummers ) {
				sum += summer.GetEmissions( period );
			}
			return sum;
		}
	}
}
