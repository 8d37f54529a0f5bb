using System.Collections.Generic;
using System.Xml;

using Xcam.Utils;
using Xcam.Functions;

namespace Xcam.Technologies
{
	/// <summary>
	/// Capture for power plants: a fraction of the target gas goes to a storage market, and the
	/// energy needed to capture it is taken from the plant's own output. The energy penalty is
	/// worked out from the carbon captured per unit of output times the capture energy, so a
	/// dirtier fuel costs more output.
	/// </summary>
	class PowerPlantCaptureComponent : StandardCaptureComponent
	{
		public static new string XmlNameStatic { get { return "power-plant-capture-component"; } }

		public override string XmlName { get { return XmlNameStatic; } }

		protected override bool ParseDerivedClassXml( XmlNode node )
		{
			if( node.Name == "capture-energy" )
			{
				_captureEnergy = XmlHelper.GetValue<double>( node );
				return true;
			}
			return false;
		}

		/// <summary>
		/// Raises the energy coefficients by 1/(1 - penalty), the penalty being capture energy ×
		/// remove fraction × the target gas per unit of output (energy coefficient × gas
		/// coefficient, summed over energy inputs), and the price of capital inputs by the
		/// non-energy penalty. Example: coefficient 2, gas coefficient 25, remove fraction 0.9 and
		/// capture energy 0.005 give a penalty of 0.225 and a coefficient of 2/0.775. Call once per
		/// period, after the inputs' InitCalc.
		/// </summary>
		public override void AdjustInputs( string regionName, List<IInput> inputs, int period )
		{
			double gasPerOutput = 0;
			foreach( IInput input in inputs )
			{
				if( input.HasTypeFlag( InputType.Energy ) )
				{
					gasPerOutput += input.GetCoefficient( period ) * input.GetCO2EmissionsCoefficient( _targetGas, period );
				}
			}

			double energyPenalty = _captureEnergy * _removeFraction * gasPerOutput;
			Util.Assert( energyPenalty < 1 );

			foreach( IInput input in inputs )
			{
				if( input.HasTypeFlag( InputType.Energy ) )
				{
					input.SetCoefficient( input.GetCoefficient( period ) / ( 1 - energyPenalty ), period );
				}
				else if( input.HasTypeFlag( InputType.Capital ) )
				{
					double price = input.GetPrice( regionName, period );
					input.SetPrice( regionName, price * ( 1 + _nonEnergyCostPenalty ), period );
				}
			}
		}

		double _captureEnergy;
	}
}
