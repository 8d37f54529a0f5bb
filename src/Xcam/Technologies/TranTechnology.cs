using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Xcam.Containers;
using Xcam.Functions;
using Xcam.Utils;
using Common;

namespace Xcam.Technologies
{
    /// <summary>
	/// This is a version of the Technology class tailored to the transportation sector. Transportation technologies are
	/// normally defined in terms of output rather than input, and we need to know utiliziation rates, or other scaling
	/// factors. Examples include average load factors, capacity utilization,and the like.
	/// </summary>
	public class TranTechnology : Technology
    {
        /// <summary>
        /// Factor applied to the service demand passed to the production function and divided out
        /// again when back-calculating calibration output, so both paths must keep using the same
        /// value.
        /// </summary>
        public const double ECONV = 1.055e-9;

        /// <summary>
        /// Defaults to 1 so a technology without a loadFactor element neither scales output nor
        /// cost; a parsed zero is reset to 1 in InitCalc.
        /// </summary>
        double _loadFactor = 1;

        public TranTechnology(string name, int year) : base(name, year) { }

        public static string XmlNameStatic { get { return "tranTechnology"; } }
        public override string XmlName { get { return XmlNameStatic; } }

        /// <summary>
        /// Handles only loadFactor; returning false for any other node leaves it unclaimed by this
        /// class.
        /// </summary>
        protected override bool ParseDerivedClassXml(XmlNode node)
        {
            if (node.Name == "loadFactor")
            {
                _loadFactor = XmlHelper.GetValue<double>(node);
            }
            else
            {
                return false;
            }
            return true;
        }

        public override void InitCalc(string regionName, string sectorName, Containers.Info subsecInfo, Demographics.Demographic demographic, PreviousPeriodInfo prevPeriodInfo, int period)
        {
            base.InitCalc(regionName, sectorName, subsecInfo, demographic, prevPeriodInfo, period);

            // check validity of inputs
            if(_loadFactor == 0)
            {
                _loadFactor = 1;
                string tempStr = string.Format("LoadFactor was zero in technology: {0}. Reset to 1.", _name);
                Logger.DebugLog.Log(Logger.Level.Error, tempStr);
            }
        }

        /// <summary>
        /// Emission values are subtracted and output values added, and the net is scaled by the
        /// same factors as energy cost so it can be netted against input cost in CalcCost.
        /// </summary>
        protected override double CalcSecondaryValue(string regionName, int period)
        {
            double tranSecondaryValue = 0;
            foreach (Emissions.Emission ghg in _ghgs)
            {
                tranSecondaryValue -= ghg.GetGHGValue(regionName, _inputs, _outputs, _captureComponent, period);
            }

            foreach (var tempOutput in _outputs)
            {
                tranSecondaryValue += tempOutput.GetValue(regionName, _captureComponent, period);
            }

            // Example: a net value of 1 becomes 1 * 1055 / 1e9 * 2.212, about 2.33e-6.
            tranSecondaryValue = tranSecondaryValue * 1055.0 / 1e9 * 2.212;

            return tranSecondaryValue;
        }

        protected override double GetTotalInputCost(string regionName, string sectorName, int period)
        {
            return GetEnergyCost(regionName, sectorName, period) +
                    GetNonEnergyCost(regionName, sectorName, period);
        }

        public override double GetEnergyCost(string regionName, string sectorName, int period)
        {
            double energyCost = 0;

            // Only inputs flagged as energy get the unit conversion; all others go through
            // GetNonEnergyCost unconverted, so each input is counted exactly once.
            foreach (var input in _inputs)
            {
                if (input.HasTypeFlag(InputType.Energy))
                {
                    // 1Btu = 1055 Joules = 1.05505585262 kiloJoule
                    // 1GJ = 1e9/1055 Btu
                    energyCost += input.GetPrice(regionName, period) * input.GetCoefficient(period) / _alphaZero * 1055.0 / 1e9 * 2.212;
                }
            }

            return energyCost;
        }

        double GetNonEnergyCost(string regionName, string sectorName, int period)
        {
            double nonEnergyCost = 0;

            foreach(var input in _inputs)
            {
                if (!input.HasTypeFlag(InputType.Energy))
                {
                    nonEnergyCost += input.GetPrice(regionName, period) * input.GetCoefficient(period) / _alphaZero;
                }
            }

            return nonEnergyCost;
        }

        public override void CalcCost(string regionName, string sectorName, int period)
        {
            // Cost is per unit of service, so dividing by the load factor turns it into cost per
            // passenger or ton; example: cost 10 with load factor 2 gives 5.
            double cost = GetTotalInputCost(regionName, sectorName, period) * _pMultiplier
                - CalcSecondaryValue(regionName, period);
            // Floored at SmallNumber so a large secondary value never yields a zero or negative
            // cost.
            _costs[period] = Math.Max(cost / _loadFactor, Util.SmallNumber);
        }

