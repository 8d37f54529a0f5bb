#region Using directives

using System;

using System.Collections.Generic;
using System.Linq;
using Common;

using Xcam.Containers;
using Xcam.Demographics;
using Xcam.Functions;
using Xcam.LandAllocators;
using Xcam.Markets;
using Xcam.Technologies;
using Xcam.Utils;
using System.Xml;
using Array = System.Array;
#endregion

namespace Xcam.Sectors {

	/// <summary>
	/// A subsector owns its technology containers and base technologies, computes each container's
	/// share from the discrete choice model and share weights, and passes the subsector demand down
	/// to its technologies each period.
	/// </summary>
	public class Subsector : IParsable, INamed, IInvestable, IVisitable, IRoundTrippable {

		protected string _name;
		protected string _regionName;
		protected string _sectorName;
		protected Marketplace _marketplace;

		public static string XmlNameStatic => "subsector";

		public string Name => _name;

		public virtual string XmlName => XmlNameStatic;

		private Info _info;

		protected IDiscreteChoice _discreteChoiceModel;
		protected PeriodVector<MyValue> _shareWeights = new PeriodVector<MyValue>();
		private PeriodVector<MyValue> _parsedShareWeights = new PeriodVector<MyValue>();

		private PeriodVector<double> _fuelPrefElasticity = new PeriodVector<double>();
		private PeriodVector<double> _investments = new PeriodVector<double>();
		/// <summary>
		/// Periods with no parsed FixedInvestment value keep -1.
		/// </summary>
		private PeriodVector<double> _fixedInvestments = new PeriodVector<double>(-1);

		/// <summary>
		/// 子部门的统计信息
		/// </summary>
		private PeriodVector<Summary> _summary = new PeriodVector<Summary>();

		public IDiscreteChoice DiscreteChoiceModel => _discreteChoiceModel;

		private List<InterpolationRule> _shareWeightInterpRules =
				new List<InterpolationRule>();

		protected List<ITechnologyContainer> _techContainers =
			new List<ITechnologyContainer>();

		private List<BaseTechnology> _baseTechs = new List<BaseTechnology>();
		private Dictionary<string, TechnologyType> _techTypes =
			new Dictionary<string, TechnologyType>();

		private Dictionary<string, int> _baseTechNameMap =
			new Dictionary<string, int>();

		/// <summary>
		/// Indexed by model period, like every PeriodVector here.
		/// </summary>
		private PeriodVector<double> _shares = new PeriodVector<double>();
		private PeriodVector<double> _costs = new PeriodVector<double>();

		public List<ITechnologyContainer> TechContainers => _techContainers;
		public PeriodVector<MyValue> ShareWeights => _shareWeights;

		/// <summary>
		/// 子部门份额，各个时期的份额
		/// </summary>
		public PeriodVector<double> Shares => _shares;

		/// <summary>
		/// 成本
		/// </summary>
		public PeriodVector<double> Costs => _costs;
		public PeriodVector<double> FuelPrefElasticity => _fuelPrefElasticity;
		public PeriodVector<double> FixedInvestment => _fixedInvestments;
		public PeriodVector<MyValue> ParsedShareWeights => _parsedShareWeights;
		public List<InterpolationRule> ShareWeightInterpolationRules =>
				_shareWeightInterpRules;


		/// <summary>
		/// 构造子部门
		/// </summary>
		/// <param name="regionName">地区名</param>
		/// <param name="sectorName">所属产业名</param>
		public Subsector( string regionName, string sectorName ) {
			_regionName = regionName;
			_sectorName = sectorName;

			// Fill every period with its own Summary so later code can use any slot without a null
			// check.
			for (int i = 0; i < _summary.Length; i++) {
				_summary[i] = new Summary();
			}
		}

		/// <summary>
		/// Returns string representation of instance.
		/// </summary>
		/// <returns>String representation of instance.</returns>
		public override string ToString() {
			return String.Format( "{0}[{1}:{2}]", GetType().Name, _sectorName, _name );
		}

