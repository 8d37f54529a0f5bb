namespace Xcam.LandAllocators
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using Xcam.Utils;

    // This class records land use history.
    // land allocations in thousands of hectares; carbon densities in tons carbon per hectare
    public class LandUseHistory : IParsable, IRoundTrippable, IVisitable
    {
        /// <summary>
        /// Keeps entries sorted by year, so the first entry is always the earliest year and the
        /// last is the latest.
        /// </summary>
        private SortedDictionary<int, double> _historicalLand = new SortedDictionary<int, double>();
        private double _historicAboveGroundCarbonDensity;
        private double _historicBelowGroundCarbonDensity;

        public static string XmlNameStatic => "land-use-history";

        public virtual void ParseXml( XmlNode aNode )
        {
            foreach( XmlNode node in aNode.ChildNodes )
            {
                if( node.Name == "allocation" )
                {
                    int year = XmlHelper.GetAttr<int>( node, "year" );
                    // A missing year attribute reads as 0, so entries for year 0 are left out with
                    // only a warning.
                    if( year == 0 )
                    {
                        string msg = "Land allocations must have a year attribute.";
                        Logger.Default.Log( Logger.Level.Warning, msg );
                    }
                    else
                    {
                        _historicalLand[ year ] = XmlHelper.GetValue<double>( node );
                        // A negative area is stored as zero, not turned down, so the year still
                        // has an entry.
                        if( _historicalLand[ year ] < 0 )
                        {
                            string msg = "Negative land allocation in land-use-history. Resetting to zero.";
                            Logger.Default.Log( Logger.Level.Error, msg );
                            _historicalLand[ year ] = 0;
                        }
                    }
                }
                else if( node.Name == "above-ground-carbon-density" )
                {
                    _historicAboveGroundCarbonDensity = XmlHelper.GetValue<double>( node );
                }
                else if( node.Name == "below-ground-carbon-density" )
                {
                    _historicBelowGroundCarbonDensity = XmlHelper.GetValue<double>( node );
                }
                else
                {
                    XmlHelper.ProcessUnknownNode( this, node.Name );
                }
            } // end of for
        } // end of ParseXml

        /// <summary>
        /// The visitor has no land-use-history visit, so nothing is visited.
        /// </summary>
        public void Accept( IVisitor visitor, int period )
        {
        }

        public SortedDictionary<int , double> HistoricalLand => _historicalLand;

        public double HistoricAboveGroundCarbonDensity => _historicAboveGroundCarbonDensity;

        public double HistoricBelowGroundCarbonDensity => _historicBelowGroundCarbonDensity;

        /// <summary>
        /// Years outside the recorded range take the nearest end value; years between two records
        /// are linearly interpolated.
        /// </summary>
        internal double GetAllocation(int year)
        {
            if (_historicalLand == null || _historicalLand.Count == 0)
            {
                return 0;
            }
            
            // MaxYear and MinYear read the first or last entry, so they are only read once at
            // least one year is recorded.
            if (year >= MaxYear)
            {
                return _historicalLand.ElementAt( _historicalLand.Count - 1).Value;
            }
            
            if (year <= MinYear)
            {
                return _historicalLand.ElementAt( 0).Value;
            }
            
            int index = 0;
            for( int i = 0; i < _historicalLand.Count; i++)
            {
                if( _historicalLand.Keys.ElementAt( i ) >= year )
                {
                    index = i;
                    break;
                }
            }
            int lastYear = _historicalLand.Keys.ElementAt( index );
            double lastValue = _historicalLand.Values.ElementAt( index );

            if( lastYear == year )
            {
                return lastValue;  // exact match
            }

            // index is never 0 at this point, because years at or before MinYear have already
            // returned, so index - 1 is a real entry.
            int firstIndex = index - 1;
            int firstYear = _historicalLand.Keys.ElementAt( firstIndex );
            double firstValue = _historicalLand.Values.ElementAt( firstIndex );

            // have to interpolate
            return Util.LinearInterpolateY( year, firstYear, lastYear, firstValue, lastValue);
        }

        public int MaxYear
        {
            get
            {
                if( _historicalLand == null || _historicalLand.Count == 0 )
                {
                    return 0;
                }
                // implementation - _historicalLand is already sorted, so the last entry has the max year
                return _historicalLand.ElementAt( _historicalLand.Count - 1 ).Key;
            }
        }

        public int MinYear
        {
            get
            {
                if ( _historicalLand == null)
                {
                    return 0;
                }
                // implementation - _historicalLand is already sorted, so the first entry has the min year
                return _historicalLand.ElementAt( 0 ).Key;
            }
        }
    } // end of LandUseHistory
} // end of namespace
