using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Common;
using Xcam.Utils;
using Xcam.Markets;

namespace Xcam.Containers
{
    /// <summary>
    /// Reruns the solved scenario at scaled-down carbon taxes and turns the results into abatement
    /// cost curves per period and per region. Index _numPoints of the curve arrays holds the solved
    /// policy run; index i holds the run at a tax scaled by i/_numPoints, so index 0 is the
    /// zero-tax run.
    /// </summary>
    class TotalPolicyCostCalculator
    {
        // Price value used by the marketplace when there is no market
        const double NoMarketPrice = Marketplace.NoMarketPrice;

        IScenarioRunner _singleScenario;
        Dictionary<string, Curve>[] _emissionsQCurves;
        Dictionary<string, Curve>[] _emissionsTCurves;
        Dictionary<string, PointSetCurve>[] _periodCostCurves;
        Dictionary<string, Curve> _regionalCostCurves;
        Dictionary<string, double> _regionalCosts;
        Dictionary<string, double> _regionalDiscountedCosts;
        string _ghgName;
        int _numPoints;
        bool _ranCosts = false; // true if costs have been calculated

        // The total global social cost from implementing policy
        double _globalCost;
        double _globalDiscountedCost;

        /// <summary>
        /// The gas comes from "AbatedGasForCostCurves" (CO2) and the number of reduced-tax trials
        /// from "numPointsForCO2CostCurve" (5).
        /// </summary>
        internal TotalPolicyCostCalculator(SingleScenarioRunner singleScenario)
        {
            _singleScenario = singleScenario;
            Configuration conf = Configuration.Instance;
            _ghgName = conf.GetString("AbatedGasForCostCurves", "CO2");
            _numPoints = conf.GetInt("numPointsForCO2CostCurve", 5);
        }

        /// <summary>
        /// This optional function re-runs the scenario at various values of the CO2 tax to 
        /// trace out the marginal abatement cost curves for each region and period.
        /// </summary>
        /// <param name="marketplace"></param>
        /// <returns>True on success, false on failure. </returns>
        internal bool CalculateAbatementCostCurve(Marketplace marketplace)
        {
            // A price equal to NoMarketPrice for the gas in the first region in period 1 means no
            // policy market exists, so there is nothing to trace.
            if (marketplace.GetPrice(_ghgName, _singleScenario.Scenario.World.Regions[0].Name, 1, true) == NoMarketPrice)
            {
                Logger.Default.Log(Logger.Level.Notice, "Skipping cost curve calculations for non-policy model run." );
                return true;
            }

            // The arrays have _numPoints+1 slots so the solved run and the _numPoints reduced-tax
            // runs fit side by side.
            _emissionsQCurves = new Dictionary<string, Curve>[_numPoints+1];
            _emissionsTCurves = new Dictionary<string, Curve>[_numPoints+1];

            // Note that we're starting at the maximum prices and heading down.

            // Save the solved values
            _emissionsQCurves[_numPoints] = _singleScenario.Scenario.GetEmissionsQuantityCurves(_ghgName);
            // The solved curves must be captured before RunTrials, because every trial reads its
            // base taxes from slot _numPoints.
            _emissionsTCurves[_numPoints] = _singleScenario.Scenario.GetEmissionsPriceCurves(_ghgName);

            // Run the trials
            bool success = RunTrials(marketplace);

            // Now create the period emissions reduction vs price curves
            CreateCostCurvesByPeriod();

            // Now create the regional cumulative emissions reduction vs price curves,
            // integrating the above period curves over all periods.
            CreateRegionalCostCurves();

            // Set even when a trial failed, so PrintOutput still writes whatever curves were
            // built.
            _ranCosts = true;

            return success;
        }

