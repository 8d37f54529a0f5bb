using System;
using System.Collections.Generic;
using System.Xml;
using Common;
using Xcam.Functions;
using Xcam.Utils;

namespace Xcam.Technologies
{
	/// <summary>
	/// Technical change of one technology vintage. Rates are per year and apply from the final
	/// calibration year up to the vintage's year: hicks-neutral lowers every input through the
	/// returned alpha zero, energy-only and material-only lower the coefficients of those inputs,
	/// on top of each input's own tech-change.
	/// </summary>
	class StandardTechnicalChangeCalc : IParsable
	{
		public static string XmlNameStatic { get { return "tech-change"; } }

		public virtual void ParseXml( XmlNode aNode )
		{
			foreach( XmlNode node in aNode.ChildNodes )
			{
				if( node.Name == "hicks-neutral" )
				{
					_hicksNeutralTechChange = XmlHelper.GetValue<double>( node );
				}
				else if( node.Name == "energy-only" )
				{
					_energyTechChange = XmlHelper.GetValue<double>( node );
				}
				else if( node.Name == "material-only" )
				{
					_materialTechChange = XmlHelper.GetValue<double>( node );
				}
				else
				{
					XmlHelper.ProcessUnknownNode( this, node.Name );
				}
			}
		}

		/// <summary>
		/// A shallow copy is enough: the fields are numbers, and a clone works out its own values.
		/// </summary>
		public virtual StandardTechnicalChangeCalc Clone()
		{
			StandardTechnicalChangeCalc clone = MemberwiseClone() as StandardTechnicalChangeCalc;
			clone._isCalculated = false;
			return clone;
		}

		/// <summary>
		/// Clears the values worked out in an earlier run.
		/// </summary>
		public virtual void CompleteInit()
		{
			_isCalculated = false;
		}

		/// <summary>
		/// Scales the coefficients of this period's inputs and returns alpha zero. The values are
		/// worked out at the vintage's first call, its start period, and kept for its lifetime;
		/// inputs reset their coefficients every period, so the scaling is applied every period.
		/// Example: energy-only 0.01, no input rate, ten years after calibration divides an energy
		/// coefficient by 1.01^10; hicks-neutral 0.02 gives alpha zero 1.02^10.
		/// </summary>
		public virtual double CalcAndAdjustForTechChange( List<IInput> inputs, PreviousPeriodInfo prevPeriodInfo, IFunction productionFunction,
														  string regionName, string sectorName, int period )
		{
			if( !_isCalculated )
			{
				Modeltime modeltime = Modeltime.Instance;
				_years = Math.Max( modeltime.PeriodToYear( period ) - modeltime.FinalCalibrationYear, 0 );
				_alphaZero = Math.Pow( 1 + _hicksNeutralTechChange, _years );
				_isCalculated = true;
			}

			foreach( IInput input in inputs )
			{
				double rate = input.GetTechChange( period );
				if( input.HasTypeFlag( InputType.Energy ) )
				{
					rate += _energyTechChange;
				}
				else if( input.HasTypeFlag( InputType.Material ) )
				{
					rate += _materialTechChange;
				}

				if( rate != 0 )
				{
					input.SetCoefficient( input.GetCoefficient( period ) / Math.Pow( 1 + rate, _years ), period );
				}
			}

			return _alphaZero;
		}

		double _hicksNeutralTechChange;
		double _energyTechChange;
		double _materialTechChange;
		bool _isCalculated;
		int _years;
		double _alphaZero = 1;
	}
}
