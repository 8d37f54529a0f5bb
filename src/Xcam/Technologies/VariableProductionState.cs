/*
 * Production state whose output is just the variable demand it receives. CalcProduction asserts
 * that variableOutput is non-negative, then stores and returns it, ignoring the scale factor,
 * shutdown deciders and marketplace. It always reports itself as an operating new investment.
 */
using System.Collections.Generic;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Technologies
{
    public class VariableProductionState : IProductionState
    {
        public static string XmlNameStatic { get { return "variable-production-state"; } }

        double _output = 0;

        /// <summary>
        /// Base output has no effect here, because output comes only from each CalcProduction call.
        /// </summary>
        public void SetBaseOutput(double baseOutput, int baseYear)
        {
            //Do nothing
        }

        public bool IsNewInvestment => true;

        public bool IsOperating => true;

        public double CalcProduction(string regionName, string sectorName, double variableOutput, 
            MarginalProfitCalculator marginalProfitCalc, double fixedOutputScaleFactor,
            List<IShutdownDecider> shutdownDeciders, int period, Marketplace marketplace)
        {
            /*!
             *  \pre For this calc we should always output the variableOutput
             *
             */
            Util.Assert(variableOutput >= 0);

            _output = variableOutput;
            return _output;
        } 

        public double Output => _output;
    }
}
