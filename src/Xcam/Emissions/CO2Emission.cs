using System.Xml;
using System.Collections.Generic;
using System.Linq;
using Common;
using Xcam.Containers;
using Xcam.Utils;
using Xcam.Technologies;
using Xcam.Functions;

namespace Xcam.Emissions
{
    /// <summary>
    /// CO2 accounting: carbon in inputs minus carbon in outputs, less any captured amount, priced
    /// at the carbon market price.
    /// </summary>
    class CO2Emission : Emission
    {
        internal const string EmissionName = "CO2";

        /// <summary>
        /// Starts filled with -1, so a period never calculated reads -1 rather than 0.
        /// </summary>
        PeriodVector<double> _emissionsInput = new PeriodVector<double>(-1);
        PeriodVector<double> _emissionsOutput = new PeriodVector<double>(-1);

        public CO2Emission() : base()
        {
            _name = EmissionName;
            _emissionsUnit = "MTC";
        }

        public static string XmlNameStatic => EmissionName;
        internal override string XmlName => XmlNameStatic;

        internal override Emission Clone()
        {
            CO2Emission co2Clone = base.Clone() as CO2Emission;
            // The clone gets fresh vectors so it does not share results with the source. These use
            // the default fill, not -1.
            co2Clone._emissionsInput = new PeriodVector<double>();
            co2Clone._emissionsOutput = new PeriodVector<double>();
            return co2Clone;
        }

        internal override double GetGHGValue(string regionName, List<IInput> inputs, List<IOutput> outputs, ICaptureComponent sequestrationDevice, int period)
        {
            //NOTE: In SGM there is no default storage cost and the fraction removed is implicitely defined as zero. Since storage costs and removal fractions are fraction dependent, their value can only be calculated here and not in CalcEmission(...).

            double dSequesteredCost = (sequestrationDevice != null ? sequestrationDevice.GetStorageCost(regionName, _name, period) : 0);

            double dFractionRemoved = (sequestrationDevice != null ? sequestrationDevice.GetRemoveFraction(_name) : 0);

            // The market is cached in InitCalc, which must run first.
            double dCarbonTax = _cachedMarket.GetPrice(_name, regionName, period, false);
            if (dCarbonTax == 1e6)
            {
                dCarbonTax = 0;
            }

            double dOutputSum = CalcOutputCoef(outputs, period);
            double dInputSum = CalcInputCoef(inputs, period);

            // When net carbon is negative and there is no tax, flipping the storage cost keeps the
            // sequestration term's sign consistent with the negative net quantity.
            if (dInputSum - dOutputSum < 0 && dCarbonTax == 0)
            {
                dSequesteredCost *= -1;
            }

            //Note: 2.212 converts Gtog to tons CO2 in SGM
            //Also uses units of energy per dollar instead of dollar per volume energy
            return ((1 - dFractionRemoved) * dCarbonTax + dFractionRemoved * dSequesteredCost) * (dInputSum - dOutputSum) / 2.212 * CVRT_TG_MT;
        }

        internal override void CalcEmission(string regionName, List<IInput> inputs, List<IOutput> outputs, GDP gdp, ICaptureComponent sequestrationDevice, int period)
        {
            double inputEmissions = CalcInputCO2Emissions(inputs, regionName, period);
            double outputEmissions = CalcOutputEmissions(outputs, period);
            double netEmissions = inputEmissions - outputEmissions;

            if (sequestrationDevice != null)
            {
                // Capture is applied to net emissions before storing. Output-side emissions are
                // never captured.
                double dSequesteredAmount = sequestrationDevice.CalcSequesteredAmount(regionName, _name, netEmissions, period);

                netEmissions -= dSequesteredAmount;
            }

            // _emissions must be set before AddEmissionsToMarket, which reads this period's value.
            _emissions[period] = netEmissions;
            _emissionsInput[period] = inputEmissions;
            _emissionsOutput[period] = outputEmissions;

            AddEmissionsToMarket(regionName, period);
        }

        internal override void CopyGHGParameters(Emission prevGHG)
        {
            // Carbon value and related variables are initialized in parent's init, so nothing to do here.
        }

        //! Carbon infor are already completed in parent's completeInit, so just need to do parse
        protected override bool ParseDerivedClassXml(XmlNode node)
        {
            // CO2 has no extra child nodes, so every node other than emissions-unit goes to
            // ProcessUnknownNode.
            return false;
        }

        protected double CalcInputCoef(List<IInput> inputs, int period)
        {
            double sum = 0;
            for (int i = 0; i < inputs.Count; ++i)
            {
                // Inputs with zero or negative coefficients add nothing to the carbon coefficient
                // sum.
                if (inputs[i].GetCoefficient(period) > 0)
                {
                    sum += inputs[i].GetCO2EmissionsCoefficient(_name, period) * inputs[i].GetCoefficient(period);
                }
            }
            return sum;
        }

        protected double CalcOutputCoef(List<IOutput> outputs, int period)
        {
            double summedCoef = 0;

            // loop through each output
            for (int i = 0; i < outputs.Count; ++i)
            {
                summedCoef += outputs[i].GetEmissionsPerOutput(_name, period);
            }
            return summedCoef;
        }

        //! calculate CO2 emission from inputs
        protected double CalcInputCO2Emissions(List<IInput> inputs, string regionName, int period)
        {
            double inputEmissions = 0;

            // loop through each input
            foreach (IInput currInput in inputs)
            {
                // compute the emission:  coef * physical demand
                // Note: we're only talking CO2 emissions here

                // get the carbon content of the input
                double carbonContent = currInput.GetCO2EmissionsCoefficient(_name, period);

                // Unlike CalcInputCoef, every input counts here, whatever the sign of its
                // coefficient.
                inputEmissions += currInput.GetPhysicalDemand(period) * carbonContent;

                // coef is supposed to be tonne-C/GJ and physical demand is GJ, thus emissions is tonne-C
            }

            return inputEmissions;
        }

        // Calculates emissions from outputs
        protected double CalcOutputEmissions(List<IOutput> outputs, int period)
        {
            double outputEmissions = 0;

            // loop through each output
            for (int i = 0; i < outputs.Count; ++i)
            {
                // compute the emission:  coef * physical output
                // note that the sign of coef is already negative,
                // so that emissions * coef > 0 => + emissions, whereas
                // emissions * coef < 0 => sequestration of emissions

                // capture of emissiosn from output is zero.
                // capture must be applied at the source of the emissions.
                outputEmissions += outputs[i].GetEmissionsPerOutput(_name, period) * outputs[i].GetPhysicalOutput(period);
            }
            return outputEmissions;
        }

        internal double GetInputEmission(int period)
        {
            return _emissionsInput[period];
        }

        internal double GetOutputEmission(int period)
        {
            return _emissionsOutput[period];
        }
    }
}
