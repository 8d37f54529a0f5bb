using System;
using System.Collections.Generic;
using System.Xml;
using Common;
using Xcam.Emissions;
using Xcam.Sectors;
using Xcam.Technologies;
using Xcam.Utils;
using Xcam.Markets;
using Xcam.Containers;


namespace Xcam.Functions
{
    /// <summary>
    /// Common base for technology inputs. It handles the name, keyword map and type flags, and maps
    /// XML names to concrete input classes.
    /// </summary>
    public abstract class XcamInput : IInput, IParsable, INamed, IInterpolatable, IVisitable
    {
        protected string _name = "";
        protected Marketplace _marketplace;
        protected Dictionary<string, string> _keywordMap = new Dictionary<string, string>();
        protected InputType _typeFlags;
        protected string _region;

        public abstract void ParseXml(XmlNode inputNode);
        public abstract double GetCalibrationQuantity(int period);
        public abstract void CompleteInit(string regionName, string sectorName, string subsectorName, string techName, Info techInfo, Marketplace marketplace);

        // provide a copy method so a tech container can quickly copy the inputs from a previous time period.
        // Noting that most calculations are done in the SetPhysicalOutput method this copy should contain all the variables initialized in that function.
        // The other option here was to centralize the calcualtion of all the intermediate variables in the CalcPhysicalDemand method.
        public abstract IInput Clone();
        public abstract void InitCalc(string regionName, string sectorName, bool isNewInvestmentPeriod, bool isTrade, Info techInfo, int period);

        /// <summary>
        /// Null unless a derived input keeps per-period physical demands.
        /// </summary>
        public virtual PeriodVector<MyValue> PhysicalDemands => null;

        // The demand coefficient should be initialized CompleteInit and updated in SetPhysicalDemand
        public abstract double GetCoefficient(int period);
        public abstract double GetCO2EmissionsCoefficient(string ghgName, int period);

        /**
         * \brief Set the demand coefficient - used in advanced calibration only
         * \param Demand coefficient
         * \param Period
         */
        public abstract void SetCoefficient(double coefficient, int period);

        //! Sets end-user price for the input
        public abstract void SetPrice(string regionName, double price, int period);

        //! Returns end-user price for the input
        public abstract double GetPrice(string regionName, int period);

        //! Calculates inputs before we calc the sector and subsector demand to provide a chance for techs to update input info (such as total inputted for electricity)
        public virtual void CalcPricePaid(string regionName, string sectorName, MoreSectorInfo moreSectorInfo, List<Emission> ghgs, ICaptureComponent sequestrationDevice, int lifetimeYears, int period) { }

        //! Returns physical demand for this input (energy)
        public abstract double GetPhysicalDemand(int period);

        public abstract double GetIncomeElasticity(int period);

        public abstract double GetPriceElasticity(int period);

        public abstract double GetTechChange(int period);

        public abstract void SetPhysicalDemand(double physicalDemand, double subsecShare, double techShare, string regionName, int period);

        public abstract void CopyParam(IInput input, int period);

        public virtual void DoInterpolations(int year, int previousYear, int nextYear, IInterpolatable previousInput, IInterpolatable nextInput) { }

        //! "The tricky part of getting inputs to copy parameters from input types of other energy techs
        //! is that they may have different keywords, so the compiler would not know, just from reading the inputs'
        //! keywords, that the parameters are semantically equivalent and can simply be copied.
        //! The solution is to make this input sensitive to the type of the other technology's input and also to the
        //! period being explored (so that the keywords are on hand).
        //! This method and the one immediately following together do the work for making inputs sensitive to the types
        //! of other inputs, in this case, to the type of an EnergyInput.
        //! As much as possible, the code for copying has been moved to this, 
        //! the greater parent class XCAMInput, to save on redundancy.

        //! The period needs to be passed in so that the function can find the appropriate keyword to map to."
        public virtual void CopyParamsInto(EnergyInput input, int period) { }
        //! Copy relevant parameters from another input into an input of type NonEnergyInput
        public virtual void CopyParamsInto(NonEnergyInput input, int period) { }
        //! Copy relevant parameters from another input into an input of type RenewableInput
        public virtual void CopyParamsInto(RenewableInput input, int period) { }
        //! Copy relevant parameters from another input into an input of type InputSubsidy
        public virtual void CopyParamsInto(InputSubsidy input, int period) { }
        //! Copy relevant parameters from another input into an input of type InputTax
        public virtual void CopyParamsInto(InputTax input, int period) { }
        //! Copy relevant parameters from another input into an input of type InputOMVar
        public virtual void CopyParamsInto(InputOMVar input, int period) { }
        //! Copy relevant parameters from another input into an input of type InputOMFixed
        public virtual void CopyParamsInto(InputOMFixed input, int period) { }
        //! Copy relevant parameters from another input into an input of type InputCapital
        public virtual void CopyParamsInto(InputCapital input, int period) { }