		/// <summary>
		/// Parses xml node and initializes from its values.
		/// </summary>
		/// <param name="ssNode">Node XML Node</param>
		/// <remarks>
		/// 解析单个子部门
		/// </remarks>
		public virtual void ParseXml( XmlNode ssNode ) {
			// Initialize name from its attribute
			_name = ssNode.Attributes[ "name" ].InnerText;

			Modeltime modeltime = Modeltime.Instance;

			// Iterate through subsector xml child elements
			foreach (XmlNode node in ssNode.ChildNodes) {
				if (node.Name == "share-weight") {
					// subsector-wide share-weight.
					XmlHelper.InsertValueIntoList( node, _parsedShareWeights );
				} else if (DiscreteChoiceFactory.IsOfType( node.Name )) {
					//解析选择型模块边界。
					// 选择函数
					_discreteChoiceModel = DiscreteChoiceFactory.CreateFromXml( node );
				} else if (node.Name == "fuelprefElasticity") {
					// fuel preference elasticity
					XmlHelper.InsertValueIntoList( node, _fuelPrefElasticity );
				} else if (node.Name == "FixedInvestment") {
					// Getting subsector wise investment.
					XmlHelper.InsertValueIntoList( node, _fixedInvestments );
				} else if (node.Name == InterpolationRule.XmlNameStatic &&
						XmlHelper.GetAttr<string>( node, "apply-to" ) == "share-weight") {
					// A delete rule drops every share-weight interpolation rule parsed so far, so
					// rules that come after it in the XML still get added.
					if (XmlHelper.IsAttrTrue( node, "delete" )) {
						_shareWeightInterpRules.Clear();
					} else {
						//解析插值规则并添加到插值规则集合列中。
						InterpolationRule rule = new InterpolationRule();
						rule.ParseXml( node );
						_shareWeightInterpRules.Add( rule );
					}
				} else if (TechnologyContainer.HasTechnologyType( node.Name )) {
					//  将应用于subsector元素中的技术类型解析到技术集合中。
					XmlHelper.ParseContainerNode<ITechnologyContainer, TechnologyContainer>(
							node, _techContainers, "name" );
				} else if (node.Name == StubTechnologyContainer.XmlNameStatic) {
					// read stub technology and container
					XmlHelper.ParseContainerNode<ITechnologyContainer, StubTechnologyContainer>(
							node, _techContainers, "name" );
				} else if (!ParseDerivedClassXml( node )) {
					// Make unknown node complain to this subsector.
					XmlHelper.ProcessUnknownNode( this, node.Name );
				}
			}
		}

		/// <summary>
		/// 解析子类的XML
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		protected virtual bool ParseDerivedClassXml( XmlNode node ) {
			return false;
		}

		/// <summary>
		/// Called on Start pass after all objects created to do any
		/// initializiation dependent on other objects in region.
		/// </summary>
		// called end of Start() pass
		internal virtual void CompleteInit( Info sectorInfo,
				LandAllocator landAllocator,
				Marketplace marketplace ) {
			// Share calculation needs a choice function, so a subsector without one stops the run
			// during initialization rather than failing later.
			if (_discreteChoiceModel == null) {
				Xcam.Utils.Logger.DebugLog.Log( Xcam.Utils.Logger.Level.Error, "No Discrete Choice function set in " +
								_regionName + " " + _sectorName + " " + _name );
				throw new ApplicationException();
			}

			_marketplace = marketplace;
			string thisSector = _regionName + "-" + _sectorName + "-" + _name;
			_info = new Info( sectorInfo, thisSector );

			foreach (BaseTechnology tech in _baseTechs) {
				tech.CompleteInit( _regionName, _sectorName, _name, marketplace );
			}

			// This runs only after every base technology has had CompleteInit, so each removal
			// sees fully initialized technologies.
			foreach (BaseTechnology tech in _baseTechs) {
				if (tech.IsInitialYear) {
					tech.RemoveEmptyInputs();
				}
			}

			foreach (ITechnologyContainer tc in _techContainers) {
				tc.CompleteInit(
						_regionName,
						_sectorName,
						_name,
						_info,
						landAllocator,
						marketplace );
			}

			// copy values from "parsed" share weights to show in object dump.
			for (int i = 0; i <= Modeltime.Instance.FinalCalibrationPeriod; ++i) {
				// Only calibration periods are copied, and only where a value was parsed; later
				// periods are filled by InterpolateShareWeights.
				if (_parsedShareWeights[i].IsInited) {
					_shareWeights[i] = _parsedShareWeights[i];
				}
			}
		}

