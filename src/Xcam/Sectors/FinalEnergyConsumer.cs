/*
 * Holds one final demand's per-period autonomous energy efficiency improvement (AEEI) rates and
 * its calibrated final energy. CompleteInit creates an inverse-calibration market for total final
 * energy, fills in missing AEEI rates, and for each period after calibration that has calibrated
 * energy it posts that energy as supply and seeds the price at (1 + AEEI)^timestep. During
 * solving, UpdateAEEI turns the market price back into an annual rate. CalcTechChange compounds
 * the rates into the cumulative factor that EnergyFinalDemand divides demand by.
 */
using Common;
using System;
using System.Xml;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Sectors
{
    /// <summary>
    /// Tracks autonomous energy efficiency improvement (AEEI) of a final demand and
    /// calibrates it against total final energy.
    /// </summary>
    public class FinalEnergyConsumer : IParsable
    {
        /// <summary>
        /// Built from the final demand's name by SectorUtil.CreateTFEMarketName; EnergyFinalDemand
        /// posts its demand to the same name.
        /// </summary>
        private string _TFEMarketName;
        private PeriodVector<MyValue> _AEEI = new PeriodVector<MyValue>();
        private PeriodVector<MyValue> _calFinalEnergy = new PeriodVector<MyValue>();

        public FinalEnergyConsumer()
        {
        }

        public FinalEnergyConsumer(string finalDemandName)
        {
            _TFEMarketName = SectorUtil.CreateTFEMarketName(finalDemandName);
        }

        public static string XmlNameStatic
        {
            get { return "final-energy-consumer"; }
        }

        public virtual void ParseXml(XmlNode aNode)
        {
            foreach (XmlNode node in aNode.ChildNodes)
            {
                if (node.Name == "aeei")
                {
                    XmlHelper.InsertValueIntoList(node, _AEEI);
                }
                else if (node.Name == "cal-final-energy")
                {
                    XmlHelper.InsertValueIntoList(node, _calFinalEnergy);
                }
                else if (node.NodeType != XmlNodeType.Comment)
                {
                    // Unlike the other parsers here, any unknown child that is not a comment
                    // throws instead of going to XmlHelper.ProcessUnknownNode.
                    throw new ApplicationException(string.Format("FinalEnergyConsumer.ParseXml: unknown node [{0}]", node.Name));
                }
            }
        }

        internal virtual void CompleteInit(string regionName, string finalDemandName, Marketplace marketplace)
        {
            marketplace.CreateMarket(regionName, regionName, _TFEMarketName, MarketType.InverseCalibration);
            Info marketInfo = marketplace.GetMarketInfo(_TFEMarketName, regionName, 0, true);
            marketInfo.SetString("price-unit", "EJ");
            marketInfo.SetString("output-unit", "EJ");
            SectorUtil.SetFinalEnergyFlag(regionName, finalDemandName, marketplace);

            int maxPeriod = Modeltime.Instance.MaxPeriod;
            int finalCalibrationPeriod = Modeltime.Instance.FinalCalibrationPeriod;
            // Missing rates are copied from the next period that has one, or else from the
            // previous period.
            for (int period = finalCalibrationPeriod + 1; period < maxPeriod; ++period)
            {
                if (!_AEEI[period].IsInited)
                {
                    int nextInitedPeriod = period + 1;
                    while (nextInitedPeriod < maxPeriod && !_AEEI[nextInitedPeriod].IsInited)
                    {
                        ++nextInitedPeriod;
                    }

                    if (nextInitedPeriod == maxPeriod)
                    {
                        // no initialized value found.
                        nextInitedPeriod = period - 1;
                    }

                    _AEEI[period] = _AEEI[nextInitedPeriod];
                }
            }

            for (int period = finalCalibrationPeriod + 1; period < _calFinalEnergy.Length; ++period)
            {
                if (_calFinalEnergy[period].IsInited)
                {
                    marketplace.SetMarketToSolve(_TFEMarketName, regionName, period);
                    marketplace.AddToSupply(_TFEMarketName, regionName, _calFinalEnergy[period], period, true);
                    // For example, an AEEI of 0.01 over a 5-year step seeds a price of 1.01^5 ≈
                    // 1.051.
                    double initialPrice = Math.Pow(1.0 + (double)_AEEI[period], Modeltime.Instance.GetTimeStep(period));
                    marketplace.SetPrice(_TFEMarketName, regionName, initialPrice, period, true);
                }
            }
        }

        internal FinalEnergyConsumer Clone()
        {
            var clone = this.MemberwiseClone() as FinalEnergyConsumer;
            clone._AEEI = this._AEEI.Clone();
            clone._calFinalEnergy = this._calFinalEnergy.Clone();
            return clone;
        }

        internal void UpdateAEEI(string regionName, int period, Marketplace marketplace)
        {
            // A zero calibrated energy leaves the AEEI as parsed or filled in.
            if ((double)_calFinalEnergy[period] == 0)
            {
                return;
            }

            var modeltime = Modeltime.Instance;
            if (period > modeltime.FinalCalibrationPeriod && _calFinalEnergy[period].IsInited)
            {
                double price = marketplace.GetPrice(_TFEMarketName, regionName, period, true);
                if (price > 0)
                {
                    // Reverses the seeding: a price of 1.051 over 5 years gives 1.051^(1/5) − 1 ≈
                    // 0.01. Prices of zero or below are ignored.
                    _AEEI[period] = (MyValue)(Math.Pow(price, 1.0 / modeltime.GetTimeStep(period)) - 1.0);
                }
            }
        }

        /// <summary>
        /// Recurses down to period 0, which is 1.0, multiplying in (1 + AEEI)^timestep for each
        /// period. Rates of 0.01 in periods 1 and 2 with 5-year steps give about 1.051 × 1.051 ≈
        /// 1.105.
        /// </summary>
        internal double CalcTechChange(int period)
        {
            double techChange = 1.0;
            if (period == 0)
            {
                return techChange;
            }

            techChange = CalcTechChange(period - 1) * Math.Pow(1.0 + (double)_AEEI[period], Modeltime.Instance.GetTimeStep(period));
            return techChange;
        }

        public PeriodVector<MyValue> AEEI
        {
            get { return _AEEI; }
        }
    }
}
