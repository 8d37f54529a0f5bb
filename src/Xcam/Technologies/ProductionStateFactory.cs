using Common;
using Xcam.Utils;

namespace Xcam.Technologies {
	class ProductionStateFactory {
		/// <summary>
		/// A fixedOutput of -1 means there is no fixed output. The vintage state applies strictly
		/// after the invest year and strictly before invest year + lifetime; everything else is
		/// retired.
		/// </summary>
		internal static IProductionState Create(int investYear, int lifetimeYears, double fixedOutput, double initialOutput, int period) {
			IProductionState pState;
			int year = Modeltime.Instance.PeriodToYear(period);
			if(investYear == year) {
				// If we have the fixed output coef then we want to set the base output to it.
				if(fixedOutput != -1) {
					pState = new FixedProductionState();
					pState.SetBaseOutput(fixedOutput, investYear);
				}
				else {
					pState = new VariableProductionState();
				}
			}
			else if(year > investYear && (investYear + lifetimeYears) > year) {
				Util.Assert(period > 0);
				pState = new VintageProductionState();
				pState.SetBaseOutput(initialOutput, investYear);
			}
			else {
				pState = new RetiredProductionState();
			}
			return pState;
		}
	}
}
