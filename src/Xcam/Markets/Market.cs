using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Xcam.Containers;
using Xcam.Policy;
using Xcam.Sectors;
using Xcam.Utils;

namespace Xcam.Markets
{
    public class MarketData
    {
        public double Price;
        public double Demand;
        public double Supply;

        public MarketData(Market market)
        {
            Price = market.Price;
            Demand = market.RawDemand;
            Supply = market.RawSupply;
        }
    }

    public abstract class Market : IVisitable
    {
        private MarketContainer _container;
        protected MyValue _price;
        protected MyValue _demand;
        protected MyValue _supply;
        private double _originalPrice;
        private double _forecastPrice;
        private double _forecastDemand;
        protected int _year;
        private int _period;
        protected Info _info;
        protected bool _solveMarket;
        protected MarketType _type;
        // Prices read from file at start of year,only these are to be saved at end of year.
        private double _readinPrice;
        // Values kept by StoreInfo for RestoreInfo.
        private MyValue _storedPrice;
        private MyValue _storedDemand;
        private MyValue _storedSupply;
        // Used to check for new calculation of supply/demand
        public static int CalcCount;
        /// <summary>
        /// The order must match the MarketType enum values, since the type is used as an index.
        /// </summary>
        private static string[] _types = { "Normal", "Calibration", "Inverse-Calibration", "Tax", "RES", "Subsidy", "Trial-Value", "Demand", "Price", "Linked" };

        // Construct a market with a parent container
        public static string XmlNameStatic { get { return "market"; } }
        protected Market(MarketContainer container)
        {
            _container = container;
            _info = new Info(null, container.Name);
        }

        public MarketContainer Container { get { return _container; } }
        public override String ToString() { return this.GetType().Name + ": " + _container.Name; }

        // Initialize Price.
        //
        //  If price has not been initialized then set it to 1.0
        //  we do this for defensive reasons. THIS SHOULD NOT OCCUR.
        internal virtual void InitPrice()
        {
            // A zero price is treated as uninitialised and reset to 1.
            if (_price == 0)    // This should be flagged by the schema, but is not yet
            {
                _price = 1;
            }
        }

        internal int Year
        {
            get { return _year; }
            set
            {
                _year = value;
                // When set we will also set period so they are conviently defined.
                _period = Modeltime.Instance.YearToPeriod(value);
            }
        }

        /*! \brief Set the market price only if it has been defaulted to 1.0
        * \details A market which has a default price which is initialized yet to be written into
        * does not necessarily mean that this value is one which needed to be set.  It is simply
        * what the data member is container is initialized to.  In this function we only want
        * to update the price if the value has not been set yet and it is OK that we set this
        * value to be equal to teh last years value.  This function will also update starting prices
        * for supply markets 
        * \param lastPrice Last years price.
        */
        internal virtual void SetPriceToLastIfDefault(double lastPrice)
        {
            // A price of exactly 1 counts as the default, so a real price of 1 is also replaced by
            // lastPrice.
            if (_price == 1)
            {
                _price = lastPrice;
            }
            else if (_price == 0)
            {
                _price = Util.SmallNumber;
            }
        }

        /*! Sets forecast price which is only a rough estimate of the future market price and is used to
        * choose the starting point for price in satisfying the supply demand equation
        * \details Forecast price is only a rough estimate of the future market price and is used to
        * choose the starting point for price in satisfying the supply demand equation
        * \param forecastPrice the value in which to set the forecast price to.
        */
        internal void SetForecastPrice(double forecastPrice) { _forecastPrice = forecastPrice; }

        /*! \brief Set the market price to last years price if the current price is positive.
        * \details A price of zero is replaced by a small number.
        * \param lastPrice Last years price.
        */
        internal virtual void SetPriceToLast(double lastPrice)
        {
            // Negative prices are left unchanged, and zero becomes SmallNumber so that later
            // divisions and ratios stay finite.
            if (_price > 0)
            {
                _price = lastPrice;
            }
            else if (_price == 0)
            {
                _price = Util.SmallNumber;
            }
        }

        internal virtual void NullDemand()
        {
            _demand = 0;
        }

        internal virtual void NullSupply()
        {
            _supply = 0; ;
        }

