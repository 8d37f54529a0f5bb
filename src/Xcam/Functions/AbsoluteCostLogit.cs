namespace Xcam.Functions;

using System;
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Utils;


/// <summary>
/// Logit choice function based on absolute cost differences.
/// </summary>
internal class AbsoluteCostLogit : IDiscreteChoice, IParsable
{
    /// <summary>
    /// Parsed _baseValue or not.
    /// </summary>
    private bool _parsedBaseValue;

    // Discrete choice functional form.

    // Logit Exponent
    private PeriodVector<double> _logitExponent = new PeriodVector<double>( 1.0 );

    // base value
    private MyValue _baseValue = 0.001;  // XCAM C++ initialized this to 0.001.

	public static string XmlNameStatic => "absolute-cost-logit";

    public virtual void ParseXml( XmlNode aNode )
    {
        foreach( XmlNode node in aNode.ChildNodes )
        {
            if( node.Name == "logit-exponent" )
            {
                XmlHelper.InsertValueIntoList( node, _logitExponent );
            }
            else if( node.Name == "base-value" )
            {
                double value = XmlHelper.GetValue<double>( node );
                // A value of zero or less is skipped, so the earlier value stays and the base
                // value is not marked as parsed.
                if( value <= 0 )
                {
                    Logger.Default.Log( Logger.Level.Warning, $"Ignoring invalid value for base value: {value} while parsing {XmlNameStatic}." );
                    continue;
                }

                if( value < 0.01 )
                {
                    Logger.Default.Log( Logger.Level.Warning, $"Parsed value for base value: { value } is very low.  This may produce questionable results." );
                }

                _baseValue = value;
                // After this, SetBaseValue no longer changes _baseValue.
                _parsedBaseValue = true;
            }
            else
            {
                XmlHelper.ProcessUnknownNode( this, node.Name );
            }
        }
    }
    
    public virtual void InitCalc(
        string regionName, string containerName,
        bool shouldShareIncreaseWithValue, int period )
    {
        // ^ is used as exclusive-or on two bools, so this warns when the sign of the exponent does
        // not match the direction expected; an exponent of zero is never warned about.
        if( _logitExponent[ period ] != 0
            && shouldShareIncreaseWithValue ^ _logitExponent[ period ] > 0 )
        {
            string msg = "Inversed sign on logit exponent: " + _logitExponent[ period ] + " when we expect the unormalized share to increase with an increase in value is " + shouldShareIncreaseWithValue;
            Logger.Default.Log( Logger.Level.Warning, msg );
        }

        // check to see that the _basevalue was ever initialized since logit models with invalid _baseValue 
        // will produce invalid share distribution since the negative value will be interprested as a positive.
        if( !_parsedBaseValue && _baseValue <= 0 )
        {
            // We want to allow uninitialized _baseValue for cal periods, 
            // but not for projection periods.  Assume that projection periods start
            // after the final calibration period.
            bool isCalPeriod = period <= Modeltime.Instance.FinalCalibrationPeriod;
            // An unset base value is only logged at debug level for calibration periods, and is an
            // error plus an assert after them.
            var messageLevel = isCalPeriod ? Logger.Level.Debug : Logger.Level.Error;
            string msg = $"In {regionName}, {containerName} : invalid or uninitialized base value parameter {_baseValue}";
            Logger.CalLog.Log( messageLevel , msg );

            if( !isCalPeriod )
            {
                msg = "This value will generate invalid sharing with " + XmlNameStatic + ", please parse a reasonable value instead.";
                Logger.CalLog.Log( messageLevel , msg );
                Util.Assert( false );
            }
        }
    }

    public virtual double CalcUnnormalizedShare(
        MyValue shareWeight, double value, int period )
    {
        Util.Assert( _baseValue > 0 );

        // A share weight of zero gives a log share of negative infinity, so that option gets a
        // normalized share of zero.
        var logShareWeight = shareWeight > 0
            ? Math.Log( shareWeight )
            : Double.NegativeInfinity;

        // For example, exponent 3, value 2 and base value 4 add 1.5 to the log share weight.
        var unNormShare = logShareWeight + _logitExponent[ period ] * value / _baseValue;

        return unNormShare;
    }

    public virtual double CalcAverageValue(
        double unnormalizedShareSum, double logShareFac, int period )
    {
        double profitRate;

        if( _logitExponent[ period ] == 0.0 )
        {
            // XCAM C++ will return (-basevalue * std::log( unnormalizedShareSum) + basevalue )
            // The problem is it is not well defined when unnormalizedShareSum is zero, giving an infinte result and breaking the leaf allocation logic which uses CalcAverageValue 
            // The following removes the natural log
            profitRate = _baseValue * unnormalizedShareSum * Math.Exp( logShareFac );
        }
        // The following conditions will replace log( 0 ) (infinity) with a large positive or negative number in order to produce unnormalizedShareSum of either 0 or infinity
        else if( unnormalizedShareSum == 0 &&  _logitExponent[ period ] < 0 )
        {
            profitRate = Util.LargeNumber;
        }
        else if( unnormalizedShareSum == 0 && _logitExponent[ period ] > 0 )
        {
            profitRate = -Util.LargeNumber;
        }
        else
        {
            // The following is a rearrangment of the original equation to remove the natural log adn invert unnormalizedShareSum:
            profitRate = ( logShareFac + Math.Log( unnormalizedShareSum ) ) * ( _baseValue / _logitExponent[ period ] ) + _baseValue;
        }

        return profitRate;
    }

    public virtual double CalcShareWeight(
        double share, double value, double anchorShare, double anchorValue, int period )
    {
        // A base value of zero or less here divides by it or flips the sign of the exponent
        // factor.
        double expFac = _logitExponent[ period ] / _baseValue;  // B

        return share / anchorShare * Math.Exp( expFac * ( anchorValue - value ) ); // Equation 22 and 28 in Calvin et al. (2012) in GMD, "Description of the global land use and energy system"
    }

    public virtual double CalcShareWeight( double share, double value, int period )
    {
        // An anchor share of 1 and an anchor value of 0 give a share weight that does not depend
        // on any other option.
        return CalcShareWeight( share, value, 1.0, 0.0, period );
    }

    public virtual void SetBaseValue( double baseValue )
    {
        // Avoid calling SetBaseValue if _baseValue was parsed from xml file
        if( _parsedBaseValue )
        {
            return;
        }

        // We want baseValue_ to remain uninitialized (i.e. negative) if the passed in baseValue is 0
        _baseValue = (baseValue == 0.0) ? -1.0 : baseValue;
    }

    public PeriodVector<double> LogitExponent => _logitExponent;

    public string XmlName => XmlNameStatic;
}