		/// <summary>
		/// Creates a copy of this subsector.
		/// </summary>
		/// <returns>Cloned subsector.</returns>
		internal Subsector Clone() {
			// MemberwiseClone shares every reference field, so each mutable collection below is
			// replaced with its own copy to keep the clone independent. Fields not reassigned
			// here, such as _costs, _techTypes and _baseTechNameMap, remain shared with the
			// source.
			Subsector clonedSubsector = MemberwiseClone() as Subsector;

			clonedSubsector._shareWeights = _shareWeights.Clone();
			clonedSubsector._parsedShareWeights = _parsedShareWeights.Clone();
			clonedSubsector._fuelPrefElasticity = _fuelPrefElasticity.Clone();
			clonedSubsector._investments = _investments.Clone();
			clonedSubsector._fixedInvestments = _fixedInvestments.Clone();
			clonedSubsector._summary = _summary.Clone();
			clonedSubsector._shares = _shares.Clone();

			clonedSubsector._shareWeightInterpRules = new List<InterpolationRule>();
			foreach (InterpolationRule rule in _shareWeightInterpRules) {
				clonedSubsector._shareWeightInterpRules.Add( rule.Clone() );
			}

			clonedSubsector._techContainers = new List<ITechnologyContainer>();
			foreach (ITechnologyContainer container in _techContainers) {
				clonedSubsector._techContainers.Add( container.Clone() );
			}

			clonedSubsector._baseTechs = new List<BaseTechnology>();
			foreach (BaseTechnology tech in _baseTechs) {
				clonedSubsector._baseTechs.Add( tech.Clone() );
			}

			return clonedSubsector;
		}


