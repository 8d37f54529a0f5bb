using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Demographics;
using Xcam.Functions;
using Xcam.LandAllocators;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Utils;

namespace Xcam.Technologies {
	/// <summary>
	/// Must-take generator whose output needs backup capacity; it splits its input between a
	/// variable resource and backup energy, and prices the backup capacity through an added
	/// non-energy input.
	/// </summary>
	public class IntermittentTechnology : Technology {
		// String constants
		const string BACKUP_CAPCOST_NAME = "backup-cap-cost";
		const string TECH_COST_NAME = BACK_STOP_NAME;

		/// <summary>
		/// Defaults apply until XML or CompleteInit replace them; reserve margin and grid capacity
		/// factor are always overwritten from the subsector info in CompleteInit.
		/// </summary>
		public IntermittentTechnology(string name, int year)
			: base(name, year) {
			_electricSectorName = "electricity";
			_backupCapacityFactor = 0.05;
			_backupCapitalCost = 0;
			_elecReserveMargin = 0.15;
			_aveGridCapacityFactor = 0.6;
		}

		#region IParsable members

		public static string XmlNameStatic {
			get { return "intermittent-technology"; }
		}

		public override string XmlName {
			get { return XmlNameStatic; }
		}

		/// <summary>
		/// The input references and the info object are cleared on the clone, not this instance, so
		/// the clone's stay unresolved until InitializeInputLocations runs again. The backup calculator is
		/// cloned so the two do not share state.
		/// </summary>
		public override ITechnology Clone() {
			var clone = base.Clone() as IntermittentTechnology;

			clone._backupInput = null;
			clone._backupCapCostInput = null;
			clone._resourceInput = null;
			clone._techCostInput = null;
			clone._intermittTechInfo = null;
			if(_backupCalculator != null) {
				clone._backupCalculator = _backupCalculator.Clone();
			}
			return clone;
		}

		/// <summary>
		/// Returns false for unknown elements so the base class can handle them; any element the
		/// backup calculator factory recognises becomes the calculator.
		/// </summary>
		protected override bool ParseDerivedClassXml(XmlNode node) {
			if(node.Name == "electric-sector-name") {
				_electricSectorName = XmlHelper.GetValue<string>(node);
			}
			else if(node.Name == "electric-sector-market") {
				_electricSectorMarket = XmlHelper.GetValue<string>(node);
			}
			else if(node.Name == "trial-market-name") {
				_trialMarketNameParsed = XmlHelper.GetValue<string>(node);
			}
			else if(node.Name == "backup-capacity-factor") {
				_backupCapacityFactor = XmlHelper.GetValue<double>(node);
			}
			else if(node.Name == "backup-capital-cost") {
				_backupCapitalCost = XmlHelper.GetValue<double>(node);
			}
			else if(BackupCalculatorFactory.IsOfType(node.Name)) {
				_backupCalculator = BackupCalculatorFactory.CreateAndParse(node);
			}
			else {
				return false;
			}
			return true;
		}

		#endregion

		#region ITechnology Members

