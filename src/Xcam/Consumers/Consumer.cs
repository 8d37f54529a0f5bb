/*
 * Household consumers that turn regional population and income into demand through a nested input
 * function. The abstract base sets up the nested input root in the first year and, at period 0,
 * fixes its coefficient. It then caches the leaf inputs, and CalcInputDemand writes the resulting
 * physical output into the first output. XcamConsumer replaces its outputs with one generic output
 * and fills gaps in its share vectors during CompleteInit. In InitCalc it derives subregional
 * population and per-person income and publishes them through the tech info before the base runs.
 * Operate then computes coefficients, prices, levelized cost and demand each period.
 */
using System.Xml;

using Common;
using Xcam.Solutions;
using Xcam.Containers;
using Xcam.Demographics;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Technologies;
using Xcam.Utils;

namespace Xcam.Consumers
{
    /// <summary>
    /// Abstract base class for consumers.
    /// </summary>
    public abstract class Consumer : BaseTechnology
    {
        /// <summary>
        /// Utility scale parameter passed to every nested input demand calculation; no code in
        /// these classes changes it from 1.0.
        /// </summary>
        double _utilityParameterA = 1.0;

        protected Consumer()
        {}

        internal abstract void Operate( NationalAccount nationalAccount, Demographic demographic,
            MoreSectorInfo moreSectorInfo, string regionName, string sectorName, bool isNewVintageMode, int period );

        internal override void CompleteInit( string regionName, string sectorName, string subsectorName, Marketplace marketplace )
        {
            base.CompleteInit( regionName, sectorName, subsectorName, marketplace );
        }

        internal override void InitCalc( MoreSectorInfo moreSectorInfo, string regionName, string sectorName,
            NationalAccount nationalAccount, Demographic demographic, double capitalStock, int period )
        {
            Modeltime modeltime = Modeltime.Instance;
            int year = modeltime.PeriodToYear( period );

            // The nested input tree is set up only in the initial year or when no year is set. At
            // period 0 it is also initialized and given coefficient 0, which Operate recalculates
            // in later calibration periods.
            if( this._isInitialYear || this._year == 0 )
            {
                _nestedInputRoot.InitCalc( regionName, sectorName, IsNewInvestment( period ), this.IsTrade, this._techInfo, period );
                if( period == 0 )
                {
                    _nestedInputRoot.Initialize();
                    _nestedInputRoot.SetCoefficient( 0, period );
                }
            }

            base.InitCalc( moreSectorInfo, regionName, sectorName, nationalAccount, demographic, capitalStock, period );
            // The leaf list is rebuilt on each call, after the base initialization, so it follows
            // the current nested input tree.
            _leafInputs = FunctionUtil.GetLeafInputs( _nestedInputRoot );
        }

        /// <summary>
        /// Runs the nested input demand for the given consumption, using the utility parameter and
        /// this period's coefficient, and stores the returned physical output on output 0. The
        /// output list must not be empty; XcamConsumer ensures this in CompleteInit.
        /// </summary>
        protected void CalcInputDemand( double consumption, string regionName, string sectorName, int period )
        {
            double physicalOutput = _nestedInputRoot.CalcInputDemand( regionName, sectorName, period, consumption, _utilityParameterA, _nestedInputRoot.GetCoefficient( period ) );
            _outputs[ 0 ].SetPhysicalOutput( physicalOutput, regionName, null, period );
        }
    }

    /// <summary>
    /// How households function as economic units. They decide how much of sectorName energy and non-energy goods and services they 
    /// want to consume over the time horizon (usually 30 years) based on their income and the price of those products.
    /// There is a consumer for building services, for transport services, and for industrial output.
    /// These consumers each use their own datacube demand function to determine building, transport, and industrial demands.
    /// </summary>
    public class XcamConsumer : Consumer
    {
        #region Class members
        /// <summary>
        /// Subregional population in each period.
        /// </summary>
        PeriodVector<MyValue> _subregionalPopulation = new PeriodVector<MyValue>();

        /// <summary>
        /// Subregional income per person in each period.
        /// </summary>
        PeriodVector<MyValue> _subregionalIncome = new PeriodVector<MyValue>();

        /// <summary>
        ///  Subregional share of total regional population.
        /// </summary>
        PeriodVector<MyValue> _subregionalPopulationShare = new PeriodVector<MyValue>();

        /// <summary>
        ///  Subregional share of total regional income.
        /// </summary>
        PeriodVector<MyValue> _subregionalIncomeShare = new PeriodVector<MyValue>();
        #endregion // Class members

        public XcamConsumer()
        {}

        public static string XmlNameStatic { get { return "gcam-consumer"; } }
        public override string XmlName { get { return XmlNameStatic; } }

        /// <summary>
        /// Returns true when the node is one of the two share vectors handled here, and false
        /// otherwise so the caller deals with other node names.
        /// </summary>
        protected override bool ParseDerivedClassXml( XmlNode node )
        {
            if( node.Name == "subregional-income-share" )
            {
                XmlHelper.InsertValueIntoList( node, _subregionalIncomeShare);
            }
            else if( node.Name == "subregional-population-share" )
            {
                XmlHelper.InsertValueIntoList( node, _subregionalPopulationShare );
            }
            else
            {
                return false;
            }
            return true;
        }

