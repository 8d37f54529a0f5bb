using System;
using MathNet.Numerics.LinearAlgebra.Double;
using Xcam.Containers;
using Xcam.Markets;

namespace Xcam.Solutions
{
    /// <summary>
    /// The log excess-demand function of the solvable markets: x holds the log prices of the
    /// solvable set in order, and F(x) the log excess demand of each of those markets.
    /// </summary>
    class LogEDFun
    {
        private SolutionInfoSet _solutionSet;
        private World _world;
        private Marketplace _marketplace;
        private int _period;

        public LogEDFun(SolutionInfoSet solutionSet, World world, Marketplace marketplace, int period)
        {
            _solutionSet = solutionSet;
            _world = world;
            _marketplace = marketplace;
            _period = period;
        }

        /// <summary>
        /// Sets each solvable price to exp(x[i]), runs the model and writes each market's log
        /// excess demand to fx. The markets keep the prices and quantities of this evaluation.
        /// </summary>
        public void Execute(Vector x, Vector fx)
        {
            for (int i = 0; i < x.Count; i++)
            {
                _solutionSet.GetSolvable(i).Price = Math.Exp(x[i]);
            }

            // Supplies and demands add up during a calc, so they are cleared first.
            _marketplace.NullSuppliesAndDemands(_period);
            _world.Calc(_period);

            for (int i = 0; i < fx.Count; i++)
            {
                fx[i] = _solutionSet.GetSolvable(i).LogED;
            }
        }

        /// <summary>
        /// Called by fdjac before it evaluates column j. There is no table of stored partial
        /// derivatives, and markets only accumulate supply and demand, so a calc of part of the
        /// ordering would leave the other markets empty: the next Execute runs the whole model.
        /// </summary>
        public void Partial(int j)
        {
        }
    }
}
