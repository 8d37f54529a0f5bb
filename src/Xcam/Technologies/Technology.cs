/*
 * Models one vintage of a production technology: it reads its settings from XML, completes setup
 * against a region, sector and marketplace, then each period computes cost, share, production,
 * input demand, outputs and emissions. The expected order is ParseXml, CompleteInit, optionally
 * DoInterpolation, then per period InitCalc, CalcCost, CalcShare, Production and PostCalc. The
 * lists of inputs, outputs and gases are the state every step shares. After CompleteInit, output 0
 * is the primary output it inserts. Per-period results live in period-indexed vectors of
 * production states and costs, and the calibration checks read either the calibration value or the
 * input calibration quantities.
 */
using System.Collections.Generic;
using System.Xml;
using System;
using Common;
using Xcam.Emissions;
using Xcam.Utils;
using Xcam.Containers;
using Xcam.Functions;
using Xcam.LandAllocators;
using Xcam.Markets;
using Xcam.Demographics;

namespace Xcam.Technologies {

	/// <summary>
	/// Derived classes supply XmlName and handle the XML children that the base parser does not
	/// recognise.
	/// </summary>
	public abstract class Technology: ITechnology
	{
		/// <summary>
		/// ParseXml calls this for each child node that none of its own branches match. Returning
		/// false makes ParseXml report the node as unknown.
		/// </summary>
		protected abstract bool ParseDerivedClassXml( XmlNode node );

		public abstract string XmlName
		{
			get;
		}

		/// <summary>
		/// Sentinel for "no fixed output". Any other value, including 0, marks a fixed-output
		/// technology: it gets zero share weight and loses its calibration value.
		/// </summary>
		protected const double FixedOutputDefault = -1.0;

		/// <summary>
		/// Name of the non-energy input that carries a technology's own (backstop) cost.
		/// </summary>
		protected const string BACK_STOP_NAME = "backstop";

		protected string _name;
		protected int _year; // model time year for this period
		/// <summary>
		/// A value of -1 means no lifetime was parsed. CompleteInit then replaces it with the span
		/// to the next model period.
		/// </summary>
		protected int _lifetimeYears = -1;
		/// <summary>
		/// Keeps the share weight read from XML or interpolated, while _shareWeight is the working
		/// copy that CompleteInit and InitCalc may force to 0 or 1.
		/// </summary>
		protected MyValue _parsedShareWeight;
		protected MyValue _shareWeight;
		/// <summary>
		/// Multiplies total input cost in CalcCost and divides marginal revenue in
		/// GetMarginalRevenue. CompleteInit resets negative values to 1.
		/// </summary>
		protected double _pMultiplier = 1.0;
		protected double _fixedOutput = FixedOutputDefault;
		/// <summary>
		/// Scaling passed to the production function and used in the cost and calibration formulas.
		/// It stays 1 unless a technical change calculator recomputes it in InitCalc.
		/// </summary>
		protected double _alphaZero = 1.0;
		protected List<IInput> _inputs = new List<IInput>();
		/// <summary>
		/// After CompleteInit the first entry is the primary output, which SetProductionState and
		/// GetOutput read by index 0.
		/// </summary>
		protected List<IOutput> _outputs = new List<IOutput>();
		protected List<IShutdownDecider> _shutdownDeciders = new List<IShutdownDecider>();
		protected List<Emission> _ghgs = new List<Emission>();
		protected ICaptureComponent _captureComponent;
		protected IFunction _productionFunction;
		Info _info;
		StandardTechnicalChangeCalc _techChangeCalc;
		protected CalDataOutput _calValue;
		/// <summary>
		/// Holds attribute names and values from keyword nodes. A repeated attribute name keeps the
		/// last value parsed.
		/// </summary>
		Dictionary<string, string> _keywordMap = new Dictionary<string, string>();
		protected Marketplace _marketplace;
		/// <summary>
		/// Indexed by period. An entry stays null until InitCalc sets it for that period, and
		/// several methods treat null as not operating.
		/// </summary>
		protected PeriodVector<IProductionState> _productionStates = new PeriodVector<IProductionState>();
		/// <summary>
		/// Entries default to -1 until CalcCost writes them for an operating period.
		/// </summary>
		protected PeriodVector<double> _costs = new PeriodVector<double>( -1.0 );
		protected double _capacityFactor = 1;
		/// <summary>
		/// Written by GetFixedOutput and read later by GetMarginalRevenue and IsAllCalibrated, so
		/// it reflects the last GetFixedOutput call.
		/// </summary>
		protected double _marginalRevenue;

		/// <summary>
		/// Set by callers. Production passes ShareInSubsector to the production function, and
		/// GetParameters reports it.
		/// </summary>
		public double ShareInSubsector { get; set; }
		public double ShareInSector { get; set; }

		/// <summary>
		/// Looks the input up by name and sets its coefficient. The named input has to exist and be
		/// an EnergyInput for the assignment to work.
		/// </summary>
		internal void UpdateCoef( string inputSectorName, double coef )
		{
			var input = (GetInputByName( inputSectorName ) as EnergyInput);
			input.Coefficient = coef;
		}

		/// <summary>
		/// Applies the same defaults as the field initializers: lifetime unset (-1), no fixed
		/// output, alpha zero 1 and full capacity factor.
		/// </summary>
		protected Technology( string name, int year )
		{
			_name = name;
			_year = year;
			_lifetimeYears = -1;
			_pMultiplier = 1.0;
			_fixedOutput = FixedOutputDefault;
			_alphaZero = 1.0;
			_capacityFactor = 1.0;
		}

		public virtual ITechnology Clone()
		{
			// MemberwiseClone copies every field by reference, so the steps below replace the
			// collections and components with fresh copies. Fields not replaced, such as the info,
			// calibration value, production function, keyword map and marketplace, stay shared
			// with the source.
			Technology clone = MemberwiseClone() as Technology;
			// The clone starts with empty per-period production states and costs.
			clone._productionStates = new PeriodVector<IProductionState>();
			clone._costs = new PeriodVector<double>();

			if( _captureComponent != null ){
				clone._captureComponent = _captureComponent.Clone();
			}

			if( _techChangeCalc != null ){
				clone._techChangeCalc = _techChangeCalc.Clone();
			}

			clone._inputs = new List<IInput>();
			foreach( var input in _inputs ){
				clone._inputs.Add( input.Clone() as XcamInput );
			}

			clone._ghgs = new List<Emission>();
			foreach( var ghg in _ghgs ){
				clone._ghgs.Add( ghg.Clone() );
			}

			clone._shutdownDeciders = new List<IShutdownDecider>();
			foreach( var shutdown in _shutdownDeciders ){
				clone._shutdownDeciders.Add( shutdown.Clone() );
			}

			clone._outputs = new List<IOutput>();
			foreach( var output in _outputs ){
				clone._outputs.Add( output.Clone() );
			}

			return clone;
		}

