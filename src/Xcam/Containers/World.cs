/*
 * Top-level container that owns the regions, the marketplace, an optional climate model and a
 * global technology database parsed from the world XML node. CompleteInit must run after parsing:
 * it creates the marketplace, completes each region, then asks the marketplace's dependency finder
 * for a global ordering of activities. Each period then goes through InitCalc, one or more Calc
 * passes over all or part of that ordering, and PostCalc. The world also passes visitors, taxes
 * and emissions curve requests on to its regions, and can clone itself with new regions and a new
 * marketplace.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Xcam.Utils;
using Xcam.Climates;
using Xcam.Markets;
using Xcam.Policy;
using Xcam.Reporting;
using Xcam.Solutions;
using Xcam.Technologies;

namespace Xcam.Containers
{
    /// <summary>
    /// The world object - top level container for most objects
    /// </summary>
    public class World : IParsable, IVisitable
    {
        List<Region> _regions = new List<Region>();
        Dictionary<string, int> _regionNamesToNumbers = new Dictionary<string, int>();

        /// <summary>
        /// Counts calc passes per period in fractions of a full pass. Its period count is copied to
        /// Market.CalcCount and reported to the scenario.
        /// </summary>
        CalcCounter _calcCounter;
        /// <summary>
        /// All activities in dependency order, built in CompleteInit. A full Calc runs these, and
        /// partial passes are measured against its count.
        /// </summary>
        List<IActivity> _globalOrdering;
        IClimateModel _climateModel;
        public ScenarioBase Scenario { get; set; } // uses pointer to ScenarioBase instead of Scenario to avoid long dependancy chain
        public GlobalTechnologyDatabase GlobalTechDB { get; private set; }
        Marketplace _marketplace;

        public World()
        {
            _calcCounter = new CalcCounter();
        }

        public static string XmlNameStatic { get { return "world"; } }

        public virtual void ParseXml( XmlNode worldNode )
        {
            foreach( XmlNode curr in worldNode.ChildNodes )
            {
                // Whitespace text nodes between elements are skipped rather than reported as
                // unknown.
                if( curr.Name == "#text" ) continue;

                if( curr.Name == GlobalTechnologyDatabase.XmlNameStatic )
                {
                    // Only the first global technology database is kept; any later ones are
                    // ignored.
                    if( this.GlobalTechDB != null ) continue;
                    this.GlobalTechDB = new GlobalTechnologyDatabase();
                    this.GlobalTechDB.ParseXml( curr );
                }
                else if( curr.Name == RegionXcam.XmlNameStatic )
                {
                    // Regions are parsed into the list, with the name attribute passed as the key.
                    XmlHelper.ParseContainerNode<Region,RegionXcam>(curr, _regions, "name");
                }
                else if( curr.Name == MagiccModel.XmlNameStatic )
                {
                    MagiccModel model = null;
                    XmlHelper.ParseSingleNode(curr, ref model, "name");
                    _climateModel = model;
                }
                else
                {
                    XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            }
        }

        public void CompleteInit()
        {
            // A new marketplace is made on every call, so CompleteInit must come before anything
            // that uses it. GlobalTechDB is null here if the XML had none.
            this._marketplace = new Marketplace();
            this._marketplace.GlobalTechDB = GlobalTechDB;

            // Regions must be initialized before the dependecny finder is created. In particular, sectors push marketplace info into their technologies in their CompleteInit function.

            foreach( Region r in _regions ) // Tell each region to finish initialization.
            {
                r.CompleteInit(this);
            }

            // The climate model is optional and is only completed when one was parsed.
            if (_climateModel != null)
            {
                _climateModel.CompleteInit();
            }

            // Must happen after regions have increased the size of the markets to accommodate 
            // all the demand sectors, etc.
            MarketDependencyFinder mdf = _marketplace.DependencyFinder;
            mdf.CreateOrdering();
            _globalOrdering = mdf.GetOrdering( _marketplace, -1 );
        }

        internal virtual void InitCalc( int period )
        {
            // A run builds its demand graphs anew.
            if( period == 0 )
            {
                // Demand graphs are cleared only at period 0, so they are kept across the later
                // periods of a run.
                DemandGraph.Clear();
            }
            // initialize each region
            foreach( Region currRegion in _regions )
            {
                if( period == 0 )
                {
                    // At period 0, each region updates the marketplace just before its own
                    // InitCalc.
                    currRegion.UpdateMarketplace( period );
                }
                currRegion.InitCalc( period );
            }

            // The counter starts a new period only after every region has been initialized.
            _calcCounter.StartNewPeriod();
        }

        /// <summary>
        /// Main ordered calc function - calls all the others
        /// </summary>
        public void Calc( int period )
        {
            Calc( period, this._globalOrdering );
        }

        internal void Calc( int period, List<IActivity> itemsToCalc )
        {
            // A partial pass must not list more activities than the full ordering.
            Util.Assert( itemsToCalc.Count <= _globalOrdering.Count );

            // A pass counts as the fraction of the full ordering it covers: 50 of 200 activities
            // adds 0.25, and a full pass adds 1.
            _calcCounter.IncrementCount((double)itemsToCalc.Count / _globalOrdering.Count );
            Market.CalcCount = _calcCounter.PeriodCount;

            int callCounter = 0;
            foreach( IActivity activity in itemsToCalc )
            {
                activity.Calc( period );
                callCounter++;
            }

            // Update the UI calc counter
            if( _calcCounter.PeriodCount % 10 == 0 )
            {
                // The scenario hears about progress only when the period count is a multiple of
                // 10. Scenario must be set by then.
                this.Scenario.UpdateCalcCount( this._calcCounter, period );
            }
        }

        internal virtual void PostCalc( int period )
        {
            foreach( Region currRegion in _regions )
            {
                currRegion.PostCalc( period );
            }
        }

        internal CalcCounter CalcCounter
        { 
            get{ return _calcCounter; } 
        }

        /// <summary>
        /// Used primarly for debugging purpose to see if all the calibration
        /// numbers are satisfied at various points post solution.
        /// </summary>
        public bool IsAllCalibrated( int period, double calAccuracy, bool printWarnings )
        {
            bool isAllCalibrated = true;

            // Every region is checked even after one fails, so warnings are printed for each
            // uncalibrated region.
            foreach( Region r in _regions )
            {
                bool isRegCalibrated = r.IsAllCalibrated( period, calAccuracy, printWarnings );

                isAllCalibrated &= isRegCalibrated;
                if( !isRegCalibrated && printWarnings )
                {
                    Logger.CalLog.Log( Logger.Level.Debug, "Energy balance table where inputs and outputs have been replaced by a calibrated value if it exists:"  );
                    // With warnings on, a failing region's energy balance is logged twice to the
                    // calibration log, with different table flags.
                    EnergyBalanceTable table = new EnergyBalanceTable( r.Name , Logger.CalLog, true, true );
                    r.Accept( table, period );
                    table.Finish();

                    Logger.CalLog.Log( Logger.Level.Debug, "Full energy balalce table with just cal values:" );
                    table = new EnergyBalanceTable( r.Name , Logger.CalLog, false, false );
                    r.Accept( table, period );
                    table.Finish();
                }
            }

            return isAllCalibrated;

        }

        internal void SetTax( GhgPolicy tax )
        {
            foreach( Region r in _regions )
            {
                // Each region receives the same policy together with the world's marketplace.
                r.SetTax( tax, this._marketplace );
            }
        }

        public IClimateModel ClimateModel
        { 
            get { return _climateModel;  } 
        }

        public virtual void Accept( IVisitor visitor, int period )
        {
            // Visit order is the marketplace, then the climate model if there is one, then the
            // regions in list order.
            visitor.StartVisitWorld( this, period );
            _marketplace.Accept( visitor, period );
            if (_climateModel != null)
            {
                _climateModel.Accept(visitor, period);
            }
            foreach( Region r in _regions )
            {
                r.Accept( visitor, period );
            }
            visitor.EndVisitWorld( this, period );
        }

        public virtual void AcceptRegion( IVisitor visitor, string regionName, int period )
        {
            // Unlike Accept, this skips the climate model and visits only the first region with a
            // matching name. An unknown name still visits the marketplace.
            visitor.StartVisitWorld( this, period );
            _marketplace.Accept( visitor, period );
            foreach( Region r in _regions )
            {
                if( r.Name == regionName )
                {
                    r.Accept( visitor, period );
                    break;
                }
            }
            visitor.EndVisitWorld( this, period );
        }

        public IList<Region> Regions
        {
            get { return _regions; }
        }

        public Region GetRegion( string region )
        {
            // Linear search by name; returns null when no region matches.
            foreach( Region r in _regions )
            {
                if( r.Name == region )
                {
                    return r;
                }
            }

            return null;
        }

        internal Dictionary<string, Curve> GetEmissionsQuantityCurves( string ghgName )
        {
            Dictionary<string, Curve> emissionsQ = new Dictionary<string, Curve>();
            foreach( Region r in _regions )
            {
                // Results are keyed by region name, so Dictionary.Add throws if two regions share
                // a name.
                emissionsQ.Add( r.Name, r.GetEmissionsQuantityCurve( ghgName ) );
            }
            return emissionsQ;
        }

        internal Dictionary<string, Curve> GetEmissionsPriceCurves( string ghgName )
        {
            Dictionary<string, Curve> emissionsT = new Dictionary<string, Curve>();
            foreach( Region r in _regions )
            {
                emissionsT.Add( r.Name, r.GetEmissionsPriceCurve( ghgName, _marketplace ) );
            }
            return emissionsT;
        }

        public Marketplace Marketplace
        {
            get { return _marketplace; }
        }

        internal World Clone()
        {
            // MemberwiseClone copies fields by reference, so the climate model, calc counter,
            // global ordering, technology database and scenario stay shared with this world. Only
            // the region list and the marketplace are replaced by clones.
            World world = this.MemberwiseClone() as World;

            world._regions = new List<Region>();
            foreach( Region r in this._regions )
            {
                world._regions.Add( r.Clone() );
            }

            world._marketplace = this._marketplace.Clone();

            return world;
        }
    }
}