        //! Copy relevant parameters from another input into an input of type NodeInput
        public virtual void CopyParamsInto(NodeInput input, int period)
        {
            // Copying into a NodeInput is not supported through this base. Any call that reaches
            // here fails the assert.
            Util.Assert(false);
        }

        //! Return name
        public string Name => _name;
        
        //! Return static component of Visitation class name ("XXX")
        public abstract string XmlReportingName { get; }
        public abstract string XmlName { get; }

        /// <summary>
        /// Must list exactly the names that Create handles, or a node accepted here would be
        /// created as null.
        /// </summary>
        public static bool IsOfType(string xmlName)
        {
            if (xmlName == EnergyInput.XmlNameStatic) return true;
            if (xmlName == NonEnergyInput.XmlNameStatic) return true;
            if (xmlName == RenewableInput.XmlNameStatic) return true;
            if (xmlName == InputCapital.XmlNameStatic) return true;
            if (xmlName == InputOMFixed.XmlNameStatic) return true;
            if (xmlName == InputOMVar.XmlNameStatic) return true;
            if (xmlName == InputSubsidy.XmlNameStatic) return true;
            if (xmlName == InputTax.XmlNameStatic) return true;
            if (xmlName == CTaxInput.XmlNameStatic) return true;
            return false;
        }

        /// <summary>
        /// Returns null for an unknown name, so callers must check before use.
        /// </summary>
        public static XcamInput Create(string xmlName)
        {
            if (xmlName == EnergyInput.XmlNameStatic) return new EnergyInput();
            if (xmlName == NonEnergyInput.XmlNameStatic) return new NonEnergyInput();
            if (xmlName == RenewableInput.XmlNameStatic) return new RenewableInput();
            if (xmlName == InputCapital.XmlNameStatic) return new InputCapital();
            if (xmlName == InputOMFixed.XmlNameStatic) return new InputOMFixed();
            if (xmlName == InputOMVar.XmlNameStatic) return new InputOMVar();
            if (xmlName == InputSubsidy.XmlNameStatic) return new InputSubsidy();
            if (xmlName == InputTax.XmlNameStatic) return new InputTax();
            if (xmlName == CTaxInput.XmlNameStatic) return new CTaxInput();
            return null;
        }

        //! Accept Visitor
        public virtual void Accept(IVisitor visitor, int period)
        {
            visitor.StartVisitMiniCAMInput(this, period);
            visitor.EndVisitMiniCAMInput(this, period);
        }

        public Dictionary<string, string> KeywordMap => _keywordMap;

        public abstract List<ParameterDef> GetParameters(int period, string outputUnit, string priceUnit);

        public virtual double GetCurrencyDemand(int period) => 0;

        public virtual double GetCarbonContent(int period) => 0;

        /// <summary>
        /// Defaults to the end-user price. Derived inputs override it when the price paid differs.
        /// </summary>
        public virtual double GetPricePaid(string regionName, int period) => GetPrice(regionName, period);

        public virtual string GetMarketName(string regionName) => regionName;

        public virtual void InitializeTypeFlags()
        {
            // Adds the Initialized bit without clearing any flags already set by name.
            _typeFlags |= InputType.Initialized;
        }

        public virtual bool HasTypeFlag(InputType type)
        {
            // True only when every bit in type is set. An empty type is always true.
            return ((type & ~_typeFlags) == 0);
        }

        /// <summary>
        /// Flags accumulate, so calling this repeatedly ORs them together. An unknown name is
        /// logged and adds nothing.
        /// </summary>
        protected void SetFlagsByName(string typeName)
        {
            if (typeName == "Energy")
                _typeFlags |= InputType.Energy;
            else if (typeName == "Resource")
                _typeFlags |= InputType.Resource;
            else if (typeName == "BackupEnergy")
                _typeFlags |= InputType.BackupEnergy;
            else
                Logger.Default.Log(Logger.Level.Error, "Flag Error " + typeName);
        }

        /// <summary>
        /// When several bits are set, the first match wins in the order Energy, Resource,
        /// BackupEnergy. Returns an empty string when none match.
        /// </summary>
        public string GetFlagName(InputType typeFlag)
        {
            if ((typeFlag & InputType.Energy) != 0)
                return "Energy";
            if ((typeFlag & InputType.Resource) != 0)
                return "Resource";
            if ((typeFlag & InputType.BackupEnergy) != 0)
                return "BackupEnergy";

            return "";
        }

        public override string ToString()
        {
            return GetType().Name + ": " + _name;
        }

        public string Category => $"{XmlReportingName}({Name})";

        /// <summary>
        /// Writes nothing; inputs with values to report override it.
        /// </summary>
        public virtual void PresentDataTable(PeriodDataTable table, PeriodDataTable vintageTable, int period) { }
    }
}