		public override string ToString()
		{
			// For a derived type X in year 2020 named coal, this gives "X: 2020:coal".
			return string.Format( "{0}: {1}:{2}", GetType().Name, Year, Name );
		}

		public static string XmlVintageName { get { return "period"; } }

		public int Year {
			get { return _year; }
			set { _year = value; }
		} 

		public string Name {
			get { return _name; }
		}

		public virtual MyValue ParsedShareWeight {
			get { return _parsedShareWeight; }
		}

		public virtual double CapacityFactor {
			get { return _capacityFactor; }
		}

		public virtual MyValue ShareWeight {
			get {
				// Fails the assertion if the working share weight is not a valid number or is
				// negative.
				Util.Assert( Util.IsValidNumber( (double)_shareWeight ) && (double)_shareWeight >= 0 );
				return _shareWeight;
			}

			set { _shareWeight = value; }
		}
		public MyValue InterpolatedShare { get; set; }

		/// <summary>
		/// Tests each child against the branches in order, and the first matching test wins.
		/// Container nodes are merged into their list by their name attribute. Anything unmatched
		/// goes to ParseDerivedClassXml.
		/// </summary>
		public virtual void ParseXml( XmlNode aNode )
		{
			foreach( XmlNode node in aNode.ChildNodes ){
				if( node.Name == "lifetime" ){
					_lifetimeYears = XmlHelper.GetValue<int>( node );
				}
				else if( node.Name == "share-weight" ){
					_parsedShareWeight = XmlHelper.GetValue<double>( node );
				}
				else if( node.Name == "pMultiplier" ){
					_pMultiplier = XmlHelper.GetValue<double>( node );
				}
				else if( node.Name == "fixedOutput" ){
					_fixedOutput = XmlHelper.GetValue<double>( node );
				}
				else if( node.Name == "capacity-factor" ){
					_capacityFactor = XmlHelper.GetValue<double>( node );
				}
				else if( XcamInput.IsOfType( node.Name ) ){
					XmlHelper.ParseContainerNode<IInput>( node, _inputs, XcamInput.Create( node.Name ), "name" );
				}
				else if( CaptureComponentFactory.IsOfType( node.Name ) ){
					_captureComponent = CaptureComponentFactory.CreateAndParse( node );
				}
				else if( node.Name == StandardTechnicalChangeCalc.XmlNameStatic ){
					_techChangeCalc = new StandardTechnicalChangeCalc();
					_techChangeCalc.ParseXml( node );
				}
				else if( ShutdownDeciderFactory.IsOfType( node.Name ) ){
					XmlHelper.ParseContainerNode<IShutdownDecider>( node, _shutdownDeciders,
																   ShutdownDeciderFactory.Create( node.Name ), "name" );
				}
				else if( Emission.IsGhgNode( node.Name ) ){
					XmlHelper.ParseContainerNode<Emission>( node, _ghgs, Emission.Create( node.Name ), "name" );
				}
				else if( node.Name == CalDataOutput.XmlNameStatic ){
					XmlHelper.ParseSingleNode<CalDataOutput>( node, ref _calValue, "name" );
				}
				else if( OutputFactory.IsOfType( node.Name ) ){
					XmlHelper.ParseContainerNode<IOutput>( node, _outputs, OutputFactory.Create( node.Name ), "name" );
				}
				else if( node.Name == "keyword" ){
					// Every attribute of a keyword node becomes a map entry, overwriting any
					// earlier value under the same attribute name.
					foreach( XmlAttribute attr in node.Attributes ){
						_keywordMap[ attr.Name ] = attr.Value;
					}
				}
				else {
					if( !ParseDerivedClassXml( node ) ){
						XmlHelper.ProcessUnknownNode( this, node.Name );
					}
				}
			}
		}

