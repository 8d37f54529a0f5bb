using System;
using System.Xml;
using System.Collections.Generic;
using Xcam.Containers;
using Xcam.Utils;
using Common;
using Xcam.Functions;
using Xcam.Emissions;
using Xcam.Sectors;
using Xcam.Demographics;
using Xcam.Markets;

namespace Xcam.Technologies {
	/// <summary>
	/// BaseTechnology is the base class for all the technologies in the model.
	/// </summary>
	public abstract class BaseTechnology : IParsable, INamed, IInvestable, IVisitable, IRoundTrippable
	{
		// name of the technology class.
		private string _name;

		/// <summary>
		/// Defaults to 1 when share-weight is absent from the XML.
		/// </summary>
		private double _shareWeight = 1;

		protected int _year;
		protected bool _isInitialYear;
		protected bool _pricePaidCached;

		/// <summary>
		/// vector of outputs
		/// </summary>
		protected List< IOutput > _outputs = new List< IOutput >();
		protected Dictionary< string, int > _ghgNameMap = new Dictionary<string, int>(); // Map of ghg name
		protected List< Emission > _ghgs = new List< Emission >(); // List of ghgs

		protected List< IInput > _leafInputs = new List< IInput >();

		protected INestedInput _nestedInputRoot;

		// Technology expenditures used for dynamic demographics
		protected PeriodVector<Expenditure> _expenditures = new PeriodVector< Expenditure >();

		// info object associated with this technology and its market
		protected Info _techInfo;

		// sequestration device
		private ICaptureComponent _sequestrationDevice;


		protected Marketplace _marketplace;

		/// <summary>
		/// Fills every period slot so that Accept never finds an empty expenditure.
		/// </summary>
		protected BaseTechnology() {		
			for ( int per = 0; per < _expenditures.Length; ++per ) {
				_expenditures[ per ] = new Expenditure();
			}
		}

		public string Name { get { return _name; } }

		public abstract string XmlName { get; }

		public virtual void ParseXml( System.Xml.XmlNode aNode )
		{
			// name is an attribute of this node
			_name = XmlHelper.GetAttr<string>( aNode, "name" );
			_year = XmlHelper.GetAttr<int>( aNode, "year" );

			foreach( XmlNode curr in aNode.ChildNodes )
			{
				if ( Xcam.Emissions.Emission.IsGhgNode(curr.Name) )
				{
					XmlHelper.ParseContainerNode( curr, _ghgs, Emission.Create(curr.Name), "name" );
					if ( !_ghgNameMap.ContainsKey( curr.Name ) ) {
						_ghgNameMap.Add( curr.Name, _ghgs.Count - 1 );
					}
				}
				else if (curr.Name == "share-weight")
				{
					_shareWeight = XmlHelper.GetValue<double>( curr );
				}
				else if (curr.Name == NodeInput.XmlNameStatic)
				{
					NodeInput nestedInput = _nestedInputRoot as NodeInput;
					// A repeated nodeInput node is parsed into the existing root, and only the
					// first one sets that root.
					XmlHelper.ParseSingleNode( curr, ref nestedInput, "name" );
					if (_nestedInputRoot == null) {
						_nestedInputRoot = nestedInput;
					}
				}
				else if(!ParseDerivedClassXml(curr))
				{
					XmlHelper.ProcessUnknownNode( this, curr.Name );
				}
			}
		}	

		protected abstract bool ParseDerivedClassXml( System.Xml.XmlNode node );

		internal abstract void PostCalc( string regionName, string sectorName, int period );