		/// <summary>
		/// Called in each time step (but can't be combined with any other useful pass)
		/// to initialize any needed variables before calculation. 
		/// </summary>
		/// <param name="nationalAccount">搜集子部门初始化信息的全国核算集</param>
		/// <param name="demographic">人口统计</param>
		/// <param name="moreSectorInfo"></param>
		/// <param name="period">Current model period.</param>
		/// 首先并不是立刻在子部门内部创建技术树，因为该时期可能并不存在技术。代码根据技术的选择函数和份额权重继续创建（初始化）技术
		/// 子部门初始化时期调用的函数
		internal virtual void InitCalc( NationalAccount nationalAccount,
					Demographic demographic,
					MoreSectorInfo moreSectorInfo,
					int period ) {
			_discreteChoiceModel.InitCalc(
					_regionName,
					_name,
					false, period );

			foreach (ITechnologyContainer tc in _techContainers) {
				tc.InitCalc(
						_regionName,
						_sectorName,
						_info,
						demographic,
						period );
			}

			// Note that technologies are initialized twice.
			// The 1st timestep is covered by the following block.
			foreach (BaseTechnology tech in _baseTechs.ToList()) {
				// In period 0 only the initial-year base technologies are initialized, and each
				// one seeds its technology set through its TechnologyType.
				if (period == 0 && tech.IsInitialYear) {
					tech.InitCalc(
							moreSectorInfo,
							_regionName,
							_sectorName,
							nationalAccount,
							demographic,
							0,
							period );
					TechnologyType techType = _techTypes[tech.Name];

					// create a set of techs based on "techType._initTechs" from current base tech
					techType.InitializeTechsFromBase( tech.Year,
						moreSectorInfo,
						_regionName,
						_sectorName,
						nationalAccount,
						demographic );
				} else if (period > 0 && tech.Year == Modeltime.Instance.PeriodToYear( period - 1 )) {
					BaseTechnology newTech = _techTypes[tech.Name].InitOrCreateTech(
							Modeltime.Instance.PeriodToYear( period ), tech.Year );

					// add new technology to the base technologies.
					if (newTech != null) {
						_baseTechs.Add( newTech );

						// The map key is the name joined directly to the year; Dictionary.Add
						// throws if that key is already present.
						string uid = newTech.Name + newTech.Year;
						// Stores the index of the technology just appended, so the map stays
						// correct only while _baseTechs is appended to and never reordered.
						_baseTechNameMap.Add( uid, _baseTechs.Count - 1 );
					}
				}
			}
			// The 2nd timestep is initialized below.
			if (period > 0) {
				// This pass also reaches the vintages added above, because their year equals the
				// current period's year.
				foreach (BaseTechnology tech in _baseTechs) {
					if (tech.Year <= Modeltime.Instance.PeriodToYear( period )) {
						tech.InitCalc(
								moreSectorInfo,
								_regionName,
								_sectorName,
								nationalAccount,
								demographic,
								0,
								period );
					}
				}
			}
			// This code allows for (re)enabling of a disabled (zero share) subsector in a calibration period.
			if (Configuration.Instance.IsCalibrationActive) {
				double calOutputs = GetTotalCalOutputs( period );
				// Calibration output above SmallNumber forces a zero share weight back to 1 so the
				// subsector can produce the calibrated amount.
				if (calOutputs > Util.SmallNumber
						&& _shareWeights[ period ] == 0.0) {
					string logMsg = String.Format( "Resetting zero shareweight for Subsector {0} in sector {1} in region {2} since calibration values are present.",
							_name, _sectorName, _regionName );
					Xcam.Utils.Logger.Default.Log( Xcam.Utils.Logger.Level.Notice, logMsg );
					_shareWeights[ period ] = 1.0;
				} else if (_shareWeights[ period ] != 0 &&
						period <= Modeltime.Instance.FinalCalibrationPeriod &&
						calOutputs > 0) {
					// Set share weight to ensure no calibration error
					_shareWeights[ period ] = 1.0;
				}
			}

			// When every new-vintage technology is fixed output or has zero share weight, the
			// subsector takes no share of variable demand, so both weight vectors are zeroed for
			// this period.
			if (ContainsOnlyFixedOutputTechnologies( period )) {
				_parsedShareWeights[ period ] = 0.0;
				_shareWeights[ period ] = 0.0;
			}

			InterpolateShareWeights( period );
		}

		protected virtual void InterpolateShareWeights( int period ) {
			Modeltime modeltime = Modeltime.Instance;

			// Interpolation is done once, in the first period after the final calibration period.
			if (period != modeltime.FinalCalibrationPeriod + 1) {
				return;
			}

			// Copy _shareWeights into _parsedShareWeights for initialized calibration
			for (int i = 0; i < _parsedShareWeights.Length; ++i) {
				// Calibration periods take the share weights settled during calibration. Later
				// periods take parsed values only where they exist, so interpolation rules and gap
				// filling can see them.
				if (i <= modeltime.FinalCalibrationPeriod) {
					_parsedShareWeights[ i ] = _shareWeights[ i ];
				} else if (_parsedShareWeights[ i ].IsInited) {
					_shareWeights[ i ] = _parsedShareWeights[ i ];
				}
			}

			// First apply user-generated interpolations.
			foreach (InterpolationRule rule in _shareWeightInterpRules) {
				rule.ApplyInterpolations( _shareWeights, _parsedShareWeights );
			}

			// makes sure all periods have some value
			SectorUtil.FillMissingPeriodVectorInterpolated( _shareWeights );

			// Periods after calibration that are still uninitialized are logged as severe; the run
			// continues.
			for (int i = modeltime.FinalCalibrationPeriod + 1;
				 i < _shareWeights.Length;
				 ++i) {
				if (!_shareWeights[ i ].IsInited) {
					string msg =
							string.Format( "Found uninitialized share weight in subsector: {0} in period{1}", _name, i );
					Xcam.Utils.Logger.Default.Log( Xcam.Utils.Logger.Level.Severe, msg );
				}
			}
		}

