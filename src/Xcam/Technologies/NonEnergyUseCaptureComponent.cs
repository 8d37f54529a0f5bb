/*
 * Reads a removal fraction and a target gas from XML, settles both in CompleteInit, and then
 * applies that fraction to the emissions passed in for each period. ParseXml should run before
 * CompleteInit, because the range check and the CO2 default happen only there.
 * CalcSequesteredAmount should run for a period before GetSequesteredAmount or GetParameters read
 * that period, since those two only return what it stored. Gas names are matched by exact string
 * comparison, so any other gas gets a fraction and an amount of zero.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Functions;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Technologies
{
    /// <summary>
    /// Removes a fixed fraction of one gas (CO2 by default) with no storage cost and no input
    /// change. Captured amounts count only as non-geologic.
    /// </summary>
    class NonEnergyUseCaptureComponent : ICaptureComponent, IParsable
    {
        public static string XmlNameStatic { get { return "non-energy-use-capture-component"; } }

        public string XmlName
        {
            get { return XmlNameStatic; }
        }

        public bool IsSameType(string xmlName)
        {
            return xmlName == XmlNameStatic;
        }

        public virtual void ParseXml(XmlNode aNode)
        {
            foreach (XmlNode child in aNode.ChildNodes)
            {
                if (child.Name == "remove-fraction")
                {
                    // With no remove-fraction element the field stays at 0, so the component
                    // removes nothing.
                    _removeFraction = XmlHelper.GetValue<double>(child);
                }
                else if (child.Name == "target-gas")
                {
                    _targetGas = XmlHelper.GetValue<string>(child);
                }
                else
                {
                    XmlHelper.ProcessUnknownNode(this, child.Name);
                }
            }
        }

        public virtual void CompleteInit(string regionName, string sectorName, Marketplace marketplace)
        {
            _marketplace = marketplace;

            // A fraction outside 0 to 1 is reset to 0 rather than rejected.
            if (_removeFraction < 0 || _removeFraction > 1)
            {
                Logger.Default.Log(Logger.Level.Warning, "Invalid removal fraction");
                _removeFraction = 0;
            }
            // A missing or empty target-gas element falls back to CO2 here rather than in
            // ParseXml, so gas matching is only meaningful once CompleteInit has run.
            if (string.IsNullOrEmpty(_targetGas))
            {
                _targetGas = "CO2";
            }
        }

        public virtual void InitCalc(string regionName, string sectorName, string fuelName, int period)
        {
            // NOP
        }

        /// <summary>
        /// Gets a fresh sequestered vector so the clone does not share results.
        /// </summary>
        public virtual ICaptureComponent Clone()
        {
            NonEnergyUseCaptureComponent component = MemberwiseClone() as NonEnergyUseCaptureComponent;
            component._sequesteredAmount = new PeriodVector<double>();
            return component;
        }

        //the current implementation cannot adjust the input, this method is only used by CO2 components that always adjust inputs.
        public virtual void AdjustInputs(string regionName, List<IInput> inputs, int period)
        {
            // NOP
        }

        public virtual double GetStorageCost(string regionName, string ghgName, int period)
        {
            return 0;
        }

        /// <summary>
        /// With a fraction of 0.9 and target CO2, "CH4" gives 0 and "CO2" gives 0.9.
        /// </summary>
        public virtual double GetRemoveFraction(string ghgName)
        {
            if (ghgName != _targetGas)
            {
                return 0;
            }
            return _removeFraction;
        }

        /// <summary>
        /// Records the amount for the period only for the target gas. For example, 0.4 × 50 = 20.
        /// </summary>
        public virtual double CalcSequesteredAmount(string regionName, string ghgName, double totalEmissions, int period)
        {
            double sequesteredAmount = 0;
            if (ghgName == _targetGas)
            {
                // The chained assignment stores the amount in the period's slot and also returns
                // it. A second call for the same period overwrites the slot rather than adding to
                // it.
                sequesteredAmount = _sequesteredAmount[period] = _removeFraction * totalEmissions;
            }
            return sequesteredAmount;
        }

        public virtual double GetSequesteredAmount(string ghgName, bool getGeologic, int period)
        {
            // Returns the last amount CalcSequesteredAmount stored for this period, not a fresh
            // calculation.
            if (!getGeologic && ghgName == _targetGas)
            {
                return _sequesteredAmount[period];
            }
            return 0;
        }

        public List<ParameterDef> GetParameters(int period)
        {
            List<ParameterDef> parameters = new List<ParameterDef>();

            // The fraction is editable and tagged with this component's XML name and element name,
            // so an edit can be written back to remove-fraction. The sequestered entry that
            // follows is display-only and has no ParentXml.
            ParameterDef def = new ParameterDef
            {
                IsEditable = true,
                Category = this.XmlName,
                ParentXml = this.XmlName,
                XmlName = "remove-fraction",
                DisplayName = "<",
                Value = _removeFraction,
            };
            parameters.Add(def);
            def = new ParameterDef
            {
                IsEditable = false,
                Category = this.XmlName,
                DisplayName = "sequestered",
                Value = _sequesteredAmount[period],
            };
            parameters.Add(def);
            return parameters;
        }

        /// <summary>
        /// Lies between 0 and 1 once CompleteInit has run, since an out-of-range value is reset to
        /// 0.
        /// </summary>
        double _removeFraction;
        string _targetGas;
        Marketplace _marketplace;
        /// <summary>
        /// One amount per period, written only by CalcSequesteredAmount and only for the target
        /// gas.
        /// </summary>
        PeriodVector<double> _sequesteredAmount = new PeriodVector<double>();
    }
}
