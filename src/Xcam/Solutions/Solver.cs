/*
 * Abstract base for top-level solvers that are built from XML elements and run one period at a
 * time; it holds the world and a calculation counter for subclasses. IsOfType and CreateAndParse
 * map element names to the three subclasses.
 */
using System.Xml;
using Xcam.Containers;
using Xcam.Utils;

namespace Xcam.Solutions
{
    public abstract class Solver : IParsable
    {

        #region Member variables
        protected World _world;
        protected CalcCounter _calcCounter;
        #endregion

        public abstract void ParseXml(XmlNode node);
        public abstract bool Solve(int period, SolutionInfoParamParser solutionInfoParamParser);
        internal abstract void Init();

         protected Solver(World world)
        {
            _world = world;
        }

        public static bool IsOfType(string xmlName)
        {
            return (xmlName == BisectPolicyNRSolver.XmlNameStatic ||
                xmlName == BisectionNRSolver.XmlNameStatic
                || xmlName == UserConfigurableSolver.XmlNameStatic);
        }

        /// <summary>
        /// Any element name other than the three handled leaves retVal null, and the ParseXml call
        /// then throws NullReferenceException.
        /// </summary>
        internal static Solver CreateAndParse(XmlNode node, World world)
        {

            Solver retVal = null;
            if (node.Name == "BisectionNRSolver")
            {
                retVal = new BisectionNRSolver(world);
            }
            else if (node.Name == "BisectPolicyNRSolver")
            {
                retVal = new BisectPolicyNRSolver(world);
            }
            else if (node.Name == "user-configurable-solver")
            {
                retVal = new UserConfigurableSolver(world);
            }
            retVal.ParseXml(node);
            return retVal;
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the same World and counter objects as the
        /// original.
        /// </summary>
        internal Solver Clone()
        {
            return MemberwiseClone() as Solver;
        }
    }
}
