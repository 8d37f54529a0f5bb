/*
 * Computes a logistic shutdown coefficient from a vintage's age. Steepness and half-life are read
 * from XML and exposed as editable parameters. CalcShutdownCoef stores each result in
 * _shutdownCoef, so GetParameters reports the coefficient from the latest calculation, or 0 if
 * none has run yet.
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
	class SCurveShutdownDecider: IShutdownDecider, IParsable
	{
		public static string XmlNameStatic { get { return "s-curve-shutdown-decider"; } }
		public string XmlName { get { return XmlNameStatic; } }

		public virtual void ParseXml( XmlNode aNode )
		{
			foreach( XmlNode node in aNode.ChildNodes )
			{
				if( node.Name == "steepness" )
				{
					_steepness = XmlHelper.GetValue<double>( node );
				}
				else if( node.Name =="half-life" )
				{
					_halfLife = XmlHelper.GetValue<double>( node );
				}
				else
				{
					XmlHelper.ProcessUnknownNode( this, node.Name );
				}
			}
		}

		/// <summary>
		/// The shallow copy carries over both parsed settings and the last stored coefficient.
		/// </summary>
		public virtual IShutdownDecider Clone()
		{
			return MemberwiseClone() as IShutdownDecider;
		}

		public virtual double CalcShutdownCoef( ProductionFunctionInfo funcInfo, double calculatedProfitRate, string regionName, string sectorName, int installationYear, int period, Marketplace marketplace )
		{
			int year = Modeltime.Instance.PeriodToYear( period );
			// This is 1 / (1 + e^(steepness * (age - halfLife))). It equals 0.5 at the half-life,
			// is near 1 for new vintages, and falls toward 0 after that. With the defaults 0.1 and
			// 45, age 25 gives 1 / (1 + e^-2) ≈ 0.88.
			Double coefficient = 1 / ( 1 + Math.Exp( _steepness * ( year - installationYear - _halfLife ) ) );
			_shutdownCoef = coefficient;
			return coefficient;
		}

		public List<Common.ParameterDef> GetParameters()
		{
			List<ParameterDef> result = new List<ParameterDef>();

			ParameterDef param = new ParameterDef()
			{
				IsEditable = true,
				Category = this.XmlName,
				ParentXml = this.XmlName,
				XmlName = "steepness",
				DisplayName = this.XmlName + "- steepness",
				Value = _steepness
			};
			result.Add( param );

			param = new ParameterDef()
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
		/// <summary>
		/// These defaults apply when the XML omits steepness or half-life.
		/// </summary>
		private double _steepness = 0.1;
		private double _halfLife = 45;
	}
}
