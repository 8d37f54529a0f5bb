using System;
using System.Collections.Generic;
using System.Xml;
using Common;
using Xcam.Functions;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Technologies
{
	/// <summary>
	/// Shuts down capacity that stops paying for its variable costs. With p the profit rate
	/// (floored at -1 by MarginalProfitCalculator), the share kept is
	/// 1 - max + max * (1+p)^k / ((1+p)^k + (1+m)^k), with max the max-shutdown, k the steepness
	/// and m the median-shutdown-point: at p = m half of max is shut down, at p = -1 all of max.
	/// </summary>
	class ProfitShutdownDecider : IShutdownDecider, IParsable
	{
		public static string XmlNameStatic { get { return "profit-shutdown-decider"; } }
		public string XmlName { get { return XmlNameStatic; } }

		public virtual void ParseXml( XmlNode aNode )
		{
			foreach( XmlNode node in aNode.ChildNodes )
			{
				if( node.Name == "max-shutdown" )
				{
					_maxShutdown = XmlHelper.GetValue<double>( node );
				}
				else if( node.Name == "steepness" )
				{
					_steepness = XmlHelper.GetValue<double>( node );
				}
				else if( node.Name == "median-shutdown-point" )
				{
					_medianShutdownPoint = XmlHelper.GetValue<double>( node );
				}
				else
				{
					XmlHelper.ProcessUnknownNode( this, node.Name );
				}
			}
		}

		/// <summary>
		/// A shallow copy is enough because every field is a double.
		/// </summary>
		public virtual IShutdownDecider Clone()
		{
			return MemberwiseClone() as IShutdownDecider;
		}

		/// <summary>
		/// With the defaults (1, 6, -0.1): a profit rate of -0.1 keeps 0.5, a rate of 0 keeps
		/// 1/(1+0.9^6) ≈ 0.653 and a rate of -1 keeps 0.
		/// </summary>
		public virtual double CalcShutdownCoef( ProductionFunctionInfo funcInfo, double calculatedProfitRate, string regionName, string sectorName, int initialTechYear, int period, Marketplace marketplace )
		{
			double scaledProfit = Math.Pow( Math.Max( 1 + calculatedProfitRate, 0 ), _steepness );
			double scaledMedian = Math.Pow( 1 + _medianShutdownPoint, _steepness );
			_shutdownCoef = 1 - _maxShutdown + _maxShutdown * scaledProfit / ( scaledProfit + scaledMedian );
			return _shutdownCoef;
		}

		public List<ParameterDef> GetParameters()
		{
			List<ParameterDef> result = new List<ParameterDef>();

			result.Add( new ParameterDef()
			{
				IsEditable = true,
				Category = this.XmlName,
				ParentXml = this.XmlName,
				XmlName = "max-shutdown",
				DisplayName = this.XmlName + "- max-shutdown",
				Value = _maxShutdown
			} );
			result.Add( new ParameterDef()
			{
				IsEditable = true,
				Category = this.XmlName,
				ParentXml = this.XmlName,
				XmlName = "steepness",
				DisplayName = this.XmlName + "- steepness",
				Value = _steepness
			} );
			result.Add( new ParameterDef()
			{
				IsEditable = true,
				Category = this.XmlName,
				ParentXml = this.XmlName,
				XmlName = "median-shutdown-point",
				DisplayName = this.XmlName + "- median-shutdown-point",
				Value = _medianShutdownPoint
			} );
			result.Add( new ParameterDef()
			{
				IsEditable = false,
				Category = XmlName,
				DisplayName = "shutdown-coef",
				Value = _shutdownCoef
			} );

			return result;
		}

		private double _shutdownCoef;
		private double _maxShutdown = 1;
		private double _steepness = 6;
		private double _medianShutdownPoint = -0.1;
	}
}
