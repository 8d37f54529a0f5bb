/*
 * Gives every production and demand function type a single shared instance. Lookup works either by
 * the Type enum or by the XML name string. The string table is matched by position, so its order
 * must follow the enum.
 */
using System.Collections.Generic;
using Xcam.Utils;

namespace Xcam.Functions
{
    static class FunctionManager
    {
        /// <summary>
        /// The numeric values run from 0 in declaration order, and the string overload relies on
        /// them as indexes into _strFunctions.
        /// </summary>
        public enum Type
        {
            CES = 0,
            Leontief,
            NestedCES,
            XcamLeontief,
            PriceElasticity,
            HouseholdDemandFn,
            GovtDemandFn,
            TradeDemandFn,
            InvestDemandFn,
            UtilityDemandFunction,
            Logit,
            BuildingFunction,
            BuildingServiceFunction
        }
        /// <summary>
        /// Entry i names enum value i. For example, "minicam-leontief" at index 3 maps to
        /// XcamLeontief. Reordering either list without the other maps names to the wrong function.
        /// </summary>
        static string[] _strFunctions = {
            "CES",
            "Leontief",
            "NestedCES",
            "minicam-leontief",
            "minicam-price-elasticity",
            "HouseholdDemandFn",
            "GovtDemandFn",
            "TradeDemandFn",
            "InvestDemandFn",
            "UtilityDemandFunction",
            "Logit",
            "building-function",
            "building-service-function"
        };

        /// <summary>
        /// Filled once in the static constructor, so every caller asking for a type gets the same
        /// instance.
        /// </summary>
        static Dictionary<Type, IFunction> _functions = new Dictionary<Type, IFunction>();

        static FunctionManager()
        {
            _functions.Add(Type.CES, new CESProductionFunction());
            _functions.Add(Type.Leontief, new LeontiefProductionFunction());
            _functions.Add(Type.NestedCES, new NestedCESProductionFunction());
            _functions.Add(Type.XcamLeontief, new XcamLeontiefProductionFunction());
            _functions.Add(Type.PriceElasticity, new XcamPriceElasticityFunction());
            _functions.Add(Type.HouseholdDemandFn, new HouseholdDemandFunction());
            _functions.Add(Type.GovtDemandFn, new GovernmentDemandFunction());
            _functions.Add(Type.TradeDemandFn, new TradeDemandFunction());
            _functions.Add(Type.InvestDemandFn, new InvestmentDemandFunction());
            _functions.Add(Type.UtilityDemandFunction, new UtilityDemandFunction());
            _functions.Add(Type.Logit, new LogitProductionFunction());
            _functions.Add(Type.BuildingFunction, new BuildingFunction());
            _functions.Add(Type.BuildingServiceFunction, new BuildingServiceFunction());
        }
        /// <summary>
        /// If the type has no registered function, an error is logged and null is returned.
        /// </summary>
        internal static IFunction GetFunction(Type functionType)
        {
            if (_functions.ContainsKey(functionType))
            {
                return _functions[functionType];
            }
            string msg = string.Format("Could not find Production or Demand Function. Check function type: {0}", functionType);
            Logger.Default.Log(Logger.Level.Error, msg);
            return null;
        }

        /// <summary>
        /// Names must match exactly, including case. An unknown name returns null without logging,
        /// unlike the enum overload.
        /// </summary>
        internal static IFunction GetFunction(string functionType)
        {
            for (var i = 0; i < _strFunctions.Length; i++)
            {
                if (_strFunctions[i] == functionType)
                {
                    return GetFunction((Type) i);
                }
            }

            return null;
        }


    }


}
