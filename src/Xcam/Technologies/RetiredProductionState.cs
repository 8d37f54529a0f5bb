/*
 * Production state for a vintage that no longer runs: it is neither a new investment nor
 * operating, ignores any base output it is given, and reports zero for both calculated production
 * and output.
 */
using System.Collections.Generic;
using Xcam.Functions;
using Xcam.Markets;

namespace Xcam.Technologies
{
	public class RetiredProductionState: IProductionState
	{
		public static string XmlNameStatic { get { return "retired-production-state"; } }

		public virtual void SetBaseOutput( double baseOutput, int baseYear )
		{
		}

		public virtual bool IsNewInvestment { get { return false; } }

		public virtual bool IsOperating { get { return false; } }

		public virtual double CalcProduction(
			string regionName,
			string sectorName,
			double variableOutput,
			MarginalProfitCalculator marginalProfitCalc,
			double fixedOutputScaleFactor,
			List<IShutdownDecider> shutdownDeciders,
			int period, Marketplace marketplace )
		{
			return 0;
		}

		public double Output { get { return 0; } }
	}
}
