/*
 * Implements a logit discrete choice in which each option's unnormalized share is computed in log
 * space from a share weight and its value raised to a per-period exponent. Values are floored at
 * 1e-3 before any log or power. CalcShareWeight works the other way: it gives the weight that
 * reproduces an observed share against an anchor, and CalcAverageValue turns a sum of unnormalized
 * shares back into a value. A base value serves as the default anchor and scales the average when
 * the exponent is zero. It is read from XML or, when none was parsed, supplied later by
 * SetBaseValue.
 */
using System;
using System.Xml;
using System.Linq;
using Common;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Functions
{
    /// <remarks>A Relative Cost Shareweight Function</remarks>
    public class RelativeCostLogit : IDiscreteChoice, IParsable
    {
        #region Constants
        /// <summary>
        /// Floor applied to values before Math.Log and Math.Pow, so that zero or negative values
        /// cannot yield an infinite or NaN result.
        /// </summary>
        private const double MinValueThreshold = 1.0e-3;
        #endregion Constants

        #region IDiscreteChoice Implementation
        /// <remarks>Public to satisfy IParsable interface</remarks>
        public static string XmlNameStatic { get{return "relative-cost-logit";} }
        /// <remarks>Public to satisfy IParsable interface</remarks>
        public virtual void ParseXml( XmlNode aNode )
        {
            foreach( XmlNode currNode in aNode.ChildNodes )
            {
                if( currNode.Name == "logit-exponent" )
                {
                    XmlHelper.InsertValueIntoList( currNode, _logitExponent );
                }
                else if( currNode.Name == "base-value" )
                {
                    double newBaseValue = XmlHelper.GetValue<double>( currNode );
                    // Non-positive base values are skipped with a warning, which leaves any
                    // earlier value and the parsed flag unchanged. Values below 0.01 are accepted,
                    // also with a warning.
                    if (newBaseValue <= 0)
                    {
                        Logger.Default.Log(Logger.Level.Warning, string.Format("Ignoring invalid value for base value: {0} while parsing {1}.",
                                                                               newBaseValue, XmlNameStatic));
                        continue;
                    }

                    if (newBaseValue < 0.01)
                    {
                        Logger.Default.Log(Logger.Level.Warning, string.Format("Parsed value for base value: {0} is very low.  This may produce questionable results.", newBaseValue));
                    }

                    _baseValue = newBaseValue;
                    // Once this flag is set, SetBaseValue no longer replaces the base value.
                    _parsedBaseValue = true;
                }
                else
                {
                    XmlHelper.ProcessUnknownNode( this, currNode.Name );
                }
            }
        }

        /// <remarks>Public to satisfy IDiscreteChoice interface</remarks>
        public virtual void InitCalc( string regionName, string containerName, bool shouldShareIncreaseWithValue, int period )
        {
            // Warns when the exponent is nonzero and its sign disagrees with the expected
            // direction. The ^ is true when exactly one of shouldShareIncreaseWithValue and
            // exponent > 0 holds, so true with an exponent of -3 warns.
            if (LogitExponent[period] != 0.0 && shouldShareIncreaseWithValue ^ LogitExponent[period] > 0.0 )
            {                
                string msg = string.Format("Inversed sign on logit exponent: {0} when we expect the unormalized share to increase with an increase in value is {1}",
                                           LogitExponent[period], shouldShareIncreaseWithValue);
                Logger.Default.Log(Logger.Level.Warning, msg);
            }

            // Equality with the floor means the base value came from SetBaseValue given a value at
            // or below 1e-3.
            if (!_parsedBaseValue && _baseValue == MinValueThreshold )
            {
                string warningMsg = string.Format("In {0}, {1} : invalid or uninitialized base value parameter {2}",
                                                  regionName, containerName, _baseValue);
                Logger.CalLog.Log(Logger.Level.Warning, warningMsg  );
            }
        }

        /// <remarks>Public to satisfy IDiscreteChoice interface</remarks>
        public virtual double CalcUnnormalizedShare(MyValue shareWeight, double value, int period)
        {
            // A non-positive weight becomes negative infinity, which exponentiates to a zero
            // share. Example: weight 2, value e and exponent 3 give ln 2 + 3, about 3.69.
            double logShareWeight = (double) shareWeight > 0 ? Math.Log( shareWeight ) : Double.NegativeInfinity;
            double logValue = Math.Log( Math.Max( value, MinValueThreshold ));

            double result = logShareWeight + LogitExponent[period] * logValue;
            return result;
        }

        /// <remarks>Public to satisfy IDiscreteChoice interface</remarks>
        public virtual double CalcAverageValue(double unnormalizedShareSum, double logShareFac, int period)
        {
            double avgValue;
            // When the exponent is zero, 1/exponent is undefined, so the sum is scaled by the base
            // value instead. Otherwise the result is (exp(logShareFac) * sum)^(1/exponent); for
            // example, sum 4, logShareFac 0 and exponent 2 give 2. An empty sum returns a large
            // number whose sign is opposite to the exponent's.
            if (LogitExponent[period] == 0)
            {
                avgValue = unnormalizedShareSum * Math.Exp(logShareFac) * _baseValue;
            }
            else if (unnormalizedShareSum == 0 && LogitExponent[period] < 0)
            {
                avgValue = Util.LargeNumber;
            }
            else if (unnormalizedShareSum == 0 && LogitExponent[period] > 0)
            {
                avgValue = -Util.LargeNumber;
            }
            else
            {
                avgValue = Math.Exp(logShareFac / LogitExponent[period]) * Math.Pow(unnormalizedShareSum, 1.0 / LogitExponent[period]);
            }

            return avgValue;
        }

        /// <remarks>Public to satisfy IDiscreteChoice interface</remarks>
        public virtual double CalcShareWeight( double share, double value, double anchorShare, double anchorValue, int period )
        {
            // A zero share gives a zero weight before any division by anchorShare.
            if ( share == 0.0 )
            {
                return 0.0;
            }

            double powerValue = Math.Max( value, MinValueThreshold );
            double shareFact = Math.Pow( Math.Max( anchorValue, MinValueThreshold) / powerValue, LogitExponent[period] );
            // Example: share 0.5, anchor share 1, anchor value 2, value 1 and exponent -3 give 0.5
            // * 2^-3 = 0.0625.
            return ( share / anchorShare * shareFact );
        }

        /// <remarks>Public to satisfy IDiscreteChoice interface</remarks>
        public virtual double CalcShareWeight( double share, double value, int period )
        {
            // Uses the base value as the anchor value, with an anchor share of 1.
            return CalcShareWeight( share, value, 1, _baseValue, period );
        }

        /// <remarks>Public to satisfy IDiscreteChoice interface</remarks>
        public virtual void SetBaseValue(double baseValue)
        {
            // A parsed base value takes priority; otherwise the argument is floored at 1e-3.
            if (!_parsedBaseValue)
            {
                _baseValue = Math.Max(baseValue, MinValueThreshold);
            }
        }
        #endregion IDiscreteChoice Implementation

        #region Fields and Properties
        private double _baseValue;
        private bool _parsedBaseValue;
        private PeriodVector<double> _logitExponent = new PeriodVector<double>( 1 ); 
        public PeriodVector<double> LogitExponent { get{return _logitExponent;} }
        /// <remarks>Public to satisfy IParsable interface</remarks>
        public string XmlName { get{return XmlNameStatic;} }
        #endregion Fields and Properties
    }
}
