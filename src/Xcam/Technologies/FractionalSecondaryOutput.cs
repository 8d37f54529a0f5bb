namespace Xcam.Technologies
{
    using Containers = Xcam.Containers;
    using LandAllocators = Xcam.LandAllocators;
    using IVisitable = Xcam.Utils.IVisitable;
    using IVisitor = Xcam.Utils.IVisitor;
    using Logger = Xcam.Utils.Logger;
    using Marketplace = Xcam.Markets.Marketplace;
    using Sectors = Xcam.Sectors;
    using Modeltime = Xcam.Utils.Modeltime;
    using Util = Xcam.Utils.Util;
    using XmlHelper = Xcam.Utils.XmlHelper;
    using XYDataPoint = Xcam.Utils.XYDataPoint;
    using List = System.Collections.Generic.List<object>;
    using XmlNode = System.Xml.XmlNode;
    using System;
    using Xcam.Utils;
    using MyValue = Common.MyValue;
    using PeriodVector = Common.PeriodVector<Common.MyValue>;
    using PeriodDataTable = Common.PeriodDataTable;

    /// <summary>
    /// Fractional output class.
    /// </summary>
    /// <seealso cref="Xcam.Technologies.IOutput" />
    /// <seealso cref="Xcam.Utils.IRoundTrippable" />
    internal class FractionalSecondaryOutput : IOutput, IParsable, INamed, IInterpolatable, IRoundTrippable, IVisitable
    {
        private MyValue outputRatio;
        private MyValue calPrice;
        private string marketName;
        private Xcam.Utils.PointSetCurve costCurve;
        protected Xcam.Markets.Marketplace _marketplace;

        /// <summary>
        /// Constructor
        /// </summary>
        public FractionalSecondaryOutput()
        {
        }

        #region OutputRoundTrippable methods

        /// <summary>
        /// Perform XML parsing.
        /// Assumption - XML is well-formed.
        /// </summary>
        /// <seealso cref="Xcam.Utils.IRoundTrippable" />
        public virtual void ParseXml(System.Xml.XmlNode aNode)
        {
            // The name comes from an attribute, not a child element.
            Name = XmlHelper.GetAttr<string>(aNode, "name");

            // Collect the fraction-produced points to build the cost curve.
            Xcam.Utils.ExplicitPointSet pset = new Xcam.Utils.ExplicitPointSet();

            foreach (XmlNode curr in aNode.ChildNodes)
            {
                if (curr.Name == "output-ratio")
                {
                    outputRatio = Xcam.Utils.XmlHelper.GetValue<double>(curr);
                }
                else if (curr.Name == "calPrice")
                {
                    calPrice = XmlHelper.GetValue<double>(curr);
                }
                else if (curr.Name == "market-name")
                {
                    marketName = Xcam.Utils.XmlHelper.GetValue<string>(curr);
                }
                else if (curr.Name == "fraction-produced")
                {
                    double priceAttr = XmlHelper.GetAttr<double>(curr, "price");
                    double fractionProduced = XmlHelper.GetValue<double>(curr);
                    XYDataPoint point = new XYDataPoint(priceAttr, fractionProduced);
                    pset.AddPoint(point);
                }
                else
                {
                    XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            }

            // The curve is built from every fraction-produced point in this node. With none, it
            // holds no points.
            costCurve = new Xcam.Utils.PointSetCurve(pset);
        }
        #endregion

        #region OutputInterface methods
        /// <summary>
        /// Perform initializations that only need to be done once per period.
        /// </summary>
        public virtual void InitCalc(string regionName, string sectorName, int period)
        {
            // In calibration periods with a calPrice the full output ratio is produced, so the
            // market is flagged fully calibrated there.
            if (period <= Modeltime.Instance.FinalCalibrationPeriod
                && calPrice.IsInited)
            {
                _marketplace.GetMarketInfo(Name, GetMarketName(regionName), period, true).SetBool("fully-calibrated", true);
            }

            // Supply is bounded below by the lowest price on the cost curve and above by a large
            // number. This needs _marketplace, which is set in CompleteInit.
            Sectors.SectorUtil.SetSupplyBehaviorBounds(Name, marketName != null ? marketName : regionName,
                                     costCurve.MinX, Util.LargeNumber, period, _marketplace);
        }

        /// <summary>
        /// Perform post calculation operations.
        /// </summary>
        public virtual void PostCalc(string regionName, int period)
        {
        }

        public virtual void SetPhysicalOutput(double primaryOutput, string regionName, ICaptureComponent captureComponent, int period)
        {
            // Stores the value for GetPhysicalOutput and adds the same amount to the market
            // supply.
            _physicalOutputs[period] = CalcPhysicalOutputInternal(regionName, primaryOutput, period);
            _marketplace.AddToSupply(Name, marketName != null ? marketName : regionName, _physicalOutputs[period], period, true);
        }

        /// <summary>
        /// Set physical output based on the primary Output.
        /// </summary>
        private MyValue CalcPhysicalOutputInternal(string regionName, double primaryOutput, int period)
        {
            // Example: primary output 100 with output ratio 0.2 gives 20 before the fraction is
            // applied.
            double outputLevel = primaryOutput * outputRatio;
            if (period <= Modeltime.Instance.FinalCalibrationPeriod
                    && calPrice.IsInited)
            {
                // In calibration periods with a calPrice, the fraction produced is taken as 1.
                return outputLevel;
            }
            double price = GetMarketPrice(regionName, period);
            // The curve value is capped at its largest y, so no price yields more than that
            // fraction. Example: a fraction of 0.5 turns 20 into 10.
            double fractionProduced = Math.Min(costCurve.MaxY, costCurve.GetY(price));
            return outputLevel * fractionProduced;
        }

        /// <summary>
        /// The output this primary output would give at the current price, under this output's
        /// name.
        /// </summary>
        public virtual System.Collections.Generic.List<Tuple<string, double>> CalcPhysicalOutput(double primaryOutput, string regionName, ICaptureComponent captureComponent, int period)
        {
            return new System.Collections.Generic.List<Tuple<string, double>>() {
                new Tuple<string, double>(Name, CalcPhysicalOutputInternal(regionName, primaryOutput, period)) };
        }

        public virtual double GetPhysicalOutput(int period)
        {
            // SetPhysicalOutput must have run for this period first.
            Util.Assert(_physicalOutputs[period].IsInited, "GetPhysicalOutput");
            return _physicalOutputs[period];
        }

        public virtual double GetValue(string regionName, ICaptureComponent captureComponent, int period)
        {
            double price = GetMarketPrice(regionName, period);
            // Same fraction rule as CalcPhysicalOutputInternal. Example: price 2, ratio 0.2 and
            // fraction 0.5 give a value of 0.2 per unit of primary output.
            double fractionProduced = period <= Modeltime.Instance.FinalCalibrationPeriod
                                        && calPrice.IsInited ? 1 :
                Math.Min(costCurve.MaxY, costCurve.GetY(price));
            return price * outputRatio * fractionProduced;
        }

        double GetMarketPrice(string regionName, int period)
        {
            double price = _marketplace.GetPrice(Name, marketName != null ? marketName : regionName, period, true);
            // A price of exactly 1e6 trips the assert and, if execution continues, is returned as
            // 0.
            Util.Assert(price != Marketplace.NoMarketPrice);
            if (price == Marketplace.NoMarketPrice)
            {
                return 0;
            }
            return price;
        }

        public virtual string GetOutputUnits(string regionName)
        {
            // Units are read from the market info at period 0.
            return _marketplace.GetMarketInfo(Name, GetMarketName(regionName), 0, true).GetString("output-unit", false);
        }

        string GetMarketName(string regionName)
        {
            // An empty marketName falls back to the region here, while the other lookups fall back
            // only when it is null.
            if (!string.IsNullOrEmpty(marketName))
            {
                return marketName;
            }
            else
            {
                return regionName;
            }
        }

        public virtual double GetEmissionsPerOutput(string ghgName, int period)
        {
            return 0;
        }

        /// <summary>
        /// Accept a visitor.
        /// </summary>
        /// <seealso cref="Xcam.Utils.IVisitable.Accept" />
        public virtual void Accept(IVisitor visitor, int period)
        {
            visitor.StartVisitOutput(this, period);
            visitor.EndVisitOutput(this, period);
        }

        /// <summary>
        /// Pass LandAllocator to children. Passed to physical output which may need to access LandAllocator to pass it to 
        /// Tempalte Sector.
        /// </summary>
        public virtual void SendLandAllocator(LandAllocators.ILandAllocator landAllocator, string name)
        {
        }

        /// <summary>
        /// Currency output; always 0 for this kind of output.
        /// </summary>
        public virtual double GetCurrencyOutput(int period)
        {
            return 0.0;
        }

        /// <summary>
        /// Interpolate the output ratio between the previous and next items.
        /// </summary>
        public virtual void DoInterpolations(int year, int previousYear, int nextYear, IInterpolatable previousItem, IInterpolatable nextItem)
        {
            FractionalSecondaryOutput prevFSO = previousItem as FractionalSecondaryOutput;
            FractionalSecondaryOutput nextFSO = nextItem as FractionalSecondaryOutput;
            // Only the output ratio is interpolated. calPrice, marketName and the cost curve keep
            // this object's own values.
            outputRatio = Util.LinearInterpolateY(year, previousYear, nextYear, prevFSO.outputRatio, nextFSO.outputRatio);
        }

        /// <summary>
        /// Accessor used to get physical output by year. Is used by a parent subsector that
        /// needs the detailed output values for reporting and for the building demand sector.
        /// </summary>
        public virtual PeriodVector PhysicalOutputs
        {
            get { return _physicalOutputs; }
        } 

        /// <summary>
        /// Table initialization for data columns
        /// </summary>
        public virtual void PresentDataTable(PeriodDataTable table, PeriodDataTable vintageTable, int period)
        {
            string columnLabel = this.GetType().Name + "[" + Name + "]";
            table.SetData(period, outputRatio, columnLabel, "<OutputRatio");
            vintageTable.AddRow(_physicalOutputs, columnLabel, "PhysicalOutput");
        }
        #endregion

        #region IOutput
        /// <summary>
        /// Gets or sets the output name. The name is only unique within a subsector, so TradedGoods
        /// with a complete goods specification is the only key that is truely unique.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Get the type of Output as a string. Eventually this will be written to XML.
        /// </summary>
        public virtual string XmlReportingName
        {
            get { return XmlNameStatic; }
        }
        #endregion

        #region OutputRoundTrippable methods
        /// <summary>
        /// Return XML name of the output.
        /// </summary>
        public static string XmlNameStatic 
        {
            get { return "fractional-secondary-output"; }
        }

        /// <summary>
        /// Clones get fresh per-period storage, so a clone never shows another vintage's output.
        /// </summary>
        public virtual IOutput Clone()
        {
            FractionalSecondaryOutput clone = this.MemberwiseClone() as FractionalSecondaryOutput;
            clone._physicalOutputs = new Common.PeriodVector<Common.MyValue>();
            return clone;
        }
        #endregion

        public virtual void CompleteInit(string sectorName, string regionName, Containers.Info techInfo, bool isTechOperating, Marketplace marketplace)
        {
            _marketplace = marketplace;
            // The dependency on the output market is registered only when the technology is
            // operating.
            if (isTechOperating)
            {
                marketplace.DependencyFinder.AddDependency(sectorName, regionName,
                    this.Name, marketName != null ? marketName : regionName, true);
            }

            if (costCurve == null)
            {
                Logger.Default.Log(Logger.Level.Severe, "No fraction-produced read in for " + XmlNameStatic + " " + this.Name);
                Util.Assert(false);
            }

            // A positive minimum means some output is produced even at the lowest price on the
            // curve.
            if (costCurve.MinY > 0)
            {
                // Throw warning, not severe since this may be intended behavior.
                Logger.Default.Log(Logger.Level.Warning, "Minimum fraction-produced greater than zero for " + XmlNameStatic + " " + this.Name);
            }
        }

        protected Common.PeriodVector<Common.MyValue> _physicalOutputs = new Common.PeriodVector<Common.MyValue>();
    }
}