		/// <summary>
		/// Returns true when there are no containers.
		/// </summary>
		internal virtual bool ContainsOnlyFixedOutputTechnologies( int period ) {
			foreach (ITechnologyContainer container in _techContainers) {
				ITechnology tech = container.GetNewVintageTechnology( period );

				// A technology with zero share weight counts as fixed for this test, whether or
				// not its output is fixed.
				if (tech.ShareWeight != 0.0
						&& !tech.IsFixedOutputTechnology( period )) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 生产技术子部门成本
		/// </summary>
		/// <param name="period">当前周期(时期-年份)</param>
		internal virtual void CalcCost( int period ) {
			// calculate costs for all vintages even if in the past due to potential scrapping structures.
			foreach (ITechnologyContainer container in _techContainers) {
				// VintageIterator(period, 0) yields every vintage, including past ones, not just
				// the new one.
				foreach (ITechnology vintage in container.VintageIterator( period, 0 )) {
					vintage.CalcCost( _regionName, _sectorName, period );
				}
			}
		}

		/// <summary>
		/// Returns share-weighted final supply cost for related <see cref="Sector"/>, including all 
		/// <see cref="Technology"/>s in this and its child <see cref="Subsector"/>s.
		/// </summary>
		/// <param name="gdp">GDP data.</param>
		/// <param name="period">Model period.</param>
		/// <returns>Share-weighted final supply cost.</returns>

		public virtual double GetPrice( GDP gdp, int period ) {
			double totalCost = 0;
			double totalShare = 0;

			// The shares come back normalized by NormalizeLogShares, so the total below is a
			// share-weighted average of new-vintage costs. For example, shares 0.25 and 0.75 with
			// costs 4 and 8 give 7.
			double[] fShares = CalcTechShares( gdp, period );
			for (int i = 0; i < _techContainers.Count; ++i) {
				double techCost = _techContainers[ i ].GetNewVintageTechnology( period ).GetCost( period );
				totalCost += fShares[ i ] * techCost;
				totalShare += fShares[ i ];
			}

			// The cost is stored even when NaN is returned, so the last computed value is kept for
			// reporting.
			_costs[ period ] = totalCost;

			// A total share below SmallNumber means no technology can supply, and NaN tells
			// CalcShare to give this subsector negative infinity.
			if (totalShare < Util.SmallNumber) {
				return Double.NaN;
			}
			return totalCost;
		}

		private double[] CalcTechShares( GDP gdp, int period ) {
			double[] fShares = new double[ _techContainers.Count ];

			// First calculate share for each technology.
			for (int j = 0; j < _techContainers.Count; ++j) {
				double techShare = _techContainers[ j ].GetNewVintageTechnology( period )
					.CalcShare( _discreteChoiceModel,
						gdp,
						period );
				// A log share of negative infinity is accepted; it stands for a technology with
				// zero share.
				Util.Assert( Util.IsValidNumber( techShare ) || techShare == Double.NegativeInfinity,
					"CalcTechShares" );
				fShares[ j ] = techShare;
			}

			// Normalize the shares to sum to one.
			SectorUtil.NormalizeLogShares( fShares );

			// 在最终校准之后内插技术分享
			// 看起来它在该子部门内的技术共享之间进行插值，并相应地重新缩放其他共享。
			// Fetch interpolated shares for techs if read-in constraints are given.
			double[] intrpSharesInSubsector = null;
			// Read-in share interpolation applies only after the final calibration period. The
			// array is created lazily, so null means no technology has an interpolated share.
			if (period > Modeltime.Instance.FinalCalibrationPeriod) {
				for (int j = 0; j < _techContainers.Count; j++) {
					TechnologyContainer tc = GetTechnologyContainer( _techContainers[ j ] );
					// Skip conatiners that don't have share interpolation rules.
					if (tc.ShareInterpolationRules.Count > 0) {
						Technology tech = tc.GetNewVintageTechnology( period ) as Technology;

						// Choose interpolat share of tech if generated value is valid.
						if (tech.InterpolatedShare.IsInited) {
							if (intrpSharesInSubsector == null) {
								intrpSharesInSubsector = new double[ _techContainers.Count ];
								for (int k = 0; k < intrpSharesInSubsector.Length; ++k) {
									intrpSharesInSubsector[ k ] = Double.NaN;
								}
							}
							intrpSharesInSubsector[ j ] = tech.InterpolatedShare;
						}
					}
				}
			}

			// Rescale base and renewable techs  based on interpolated shares.
			if (intrpSharesInSubsector != null) {
				// Each container with an interpolated share takes it, and the remaining containers
				// are rescaled proportionally so the sum stays the same. Entries left NaN have no
				// interpolated share.
				double totalShareSum = 0;
				double fixedShareSum = 0;
				double otherShareSum = 0;
				for (int j = 0; j < fShares.Length; ++j) {
					totalShareSum += fShares[ j ];
					if (Double.IsNaN( intrpSharesInSubsector[ j ] )) {
						otherShareSum += fShares[ j ];
					} else {
						fixedShareSum += intrpSharesInSubsector[ j ];
					}
				}
				for (int j = 0; j < fShares.Length; ++j) {
					if (!Double.IsNaN( intrpSharesInSubsector[ j ] )) {
						fShares[ j ] = intrpSharesInSubsector[ j ];
					} else if (otherShareSum > 0) {
						fShares[ j ] *= ( totalShareSum - fixedShareSum ) / otherShareSum;
					}
				}
			}

			// Update technology's share in subsector for record
			for (int j = 0; j < _techContainers.Count; ++j) {
				Technology tech = _techContainers[ j ].GetNewVintageTechnology( period ) as Technology;
				if (tech != null) {
					tech.ShareInSubsector = fShares[ j ];
				}
			}

			return fShares;
		}

		/// <summary>
		/// Stub containers are unwrapped to their internal container; any other kind gives null.
		/// </summary>
		private static TechnologyContainer GetTechnologyContainer( ITechnologyContainer techContainer ) {
			if (techContainer is TechnologyContainer) {
				return techContainer as TechnologyContainer;
			}
			StubTechnologyContainer stubTechContainer = techContainer as StubTechnologyContainer;
			if (stubTechContainer != null) {
				return stubTechContainer.InternalTechnology as TechnologyContainer;
			}
			return null;
		}

		/// <summary>
		/// Returns the log of the unnormalized share of this <see cref="Subsector"/>.
		/// </summary>
		/// <param name="choiceFn">Discrete choice function used to compute the share.</param>
		/// <param name="gdp">GDP data.</param>
		/// <param name="period">Model period.</param>
		/// <returns>Log of the unnormalized share.</returns>
		internal virtual double CalcShare( IDiscreteChoice choiceFn,
					   GDP gdp,
					   int period ) {
			// The subsector price acts as the cost term of the logit. An invalid price, including
			// the NaN for zero total share, becomes a share of exactly zero through negative
			// infinity.
			double subsectorPrice = GetPrice( gdp, period );
			if (!Util.IsValidNumber( subsectorPrice )) {
				return Double.NegativeInfinity;
			}
			double baseGDP = gdp.GetBestScaledGDPperCap( period );
			Util.Assert( baseGDP > 0, "CalcShare" );
			// The log share adds the fuel preference elasticity times ln(GDP per capita). For
			// example, an elasticity of 0.5 with GDP per capita e^2 adds 1.0.
			double subsectorShareLog = choiceFn.CalcUnnormalizedShare( _shareWeights[ period ], subsectorPrice, period )
					+ _fuelPrefElasticity[ period ] * Math.Log( baseGDP );

			if (!Util.IsValidNumber( subsectorShareLog ) && subsectorShareLog != Double.NegativeInfinity) {
				string infoString = String.Format( "Invalid share for {0} in {1} log(share) = {2}", _name, _regionName, subsectorShareLog );
				Xcam.Utils.Logger.Default.Log( Xcam.Utils.Logger.Level.Error, infoString );
			}
			return subsectorShareLog;
		}

		/// <summary>
		/// Returns flag indicating if this <see cref="Subsector"/> has all 
		/// <see cref="Technology"/> that are fixed output.
		/// </summary>
		/// <param name="period">Model period.</param>
		/// <returns>Flag indicating if all output is fixed.</returns>
		internal virtual bool AllOutputFixed( int period ) {
			// A share weight within 1e-10 of zero counts as all output fixed, whatever the
			// technologies are.
			if (Util.IsEqual( _shareWeights[ period ], 0.0, 1.0e-10 )) {
				return true;
			}

			foreach (ITechnologyContainer tc in _techContainers) {
				//means not fixed output technology
				if (!tc.GetNewVintageTechnology( period )
					.IsOutputFixed( false, "", period )) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Sets final supply output for this <see cref="Subsector"/> for a
		/// specified model period, distributing it to all relevant output distribution
		/// <see cref="Technology"/>s.
		/// 这个函数执行整个生产链，只调用了技术的生产c-s-b
		/// </summary>
		/// <param name="subsectorVariableDemand"></param>
		/// <param name="fixedOutputScaleFactor"></param>
		/// <param name="period">Model period.</param>
		internal virtual void SetOutput(
				double subsectorVariableDemand,
				double fixedOutputScaleFactor,
				GDP gdp,
				int period ) {
			Util.Assert(
					Util.IsValidNumber( subsectorVariableDemand )
					&& subsectorVariableDemand >= 0, "SetOutput" );

			// Call CalcTechShares to update technology shares for reporting purposes.
			double[] fShares = CalcTechShares( gdp, period );

			for (int techNum = 0; techNum < _techContainers.Count; ++techNum) {
				IEnumerable<ITechnology> iterator =
					_techContainers[ techNum ].VintageIterator( period, 0 );
				// We need to distribute the sector output by fShares among
				// fixed-output and non-fixed output technologies separately.
				bool nonFixedShareSetFlag = true;
				foreach (var tech in iterator) {
					double techOutput = 0;
					if (nonFixedShareSetFlag) {
						// Distribute sector's output by technology's share.
						techOutput = subsectorVariableDemand * fShares[ techNum ];
						nonFixedShareSetFlag = false;
					}

					// Set technology production and its input from upper supply-sector to
					// lower-layer technologies recursively.
					// Don't use subsector's demand as the demand for
					// technologies as the demand can be ignored when all
					// technologies are fixed output, like refinery, oil pipeline,
					// for whom we should let them use all the oil available from oil extraction.
					tech.Production( _regionName, _sectorName,
						techOutput,
						fixedOutputScaleFactor,
						Shares[ period ],
						gdp,
						// Use subsector's share instead of technology's share
						period );
				}
			}
		}
		/// <summary>
		/// Returns fixed output for this subsector.
		/// </summary>
		/// <param name="period">Model period.</param>
		/// <param name="marginalRevenue"></param>
		/// <returns>Fixed output for subsector.</returns>
		/// 检查技术的输出之和由某些自定义代码调整是否是固定的
		internal virtual double GetFixedOutput( int period,
				double marginalRevenue ) {
			double output = 0;
			foreach (ITechnologyContainer container in _techContainers) {
				// Iterate all technologies across all vintages.
				foreach (ITechnology vintage in container.VintageIterator( period, 0 )) {
					double techFixedOutput =
							vintage.GetFixedOutput( _regionName,
								_sectorName,
								false,
								"",
								marginalRevenue, period );
					Util.Assert(
							output == -1 || output >= 0,
							"GetFixedOutput" );
					// Negative values from a technology are skipped so they cannot lower the
					// total.
					if (techFixedOutput > 0) {
						output += techFixedOutput;
					}
				}
			}

			Util.Assert( output >= 0, "GetFixedOutput" );
			return output;
		}

		/// <summary>
		/// 这个函数执行整个生产链，只调用了技术后计算c-s-b
		/// </summary>
		/// <param name="period"></param>
		internal virtual void PostCalc( int period ) {
			foreach (BaseTechnology tech in _baseTechs) {
				tech.PostCalc( _regionName, _sectorName, period );
			}

			foreach (ITechnologyContainer container in _techContainers) {
				container.PostCalc( _regionName, period );
			}
		}

		/// <summary>
		/// Implementation of visitor pattern.
		/// </summary>
		/// <param name="visitor">Concrete visitor.</param>
		/// <param name="period">Period to accept the visit.</param>
		public virtual void Accept( IVisitor visitor, int period ) {
			visitor.StartVisitSubsector( this, period );

			Modeltime modeltime = Modeltime.Instance;
			if (period == -1) {
				for (int i = 0; i < _baseTechs.Count; i++) {
					_baseTechs[ i ].Accept( visitor, period );
				}
			} else {
				for (int i = 0; i < _baseTechs.Count; i++) {
					if (_baseTechs[ i ].Year <= modeltime.PeriodToYear( period )) {
						_baseTechs[ i ].Accept( visitor, period );
					}
				}
			}

			foreach (ITechnologyContainer container in _techContainers) {
				container.Accept( visitor, period );
			}

			visitor.EndVisitSubsector( this, period );
		}
		protected virtual bool GetCalibrationStatus( int period ) {
			foreach (ITechnologyContainer container in _techContainers) {
				if (container.GetNewVintageTechnology( period )
					.HasCalibratedValue( period )) {
					return true;
				}
			}
			return false;
		}

		public virtual double GetEnergyInput( int period ) {
			double energyUse = 0;

			foreach (ITechnologyContainer container in _techContainers) {
				foreach (ITechnology vintage in container.VintageIterator( period, 0 )) {
					energyUse += vintage.GetEnergyInput( period );
				}
			}

			return energyUse;
		}

		internal void Emission( int period ) {
		}

		public virtual double GetTotalCalOutputs( int period ) {
			double totalOutputs = 0;
			foreach (ITechnologyContainer container in _techContainers) {
				double tcalOutput = container.GetNewVintageTechnology( period ).GetCalibrationOutput( false, "", period );
				// Negative calibration outputs are skipped, so the sum stays non-negative.
				if (tcalOutput > 0) {
					totalOutputs += tcalOutput;
				}
			}
			Util.Assert( totalOutputs >= 0, "GetTotalCalOutputs" );
			return totalOutputs;
		}

		public virtual double GetOutput( int period ) {
			double output = 0;

			foreach (ITechnologyContainer container in _techContainers) {
				foreach (ITechnology vintage in container.VintageIterator( period, 0 )) {
					output += vintage.GetOutput( period );
				}
			}

			// Base technology output is added on top of the container vintages.
			foreach (BaseTechnology tech in _baseTechs) {
				output += tech.GetOutput( period );
			}

			Util.Assert( output >= 0, "GetOutput" );
			return output;
		}

		internal double GetShareWeight( int period ) {
			Util.Assert(
					Util.IsValidNumber( _shareWeights[ period ] )
					&& _shareWeights[ period ] >= 0, "GetShareWeight" );
			return _shareWeights[ period ];
		}

		internal virtual bool IsAllCalibrated( int period, double calAccuracy, bool printWarnings ) {
			bool isAllCalibrated = true;

			foreach (ITechnologyContainer container in _techContainers) {
				if (!container.GetNewVintageTechnology( period )
					.IsAllCalibrated( period, calAccuracy, _regionName, _sectorName, _name, printWarnings )) {
					isAllCalibrated = false;
				}
			}
			return isAllCalibrated;
		}

		/// <summary>
		/// Returns Technology with given name.
		/// </summary>
		/// <param name="techName">Name of Technology to return.</param>
		/// <returns>Technology with given name (null if not found).</returns>
		public ITechnologyContainer GetTechnology( string techName ) {
			foreach (ITechnologyContainer tc in _techContainers) {
				if (tc.Name == techName) {
					return tc;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns Technologies with given name.
		/// </summary>
		/// <param name="techName">Name of Technology to return.</param>
		/// <returns>Technologies with given name (empty if not found).</returns>
		public List<ITechnologyContainer> GetTechnologies( string techName ) {
			List<ITechnologyContainer> list = new List<ITechnologyContainer>();

			foreach (ITechnologyContainer tc in _techContainers) {
				if (tc.Name == techName) {
					list.Add( tc );
				}
			}

			return list;
		}

		public IEnumerable<Technology> TechnologyIterator( int period ) {
			foreach (ITechnologyContainer container in _techContainers) {
				if (container.GetNewVintageTechnology( period ) is Technology tech) {
					yield return tech;
				}
			}
		}

	}


}
