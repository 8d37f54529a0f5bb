/*
 * Groups child subsectors under one subsector node so that a sector's choice among alternatives
 * can be nested. Parsing builds the Subsectors list from plain, transport and further nesting
 * elements, and each inner nest sits one level deeper than its parent. The nest itself must hold
 * no technologies. At run time it forwards init, cost, output and post-calculation calls to its
 * children. It turns the child shares from its discrete choice model into a share-weighted price
 * and a split of its variable demand. Fixed-output, calibration and output queries are sums or
 * all-children tests over the same list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Xcam.Containers;
using Xcam.Demographics;
using Xcam.Functions;
using Xcam.LandAllocators;
using Xcam.Markets;
using Xcam.Technologies;
using Xcam.Utils;

namespace Xcam.Sectors
{
    public class NestingSubsector : Subsector
    {
        /// <summary>
        /// Nesting level: zero for a nest read directly under a sector, and one more for each
        /// enclosing nest. In this class it appears only in the log message for stray technologies.
        /// </summary>
        private int _nestingDepth;

        public List<Subsector> Subsectors { get; } = new List<Subsector>();

        public NestingSubsector( string regionName, string sectorName, int depth )
                : base( regionName, sectorName )
        {
            _nestingDepth = depth;
        }
        public static string XmlNameStatic { get { return "nesting-subsector"; } }

        /// <summary>
        /// Returns false for any element it does not recognise, so the base parser can handle or
        /// report it. A nest found here is created with the depth increased by one.
        /// </summary>
        protected override bool ParseDerivedClassXml( XmlNode node )
        {
            if( node.Name == Subsector.XmlNameStatic )
            {
                XmlHelper.ParseContainerNode( node, Subsectors, new Subsector( _regionName, _sectorName ), "name" );
            }
            else if( node.Name == TranSubsector.XmlNameStatic )
            {
                XmlHelper.ParseContainerNode( node, Subsectors, new TranSubsector( _regionName, _sectorName ), "name" );
            }
            else if( node.Name == NestingSubsector.XmlNameStatic )
            {
                XmlHelper.ParseContainerNode( node, Subsectors, new NestingSubsector( _regionName, _sectorName, _nestingDepth + 1 ), "name" );
            }
            else
            {
                return false;
            }
            return true;
        }

        internal override void CompleteInit( Info sectorInfo, LandAllocator landAllocator, Marketplace marketplace )
        {
            _marketplace = marketplace;
            // A nest may hold only subsectors, so a technology read directly into it is logged as
            // severe and fails the assertion. The marketplace is stored before this check and
            // before the base and children are completed.
            if( _techContainers.Any() )
            {
                Logger.Default.Log( Logger.Level.Severe,
                                    string.Format( "Technology read into a {0} in {1}, {2}, {3}, depth {4}",
                                    XmlNameStatic, _regionName, _sectorName, _name, _nestingDepth ) );
                Util.Assert( false, "CompleteInit" );
            }
            base.CompleteInit( sectorInfo, landAllocator, marketplace );

            // Children are completed after the base and receive the same sector info the nest was
            // given, not an info of their own.
            foreach( var child in Subsectors )
            {
                child.CompleteInit( sectorInfo, landAllocator, marketplace );
            }
        }

        internal override void InitCalc( NationalAccount nationalAccount, Demographic demographic, MoreSectorInfo moreSectorInfo, int period )
        {
            // Unlike CompleteInit, children are initialized here before the base class.
            foreach( Subsector subsector in Subsectors )
            {
                subsector.InitCalc( nationalAccount, demographic, moreSectorInfo, period );
            }
            base.InitCalc( nationalAccount, demographic, moreSectorInfo, period );
        }

        /// <summary>
        /// Each child's share comes from the nest's own discrete choice model. The array filled
        /// here is the one passed to NormalizeLogShares and the one returned, so index i always
        /// matches Subsectors[i].
        /// </summary>
        protected double[] CalcChildShares( GDP gdp, int period )
        {
            double[] subsecShares = new double[Subsectors.Count];
            for( int i = 0; i < Subsectors.Count; i++ )
            {
                subsecShares[i] = Subsectors[i].CalcShare( _discreteChoiceModel, gdp, period );
            }

            var ret = SectorUtil.NormalizeLogShares( subsecShares );

            // If normalization fails (e.g. * exp(-200) == 0), then just apply all
            // of the demand to the lowest priced subsector.
            if( ret.Item1 == 0.0 && !AllOutputFixed( period ) )
            {
                Logger.Default.Log( Logger.Level.Debug,
                                     string.Format( "Shares for sector {0} in region {1} did not normalize correctly. Sum is {2} * exp( {3} ).",
                                     _name, _regionName, ret.Item1, ret.Item2 ) );

                // Fallback: every share becomes 0 except the cheapest child's, which becomes 1.
                // With child prices 5, 3 and 4 the shares end as 0, 1, 0. The strict less-than
                // keeps the earlier child on a tie. The fallback is skipped when AllOutputFixed is
                // true, which includes a zero share weight for this nest.
                int minPriceSubSectorIndex = 0;
                double minPrice = Subsectors[minPriceSubSectorIndex].GetPrice( gdp, period );
                subsecShares[0] = 0.0;
                for( int i = 1; i < Subsectors.Count; i++ )
                {
                    double newPrice = Subsectors[i].GetPrice( gdp, period );
                    subsecShares[i] = 0.0;
                    if( newPrice < minPrice )
                    {
                        minPrice = newPrice;
                        minPriceSubSectorIndex = i;
                    }
                }
                subsecShares[minPriceSubSectorIndex] = 1;
            }
            return subsecShares;
        }

        /// <summary>
        /// Returns the share-weighted average of child prices: shares 0.25 and 0.75 with prices 4
        /// and 8 give 1 + 6 = 7. Shares are recomputed on every call. If they sum to less than
        /// SmallNumber, the price is NaN rather than zero.
        /// </summary>
        public override double GetPrice( GDP aGDP, int aPeriod )
        {
            double weightedPrice = 0;
            double totalShare = 0;
            double[] childShares = CalcChildShares( aGDP, aPeriod );

            for( int i = 0; i < Subsectors.Count; i++ )
            {
                double price = Subsectors[i].GetPrice( aGDP, aPeriod );
                weightedPrice += childShares[i] * price;
                
                totalShare += childShares[i];
            }
            if( totalShare < Util.SmallNumber )
            {
                return double.NaN;
            }
            return weightedPrice;
        }

        internal override void CalcCost( int period )
        {
            foreach( var subsector in Subsectors )
            {
                subsector.CalcCost( period );
            }
        }

        /// <summary>
        /// Sums the children's fixed output at the given marginal revenue. The assertion requires
        /// the total to be non-negative.
        /// </summary>
        internal override double GetFixedOutput( int period, double marginalRevenue )
        {
            double fixedOutput = 0;
            foreach( Subsector subsector in Subsectors )
            {
                fixedOutput += subsector.GetFixedOutput( period, marginalRevenue );
            }
            Util.Assert( fixedOutput >= 0, "GetFixedOutput" );
            return fixedOutput;
        }


        /// <summary>
        /// Only the variable demand is split by child share: 100 with shares 0.25 and 0.75 gives 25
        /// and 75. The fixed-output scale factor goes to every child unchanged.
        /// </summary>
        internal override void SetOutput( double subsectorVariableDemand, double fixedOutputScaleFactor,
                                            GDP gdp, int period )
        {
            double[] childShares = CalcChildShares( gdp, period );
            for( int i = 0; i < Subsectors.Count; i++ )
            {
                Subsectors[i].SetOutput( childShares[i] * subsectorVariableDemand,
                                           fixedOutputScaleFactor, gdp, period );
            }
        }


        /// <summary>
        /// Stops at the first child that is not calibrated, so later children are not checked and
        /// print no warnings.
        /// </summary>
        internal override bool IsAllCalibrated( int period, double calAccuracy, bool printWarnings )
        {
            foreach( Subsector subsector in Subsectors )
            {
                if( !subsector.IsAllCalibrated( period, calAccuracy, printWarnings ) )
                {
                    return false;
                }
            }
            return true;
        }

        public override double GetTotalCalOutputs( int period )
        {
            double totalCalOutput = 0;
            foreach( Subsector subsector in Subsectors )
            {
                totalCalOutput += subsector.GetTotalCalOutputs( period );
            }
            Util.Assert( totalCalOutput >= 0, "GetTotalCalOutputs" );
            return totalCalOutput;
        }

        /// <summary>
        /// A zero share weight for this nest in the period counts as all fixed without asking the
        /// children. Otherwise every child must report all output fixed, and an empty list gives
        /// true.
        /// </summary>
        internal override bool AllOutputFixed( int period )
        {
            if( Util.IsEqual( _shareWeights[period], 0 ) )
            {
                return true;
            }
            foreach( Subsector subsector in Subsectors )
            {
                if( !subsector.AllOutputFixed( period ) )
                {
                    return false;
                }
            }
            return true;
        }

        internal override bool ContainsOnlyFixedOutputTechnologies( int period )
        {
            foreach( Subsector subsector in Subsectors )
            {
                // False as soon as any one child holds a variable-output technology.
                if( !subsector.ContainsOnlyFixedOutputTechnologies( period ) )
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Output, and energy input below, are plain sums over the children and are zero when there
        /// are none.
        /// </summary>
        public override double GetOutput( int period )
        {
            double totalOutput = 0;
            foreach (Subsector subsector in Subsectors)
            {
                totalOutput += subsector.GetOutput( period );
            }
            return totalOutput;
        }

        public override double GetEnergyInput( int period )
        {
            double totalInput = 0;
            foreach (Subsector subsector in Subsectors)
            {
                totalInput += subsector.GetEnergyInput( period );
            }
            return totalInput;
        }

        internal override void PostCalc( int period )
        {
            foreach( Subsector subsector in Subsectors )
            {
                subsector.PostCalc( period );
            }
        }

        /// <summary>
        /// The visitor sees the start call, then each child in list order, then the end call.
        /// </summary>
        public override void Accept( IVisitor visitor, int period )
        {
            visitor.StartVisitNestingSubsector( this, period );
            foreach( Subsector subsector in Subsectors )
            {
                subsector.Accept( visitor, period );
            }
            visitor.EndVisitNestingSubsector( this, period );
        }
    }
}
