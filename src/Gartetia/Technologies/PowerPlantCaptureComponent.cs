using System;
using System.Collections.Generic;
using System.Xml;
using Common;

using Xcam.Utils;
using Xcam.Functions;
using Xcam.Markets;

namespace Xcam.Technologies
{
	/// <summary>
	/// Capture for power plants: a fraction of the target gas goes to a storage market, and the
	/// energy needed to capture it is taken from the plant's own output. The energy penalty is
	/// worked out from the carbon captured per unit of output times the capture energy, so a
	/// dirtier fuel costs more output.
	/// </summary>
	class PowerPlantCaptureComponent : ICaptureComponent
	{
		public static string XmlNameStatic { get { return "power-plant-capture-component"; } }

		public string XmlName { get { return XmlNameStatic; } }

		public bool IsSameType( string xmlName )
		{
			return xmlName == XmlNameStatic;
		}

		public virtual void ParseXml( XmlNode aNode )
		{
			foreach( XmlNode node in aNode.ChildNodes )
			{
				if( node.Name == "storage-market" )
				{
					_storageMarket = XmlHelper.GetValue<string>( node );
				}
				else if( node.Name == "remove-fraction" )
				{
					_removeFraction = XmlHelper.GetValue<double>( node );
				}
				else if( node.Name == "storage-cost" )
				{
					_storageCost = XmlHelper.GetValue<double>( node );
				}
				else if( node.Name == "capture-energy" )
				{
					_captureEnergy = XmlHelper.GetValue<double>( node );
				}
				else if( node.Name == "non-energy-penalty" )
				{
					_nonEnergyCostPenalty = XmlHelper.GetValue<double>( node );
				}
				else if( node.Name == "target-gas" )
				{
					_targetGas = XmlHelper.GetValue<string>( node );
				}
				else
				{
					XmlHelper.ProcessUnknownNode( this, node.Name );
				}
			}
		}

		public virtual void CompleteInit( string regionName, string sectorName, Marketplace marketplace )
		{
			_marketplace = marketplace;
			// Storage demand is always placed in the technology's own region.
			marketplace.DependencyFinder.AddDependency( sectorName, regionName, _storageMarket, regionName, true );

			if( String.IsNullOrEmpty( _targetGas ) )
			{
				_targetGas = "CO2";
			}
		}

		public virtual void InitCalc( string regionName, string sectorName, string fuelName, int period )
		{
		}

		/// <summary>
		/// Gets a fresh sequestered vector so the clone does not share results.
		/// </summary>
		public virtual ICaptureComponent Clone()
		{
			PowerPlantCaptureComponent clone = MemberwiseClone() as PowerPlantCaptureComponent;
			clone._sequesteredAmount = new PeriodVector<double>();
			return clone;
		}

		/// <summary>
		/// Raises the energy coefficients by 1/(1 - penalty), the penalty being capture energy ×
		/// remove fraction × the target gas per unit of output (energy coefficient × gas
		/// coefficient, summed over energy inputs), and the price of capital inputs by the
		/// non-energy penalty. Example: coefficient 2, gas coefficient 25, remove fraction 0.9 and
		/// capture energy 0.005 give a penalty of 0.225 and a coefficient of 2/0.775. Call once per
		/// period, after the inputs' InitCalc.
		/// </summary>
		public virtual void AdjustInputs( string regionName, List<IInput> inputs, int period )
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

		/// <summary>
		/// The storage market price, the read-in storage cost while that market has no price, or a
		/// very large cost when the target gas has no usable price.
		/// </summary>
		public virtual double GetStorageCost( string regionName, string ghgName, int period )
		{
			if( ghgName != _targetGas )
			{
				return 0;
			}

			double storePrice = _marketplace.GetPrice( _storageMarket, regionName, period, false );
			double targetGasPrice = _marketplace.GetPrice( _targetGas, regionName, period, false );

			if( targetGasPrice == unknownMarketPrice || targetGasPrice == 0 )
			{
				return Util.LargeNumber;
			}
			else if( storePrice == unknownMarketPrice )
			{
				return _storageCost;
			}
			else
			{
				return storePrice;
			}
		}

		public virtual double GetRemoveFraction( string ghgName )
		{
			if( ghgName != _targetGas )
			{
				return 0;
			}
			return _removeFraction;
		}

		/// <summary>
		/// The removed part of the total emissions, added as demand on the storage market. For
		/// example, a fraction of 0.9 on 100 emissions stores 90.
		/// </summary>
		public virtual double CalcSequesteredAmount( string regionName, string ghgName, double totalEmissions, int period )
		{
			double removeFraction = GetRemoveFraction( ghgName );
			double sequesteredAmount = 0;
			if( removeFraction > 0 )
			{
				sequesteredAmount = removeFraction * totalEmissions;
				_sequesteredAmount[ period ] = sequesteredAmount;
				_marketplace.AddToDemand( _storageMarket, regionName, "", sequesteredAmount, period, false );
			}
			return sequesteredAmount;
		}

		/// <summary>
		/// Captured gas is stored geologically.
		/// </summary>
		public virtual double GetSequesteredAmount( string ghgName, bool getGeologic, int period )
		{
			if( getGeologic && ghgName == _targetGas )
			{
				return _sequesteredAmount[ period ];
			}
			return 0;
		}

		public List<ParameterDef> GetParameters( int period )
		{
			List<ParameterDef> result = new List<ParameterDef>();
			result.Add( new ParameterDef()
			{
				IsEditable = true,
				Category = this.XmlName,
				ParentXml = this.XmlName,
				XmlName = "remove-fraction",
				DisplayName = this.XmlName + "- remove-fraction",
				Value = _removeFraction
			} );
			result.Add( new ParameterDef()
			{
				IsEditable = true,
				Category = this.XmlName,
				ParentXml = this.XmlName,
				XmlName = "storage-cost",
				DisplayName = this.XmlName + "- storage-cost",
				Value = _storageCost
			} );
			result.Add( new ParameterDef()
			{
				IsEditable = true,
				Category = this.XmlName,
				ParentXml = this.XmlName,
				XmlName = "capture-energy",
				DisplayName = this.XmlName + "- capture-energy",
				Value = _captureEnergy
			} );
			result.Add( new ParameterDef()
			{
				IsEditable = true,
				Category = this.XmlName,
				ParentXml = this.XmlName,
				XmlName = "non-energy-penalty",
				DisplayName = this.XmlName + "- non-energy-penalty",
				Value = _nonEnergyCostPenalty
			} );
			result.Add( new ParameterDef()
			{
				IsEditable = false,
				Category = XmlName,
				DisplayName = "sequestered",
				Value = _sequesteredAmount[ period ]
			} );
			return result;
		}

		#region Data Members
		const double unknownMarketPrice = 1e6;
		string _storageMarket;
		string _targetGas;
		double _removeFraction;
		double _storageCost;
		double _captureEnergy;
		double _nonEnergyCostPenalty;
		Marketplace _marketplace;
		PeriodVector<double> _sequesteredAmount = new PeriodVector<double>();
		#endregion
	}
}