		/// <summary>
		/// Order matters: the base init must run first, then the backup cost input is added so that
		/// InitializeInputLocations can find it.
		/// </summary>
		public override void CompleteInit(string regionName, string sectorName, string subsectorName,
			Info subsectorInfo, LandAllocator landAllocator, Marketplace marketplace) {
			base.CompleteInit(regionName, sectorName, subsectorName, subsectorInfo, landAllocator, marketplace);

			_elecReserveMargin = subsectorInfo.GetDouble("electricity-reserve-margin", true);
			_aveGridCapacityFactor = subsectorInfo.GetDouble("average-grid-capacity-factor", true);

			// Added only once, so a configured backup cost input is never duplicated.
			if(Util.SearchForValue<IInput>(_inputs, BACKUP_CAPCOST_NAME) == null) {
				_inputs.Add(new NonEnergyInput(BACKUP_CAPCOST_NAME));
			}

			_intermittTechInfo = new Info(null, _name);
			_intermittTechInfo.SetString("output-unit", "share");

			// If the modeler named the trial market, use that. Otherwise we know the electric sector exists so use the technology name.
			if(string.IsNullOrEmpty(_trialMarketNameParsed)) {
				_trialMarketName = _name;
			}
			else {
				_trialMarketName = _trialMarketNameParsed;
			}

			// If this is region specific, the share demand will originate from the base region.
			// If the target market is not supplied by the trial the intermittent technology has no influence.
			if(String.IsNullOrEmpty(_electricSectorMarket)) {
				_electricSectorMarket = regionName;
			}

			// The trial market lookup name is derived from the trial market name chosen just
			// above.
			string name = SectorUtil.GetTrialMarketName(_trialMarketName);
			MarketDependencyFinder depFinder = marketplace.DependencyFinder;
			// Need the backup calculator before backup capacity can be calculated.
			if(_backupCalculator != null) {
				SectorUtil.CreateTrialSupplyMarket(regionName, _trialMarketName, _intermittTechInfo, _electricSectorMarket, marketplace);
				// Need backup cost per unit output no later than production in the main sector.
				depFinder.AddDependency(sectorName, regionName, name, regionName, true);
				if(sectorName != _electricSectorName) {
					// If the electric market is in a different sector (to sectorName) then the demand will not be known for the trial.
					depFinder.AddDependency(_electricSectorName, _electricSectorMarket, sectorName, regionName);
				}
			}
			else {
				string message = string.Format("Intermittent technology {0} in sector {1} in region {2}" +
				                               " did not read in a backup calculator. Backup costs will default to zero.", _name, sectorName, regionName);
				Logger.Default.Log(Logger.Level.Notice, message);
			}
			// Throws if the resource or backup input is missing, so the dependency below can read
			// _resourceInput.Name.
			InitializeInputLocations(regionName, sectorName, 0);
			// May have a variable resource input, which comes from a lower tier market.
			depFinder.AddDependency(sectorName, regionName, _resourceInput.Name, regionName, true);
		}

		/// <summary>
		/// The calculator is initialised before the input locations are found again for this
		/// period.
		/// </summary>
		public override void InitCalc(string regionName, string sectorName, Info subsecInfo, Demographic demographic,
			PreviousPeriodInfo prevPeriodInfo, int period) {
			base.InitCalc(regionName, sectorName, subsecInfo, demographic, prevPeriodInfo, period);

			if(_backupCalculator != null) {
				_backupCalculator.InitCalc(_intermittTechInfo);
				string marketname = SectorUtil.GetTrialMarketName(_trialMarketName);
				// If the delivered resource is higher than can be utilized consistent with the back-up capacity factor
				// plus reserve margin, then the modeler would have to recognize that by adjusting the resource to electricity conversion.
				SectorUtil.SetSupplyBehaviorBounds(marketname, regionName, 0, 1, period, _marketplace);
			}
			InitializeInputLocations(regionName, sectorName, period);
		}

		/// <summary>
		/// Picks the first resource input and the first backup input; any extra one is logged and
		/// ignored. The backup cost input is matched by name alone. Throws if either required input
		/// is absent.
		/// </summary>
		void InitializeInputLocations(string regionName, string sectorName, int period) {
			_techCostInput = _resourceInput = _backupCapCostInput = _backupInput = null;
			for(int i = 0; i < _inputs.Count; ++i) {
				var input = _inputs[i];
				if(input.HasTypeFlag(InputType.Energy | InputType.Resource)) {
					if(_resourceInput != null) {
						string mesage =
							string.Format("Intermittent technology {0} in sector {1} in region {2} has more than one variable resource input.",
								_name, sectorName, regionName);
						Logger.Default.Log(Logger.Level.Notice, mesage);
					}
					else {
						_resourceInput = input;
					}
				}
				else if(input.HasTypeFlag(InputType.Energy | InputType.BackupEnergy)) {
					if(_backupInput != null) {
						string mesage =
							string.Format("Intermittent technology {0} in sector {1} in region {2} has more than one backup input.", _name, sectorName,
								regionName);
						Logger.Default.Log(Logger.Level.Notice, mesage);
					}
					else {
						_backupInput = input;
					}
				}
				else if(input.Name == BACKUP_CAPCOST_NAME) {
					_backupCapCostInput = input;
				}
			}
			if(_resourceInput == null || _backupInput == null) {
				string message =
					string.Format(
						"Intermittent technology {0} in sector {1} in region {2} does not have the " +
						"required resource and backup inputs.", _name, sectorName,
						regionName);
				Logger.Default.Log(Logger.Level.Severe, message);
				throw new ApplicationException(message);
			}
		}

