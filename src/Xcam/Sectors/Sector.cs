/*
 * Abstract base for a region's sectors, holding the subsectors that supply the good and the
 * discrete choice model that divides demand among them. ParseXml fills units, prices, meta info,
 * keywords, subsectors and the choice model, and hands any other element to the derived class.
 * CompleteInit requires a choice model, stores the marketplace, builds the sector's Info and
 * completes each subsector; InitCalc then prepares the choice model and subsectors for a period.
 * Share calculation feeds the price and writes shares back into subsectors and their new-vintage
 * technologies, and PostCalc records the solved market price. Static name lists map sector names
 * to keywords.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Demographics;
using Xcam.Functions;
using Xcam.LandAllocators;
using Xcam.Markets;
using Xcam.Technologies;
using Xcam.Utils;

namespace Xcam.Sectors
{
    public abstract class Sector : IParsable, INamed, IVisitable, IRoundTrippable
    {
        protected string _name;
        protected string _outputUnit;
        protected string _inputUnit;
        protected string _priceUnit;

        protected string _regionName;
        protected double _baseOutput; //!<  Sector output for the base year

        /// <summary>
        /// Price per period, read from "price" elements and overwritten by PostCalc with the market
        /// price for every period after the first.
        /// </summary>
        protected PeriodVector<MyValue> _prices = new PeriodVector<MyValue>();

        // Discrete choice function member
        IDiscreteChoice _discreteChoiceModel;

        /// <summary>
        /// Set by the use-trial-market element. When true, CompleteInit registers a dependency of
        /// the sector's market on itself.
        /// </summary>
        bool _useTrialMarkets;

        // Sub sectors which supply these commodities.
        protected List<Subsector> _subsectors = new List<Subsector>();

        /// <summary>
        /// Created on the first CompleteInit as a child of the region info and kept on later calls.
        /// It receives the units and the meta info values.
        /// </summary>
        Info _sectorInfo; //!< Sector information container.
        MoreSectorInfo _moreSectorInfo;
        List<ObjectMetaInfo> _objectMetaInfos = new List<ObjectMetaInfo>();
        /// <summary>
        /// Filled from the attributes of keyword elements; a repeated attribute name keeps the last
        /// value read.
        /// </summary>
        Dictionary<string, string> _keywordMap = new Dictionary<string, string>();

        protected Marketplace _marketplace;

        protected PeriodVector<MyValue> _proportionalTaxRate = new PeriodVector<MyValue>();

        // Virtual functions that need to be overridden by the subclasses.
        protected abstract bool ParseDerivedClassXml( XmlNode node );

        internal abstract void CalcFinalSupplyPrice( GDP gdp, int period );
        internal abstract void Supply( GDP gdp, int period );
        internal abstract string XmlName { get; }
        public abstract double GetOutput( int period );

        // Constructor
        protected Sector( string regionName )
        {
            _regionName = regionName;
        }

        #region Accessors and Mutators
        public string Name { get { return _name; } }
        public IDiscreteChoice DiscreteChoiceModel { get { return _discreteChoiceModel; } }
        #endregion

        #region MiscMethodsAndMembers
        public override string ToString()
        {
            return  string.Format( "{0}[{1}:{2}]", GetType().Name, _regionName, _name );
        }

        // Virtual function which returns a clone of this object.
        public virtual Sector Clone()
        {
            // MemberwiseClone shares every reference field. Prices and the subsector list,
            // including each subsector, are cloned so the copy keeps its own values. The keyword
            // map, meta infos, choice model, sector info and marketplace stay shared with the
            // original.
            var clone = MemberwiseClone() as Sector;
            clone._prices = _prices.Clone();

            // This will clone subsectors.
            clone._subsectors = new List<Subsector>();
            foreach( Subsector subsector in _subsectors )
            {
                clone._subsectors.Add( subsector.Clone() );
            }
            return clone;
        }

        // parse xml
        public virtual void ParseXml( XmlNode sectorNode )
        {
            string nodeName;

            // Elements are tested in the order written, so a name handled here never reaches
            // ParseDerivedClassXml. Only what is left over goes to the derived class, and then to
            // ProcessUnknownNode if the derived class also declines it.
            _name = XmlHelper.GetAttr<string>( sectorNode, "name" );
            foreach( XmlNode node in sectorNode.ChildNodes )
            {
                nodeName = node.Name;

                if( nodeName == "#comment" )
                {
                    // ignore comment.
                }
                else if( nodeName == "price" )
                {
                    XmlHelper.InsertValueIntoList( node, _prices );
                }
                else if( nodeName == "output-unit" )
                {
                    _outputUnit = node.InnerText;
                }
                else if( nodeName == "input-unit" )
                {
                    _inputUnit = node.InnerText;
                }
                else if( nodeName == "price-unit" )
                {
                    _priceUnit = node.InnerText;
                }
                else if( nodeName == ObjectMetaInfo.XmlNameStatic )
                {
                    XmlHelper.ParseContainerNode<ObjectMetaInfo, ObjectMetaInfo>( node, _objectMetaInfos, "name" );
                }
                else if( nodeName == Subsector.XmlNameStatic )
                {
                    // All three subsector kinds go into the same list, keyed by their name
                    // attribute. Nests read here start at depth zero.
                    XmlHelper.ParseContainerNode( node, _subsectors, new Subsector( _regionName, _name ), "name" );
                }
                else if( nodeName == NestingSubsector.XmlNameStatic )
                {
                    XmlHelper.ParseContainerNode( node, _subsectors, new NestingSubsector( _regionName, _name, 0 ), "name" );
                }
                else if( nodeName == TranSubsector.XmlNameStatic )
                {
                    XmlHelper.ParseContainerNode( node, _subsectors, new TranSubsector( _regionName, _name ), "name" );
                }
                else if( nodeName == "keyword" )
                {
                    foreach( XmlAttribute attrib in node.Attributes )
                    {
                        _keywordMap[attrib.Name] = attrib.Value;
                    }
                }
                else if( DiscreteChoiceFactory.IsOfType( nodeName ) )
                {
                    // A later choice element replaces an earlier one.
                    _discreteChoiceModel = DiscreteChoiceFactory.CreateFromXml( node );
                }
                else if( nodeName == "use-trial-market" )
                {
                    _useTrialMarkets = XmlHelper.GetValue<bool>( node );
                }
                // Allow derived classes to parse after default unit nodes.
                else if( !ParseDerivedClassXml( node ) )
                {
                    XmlHelper.ProcessUnknownNode( this, nodeName );
                }
            }
        }

        /// <summary>
        /// Supply sector initialization.
        /// </summary>
        internal virtual void CompleteInit( Info regionInfo, LandAllocator landAllocator, Marketplace marketplace )
        {
            // InitCalc and share calculation both call the choice model, so initialization stops
            // with an exception, after logging, when none was read.
            if( _discreteChoiceModel == null )
            {
                Logger.DebugLog.Log( Logger.Level.Error, "No Discrete Choice function set in " + _regionName + " " + _name );
                throw new ApplicationException( "No Discrete Choice function set in " + _regionName + " " + _name );
            }

            _marketplace = marketplace;

            // insert sector-level information in the region-level container
            if( _sectorInfo == null )
            {
                // The info is named from the region and sector joined by a hyphen, for example
                // R-X.
                _sectorInfo = new Info( regionInfo, _regionName + "-" + _name );
            }
            _sectorInfo.SetString( "output-unit", _outputUnit );
            _sectorInfo.SetString( "input-unit", _inputUnit );
            _sectorInfo.SetString( "price-unit", _priceUnit );

            foreach( ObjectMetaInfo info in _objectMetaInfos )
            {
                // Each meta info entry becomes a double in the sector info under the entry's name.
                _sectorInfo.SetDouble( info.Name, info.Value );
            }

            // Subsectors are completed only after the sector info is filled, since each one
            // receives it.
            foreach( Subsector subsector in _subsectors )
            {
                subsector.CompleteInit( _sectorInfo, landAllocator, marketplace );
            }

            if( _useTrialMarkets )
            {
                _marketplace.DependencyFinder.AddDependency( _name, _regionName, _name, _regionName, true );
            }
        }

        internal virtual void InitCalc( NationalAccount nationalAccount, Demographic demographic, int period )
        {
            // Initialize the discrete choice model for this period.
            _discreteChoiceModel.InitCalc( _regionName, _name, false, period );

            // Initialize time series variables for base year.
            // This will initialize time step 0 variables in the subsectors.
            foreach( Subsector subsector in _subsectors )
            {
                // The choice model is initialized before the subsectors, and null is passed for
                // the more-sector-info argument.
                subsector.InitCalc( nationalAccount, demographic, null, period );
            }
        }

        // accept visitor
        public virtual void Accept( IVisitor visitor, int period )
        {
            visitor.StartVisitSector( this, period );

            for( int i = 0; i < _subsectors.Count; i++ )
            {
                _subsectors[i].Accept( visitor, period );
            }

            visitor.EndVisitSector( this, period );
        }

        // Functions
        public virtual double GetPrice( GDP gdp, int period )
        {
            // This function returns the weighted sector cost per service
            double sectorPrice = 0.0;

            // Only subsectors whose share exceeds SmallNumber contribute, and only their prices
            // are requested. Shares 0.6, 0.4 and 0 with prices 10, 20 and any third price give 6 +
            // 8 = 14.
            double[] subsecShares = CalcSubsectorShares( gdp, period );

            // The sector level price is equal to the weighted average of the subsectors' price
            // weights are each subsector's respective share of the total sector's demand of service
            double subSecShareSum = 0; // Denominator
            for( int i = 0; i < _subsectors.Count; i++ )
            {
                if( subsecShares[i] > Util.SmallNumber )
                {
                    subSecShareSum += subsecShares[i];

                    // This is not a typo. store temp values in the ratio as supply-price
                    double subsecPrice = _subsectors[i].GetPrice( gdp, period );
                    sectorPrice += subsecShares[i] * subsecPrice;
                }
            }
            return sectorPrice;
        }

        // Calculations
        // Update the subsector shares based on the input subsector demands and return
        // a vector of the subsector shares that were computed.
        protected double[] CalcSubsectorShares( GDP gdp, int period )
        {
            double[] subsecShares = new double[_subsectors.Count];
            for( int i = 0; i < _subsectors.Count; i++ )
            {
                // Shares come from each subsector's CalcShare under this sector's choice model, in
                // list order.
                subsecShares[i] = _subsectors[i].CalcShare( _discreteChoiceModel, gdp, period );
            }

            var ret = SectorUtil.NormalizeLogShares( subsecShares );
            // A zero first item from NormalizeLogShares signals failed normalization. Unless every
            // subsector's output is fixed, all demand then goes to the cheapest subsector: prices
            // 5, 3 and 4 give shares 0, 1, 0, and a tie goes to the earlier subsector.
            if( ret.Item1 == 0.0 && !OutputsAllFixed( period ) )
            {
                string message = string.Format( "Shares for sector {0} in region {1} did not normalize correctly. Sum is {2} * exp({3})", _name, _regionName, ret.Item1, ret.Item2 );
                Logger.Default.Log( Logger.Level.Debug, message );
                // Checked before element 0 is read for the starting minimum price.
                Util.Assert( _subsectors.Count > 0, "CalcSubsectorShares" );

                // If normalization fails (e.g. * exp(-200) == 0), then just apply all
                // of the demand to the lowest priced subsector.
                int minPriceSubSectorIndex = 0;
                double minPrice = _subsectors[minPriceSubSectorIndex].GetPrice( gdp, period );
                subsecShares[0] = 0;
                for( int i = 1; i < _subsectors.Count; i++ )
                {
                    double newPrice = _subsectors[i].GetPrice( gdp, period );
                    subsecShares[i] = 0;
                    if( newPrice < minPrice )
                    {
                        minPrice = newPrice;
                        minPriceSubSectorIndex = i;
                    }
                }
                subsecShares[minPriceSubSectorIndex] = 1;
            }

            for( int i = 0; i < _subsectors.Count; i++ )
            {
                // update subsector shares
                Subsector currSubsector = _subsectors[i];
                // Results are written back for this period: the subsector's share, and for each
                // container's new-vintage technology a sector share equal to the subsector share
                // times its share in the subsector, for example 0.4 × 0.5 = 0.2.
                currSubsector.Shares[period] = subsecShares[i];

                // update tech shares wrt. sector
                foreach( var techContainer in currSubsector.TechContainers )
                {
                    var tech = techContainer.GetNewVintageTechnology( period ) as Technology;
                    tech.ShareInSector = subsecShares[i] * tech.ShareInSubsector;
                }
            }

            Util.Assert( subsecShares.Length == _subsectors.Count, "CalcSubsectorShares" );
            return subsecShares;
        }

        // Determine if all subsectors have all their technologies' with fixed outputs, or
        // even if all of the technologies are not fixed.
        private bool OutputsAllFixed( int period )
        {
            // Returns true for an empty list, and false at the first subsector with any variable
            // output.
            for( int i = 0; i < _subsectors.Count; i++ )
            {
                if( !_subsectors[i].AllOutputFixed( period ) )
                {
                    return false;
                }
            }
            return true;
        }

        // Determine how much the fixed-output technologies will supply.
        protected virtual double GetFixedOutput( int period )
        {
            // Fixed output is valued at the sector's own market price in its region;
            // PassThroughSector replaces this with another market's price.
            double marginalRevenue = _marketplace.GetPrice( _name, _regionName, period, true );
            double fixedOutput = 0;
            for (int i = 0; i < _subsectors.Count; i++)
            {
                fixedOutput += _subsectors[i].GetFixedOutput( period, marginalRevenue );
            }
            return fixedOutput;
        }

        //! calculates costs for each technology
        protected void CalcCosts( int period )
        {
            for (int i = 0; i < _subsectors.Count; i++)
            {
                _subsectors[i].CalcCost(period);
            }
        }

        //! Special processing to be done after a period has been iterated
        internal virtual void PostCalc( int period )
        {
            foreach (Subsector subsector in _subsectors)
            {
                subsector.PostCalc( period );
            }

            // Runs after the subsectors' PostCalc. Period 0 keeps the price read from input, and
            // later periods take the market price.
            if (period > 0)
            {
                _prices[period] = (MyValue)_marketplace.GetPrice( _name, _regionName, period, true );
            }
        }

        /// <summary>
        /// Sum of the subsectors' calibrated outputs for the period.
        /// </summary>
        private double GetCalOutput( int period )
        {
            double totalCalOutput = 0;
            foreach( Subsector subsector in _subsectors )
            {
                totalCalOutput += subsector.GetTotalCalOutputs( period );
            }
            return totalCalOutput;
        }

        internal bool IsAllCalibrated( int period, double calAccuracy, bool printWarnings )
        {
            bool retv = true;
            foreach( var subsector in _subsectors )
            {
                // Using &= calls every subsector even after one fails, so each can print its
                // warnings.
                retv &= subsector.IsAllCalibrated( period, calAccuracy, printWarnings );
            }
            return retv;
        }
        #endregion

        #region DataMembers
        // input /constant data
        public List<Subsector> Subsectors { get { return _subsectors; } }

        // Return the price units for this supply sector.
        public string PriceUnit { get { return _priceUnit; } }
        public string OutputUnit { get { return _outputUnit; } }
        public string InputUnit { get { return _inputUnit; } }

        public Dictionary<string, string> KeywordMap { get { return _keywordMap; } }

        // derived / temporary
        public Subsector GetSubsector( string subsecName )
        {
            // Returns the first subsector whose name matches, or null if none does.
            foreach( Subsector subsector in _subsectors )
            {
                if( subsector.Name == subsecName )
                {
                    return subsector;
                }
            }
            return null;
        }

        /// <summary>
        /// Fixed lists of sector names. GetKeywordFromSectorName reads only the power,
        /// other-transformation and aglu lists, and some names appear in more than one list.
        /// </summary>
        public static string[] PrimaryEnergyNames = { "nuclearFuelGenII", "nuclearFuelGenIII", "regional biomass", "regional coal", "regional natural gas", "regional oil" };
        public static string[] SecondaryEnergyNames = { "gas pipeline", "gas processing", "backup_electricity", "csp_backup", "electricity", "electricity_net_ownuse", "refining" };
        public static string[] FinalEnergyNames = { "delivered biomass", "delivered coal", "delivered gas", "elect_td_bld", "elect_td_ind", "elect_td_trn", "H2 enduse", "industrial processes", "refined liquids enduse", "refined liquids industrial", "wholesale gas", "gasoline", "refined diesel" };
        public static string[] EnergyServiceNames = { "comm cooling", "comm heating", "comm others", "H2 central production", "H2 distribution", "H2 forecourt production", "industrial energy use", "industrial feedstocks", "N fertilizer", "process heat cement", "resid cooling", "resid heating", "resid others", "trn_freight_road", "trn_pass_road", "trn_pass_road_LDV", "trn_pass_road_LDV_2W", "trn_pass_road_LDV_4W" };
        public static string[] AgluSectorNames = { "biomass_ag", "Corn", "FiberCrop", "FodderGrass", "FodderHerb", "Forest", "MiscCrop", "OilCrop", "OtherGrain", "PalmFruit", "Pasture", "Rice", "Root_Tuber", "SugarCrop", "Wheat", "UnmanagedLand" };
        public static string[] PowerSectorNames = { "electricity", "electricity_net_ownuse", "elect_td_bld", "elect_td_ind", "elect_td_trn", "nuclearFuelGenII", "nuclearFuelGenIII", "backup_electricity", "csp_backup" };
        public static string[] OtherTransformSectorNames = { "regional biomass", "regional coal", "regional natural gas", "regional oil", "regional sugar for ethanol", "gas processing", "hydrogen", "refining", "unconventional oil production", "H2 central production", "H2 forecourt production", "H2 distribution", "H2 enduse", "delivered biomass", "delivered coal", "gas pipeline", "wholesale gas", "delivered gas", "refined liquids enduse", "refined liquids industrial", "biomass", "urban processes" };

        public string RegionName { get { return _regionName; } }

        public PeriodVector<MyValue> Prices { get { return _prices; } }

        public const string NameElectricity = "electricity";

        // Find and return the total of out indicated demand types.
        public double GetCalibrationOutput()
        {
            // Only the final calibration period is read, and only positive calibration outputs
            // count: values 3, -1 and 2 give 5.
            int finalCalPeriod = Modeltime.Instance.FinalCalibrationPeriod;
            double totalCalOutput = 0;

            foreach( var tech in TechnologyIterator( finalCalPeriod ) )
            {
                double calOutput = tech.GetCalibrationOutput( false, "", finalCalPeriod );
                if( calOutput > 0 )
                {
                    totalCalOutput += calOutput;
                }
            }
            return totalCalOutput;
        }

        public IEnumerable<Technology> TechnologyIterator( int period )
        {
            // Lazy: technologies are produced as the caller enumerates, one new-vintage technology
            // per container, skipping any that is null or not a Technology.
            foreach( var subsec in _subsectors )
            {
                foreach( var techContainer in subsec.TechContainers )
                {
                    var tech = techContainer.GetNewVintageTechnology( period ) as Technology;
                    if( tech != null )
                    {
                        yield return tech;
                    }
                }
            }
        }

        public string GetKeywordFromSectorName()
        {
            // Lists are checked in the order power, other transformation, aglu, so a name in
            // several lists gets the first keyword that matches. A name in none of them yields an
            // empty string.
            if( PowerSectorNames.Contains( _name ) ) 
                return "power sector";
            if( OtherTransformSectorNames.Contains( _name ) ) 
                return "other transformation";
            if( AgluSectorNames.Contains( _name ) )
                return "aglu";

            return ""; // no keyword found
        }
        #endregion // DataMembers

    }
}
