using System;
using System.Collections.Generic;
using System.Xml;

using Common;
using Xcam.Utils;
using Xcam.LandAllocators;

namespace Xcam.CarbonModels
{
    /// <summary>
    /// Calculates the land-use change emissions of all the NoEmissCarbonCalc leaves below a land
    /// node together. Only the change in the node's total carbon is emitted, so land that moves
    /// between leaves of equal densities gives no emissions. Each year's net above-ground change is
    /// emitted at once and the net below-ground change follows the soil curve; the result is split
    /// over the leaves by the area they held over the period (start plus end).
    /// </summary>
    public class NodeCarbonCalc : DefaultVisitor, IParsable
    {
        /// <summary>
        /// Carbon calcs of the leaves below the node, collected when the node sends this calculator
        /// through its subtree.
        /// </summary>
        List<NoEmissCarbonCalc> _carbonCalcs = new List<NoEmissCarbonCalc>();

        bool _hasCalculatedHistoricEmiss = false;

        /// <summary>
        /// Leaf areas of period p-1 (in the order of _carbonCalcs), saved in store mode so that a
        /// reverse pass subtracts exactly what was added.
        /// </summary>
        PeriodVector<double[]> _savedLandAllocation = new PeriodVector<double[]>();

        public NodeCarbonCalc()
        {
        }

        public static string XmlNameStatic { get { return "node-carbon-calc"; } }
        public string XmlName { get { return NodeCarbonCalc.XmlNameStatic; } }

        public void ParseXml( XmlNode aNode )
        {
            foreach( XmlNode node in aNode.ChildNodes )
            {
                if( node.NodeType == XmlNodeType.Element )
                {
                    XmlHelper.ProcessUnknownNode( this, node.Name );
                }
            }
        }

        public override void StartVisitNoEmissCarbonCalc( NoEmissCarbonCalc noEmissCarbonCalc, int period )
        {
            _carbonCalcs.Add( noEmissCarbonCalc );
        }

        /// <summary>
        /// Runs after the node has sent this calculator through its subtree.
        /// </summary>
        public void CompleteInit()
        {
            if( _carbonCalcs.Count == 0 )
            {
                Logger.Default.Log( Logger.Level.Warning, "No no-emiss-carbon-calc leaves found below a node-carbon-calc." );
            }
        }

        /// <summary>
        /// Takes this period's earlier contribution back out before it is solved again. Period 0
        /// is never reversed.
        /// </summary>
        public void InitCalc( int period )
        {
            if( period > 0 && _carbonCalcs.Count > 0 && _carbonCalcs[ 0 ].LandLeaf.HasLandAllocationCalculated( period ) )
            {
                Calc( period, CarbonModelUtil.EndYear, CarbonCalcMode.eReverseCalc );
            }
        }

