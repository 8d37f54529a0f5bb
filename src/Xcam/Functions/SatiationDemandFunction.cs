/*
 * Models demand that rises with a driver toward a satiation level: demand = adder + (level -
 * adder) * (1 - exp(-ln2 * driver / impedance)). At a driver equal to the impedance, demand has
 * closed half the gap between adder and level. ParseXml only stores parsed values.
 * CalibrateSatiationImpedance must run before CalcDemand, because it sets the level, adder and
 * impedance that CalcDemand uses, and CalcDemand asserts that level and impedance are set.
 */
using System;
using System.Xml;
using Common;
using Xcam.Utils;

namespace Xcam.Functions
{
    public class SatiationDemandFunction : IParsable, IRoundTrippable
    {
        /// <summary>
        /// Direct satiation level from XML; the other way to set the level is the base-year
        /// multiplier, and only one of the two may be given.
        /// </summary>
        private MyValue _parsedSatiationLevel;
        private MyValue _satiationAdder;
        /// <summary>
        /// Multiplier on calibration demand; with 1.5 and demand 8 the level becomes 12.
        /// </summary>
        private MyValue _baseYearSatiationMultiplier;
        private MyValue _satiationLevel;
        private MyValue _satiationImpedance;

        /// <summary>
        /// Starts at 0, so the adder is zero whenever the XML gives none.
        /// </summary>
        private MyValue _parsedSatiationAdder = 0.0;

        public double SatiationImpedance => _satiationImpedance;
        public double SatiationLevel => _satiationLevel;

        public double ParsedSatiationLevel => _parsedSatiationLevel;

        public double SatiationAdder => _satiationAdder;

        public static string XmlNameStatic => "satiation-demand-function";

        public virtual void ParseXml(XmlNode aNode)
        {
            foreach (XmlNode curr in aNode.ChildNodes)
            {
                if (curr.Name == "satiation-level")
                {
                    _parsedSatiationLevel = XmlHelper.GetValue<double>(curr);
                }
                else if (curr.Name == "satiation-adder")
                {
                    _parsedSatiationAdder = XmlHelper.GetValue<double>(curr);
                }
                else if (curr.Name == "satiation-base-year-increase")
                {
                    _baseYearSatiationMultiplier = XmlHelper.GetValue<double>(curr);
                }
                else
                {
                    XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            }
        }

        /// <summary>
        /// demandDriver can be income, price, etc.
        /// </summary>
        internal double CalcDemand(double demandDriver)
        {
            Util.Assert(_satiationLevel.IsInited);
            Util.Assert(_satiationImpedance.IsInited);

            var log2 = Math.Log(2.0);
            // Example: level 10, adder 0, impedance 5, driver 5 gives 10 * (1 - exp(-ln2)) = 10 *
            // 0.5 = 5.
            return (_satiationLevel - _satiationAdder) * (1.0 - Math.Exp(-log2 / _satiationImpedance * demandDriver)) + _satiationAdder;
        }

        internal void CalibrateSatiationImpedance(double demand, double demandDriver, int period)
        {
            var log2 = Math.Log(2.0);

            // Giving both a direct level and a multiplier is rejected, since each would set
            // _satiationLevel.
            if (_baseYearSatiationMultiplier.IsInited
                && _parsedSatiationLevel.IsInited)
            {
                var msg = string.Format("Both satiation-level: {0} and satiation-base-year-increase {1} were parsed, only one can be used.",
                    _parsedSatiationLevel, _baseYearSatiationMultiplier);
                Logger.Default.Log(Logger.Level.Severe, msg);
                throw new ApplicationException(msg);
            }

            // If neither was parsed, _satiationLevel keeps its previous value.
            if (_parsedSatiationLevel.IsInited)
            {
                _satiationLevel = _parsedSatiationLevel;
            }
            else if (_baseYearSatiationMultiplier.IsInited)
            {
                _satiationLevel = demand * _baseYearSatiationMultiplier;
            }

            _satiationAdder = _parsedSatiationAdder;

            // Check calibration parameters
            if (demand >= _satiationLevel)
            {
                if (period < Modeltime.Instance.FinalCalibrationPeriod)
                {
                    _satiationLevel = demand * 1.1;       // Bump up level to work throug calibrations.
                }
                else
                {
                    var msg = string.Format("Base year demand: {0} is greater than satiation level: {1}", demand, _satiationLevel);
                    Logger.Default.Log(Logger.Level.Severe, msg);
                    throw new ApplicationException(msg);
                }
            }
            else if (_satiationLevel <= _satiationAdder)
            {
                // A level at or below the adder would make the demand range empty or reversed; the
                // adder is dropped to zero instead.
                if (period < Modeltime.Instance.FinalCalibrationPeriod)
                {
                    _satiationAdder = 0.0;      // set adder to zero, we don't want negative values.
                }
                else
                {
                    var msg = string.Format("Satiation level: {0} is less than satiation adder: {1}", _satiationLevel, _satiationAdder);
                    Logger.Default.Log(Logger.Level.Severe, msg);
                    throw new ApplicationException(msg);
                }
            }
            else if (demand > 0.0 && demand <= _satiationAdder)
            {
                // Only positive demand is checked against the adder here.
                if (period < Modeltime.Instance.FinalCalibrationPeriod)
                {
                    _satiationAdder = 0.0;      // set adder to zero, we don't want negative values.
                }
                else
                {
                    var msg = string.Format("Base year demand: {0} is less than satiation adder: {1}", demand, _satiationAdder);
                    Logger.Default.Log(Logger.Level.Severe, msg);
                    throw new ApplicationException(msg);
                }
            }

            // Solves CalcDemand(demandDriver) = demand for the impedance. Example: level 10, adder
            // 0, demand 5, driver 5 gives ln2 * 5 / ln(10 / 5) = 5, the same values as the
            // CalcDemand example.
            _satiationImpedance = log2 * demandDriver / Math.Log((_satiationLevel - _satiationAdder) / (_satiationLevel - demand));
        }

        /// <summary>
        /// Writes the parsed level, so it only takes effect at the next
        /// CalibrateSatiationImpedance. That call throws if a base-year multiplier was also parsed.
        /// </summary>
        internal void SetSatiationLevel(double satiationLevel)
        {
            _parsedSatiationLevel = satiationLevel;
        }
    }
}
