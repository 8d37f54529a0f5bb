using System.Linq;
using System.Xml;
using Xcam.Utils;
using Xcam.Functions;
using Xcam.LandAllocators;
using Xcam.Containers;
using Xcam.Emissions;
namespace Xcam.Technologies
{
    /// <summary>
	/// An UnmanagedLandTechnology is one that supplies a best-available uncultivated land
	/// (or forest) type. It is a type of AgProductionTechnology.
	/// </summary>
	class UnmanagedLandTechnology : AgProductionTechnology
    {
        string _landItemName;
        IInput _resourceInput;     //!< A pointer to the unmanaged land Input.

        public UnmanagedLandTechnology(string name, int year) : base(name, year)
        {
            // Takes the last input as the land input if one exists at construction;
            // InitializeInputLocations later reassigns it by name.
            if (_inputs.Count > 0)
            {
                // Assumes that the _resourceInput is the last input
                _resourceInput = _inputs.Last();
            }
        }

        public static string XmlNameStatic { get { return "UnmanagedLandTechnology"; } }
        public override string XmlName { get { return XmlNameStatic; } }

        protected override bool ParseDerivedClassXml(XmlNode node)
        {
            if (node.Name == "itemName")
            {
                _landItemName = XmlHelper.GetValue<string>(node);
            }
            else if (!base.ParseDerivedClassXml(node))
            {
                return false;
            }
            return true;
        }

        public override ITechnology Clone()
        {
            UnmanagedLandTechnology clone = base.Clone() as UnmanagedLandTechnology;
            if (_resourceInput != null)
            {
                // The clone gets its own copy of the resource input rather than sharing this
                // instance's object.
                clone._resourceInput = _resourceInput.Clone();
            }
            return clone;
        }

        public override void CompleteInit(string regionName, string sectorName, string subsectorName,
            Info subsectorInfo,LandAllocator landAllocator, Markets.Marketplace marketplace)
        {
            // Add an Input type to apply inputs to
            if (Util.SearchForValue(_inputs, LandInputName) == null)
            {
                _inputs.Add(new RenewableInput(LandInputName));
            }

            // Add a physical output.  Just use the default Sector value
            _outputs.Clear();

            GenericOutput genericOut = new GenericOutput(sectorName);
            genericOut.CompleteInit(null, null, null, false, _marketplace);
            _outputs.Insert(0, genericOut);

            CompleteInitBase(regionName, sectorName, subsectorName, subsectorInfo, landAllocator, marketplace);

            // Need the landAllocator for this type to find the product leaf.
            this._landAllocator = landAllocator;
            // The product leaf depends on the land item name parsed from XML; Production returns
            // early while it is null.
            _productLeaf = _landAllocator.FindProductLeaf(_landItemName);
            // Registers a dependency on the land allocator so it is calculated before this sector.
            marketplace.DependencyFinder.AddDependency("land-allocator", regionName, sectorName, regionName, true);
        }

        string LandInputName => "land-input";

        public override void InitCalc(string regionName, string sectorName, Info subsecInfo,
            Demographics.Demographic demographic, PreviousPeriodInfo prevPeriodInfo, int period)
        {
            // Share weight is forced to 1 before the base initialization, overriding any parsed
            // value.
            _shareWeight = 1;

            base.InitCalc(regionName, sectorName, subsecInfo, demographic, prevPeriodInfo, period);

            InitializeInputLocations(regionName, sectorName, period);
        }

        void InitializeInputLocations(string regionName, string sectorName, int period)
        {
            // Reset first so the input is found again by name each period; it stays null if no
            // energy input has the land input name.
            _resourceInput = null;     // First try to find it by the name

            foreach (var input in _inputs)
            {
                if (input.HasTypeFlag(InputType.Energy) && input.Name == LandInputName && LandInputName != "")
                {
                    _resourceInput = input;
                }
            }
        }

        public override void Production(string regionName, string sectorName, double variableDemand, 
            double fixedOutputScaleFactor, double subsecShare, GDP gdp, int period)
        {
            /*!
             * \warning For initialization reasons if the product leaf was not set stop before doing anything.
             */
            if (_productLeaf == null) {
                return;
            }

            if(!_productionStates[period].IsOperating) {
                return;
            }

            var currLand = _productLeaf.GetLandAllocation(_landItemName, period);
            var prevLand = 0.0;

            // In period 0 the previous allocation is taken as 0, which gives a non-positive
            // difference and therefore zero output.
            if (period > 0) {
                prevLand = _productLeaf.GetLandAllocation(_landItemName, period - 1);
            }

            var timeStep = Modeltime.Instance.GetTimeStep(period);

            // Output is the land released since the previous period per year; example: 100 to 80
            // over a 5-year step gives 4.
            var additionalNeeded = (prevLand - currLand ) / timeStep;

            // Growth in land allocation gives a negative difference, which is clamped to zero
            // output.
            additionalNeeded = (additionalNeeded) < 0 ? 0.0 : additionalNeeded;

            CalcEmissionsAndOutputs(regionName, additionalNeeded, gdp, period);
        }

        public override void CalcCost(string regionName, string sectorName, int period)
        {
            // Cost is fixed at 1 and does not depend on prices.
            _costs[period] = 1.0;
        }

        protected override void CalcEmissionsAndOutputs(string regionName, double primaryOutput, GDP gdp, int period)
        {
            _outputs[0].SetPhysicalOutput(primaryOutput, regionName, null, period);

            // Overwrite the land input value with the actual land allocation.
            // Note this overwrites the empty default input we add in completeInit
            var currLand = _productLeaf.GetLandAllocation(_landItemName, period);
            // Demand is set to the current land allocation itself, not to the released amount used
            // as output.
            _resourceInput.SetPhysicalDemand(currLand, 1.0, 1.0, regionName, period);

            // CALCULATE ADDITIONAL EMISSIONS
            foreach (var ghg in _ghgs)
            {
                ghg.CalcEmission(regionName, _inputs, _outputs, gdp, _captureComponent, period);
            }
        }
    }
}
