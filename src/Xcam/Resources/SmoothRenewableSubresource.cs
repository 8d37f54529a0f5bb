/*
 * Renewable subresource whose annual production follows a cost curve of the effective price,
 * scaled by a mild price response, a GDP factor and the maximum subresource size. Parsing sets the
 * curve's mid price and exponent plus a price exponent, and CompleteInit rejects non-positive
 * curve parameters. InitCalc must run for the periods in order: it accumulates technical change
 * and lowers the curve's mid price by it. AnnualSupply then computes production, reports it to the
 * new-vintage technology and integrates cumulative production.
 */
using System;
using System.Xml;
using Xcam.Utils;
using Common;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Technologies;

namespace Xcam.Resources
{
    internal class SmoothRenewableSubresource : SubRenewableResource
    {
        public static new string XmlNameStatic
        {
            get { return "smooth-renewable-subresource"; }
        }

        public override string XmlName => XmlNameStatic;

        /// <summary>
        /// The mid price as parsed; InitCalc derives each period's curve mid price from it, so it
        /// has to keep the input value.
        /// </summary>
        private double _midPrice;
        private double _priceExponent = 0.01;
        private CostCurve _costCurve = new CostCurve();

        public SmoothRenewableSubresource()
        {
        }

        protected override bool ParseDerivedClassXml(XmlNode node)
        {
            if (base.ParseDerivedClassXml(node))
            {
                // nothing else to process
                return true;
            }

            if (node.Name == "mid-price")
            {
                _midPrice = XmlHelper.GetValue<double>(node);
                _costCurve.MidPrice = _midPrice;
            }
            else if (node.Name == "curve-exponent")
            {
                _costCurve.CurveExponent = XmlHelper.GetValue<double>(node);
            }
            else if (node.Name == "price-exponent")
            {
                _priceExponent = XmlHelper.GetValue<double>(node);
            }
            else
            {
                return false;
            }

            return true;
        }

        internal override void CompleteInit(string regionName, string resourceName, Info sectorInfo,
            Marketplace marketplace)
        {
            base.CompleteInit(regionName, resourceName, sectorInfo, marketplace);

            if (_costCurve.MidPrice <= 0 || _costCurve.CurveExponent <= 0)
            {
                var msg = $"Invalid input parameter(s) to {XmlNameStatic}";
                Logger.DebugLog.Log(Logger.Level.Severe, msg);
                throw new ApplicationException(msg);
            }
        }

        internal override void InitCalc(string regionName, string resourceName, Info sectorInfo, int period,
            Marketplace marketplace)
        {
            base.InitCalc(regionName, resourceName, sectorInfo, period, marketplace);

            if (period == 0)
            {
                _cumulativeTechChange[period] = 1.0;
            }
            else
            {
                // Reads the previous period's factor, so periods must be initialized in order.
                // Example: a technical change of 0.01 over a 5-year step multiplies the previous
                // factor by 1.01^5, about 1.051.
                _cumulativeTechChange[period] = _cumulativeTechChange[period - 1] *
                                                Math.Pow(1 + _techChange[period],
                                                    Modeltime.Instance.GetTimeStep(period));
            }

            // Example: a mid price of 10 with a factor of 1.051 gives a curve mid price of about
            // 9.51.
            _costCurve.MidPrice = _midPrice / _cumulativeTechChange[period];
        }

        internal override void AnnualSupply(string regionName, string resourceName, int period, GDP gdp, double price)
        {
            var tech = _technology.GetNewVintageTechnology(period);
            tech.CalcCost(regionName, resourceName, period);
            // Market price plus the period's price adder, minus the technology's cost for the
            // period.
            var effectivePrice = price + _priceAdder[period] - tech.GetCost(period);
            var newProd = _costCurve.Calculate(effectivePrice);

            // A positive price p raises output by (1 + p / (5m))^e, with m the curve mid price; p
            // = 5, m = 10 and e = 0.01 give about 1.00095.
            if (effectivePrice > 0)
            {
                newProd *= Math.Pow(1 + effectivePrice / (5 * _costCurve.MidPrice), _priceExponent); // 5 to tame it a bit	
            }
            else
            {
                // Non-positive prices use a linear factor instead: p = -10, m = 10 and e = 0.01
                // give 0.998, and production is clamped at 0 if the factor turns negative.
                newProd *= (1 + _priceExponent * effectivePrice / (5 * _costCurve.MidPrice));
                if (newProd < 0) newProd = 0;
            }

            // Output scales with GDP relative to period 0; doubled GDP with an elasticity of 0.5
            // gives a factor of about 1.414.
            var gdpFactor = Math.Pow(gdp.GetApproxGDP(period) / gdp.GetApproxGDP(0), _gdpSupplyElasticity);
            _annualProd[period] = newProd * _maxSubResource * gdpFactor;

            tech.Production(regionName, resourceName, _annualProd[period], 1, 0, gdp, period);

            if (period == 0)
            {
                _cumulProd[period] = 0;
            }
            else
            {
                // Trapezoid rule: outputs of 4 and 6 over a 5-year step add 25 to the previous
                // cumulative value.
                _cumulProd[period] =
                    ((_annualProd[period] + _annualProd[period - 1]) / 2) *
                    Modeltime.Instance.GetTimeStep(period) +
                    _cumulProd[period - 1];
            }
        }

        internal override double GetLowestPrice(int period)
        {
            return 0;
        }

        internal override double GetHighestPrice(int period)
        {
            var exponent = _costCurve.CurveExponent;
            // Algebraically this is the parsed mid price times 99^(1/k), so 10 and k = 2 give
            // about 99.5; it uses _midPrice as parsed, not the tech-adjusted curve mid price.
            return Math.Pow(99 * Math.Pow(_midPrice, exponent), 1 / exponent);

        }
    }
}