		/// <summary>
		/// Binds the technology to its marketplace and subsector info, fills defaults, checks
		/// parsed values, then initialises inputs, outputs, gases, capture and calibration in a
		/// fixed order. It must run after ParseXml and before InitCalc.
		/// </summary>
		public virtual void CompleteInit( string regionName, string sectorName, string subsectorName, Info subsectorInfo, LandAllocator landAllocator, Marketplace marketplace )
		{
			_marketplace = marketplace;
			_info = new Info( subsectorInfo, _name );
			// The capacity factor goes into the technology info before the inputs are initialised
			// with that info.
			_info.SetDouble( "tech-capacity-factor", _capacityFactor );

			// A year of 0 is logged as invalid, but setup continues.
			if( _year == 0 ){
				string msg = string.Format( "Technology {0} in sector {1} has an invalid year attribute.", _name, sectorName );
				Logger.Default.Log( Logger.Level.Error, msg );
			}

			if( _lifetimeYears == -1 ){
				_lifetimeYears = CalcDefaultLifetime();
			}

			// Records the lifetime after defaulting, before DoInterpolation or the LifeTimeYears
			// setter can change it. It is set only here.
			OriginalLifetimeYears = _lifetimeYears;
			// Inserting at index 0 puts the primary output ahead of any parsed outputs. Later code
			// reads it as _outputs[0].
			_outputs.Insert( 0, new PrimaryOutput( sectorName, _name ) );
			// Adds a CO2 emission when none was parsed, so after setup every technology carries
			// CO2.
			var co2Gas = Util.SearchForValue( _ghgs, "CO2" );
			if( co2Gas == null ){
				var CO2 = new CO2Emission();
				_ghgs.Add( CO2 );
			}

			// Uses the year and the lifetime just defaulted, so it must come after the lifetime
			// default.
			InitTechVintageVector();

			// TechInfo returns null, so the inputs receive this technology's own info.
			var techInfo = TechInfo ?? _info;
			foreach( XcamInput input in _inputs ){
				input.CompleteInit( regionName, sectorName, subsectorName, _name, techInfo, marketplace );
			}

			if( _pMultiplier < 0 ){
				string msg = string.Format( "Price Multiplier >pMultiplier< is {0}. Must be positive. Value reset to 1.", _pMultiplier );
				Logger.Default.Log( Logger.Level.Error, msg );
				_pMultiplier = 1;
			}

			// An out-of-range capacity factor is only logged; the value is kept.
			if( _capacityFactor <= 0 || _capacityFactor > 1.0 ){
				Logger.Default.Log( Logger.Level.Error, "Capacity factor is not within valid range (0 < CF <= 1). CF = " +
																 _capacityFactor + " region: " + regionName + " sector: " + sectorName + " technology: " + _name );
			}

			// A fixed-output technology drops its calibration value so that it is not calibrated.
			if( _fixedOutput != FixedOutputDefault && _calValue != null ){
				string msg = string.Format( "Cannot calibrate a fixed output Technology. Turning off calibration." );
				Logger.Default.Log( Logger.Level.Error, msg );
				_calValue = null;
			}

			if( _calValue != null && _year > Modeltime.Instance.FinalCalibrationYear ){
				// This variable is a composite concept that represents
				// B / D_T, where B is the base year calibrated output and D_T is the demand
				// for this good in any year. For years past the base year, this coefficient
				// should be set to zero, so that calibration does not occur. We do it here and
				// now because it affects marginal profit calculators and long-term shares.
				_calValue = null;
			}

			foreach( var output in _outputs ){
				// The flag passed is true unless the fixed output is exactly 0.
				output.CompleteInit( sectorName, regionName, subsectorInfo, !HasNoInputOrOutput( 0 ), marketplace );
			}

			foreach( var ghg in _ghgs ){
				ghg.CompleteInit( regionName, sectorName, subsectorInfo, marketplace );
			}

			_productionFunction = GetProductionFunction();
			// The working share weight starts from the parsed one. A non-positive calibrated
			// output sets it to 0, and a fixed output zeroes both copies.
			_shareWeight = _parsedShareWeight;
			if( _calValue != null && _calValue.CalOutput <= 0 ){
				_shareWeight = 0;
			}

			if( _fixedOutput != FixedOutputDefault ){
				_shareWeight = _parsedShareWeight = 0;
			}

			// Note that the capture component has to complete initialization after
			// the outputs; otherwise, it will not know which outputs have a
			// secondaryValue attribute.
			if( _captureComponent != null ){
				_captureComponent.CompleteInit( regionName, sectorName, marketplace );
			}

			if( _techChangeCalc != null ){
				_techChangeCalc.CompleteInit();
			}

			if( _calValue != null ){
				_calValue.CompleteInit();
			}

			// Only warns: when this vintage has both an output calibration value and an input
			// calibration quantity, GetCalibrationOutput later returns the output value.
			if( Configuration.Instance.IsCalibrationActive ){
				// We are in calibration mode, so check for calibration value
				var timeVector = Modeltime.Instance;
				bool hasInputCalValue = false;
				int period = timeVector.YearToPeriod( _year );
				foreach( var input in _inputs ){
					// An input counts as calibrated when its quantity is non-negative. The loop
					// stops at the first such input.
					hasInputCalValue = input.GetCalibrationQuantity( period ) >= 0;
					if( hasInputCalValue ){
						break;
					}
				}

				if( _calValue != null && hasInputCalValue ){
					var msg = string.Format(
						"Technology {0} year {1} has both calibrated inputs and outputs.\nNote that we are assuming the coefficient is consistent and the calibrated output takes precedence.",
						_name, _year );
					Logger.Default.Log( Logger.Level.Warning, msg );
				}
			}
		}

		IFunction GetProductionFunction()
		{
			// Every technology gets the XcamLeontief function from the function manager.
			return FunctionManager.GetFunction( FunctionManager.Type.XcamLeontief );
		}

		bool HasNoInputOrOutput( int period )
		{
			// The period is not used. Only a fixed output of exactly 0 counts as having no input
			// or output.
			return (_fixedOutput == 0);
		}

		/// <summary>
		/// The lifetime is the gap to the next period's year, or the final time step when there is
		/// no next period. Example: year 2020 with the next period starting in 2025 gives 5 years.
		/// </summary>
		protected int CalcDefaultLifetime()
		{
			var timeVector = Modeltime.Instance;
			int nextPeriod = timeVector.YearToPeriod( _year ) + 1;
			if( nextPeriod >= timeVector.MaxPeriod ){
				return timeVector.GetTimeStep( timeVector.MaxPeriod - 1 );
			}

			return (timeVector.PeriodToYear( nextPeriod ) - _year);
		}

		/// <summary>
		/// Fills an interpolated vintage from its neighbours: the share weight and fixed output are
		/// interpolated, child lists are matched by name, and a lifetime that differs between the
		/// neighbours takes the later vintage's value.
		/// </summary>
		public virtual void DoInterpolation( Technology prevTech, Technology nextTech )
		{
			var modelTime = Modeltime.Instance;
			int prevPeriod = modelTime.YearToPeriod( prevTech.Year );
			int finalCalibrationPeriod = modelTime.FinalCalibrationPeriod;

			// Interpolates the share weight only when the earlier vintage is past the final
			// calibration period and both neighbours have parsed values. Example: year 2025
			// between 2020 at 0.2 and 2030 at 0.6 gives 0.4. When the earlier vintage is the final
			// calibration period, the parsed weight is reset to an uninitialised value.
			if( prevPeriod > finalCalibrationPeriod ){
				if( prevTech.ParsedShareWeight.IsInited && nextTech.ParsedShareWeight.IsInited ){
					_parsedShareWeight =
						(MyValue)Util.LinearInterpolateY( _year, prevTech.Year, nextTech.Year,
														  (double)prevTech.ParsedShareWeight,
														  (double)nextTech.ParsedShareWeight );
				}
			}
			else if( prevPeriod == finalCalibrationPeriod ){
				_parsedShareWeight = new MyValue();
			}

			// interpolate children.
			InterpolateChildVector( _inputs, prevTech._inputs, nextTech._inputs, _year, prevTech.Year, nextTech.Year );
			InterpolateChildVector( _outputs, prevTech._outputs, nextTech._outputs, _year, prevTech.Year, nextTech.Year );
			InterpolateChildVector( _ghgs, prevTech._ghgs, nextTech._ghgs, _year, prevTech.Year, nextTech.Year );

			if( _fixedOutput != FixedOutputDefault ){
				// The interpolated fixed output is used only when no lifetime was parsed;
				// otherwise the fixed output becomes 0.
				_fixedOutput = _lifetimeYears == -1
								   ? Util.LinearInterpolateY( _year, prevTech.Year, nextTech.Year,
															  prevTech._fixedOutput, nextTech._fixedOutput )
								   : 0.0;
			}

			if( prevTech._lifetimeYears != nextTech._lifetimeYears ){
				_lifetimeYears = nextTech._lifetimeYears; 	// use the years from the younger vintage
			}
		}

