/*
 * Base class for a regional resource: parses units, a market name, an input price vector and
 * subresources from XML, sets up the resource's market, and sums subresource supply each period.
 * CompleteInit must run before InitCalc, CalcSupply or PostCalc, because it stores the marketplace
 * they all read. CompleteInit builds the resource Info, initializes each subresource with it and
 * then creates the market. CalcSupply reads the market price and pushes it through CumulSupply and
 * AnnualSupply into every subresource, keeping the summed totals in period vectors. Create and
 * IsOfType map XML tag names to the three resource classes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Technologies;
using Xcam.Sectors;
using Xcam.Utils;

namespace Xcam.Resources
{
    public class Resource : IParsable, INamed, IVisitable
    {
        protected string _name;
        protected string _market;
        protected  Info _resourceInfo;
        protected Marketplace _marketplace; 
        /// <summary>
        /// Defaults used when the XML gives no output-unit or price-unit element; both are copied
        /// into the resource Info and into new market info.
        /// </summary>
        protected string _outputUnit = "EJ";
        protected string _priceUnit = "1975$/GJ";
        private Dictionary<string, string> _keywordMap = new Dictionary<string, string>();
        private List<IOutput> _outputs = new List<IOutput>();

        /// <summary>
        /// Holds every subresource kind; parsing adds to it, and each per-period step loops over it
        /// in list order.
        /// </summary>
        protected List<SubResource> _subResources = new List<SubResource>();

        /// <summary>
        /// Filled from price elements in the XML, handed to the marketplace as initial prices in
        /// SetMarket, and overwritten by CumulSupply and PostCalc.
        /// </summary>
        protected PeriodVector<MyValue> _resourcePrice = new PeriodVector<MyValue>();
        protected PeriodVector<double> _available = new PeriodVector<double>();
        protected PeriodVector<double> _annualProd = new PeriodVector<double>();
        private PeriodVector<double> _cumulProd = new PeriodVector<double>();
        private List<ObjectMetaInfo> _objectMetaInfos = new List<ObjectMetaInfo>();

        protected Resource()
        {
        }

        public string Name
        {
            get { return _name; }
        }

        public virtual string XmlName
        {
            get { return XmlNameStatic; }
        }

        public static string XmlNameStatic
        {
            get { return "resource"; }
        }

        public virtual void ParseXml(XmlNode aNode)
        {
            _name = XmlHelper.GetAttr<string>(aNode, "name");

            foreach (XmlNode curr in aNode.ChildNodes)
            {
                if (curr.Name == "output-unit")
                {
                    _outputUnit = XmlHelper.GetValue<string>(curr);
                }
                else if (curr.Name == "price-unit")
                {
                    _priceUnit = XmlHelper.GetValue<string>(curr);
                }
                else if (curr.Name == "market")
                {
                    _market = XmlHelper.GetValue<string>(curr);
                }
                else if (curr.Name == "price")
                {
                    XmlHelper.InsertValueIntoList(curr, _resourcePrice);
                }
                else if (curr.Name == SubResource.XmlNameStatic)
                {
                    XmlHelper.ParseContainerNode(curr, _subResources, new SubResource());
                }
                else if (curr.Name == SubRenewableResource.XmlNameStatic)
                {
                    XmlHelper.ParseContainerNode(curr, _subResources, new SubRenewableResource());
                }
                else if (curr.Name == ReserveSubResource.XmlNameStatic)
                {
                    XmlHelper.ParseContainerNode(curr, _subResources, new ReserveSubResource());
                }
                else if (ParseDerivedClassXml(curr) == false)
                {
                    XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            }
        }

        protected virtual bool ParseDerivedClassXml(XmlNode node)
        {
            return false;
        }

        internal virtual void CompleteInit(string regionName, Info regionInfo, Marketplace marketplace)
        {
            // Stored first because SetMarket and every later per-period method read it.
            _marketplace = marketplace;
            // The Info name joins region and resource, so region A with resource oil gives A-oil.
            var newName = regionName + "-" + _name;
            _resourceInfo = new Info(regionInfo, newName);
            _resourceInfo.SetString("output-unit", _outputUnit);
            _resourceInfo.SetString("price-unit", _priceUnit);

            foreach (var item in _objectMetaInfos)
            {
                _resourceInfo.SetDouble(item.Name, item.Value);
            }

            // init resource containers;
            foreach (var subResource in _subResources)
            {
                // Subresources get the resource Info as their parent, so it has to exist before
                // this loop.
                subResource.CompleteInit(regionName, _name, _resourceInfo, marketplace);
            }

            // set market
            SetMarket(regionName);
        }

        internal virtual void InitCalc(string regionName, int period)
        {
            foreach (var subResource in _subResources)
            {
                // Each subresource is initialized for the period before its price bounds are read
                // below.
                subResource.InitCalc(regionName, _name, _resourceInfo, period, _marketplace);
            }

            //
            // Find the highest and lowest prices seen by any subRes
            //
            var minP = Util.LargeNumber;
            // Starting from opposite extremes lets the first subresource set both bounds; with no
            // subresources the bounds passed on stay at LargeNumber and -LargeNumber.
            var maxP = -Util.LargeNumber;
            foreach (var subResource in _subResources)
            {
                minP = Math.Min(minP, subResource.GetLowestPrice(period));
                maxP = Math.Max(maxP, subResource.GetHighestPrice(period));
            }

            SectorUtil.SetSupplyBehaviorBounds(_name, regionName, minP, maxP, period, _marketplace);
        }

        internal virtual void PostCalc(string regionName, int period)
        {
            foreach (var subResource in _subResources)
            {
                subResource.PostCalc(regionName, _name, period);
            }

            // Records the price the marketplace holds for this period once the period's
            // calculation is done.
            _resourcePrice[period] = _marketplace.GetPrice(_name, regionName, period);
        }

        private void SetMarket(string regionName)
        {
            var modeltime = Modeltime.Instance;
            // The setup below runs only when CreateMarket returns true; otherwise only the
            // meta-info registration further down is done.
            if (_marketplace.CreateMarket(regionName, _market, _name, MarketType.Normal))
            {
                //
                // This program tries to compute prices that are representative
                // for a region. So if the resource is global, the price
                // at the resource is still determined for a region.
                //
                var newMarket = _marketplace.GetMarketInfo(_name, regionName, 0);
                newMarket.SetString("output-unit", _outputUnit);
                newMarket.SetString("price-unit", _priceUnit);

                //
                // set initial price, needed by some sub-resources.
                //
                _marketplace.SetPriceVector(_name, regionName, _resourcePrice);

                for (var i = 0; i < modeltime.MaxPeriod; i++)
                {
                    // resourceVariance is zeroed for every period here;
                    // RenewableResource.CompleteInit writes its own values over it afterwards.
                    var mi = _marketplace.GetMarketInfo(_name, regionName, i);
                    // period-specific variance for use by tech calibrations; non-variable resources are zero
                    mi.SetDouble("resourceVariance", 0.0);
                    if (i > 0)
                    {
                        // Period 0 is skipped, so the only period-0 price set here is the one
                        // taken from the input price vector.
                        _marketplace.SetMarketToSolve(_name, regionName, i);
                    }

                    mi.SetString("Market-Region", _market);
                }
            }

            // different containers have various market-related info to register
            if (_objectMetaInfos.Count > 0)
            {
                for (var i = 0; i < modeltime.MaxPeriod; i++)
                {
                    var mi = _marketplace.GetMarketInfo(_name, regionName, i);
                    // Periods whose market info is null are skipped.
                    if (mi != null)
                    {
                        foreach (var item in _objectMetaInfos)
                        {
                            mi.SetDouble(item.Name, item.Value);
                        }
                    }
                }
            }
        }

        internal virtual void CalcSupply(string regionName, GDP gdp, int period)
        {
            // The current market price drives the whole supply calculation; derived classes change
            // AnnualSupply, not this lookup.
            var price = _marketplace.GetPrice(_name, regionName, period);
            AnnualSupply(regionName, period, gdp, price);
        }

        protected void CumulSupply(string regionName, double price, int period)
        {
            // Cumulative production and the price are reset and rebuilt from the subresources on
            // each call, so a second call for the same period with another price replaces the
            // earlier result.
            _cumulProd[period] = 0;
            _resourcePrice[period] = price;
            foreach (var subResource in _subResources)
            {
                subResource.CumulSupply(regionName, _name, price, period);
                _cumulProd[period] += subResource.GetCumulProd(period);
            }
        }

        // quantity is in year, price is in 1975 dollar
        protected virtual void AnnualSupply(string regionName, int period, GDP gdp, double price)
        {
            // Totals are zeroed before summing so repeated calls for one period don't accumulate.
            _annualProd[period] = 0;
            _available[period] = 0;
            CumulSupply(regionName, price, period);
            foreach (var subResource in _subResources)
            {
                subResource.AnnualSupply(regionName, _name, period, gdp, price);
                _annualProd[period] += subResource.GetAnnualProd(period);
                _available[period] += subResource.GetAvailable(period);
            }
        }

        public virtual double GetAnnualProd(string regionName, int period)
        {
            return _annualProd[period];
        }

        public virtual double GetPrice(int period)
        {
            return _resourcePrice[period];
        }

        public virtual void Accept(IVisitor visitor, int period)
        {
            visitor.StartVisitResource(this, period);
            foreach (var subResource in _subResources)
            {
                subResource.Accept(visitor, period);
            }

            visitor.EndVisitResource(this, period);
        }

        internal Resource Clone()
        {
            //well, know: a member-wise copy, except list
            var retValue = MemberwiseClone() as Resource;
            // The period vectors and the subresources get their own copies; _keywordMap,
            // _objectMetaInfos, _resourceInfo and _marketplace stay shared with the source.
            retValue._resourcePrice = _resourcePrice.Clone();
            retValue._available = _available.Clone();
            retValue._annualProd = _annualProd.Clone();
            retValue._cumulProd = _cumulProd.Clone();
            retValue._subResources = new List<SubResource>();
            foreach (var subResource in _subResources)
            {
                retValue._subResources.Add(subResource.Clone());
            }

            // The copy starts with no outputs, so its PrimaryOutput is null.
            retValue._outputs = new List<IOutput>();
            return retValue;
        }

        public override string ToString()
        {
            return $"{GetType().Name}: {_market}:{_name}";
        }

        public static bool IsOfType(string xmlName)
        {
            // Recognizes exactly the three tags that Create accepts.
            return xmlName == XmlNameStatic || xmlName == RenewableResource.XmlNameStatic ||
                   xmlName == UnlimitedResource.XmlNameStatic;
        }

        public static Resource Create(string xmlName)
        {
            if (xmlName == XmlNameStatic)
            {
                return new Resource();
            }

            if (xmlName == RenewableResource.XmlNameStatic)
            {
                return new RenewableResource();
            }

            if (xmlName == UnlimitedResource.XmlNameStatic)
            {
                return new UnlimitedResource();
            }

            // Any other tag, including null, ends here with an exception.
            throw new ApplicationException($"Resource.Create:unknown resource: {xmlName}");
        }

        public string PriceUnit => _priceUnit;
        public string OutputUnit => _outputUnit;
        public Dictionary<string, string> KeywordMap =>_keywordMap;
        public IList<SubResource> SubResources => _subResources;
        public PeriodVector<MyValue> Prices  => _resourcePrice;
        public PeriodVector<double> Availables=> _available;
        public PeriodVector<double> AnnualProds=> _annualProd;
        public PeriodVector<double> CumulProds=> _cumulProd;
        public string Market => _market;
        /// <summary>
        /// Null when there are no outputs.
        /// </summary>
        public IOutput PrimaryOutput  => _outputs.Count > 0 ? _outputs[0] : null;
    }
}