		/// <summary>
		/// Initialization that occurs within the period loop as well as within the global technology loop.
		/// </summary>
		/// <param name="regionName">The region name</param>
		/// <param name="sectorName">The parent sector name</param>
		/// <param name="subsectorName">The parent subsector name</param>
		/// <param name="marketplace">The marketplace info object.</param>
		internal virtual void CompleteInit(
			string regionName,
			string sectorName,
			string subsectorName,
			Marketplace marketplace)
		{
			_marketplace = marketplace; 
			Modeltime modeltime = Modeltime.Instance;
			int year = System.Math.Max( modeltime.StartYear, _year );
			_techInfo = new Info( null, _name );

			if (_nestedInputRoot != null)
			{
				_nestedInputRoot.CompleteInit( regionName, sectorName, subsectorName, _name, _techInfo, marketplace);
			}

			// If the co2 emissions not read, add a placeholder, as co2 are calculated using fuel inputs
			if ( _ghgNameMap.ContainsKey( CO2Emission.XmlNameStatic ) == false ) {
				_ghgs.Add( new CO2Emission() );
				_ghgNameMap.Add( "CO2", _ghgs.Count - 1 );
			}

			// complete the initialization of each ghg
			foreach( Emission ghg in _ghgs )
			{
				ghg.CompleteInit( regionName, sectorName, _techInfo, marketplace );
			}

			// If not specified, create the default output of the supply sector itself, i.e. unit output
			// determined by whatever are SGM calibrations at the time.
			if ( _outputs.Count == 0 ) {
				_outputs.Insert( 0, new SGMOutput( sectorName ) );
			}
			
			foreach ( IOutput output in _outputs ) {
				output.CompleteInit(sectorName, regionName, null, true, marketplace);
			}
		}

		internal bool IsInitialYear { get { return _isInitialYear; } }
	
		public int Year { get { return _year; } internal set { _year = value; } }

		/// <summary>
		/// Copies this technology for a new vintage. Outputs, gases and the nested inputs are
		/// copied, and expenditures start empty, so the copy shares no per-period results.
		/// </summary>
		public virtual BaseTechnology Clone()
		{
			BaseTechnology clone = MemberwiseClone() as BaseTechnology;
			clone._outputs = new List<IOutput>();
			foreach( IOutput output in _outputs ) {
				clone._outputs.Add( output.Clone() );
			}
			clone._ghgs = new List<Emission>();
			foreach( Emission ghg in _ghgs ) {
				clone._ghgs.Add( ghg.Clone() );
			}
			clone._ghgNameMap = new Dictionary<string, int>( _ghgNameMap );
			if( _nestedInputRoot != null ) {
				clone._nestedInputRoot = _nestedInputRoot.Clone() as INestedInput;
			}
			clone._leafInputs = new List<IInput>();
			clone._expenditures = new PeriodVector<Expenditure>();
			for ( int per = 0; per < clone._expenditures.Length; ++per ) {
				clone._expenditures[ per ] = new Expenditure();
			}
			if( _sequestrationDevice != null ) {
				clone._sequestrationDevice = _sequestrationDevice.Clone();
			}
			return clone;
		}

		/// <summary>
		/// The physical amount of the primary output, the first output.
		/// </summary>
		public virtual double GetOutput( int period )
		{
			return _outputs[ 0 ].GetPhysicalOutput( period );
		}

		/// <summary>
		/// Drops the nested inputs that were read in with neither a coefficient nor a base-year
		/// currency demand: they can never be demanded.
		/// </summary>
		internal void RemoveEmptyInputs()
		{
			if( NestedInputRoot != null ) {
				RemoveEmptyInputs( NestedInputRoot );
			}
			_leafInputs.RemoveAll( IsEmptyInput );
		}

		void RemoveEmptyInputs( NodeInput node )
		{
			node.NestedInputs.RemoveAll( input => !( input is NodeInput ) && IsEmptyInput( input ) );
			foreach( INestedInput input in node.NestedInputs ) {
				if( input is NodeInput ) {
					RemoveEmptyInputs( input as NodeInput );
				}
			}
		}

		static bool IsEmptyInput( IInput input )
		{
			return input.GetCoefficient( 0 ) == 0 && input.GetCurrencyDemand( 0 ) == 0;
		}

        /// <summary>
        /// Virtual method checks whether this is a new investment. Overrided to true in Technology
        /// </summary>
        /// <param name="period">model period</param>
        /// <returns>true when technology is a new investment</returns>
		protected virtual bool IsNewInvestment( int period ) { return false; }

        /// <summary>
        /// Virtual method checks whether this is a trade technology. Overrided to true in TradeTechnology
        /// </summary>
        /// <returns>true when technology is a trade technology</returns>
		protected virtual bool IsTrade { get { return false; } }

