/*
 * Abstract base for solver steps that work on a SolutionInfoSet for one period and report a
 * ReturnCode. IsOfType and Create map each XML element name to one of seven component classes, and
 * CreateAndParse builds one and feeds it the element. A component calls StartMethod when a solve
 * begins, which names it to the shared calculation counter and clears its iteration history.
 */
using System.Collections.Generic;
using System.Xml;
using Xcam.Containers;
using Xcam.Utils;

namespace Xcam.Solutions
{
    abstract class SolverComponent : IParsable
    {

        #region Member variables
        protected World _world;
        protected CalcCounter _calcCounter;
        #endregion

        public abstract void ParseXml(XmlNode aNode);
        internal abstract void Init();
        internal abstract ReturnCode Solve(SolutionInfoSet solutionSet, int period);
        /// <summary>
        /// Values are fixed explicitly; LogNRbt starts from OriginalState before any result is
        /// known.
        /// </summary>
        internal enum ReturnCode
        {
            OriginalState = 0,
            Success = 1,
            FailureIterMaxReached = 2,
            FailureWrongDirection = 3,
            FailureSolutionSizeChanged = 4,
            FailureSingularMatrix = 5,
            FailureZeroGradient = 6,
            FailureUnknown = 7,
            Failure = 8
        }

        internal abstract string XmlName { get; }

        /// <summary>
        /// Filled by AddIteration with one name and relative excess demand per entry, and emptied
        /// by StartMethod.
        /// </summary>
        private List<IterationInfo> _pastIters = new List<IterationInfo>();
        private struct IterationInfo
        {
            private string _name;
            private double _RED;

            public IterationInfo(string name, double red)
            {
                _name = name;
                _RED = red;
            }
        }

        protected SolverComponent(World world, CalcCounter calcCounter)
        {
            _world = world;
            _calcCounter = calcCounter;
        }

        /// <summary>
        /// Must list the same names as Create; a name known here but not there makes Create return
        /// null.
        /// </summary>
        internal static bool IsOfType(string xmlName)
        {
            return (LogNewtonRaphson.XmlNameStatic == xmlName
                || BisectAll.XmlNameStatic == xmlName
                || LogNewtonRaphsonSaveDeriv.XmlNameStatic == xmlName
                || BisectOne.XmlNameStatic == xmlName
                || BisectPolicy.XmlNameStatic == xmlName
                || LogNRbt.XmlNameStatic == xmlName
                || LogBroyden.XmlNameStatic == xmlName
                );
        }

        /// <summary>
        /// Create returns null for an unknown name, and the ParseXml call then throws, so IsOfType
        /// should be checked first.
        /// </summary>
        internal static SolverComponent CreateAndParse(XmlNode node, World world,
            CalcCounter calcCounter)
        {
            SolverComponent retVal = Create(node.Name, world, calcCounter);
            retVal.ParseXml(node);
            return retVal;
        }

        internal static SolverComponent Create(string xmlName, World world, CalcCounter calcCounter)
        {
            SolverComponent retVal = null;
            if (LogNewtonRaphson.XmlNameStatic == xmlName)
            {
                retVal = new LogNewtonRaphson(world, calcCounter);
            }
            else if (BisectAll.XmlNameStatic == xmlName)
            {
                retVal = new BisectAll(world, calcCounter);
            }
            else if (LogNewtonRaphsonSaveDeriv.XmlNameStatic == xmlName)
            {
                retVal = new LogNewtonRaphsonSaveDeriv(world, calcCounter);
            }
            else if (BisectOne.XmlNameStatic == xmlName)
            {
                retVal = new BisectOne(world, calcCounter);
            }
            else if (BisectPolicy.XmlNameStatic == xmlName)
            {
                retVal = new BisectPolicy(world, calcCounter);
            }
            else if (LogNRbt.XmlNameStatic == xmlName)
            {
                retVal = new LogNRbt(world, calcCounter);
            }
            else if (LogBroyden.XmlNameStatic == xmlName)
            {
                retVal = new LogBroyden(world, calcCounter, 250, 0.0001, true);
            }
            return retVal;
        }

        /// <summary>
        /// Tells the shared counter which method is running, using XmlName, and drops iterations
        /// kept from any earlier solve.
        /// </summary>
        protected void StartMethod()
        {
            _calcCounter.SetCurrentMethod(XmlName);
            _pastIters.Clear();
        }

        protected void AddIteration(string solverName, double RED)
        {
            _pastIters.Add(new IterationInfo(solverName, RED));

        }
    }
}