		/// <summary>
		/// Walks the prev and next lists as a merge on ordinal name order, so both are expected
		/// sorted by name. Items found in only one list are skipped with a warning. The
		/// interpolated list is indexed in step with prevList, which is why their counts must
		/// match.
		/// </summary>
		void InterpolateChildVector<T>( List<T> interpolatedList, List<T> prevList, List<T> nextList, int year,
										int prevYear, int nextYear )
			where T : INamed, IInterpolatable
		{
			Util.Assert( interpolatedList.Count == prevList.Count );
			int prevIndex = 0;
			int nextIndex = 0;

			while( prevIndex < prevList.Count && nextIndex < nextList.Count ){
				// A prev name that sorts first has no partner at the current next position, so
				// only the prev index advances.
				if( string.Compare( prevList[ prevIndex ].Name, nextList[ nextIndex ].Name ) < 0 ){
					string msg = string.Format( "Skipping interpolation for {0} in year {1} due to mismatch.",
												prevList[ prevIndex ].Name, year );
					Logger.Default.Log( Logger.Level.Warning, msg );
					prevIndex++;
				}
				else if( string.Compare( nextList[ nextIndex ].Name, prevList[ prevIndex ].Name ) < 0 ){
					string msg = string.Format( "Skipping interpolation for {0} in year {1} due to mismatch.",
												nextList[ nextIndex ].Name, year );
					Logger.Default.Log( Logger.Level.Warning, msg );
					nextIndex++;
				}
				else {
					// The interpolated item must sit at the same index as its prev counterpart.
					Util.Assert( interpolatedList[ prevIndex ].Name == prevList[ prevIndex ].Name );
					interpolatedList[ prevIndex ].DoInterpolations( year, prevYear, nextYear, prevList[ prevIndex ],
																	nextList[ nextIndex ] );
					prevIndex++;
					nextIndex++;
				}
			}

			// Leftover items in either list had no partner and are only logged.
			while( prevIndex < prevList.Count ){
				string msg = string.Format( "Skipping interpolation for {0} in year {1} due to mismatch.",
											prevList[ prevIndex ].Name, year );
				Logger.Default.Log( Logger.Level.Warning, msg );
				prevIndex++;
			}

			while( nextIndex < nextList.Count ){
				string msg = string.Format( "Skipping interpolation for {0} in year {1} due to mismatch.",
											nextList[ nextIndex ].Name, year );
				Logger.Default.Log( Logger.Level.Warning, msg );
				nextIndex++;
			}
		}

		/// <summary>
		/// Returns the first gas with that name, or null when none matches.
		/// </summary>
		public virtual Emission GetGHG( string ghgName )
		{
			foreach( var ghg in _ghgs ){
				if( ghg.Name == ghgName ){
					return ghg;
				}
			}

			return null;
		}

		/// <summary>
		/// Copies parameters into the first gas with the same name. When none matches, it appends a
		/// clone of prevGHG instead.
		/// </summary>
		public virtual void CopyGHGParameters( Emission prevGHG )
		{
			bool foundMatch = false;
			foreach( var ghg in _ghgs ){
				if( ghg.Name == prevGHG.Name ){
					ghg.CopyGHGParameters( prevGHG );
					foundMatch = true;
					break;
				}
			}

			if( !foundMatch ){
				_ghgs.Add( prevGHG.Clone() );
			}
		}

		/// <summary>
		/// Per-period setup. It drops a negative calibration value, builds the production state and
		/// forwards input parameters between vintages. Then, only if the vintage is operating, it
		/// initialises gases, inputs, capture, outputs and technical change in that order, and
		/// adjusts share weights while calibrating.
		/// </summary>
		public virtual void InitCalc( string regionName, string sectorName, Info subsecInfo,
									  Demographic demographic, PreviousPeriodInfo prevPeriodInfo, int period )
		{
			if( _calValue != null ){
				_calValue.InitCalc( demographic, period );
				if( _calValue.CalOutput < 0 ){
					// calibration values are set to -1 if base output is zero; catch
					// this here:
					var msg = string.Format( "Negative calibration value for technology {0}. Calibration removed.",
											 _name );
					Logger.Default.Log( Logger.Level.Debug, msg );
					_calValue = null;
				}
			}

			// The production state must exist before anything below reads it for this period.
			SetProductionState( period );
			IProductionState prodState = _productionStates[ period ];

			// When a previous vintage exists but passed no inputs, nothing is copied. Only
			// vintages after the first model year log it.
			if( !prevPeriodInfo.IsFirstTech && prevPeriodInfo.Inputs == null ){
				// Don't forward parameter values from the legacy techs too far.
				if( _year != Modeltime.Instance.PeriodToYear( 0 ) ){
					var msg = string.Format(
						"Previous period technology from technology {0} in year {1} did not pass forward the required information.",
						_name, _year );
					Logger.Default.Log( Logger.Level.Debug, msg );
				}
			}
			else if( !prevPeriodInfo.IsFirstTech && prodState.IsNewInvestment ){
				// Copy the parameter values here.
				FunctionUtil.CopyInputParamsForward( prevPeriodInfo.Inputs, _inputs, period );
			}

			// The inputs are published before the operating check, so the next vintage receives
			// them even when this one is not operating.
			prevPeriodInfo.Inputs = _inputs;
			if( !IsOperating( period ) ){
				return;
			}

			_info.SetBool( "new-vintage-tech", prodState.IsNewInvestment );
			_info.SetInteger( "initial-tech-period", Modeltime.Instance.YearToPeriod( _year ) );

			foreach( var ghg in _ghgs ){
				ghg.InitCalc( regionName, _info, period );
			}

			foreach( var input in _inputs ){
				input.InitCalc( regionName, sectorName, prodState.IsNewInvestment, false, _info, period );
			}

			// Capture initialises after the inputs so that it adjusts inputs that are already
			// initialised.
			if( _captureComponent != null ){
				_captureComponent.InitCalc( regionName, sectorName, "", period );
				_captureComponent.AdjustInputs( regionName, _inputs, period );
			}

			foreach( var output in _outputs ){
				output.InitCalc( regionName, sectorName, period );
			}

			if( _techChangeCalc != null ){
				// Technical change returns the alpha zero that later cost, demand and calibration
				// formulas use.
				_alphaZero = _techChangeCalc.CalcAndAdjustForTechChange( _inputs, prevPeriodInfo, _productionFunction,
																		 regionName, sectorName, period );
			}

			// In calibration periods, a new vintage with a positive share weight other than 1 is
			// set to 1. A zero weight is raised to 1 when a positive calibrated output exists and
			// output is not fixed.
			if( Configuration.Instance.IsCalibrationActive ){
				// reset zero share-weight if it has calibrationInput
				if( period <= Modeltime.Instance.FinalCalibrationPeriod && prodState.IsNewInvestment ){
					// It isn't clear this is sufficient or, even, a
					// good idea to *temporarily* add an negligible
					// amount for technologies when we are calibrating.
					// This flag only gets reset in initCalc when we
					// are in calibration mode and is only over-ridden
					// by the other input setting code below.
					if( (double)_shareWeight > 0 && (double)_shareWeight != 1.0 ){
						_shareWeight = 1.0;
					}

					// Tech has a calibrated output that is non-trivial and
					// was initialized with zero share.  Adjust that here
					// in case it is a logit nest.
					if( GetCalibrationOutput( false, "", period ) > 0 && (double)_shareWeight == 0 &&
						_fixedOutput == FixedOutputDefault ){
						string msg = string.Format(
							"Resetting zero shareweight for Technology {0} in sector {1} in region {2} since calibration value was present.",
							_name, sectorName, regionName );
						Logger.Default.Log( Logger.Level.Notice, msg );
						_shareWeight = 1.0;
					}
				}
			}
		}