        /// <summary>
        /// Do any initializations.
        /// </summary>
        /// <param name="moreSectorInfo">Supplemental information for this sector.</param>
        /// <param name="regionName">The name of the containing region.</param>
        /// <param name="sectorName">The name of the containing sector.</param>
        /// <param name="nationalAccount">The national account information from this technology's region.</param>
        /// <param name="demographic">The Demographic object for this region.</param>
        /// <param name="capitalStock">The amount of this capital stock accounted for in the capital market.</param>
        /// <param name="period">The period to initialize this technology in.</param>
		internal virtual void InitCalc(
			MoreSectorInfo moreSectorInfo,
			string regionName,
			string sectorName,
			NationalAccount nationalAccount,
			Demographic demographic,
			double capitalStock,
			int period) {

			foreach ( Emission gas in _ghgs ) {
				gas.InitCalc( regionName, null, period );
			}

            for ( int outputNumber = 0; outputNumber < _outputs.Count; ++outputNumber ) {
                _outputs[ outputNumber ].InitCalc( regionName, sectorName, period );
            }
			// Clears the cache so that CalcPricePaid runs again in each period.
			_pricePaidCached = false;
        }

        /// <summary>
        /// Calculate the average input costs for this technology. Used only in years prior to start year, when calibrated.
        /// </summary>
        /// <param name="moreSectorInfo">Supplemental information for this sector.</param>
        /// <param name="regionName">The name of the containing region.</param>
        /// <param name="sectorName">The name of the containing sector.</param>
        /// <param name="period">The period to initialize this technology in.</param>
        /// <param name="lifetimeYears">The lifetime of this technology in years.</param>
		internal void CalcPricePaid(
			MoreSectorInfo moreSectorInfo,
			string regionName,
			string sectorName,
			int period,
			int lifetimeYears
			) {
			// The price paid is computed once until InitCalc clears the flag.
			if ( _pricePaidCached ) {
				return; // in EPPA, this can be checked without _pricePaidCached, but in MiniCAM, this is past-bases technologies
						// and should only be calculated once
			}

			_pricePaidCached = true;

			foreach ( IInput input in _leafInputs ) {
                // Capture is left out of the price paid in period 0.
                ICaptureComponent component = period > 0 ? _sequestrationDevice : null;
				input.CalcPricePaid( regionName, sectorName, moreSectorInfo, _ghgs, component, lifetimeYears, period );
			}
        }

        /// <summary>
        /// Accepts a visitor.
        /// </summary>
        /// <param name="visitor">The visitor to accept.</param>
        /// <param name="period">The period to accept the visitor in.</param>
        public virtual void Accept(IVisitor visitor, int period)
        {
            visitor.StartVisitBaseTechnology(this, period);
			// The nested input root is dereferenced without a check, so it must exist before a
			// visitor is accepted.
			_nestedInputRoot.Accept(visitor, period);
			// A period of -1 visits the expenditures of every period.
			if ( period == -1 ) {
				for ( int i = 0; i < _expenditures.Length; i++ ) {
					_expenditures[ i ].Accept( visitor, i );
				}
			}
			else {
				_expenditures[ period ].Accept( visitor, period );
			}

			foreach ( IOutput output in _outputs ) {
				output.Accept( visitor, period );
			}

            foreach ( Emission ghgContent in _ghgs ) {
                ghgContent.Accept( visitor, period );
            }
			visitor.EndVisitBaseTechnology(this, period);
		}

		/// <summary>
		/// Assumes that the first nested input under the root is a BuildingNodeInput. Otherwise
		/// this returns null.
		/// </summary>
		public BuildingNodeInput BuildingNodeInput { get { return NestedInputRoot.NestedInputs[0] as BuildingNodeInput; } }

        /// <summary>
        /// Returns the root nested input.
        /// </summary>
        public NodeInput NestedInputRoot { get { return _nestedInputRoot as NodeInput; } }

        /// <summary>
        /// Returns the <see cref="BuildingServiceInput"/> with the specified name.
        /// </summary>
        /// <param name="name">The name of the <see cref="BuildingServiceInput"/> to retrieve.</param>
        /// <returns>
        /// The <see cref="BuildingServiceInput"/> with the specified name; 
        /// <c>null</c> if not found.
        /// </returns>
        public BuildingServiceInput GetBuildingServiceInput(string name) {
            // The cast in the foreach throws if any nested input is not a BuildingServiceInput.
            foreach (BuildingServiceInput input in BuildingNodeInput.NestedInputs) {
                if (input.Name == name) {
                    return input;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a user-readable string representation of this technology.
        /// </summary>
        /// <returns>A user-readable string representation of this technology.</returns>
        public override string ToString() {
            return GetType().Name + ":" + _name;
        }
	}
}
