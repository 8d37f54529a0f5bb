/*
 * Reads one interpolation rule from XML (a year range, optional endpoint values, a function and an
 * overwrite policy) and fills the periods of a PeriodVector that lie between those years. ParseXml
 * must run before ApplyInterpolations. ApplyInterpolations uses the Modeltime singleton to turn
 * years into periods. It builds left and right anchor points from parsed values or from existing
 * vector entries, then asks the function for the value of each period in between. The overwrite
 * policy is checked against a second vector holding the values that came from input, and it
 * decides which entries that are already set may be replaced.
 */
using System;
using System.Xml;
using Common;

namespace Xcam.Utils
{
	/// <summary>
	/// Class that handles represents all the interpolation rules in a model.  
	/// </summary>
	public class InterpolationRule : IParsable, IRoundTrippable
	{
        private int _fromYear;
        private int _toYear;
        private string _applyTo;

        /// <summary>
        /// Set when the parsed function's name matches the fixed function's XML name. It lets a
        /// rule run without a to value, and it extends the filled range to include the to-year's
        /// own period.
        /// </summary>
        private bool _isFixedFunction;
        private bool _warnWhenOverwritten;
        private MyValue _fromValue;
        private MyValue _toValue;

        private InterpolationFunction _function;

        /// <summary>
        /// Decides which entries that are already set ApplyInterpolations may replace. When no
        /// overwrite-policy node is parsed, every entry in range is replaced.
        /// </summary>
        private OverwritePolicy _overwritePolicy = OverwritePolicy.ALWAYS;

        public enum OverwritePolicy
        {
            NEVER,
            INTERPOLATED,
            ALWAYS,
        }

        /// <summary>
        /// A to-year with this value stands for the last model year, and ParseXml swaps it for
        /// Modeltime's end year.
        /// </summary>
        private const int LastModelYearConstant = 9999;

        public static string XmlNameStatic { get { return "interpolation-rule"; }}
		
        /// <summary>
		/// Parse the from/to values and from/to years using the provided XML.
		/// </summary>
		/// <param name="irNode">The XML being parsed.</param>
		public virtual void ParseXml(XmlNode irNode)
		{
			_fromYear = XmlHelper.GetAttr<int>(irNode, "from-year");
			_toYear = XmlHelper.GetAttr<int>(irNode, "to-year");
            _applyTo = XmlHelper.GetAttr<string>(irNode, "apply-to");

            if( _toYear == LastModelYearConstant ) {
                _toYear = Modeltime.Instance.EndYear;
            }

			foreach( XmlNode curr in irNode.ChildNodes )
			{
                if( curr.Name == "from-value" ) {
					_fromValue = (MyValue)XmlHelper.GetValue<double>( curr );	
				}
                else if( curr.Name == "to-value" ) { 
					_toValue = (MyValue)XmlHelper.GetValue<double>( curr );
                }
                else if( curr.Name == InterpolationFunction.XmlNameStatic ) {
                    string function = XmlHelper.GetAttr<string>(curr, "name");
                    _function = InterpolationFunction.Create( function );
                    _function.ParseXml( curr );

                    _isFixedFunction = function == FixedInterpolationFunction.XmlNameStatic;
                }
				else if( curr.Name == "overwrite-policy" )
				{
                    _warnWhenOverwritten = XmlHelper.IsAttrTrue(curr, "warn"); 
					string policyName = XmlHelper.GetValue<string>( curr ); 
					// The node text must match an enum member name exactly, case included; any
					// other text aborts parsing.
					if( policyName == OverwritePolicy.NEVER.ToString() ) {
						_overwritePolicy = OverwritePolicy.NEVER;
					}
					else if( policyName == OverwritePolicy.INTERPOLATED.ToString() ) {
						_overwritePolicy = OverwritePolicy.INTERPOLATED;
					}
					else if( policyName == OverwritePolicy.ALWAYS.ToString() ) {
						_overwritePolicy = OverwritePolicy.ALWAYS;
					}
					else {
                        throw new ApplicationException("InterpolationRule.ParseXml:unknown OverwritePolicy: " + policyName);
					}
				}
				else {
					XmlHelper.ProcessUnknownNode( this, curr.Name );
				}
			}
		}

