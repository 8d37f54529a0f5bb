using System;
using System.Collections.Generic;
using System.Linq;
using Xcam.Utils;
using System.Xml;
using Common;

namespace Xcam.Solutions
{
	//! Stores List of solution info values loaded from xml file to be used to tweak solution info values.
	public class SolutionInfoParamParser : IParsable
	{
		public static string XmlNameStatic { get { return "solution-info-param-parser"; } }

		/// <summary>
		/// Each period holds its own table keyed by (good or market type, region); an empty region
		/// string marks a setting that applies to every region.
		/// </summary>
		PeriodVector<Dictionary<Tuple<string, string>, SolutionInfoValues>> _solutionInfoParams = new PeriodVector<Dictionary<Tuple<string, string>, SolutionInfoValues>>();

		public SolutionInfoParamParser()
		{
			// Every period needs a dictionary before parsing, since GetSolutionInfoValuesFromAttrs
			// indexes any period without checking for null.
			for(int per = 0; per < _solutionInfoParams.Length; ++per) {
				_solutionInfoParams[per] = new Dictionary<Tuple<string, string>, SolutionInfoValues>();
			}
		}

		public virtual void ParseXml(System.Xml.XmlNode aNode)
		{
			foreach (XmlNode childNode in aNode.ChildNodes) {
				//skip comment nodes.
				if (childNode.Name == "#comment") {
					continue;
				} else if (childNode.Name == "bracket-interval") {
					double val = Utils.XmlHelper.GetValue<double>(childNode);
					// One value can land in several periods when fillout is set, so it is written
					// into every returned entry.
					foreach(var item in GetSolutionInfoValuesFromAttrs(childNode)) {
						item.BracketInterval = val;
					}
				} else if (childNode.Name == "max-price-change") {
					double val = Utils.XmlHelper.GetValue<double>(childNode);
					foreach (var item in GetSolutionInfoValuesFromAttrs(childNode)) {
						item.MaxNRPriceJump = val;
					}
				} else if (childNode.Name == "solution-tolerance") {
					double val = Utils.XmlHelper.GetValue<double>(childNode);
					foreach (var item in GetSolutionInfoValuesFromAttrs(childNode)) {
						item.SolutionTolerance = val;
					}
				} else if (childNode.Name == "solution-floor") {
					double val = Utils.XmlHelper.GetValue<double>(childNode);
					foreach (var item in GetSolutionInfoValuesFromAttrs(childNode)) {
						item.SolutionFloor = val;
					}
				} else if (childNode.Name == "delta-price") {
					double val = Utils.XmlHelper.GetValue<double>(childNode);
					foreach (var item in GetSolutionInfoValuesFromAttrs(childNode)) {
						item.DeltaPrice = val;
					}
				} else {
					Utils.XmlHelper.ProcessUnknownNode(this, childNode.Name);
				}
			}
		}