        /// <summary>
        /// Runs trials from the highest reduced tax down to zero and returns false if any run
        /// reports failure. Later trials still run after a failure.
        /// </summary>
        private bool RunTrials(Marketplace marketplace)
        {
            int maxPeriod = Modeltime.Instance.MaxPeriod;

            bool success = true;
            // With restarts configured, prices are neither stored before the loop nor restored
            // after every trial. They are restored only once, after the trial at i == 1.
            bool doRestarts = Configuration.Instance.GetInt( "restart-period", -1 ) != -1;

            // Before we start for the first time, save all the current prices.
            if( !doRestarts )
            {
                // Stores the prices once so each trial can start again from the solved policy
                // prices and not from the previous trial's solution.
                marketplace.StorePricesForCostCalculation();
            }
            
            // The full-tax point (_numPoints) was run and saved above, so the trials start below it.
            for( int i = _numPoints-1; i >= 0; i-- )
            {
                // With _numPoints = 4 the fractions are 0.75, 0.5, 0.25 and 0, applied to the
                // solved taxes.
                double fraction = (double)i / _numPoints;

                // Initialize the taxes and set them
                foreach( KeyValuePair<string, Curve> de in _emissionsTCurves[ _numPoints ] )
                {
                    var values = new PeriodVector<double>();
                    for( int p = 0; p < maxPeriod; p++ )
                    {
                        int year = Modeltime.Instance.PeriodToYear(p);
                        double oldTax = de.Value.GetY(year);
                        // Periods without a market keep the NoMarketPrice sentinel unscaled, so
                        // scaling never creates a market where none existed.
                        values[ p ] = oldTax == NoMarketPrice ? NoMarketPrice : oldTax * fraction;
                    }
                    Policy.GhgPolicy tax = new Policy.GhgPolicy( _ghgName, de.Key, values );
                    _singleScenario.Scenario.SetTax( tax );
                }

                // Now re-run
                Logger.Default.Log(Logger.Level.Notice, string.Format("Starting cost curve point run number {0}.", i));
                int stopPeriod = Configuration.Instance.GetInt("stop-period", -1);
                // The run's return value is treated as success when it is nonzero. Using &= means
                // one failed trial marks the whole calculation as failed.
                success &= _singleScenario.Scenario.Run( stopPeriod ) != 0;

                // Save these taxes
                _emissionsQCurves[i] = _singleScenario.Scenario.GetEmissionsQuantityCurves(_ghgName);
                _emissionsTCurves[i] = _singleScenario.Scenario.GetEmissionsPriceCurves(_ghgName);

                // Restore the saved prices
                if( !doRestarts || (i-1) == 0 )
                {
                    // Restored after the run so the next, lower-tax trial does not start from this
                    // trial's prices.
                    marketplace.RestorePricesForCostCalculation();
                }
            }

            return success;
        }

        /// <summary>
        /// Builds one curve per period and region: emissions reduction (x) against tax (y), with
        /// one point per trial.
        /// </summary>
        private void CreateCostCurvesByPeriod()
        {
            int maxPeriod = Modeltime.Instance.MaxPeriod;
            _periodCostCurves = new Dictionary<string, PointSetCurve>[ maxPeriod ];
            for( int p = 0; p < maxPeriod; p++ )
            {
                _periodCostCurves[ p ] = new Dictionary<string, PointSetCurve>();
            }

            for( int p = 0; p < maxPeriod; p++ )
            {
                int year = Modeltime.Instance.PeriodToYear(p);
                // The region keys come from the zero-tax run, which serves as the baseline.
                foreach( KeyValuePair<string, Curve> qe in _emissionsQCurves[ 0 ] )
                {
                    ExplicitPointSet data = new ExplicitPointSet();
                    string name = qe.Key;
                    
                    // Create the point set for each emissions reduction vs price curve
                    for( int i = 0; i < _numPoints+1; i++ )
                    {
                        // This assumes a baseline of zero and the emissions reduction being +ve
                        double zeroTaxEmissions = qe.Value.GetY(year);
                        double trialEmissions = _emissionsQCurves[ i ][ name ].GetY(year) ;
                        // Reduction equals zero-tax emissions minus trial emissions. At i = 0 this
                        // is always 0, which anchors each curve at the origin.
                        double er = zeroTaxEmissions - trialEmissions;

                        double tax = _emissionsTCurves[ i ][ name ].GetY(year);
                        XYDataPoint point = new XYDataPoint(er, tax);
                        data.AddPoint(point);
                    }

                    // Now create and save the cost curve
                    PointSetCurve costCurve = new PointSetCurve(data);
                    costCurve.Title = name + " period cost curve";
                    costCurve.NumericalLabel = p;
                    _periodCostCurves[ p ][ name ] = costCurve;
                }
            }
        }