        // This is the routine that calculates the amount of fuel (and other inputs) that is
        // needed in the subsequent period given the total demand for transportation and the 
        // characteristics of the transportation vehicle (either class or mode).  This is done
        // by calculating the passenger or ton miles implied by the demand, and then the 
        // change in the fraction of passenger miles that occurs from the start (period=0) of
        // the simulation.
        public override void Production(string regionName, string sectorName, double variableDemand, double fixedOutputScaleFactor,
             double subsecShare, GDP gdp, int period)
        {
            // A fixed output scale factor other than 1 is only allowed when no variable demand is
            // sent.
            Util.Assert(fixedOutputScaleFactor == 1f || variableDemand == 0, "Production", "D:\\Proejct_VS\\Main\\src\\XcamCore\\Technologies\\TranTechnology.cs");
            //For variable technologies, demand should be greater than or equal to 0
            Util.Assert(variableDemand >= 0 && Util.IsValidNumber(variableDemand), "Production", "D:\\Proejct_VS\\Main\\src\\XcamCore\\Technologies\\TranTechnology.cs");
            //If fixed output, there should be no variable demand sent to this technology
            Util.Assert(_fixedOutput == FixedOutputDefault || Util.IsEqual(variableDemand, 0, 1e-10), "Production", "D:\\Proejct_VS\\Main\\src\\XcamCore\\Technologies\\TranTechnology.cs");
            Util.Assert(_productionStates[period] != null, "Production", "D:\\Proejct_VS\\Main\\src\\XcamCore\\Technologies\\TranTechnology.cs");

            // A non-operating state produces nothing, so inputs, emissions and outputs are left
            // unset for this period.
            if (!_productionStates[period].IsOperating)
            {
                return;
            }

            MarginalProfitCalculator marginalProfitCalc = new MarginalProfitCalculator(this);

            double output = _productionStates[period].CalcProduction(regionName, sectorName, variableDemand,
                marginalProfitCalc, fixedOutputScaleFactor, _shutdownDeciders, period, _marketplace);

            // Demand for technology (in energy service units) equals the output from the technology
            // adjusted for load (or capacity) factors

            double totalTechService = output / _loadFactor * ECONV;

            _productionFunction.CalcDemand(_inputs, totalTechService, regionName, sectorName, 1f, subsecShare,
                ShareInSubsector, period, 0.0, _alphaZero, 0.0, 0.0, null);

            CalcEmissionsAndOutputs(regionName, output, gdp, period);
        }

        public override double GetCalibrationOutput(bool hasRequiredInput, string requiredInput, int period)
        {
            Util.Assert(!hasRequiredInput || (!string.IsNullOrEmpty(requiredInput) && requiredInput != "allInputs"), "GetCalibrationOutput", "D:\\Proejct_VS\\Main\\src\\XcamCore\\Technologies\\TranTechnology.cs");

            // -1 signals that this technology supplies no calibration output: no state, existing
            // capacity, or lacking the required input.
            if(_productionStates[period] == null) {
                return -1;
            } else if (!_productionStates[period].IsNewInvestment) {
                return -1;
            }

            // Check if it has the required input, return -1 if not
            if (hasRequiredInput && !HasInput(requiredInput)) {
                return -1;
            }

            // An explicit calibration value takes precedence and is scaled by the load factor like
            // the input-derived value.
            if (_calValue != null) {
                return _calValue.CalOutput * _loadFactor;
            }

            var calOutput = -1.0;
            var calPass = -1.0;
            var calFuel = -1.0;

            for (int i = 0; i < _inputs.Count; i++) {
                var currInput = _inputs[i];
                if (!hasRequiredInput || currInput.Name == requiredInput) {
                    var calQty = currInput.GetCalibrationQuantity(period);

                    // Only the first input with a non-negative calibration quantity is used; the
                    // loop breaks once one is found.
                    if (calOutput < 0.0) {
                        calOutput = -1.0;
                        if (calQty >= 0.0) {
                            calFuel = calQty;
                            // Inverts Production: fuel / coefficient * alphaZero / ECONV gives
                            // service, and multiplying by the load factor gives output.
                            calPass = calFuel / currInput.GetCoefficient(period) * _alphaZero / ECONV;
                            calOutput = calPass * _loadFactor;
                            break;
                        }
                    }
                }
            }
            return calOutput;
        }

        protected override void AcceptDerived(IVisitor visitor, int period)
        {
            visitor.StartVisitTranTechnology(this, period);
            visitor.EndVisitTranTechnology(this, period);
        }

        public override void DoInterpolation(Technology prevTech, Technology nextTech)
        {
            base.DoInterpolation(prevTech, nextTech);

            TranTechnology prevTran = prevTech as TranTechnology;
            TranTechnology nextTran = nextTech as TranTechnology;

            Util.Assert(prevTran != null, "DoInterpolation", "D:\\Proejct_VS\\Main\\src\\XcamCore\\Technologies\\TranTechnology.cs");
            Util.Assert(nextTran != null, "DoInterpolation", "D:\\Proejct_VS\\Main\\src\\XcamCore\\Technologies\\TranTechnology.cs");

            // The load factor is interpolated linearly by year between neighbouring technologies,
            // like the base-class values.
            _loadFactor = Util.LinearInterpolateY(_year, prevTran.Year, nextTran.Year, prevTran.LoadFactor, nextTran.LoadFactor);
        }

        public double LoadFactor => _loadFactor;

        public override List<global::Common.ParameterDef> GetParameters(int period, string outputUnit, string priceUnit)
        {
            var parmDefs = base.GetParameters(period, outputUnit, priceUnit);

            // Exposes the load factor as an editable parameter alongside those from the base
            // class.
            string category = "tech-trn";

            ParameterDef prmDef = new ParameterDef()
            {
                IsEditable = true,
                Unit = "pass or ton",
                Category = category,
                XmlName = "loadFactor",
                DisplayName = "<loadFactor",
                Value = _loadFactor
            };

            parmDefs.Add(prmDef);
            return parmDefs;
        }
    }
}