		/// <summary>
		/// The backup cost price must be set before the base cost calculation reads the inputs. The
		/// trial market name is passed as the sector name to the helpers.
		/// </summary>
		public override void CalcCost(string regionName, string sectorName, int period) {

			// Get the must run reliability calculator and tell it the backup capacity type resource to resource conversion
			// And get back the backup cost per unit output.
			double backupCost = GetMarginalBackupCapCost(regionName, _trialMarketName, period);
			_backupCapCostInput.SetPrice(regionName, backupCost, period);

			SetCoefficients(regionName, _trialMarketName, period);
			base.CalcCost(regionName, sectorName, period);
		}

		/// <summary>
		/// The two coefficients share the denominator 1 + E. For example, with E = 0.25 and a ratio
		/// of 1, the resource coefficient is 0.8 and the backup coefficient is 0.2.
		/// </summary>
		void SetCoefficients(string regionName, string sectorName, int period) {
			// We need to know the amount of backup energy required per electricity unit. 
			// This fraction relies on the average (which is essentially a marginal) electricity generating capacity.
			double backupCapacity = GetAverageBackupCapacity(regionName, sectorName, period);
			double averageBackupEnergy = backupCapacity*CalcEnergyFromBackup();
			Util.Assert(Util.IsValidNumber(averageBackupEnergy) && averageBackupEnergy >= 0);

			if(_resourceInput != null && _backupInput != null) {
				// The amount of renewable resource is based on the average capacity factor.
				double resourceToElectricityRatio = GetResourceToEnergyRatio(regionName, sectorName, period);
				double resourceCoef = resourceToElectricityRatio/(1 + averageBackupEnergy);
				_resourceInput.SetCoefficient(resourceCoef, period);
				double backupCoef = averageBackupEnergy/(1 + averageBackupEnergy);
				_backupInput.SetCoefficient(backupCoef, period);
			}
		}

		/// <summary>
		/// The base ratio is 1; derived classes may override it.
		/// </summary>
		protected virtual double GetResourceToEnergyRatio(string regionName, string sectorName, int period) {
			return 1;
		}

		/*
		 * If we want to be able to calculate the average generating capacity that resulted in the dispatch, we need the
		 * number of time periods in the electric sector, the cycle factor for each capacity type,
		 * and the overcapacity factor. This function is called for each renewable technology separately; however we
		 * only need to calculate this once because it applies region wide. Technologies within this tech donit have to loop through.
		 */
		double GetAverageBackupCapacity(string regionName, string sectorName, int period) {
			double averageBackupCapacity = 0;
			if(_backupCalculator != null) {
				string fuelName = _resourceInput.Name;
				averageBackupCapacity = _backupCalculator.GetAverageBackupCapacity(sectorName, _electricSectorName,
					fuelName, regionName, _capacityFactor,
					_elecReserveMargin, _aveGridCapacityFactor,
					period, _marketplace);
			}
			Util.Assert(averageBackupCapacity >= 0 && Util.IsValidNumber(averageBackupCapacity));
			return averageBackupCapacity;
		}

		// Used to convert backup capacity into energy units.
		double CalcEnergyFromBackup() {
			const double SHR_IN_YR = 8760;
			const double GWH_TO_EJ = 3.6e-6;
			return SHR_IN_YR*_backupCapacityFactor*GWH_TO_EJ;
		}

		/// <summary>
		/// The capacity is divided by 1000 before it is multiplied by the capital cost per unit.
		/// </summary>
		double GetMarginalBackupCapCost(string regionName, string sectorName, int period) {
			return GetMarginalBackupCapacity(regionName, sectorName, period)/1000*_backupCapitalCost;
		}

