/*
 * Aggregates a renewable resource from its subresources and publishes production-weighted variance
 * and capacity factor to the resource's market info. Besides the base resource tags it also parses
 * the smooth renewable subresource tag. CompleteInit runs the base setup first, which creates the
 * market and zeroes resourceVariance, and then writes the first subresource's variance and
 * capacity factor into every period. AnnualSupply later replaces one period's values with weighted
 * averages over all subresources.
 */
using System;
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Resources
{
    internal class RenewableResource : Resource
    {
        /// <summary>
        /// Per-period weighted averages built by AnnualSupply; both are reset to zero at the start
        /// of each call.
        /// </summary>
        private PeriodVector<double> _resourceVariance = new PeriodVector<double>();
        private PeriodVector<double> _resourceCapacityFactor = new PeriodVector<double>();

        public RenewableResource()
        {
        }

        public static new string XmlNameStatic
        {
            get { return "renewresource"; }
        }

        public override string XmlName => XmlNameStatic;

        protected override bool ParseDerivedClassXml(XmlNode node)
        {
            if (node.Name == SubResource.XmlNameStatic || node.Name == SubRenewableResource.XmlNameStatic)
            {
                XmlHelper.ParseContainerNode<SubResource, SubRenewableResource>(node, _subResources);
            }
            else if (node.Name == SmoothRenewableSubresource.XmlNameStatic)
            {
                // Smooth subresources go into the same list as the other subresource kinds.
                XmlHelper.ParseContainerNode<SubResource, SmoothRenewableSubresource>(node, _subResources);
            }
            else
            {
                return false;
            }

            return true;
        }

        internal override void CompleteInit(string regionName, Info regionInfo, Marketplace marketplace)
        {
            base.CompleteInit(regionName, regionInfo, marketplace);

            var modeltime = Modeltime.Instance;
            // The first subresource's values are the reference; a subresource that differs only
            // triggers a warning, and the reference values are still what gets stored.
            var variance = _subResources[0].Variance;
            var capFactor = _subResources[0].AverageCapacityFactor;

            // check for differences between subresources
            foreach (var subResource in _subResources)
            {
                if (subResource.Variance != variance)
                {
                    var m = $"Non-constant resource variance in {_name}, region: {regionName} may cause trouble finding a solution.";
                    Logger.Default.Log(Logger.Level.Warning, m);
                }

                if (subResource.AverageCapacityFactor != capFactor)
                {
                    var m = $"Non-constant resource capacity factor in {_name}, region: {regionName} may cause trouble finding a solution.";
                    Logger.Default.Log(Logger.Level.Warning, m);
                }
            }

            // standard resource has period-independent variance; copy to market info
            for (var per = 0; per < Modeltime.Instance.MaxPeriod; per++)
            {
                Info mInfo = _marketplace.GetMarketInfo(_name, regionName, per);
                mInfo.SetDouble("resourceVariance", variance);
                mInfo.SetDouble("resourceCapacityFactor", capFactor);
            }
        }

        protected override void AnnualSupply(string regionName, int period, GDP gdp, double price)
        {
            // Cumulative supply is computed before the per-period totals are reset; it fills its
            // own vector and records the resource price.
            CumulSupply(regionName, price, period);

            _annualProd[period] = 0;
            _available[period] = 0;
            _resourceVariance[period] = 0;
            _resourceCapacityFactor[period] = 0;
            var totProd = 0d;

            foreach (var subResource in _subResources)
            {
                subResource.AnnualSupply(regionName, _name, period, gdp, price);
                _annualProd[period] += subResource.GetAnnualProd(period);
                // Weights are floored at VerySmallNumber so a subresource with zero output still
                // counts, and with all outputs zero the averages become plain means. Example:
                // outputs 2 and 6 with variances 0.1 and 0.3 give (0.2 + 1.8) / 8 = 0.25.
                var newProd = System.Math.Max(subResource.GetAnnualProd(period), Util.VerySmallNumber);
                totProd += newProd;
                _available[period] += subResource.GetAvailable(period);
                _resourceVariance[period] += newProd * subResource.Variance;
                _resourceCapacityFactor[period] += newProd * subResource.AverageCapacityFactor;
            }

            // With no subresources the market info for this period is left untouched.
            if (_subResources.Count > 0)
            {
                // Because every weight is at least VerySmallNumber, this holds whenever the loop
                // ran at least once.
                if (totProd >= Util.VerySmallNumber)
                {
                    _resourceVariance[period] /= totProd;
                    _resourceCapacityFactor[period] /= totProd;
                }

                Info mInfo = _marketplace.GetMarketInfo(_name, regionName, period);
                mInfo.SetDouble("resourceVariance", _resourceVariance[period]);
                mInfo.SetDouble("resourceCapacityFactor", _resourceCapacityFactor[period]);
            }
        }
    }
}
