/*
 * Production state for existing capacity whose output is a fixed base output reduced by shutdown
 * decisions. SetBaseOutput must be called before CalcProduction, which asserts that the base
 * output and year are set. CalcProduction then multiplies the base output by
 * fixedOutputScaleFactor and by the product of every shutdown decider's coefficient. The last
 * output and coefficient stay readable through Output and ShutdownCoef.
 */
using System.Collections.Generic;
using Common;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Technologies
{
    public class VintageProductionState : IProductionState
    {
        int _initialYear = -1;
        MyValue _baseOutput;
        double _shutdownCoef;
        double _output;

        public static string XmlNameStatic { get { return "vintage-production-state"; } }

        public virtual void SetBaseOutput(double baseOutput, int baseYear)
        {
            Util.Assert(baseOutput >= 0);
            _baseOutput = baseOutput;
            _initialYear = baseYear;
        }

        public virtual bool IsNewInvestment => false;

        public virtual bool IsOperating => true;

        public virtual double CalcProduction(string regionName, string sectorName, double variableOutput,
            MarginalProfitCalculator marginalProfitCalc, double fixedOutputScaleFactor,
            List<IShutdownDecider> shutdownDeciders, int period, Marketplace marketplace)
        {
            /*! \pre The base has been initialized and has a valid time period. */
            Util.Assert(_baseOutput.IsInited && _initialYear != -1);

            var shutdownCoef = CalcShutdownCoefficient(regionName, sectorName, shutdownDeciders, marginalProfitCalc, period, marketplace);
            // For example, a base output of 100, deciders returning 0.8 and 0.5, and a scale
            // factor of 1 give 100 × 0.4 = 40.
            _output = _baseOutput * shutdownCoef * fixedOutputScaleFactor;

            return _output;
        }

        double CalcShutdownCoefficient(string regionName, string sectorName, 
            List<IShutdownDecider> shutdownDeciders, MarginalProfitCalculator marginalProfitCalc, 
            int period, Marketplace marketplace)
        {
            _shutdownCoef = 1;

            // The coefficient is reset to 1 on each call, so with no deciders it stays 1 and no
            // marginal profit is computed.
            if (shutdownDeciders == null) {
                return _shutdownCoef;
            }

            // Marginal profit is computed once and passed to every decider.
            var productionTechMargProfit = marginalProfitCalc.CalcShortTermMarginalProfit(regionName, sectorName, period);

            foreach (var decider in shutdownDeciders) {
                _shutdownCoef *= decider.CalcShutdownCoef(null, productionTechMargProfit, regionName, sectorName,
                    _initialYear, period, marketplace);
            }
            return _shutdownCoef;
        }

        public double Output => _output;

        public double ShutdownCoef => _shutdownCoef;
    }
}