		/// <summary>
		/// Returns the entries the node's attributes select, creating missing ones; the list is
		/// empty when neither good plus region nor market type is given.
		/// </summary>
		private List<SolutionInfoValues> GetSolutionInfoValuesFromAttrs(XmlNode node)
		{
			string goodName = null;
			string regionName = null;
			string marketType = null;
			// Without a period attribute the value applies to period 0 only.
			int period = 0;
			bool fillout = false;
			
			foreach (XmlAttribute attr in node.Attributes) {
				switch (attr.Name) {
					case "good":
						goodName = attr.Value;
						break;
					case "market-type":
						marketType = attr.Value;
						break;
					case "region":
						regionName = attr.Value;
						break;
					case "period":
						period = XmlHelper.GetAttr<int>(node, attr.Name);
						break;
					case "fillout":
						fillout = XmlHelper.IsAttrTrue(node, attr.Name);
						break;
					default:
						// Reports the node name, not the attribute name, for an unrecognised
						// attribute.
						Utils.XmlHelper.ProcessUnknownNode(this, node.Name);
						break;
				}
			}

			var retVal = new List<SolutionInfoValues>();
			Tuple<string, string> key;
			// A good name with no region is not accepted and ends in the warning below.
			if (!string.IsNullOrEmpty(goodName) && !string.IsNullOrEmpty(regionName)) {
				key = Tuple.Create(goodName, regionName);
			} else if(!string.IsNullOrEmpty(marketType) && !string.IsNullOrEmpty(regionName)) {
				key = Tuple.Create(marketType, regionName);
			} else if(!string.IsNullOrEmpty(marketType) && string.IsNullOrEmpty(regionName)) {
				key = Tuple.Create(marketType, "");
			} else {
				string msg = string.Format("Did not find a good name or market type while parsing {0} in {1}.", node.Name, XmlNameStatic);
				Logger.Default.Log(Logger.Level.Warning, msg);
				return retVal;
			}
			

			// A period outside the PeriodVector range is not checked here.
			Dictionary<Tuple<string, string>, SolutionInfoValues> per_values = _solutionInfoParams[period];
			if (!per_values.ContainsKey(key)) {
				per_values.Add(key, new SolutionInfoValues());
			}

			var values = per_values[key];
			retVal.Add(values);

			// Fillout copies the setting into every later period, sharing the key but each period
			// keeping a separate values object.
			for (int i = period + 1; fillout && i < _solutionInfoParams.Length; ++i) {
				per_values = _solutionInfoParams[i];
				if (!per_values.ContainsKey(key)) {
					per_values.Add(key, new SolutionInfoValues());
				}

				values = per_values[key];
				retVal.Add(values);
			}

			return retVal;
		}

		/// <summary>
		/// Merges from least to most specific: market type for all regions, then market type in the
		/// region, then good in the region, so later layers overwrite earlier ones.
		/// </summary>
		internal SolutionInfoValues GetSolutionInfoValuesForMarket(string goodName, string regionName, string marketType, int period)
		{
			var per_values = _solutionInfoParams[period];
			var values = new SolutionInfoValues();

			var key = Tuple.Create(marketType, "");

			if (per_values.ContainsKey(key)) {
				values.MergeValues(per_values[key]);
			}

			key = Tuple.Create(marketType, regionName);
			if (per_values.ContainsKey(key)) {
				values.MergeValues(per_values[key]);
			}

			key = Tuple.Create(goodName, regionName);
			if (per_values.ContainsKey(key)) {
				values.MergeValues(per_values[key]);
			}

			return values;
		}
	}

	//! Keeps values and merges values to form a solutionInfo.
	//! If a value is set to 0 in mergeValue it will not overwrite the value already present.
	//! This allows default params to merge.
	internal class SolutionInfoValues {
		/// <summary>
		/// Specifies how strict we solve. small values solve with greater accuracy but use more iterations.
		/// </summary>
		internal double SolutionTolerance;

		/// <summary>
		/// Allows us to use a smaller solution tolerance for solution values under this level.
		/// </summary>
		internal double SolutionFloor;

		/// <summary>
		/// This value defines the initial range to search for a solution.
		/// </summary>
		internal double BracketInterval;

		/// <summary>
		/// This value defines the maximum change in price in a single newton iteration to avoid passing through values that cause errors in ag calculations
		/// </summary>
		internal double MaxNRPriceJump;

		internal double DeltaPrice;

		/// <summary>
		/// Zero means unset, so a setting can never be overridden to exactly zero through a merge.
		/// </summary>
		internal void MergeValues(SolutionInfoValues mergeValues)
		{
			if(mergeValues.SolutionTolerance != 0) {
				this.SolutionTolerance = mergeValues.SolutionTolerance;
			}
			if(mergeValues.SolutionFloor != 0) {
				this.SolutionFloor = mergeValues.SolutionFloor;
			}
			if(mergeValues.BracketInterval != 0) {
				this.BracketInterval = mergeValues.BracketInterval;
			}
			if(mergeValues.MaxNRPriceJump != 0) {
				this.MaxNRPriceJump = mergeValues.MaxNRPriceJump;
			}
			if(mergeValues.DeltaPrice != 0) {
				this.DeltaPrice = mergeValues.DeltaPrice;
			}
		}
	}
}