        public virtual double Price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
                // Logging only starts once CalcCount is above 0, so setup-time price sets are not
                // logged.
                if (CalcCount > 0 && XcamConfig.Instance.IsLoggingMarket(_container.RegionName, _period, _container.GoodName))
                {
                    String message = string.Format(String.Format("{0}, Price, {1}, {2}, {3}, -, -, -, {4}, {5:f8}, {6:f8}, {7:f8}, 0",
                                    _type, _period, CalcCount, _container.RegionName, _container.GoodName, _demand, _supply, _price));
                    Logger.ScratchLog.Log(Logger.Level.None, message);
                }
            }
        }

        /*! Sets forecast demand which is only a rough estimate of the future market demand and is used
        * to choose the starting point for price in satisfying the supply demand equation
        * \details Forecast demand is only a rough estimate of the future market demand and is used
        * to choose the starting point for price in satisfying the supply demand equation
        * \param forecastDemand the value in which to set the forecast demand to.
        */
        internal void SetForecastDemand(double forecastDemand) { _forecastDemand = forecastDemand; }
        // For marginal cost calc
        public double RawPrice { get { return _price; } set { _price = value; } }
        public Info Info { get { return _info; } }
        internal virtual void SetSolveMarket(bool doSolve) { _solveMarket = doSolve; }
        public bool IsSolvable { get { return _solveMarket; } }
        public MarketType Type { get { return _type; } }
        public string RegionName { get { return _container.RegionName; } }
        public string GoodName { get { return _container.GoodName; } }
        internal virtual void AddToSupply(double supplyIn, string techName) { _supply += supplyIn; }

        // Returns demand, which accounts also for inverse calibration constraints like RES being a supply.
        public virtual double Demand { get { return _demand; } }
        // Always returns raw demand. Can be over-ridden by derived classes
        // to change the meaning of demand.
        public double RawDemand { get { return _demand; } }

        /*! \brief Make a copy of the market.
        * \details Makes a copy of the current market for use in MarginalMarketplace.
        * \warning  This will probably end causing trouble!!!
        * \post A new market is created which is a clone of the market.
        */
        internal Market Clone()
        {
            // Shallow copy of all members.
            return MemberwiseClone() as Market;
        }

        /// <summary>
        /// Takes over every value of market, so a market that replaces it in the same container
        /// starts from the same state. The Info object is shared, not copied.
        /// </summary>
        protected void Copy(Market market)
        {
            _container = market._container;
            _price = market._price;
            _demand = market._demand;
            _supply = market._supply;
            _originalPrice = market._originalPrice;
            _forecastPrice = market._forecastPrice;
            _forecastDemand = market._forecastDemand;
            _year = market._year;
            _period = market._period;
            _info = market._info;
            _solveMarket = market._solveMarket;
            _type = market._type;
            _readinPrice = market._readinPrice;
            _storedPrice = market._storedPrice;
            _storedDemand = market._storedDemand;
            _storedSupply = market._storedSupply;
        }

        public double SolverDemand { get { return _demand; } }
        /*!
        * \brief Add demand to a market.
        * \param demandIn The value to add to the current demand.
        */
        // Subsector share and tech share is for Info object used in calculation of fuel consumption.
        internal virtual void AddToDemand(double demandIn, double subsecShare, double techShare, double coef, string sectorName, string subsecName, string techName)
        {
            _demand += demandIn;
            if (XcamConfig.Instance.IsLoggingMarket(_container.RegionName, _period, _container.GoodName))
            {
                String message = string.Format(String.Format("{0},AddDemand, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8:f8}, {9:f8}, {10:f8}, {11}",
                            _type, _period, CalcCount, _container.RegionName, sectorName, subsecName, techName, _container.GoodName, _demand, _supply, _price, demandIn));
                Logger.ScratchLog.Log(Logger.Level.None, message); // Change output level to None means always output
            }
        }

        internal static string ConvertTypeToString(MarketType marketType)
        {
            return _types[(int)marketType];
        }

        internal static MarketType GetTypeFromString(string typeStr)
        {
            for (int i = 0; i < _types.Length; i++)
            {
                MarketType type = (MarketType)i;
                if (typeStr == ConvertTypeToString(type))
                {
                    return type;
                }
            }
            // An unknown string returns End and not an error.
            return MarketType.End;
        }

        public virtual bool MeetsSpecialSolutionCriteria
        {
            get
            {
                // Markets that are not solved count as met only in the start year.
                return (!_solveMarket) && (_year == Modeltime.Instance.StartYear);
            }
        }

        public virtual bool ShouldSolveNR
        {
            get
            {
                //Market may have initial supply of zero and some demand, this means
                //we need to solve for this market, otherwise there may be no sector
                //active to do the calculation. This situation may arise when a sector becomes
                //active.
                return (_solveMarket && (this.RawSupply != 0 || this.RawDemand >= Util.VerySmallNumber));
            }
        }
        public virtual bool ShouldSolve { get { return _solveMarket; } }

        /// <summary>
        /// Return the supply for this market. Can be overriden by derived classes
        /// to change the meaning of supply
        /// </summary>
        public virtual double Supply
        {
            get
            {
                return _supply;
            }
        }
        public double RawSupply { get { return _supply; } }
        /// <summary>
        /// Return a supply to be used in the solver code for this market.
        /// </summary>
        public virtual double SolverSupply
        {
            get
            {
                return _supply;
            }
        }
        public string Name
        {
            get
            {
                return _container.Name;
            }
        }

        // Store prices used in calibration and restore afterwards.
        internal void StoreOriginalPrice() { _originalPrice = _price; }
        internal void RestoreOriginalPrice() { _price = _originalPrice; }

        // Store price, demand and supply before a trial and restore them afterwards.
        internal void StoreInfo()
        {
            _storedPrice = _price;
            _storedDemand = _demand;
            _storedSupply = _supply;
        }
        internal void RestoreInfo()
        {
            _price = _storedPrice;
            _demand = _storedDemand;
            _supply = _storedSupply;
        }

        // Prices read from file at start of year,only these are to be saved at end of year.
        public void StoreReadinPrice() { _readinPrice = _price; }
        public void RestoreReadinPrice() { _price = _readinPrice; }

        public virtual void Accept(IVisitor visitor, int period)
        {
            visitor.StartVisitMarket(this, period);
            visitor.EndVisitMarket(this, period);
        }
        public List<string> ContainedRegions { get { return _container.ContainedRegions; } }
    }
}