		/// <summary>
		/// Only operating vintages post-process their outputs.
		/// </summary>
		public virtual void PostCalc( string regionName, int period )
		{
			if( _productionStates[ period ].IsOperating ){
				for( int i = 0; i < _outputs.Count; ++i ){
					_outputs[ i ].PostCalc( regionName, period );
				}
			}
		}

		/// <summary>
		/// Returns -1 when there is no state, the vintage is not new, or the required input is
		/// absent. Otherwise a calibration value wins. Failing that, the first matching input with
		/// a non-negative quantity converts to quantity / coefficient * alphaZero; for example 10 /
		/// 2 * 1 = 5.
		/// </summary>
		public virtual double GetCalibrationOutput( bool hasRequiredInput, string requiredInput, int period )
		{
			Util.Assert( !hasRequiredInput || !string.IsNullOrEmpty( requiredInput ) && requiredInput != "allInputs" );

			if( _productionStates[ period ] == null ){
				// A technology that has not been operating in any period
				// has no calibration data.
				return -1;
			}

			if( !_productionStates[ period ].IsNewInvestment ){
				// A technology that is not "new" has no calibration data.
				return -1;
			}

			if( hasRequiredInput && !HasInput( requiredInput ) ){
				return -1;
			}

			double calOutput = 0;
			// both outputs and inputs have calibration capability,
			// CalValue takes precedent
			if( _calValue != null ){
				return _calValue.CalOutput;
			}

			calOutput = -1;
			foreach( var input in _inputs ){
				if( !hasRequiredInput || input.Name == requiredInput ){
					double calQ = input.GetCalibrationQuantity( period );
					if( calQ >= 0 ){
						// alpha_zero may be wrong in some pathological cases, such as
						// when calibration JIT'ing is invoked
						calOutput = calQ / input.GetCoefficient( period ) * _alphaZero;
						break;
					}
				}
			}

			return calOutput;
		}

		protected bool HasInput( string input )
		{
			foreach( var i in _inputs ){
				if( i.Name == input ){
					return true;
				}
			}

			return false;
		}

		void SetProductionState( int period )
		{
			// Reads the primary output at this vintage's own start period, not the requested one,
			// and passes it to the factory with the year, lifetime and fixed output.
			double primaryOutput = _outputs[ 0 ].GetPhysicalOutput( Modeltime.Instance.YearToPeriod( _year ) );
			_productionStates[ period ] =
				ProductionStateFactory.Create( _year, _lifetimeYears, _fixedOutput, primaryOutput, period );
		}

		public virtual List<string> GHGNames {
			get {
				var output = new List<string>();
				foreach( var ghg in _ghgs ){
					output.Add( ghg.Name );
				}

				return output;
			}
		}

		public virtual int NumbGHGs {
			get { return _ghgs.Count; }
		}

		public List<Emission> GHGs {
			get { return _ghgs; }
		}

