namespace Xcam.Technologies
{
    using System.Collections.Generic;
    using Common;

    /// <summary>
    /// This class implements fix production state, mainly used in hydro subsector.
    /// Output of the technology is fixed, regardless of price.
    /// </summary>
    internal class FixedProductionState : IProductionState
    {
        internal const double FixedOutputDefault = -1.0;

        private MyValue _fixedOutput;

        public static string XmlNameStatic
        {
            get { return "fixed-production-state"; }
        }

        public void SetBaseOutput(double baseOutput, int baseYear)
        {
            Xcam.Utils.Util.Assert(baseOutput >= 0, "SetBaseOutput");
            // This must be called before CalcProduction, which asserts the value is initialized.
            // baseYear does not affect the stored value.
            _fixedOutput = baseOutput;
        }

        /// <summary>
        /// Gets whether this technology is new this period.
        /// </summary>
        public bool IsNewInvestment
        {
            // Always reports a new investment that is operating, in every period.
            get { return true; }
        }

        /// <summary>
        /// Gets whether this technology is operating this period.
        /// </summary>
        public bool IsOperating
        {
            get { return true; }
        }

        /// <summary>
        /// Calculate production based on the fixed output scaled by the fixed output scale factor.
        /// </summary>
        /// <param name="regionName">regionName</param>
        /// <param name="sectorName">Name of the sector.</param>
        /// <param name="variableOutput">The variable demand.</param>
        /// <param name="marginalProfitCalc">Tech's marginal profit calculator.</param>
        /// <param name="fixedOutputScaleFactor">The fixed output scale factor.</param>
        /// <param name="shutdownDeciders">The shutdown deciders.</param>
        /// <param name="period">The period.</param>
        /// <param name="marketplace">The marketplace object.</param>
        /// <returns>The production.</returns>
        public double CalcProduction(string regionName, string sectorName, double variableOutput,
            MarginalProfitCalculator marginalProfitCalc, double fixedOutputScaleFactor, List<IShutdownDecider> shutdownDeciders,
            int period, Markets.Marketplace marketplace)
        {
            Xcam.Utils.Util.Assert(_fixedOutput.IsInited, "CalcProduction");

            // Example: a fixed output of 50 with a scale factor of 0.8 gives 40. Variable demand
            // and prices have no effect.
            return _fixedOutput * fixedOutputScaleFactor;
        }

        /// <summary>
        /// Gets the technology's output.
        /// </summary>
        public double Output
        {
            // The unscaled value; the scale factor is applied only in CalcProduction.
            get { return _fixedOutput; }
        }
    }
}