        /// <summary>
        /// Calculates the node's emissions for the period and stores, reverses or only reports
        /// them in the leaves' calcs. Returns the node's total for endYear.
        /// </summary>
        public double Calc( int period, int endYear, CarbonCalcMode calcMode )
        {
            int count = _carbonCalcs.Count;
            if( count == 0 )
            {
                return 0;
            }
            Modeltime modeltime = Modeltime.Instance;

            if( period == 0 )
            {
                // The historic pass runs once, over the whole horizon.
                if( !_hasCalculatedHistoricEmiss && endYear == CarbonModelUtil.EndYear )
                {
                    int startYear = CarbonModelUtil.StartYear;
                    int maxYear = startYear;
                    double[] historicWeights = new double[ count ];
                    foreach( var calc in _carbonCalcs )
                    {
                        maxYear = Math.Max( maxYear, calc.LandUseHistory.MaxYear );
                    }
                    YearVector<double> historicAbove = new YearVector<double>( startYear, endYear, 0 );
                    YearVector<double> historicBelow = new YearVector<double>( startYear, endYear, 0 );
                    for( int year = startYear; year <= maxYear; year++ )
                    {
                        double aboveDiff = 0;
                        double belowDiff = 0;
                        foreach( var calc in _carbonCalcs )
                        {
                            LandUseHistory history = calc.LandUseHistory;
                            double lost = history.GetAllocation( year - 1 ) - history.GetAllocation( year );
                            aboveDiff += lost * history.HistoricAboveGroundCarbonDensity;
                            belowDiff += lost * history.HistoricBelowGroundCarbonDensity;
                        }
                        historicAbove[ year ] += aboveDiff;
                        _carbonCalcs[ 0 ].CalcBelowGroundCarbonEmission( belowDiff, year, endYear, historicBelow );
                    }
                    for( int i = 0; i < count; i++ )
                    {
                        LandUseHistory history = _carbonCalcs[ i ].LandUseHistory;
                        historicWeights[ i ] = history.GetAllocation( startYear ) + history.GetAllocation( maxYear );
                    }
                    Normalize( historicWeights );
                    for( int i = 0; i < count; i++ )
                    {
                        for( int year = startYear; year <= endYear; year++ )
                        {
                            _carbonCalcs[ i ].AddEmissions( year, historicWeights[ i ] * historicAbove[ year ],
                                historicWeights[ i ] * historicBelow[ year ], 1 );
                        }
                        LandUseHistory history = _carbonCalcs[ i ].LandUseHistory;
                        _carbonCalcs[ i ].SetCarbonStock( modeltime.StartYear,
                            history.GetAllocation( modeltime.StartYear ) * history.HistoricAboveGroundCarbonDensity );
                    }
                    _hasCalculatedHistoricEmiss = true;
                }
                foreach( var calc in _carbonCalcs )
                {
                    calc.ReturnTotal = calc.TotalEmissions[ endYear ];
                }
                return GetTotal( endYear );
            }

            int currYear = modeltime.PeriodToYear( period );
            int prevYear = modeltime.PeriodToYear( period - 1 );

            // Each leaf's area changes by the same amount every year of the period.
            double[] prevArea = new double[ count ];
            double[] yearlyChange = new double[ count ];
            double[] weights = new double[ count ];
            for( int i = 0; i < count; i++ )
            {
                NoEmissCarbonCalc calc = _carbonCalcs[ i ];
                LandLeaf leaf = calc.LandLeaf;
                prevArea[ i ] = ( period == 1 ) ? calc.LandUseHistory.GetAllocation( prevYear ) :
                    calcMode != CarbonCalcMode.eReverseCalc ? leaf.GetLandAllocation( leaf.Name, period - 1 )
                    : _savedLandAllocation[ period - 1 ][ i ];
                double currArea = leaf.GetLandAllocation( leaf.Name, period );
                yearlyChange[ i ] = ( currArea - prevArea[ i ] ) / ( currYear - prevYear );
                weights[ i ] = prevArea[ i ] + currArea;
            }
            Normalize( weights );

            YearVector<double> totalAbove = new YearVector<double>( prevYear + 1, endYear, 0 );
            YearVector<double> totalBelow = new YearVector<double>( prevYear + 1, endYear, 0 );
            for( int year = prevYear + 1; year <= currYear; year++ )
            {
                double aboveDiff = 0;
                double belowDiff = 0;
                for( int i = 0; i < count; i++ )
                {
                    // Area lost by the leaf in this year.
                    double lost = -yearlyChange[ i ];
                    aboveDiff += lost * _carbonCalcs[ i ].GetActualAboveGroundCarbonDensity( year );
                    belowDiff += lost * _carbonCalcs[ i ].GetActualBelowGroundCarbonDensity( year );
                }
                totalAbove[ year ] += aboveDiff;
                _carbonCalcs[ 0 ].CalcBelowGroundCarbonEmission( belowDiff, year, endYear, totalBelow );
            }

            if( calcMode == CarbonCalcMode.eReturnTotal )
            {
                double total = 0;
                for( int i = 0; i < count; i++ )
                {
                    NoEmissCarbonCalc calc = _carbonCalcs[ i ];
                    calc.ReturnTotal = calc.TotalEmissions[ endYear ] + weights[ i ] * ( totalAbove[ endYear ] + totalBelow[ endYear ] );
                    total += calc.ReturnTotal;
                }
                return total;
            }

            // Store adds this period's contributions and reverse subtracts them.
            double sign = ( calcMode == CarbonCalcMode.eStoreResults ) ? 1 : -1;
            for( int i = 0; i < count; i++ )
            {
                for( int year = prevYear + 1; year <= endYear; year++ )
                {
                    _carbonCalcs[ i ].AddEmissions( year, weights[ i ] * totalAbove[ year ], weights[ i ] * totalBelow[ year ], sign );
                }
            }
            if( calcMode == CarbonCalcMode.eStoreResults )
            {
                double[] saved = new double[ count ];
                for( int i = 0; i < count; i++ )
                {
                    NoEmissCarbonCalc calc = _carbonCalcs[ i ];
                    for( int year = prevYear + 1; year <= currYear; year++ )
                    {
                        double area = prevArea[ i ] + yearlyChange[ i ] * ( year - prevYear );
                        calc.SetCarbonStock( year, area * calc.GetActualAboveGroundCarbonDensity( year ) );
                    }
                    saved[ i ] = calc.LandLeaf.GetLandAllocation( calc.LandLeaf.Name, period - 1 );
                }
                _savedLandAllocation[ period - 1 ] = saved;
            }
            return GetTotal( endYear );
        }

        /// <summary>
        /// Makes the weights sum to one; with nothing to weigh by, each leaf gets an equal part.
        /// </summary>
        static void Normalize( double[] weights )
        {
            double sum = 0;
            foreach( double w in weights )
            {
                sum += w;
            }
            for( int i = 0; i < weights.Length; i++ )
            {
                weights[ i ] = sum > 0 ? weights[ i ] / sum : 1.0 / weights.Length;
            }
        }

        double GetTotal( int year )
        {
            double total = 0;
            foreach( var calc in _carbonCalcs )
            {
                total += calc.TotalEmissions[ year ];
            }
            return total;
        }

        /// <summary>
        /// Copy for a cloned node. The leaves are collected again when the clone is initialised.
        /// </summary>
        internal NodeCarbonCalc Clone()
        {
            NodeCarbonCalc clone = MemberwiseClone() as NodeCarbonCalc;
            clone._carbonCalcs = new List<NoEmissCarbonCalc>();
            clone._savedLandAllocation = _savedLandAllocation.Clone();
            return clone;
        }

        /// <summary>
        /// Gets the carbon calcs of the leaves below the node.
        /// </summary>
        public List<NoEmissCarbonCalc> CarbonCalcs { get { return _carbonCalcs; } }
    }
}
