namespace Xcam.Technologies
{
    using System.Xml;
    using Containers = Xcam.Containers;
    using Demographics = Xcam.Demographics;
    using Emissions = Xcam.Emissions;
    using Functions = Xcam.Functions;
    using LandAllocators = Xcam.LandAllocators;
    using Marketplace = Xcam.Markets.Marketplace;
    using MyValue = Common.MyValue;

    /// <summary>
    /// Empty technology that does nothing.
    /// </summary>
    /// <seealso cref="Xcam.Technologies.ITechnology" />
    /// <seealso cref="Xcam.Utils.INamed" />
    internal class EmptyTechnology : Xcam.Technologies.ITechnology
    {
        /// <summary>
        /// The single shared instance, created on first use of Instance.
        /// </summary>
        private static Xcam.Technologies.EmptyTechnology mInstance;

        internal static Xcam.Technologies.EmptyTechnology Instance
        {
            get
            {
                // Created lazily, without locking. The first access after ClearInstance builds a
                // fresh object.
                if (mInstance == null)
                {
                    mInstance = new Xcam.Technologies.EmptyTechnology();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Clears the instance.
        /// </summary>
        public static void ClearInstance()
        {
            // Drops the shared instance. References already handed out keep working.
            mInstance = null;
        }

        // Implement IParsable

        /// <summary>
        /// Do nothing. Return.
        /// </summary>
        /// <param name="aNode">XML to parse.</param>
        public virtual void ParseXml(System.Xml.XmlNode aNode)
        {
        }

        // Implement ITechnology

        /// <summary>
        /// Complete the initialization. Do nothing. Return.
        /// </summary>
        public virtual void CompleteInit(string regionName, string sectorName, string subsectorName, Xcam.Containers.Info subsectorInfo, Xcam.LandAllocators.LandAllocator landAllocator, Xcam.Markets.Marketplace marketplace)
        {
        }

        /// <summary>
        /// Clone.
        /// </summary>
        public virtual Xcam.Technologies.ITechnology Clone()
        {
            // Returns null rather than a copy, so cloning this technology yields no new object.
            return null;
        }

        /// <summary>
        /// Interpolate between two technologies. Do nothing.
        /// </summary>    
        public void DoInterpolation(Xcam.Technologies.Technology prevTech, Xcam.Technologies.Technology nextTech)
        {
        }

        /// <summary>
        /// Gets the gas emission object for the given gas.
        /// </summary>
        /// <param name="ghgName"> the gas name
        /// </param>
        /// <returns> the Emission object
        /// </returns>
        /// <seealso cref="Xcam.Emissions.Emission" />
        public Xcam.Emissions.Emission GetGHG(string ghgName)
        {
            // No emissions exist, so every gas name gives null.
            return null;
        }

        /// <summary>
        /// Allow GHG to copy parameters from another GHG. Typically from previous
        /// technology to the current.
        /// </summary>
        /// <param name="prevGHG">Pointer to another GHG object.</param>
        public void CopyGHGParameters(Xcam.Emissions.Emission prevGHG)
        {
        }

        /// <summary>
        /// Perform initializations that need to be done for each period.
        /// </summary>
        public virtual void InitCalc(string regionName, string sectorName, Xcam.Containers.Info subsecInfo, Xcam.Demographics.Demographic demographic, Xcam.Technologies.PreviousPeriodInfo prevPeriodInfo, int period)
        {
        }

        /// <summary>
        /// Do operations that must be done after every solution period.
        /// Technologies record their capital stock if they were operating this period.
        /// </summary>
        /// <param name="regionName">Name of the region.</param>
        /// <param name="period">The current period.</param>
        public void PostCalc(string regionName, int period)
        {
        }

        public int Year
        {
            get
            {
                // Always 0. The setter below discards any assigned year.
                return 0;
            }

            set
            {
            }
        }

        public string XmlName
        {
            get
            {
                // Empty, as is Name below.
                return "";
            }
        }

        public string Name
        {
            get
            {
                return "";
            }
        }

        public System.Collections.Generic.List<string> GHGNames
        {
            get
            {
                // Returns null rather than an empty list, unlike GetEmissionsMap, which returns a
                // new empty dictionary.
                return null;
            }
        }

        public int NumbGHGs
        {
            get
            {
                return 0;
            }
        }

        public MyValue ParsedShareWeight
        {
            get
            {
                // The share weight is always zero, and the ShareWeight setter ignores assignments.
                return (MyValue)0d;
            }
        }

        public MyValue ShareWeight
        {
            get
            {
                return (MyValue)0d;
            }

            set
            {
            }
        }

        public double GetCalibrationOutput(bool hasRequiredInput, string requiredInput, int period)
        {
            // Returns -1 rather than 0, which keeps it apart from a real calibrated output of
            // zero.
            return -1;
        }

        /// <summary>
        /// Return whether a technology has fixed output, which in this case it does not.
        /// </summary>
        /// <param name="period">The period.</param>
        /// <returns>Whether or not the technology has fixed output.</returns>
        public bool IsFixedOutputTechnology(int period)
        {
            // Not a fixed-output technology, although IsOutputFixed reports true for every input.
            return false;
        }

        /// <summary>
        /// Calculate the supply cost of a unit of this technology.
        /// </summary>
        /// <param name="regionName">Name of the region.</param>
        /// <param name="sectorName">Name of the sector.s</param>
        /// <param name="period">The period.</param>
        public void CalcCost(string regionName, string sectorName, int period)
        {
        }

        public virtual double GetCost(int period)
        {
            // Zero cost, as are the input, GHG and energy cost methods below.
            return 0;
        }

        public double CalcShare(Xcam.Functions.IDiscreteChoice choiceFn, Xcam.Containers.GDP gdp, int period)
        {
            // Returns negative infinity rather than 0. Code that sums or compares shares has to
            // allow for this value.
            return double.NegativeInfinity;
        }

        /// <param name="hasRequiredInput">Whether or not the technology requires an input.</param>
        /// <param name="requiredInput">The required input.</param>
        /// <param name="period">The current period.</param>
        /// <returns>Whether it is fixed.</returns>
        public bool IsOutputFixed(bool hasRequiredInput, string requiredInput, int period)
        {
            // Always true, while GetFixedOutput gives 0, so this technology counts as fixed output
            // of nothing.
            return true;
        }

        /// <summary>
        /// Perform production of this technology for the current period.
        /// </summary>
        /// <param name="regionName">Name of the region.</param>
        /// <param name="sectorName">Name of the sector.</param>
        /// <param name="variableDemand">The variable demand.</param>
        /// <param name="fixedOutputScaleFactor">The region fixed output scale factor.</param>
        /// <param name="subsecShare">The subsector share.</param>
        /// <param name="gdp">The GDP container.</param>
        /// <param name="period">The period.</param>
        public void Production(string regionName, string sectorName, double variableDemand, double fixedOutputScaleFactor, double subsecShare, Containers.GDP gdp, int period)
        {
        }

        /// <summary>
        /// Accept a visitor. Do not visit previous technologies as these are stored
        /// in the investment.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        /// <param name="period">The current period.</param>
        public void Accept(Xcam.Utils.IVisitor visitor, int period)
        {
        }

        /// <summary>
        /// Returns the total energy input of this technology in energy input units.
        /// </summary>
        /// <param name="period">The current period.</param>
        /// <returns>The total energy input of this technology in energy input units.</returns>
        public virtual double GetEnergyInput(int period)
        {
            // Zero energy input and zero output, as for a technology that never runs.
            return 0;
        }

        public virtual double GetFixedOutput(string regionName, string sectorName, bool hasRequiredInput, string requiredInput, double marginalRevenue, int period)
        {
            return 0;
        }

        /// <summary>
        /// Get primary output of this technology.
        /// </summary>
        /// <param name="period">The current period.</param>
        /// <returns>This technology's output.</returns>
        public virtual double GetOutput(int period)
        {
            return 0;
        }

        /// <summary>
        /// Return the total cost of inputs, not including capital.
        /// </summary>
        /// <param name="regionName">Name of the region.</param>
        /// <param name="sectorName">Name of the sector.</param>
        /// <param name="period">The current period.</param>
        /// <returns>The total cost of this technology's inputs.</returns>
        protected virtual double GetTotalInputCost(string regionName, string sectorName, int period)
        {
            return 0;
        }

        /// <summary>
        /// Gets the total GHG cost.
        /// </summary>
        /// <param name="regionName">Name of the region.</param>
        /// <param name="sectorName">Name of the sector.</param>
        /// <param name="period">The period.</param>
        /// <returns>The total GHG cost.</returns>
        protected virtual double GetTotalGHGCost(string regionName, string sectorName, int period)
        {
            return 0;
        }

        /// <summary>
        /// Gets the sum of all energy costs.
        /// </summary>
        /// <param name="regionName">Name of the region.</param>
        /// <param name="sectorName">Name of the sector.</param>
        /// <param name="period">The period.</param>
        /// <returns>The costs of all of this technology's energy inputs.</returns>
        public virtual double GetEnergyCost(string regionName, string sectorName, int period)
        {
            return 0;
        }

        public virtual System.Collections.Generic.Dictionary<string, double> GetEmissionsMap(string goodName, int period)
        {
            // A new empty dictionary is built on each call, so callers may add to it without
            // affecting later calls.
            return new System.Collections.Generic.Dictionary<string, double>();
        }

        /// <summary>
        /// Calculates the weighted average fuel price elasticity.
        /// </summary>
        /// <param name="period">The period.</param>
        /// <returns>The weighted average of the price elasticity of demand.</returns>
        public virtual double CalcFuelPrefElasticity(int period)
        {
            return 0;
        }

        /// <summary>
        /// True if this technology is available for operating in this period.
        /// </summary>
        /// <param name="period">The period.</param>
        /// <returns>Whether this technology is available for operating in this period.</returns>
        public virtual bool IsAvailable(int period)
        {
            // Never available, operating or calibrated. Even so, IsAllCalibrated reports true.
            return false;
        }

        /// <summary>
        /// True if the technology has been calibrated.
        /// </summary>
        /// <param name="period">The period.</param>
        /// <returns>Whether this technology has calibrated values.</returns>
        public virtual bool HasCalibratedValue(int period)
        {
            return false;
        }

        /// <summary>
        /// Gets whether this technology is operating.
        /// </summary>
        /// <param name="period">The period.</param>
        /// <returns>Whether this technology is operating.</returns>
        public virtual bool IsOperating(int period)
        {
            return false;
        }

        /// <summary>
        /// Check that the technology is calibrated for this period.
        /// </summary>
        /// <param name="period">The period number.</param>
        /// <param name="calAccuracy">The calibration accuracy.</param>
        /// <param name="regionName">The region name.</param>
        /// <param name="sectorName">The subsector name.</param>
        /// <param name="name">The technology name.</param>
        /// <param name="printWarnings">Whether to print warnings or not.</param>
        /// <returns>Whether it is calibrated.</returns>
        public virtual bool IsAllCalibrated(int period, double calAccuracy, string regionName, string sectorName, string name, bool printWarnings)
        {
            // True, so this instance never causes a calibration check to fail.
            return true;
        }

        /// <summary>
        /// Initialize the vintage vector for this technology.
        /// </summary>
        public virtual void InitTechVintageVector()
        {
        }
    }
}
