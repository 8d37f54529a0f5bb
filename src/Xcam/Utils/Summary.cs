/*
 * Collects per-key figures for emissions, fuel use and primary energy. Every value is passed to
 * Util.AddKeyValueToMap together with the target dictionary. The primary-energy updates also pass
 * each value under a "zTotal" key next to the fuel's own key. UpdatePrimaryEnergyTrade then
 * derives trade from the production and consumption maps, so it should run after both have been
 * filled for the current pass. The Clear methods reset related dictionaries together before a new
 * pass.
 */
using System.Collections.Generic;

namespace Xcam.Utils
{
    internal class Summary
    {
        Dictionary<string, double> _fuelConsumption = new Dictionary<string, double>();
        Dictionary<string, double> _primaryEnergyConsumption = new Dictionary<string, double>();
        Dictionary<string, double> _primaryEnergyProduction = new Dictionary<string, double>();
        Dictionary<string, double> _primaryEnergyTrade = new Dictionary<string, double>();

        Dictionary<string, double> _emission = new Dictionary<string, double>();
        Dictionary<string, double> _emissionFuel = new Dictionary<string, double>();

        internal Dictionary<string, double> Emission {
            get { return _emission; }
        }
        internal Dictionary<string, double> EmissionFuel {
            get { return _emissionFuel; }
        }
        internal Dictionary<string, double> FuelConsumption {
            get { return _fuelConsumption; }
        }
        internal Dictionary<string, double> PrimaryEnergyConsumption {
            get { return _primaryEnergyConsumption; }
        }

        Dictionary<string, double> _sequesteredAmount = new Dictionary<string, double>();

        internal void ClearEmission()
        {
            _emission.Clear();
        }

        internal void ClearEmissionFuel()
        {
            _emissionFuel.Clear();
        }

        /// <summary>
        /// Fuel consumption and primary consumption are cleared together because
        /// UpdateFuelConsumption fills both.
        /// </summary>
        internal void ClearFuelConsumption()
        {
            _fuelConsumption.Clear();
            _primaryEnergyConsumption.Clear();
        }

        internal void ClearPrimaryEnergyProduction()
        {
            _primaryEnergyProduction.Clear();
            _primaryEnergyTrade.Clear();
        }

        /// <summary>
        /// With an empty list, any fuel is recorded. Otherwise the fuel is recorded only if the
        /// list names it, and once for each time it appears, so a duplicate in the list passes the
        /// value twice.
        /// </summary>
        internal void InitPrimaryEnergyProduction(List<string> primaryFuelList, string fuelName, double value)
        {
            if (primaryFuelList.Count > 0)
            {
                foreach (string fuel in primaryFuelList)
                {
                    if (fuel == fuelName)
                    {
                        Util.AddKeyValueToMap(fuelName, value, _primaryEnergyProduction);
                        Util.AddKeyValueToMap("zTotal", value, _primaryEnergyProduction);
                    }
                }
            }
            else
            {
                Util.AddKeyValueToMap(fuelName, value, _primaryEnergyProduction);
                Util.AddKeyValueToMap("zTotal", value, _primaryEnergyProduction);
            }
        }

        internal void UpdateEmission(Dictionary<string, double> ghgInfo)
        {
            foreach (var e in ghgInfo)
            {
                Util.AddKeyValueToMap(e.Key, e.Value, _emission);
            }
        }

        internal void UpdateEmissionFuel(Dictionary<string, double> ghgInfo)
        {
            foreach (var e in ghgInfo)
            {
                Util.AddKeyValueToMap(e.Key, e.Value, _emissionFuel);
            }
        }

        /// <summary>
        /// Every fuel goes into the fuel-consumption map, but only fuels named in the primary list
        /// also go into primary consumption and its "zTotal".
        /// </summary>
        internal void UpdateFuelConsumption(List<string> primaryFuelList, Dictionary<string, double> fuelInfo)
        {
            foreach (var e in fuelInfo)
            {
                Util.AddKeyValueToMap(e.Key, e.Value, _fuelConsumption);
            }

            foreach (string fuel in primaryFuelList)
            {
                if (fuelInfo.ContainsKey(fuel))
                {
                    double value = fuelInfo[fuel];
                    Util.AddKeyValueToMap(fuel, value, _primaryEnergyConsumption);
                    Util.AddKeyValueToMap("zTotal", value, _primaryEnergyConsumption);
                }
            }
        }

        /// <summary>
        /// Trade is production minus consumption for each produced key. A produced key with no
        /// consumption first gets a zero consumption entry. For example, coal produced 10 and
        /// consumed 4 gives 6, and gas produced 3 and never consumed gives 3. Keys that are only
        /// consumed get no trade entry.
        /// </summary>
        internal void UpdatePrimaryEnergyTrade()
        {
            foreach (var e in _primaryEnergyProduction)
            {
                if (!_primaryEnergyConsumption.ContainsKey(e.Key))
                {
                    _primaryEnergyConsumption[e.Key] = 0;
                }

                double value = _primaryEnergyProduction[e.Key] - _primaryEnergyConsumption[e.Key];
                _primaryEnergyTrade[e.Key] = value;
            }
        }
    }
}
