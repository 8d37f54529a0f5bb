/*
 * Reads one shutdown rate from XML and turns it into a coefficient that depends only on how many
 * years separate the period's model year from the technology's initial year. The profit rate,
 * region, sector and marketplace arguments do not affect the result. GetParameters reports the
 * rate as editable and the stored coefficient as read-only.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Xcam.Utils;
using Xcam.Containers;
using Xcam.Markets;
using Common;
using Xcam.Functions;
using Xcam.LandAllocators;

namespace Xcam.Technologies {
	/// <summary>
	/// The shutdown coefficient decays geometrically with age, whatever the profit rate.
	/// </summary>
	class PhasedShutdownDecider : IShutdownDecider {
		public static string XmlNameStatic {
			get { return "phased-shutdown-decider"; }
		}
		public string XmlName {
			get { return XmlNameStatic; }
		}

		#region IParsable members

		public virtual void ParseXml(XmlNode aNode) {
			foreach(XmlNode child in aNode.ChildNodes) {
				if(child.Name == "shutdown-rate") {
					_shutdownRate = XmlHelper.GetValue<double>(child); // the rate we want to phase from.
				}
				else {
					// Unrecognised children are handed to XmlHelper.ProcessUnknownNode, and the
					// loop moves on to the next child.
					XmlHelper.ProcessUnknownNode(this, child.Name);
				}
			}
		}

		#endregion

		#region IShutdownDecider members
		/// <summary>
		/// A shallow copy is enough because both fields are doubles, so the clone shares no state
		/// with this instance.
		/// </summary>
		public virtual IShutdownDecider Clone() {
			return MemberwiseClone() as IShutdownDecider;
		}

		/// <summary>
		/// For example, a rate of 0.1 after 10 years gives 1/1.1^10 ≈ 0.386. A rate of -1 with a
		/// positive age divides by zero.
		/// </summary>
		public virtual double CalcShutdownCoef(ProductionFunctionInfo funcInfo,
			double calculatedProfitRate, string regionName, string sectorName, int initialTechYear, int period, Marketplace marketplace) {
			const int DEFAULT = 1;
			int currentYear = Modeltime.Instance.PeriodToYear(period);
			// In the initial year the exponent is 0, so the result is 1. For a period before the
			// initial year the exponent is negative, so a positive rate gives a value above 1.
			return DEFAULT/Math.Pow(1 + _shutdownRate, currentYear - initialTechYear);
		}

		#endregion

		public override string ToString() {
			return string.Format("shutdown rate{0}", _shutdownRate);
		}

		public List<ParameterDef> GetParameters() {
			List<ParameterDef> parameters = new List<ParameterDef>();

			ParameterDef def = new ParameterDef
			{
				IsEditable = true,
				Category = this.XmlName,
				ParentXml = this.XmlName,
				XmlName = "shutdown-rate",
				DisplayName = "<",
				Value = _shutdownRate,
			};
			parameters.Add(def);
			def = new ParameterDef
			{
				IsEditable = false,
				Category = this.XmlName,
				DisplayName = "shutdown-coef",
				Value = _shutdownCoef,
			};
			parameters.Add(def);
			return parameters;
		}

		double _shutdownRate;
		double _shutdownCoef;
	}
}
