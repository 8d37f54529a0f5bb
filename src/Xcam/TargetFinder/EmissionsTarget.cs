using Xcam.Containers;
using Xcam.Utils;

namespace Xcam.TargetFinder
{
    /// <summary>
    /// A target on the world's emissions of a gas: the emissions of a year, summed over the
    /// regions, against the target value.
    /// </summary>
    class EmissionsTarget : Target
    {
        /// <summary>
        /// World emissions per period from the last update.
        /// </summary>
        double[] _emissions;

        public EmissionsTarget(double targetValue, int firstTaxYear) : base(targetValue, firstTaxYear)
        {
        }

        public static string XmlNameStatic => "emissions-target";

        public override void Update(Scenario scenario, string gas)
        {
            var modeltime = Modeltime.Instance;
            _emissions = new double[modeltime.MaxPeriod];
            foreach (Curve curve in scenario.GetEmissionsQuantityCurves(gas).Values)
            {
                for (int per = 0; per < _emissions.Length; ++per)
                {
                    _emissions[per] += curve.GetY(modeltime.PeriodToYear(per));
                }
            }
        }

        /// <summary>
        /// Emissions above the target give a positive status, for example 0.1 for 110 against a
        /// target of 100.
        /// </summary>
        public override double GetStatus(int year)
        {
            int targetYear = year == ITarget.UseMaxTargetYearFlag ? YearOfMaxTargetValue : year;
            double emissions = _emissions[Modeltime.Instance.YearToPeriod(targetYear)];
            return (emissions - _targetValue) / _targetValue;
        }

        /// <summary>
        /// The first year of highest emissions from the first tax year on.
        /// </summary>
        public override int YearOfMaxTargetValue
        {
            get
            {
                var modeltime = Modeltime.Instance;
                int maxPeriod = modeltime.YearToPeriod(_firstTaxYear);
                for (int per = maxPeriod + 1; per < _emissions.Length; ++per)
                {
                    if (_emissions[per] > _emissions[maxPeriod])
                    {
                        maxPeriod = per;
                    }
                }
                return modeltime.PeriodToYear(maxPeriod);
            }
        }
    }
}