        /// <summary>
        /// Interpolates the values between the from and to years of this rule.
        /// </summary>
        /// <param name="valuesToInterpolate">The values to interpolate for.</param>
        /// <param name="parsedValues">The values that were actually parsed in the input file.</param>
        internal void ApplyInterpolations( PeriodVector<MyValue> valuesToInterpolate, PeriodVector<MyValue> parsedValues )
        {
            if( _function == null ) {
                Logger.Default.Log(Logger.Level.Error, "No interpolation function set" );
                throw new ApplicationException(Common.StandardUtil.GetCallerName() + ": No interpolation function set");
            }

            // A rule spanning zero or negative years is rejected, which also keeps the functions'
            // division by the X range (right year minus left year) away from zero.
            if( _toYear <= _fromYear ) {
                throw new ApplicationException( Common.StandardUtil.GetCallerName() + ": to-year is before or equal to from-year" );
            }

            Modeltime modeltime = Modeltime.Instance;

            // Find the period before the from year we are to interpolate from
            int currP = 0;
            // currP ends as the last period at or before the from-year: the from-year's own period
            // when it is a model year, otherwise the period just before it.
            if( modeltime.IsModelYear( _fromYear ) ) {
                currP = modeltime.YearToPeriod( _fromYear );
                if( !_fromValue.IsInited && !(valuesToInterpolate)[currP].IsInited ) {
                    throw new ApplicationException( Common.StandardUtil.GetCallerName() + ": Could not find a value to interpolate from." );
                }
            }
            else {
                if( !_fromValue.IsInited ) {
                    throw new ApplicationException( Common.StandardUtil.GetCallerName() + ": A from value must be parsed when interpolating from a non-model year." );
                }
                
                // Example: with model years 2005, 2010, 2015, 2020 and a from-year of 2007, the
                // loop stops at period 1 (2010) and the decrement gives period 0 (2005).
                while( currP < modeltime.MaxPeriod && modeltime.PeriodToYear( currP ) < _fromYear ) {
                    ++currP;
                }
                if( currP == modeltime.MaxPeriod ) {
                    throw new ApplicationException( Common.StandardUtil.GetCallerName() + ": There are no model years after " + _fromYear );
                }
                --currP;
            }

            // Find the period to go to
            int toP = modeltime.MaxPeriod - 1;
            if( modeltime.IsModelYear( _toYear ) ) {
                toP = modeltime.YearToPeriod( _toYear );
                if( !_isFixedFunction && !_toValue.IsInited && !(valuesToInterpolate)[toP].IsInited ) {
                    throw new ApplicationException( Common.StandardUtil.GetCallerName() + ": Could not find a value to interpolate to." );
                }
            }
            else {
                if( !_toValue.IsInited && !_isFixedFunction ) {
                    throw new ApplicationException( Common.StandardUtil.GetCallerName() + ": A to value must be parsed when interpolating to a non-model year." );
                }
                while( toP >= 0 && modeltime.PeriodToYear( toP ) > _toYear ) {
                    --toP;
                }
                if( toP < 0 ) {
                    throw new ApplicationException( Common.StandardUtil.GetCallerName() + ": There are no model years before " + _toYear );
                }
                ++toP;
            }

            // Anchor points use the rule's own years rather than period years, so a value parsed
            // at a non-model year still shapes the curve. An explicit value takes precedence over
            // the vector's entry.
            XYDataPoint left = new XYDataPoint( _fromYear, (double) ( _fromValue.IsInited ? _fromValue : (valuesToInterpolate)[currP] ) );
            XYDataPoint right = new XYDataPoint( _toYear, (double) ( _toValue.IsInited || _isFixedFunction ? _toValue : (valuesToInterpolate)[toP] ) );
            // The loop bound is exclusive, so for the fixed function this makes the to-year's own
            // period get filled too.
            if( _isFixedFunction && modeltime.IsModelYear( _toYear ) ) {
                toP = toP + 1;
            }
            
            for( int curr = currP + 1; curr < toP; ++curr ) {
                // An entry that is already set is skipped under NEVER, and under INTERPOLATED only
                // when it was also parsed from input. ALWAYS never skips. An unset entry is always
                // filled.
                if( (valuesToInterpolate)[curr].IsInited &&
                    ( _overwritePolicy != OverwritePolicy.INTERPOLATED || (parsedValues)[curr].IsInited ) &&
                    _overwritePolicy != OverwritePolicy.ALWAYS )
                {
                    continue;
                }
                
                double value = _function.Interpolate( left, right, modeltime.PeriodToYear( curr ) );

                // A warning is written only when an existing value is actually replaced and the
                // policy node asked for warnings.
                if( (valuesToInterpolate)[curr].IsInited && _warnWhenOverwritten ) {
                    string message = "Overwriting value " + (valuesToInterpolate)[curr] + " with interpolated value " + value + " in year " + modeltime.PeriodToYear( curr );
                    Logger.Default.Log( Logger.Level.Warning, message );
                }

                (valuesToInterpolate)[curr] = (MyValue) value;
            }

            // Don't need to interpolate to an inited value
            if( _fromValue.IsInited && modeltime.IsModelYear( _fromYear ) ) {
                if( !(valuesToInterpolate)[currP].IsInited ) {
                    (valuesToInterpolate)[currP] = _fromValue;
                }
            }

            if( modeltime.IsModelYear( _toYear ) && _toValue.IsInited ) {
                toP = modeltime.YearToPeriod( _toYear );
                if( !(valuesToInterpolate)[toP].IsInited ) {
                    (valuesToInterpolate)[toP] = _toValue;
                }
            }
        }

        /// <summary>
        /// Implements the Clone pattern for the object (shallow-copy).
        /// </summary>
        internal InterpolationRule Clone() {
            // MemberwiseClone shares every field, so the function is cloned separately to give the
            // copy its own instance.
            InterpolationRule clone = this.MemberwiseClone() as InterpolationRule;
            clone._function = _function.Clone();
            return clone;
        }

        public InterpolationFunction Function { get { return _function; } }
        public int FromYear { get { return _fromYear; } }
        public int ToYear { get { return _toYear; } }
        /// <summary>
        /// Returns -1 when no value was parsed.
        /// </summary>
        public double FromValue { get { return (double)( _fromValue.IsInited ? _fromValue : (MyValue)(-1d) ); } }
        public double ToValue { get { return (double)( _toValue.IsInited ? _toValue : (MyValue)(-1d) ); } }
        public string ApplyTo { get { return _applyTo; } }
    }
}
