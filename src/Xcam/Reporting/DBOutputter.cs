/*
 * Writes the results a model run gathered as indented XML, one element per visited model object.
 * The traversal calls a Start method on entering an object and the matching End method on leaving
 * it, so elements nest as the objects do. Fields carry context from outer objects to inner ones:
 * the active region, sector, technology, GDP and the price, output and input units. Input, output
 * and emission elements are opened lazily, only when a first non-zero value appears, and a shared
 * flag tells the End method whether to close one. Finish must be called last so that the writer is
 * flushed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using Common;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Technologies;

using Xcam.Functions;
using Xcam.Resources;
using Xcam.Sectors;
using Xcam.Utils;
using Xcam.CarbonModels;
using Xcam.Emissions;
using Xcam.Demographics;
using Xcam.Climates;
using Xcam.LandAllocators;
using Xcam.Consumers;


namespace Xcam.Reporting
{
	/// <summary>
	/// Writes out all data which is gathered during the Xcam run.  This class is a visitor
	/// for the Visitor Pattern where all model objects that collect and/or generate data
	/// expose this visitor interface.
	/// </summary>
	/// <remarks>
	/// For an explanation of the Visitor Pattern, see "Design Patterns", by Gamma, et. al.
	/// </remarks>
	class DBOutputter : DefaultVisitor
	{
	    /// <summary>
	    /// Only used as the period for the market info lookup that supplies the units of energy
	    /// inputs in StartVisitInput.
	    /// </summary>
	    private const int _startPeriod = 0; // Period to use for Variables that start at the beginning of the model
	    /// <summary>
	    /// Every element goes through this one writer, so each Start method that opens an element
	    /// relies on its End method to close it and keep the nesting balanced.
	    /// </summary>
	    private XmlTextWriter _writer;
	    /// <summary>
	    /// Set while a MiniCAM region is open and passed to the sector and subsector price calls;
	    /// the region asserts catch a second region opening before the first is closed.
	    /// </summary>
	    private GDP _gdp;
	    /// <summary>
	    /// Counts how many subsector elements are open; StartVisitSubsector reads and increments
	    /// it, and EndVisitSubsector decrements it.
	    /// </summary>
	    private int _subsectorDepth;
	    /// <summary>
	    /// Holds the technology being visited between StartVisitTechnology and EndVisitTechnology;
	    /// while it is null, IsTechnologyOperating reports every period as operating and no
	    /// sequestered emissions are read.
	    /// </summary>
	    private Technology _technology;
	    /// <summary>
	    /// Name of the last market visited, compared in StartVisitMarket to tell when the cached
	    /// units belong to a different market.
	    /// </summary>
	    private string _market;
	    /// <summary>
	    /// The three unit fields are shared by nested objects: a resource or sector sets them, and
	    /// its subresources, grades, subsectors, technologies and inputs read them for their unit
	    /// attributes.
	    /// </summary>
	    private string _priceUnit;
	    private string _outputUnit;
	    private string _inputUnit;
	    /// <summary>
	    /// Set by StartVisitRegion and cleared only by EndVisitRegionMiniCAM; it is passed as the
	    /// region to the production, price and unit lookups.
	    /// </summary>
	    private string _region;     // active region
        /// <summary>
        /// Compared with an output's name in StartVisitOutput to decide whether the sector's output
        /// unit applies.
        /// </summary>
        private string _sector;     // active sector
        /// <summary>
        /// True while an input, output or GHG element opened by CheckWriteStartElement is still
        /// waiting for its end tag; only one such element can be open at a time.
        /// </summary>
        private bool _needCloseTag = false;
	    /// <summary>
	    /// Reset to zero in every period when a technology visit ends and read only for CO2, so its
	    /// non-zero values appear only as indirect-emissions elements.
	    /// </summary>
	    private PeriodVector<double> _indirectEmissions = new PeriodVector<double>(); // indexed by period
        /// <summary>
        /// An empty name means output goes to memory, and it also decides whether Finish closes the
        /// writer.
        /// </summary>
        private string _fileName;

	    /// <summary>
	    /// Used only to look up market info for the output unit of energy inputs.
	    /// </summary>
	    private Marketplace _marketplace;

	    /// <summary>
	    /// G6 keeps six significant digits: 1234567.89 is written as 1.23457E+06 and 0.000123456789
	    /// as 0.000123457.
	    /// </summary>
	    private const string _numericFormat = "G6";

	    /// <summary>
	    /// The writer is created here, so one instance produces one document and can't be reused
	    /// after Finish.
	    /// </summary>
	    public DBOutputter( string fileName, Marketplace marketplace )
	    {
            _fileName = fileName;
            _marketplace = marketplace;
	        // A null or empty name sends the XML to an in-memory stream instead of a file; the
	        // XmlWriter property lets a caller replace that writer.
	        if ( string.IsNullOrEmpty( fileName ) )
	        {
	            var stream = new MemoryStream();
	            // A null encoding makes XmlTextWriter write UTF-8 and leave the encoding out of
	            // the XML declaration.
	            _writer = new XmlTextWriter( stream, null );
	        }
	        else
	        {
                // This constructor creates the file, or truncates and overwrites it if it already
                // exists.
                _writer = new XmlTextWriter( fileName, null );
	        }         
	        // Indented formatting places each child element on its own indented line, which keeps
	        // the output readable by eye.
	        _writer.Formatting = Formatting.Indented;
	    }

	    /// <summary>
	    /// Set on an outputter made without a file name, it writes into an open writer that Finish
	    /// flushes but does not close.
	    /// </summary>
	    public XmlTextWriter XmlWriter { get { return _writer; } set { _writer = value; } }

	    /// <summary>
	    /// Call once, after the End method of the outermost object, so that every element has been
	    /// closed.
	    /// </summary>
	    public override void Finish()
	    {
            _writer.Flush();
            // A writer over a named file is closed, which releases the file; the in-memory writer
            // is only flushed and stays open.
            if(!string.IsNullOrEmpty(_fileName)) _writer.Close();
	    }

	    public override void StartVisitScenario( ScenarioBase scenario, int period )
	    {
	        // The scenario element is the root of the document and stays open until
	        // EndVisitScenario.
	        XmlHelper.StartWriteElementWithAttribute( _writer, ScenarioBase.XmlNameStatic, "name", scenario.Name );
	        
	        const string modelVersion = "0.1";
	        // Written as the first child of the scenario element, before any world or region
	        // content.
	        _writer.WriteElementString( "model-version", modelVersion );
	    }

	    public override void EndVisitScenario( ScenarioBase scenario, int period )
	    {
            // Closes the scenario element; this must be the last element closed before Finish.
            _writer.WriteEndElement();
	    }

	    public override void StartVisitWorld( World world, int period )
	    {
	        _writer.WriteStartElement( World.XmlNameStatic );
	    }

        public override void EndVisitWorld( World world, int period )
	    {
            _writer.WriteEndElement();
	    }

	    /// <summary>
	    /// Opens no element; it only records the region name for the lookups done inside it, and
	    /// EndVisitRegionMiniCAM writes the region element.
	    /// </summary>
	    public override void StartVisitRegion( Region region, int period )
	    {
            // Asserts that the previous region was cleared, which only EndVisitRegionMiniCAM does,
            // so the region visits must not overlap.
            Util.Assert(String.IsNullOrEmpty(_region));
            _region = region.Name;
        }

        /// <summary>
        /// Leaves the region name alone, since EndVisitRegionMiniCAM clears it together with the
        /// GDP.
        /// </summary>
        public override void EndVisitRegion( Region region, int period )
	    {            
	    }

	    /// <summary>
	    /// Opens the region element, with the region name and the MiniCAM region type as
	    /// attributes, and captures the region's GDP for the price calls made inside it.
	    /// </summary>
	    public override void StartVisitRegionMiniCAM( RegionXcam region, int period )
	    {
            Util.Assert(_gdp == null);
	        _gdp = region.GDP;
            var attrs = new Dictionary<string, string>
                            {
                                { "name", region.Name },
                                { "type", RegionXcam.XmlNameStatic }
                            };
            XmlHelper.StartWriteElementWithAttributes( _writer, RegionXcam.XmlNameStatic, attrs );
	    }

	    /// <summary>
	    /// Clears both pieces of region context before closing the element, so the asserts in the
	    /// next region's Start methods pass.
	    /// </summary>
	    public override void EndVisitRegionMiniCAM( RegionXcam region, int period )
	    {
	        Util.Assert(!String.IsNullOrEmpty(_region));
            Util.Assert(_gdp != null);
            _region = null;
            _gdp = null;
            _writer.WriteEndElement();
	    }

	    public override void StartVisitRegionCGE( RegionCGE region, int period )
	    {
            // not implemented
	    }

	    public override void EndVisitRegionCGE( RegionCGE region, int period )
	    {
            // not implemented 
	    }



	    /// <summary>
	    /// The resource's units are stored in fields so that its subresources and grades, visited
	    /// inside it, can label their values.
	    /// </summary>
	    public override void StartVisitResource( Resource resource, int period )
	    {
            var attrs = new Dictionary<string, string>
                            {
                                { "name", resource.Name },
                                { "type", "resource" }
                            };
            XmlHelper.StartWriteElementWithAttributes( _writer, resource.XmlName, attrs );
	        _priceUnit = resource.PriceUnit;
	        _outputUnit = resource.OutputUnit;
            // A period of -1 means the whole horizon: with MaxPeriod of 10, endPeriod is 9 and
            // periods 0 to 9 are written; any other value writes periods 0 up to that period.
            int endPeriod = period == -1 ? Modeltime.Instance.MaxPeriod-1 : period;
	        for ( int per = 0; per <= endPeriod; ++per )
	        {
                // Production is read for the active region, so StartVisitRegion must have run
                // before this method.
                WriteItem("output", _outputUnit, resource.GetAnnualProd(_region, per), per);
	        }

            // Keywords are written only when the map has entries, as one keyword element whose
            // attributes are the map's pairs.
            if (resource.KeywordMap.Count > 0)
                XmlHelper.WriteElementWithAttributes(_writer, "keyword", resource.KeywordMap);
	    }

        /// <summary>
        /// Clears the units after closing the element so that later objects can't pick up this
        /// resource's units.
        /// </summary>
        public override void EndVisitResource(Resource resource, int period)
	    {
            _writer.WriteEndElement();
	        _priceUnit = null;
	        _outputUnit = null;
	    }

	    /// <summary>
	    /// Uses the output unit of the enclosing resource, so it relies on StartVisitResource
	    /// having run first.
	    /// </summary>
	    public override void StartVisitSubResource( SubResource subResource, int period )
        {
            var attrs = new Dictionary<string, string>
                            {
                                { "name", subResource.Name },
                                { "type", "subresource" }
                            };
            XmlHelper.StartWriteElementWithAttributes( _writer, subResource.XmlName, attrs );
            
            int endPeriod = period == -1 ? Modeltime.Instance.MaxPeriod-1 : period;
            for( int per = 0; per <= endPeriod; ++per )
            {
				// Annual and cumulative production are interleaved period by period, unlike the
				// grouped series in StartVisitGrade and StartVisitGDP.
				WriteItem("production", _outputUnit, subResource.GetAnnualProd(per), per);
				WriteItem("cumulative-production", _outputUnit, subResource.GetCumulProd(per), per);
            }
        }

        public override void EndVisitSubResource( SubResource subResource, int period )
	    {
            _writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the same series as a plain subresource plus the maximum annual subresource, all
        /// three in one pass per period.
        /// </summary>
        public override void StartVisitSubRenewableResource( SubRenewableResource subResource, int period )
        {
            var attrs = new Dictionary<string, string>
                            {
                                { "name", subResource.Name },
                                { "type", "subresource" }
                            };
            XmlHelper.StartWriteElementWithAttributes(_writer, subResource.XmlName, attrs);

            int endPeriod = period == -1 ? Modeltime.Instance.MaxPeriod-1 : period;
            for (int per = 0; per <= endPeriod; ++per)
            {
				WriteItem("max-annual-subresource", _outputUnit, subResource.GetMaxAnnualSubResource(per), per);
				WriteItem("production", _outputUnit, subResource.GetAnnualProd(per), per);
				WriteItem("cumulative-production", _outputUnit, subResource.GetCumulProd(per), per);
            }
        }

        public override void EndVisitSubRenewableResource( SubRenewableResource subResource, int period)
        {
            _writer.WriteEndElement();
        }

	    /// <summary>
	    /// Writes all cost items before any available items, so each kind forms a contiguous block
	    /// inside the grade element.
	    /// </summary>
	    public override void StartVisitGrade( Grade grade, int period )
	    {                     
            XmlHelper.StartWriteElementWithAttribute(_writer, Grade.XmlNameStatic, "name", grade.Name);
            int endPeriod = period == -1 ? Modeltime.Instance.MaxPeriod-1 : period;
            for (int per = 0; per <= endPeriod; per++)
            {
                // The cost is labelled with the price unit of the enclosing resource.
                WriteItem("cost", _priceUnit, grade.GetCost(per), per);    
            }

            for( int per = 0; per <= endPeriod; ++per )
            {
                // Available is a single value for the grade, repeated once for each period so that
                // every year has an entry.
                WriteItem("available", _outputUnit, grade.Available, per);
            }
	    }

	    public override void EndVisitGrade( Grade grade, int period )
	    {
            _writer.WriteEndElement();
	    }

	    /// <summary>
	    /// The sector's units and name are stored before anything is written, because the
	    /// subsectors, technologies, inputs and outputs inside it read them.
	    /// </summary>
	    public override void StartVisitSector( Sector sector, int period )
	    {
            _sector = sector.Name;
	        _priceUnit = sector.PriceUnit;
	        _outputUnit = sector.OutputUnit;
	        _inputUnit = sector.InputUnit;
            
            var attrs = new Dictionary<string, string>
                            {
                                { "name", sector.Name },
                                { "type", "sector" }
                            };
            XmlHelper.StartWriteElementWithAttributes( _writer, sector.XmlName, attrs );
            
            int endPeriod = period == -1 ? Modeltime.Instance.MaxPeriod-1 : period;
            for( int per = 0; per <= endPeriod; ++per )
            {
                // The price depends on the region GDP captured by StartVisitRegionMiniCAM.
                double cost = sector.GetPrice( _gdp, per );
                // A cost that fails Util.IsValidNumber is skipped for that period, so the sector
                // may have gaps in its cost series.
                if( Util.IsValidNumber( cost ) )
                {
                    WriteItem("cost", _priceUnit, cost, per);
                }
            }

            // Write the keywords
            if (sector.KeywordMap.Count > 0)
            {
                // An explicit keyword map takes precedence; a keyword derived from the sector name
                // is written only when the map is empty and that keyword is not empty.
                XmlHelper.WriteElementWithAttributes(_writer, "keyword", sector.KeywordMap);
            }
            else
            {
                string genericKeyword = sector.GetKeywordFromSectorName();
                if (!string.IsNullOrEmpty(genericKeyword))
                    XmlHelper.WriteElementWithAttribute(_writer, "keyword", "generic", genericKeyword);
            }
	    }

	    /// <summary>
	    /// Clears the sector name and all three units after closing the element, so they can't leak
	    /// into the next sector.
	    /// </summary>
	    public override void EndVisitSector( Sector sector, int period )
	    {
            _writer.WriteEndElement();
	        _sector = null;
	        _priceUnit = null;
	        _outputUnit = null;
	        _inputUnit = null;
	    }

	    public override void StartVisitSubsector( Subsector subsector, int period )
        {
            var attrs = new Dictionary<string, string>
                            {
                                { "name", subsector.Name },
                                { "type", Subsector.XmlNameStatic }
                            };

            // The post-increment records the depth before this subsector: a top-level subsector
            // gets 0 and no attribute, and a subsector nested one level inside it gets depth 1.
            int depth = _subsectorDepth++;
            if( depth > 0 )
            {
                attrs.Add( "depth", depth.ToString() );
            }
            
            XmlHelper.StartWriteElementWithAttributes(_writer, subsector.XmlName, attrs);

            int endPeriod = period == -1 ? Modeltime.Instance.MaxPeriod-1 : period;
            for( int per = 0; per <= endPeriod; ++per )
            {
                // The share weight is written for every period, while the share is written only
                // when it is not within 1e-10 of zero.
                WriteItem("share-weight", "none", subsector.GetShareWeight(per), per);

                double share = subsector.Shares[ per ];
                if( !Util.IsEqual( share, 0, 1e-10 ) )
                {
                    WriteItem("share", "none", share, per);
                }
            }
            // Costs form a second block after the share data and are skipped when they are exactly
            // zero or fail the validity check.
            for( int per = 0; per <= endPeriod; ++per )
            {
                double cost = subsector.GetPrice( _gdp, per );
                if( cost != 0 && Util.IsValidNumber( cost ) )
                {
                    WriteItem("cost", _priceUnit, cost, per);
                }
            }
	    }

	    public override void EndVisitSubsector( Subsector subsector, int aPeriod )
	    {
	        // Decrementing here balances the increment in StartVisitSubsector; a Start without its
	        // End would leave every later subsector one level too deep.
	        _subsectorDepth--;
            _writer.WriteEndElement();
	    }

	    /// <summary>
	    /// A nesting subsector is written the same way as a plain subsector, and the shared depth
	    /// counter records how deeply they nest.
	    /// </summary>
	    public override void StartVisitNestingSubsector( NestingSubsector aSubsector, int aPeriod )
	    {
	        StartVisitSubsector( aSubsector, aPeriod );
	    }

	    public override void EndVisitNestingSubsector( NestingSubsector aSubsector, int aPeriod )
	    {
            EndVisitSubsector( aSubsector, aPeriod );
	    }

	    /// <summary>
	    /// Opens no element of its own, so speed and time-value multiplier items go into whichever
	    /// element is open when it is called.
	    /// </summary>
	    public override void StartVisitTranSubsector( TranSubsector tranSubsector, int period )
        {
            int endPeriod = period == -1 ? Modeltime.Instance.MaxPeriod-1 : period;
            for (int per = 0; per <= endPeriod; ++per)
            {
                // Speeds and multipliers within 1e-10 of zero are skipped period by period.
                double speed = (double) tranSubsector.Speed[per];
                if (!Util.IsEqual(speed, 0, 1e-10))
                {
					WriteItem("speed", "km/hr", speed, per);
                }

                double timeValueMult = (double) tranSubsector.TimeValueMult[per];
                if (!Util.IsEqual(timeValueMult, 0, 1e-10))
                {
					WriteItem("time-value-multiplier", "N/A", timeValueMult, per);
                }
			}
        }

	    public override void EndVisitTranSubsector( TranSubsector aTranSubsector, int aPeriod )
	    {
	        // do nothing
	    }

	    /// <summary>
	    /// Writes the final demand's service demand for each period in the sector's output unit.
	    /// </summary>
	    public override void StartVisitEnergyFinalDemand( EnergyFinalDemand finalDemand, int period )
        {
            var attrs = new Dictionary<string, string>
                            {
                                { "name", finalDemand.Name },
                                { "type", "final-demand" }
                            };
            XmlHelper.StartWriteElementWithAttributes(_writer, EnergyFinalDemand.XmlNameStatic, attrs);
            
            int endPeriod = period == -1 ? Modeltime.Instance.MaxPeriod-1 : period;
            for( int per = 0; per <= endPeriod; ++per )
            {
                WriteItem("service", _outputUnit, finalDemand.ServiceDemands[ per ], per);
            }
        }

        public override void EndVisitEnergyFinalDemand( EnergyFinalDemand energyFinalDemand, int period )
	    {
            _writer.WriteEndElement();
        }

	    public override void StartVisitBaseTechnology( BaseTechnology baseTechnology, int period )
	    {
            // do nothing
	    }        

        public override void EndVisitBaseTechnology( BaseTechnology baseTechnology, int period )
	    {
            // do nothing
	    }

        /// <summary>
        /// Stores the technology so that the inputs, outputs and GHGs visited inside it can check
        /// which periods it operates in.
        /// </summary>
        public override void StartVisitTechnology( Technology technology, int period )
        {
            _technology = technology;
            var attrs = new Dictionary<string, string>
                            {
                                { "year", technology.Year.ToString() },
                                { "name", technology.Name },
                                { "type", DefaultTechnology.XmlNameStatic }
                            };
            XmlHelper.StartWriteElementWithAttributes(_writer, technology.XmlName, attrs);

            // Share weight and share are written only when non-zero, and the share is tagged with
            // the technology's year.
            if( (double) technology.ShareWeight != 0d )
            {
                _writer.WriteElementString("share-weight", technology.ShareWeight.ToString(_numericFormat));
            }
            if (technology.ShareInSubsector != 0d)
            {
                XmlHelper.WriteElementWithAttribute(_writer, "share", "year", technology.Year.ToString(),
                    technology.ShareInSubsector.ToString(_numericFormat));
            }
            XmlHelper.WriteElementCheckDefault(_writer, "capacity-factor", technology.CapacityFactor, 1);

            // Walks periods 0 up to the visited period and writes a cost only for periods where
            // the technology has a production state marked as a new investment; with a period of
            // -1 the loop doesn't run.
            for( int curr = 0; curr <= period; curr++ )
            {
                IProductionState prodState = _technology.ProductionState[ curr ];
                if( prodState != null && prodState.IsNewInvestment )
                {
                    double cost = technology.GetCost( curr );
                    if( cost != 0.0 )
                    {
                        // The attribute dictionary is emptied and reused, so the cost carries only
                        // a unit and the technology's year, not the name and type.
                        attrs.Clear();
                        attrs[ "unit" ] = _priceUnit;
                        attrs[ "year" ] = technology.Year.ToString();
                        XmlHelper.WriteElementWithAttributes(_writer, "cost", attrs, cost.ToString(_numericFormat));
                    }
                }
            }
        }

        public override void EndVisitTechnology( Technology technology, int period )
        {
			// Clearing the technology makes later input, output and GHG visits outside a
			// technology report every period.
			_technology = null;
            // Zeroing every period keeps one technology's indirect emissions from being reported
            // by the next.
            _indirectEmissions.Assign( 0 );

            // Keywords are written before the end tag so that they end up inside the technology
            // element.
            if (technology.KeywordMap.Count > 0)
            {
                XmlHelper.WriteElementWithAttributes(_writer, "keyword", technology.KeywordMap);
            }

            _writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one load-factor element; it opens nothing, so EndVisitTranTechnology has nothing
        /// to close.
        /// </summary>
        public override void StartVisitTranTechnology( TranTechnology tranTechnology, int period )
        {
            double loadFactor = tranTechnology.LoadFactor;
            XmlHelper.WriteElementWithAttribute(_writer, "load-factor", "unit", "load/veh",
                loadFactor.ToString(_numericFormat)); 
        }

        public override void EndVisitTranTechnology( TranTechnology tranTechnology, int period )
	    {
            // do nothing
	    }

        /// <summary>
        /// Writes the shared input values first, then the keywords; the keyword element goes inside
        /// the input element only if a non-zero value opened it.
        /// </summary>
        public override void StartVisitMiniCAMInput( XcamInput input, int period )
        {
            StartVisitInput( input, period );
            if (input.KeywordMap.Count > 0)
            {
                XmlHelper.WriteElementWithAttributes(_writer, "keyword", input.KeywordMap);
            }
        }

        public override void EndVisitMiniCAMInput( XcamInput input, int period )	
        {
            EndVisitInput( input, period );
        }

        /// <summary>
        /// Emits up to five kinds of values per period, each only when it is not within 1e-10 of
        /// zero; the input element is opened by the first of them and closed by EndVisitInput.
        /// </summary>
        public override void StartVisitInput( IInput input, int period )
        {
            var attrs = new Dictionary<string, string>();

            // Every period up to endPeriod is considered, but with a specific period the periods
            // in which the technology is not operating are skipped.
            int endPeriod = period == -1 ? Modeltime.Instance.MaxPeriod-1 : period;
            for( int per = 0; per <= endPeriod; ++per )
            {
                // Only record _inputs if the Technology operated in that year.
                if( period != -1 && !IsTechnologyOperating( per ) )
                {
                    continue;
                }
                // The dictionary is reused across periods and items, so each branch sets the unit
                // it needs before writing.
                attrs["unit"] = "";
                var year = Modeltime.Instance.PeriodToYear(per);
                attrs["vintage"] = year.ToString();
                double value;
                // Price paid is reported only for inputs without the Energy flag.
                if( !input.HasTypeFlag( InputType.Energy ) )
                {
                    value = input.GetPricePaid( _region, per );
                    if( !Util.IsEqual( value, 0, 1e-10 ) )
                    {
                        CheckWriteStartElement( input.XmlReportingName, input.Name, "input" );
                        attrs["unit"] = _priceUnit;
                        XmlHelper.WriteElementWithAttributes(_writer, "price-paid", attrs, value.ToString(_numericFormat));
                    }
                }
                value = input.GetPhysicalDemand( per );
                if( !Util.IsEqual( value, 0, 1e-10 ) )
                {
                    CheckWriteStartElement( input.XmlReportingName, input.Name, "input" );
                    attrs["unit"] = "";
                    // Energy inputs take their unit from the output-unit entry of the input's
                    // market info at the start period; other inputs, or an empty entry, fall back
                    // to the sector's input unit.
                    if( input.HasTypeFlag( InputType.Energy ) )
                    {
                        // use output units from info object
                        Info info = _marketplace.GetMarketInfo( input.Name, _region, _startPeriod, false );
                        if( info != null )
                        {
                            attrs["unit"] = info.GetString( "output-unit", false );
                        }
                    }
                    if( attrs["unit"] == "" )
                    {
                        attrs["unit"] = _inputUnit;
                    }
                    XmlHelper.WriteElementWithAttributes(_writer, "demand-physical", attrs, value.ToString(_numericFormat));
                }

                value = input.GetCurrencyDemand( per );
                if( !Util.IsEqual( value, 0, 1e-10 ) )
                {
                    CheckWriteStartElement( input.XmlReportingName, input.Name, "input" );
                    attrs["unit"] = _priceUnit;
                    XmlHelper.WriteElementWithAttributes(_writer, "demand-currency", attrs, value.ToString(_numericFormat));
                }

                value = input.GetCoefficient( per );
                // The coefficient is written only when the physical demand is also non-zero, so an
                // input with a coefficient but no demand in that period gets no coefficient entry.
                if( !Util.IsEqual( value, 0, 1e-10 ) && 
                    !Util.IsEqual( input.GetPhysicalDemand( per ), 0, 1e-10 ) )
                {
                    // coefficients are dimensionless
                    CheckWriteStartElement( input.XmlReportingName, input.Name, "input" );
                    attrs["unit"] = "unitless";
                    XmlHelper.WriteElementWithAttributes(_writer, "IO-coefficient", attrs, value.ToString(_numericFormat));
                }

                value = input.GetCarbonContent( per );
                if( !Util.IsEqual( value, 0, 1e-10 ) )
                {
                    CheckWriteStartElement( input.XmlReportingName, input.Name, "input" );
                    attrs["unit"] = "MTC";
                    XmlHelper.WriteElementWithAttributes(_writer, "carbon-content", attrs, value.ToString(_numericFormat));
                }
            }
        }

        /// <summary>
        /// Closes the element only if one was opened, so an input whose values were all zero leaves
        /// no element at all.
        /// </summary>
        public override void EndVisitInput( IInput input, int period )
        {
            if( _needCloseTag )
            {
                _writer.WriteEndElement();
                _needCloseTag = false;
            }
        }

        /// <summary>
        /// Writes physical and currency output per period, with the same lazy opening and
        /// technology-operating filter as StartVisitInput.
        /// </summary>
        public override void StartVisitOutput( IOutput output, int period )
        {
            var attrs = new Dictionary<string, string>();
            
            int endPeriod = period == -1 ? Modeltime.Instance.MaxPeriod-1 : period;
            for( int per = 0; per <= endPeriod; ++per )
            {
                // Only record _inputs if the Technology operated in that year.
                if( period != -1 && !IsTechnologyOperating( per ) )
                {
                    continue;
                }

                // An output named after the active sector uses the sector's output unit; any other
                // output asks for its own unit in the active region.
                attrs["unit"] = ( output.Name == _sector) ? _outputUnit : output.GetOutputUnits(_region);
                attrs["vintage"] = Modeltime.Instance.PeriodToYear(per).ToString();

                double value = output.GetPhysicalOutput( per );
                if( !Util.IsEqual( value, 0, 1e-10 ) )
                {
                    CheckWriteStartElement( output.XmlReportingName, output.Name, "output" );
                    XmlHelper.WriteElementWithAttributes(_writer, "physical-output", attrs, value.ToString(_numericFormat));
                }

                value = output.GetCurrencyOutput( per );
                if( !Util.IsEqual( value, 0, 1e-10 ) )
                {
                    CheckWriteStartElement( output.XmlReportingName, output.Name, "output" );
                    XmlHelper.WriteElementWithAttributes(_writer, "currency-output", attrs, value.ToString(_numericFormat));
                }
                
            }
        }

        /// <summary>
        /// Closes the output element only when a non-zero value opened it, then clears the flag for
        /// the next input, output or GHG.
        /// </summary>
        public override void EndVisitOutput(IOutput output, int period)
	    {
            if(_needCloseTag)
            {
                _writer.WriteEndElement();
                _needCloseTag = false;
            }
	    }

        /// <summary>
        /// Writes four scalar values of the technology, each with an empty unit attribute and no
        /// year.
        /// </summary>
        public override void StartVisitAgProductionTechnology( AgProductionTechnology technology, int period )
	    {
            XmlHelper.WriteElementWithAttribute( _writer, "nonLandVariableCost", "unit", "",
			    technology.NonLandVariableCost.ToString(_numericFormat) );
            XmlHelper.WriteElementWithAttribute( _writer, "agProdChange", "unit", "",
			    technology.ProductionChange.ToString(_numericFormat) );
            XmlHelper.WriteElementWithAttribute( _writer, "yield", "unit", "",
			    technology.Yield.ToString(_numericFormat) );
            XmlHelper.WriteElementWithAttribute( _writer, "harvestsPerYear", "unit", "",
			    technology.HarvestPerYear.ToString(_numericFormat) );

	    }

	    public override void EndVisitAgProductionTechnology( AgProductionTechnology technology, int period )
	    {
            // do nothing
	    }

        /// <summary>
        /// Writes the gas's emissions per period, with the same lazy opening and
        /// technology-operating filter as inputs and outputs, plus CO2-only items.
        /// </summary>
        public override void StartVisitGHG( Emission ghg, int period )
        {
            var attrs = new Dictionary<string, string>();
            
            int endPeriod = period == -1 ? Modeltime.Instance.MaxPeriod-1 : period;
            for( int per = 0; per <= endPeriod; ++per )
            {
                // Only record _inputs if the Technology operated in that year.
                if( period != -1 && ! IsTechnologyOperating( per ) )
                {
                    continue;
                }

                attrs["unit"] = ghg.EmissionsUnit;
                attrs["year"] = Modeltime.Instance.PeriodToYear(per).ToString();

                double value = ghg.GetEmission( per );
                if( !Util.IsEqual( value, 0, 1e-10 ) )
                {
                    CheckWriteStartElement( ghg.XmlName, ghg.Name, "GHG" );
                    XmlHelper.WriteElementWithAttributes(_writer, "emissions", attrs, value.ToString(_numericFormat));
                }

                // Sequestered emissions are the sum of the capture component's two amounts for
                // this gas, read with the flag true and then false; with no technology or no
                // capture component the value is 0 and nothing is written.
                double emissionsSequestered = _technology != null && _technology.CaptureComponent != null
                	? _technology.CaptureComponent.GetSequesteredAmount( ghg.Name, true, per ) +
                	  _technology.CaptureComponent.GetSequesteredAmount( ghg.Name, false, per )
                	: 0;
                if( !Util.IsEqual( emissionsSequestered, 0, 1e-10 ) )
                {
                    CheckWriteStartElement( ghg.XmlName, ghg.Name, "GHG" );
                    XmlHelper.WriteElementWithAttributes(_writer, "emissions-sequestered", attrs,
                        emissionsSequestered.ToString(_numericFormat));
                }

                // Write these values out for only CO2
                if( ghg.Name == "CO2" )
                {
                    if( !Util.IsEqual( _indirectEmissions[ per ], 0, 1e-10 ) )
                    {
                        CheckWriteStartElement( ghg.XmlName, ghg.Name, "GHG" );
                        XmlHelper.WriteElementWithAttributes(_writer, "indirect-emissions", attrs,
                            _indirectEmissions[per].ToString(_numericFormat));
                    }
                    // The as-cast assumes that any gas named CO2 is a CO2Emission, since its input
                    // and output emissions are read without a null check.
                    var co2 = ghg as CO2Emission;
                    double inputEmission = co2.GetInputEmission( per );
                    double outputEmission = co2.GetOutputEmission( per );
                    // Input and output emissions are written only when they differ: with input 5
                    // and output 5 neither appears, and with input 5 and output 3 both do.
                    if( !Util.IsEqual( inputEmission, 0, 1e-10 ) && inputEmission != outputEmission )
                    {
                        CheckWriteStartElement( ghg.XmlName, ghg.Name, "GHG" );
                        XmlHelper.WriteElementWithAttributes(_writer, "emissions-input", attrs, inputEmission.ToString(_numericFormat));
                    }
                    if( !Util.IsEqual( outputEmission, 0, 1e-10 ) && inputEmission != outputEmission )
                    {
                        CheckWriteStartElement( ghg.XmlName, ghg.Name, "GHG" );
                        XmlHelper.WriteElementWithAttributes(_writer, "emissions-output", attrs, outputEmission.ToString(_numericFormat));
                    }
                }
            }
        }

        /// <summary>
        /// Opens the element only on the first call since the last close, so the later non-zero
        /// values of the same object are written as children of that one element.
        /// </summary>
        private void CheckWriteStartElement(string name, string attrName, string attrType)
        {
            if(_needCloseTag == false)
            {
                var attrs = new Dictionary<string, string>
                                {
                                    { "name", attrName },
                                    { "type", attrType }
                                };
                XmlHelper.StartWriteElementWithAttributes(_writer, name, attrs);
                // The flag must be reset by the matching End method; if it stayed true, the next
                // object's values would be written into this element.
                _needCloseTag = true;
            }
        }

        public override void EndVisitGHG(Emission ghg, int period)
        {
            if(_needCloseTag)
            {
                _writer.WriteEndElement();
                _needCloseTag = false;
            }
        }

        /// <summary>
        /// The marketplace element wraps all market elements; its End method also clears the market
        /// name and the units that StartVisitMarket cached.
        /// </summary>
        public override void StartVisitMarketplace(Marketplace marketplace, int period)
        {
            _writer.WriteStartElement(Marketplace.XmlNameStatic);
        }

        public override void EndVisitMarketplace(Marketplace marketplace, int period)
        {
            _writer.WriteEndElement();
            _market = null;
            _priceUnit = null;
            _outputUnit = null;
        }

        public override void StartVisitMarket( Market market, int period )
        {
            var attrs = new Dictionary<string, string>
                            {
                                { "year", market.Year.ToString() },
                                { "name", market.Name }
                            };
            XmlHelper.StartWriteElementWithAttributes(_writer, Market.XmlNameStatic, attrs);

            // visitor needs to keep track of units so we can output the values
            _writer.WriteElementString( "MarketGoodOrFuel", market.GoodName );
            _writer.WriteElementString( "MarketRegion", market.RegionName );
            // A new market name discards the cached units, so that one market's units are never
            // applied to another.
            if( _market != market.Name )
            {
                _market = market.Name;
                _priceUnit = null;
                _outputUnit = null;
            }
            // Units are read only from the start-year market; later years of the same market reuse
            // them, so if a market's start year is not visited first its units stay null.
            if( market.Year == Modeltime.Instance.StartYear )
            {
                if( string.IsNullOrEmpty( _priceUnit ) )
                {
                    _priceUnit = market.Info.GetString( "price-unit", false );
                }
                if( string.IsNullOrEmpty( _outputUnit ) )
                {
                    _outputUnit = market.Info.GetString( "output-unit", false );
                }
            }

			// A period of -1 leaves out the year attribute, because the market element already
			// carries its year.
			WriteItem("price", _priceUnit, market.Price, -1);
			WriteItem("demand", _outputUnit, market.RawDemand, -1);
			WriteItem("supply", _outputUnit, market.RawSupply, -1);

			// for now just include the contained regions as well
            foreach( string region in market.ContainedRegions )
            {
                _writer.WriteElementString("ContainedRegion", region);
            }
        }

        public override void EndVisitMarket(Market market, int period)
        {
            _writer.WriteEndElement();
        }

        public override void StartVisitClimateModel(IClimateModel climateModel, int period)
        {
            // not implemented
        }

        public override void EndVisitClimateModel(IClimateModel climateModel, int period)
        {
            // not implemented
        }

        /// <summary>
        /// Opens the demographics element; the population values written inside it are closed by
        /// EndVisitDemographic.
        /// </summary>
        public override void StartVisitDemographic(Demographic demographic, int period)
        {
            _writer.WriteStartElement(Demographic.XmlNameStatic);
        }

        public override void EndVisitDemographic(Demographic demographic, int period)
        {
            _writer.WriteEndElement();
        }

        public override void StartVisitPopulation(Population population, int period)
        {
			// The total is tagged with the visited period's year, or has no year when the period
			// is -1.
			WriteItem("total-population", population.PopulationUnit, population.Total, period);
        }

        public override void EndVisitPopulation(Population population, int period)
        {
            // not implemented
        }

        public override void StartVisitPopulationMiniCAM(PopulationXcam population, int period)
        {
            // Negative periods write nothing here, and EndVisitPopulationMiniCAM makes the same
            // check, so the start and end tags stay paired.
            if (period < 0)
                return;

            XmlHelper.StartWriteElementWithAttribute(_writer,
                PopulationXcam.XmlNameStatic, "year", population.Year.ToString());
        }

        public override void EndVisitPopulationMiniCAM(PopulationXcam population, int period)
        {
            if (period < 0)
                return;

            _writer.WriteEndElement();
        }

        /// <summary>
        /// Writes five series, each as a full block of periods, so all productivity items come
        /// before all GDP items, and so on.
        /// </summary>
        public override void StartVisitGDP(GDP gdp, int period)
        {
            _writer.WriteStartElement(GDP.XmlNameStatic);
            int endPeriod = period == -1 ? Modeltime.Instance.MaxPeriod-1 : period;
            for (int per = 0; per <= endPeriod; per++)
            {
                WriteItem("total-labor-productivity", "%/yr", gdp.GetTotalLaborProductivity(per), per);                                
            }
            for (int per = 0; per <= endPeriod; per++)
            {
                WriteItem("gdp-mer", GDP.GDPUnit, gdp.GetGDP(per), per);                
            }
            for (int per = 0; per <= endPeriod; per++)
            {
                WriteItem("gdp-per-capita-mer", GDP.GDPPerCapitaUnit, gdp.GetGDPperCap(per), per);                
            }
            for (int per = 0; per <= endPeriod; per++)
            {
                WriteItem("gdp-per-capita-ppp", GDP.GDPPerCapitaUnit, gdp.GetPPPGDPperCap(per), per);                
            }
            for( int per = 0; per <= endPeriod; per++ )
            {
                WriteItem("gdp-mer-no-priceadj", GDP.GDPUnit, gdp.GetGDPNotAdjusted( per ), per);            			
            }
        }

        public override void EndVisitGDP(GDP gdp, int period)
        {
            _writer.WriteEndElement();
        }

        public override void StartVisitCarbonCalc(ICarbonCalc carbonCalc, int period)
        {
            _writer.WriteStartElement(LandCarbonDensity.XmlNameStatic);

            var modeltime = Modeltime.Instance;
            // Emission years start at the later of the configured carbon output start year, 1990
            // by default, and the carbon model's start year.
            int firstYear = Math.Max( Configuration.Instance.GetInt( "carbon-output-start-year", 1990 ),
                CarbonModelUtil.StartYear );
            // The step defaults to the length of the first time step: with 1990, a step of 5 and a
            // last year of 2100, there are 23 years from 1990 to 2100.
            int outputInterval = Configuration.Instance.GetInt( "climateOutputInterval",
                modeltime.GetTimeStep( 0 ) );
            int end = modeltime.PeriodToYear( modeltime.MaxPeriod - 1 );

            // Write output that has flow rates years other than indexed years.
            for( int year = firstYear; year <= end; year += outputInterval )
            {
                // These items are keyed by calendar year, not by period, so the years between
                // model periods can also be reported.
                WriteItemUsingYear("land-use-change-emission", "MtC/yr",
					carbonCalc.GetNetLandUseChangeEmission( year ), year );
                WriteItemUsingYear("above-land-use-change-emission", "MtC/yr",
					carbonCalc.GetNetLandUseChangeEmissionAbove( year ), year );
                WriteItemUsingYear("below-land-use-change-emission", "MtC/yr",
					carbonCalc.GetNetLandUseChangeEmissionBelow( year ), year );
            }

            // Densities start at the model's start year rather than at the carbon output start
            // year, and are written with default formatting instead of G6.
            for( int year = modeltime.StartYear; year <= end; year += outputInterval )
            {
                XmlHelper.WriteElementWithAttribute(_writer, "above-ground-carbon-density", "year", year.ToString(),
                    carbonCalc.GetActualAboveGroundCarbonDensity(year).ToString());
                XmlHelper.WriteElementWithAttribute(_writer, "below-ground-carbon-density", "year", year.ToString(),
                    carbonCalc.GetActualBelowGroundCarbonDensity(year).ToString());
            }

            // This will write output for total abv. carbon. for the whole region.
            for( int year = modeltime.StartYear; year <= end; year += outputInterval )
            {
				WriteItemUsingYear("above-ground-carbon-stock", "MtC", carbonCalc.GetAboveGroundCarbonStock( year ), year);
            }
        }

        public override void EndVisitCarbonCalc(ICarbonCalc carbonCalc, int period)
        {
            _writer.WriteEndElement();
        }

        public override void StartVisitLandNode(LandNode landNode, int period)
        {
            XmlHelper.StartWriteElementWithAttribute(_writer, LandNode.XmlNameStatic, "name", landNode.Name);
        }

        public override void EndVisitLandNode(LandNode landNode, int period)
        {
            _writer.WriteEndElement();
        }

        /// <summary>
        /// Splits the leaf name on underscores and scans from the end: "corn_5_IRR_hi" gives
        /// mgmt-tech "hi", water "IRR", land-region "5" and crop "corn".
        /// </summary>
        public override void StartVisitLandLeaf(LandLeaf landLeaf, int period)
        {
            var attrs = new Dictionary<string, string>
                            {
                                { "name", landLeaf.Name }
                            };
            // Parse the name to find the crop (NAME), the land region (NUMBER),
            // and the optional keyword pair (irr or rfd) and (hi or lo).
            string[] nameParts = landLeaf.Name.Split('_');
            int landRegionIndex = 0;
            // The scan stops at the first part that is not hi, lo, IRR or RFD and takes it as the
            // land region; if none is found, no land-region attribute is set and the crop is
            // empty.
            for( int i = nameParts.Length - 1; i >= 0; --i )
            {
                string curr = nameParts[ i ];
                if( curr == "hi" || curr == "lo" )
                {
                    attrs["mgmt-tech"] = curr;
                }
                else if( curr == "IRR" || curr == "RFD" )
                {
                    attrs["water"] = curr;
                }
                else
                {
                    attrs["land-region"] = curr;
                    landRegionIndex = i;
                    break;
                }
            }
            string crop = "";
            // The parts before the land region are joined with no separator, so "sugar_crop_3"
            // gives the crop "sugarcrop".
            for( int i = 0; i < landRegionIndex; ++i )
            {
                crop += nameParts[ i ];
            }
            attrs["crop"] = crop;
            XmlHelper.StartWriteElementWithAttributes(_writer, LandLeaf.XmlNameStatic, attrs);

            // Allocation, share, profit rate and share weight are each written as a full block of
            // periods.
            int endPeriod = period == -1 ? Modeltime.Instance.MaxPeriod-1 : period;
            for( int per = 0; per <= endPeriod; ++per )
            {
                WriteItem("land-allocation", "thous km2", landLeaf.GetLandAllocation( landLeaf.Name, per ), per);
            }
            for( int per = 0; per <= endPeriod; ++per )
            {
                WriteItem("share", "", landLeaf.GetShare( per ), per);
            }
            for( int per = 0; per <= endPeriod; ++per )
            {
                WriteItem("profit-rate", "$/thous km2", landLeaf.ProfitRate[ per ], per);
            }
            for( int per = 0; per <= endPeriod; ++per )
            {
                WriteItem("share-weight", "", (double) landLeaf.ShareWeight[per], per);
            }
        }

        public override void EndVisitLandLeaf(LandLeaf landLeaf, int period)
        {
            _writer.WriteEndElement();
        }

        public override void StartVisitExpenditure(Expenditure expenditure, int period)
        {
            // do nothing (this information was dumped in subsectors)
        }

        public override void EndVisitExpenditure(Expenditure expenditure, int period)
        {
            // do nothing (this information was dumped in subsectors)
        }

        /// <summary>
        /// The elasticities are read at period 0 and the other values at the visited period; all
        /// five are written only when the price or income elasticity is non-zero.
        /// </summary>
        public override void StartVisitNodeInput(NodeInput nodeInput, int period)
        {
            XmlHelper.StartWriteElementWithAttribute(_writer, NodeInput.XmlNameStatic, "name", nodeInput.Name);
            double alphaUtilityParam = nodeInput.GetPriceElasticity(0);
            double betaUtilityParam = nodeInput.GetIncomeElasticity(0);
            if (alphaUtilityParam != 0 || betaUtilityParam != 0)
            {
                _writer.WriteElementString("alpha-utility-param", alphaUtilityParam.ToString());
                _writer.WriteElementString("beta-utility-param", betaUtilityParam.ToString());
                _writer.WriteElementString("gamma-utility-param", nodeInput.GetCoefficient(period).ToString());
                // The price is requested with an empty region name rather than the active region.
                _writer.WriteElementString("price", nodeInput.GetPricePaid("", period).ToString());
                _writer.WriteElementString("demand", nodeInput.GetPhysicalDemand(period).ToString());
            }
        }

        public override void EndVisitNodeInput(NodeInput nodeInput, int period)
        {
            _writer.WriteEndElement();
        }

        public override void StartVisitNationalAccount(NationalAccount nationalAccount, int period)
        {
            // Do nothing
        }

        public override void EndVisitNationalAccount(NationalAccount nationalAccount, int period)
        {
            // Do nothing
        }

        /// <summary>
        /// Writes the consumer's subregional income and population as two vectors inside its
        /// element.
        /// </summary>
        public override void StartVisitGCAMConsumer(XcamConsumer consumer, int period)
        {
            XmlHelper.StartWriteElementWithAttribute(_writer, consumer.XmlName, "name", consumer.Name);
            XmlHelper.WriteVector(_writer, "subregional-percapita-income", consumer.SubregionalIncome);
            XmlHelper.WriteVector(_writer, "subregional-population", consumer.SubregionalPopulation);
        }

        public override void EndVisitGCAMConsumer(XcamConsumer consumer, int period)
        {
            _writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the satiation parameters once, then the price and floorspace for each period;
        /// each period value is skipped when exactly zero.
        /// </summary>
        public override void StartVisitBuildingNodeInput(BuildingNodeInput nodeInput, int period)
        {
            var attrs = new Dictionary<string, string>
                            {
                                { "name", nodeInput.Name },
                                { "type", "building" }
                            };
            XmlHelper.StartWriteElementWithAttributes(_writer, BuildingNodeInput.XmlNameStatic, attrs);

            // Write out the satiation information
            attrs.Clear();
            attrs["unit"] = "unitless";
            // The satiation values are tagged with the year of period 4, whatever period is being
            // visited.
            int year = Modeltime.Instance.PeriodToYear( 4 );
            attrs["year"] = year.ToString();
            double tauMax = nodeInput.SatiationDemandFunction.SatiationImpedance;
            XmlHelper.WriteElementWithAttributes(_writer, "satiation-impedance", attrs, tauMax.ToString(_numericFormat));

            attrs["unit"] = "GJ/m^2";
            double bMax = nodeInput.SatiationDemandFunction.SatiationLevel;
            // The satiation level is written with default formatting here, while
            // StartVisitBuildingServiceInput uses G6 for the same value.
            XmlHelper.WriteElementWithAttributes(_writer, "satiation-level", attrs, bMax.ToString());

            // write out period level information

            int endPeriod = period == -1 ? Modeltime.Instance.MaxPeriod-1 : period;
            for (int per = 0; per <= endPeriod; per++)
            {
                year = Modeltime.Instance.PeriodToYear( per );
                attrs["year"] = year.ToString();

                attrs["unit"] = "1975$/m^2";
                // The price is read for the active region; the unit label is fixed rather than
                // taken from the sector.
                double price = nodeInput.GetPricePaid( _region, per );
                if (price != 0)
                {
                    XmlHelper.WriteElementWithAttributes(_writer, "price", attrs, price.ToString(_numericFormat));
                }
                attrs["unit"] = "billion m^2";
                double floorspace = nodeInput.GetPhysicalDemand( per );
                if (floorspace != 0)
                {
                    XmlHelper.WriteElementWithAttributes(_writer, "floorspace", attrs, floorspace.ToString(_numericFormat));                    
                }
            }
        }

        public override void EndVisitBuildingNodeInput(BuildingNodeInput buildingNodeInput, int period)
        {
            _writer.WriteEndElement();
        }

        /// <summary>
        /// Runs the shared input writer first, then writes the satiation and density values into
        /// whichever element is open: the input's own element if a non-zero value opened it.
        /// </summary>
        public override void StartVisitBuildingServiceInput(BuildingServiceInput input, int period)
        {
            StartVisitInput(input, period);
            // Write out the satiation information
            var attrs = new Dictionary<string, string>
                            {
                                { "unit", "unitless" }
                            };
            int year = Modeltime.Instance.PeriodToYear( 4 );
            attrs["year"] = year.ToString();
            double tauMax = input.SatiationDemandFunction.SatiationImpedance;
            XmlHelper.WriteElementWithAttributes(_writer, "satiation-impedance", attrs, tauMax.ToString(_numericFormat));

            attrs["unit"] = "GJ/m^2";
            double bMax = input.SatiationDemandFunction.SatiationLevel;
            XmlHelper.WriteElementWithAttributes(_writer, "satiation-level", attrs, bMax.ToString(_numericFormat));

            // write out period level information
            int endPeriod = period == -1 ? Modeltime.Instance.MaxPeriod-1 : period;
            for (int per = 0; per <= endPeriod; per++)
            {
                year = Modeltime.Instance.PeriodToYear( per );
                attrs["year"] = year.ToString();

                // Density is written per period, only when it is not exactly zero, and reuses the
                // unit and year attributes set above.
                double density = input.ServiceDensity[ per ];
                if (density != 0)
                {
                    XmlHelper.WriteElementWithAttributes(_writer, "service-density", attrs, density.ToString(_numericFormat));
                }
            }
        }

        public override void EndVisitBuildingServiceInput(BuildingServiceInput input, int period)
        {
            // Closes the input element only if StartVisitInput opened one.
            EndVisitInput(input, period);
        }

        /// <summary>
        /// Turns a period into a year before writing: a period such as 3 is mapped through
        /// PeriodToYear, while -1 becomes year 0.
        /// </summary>
        private void WriteItem( string name, string unit, double value, int period )
        {
            // -1 indicates that this value does not depend on time so we will report it as 0 in the db
			int year = 0;
			if( period != -1 ) {
				year = Modeltime.Instance.PeriodToYear( period );
			}
            WriteItemUsingYear( name, unit, value, year );
        }

		private void WriteItemUsingYear( string name, string unit, double value, int year ) {
			var attrs = new Dictionary<string, string>
							{
								{ "unit", unit }
							};
			// Year 0 is treated as having no time dependence, so the item gets only a unit
			// attribute.
			if( year != 0 ) {
				attrs["year"] = year.ToString();
			}
			// Every item goes through here, so all values written this way share the G6 format and
			// the unit attribute.
			XmlHelper.WriteElementWithAttributes(_writer, name, attrs, value.ToString(_numericFormat));
		}

        /// <summary>
        /// Determine if a Technology is operating in the given period.
        /// <remarks>
        /// If the pointer to its Technology is not initialized because this is
        /// a _region output, return true.
        /// </remarks>
        /// </summary>
        /// <param name="period"> period to test. </param>
        /// <return> Returns TRUE if Technology is operating at this year. </return>
        private bool IsTechnologyOperating( int period )
        {
            if( _technology == null )
            {
                return true; // always output something
            }
            // Inside a technology, the technology alone decides which periods the input, output
            // and GHG writers include.
            return _technology.IsOperating( period );
        }

	}
}