        internal override void CompleteInit( string regionName, string sectorName, string subsectorName, Marketplace marketplace )
        {
            base.CompleteInit( regionName, sectorName, subsectorName, marketplace );

            // Parsed or inherited outputs and gases are discarded, leaving exactly one generic
            // output at index 0, which CalcInputDemand writes to.
            _outputs.Clear();

            GenericOutput output = new GenericOutput( "generic-output" );
            output.CompleteInit( null, null, null, false, this._marketplace );
            _outputs.Add( output );

            _ghgs.Clear();

            InitTechVintageVector();

            // Interpolation fills periods left unset in the XML, so InitCalc can read a share for
            // every period.
            SectorUtil.FillMissingPeriodVectorInterpolated( this._subregionalPopulationShare );
            SectorUtil.FillMissingPeriodVectorInterpolated( this._subregionalIncomeShare );
        }

        /// <summary>
        /// The base copies outputs, gases and the nested inputs; the subregional vectors are copied
        /// here so the clone shares none of them.
        /// </summary>
        public override BaseTechnology Clone()
        {
            XcamConsumer clone = base.Clone() as XcamConsumer;
            clone._subregionalPopulation = _subregionalPopulation.Clone();
            clone._subregionalIncome = _subregionalIncome.Clone();
            clone._subregionalPopulationShare = _subregionalPopulationShare.Clone();
            clone._subregionalIncomeShare = _subregionalIncomeShare.Clone();
            return clone;
        }

        private void InitTechVintageVector()
        {
            Modeltime modeltime = Modeltime.Instance;
        }

        internal override void InitCalc( MoreSectorInfo moreSectorInfo,
            string regionName, string sectorName, NationalAccount nationalAccount, Demographic demographic,
            double capitalStock, int period )
        {
            // The capital stock argument is used as total regional income. Example: population 100
            // with population share 0.4 gives 40 people. Capital stock 1000 with income share 0.5
            // gives 500, and dividing by 40 people yields a per-person income of 12.5.
            double totalPopulation    = demographic.GetTotal( period );
            double totalRegionalIncome           = capitalStock;
            double subregionalPopulation = (double)_subregionalPopulationShare[ period ] * totalPopulation;
            double subregionalIncome     = (double)_subregionalIncomeShare    [ period ] * totalRegionalIncome / subregionalPopulation;

            this._subregionalPopulation[ period ] = (MyValue)subregionalPopulation;
            this._subregionalIncome    [ period ] = (MyValue)subregionalIncome;

            // Both values go into the tech info before base.InitCalc, which hands that tech info
            // to the nested input root's InitCalc in the initial year.
            this._techInfo.SetDouble( "subregional-population", subregionalPopulation );
            this._techInfo.SetDouble( "subregional-income", subregionalIncome );

            base.InitCalc( moreSectorInfo, regionName, sectorName, nationalAccount, demographic, capitalStock, period );
        }

        internal override void PostCalc( string regionName, string sectorName, int period )
        {
        }

        internal override void Operate( NationalAccount nationalAccount, Demographic demographic,
            MoreSectorInfo moreSectorInfo, string regionName, string sectorName, bool isNewVintageMode, int period )
        {
            this._expenditures[ period ].Reset();

            Modeltime modeltime = Modeltime.Instance;
            // Coefficients are recalculated only in calibration periods after the first. Period 0
            // uses the coefficient set in InitCalc, and periods after calibration keep whatever
            // the nested root already holds.
            if( period > 0 && period <= modeltime.FinalCalibrationPeriod )
            {
                _nestedInputRoot.CalcCoefficient( regionName, sectorName, period );
            }

            // Steps run in this order: price paid, then levelized cost with this period's
            // coefficient, then input demand with a consumption of 0.0.
            CalcPricePaid( moreSectorInfo, regionName, sectorName, period, modeltime.GetTimeStep( period ) );
            _nestedInputRoot.CalcLevelizedCost( regionName, sectorName, period, _nestedInputRoot.GetCoefficient( period ) );
            CalcInputDemand( 0.0, regionName, sectorName, period );
            // The price paid is marked as not cached, so the next Operate call computes it again.
            _pricePaidCached = false;

            // We do not want to be caching any aspect of our calc between model runs.
            _nestedInputRoot.ResetCalcLevelizedCostFlag();
        }

        /// <summary>
        /// The base visit is bracketed by the consumer-specific start and end calls, so a visitor
        /// sees the consumer before its base contents.
        /// </summary>
        public override void Accept( IVisitor visitor, int period )
        {
            visitor.StartVisitGCAMConsumer( this, period );
            base.Accept( visitor, period );
            visitor.EndVisitGCAMConsumer( this, period );
        }

        #region Properties
        /// <summary>
        /// These return the stored vectors themselves, so changes made through them alter this
        /// consumer's data.
        /// </summary>
        public PeriodVector<MyValue> SubregionalPopulation { get { return this._subregionalPopulation; } }
        public PeriodVector<MyValue> SubregionalIncome     { get { return this._subregionalIncome; } }
        public PeriodVector<MyValue> SubregionalPopulationShare { get { return this._subregionalPopulationShare; } }
        public PeriodVector<MyValue> SubregionalIncomeShare     { get { return this._subregionalIncomeShare; } }
        #endregion // Properties
    }
}
