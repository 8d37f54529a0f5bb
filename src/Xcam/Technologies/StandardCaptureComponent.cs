/*
 * Models capture of one target gas within a technology. It raises energy input coefficients and
 * capital prices by configured penalties, removes a fixed fraction of the target gas from
 * emissions, and adds the removed amount to demand in a storage market. CompleteInit must run
 * before any calculation: it stores the marketplace used by GetStorageCost and
 * CalcSequesteredAmount, registers the dependency on the storage market, and fills in the target
 * gas. Sequestered amounts are kept per period for GetSequesteredAmount and GetParameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Common;

using Xcam.Utils;
using Xcam.Functions;
using Xcam.Demographics;
using Xcam.Markets;

namespace Xcam.Technologies
{
	class StandardCaptureComponent : ICaptureComponent
	{
		public static string XmlNameStatic { get { return "standard-capture-component"; } }

		public virtual string XmlName { get { return XmlNameStatic; } }

		public bool IsSameType( string xmlName )
		{
			return xmlName == XmlName;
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
				else if( node.Name == "intensity-penalty" )
				{
					_intensityPenalty = XmlHelper.GetValue<double>( node );
				}
				else if( node.Name == "non-energy-penalty" )
				{
					_nonEnergyCostPenalty = XmlHelper.GetValue<double>( node );
				}
				else if( node.Name == "target-gas" )
				{
					_targetGas = XmlHelper.GetValue<string>( node );
				}
				else if( !ParseDerivedClassXml( node ) )
				{
					XmlHelper.ProcessUnknownNode( this, node.Name );
				}
			}
		}

		/// <summary>
		/// Lets a derived component read its own elements; true when the node was read.
		/// </summary>
		protected virtual bool ParseDerivedClassXml( XmlNode node )
		{
			return false;
		}

		public virtual void CompleteInit( string regionName, string sectorName, Marketplace marketplace )
		{
			_marketplace = marketplace;
			// Registers the sector's dependency on the storage market within the same region.
			marketplace.DependencyFinder.AddDependency( sectorName, regionName, _storageMarket, regionName, true );

			// Runs after parsing, so a missing or empty target-gas element means CO2 for every
			// later gas comparison.
			if( String.IsNullOrEmpty( _targetGas ) )
			{
				_targetGas = "CO2";
			}
		}
		
		public virtual void InitCalc( string regionName, string sectorName, string fuelName, int period )
		{
		}

		public virtual ICaptureComponent Clone()
		{
			StandardCaptureComponent component = MemberwiseClone() as StandardCaptureComponent;
			// Gives the clone its own empty per-period storage for sequestered amounts.
			component._sequesteredAmount = new PeriodVector< double >();
			return component;
		}

		public virtual void AdjustInputs( string regionName, List<IInput> inputs, int period )
		{
			for( int i = 0; i < inputs.Count; ++i )
			{
				// Energy is checked first, so an input flagged as both energy and capital only
				// receives the intensity penalty. For example, a coefficient of 2 with a penalty
				// of 0.25 becomes 2.5. The assert requires a positive coefficient.
				if( inputs[ i ].HasTypeFlag( InputType.Energy ) )
				{
					double coefficient = inputs[ i ].GetCoefficient( period );
					Util.Assert( coefficient > 0 );
					inputs[ i ].SetCoefficient( coefficient * ( 1 + _intensityPenalty ), period );
				}
				else if( inputs[ i ].HasTypeFlag( InputType.Capital ) )
				{
					// Capital inputs have their price scaled instead. For example, a price of 10
					// with a non-energy penalty of 0.1 becomes 11.
					double price = inputs[ i ].GetPrice( regionName, period );
					Util.Assert( price > 0 );
					inputs[ i ].SetPrice( regionName, price * ( 1 + _nonEnergyCostPenalty ), period );
				}
			}
		}

		public virtual double GetStorageCost( string regionName, string ghgName, int period )
		{
			if( ghgName != _targetGas )
			{
				return 0;
			}

			double storePrice = _marketplace.GetPrice( _storageMarket, regionName, period, false );
			double targetGasPrice = _marketplace.GetPrice( _targetGas, regionName, period, false );
			
			// The target-gas price is checked first. If it equals the unknown-price value or is 0,
			// LargeNumber is returned whatever the storage price is. Otherwise the storage market
			// price is used, unless it equals the unknown-price value, in which case the parsed
			// storage cost is returned.
			if( targetGasPrice == unknownMarketPrice || targetGasPrice == 0 )
			{
				return Xcam.Utils.Util.LargeNumber;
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
			// Other gases get 0, which also makes CalcSequesteredAmount skip them.
			if( ghgName != _targetGas )
			{
				return 0;
			}
			return _removeFraction;
		}
		
		/// <summary>
		/// figure out from the total emissions of the technology how much is being removed.
		/// </summary>
		/// <param name="regionName"></param>
		/// <param name="ghgName"></param>
		/// <param name="totalEmissions"></param>
		/// <param name="period"></param>
		/// <returns></returns>
		public double CalcSequesteredAmount( string regionName, string ghgName, double totalEmissions, int period )
		{
			double removeFraction = GetRemoveFraction( ghgName );
			double sequesteredAmount = 0;
			// Only a positive fraction records an amount and adds storage demand. For example, a
			// fraction of 0.9 on 100 emissions stores 90 for the period and adds 90 to demand.
			if( removeFraction > 0 )
			{
				sequesteredAmount = removeFraction * totalEmissions;
				_sequesteredAmount[ period ] = sequesteredAmount;
				_marketplace.AddToDemand( _storageMarket, regionName, "", _sequesteredAmount[ period ], period, false );
			}
			return sequesteredAmount;
		}

		/// <summary>
		/// for reporting only
		/// </summary>
		/// <param name="ghgName"></param>
		/// <param name="getGeologic"></param>
		/// <param name="period"></param>
		/// <returns></returns>
		public virtual double GetSequesteredAmount( string ghgName, bool getGeologic, int period )
		{
			// Returns the stored amount only for geologic requests about the target gas; every
			// other request gets 0.
			if( getGeologic && ghgName == _targetGas )
			{
				return _sequesteredAmount[ period ];
			}
			else
			{
				return 0;
			}
		}

		public List<Common.ParameterDef> GetParameters( int period )
		{
			List<ParameterDef> result = new List<ParameterDef>();

			ParameterDef param = new ParameterDef()
			{
				IsEditable = true,
				Category = this.XmlName,
				ParentXml = this.XmlName,
				XmlName = "remove-fraction",
				DisplayName = this.XmlName + "- remove-fraction",
				Value = _removeFraction
			};
			result.Add( param );

			param = new ParameterDef()
			{
				IsEditable = true,
				Category = this.XmlName,
				ParentXml = this.XmlName,
				XmlName = "storage-cost",
				DisplayName = this.XmlName + "- storage-cost",
				Value = _storageCost
			};
			result.Add( param );

			param = new ParameterDef()
			{
				IsEditable = true,
				Category = this.XmlName,
				ParentXml = this.XmlName,
				XmlName = "intensity-penalty",
				DisplayName = this.XmlName + "- intensity-penality",
				Value = _intensityPenalty
			};
			result.Add( param );

			param = new ParameterDef()
			{
				IsEditable = true,
				Category = this.XmlName,
				ParentXml = this.XmlName,
				XmlName = "non-energy-penalty",
				DisplayName = this.XmlName + "- non-energy-penality",
				Value = _nonEnergyCostPenalty
			};
			result.Add( param );

			// This read-only entry reports the amount stored for the requested period.
			param = new ParameterDef()
			{
				IsEditable = false,
				Category = XmlName,
				DisplayName = "sequestered",
				Value = _sequesteredAmount[period]
			};
			result.Add( param );

			return result;
		}

		private PeriodVector< double > _sequesteredAmount = new PeriodVector< double >();

		#region Data Members 
		/// <summary>
		/// Prices are compared to this value by exact equality.
		/// </summary>
		const double unknownMarketPrice = 1e6;
		String _storageMarket;
		protected String _targetGas;
		protected double _removeFraction;
		double _storageCost;
		double _intensityPenalty;
		protected double _nonEnergyCostPenalty;
		Marketplace _marketplace;
		#endregion

	}
}