		/// <summary>
		/// True only for a new-investment vintage that has a fixed output.
		/// </summary>
		public virtual bool IsFixedOutputTechnology( int period )
		{
			if( _productionStates[ period ].IsNewInvestment && _fixedOutput != FixedOutputDefault ){
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true whenever output cannot follow shares: the required input is absent, there
		/// is no state, the vintage is old, output is fixed, the share weight is zero, a
		/// calibration value exists, or a matching input has a calibration quantity other than -1.
		/// </summary>
		public virtual bool IsOutputFixed( bool hasRequiredInput, string requiredInput, int period )
		{
			Util.Assert( !hasRequiredInput || !string.IsNullOrEmpty( requiredInput ) );
			Util.Assert( requiredInput != "allInputs" ); // Been deprecated

			// If has required input but target output doesnt have input
			if( hasRequiredInput && !HasInput( requiredInput ) ){
				return true;
			}

			if( _productionStates[ period ] == null || !_productionStates[ period ].IsNewInvestment ||
				_fixedOutput != FixedOutputDefault || (double)_shareWeight == 0 ) {
				// share weight 0.0 means no investments are going to be made
				return true;
			}

			if( _calValue != null ){
				return true;
			}

			for( int i = 0; i < _inputs.Count; ++i ){
				// Without a required input, every input is checked. With one, only the same-named
				// Energy input is checked.
				if( !hasRequiredInput ||
					_inputs[ i ].Name == requiredInput && _inputs[ i ].HasTypeFlag( InputType.Energy ) ){
					if( _inputs[ i ].GetCalibrationQuantity( period ) != -1 ){
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Cost is total input cost times pMultiplier minus the secondary value. For example, input
		/// cost 10 with multiplier 1.2 and secondary value 2 gives 10.
		/// </summary>
		public virtual void CalcCost( string regionName, string sectorName, int period )
		{
			if( _productionStates[ period ].IsOperating ){
				var totalInputCost = GetTotalInputCost( regionName, sectorName, period ) * _pMultiplier;
				double secondaryValue = CalcSecondaryValue( regionName, period );
				_costs[ period ] = totalInputCost - secondaryValue;
				Util.Assert( Util.IsValidNumber( _costs[ period ] ) );
			}
		}

		protected virtual double GetTotalInputCost( string regionName, string sectorName, int period )
		{
			Util.Assert( _productionFunction != null );
			var tCost = _productionFunction.CalcCosts( _inputs, regionName, _alphaZero, period );
			Util.Assert( tCost >= 0 );
			return tCost;
		}

		/// <summary>
		/// Subtracts capital and fixed O&amp;M input costs from the total, each as price *
		/// coefficient / alphaZero, leaving the remaining cost attributed to energy.
		/// </summary>
		public virtual double GetEnergyCost( string regionName, string sectorName, int period )
		{
			double eCost = GetTotalInputCost( regionName, sectorName, period );
			foreach( var input in _inputs ){
				if( input.HasTypeFlag( InputType.Capital ) || input.HasTypeFlag( InputType.OM_Fixed ) ){
					eCost -= input.GetPrice( regionName, period ) * input.GetCoefficient( period ) / _alphaZero;
				}
			}

			return eCost;
		}

		public virtual double GetCost( int period )
		{
			return _costs[ period ];
		}

		/// <summary>
		/// Returns negative infinity for non-operating, old or fixed-output vintages. Otherwise it
		/// returns the unnormalised share from choiceFn plus a GDP preference term.
		/// </summary>
		public virtual double CalcShare( IDiscreteChoice choiceFn, GDP gdp, int period )
		{
			IProductionState state = _productionStates[ period ];
			double share = double.NegativeInfinity;

			if( state == null || !state.IsOperating ){
				return share;
			}

			if( !state.IsNewInvestment || // Must be new (not fixed)
				_fixedOutput != FixedOutputDefault )
			{
				return share;
			}

			double cost = GetCost( period );
			share = choiceFn.CalcUnnormalizedShare( _shareWeight, cost, period );
			double prefElasticity = CalcFuelPrefElasticity( period );

			// Adds elasticity times the natural log of scaled GDP per capita, which must be
			// positive. For example, elasticity 0.5 with GDP per capita e squared adds 1.
			if( prefElasticity != 0 ){
				double gdpPerCap = gdp.GetBestScaledGDPperCap( period );
				Util.Assert( gdpPerCap > 0 );
				share += prefElasticity * Math.Log( gdpPerCap );
			}

			Util.Assert( Util.IsValidNumber( share ) || share == Double.NegativeInfinity );
			return share;
		}

		/// <summary>
		/// Takes the coefficient-weighted mean of the Energy inputs' income elasticities. For
		/// example, coefficients 1 and 3 with elasticities 0.2 and 0.6 give (0.2 + 1.8) / 4 = 0.5.
		/// A near-zero coefficient sum leaves the unweighted sum.
		/// </summary>
		public virtual double CalcFuelPrefElasticity( int period )
		{
			double prefElasticity = 0.0;
			double sumCoef = 0.0;

			// Assume that all Energy Inputs have the same preference elasticity.
			foreach( var input in _inputs ){
				if( input.HasTypeFlag( InputType.Energy ) ){
					prefElasticity += input.GetCoefficient( period ) * ( input.GetIncomeElasticity( period ) );
					sumCoef += input.GetCoefficient( period );
				}
			}

			if( sumCoef > Util.SmallNumber ){
				prefElasticity /= sumCoef;
			}

			return prefElasticity;
		}

		/// <summary>
		/// Variable demand and a fixed-output scale other than 1 are mutually exclusive, and a
		/// fixed technology must receive zero variable demand.
		/// </summary>
		public virtual void Production( string regionName, string sectorName, double variableDemand,
										double fixedOutputScaleFactor, double subsecShare, GDP gdp, int period )
		{
			Util.Assert( fixedOutputScaleFactor == 1 || variableDemand == 0 );
			Util.Assert( variableDemand >= 0 && Util.IsValidNumber( variableDemand ) );
			Util.Assert(
				_fixedOutput == FixedOutputDefault || // Regular Variable Technology
				Util.IsEqual( variableDemand, 0.0, 1e-10 ) // Fixed Technology
				);
			Util.Assert( _productionStates[ period ] != null );

			if( !_productionStates[ period ].IsOperating ){
				return; // nothing to do in this case.
			}

			var baseMarginalProfitCalc = new MarginalProfitCalculator( this );
			// The production state turns demand into primary output, with the shutdown deciders
			// applied. Input demand, then outputs and emissions, follow from that output.
			double primaryOutput = _productionStates[ period ].CalcProduction( regionName, sectorName, variableDemand,
																			   baseMarginalProfitCalc,
																			   fixedOutputScaleFactor, _shutdownDeciders,
																			   period, _marketplace );
			_productionFunction.CalcDemand( _inputs, primaryOutput, regionName, sectorName, 1.0, subsecShare,
											ShareInSubsector, period, 0.0, _alphaZero, 0.0, 0.0 );
			CalcEmissionsAndOutputs( regionName, primaryOutput, gdp, period );
		}

		protected virtual void CalcEmissionsAndOutputs( string regionName, double primaryOutput, GDP gdp, int period )
		{
			// Outputs are set before emissions because the gas calculations receive the outputs.
			for( int i = 0; i < _outputs.Count; i++ ){
				_outputs[i].SetPhysicalOutput( primaryOutput, regionName, _captureComponent, period );
			}

			for( int i = 0; i < _ghgs.Count; i++ ){
				_ghgs[i].CalcEmission( regionName, _inputs, _outputs, gdp, _captureComponent, period );
			}
		}

		Info TechInfo {
			get {
				return null;
			}
		}

		public virtual void Accept( IVisitor visitor, int period )
		{
			// The visitor sees the derived part first, then outputs, gases and inputs, between the
			// start and end calls.
			visitor.StartVisitTechnology( this, period );
			AcceptDerived( visitor, period );
			foreach( var output in _outputs ){
				output.Accept( visitor, period );
			}

			foreach( var ghg in _ghgs ){
				ghg.Accept( visitor, period );
			}

			foreach( var input in _inputs ){
				input.Accept( visitor, period );
			}

			visitor.EndVisitTechnology( this, period );
		}

		protected virtual void AcceptDerived( IVisitor visitor, int period )
		{
		}

		/// <summary>
		/// The secondary value is output value minus GHG value. CalcCost subtracts it from input
		/// cost, so a gas price raises cost and output value lowers it.
		/// </summary>
		protected virtual double CalcSecondaryValue( string regionName, int period )
		{
			double outputValue = 0;

			foreach( var ghg in _ghgs ){
				outputValue -= ghg.GetGHGValue( regionName, _inputs, _outputs, _captureComponent, period );
			}

			foreach( var output in _outputs ){
				outputValue += output.GetValue( regionName, _captureComponent, period );
			}

			return outputValue;
		}

		public List<IInput> Inputs {
			get { return _inputs; }
		}

		public List<IOutput> Outputs {
			get { return _outputs; }
		}

		public virtual double GetEnergyInput( int period )
		{
			double energyInput = 0;
			// Sums the physical demand of inputs flagged Energy. Returns zero when the vintage is
			// not operating.
			if( _productionStates[ period ].IsOperating ){
				foreach( var input in _inputs ){
					if( input.HasTypeFlag( InputType.Energy ) ){
						energyInput += input.GetPhysicalDemand( period );
					}
				}
			}

			return energyInput;
		}

		public virtual double GetFixedOutput( string regionName, string sectorName, bool hasRequiredInput,
											  string requiredInput, double aMarginalRevenue, int period )
		{
			Util.Assert( !hasRequiredInput || !string.IsNullOrEmpty( requiredInput ) );
			Util.Assert( _productionStates[ period ] != null );

			// Stores the marginal revenue for later GetMarginalRevenue and IsAllCalibrated calls.
			_marginalRevenue = aMarginalRevenue;

			var baseMarginalProfitCalc = new MarginalProfitCalculator( this );
			// Running production with zero variable demand and scale 1 yields only the fixed part
			// of output.
			return _productionStates[ period ].CalcProduction( regionName, sectorName, 0, baseMarginalProfitCalc, 1,
															   _shutdownDeciders, period, _marketplace );
		}

		public virtual double GetOutput( int period )
		{
			if( !IsOperating( period ) ){
				return 0;
			}

			// Output 0 is the primary output inserted by CompleteInit.
			return _outputs[ 0 ].GetPhysicalOutput( period );
		}

		public virtual Dictionary<string, double> GetEmissionsMap( string goodName, int period )
		{
			var result = new Dictionary<string, double>();

			foreach( var ghg in _ghgs ){
				string ghgName = ghg.Name;
				result[ ghgName ] = ghg.GetEmission( period );

				if( _captureComponent != null ){
					// With capture, each gas adds two more keys: its name with sequestGeologic
					// appended and its name with sequestNonEngy appended.
					result[ ghgName + "sequestGeologic" ] =
						_captureComponent.GetSequesteredAmount( ghgName, true, period );
					result[ ghgName + "sequestNonEngy" ] =
						_captureComponent.GetSequesteredAmount( ghgName, false, period );
				}
			}

			return result;
		}

		public virtual bool IsAvailable( int period )
		{
			//check for conditions that would prevent a technology from building or new investment
			if( !_productionStates[ period ].IsNewInvestment || _fixedOutput != FixedOutputDefault || (double)_shareWeight == 0 ){
				return false;
			}

			//check for positive calibration values
			if( _calValue != null && _calValue.CalOutput > 0 ){
				return true;
			}

			foreach( var input in _inputs ){
				if( input.GetCalibrationQuantity( period ) > 0 ){
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A null state counts as not operating.
		/// </summary>
		public virtual bool IsOperating( int period )
		{
			IProductionState state = _productionStates[ period ];
			return state != null && state.IsOperating;
		}

		public double FixedOutput {
			get { return _fixedOutput; }
		}

		public PeriodVector<IProductionState> ProductionState {
			get { return _productionStates; }
		}

		/// <summary>
		/// Returns 0 when no gas has that name.
		/// </summary>
		internal double GetEmissionsByGas( string name, int period )
		{
			foreach( var ghg in _ghgs ){
				if( ghg.Name == name ){
					return ghg.GetEmission( period );
				}
			}

			return 0;
		}

		public virtual bool HasCalibratedValue( int period )
		{
			bool hasInput = false;
			string requiredInput = "";
			// Only an exact -1 means uncalibrated; any other value counts as calibrated.
			if( GetCalibrationOutput( hasInput, requiredInput, period ) == -1 ){
				return false;
			}

			return true;
		}

		/// <summary>
		/// Old vintages without calibration pass, as do vintages with negative calibration output.
		/// Fixed output is removed from output. The error is relative when calOutput exceeds
		/// calAccuracy and absolute otherwise. It fails only if both the error and the absolute
		/// gap, compared against calAccuracy times sector supply, exceed their limits. Example: cal
		/// 100, output 98, accuracy 0.001, supply 1000 gives error 0.02 and gap 2 &gt; 1, so it
		/// fails.
		/// </summary>
		public virtual bool IsAllCalibrated( int period, double calAccuracy, string regionName, string sectorName,
											 string subsectorName, bool printWarnings )
		{
			if( !_productionStates[ period ].IsNewInvestment && !HasCalibratedValue( period ) ){
				return true;
			}

			double calOutput = GetCalibrationOutput( false, "", period );

			if( calOutput < 0 ){
				return true;
			}

			double output = GetOutput( period );
			double fixedOutput = GetFixedOutput( regionName, sectorName, false, "", _marginalRevenue, period );

			if( fixedOutput > 0 ){
				output -= fixedOutput;
			}

			double sectorOutput = _marketplace.GetSupply( sectorName, regionName, period );
			double error;
			if( calOutput > calAccuracy ){
				// try relative error first.
				error = Math.Abs( output - calOutput ) / calOutput;
			}
			else {
				// then resort to absolute error is cal output is small.
				error = Math.Abs( output - calOutput );
			}

			if( error > calAccuracy && Math.Abs( output - calOutput ) > calAccuracy * sectorOutput ){
				if( printWarnings ){
					var msg = string.Format(
						"Calibration failed by {0:f2} % Technology: {1} Region: {2} Sector: {3} Subsector: {4} Output: {5:f4} Calibration: {6} SectorOutput: {7} SectorShare: {8}",
						( error * 100 ), _name, regionName, sectorName, subsectorName, output, calOutput, sectorOutput,
						calOutput / sectorOutput );
					Logger.Default.Log( Logger.Level.Warning, msg );
				}

				return false;
			}

			return true;
		}

		public int LifeTimeYears {
			get { return _lifetimeYears; }
			set { _lifetimeYears = value; }
		}

		/// <summary>
		/// Reads and writes the same field as ShareWeight, but without its validity assertion.
		/// </summary>
		public MyValue ShareWeights {
			get { return _shareWeight; }
			set { _shareWeight = value; }
		}

		public double PMultiplier {
			get { return _pMultiplier; }
		}

		public double AlphaZero {
			get { return _alphaZero; }
		}

		public PeriodVector<double> Costs {
			get { return _costs; }
		}

		/// <summary>
		/// Returns -1 when no calibration value exists; 0 means calibrated to zero output.
		/// </summary>
		public double CalOutput {
			get {
				if( _calValue == null ){
					// Note the distinction here between -1 and 0.
					return -1;
				}

				return _calValue.CalOutput;
			}
		}

		/// <summary>
		/// The same gas-value sum that CalcSecondaryValue subtracts.
		/// </summary>
		internal double GetTotalGHGCost( string regionName, string sectorName, int period )
		{
			double totalGHGCost = 0;
			foreach( var ghg in _ghgs ){
				totalGHGCost += ghg.GetGHGValue( regionName, _inputs, _outputs, _captureComponent, period );
			}

			return totalGHGCost;
		}

		internal double GetMarginalRevenue( string regionName, string sectorName, int period )
		{
			double marginalRevenue = _marginalRevenue;
			// A stored marginal revenue of exactly 1.0e6 returns 0 unadjusted. Otherwise the value
			// is divided by pMultiplier and the secondary value is added.
			if( marginalRevenue == 1.0e6 ){
				// process that calls this function must handle this appropriately
				return 0;
			}

			marginalRevenue /= _pMultiplier;
			marginalRevenue += CalcSecondaryValue( regionName, period );

			return marginalRevenue;
		}

		/// <summary>
		/// Counts periods from the start period while each period's year is before year + lifetime.
		/// For example, 2020 with lifetime 15 and 5-year steps counts 2020, 2025 and 2030, giving 3
		/// vintages. The helper then initialises the vector.
		/// </summary>
		public void InitTechVintageVector()
		{
			var modelTime = Modeltime.Instance;
			int numberOfVintagesCounter = 0;
			int periodYearStarts = modelTime.YearToPeriod( Year );

			// For each year that is alive, do calculations
			int numPeriodsActive = periodYearStarts;
			int yearActive = Year;
			while( numPeriodsActive < modelTime.MaxPeriod && yearActive < ( Year + LifeTimeYears ) ){
				numberOfVintagesCounter++;
				numPeriodsActive++;
				if( numPeriodsActive < modelTime.MaxPeriod ){
					yearActive = modelTime.PeriodToYear( numPeriodsActive );
				}
			}

			var techInitVector = new InitializeTechVectorHelper( periodYearStarts, numberOfVintagesCounter );
			techInitVector.InitializeTechVintageVector( this );
		}

		internal Dictionary<string,string> KeywordMap {
			get { return _keywordMap; }
		}

		public ICaptureComponent CaptureComponent {
			get { return _captureComponent; }
		}

		public IFunction ProductionFunction {
			get { return _productionFunction; }
		}

		public List<IShutdownDecider> ShutdownDeciders {
			get { return _shutdownDeciders; }
		}

		/// <summary>
		/// True if any keyword attribute is named primary-renewable, whatever its value.
		/// </summary>
		public bool IsRenewableTech {
			get {
				foreach( string keyword in _keywordMap.Keys ){
					if( keyword == "primary-renewable" ){
						return true;
					}
				}
				
				return false;
			}
		}

		/// <summary>
		/// Set only in CompleteInit.
		/// </summary>
		public int OriginalLifetimeYears { get; private set; }

		/// <summary>
		/// Selects inputs by EnergyInput type, whereas GetEnergyInput and CalcFuelPrefElasticity
		/// select by the Energy flag.
		/// </summary>
		public List<EnergyInput> GetEnergyInputs()
		{
			var outputList = new List<EnergyInput>();
			foreach( var input in _inputs ){
				var energyInput = input as EnergyInput;
				if( energyInput != null ){
					outputList.Add( energyInput );
				}
			}

			return outputList;
		}

		public virtual Dictionary<string, double> GetEnergyInputMap( int period )
		{
			var result = new Dictionary<string, double>();
			foreach( var input in _inputs ){
				if( input is EnergyInput ){
					var energyInput = input;
					double physicalDemand = energyInput.GetPhysicalDemand( period );
					result[ energyInput.Name ] = physicalDemand;
				}
			}

			return result;
		}

		/// <summary>
		/// The period is not used. Every input that is not an EnergyInput is returned.
		/// </summary>
		public virtual List<IInput> GetNonEnergyInputs( int period )
		{
			var outputList = new List<IInput>();
			foreach( var input in _inputs ){
				if( !( input is EnergyInput ) ){
					outputList.Add( input );
				}
			}

			return outputList;
		}

		public virtual Dictionary<string, double> GetNonEnergyInputMap( int period )
		{
			var result = new Dictionary<string, double>();
			foreach( var input in _inputs ){
				if( !( input is EnergyInput ) ){
					double physicalDemand = input.GetPhysicalDemand( period );
					result[ input.Name ] = physicalDemand;
				}
			}

			return result;
		}

		/// <summary>
		/// The first match wins; returns null when none matches.
		/// </summary>
		public IInput GetInputByName( string name )
		{
			foreach( var input in _inputs ){
				if( input.Name == name ){
					return input;
				}
			}

			return null;
		}

		public IInput GetInputByType( Type type )
		{
			foreach( var input in _inputs ){
				// Matches the exact runtime type only, not subclasses.
				if( input.GetType() == type ){
					return input;
				}
			}

			return null;
		}

		public IOutput GetOutputByName( string name )
		{
			foreach( var output in _outputs ){
				if( output.Name == name ){
					return output;
				}
			}

			return null;
		}

		public IOutput GetOutputByType( Type type )
		{
			foreach( var output in _outputs ){
				if( output.GetType() == type ){
					return output;
				}
			}

			return null;
		}

		/// <summary>
		/// Lists cost, parsed and working share weight, share, lifetime and capacity factor, then
		/// capture, shutdown, non-energy input and energy input parameters, in that order.
		/// </summary>
		public virtual List<ParameterDef> GetParameters( int period, string outputUnit, string priceUnit )
		{
			var ndc = new List<ParameterDef>();
			string category = "tech";

			var aDef = new
				ParameterDef {
								 Unit = priceUnit, Category = "tech[" + _name + "]", DisplayName = "cost",
								 Value = _costs[ period ]
							 };

			ndc.Add( aDef );

			// Entries shown as "<" carry an XmlName linking them to a parsed field, unlike the
			// working share weight and share entries.
			aDef = new ParameterDef { Unit = "", Category = category, XmlName = "share-weight", DisplayName = "<", Value = (double)_parsedShareWeight};
			ndc.Add( aDef );
			aDef = new ParameterDef { Unit = "", Category = category, DisplayName = "share-weight", Value = (double)_shareWeight};
			ndc.Add( aDef );
			aDef = new ParameterDef { Unit = "", Category = category, DisplayName = "share", Value = ShareInSubsector};
			ndc.Add( aDef );
			aDef = new ParameterDef { Unit = "year", Category = category, XmlName = "lifetime", DisplayName = "<",
									  Value = _lifetimeYears
								  };
			ndc.Add( aDef );
			aDef = new ParameterDef { Unit = "", Category = category, XmlName = "capacity-factor", DisplayName = "<",
									  Value = _capacityFactor
								  };
			ndc.Add( aDef );

			if( _captureComponent != null ){
				ndc.AddRange( _captureComponent.GetParameters( period ) );
			}

			foreach( var sd in _shutdownDeciders ){
				ndc.AddRange( sd.GetParameters() );
			}

			// The foreach casts each non-energy input to XcamInput to reach its GetParameters.
			foreach( XcamInput input in GetNonEnergyInputs( period ) ){
				ndc.AddRange( input.GetParameters( period, outputUnit, priceUnit ) );
			}

			foreach( var input in GetEnergyInputs() ){
				ndc.AddRange( input.GetParameters( period, outputUnit, priceUnit ) );
			}

			return ndc;
		}
	}
}
