/*
 * Computes a shutdown coefficient that falls in a straight line from 1 at installation to 0 once a
 * vintage's age reaches the half-life. ParseXml reads the half-life, which stays at 45 when the
 * element is absent, and GetParameters exposes it as an editable parameter. CalcShutdownCoef
 * converts the period to a calendar year through Modeltime before working out the age.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Common;
using Xcam.Functions;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Technologies
{
	class LinearShutdownDecider: IShutdownDecider, IParsable
	{
		public static string XmlNameStatic { get { return "linear-shutdown-decider"; } }
		public string XmlName { get { return XmlNameStatic; } }

		public virtual void ParseXml( XmlNode aNode )
		{
			foreach( XmlNode node in aNode.ChildNodes )
			{
				if( node.Name =="half-life" )
				{
					_halfLife = XmlHelper.GetValue<double>( node );
				}
				else
				{
					XmlHelper.ProcessUnknownNode( this, node.Name );
				}
			}
		}

		public virtual IShutdownDecider Clone()
		{
			return MemberwiseClone() as IShutdownDecider;
		}

		public virtual double CalcShutdownCoef( ProductionFunctionInfo funcInfo, double calculatedProfitRate, string regionName, string sectorName, int installationYear, int period, Marketplace marketplace )
		{
			int year = Modeltime.Instance.PeriodToYear( period );
			// Age in years divided by the half-life. For example, installed in 2005 with a period
			// year of 2014 and a half-life of 45, this gives 9 / 45 = 0.2, so the coefficient is
			// 0.8.
			Double ageOverHalfLife = (year - installationYear) / _halfLife;
			// Ages at or past the half-life give 0 instead of a negative coefficient.
			if( ageOverHalfLife >= 1 )
			{
				return 0;
			}
			else
			{
				return 1 - ageOverHalfLife;
			}
		}

		public List<Common.ParameterDef> GetParameters()
		{
			List<ParameterDef> result = new List<ParameterDef>();

			ParameterDef param = new ParameterDef()
			{
				IsEditable = true,
				Category = this.XmlName,
				ParentXml = this.XmlName,
				XmlName = "half-life",
				DisplayName = this.XmlName + "- half-life",
				Value = _halfLife
			};
			result.Add( param );

			param = new ParameterDef()
			{
				IsEditable = false,
				Category = XmlName,
				DisplayName = "shutdown-coef",
				Value = _shutdownCoef
			};
			result.Add( param );

			return result;
		}

		private double _shutdownCoef;
		private double _halfLife = 45;
	}
}