        /// <summary>
        /// Create a cumulative, whatever was calculated above, vs price curve.
        /// </summary>
        private void CreateRegionalCostCurves()
        {
            Configuration conf = Configuration.Instance;
            // Get the discount rate
            double defaultDiscountRate = 0.05; // our default
            double discountRate        = conf.GetDouble( "discountRate", defaultDiscountRate );
            // Get the base year of the scenario
            int defaultStartYear = 2005; // our default
            int discountStartYear = conf.GetInt( "discount-start-year", defaultStartYear ); // the start year config var
            // Make sure they are valid numbers
            Modeltime mt = Modeltime.Instance;
            // Rates outside [0, 1] fall back to 0.05 and a warning is logged.
            if( discountRate < 0 || discountRate > 1)
            {
                string msg = string.Format( "Invalid discount rate of {0}. Resetting to default {1}.", discountRate, defaultDiscountRate );
                Logger.Default.Log(Logger.Level.Warning, msg);
                discountRate = defaultDiscountRate;
            }
            // A start year outside the model's years falls back to 2005. That default is not
            // itself checked against the model's range.
            if( discountStartYear < mt.StartYear || discountStartYear > mt.EndYear )
            {
                string msg = string.Format( "Discount start year {0} must be a valid model year. Resetting to default {1}.",
                    discountStartYear, defaultStartYear );
                Logger.Default.Log(Logger.Level.Warning, msg);
                discountStartYear = defaultStartYear;
            }

            int numPeriods = mt.MaxPeriod;

            // Now that we've done all that work, we can create the global pseudo-curves

            this._globalCost = 0;
            this._globalDiscountedCost = 0;
            _regionalCostCurves = new Dictionary<string, Curve>();
            _regionalCosts = new Dictionary<string, double>();
            _regionalDiscountedCosts = new Dictionary<string, double>();

            foreach( var ge in _periodCostCurves[ 0 ] )
            {
                // Create a curve for each area
                ExplicitPointSet cnpv = new ExplicitPointSet();
                for( int j = 0; j < numPeriods; j++ )
                {
                    int year = mt.PeriodToYear(j);
                    // The area under the marginal cost curve over the whole reduction axis gives
                    // the total abatement cost for that period.
                    double integralTax = this._periodCostCurves[ j ][ ge.Key ].GetIntegral(0, double.MaxValue);
                    XYDataPoint point = new XYDataPoint(year, integralTax);
                    cnpv.AddPoint(point);
                }
                PointSetCurve costCurve = new PointSetCurve(cnpv);
                costCurve.Title = ge.Key; // A costCurve is the years vs. tax level curve for this area

                // This does both the regional totals and the regional curves
                double orderedCost     = costCurve.GetIntegral( discountStartYear, mt.EndYear );
                double discOrderedCost = costCurve.GetDiscountedValue( discountStartYear, mt.EndYear, discountRate );

                // Save the data in the dictionaries
                _regionalCostCurves    [ ge.Key ] = costCurve;
                _regionalCosts         [ ge.Key ] = orderedCost;
                _regionalDiscountedCosts[ ge.Key ] = discOrderedCost;

                // Add the regional component to the global total
                this._globalCost += orderedCost;
                this._globalDiscountedCost += discOrderedCost;
            }
        }

        /// <summary>
        /// Print the results to an XML file.
        /// </summary>
        internal void PrintOutput()
        {
            // Nothing is written when the cost curves were skipped or never calculated.
            if( !this._ranCosts )
            {
                return;
            }

            SaveXmlOutput();
        }

        private void SaveXmlOutput()
        {
            XElement costCurvesInfo = new XElement( "CostCurvesInfo" );
            XElement node = new XElement( "PeriodCostCurves" );
            costCurvesInfo.Add( node );

            Modeltime mt = Modeltime.Instance;
            // Writes one CostCurves element per period, holding each region's curve of emissions
            // reduction (x) against tax (y).
            for( int p = 0; p < mt.MaxPeriod; p++ )
            {
                int year = Modeltime.Instance.PeriodToYear(p);
                XElement curveNode = new XElement( "CostCurves", new XAttribute( "year", year ) );
                foreach( var curve in this._periodCostCurves[ p ] )
                {
                    curveNode.Add( CurveToXml( curve.Key, curve.Value ) );
                }
                node.Add( curveNode );
            }

            // Each region's curve of year (x) against that period's abatement cost (y).
            node = new XElement( "RegionalCostCurvesByPeriod" );
            costCurvesInfo.Add( node );
            foreach( var curve in this._regionalCostCurves )
            {
                node.Add( CurveToXml( curve.Key, curve.Value ) );
            }

            node = new XElement( "RegionalUndiscountedCosts" );
            costCurvesInfo.Add( node );
            foreach( var ro in this._regionalCosts )
            {
                XElement regionalOutput = new XElement( "UndiscountedCost", ro.Value, new XAttribute( "name", ro.Key ) );
                node.Add( regionalOutput );
            }

            node = new XElement( "RegionalDiscountedCosts" );
            costCurvesInfo.Add( node );
            foreach( var ro in this._regionalDiscountedCosts )
            {
                XElement regionalOutput = new XElement( "DiscountedCost", ro.Value, new XAttribute( "name", ro.Key ) );
                node.Add( regionalOutput );
            }

            costCurvesInfo.Add( new XElement( "GlobalUndiscountedTotalCost", this._globalCost ) );
            costCurvesInfo.Add( new XElement( "GlobalDiscountedCost", this._globalDiscountedCost ) );

            // The file name is hard coded for now
            costCurvesInfo.Save("cost_curves.xml");
        }

        private static XElement CurveToXml( string name, Curve curve )
        {
            XElement curveNode = new XElement( PointSetCurve.XmlNameStatic, new XAttribute( "name", name ) );
            foreach( var pair in curve.GetSortedPairs() )
            {
                curveNode.Add( new XElement( "DataPoint", new XAttribute( "x", pair.Item1 ), new XAttribute( "y", pair.Item2 ) ) );
            }
            return curveNode;
        }
    }
}