		double GetMarginalBackupCapacity(string regionName, string sectorName, int period) {
			double marginalBackupCapacity = 0;
			if(_backupCalculator != null && _resourceInput != null) {
				string fuelName = _resourceInput.Name;
				marginalBackupCapacity = _backupCalculator.GetMarginalBackupCapacity(sectorName, _electricSectorName,
					fuelName, regionName, _capacityFactor,
					_elecReserveMargin, _aveGridCapacityFactor,
					period, _marketplace);
			}
			Util.Assert(marginalBackupCapacity >= 0 && Util.IsValidNumber(marginalBackupCapacity));
			return marginalBackupCapacity;
		}

		public override void PostCalc(string regionName, int period) {
			base.PostCalc(regionName, period);
		}

		/// <summary>
		/// The output share is capped at 1 and is 0 when the marginal demand is not positive, which
		/// avoids dividing by zero. For example, an output of 30 against a demand of 120 gives
		/// 0.25.
		/// </summary>
		public override void Production(string regionName, string sectorName, double variableDemand,
			double fixedOutputScaleFactor,
			double subsecShare, GDP gdp, int period) {
			
			// Intermittent and other must-take technologies subtract from the demand the utility solves for.
			// It is the utility's responsibility to send an asssociated cost (probably same one each with no adjustments)
			base.Production(regionName, sectorName, variableDemand, fixedOutputScaleFactor, subsecShare, gdp, period);

			// This is the marginal demand. If the intermittent supply is greater than the marginal demand, or expression
			// will have a value of 1.0 but the intermittent output will never be greater than the marginal demand.
			// Thus the share demand will never be higher than 1 (minus a little tolerance).
			double marginalDemand = _marketplace.GetDemand(_electricSectorName, _electricSectorMarket, period);
			double outputRatio;
			if(marginalDemand > 0) {
				outputRatio = Math.Min(GetOutput(period)/marginalDemand, 1);
			}
			else {
				outputRatio = 0;
			}
			_intermitOutTechRatio = outputRatio;
			SectorUtil.AddToTrialDemand(regionName, _trialMarketName, _name, _intermitOutTechRatio, period, _marketplace);
		}

		#endregion

		//====================================================================
		#region Accessors

		public MyValue BackupCapacityFactor {
			get { return _backupCapacityFactor; }
		}

		public MyValue BackupCapatitalCost {
			get { return _backupCapitalCost; }
		}

		public IBackupCalculator BackupCalculator {
			get { return _backupCalculator; }
		}

		#endregion
		//====================================================================
		#region IReportable members

		public override List<ParameterDef> GetParameters(int period, string outputUnit, string priceUnit) {
			List<ParameterDef> parameters = base.GetParameters(period, outputUnit, priceUnit);

			const string category = "tech-int";
			ParameterDef def = new ParameterDef {
				IsEditable = true,
				Unit = string.Empty,
				Category = category,
				XmlName = "backup-capacity-factor",
				DisplayName = "<",
				Value = _backupCapacityFactor
			};
			parameters.Add(def);

			def = new ParameterDef {
				IsEditable = true,
				Unit = string.Empty,
				Category = category,
				XmlName = "backup-capital-cost",
				DisplayName = "<",
				Value = _backupCapitalCost
			};
			parameters.Add(def);

			if(_backupCalculator != null) {
				parameters.AddRange(_backupCalculator.GetParameters());
			}
			return parameters;
		}

		#endregion

		string _electricSectorName;
		string _electricSectorMarket;
		string _trialMarketNameParsed;
		string _trialMarketName;
		MyValue _trialMarketPrice;
		// Back-up costs come from the reliability calculator (per KWh) or the XML.
		MyValue _backupCapacityFactor;
		MyValue _backupCapitalCost;
		double _elecReserveMargin;
		double _aveGridCapacityFactor;

		IBackupCalculator _backupCalculator;
		Info _intermittTechInfo;

		IInput _backupInput, _backupCapCostInput, _resourceInput, _techCostInput;
		MyValue _intermitOutTechRatio;
	}
}
