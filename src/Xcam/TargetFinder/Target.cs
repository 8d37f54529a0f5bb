using Xcam.Climates;
using Xcam.Containers;
using Xcam.Utils;
using static Xcam.Utils.Logger;

namespace Xcam.TargetFinder
{
    /// <summary>
    /// Base of the policy targets: a value to reach and the first year a tax may apply.
    /// </summary>
    abstract partial class Target : ITarget
    {
        protected double _targetValue;
        protected int _firstTaxYear;

        protected Target(double targetValue, int firstTaxYear)
        {
            _targetValue = targetValue;
            _firstTaxYear = firstTaxYear;
        }

        public abstract int YearOfMaxTargetValue { get; }
        public abstract void Update(Scenario scenario, string gas);
        public abstract double GetStatus(int year);

        /// <summary>
        /// Makes the target with the given XML name. Concentration, forcing and temperature
        /// targets read a climate model's results, which this model does not compute, so they
        /// give null like an unknown name.
        /// </summary>
        internal static ITarget Create(string type, IClimateModel climate, double targetValue, int firstTaxYear)
        {
            if (type == EmissionsTarget.XmlNameStatic)
            {
                return new EmissionsTarget(targetValue, firstTaxYear);
            }

            string msg;
            if (type == "concentration-target" || type == "forcing-target" || type == "temperature-target")
            {
                msg = string.Format("Target type {0} needs climate model results, which are not computed.", type);
            }
            else
            {
                msg = string.Format("Could not create unknown target type {0}.", type);
            }
            Logger.TargetFinderLog.Log(Level.Error, msg);
            Logger.Default.Log(Level.Error, msg);
            return null;
        }
    }
}
