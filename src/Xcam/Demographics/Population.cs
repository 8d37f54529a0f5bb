using System;
using System.Xml;
using Common;
using Xcam.Utils;

namespace Xcam.Demographics
{
    /// <summary>
    /// Base population class.
    /// </summary>
    public abstract class Population : IParsable, IRoundTrippable, IVisitable
    {
        private const int WorkingAgeMinDefault = 15;
        private const int WorkingAgeMaxDefault = 65;

        /// <summary>
        /// The year this population is for.
        /// </summary>
        private int _year = -1;
        
        /// <summary>
        /// Population unit.
        /// </summary>
        private string _populationUnit = "thous"; // Have to initlaize in case we don't read it in.

        /// <summary>Total population.</summary>
        protected double _totalPop = -1;
        private int _workingAgeMin = WorkingAgeMinDefault;
        private int _workingAgeMax = WorkingAgeMaxDefault;
        /// <summary>
        /// This is never changed in the shown code, so IsParsed is always true.
        /// </summary>
        private bool _isParsed = true;

        /// <summary>
        /// Parses the derived class xml.
        /// </summary>
        /// <returns><c>true</c>, if derived class xml was parsed, <c>false</c> otherwise.</returns>
        /// <param name="node">Node.</param>
        protected abstract bool ParseDerivedClassXml(XmlNode node);

        internal abstract void CompleteInit(double[] survFemalePop = null, double[] survMalePop = null);

        public abstract double[] GetSurvFemalePop();
        public abstract double[] GetSurvMalePop();

        /// <summary>
        /// XML name for derived class.
        /// </summary>
        internal abstract string XmlName { get; }

        /// <summary>
        /// Parses the xml.
        /// </summary>
        /// <param name="popNode">Pop node.</param>
        public virtual void ParseXml(XmlNode popNode)
        {
            // The year attribute must be present, because Demographic keys on it.
            _year = XmlHelper.GetAttr<int>(popNode, "year");

            foreach (XmlNode currNode in popNode.ChildNodes) {
                if (currNode.Name == "population-unit") {
                    _populationUnit = currNode.InnerText;
                }
                else if (currNode.Name == "min-working-age") {
                    // Convert.ToInt32 throws on text that is not an integer, unlike the typed
                    // XmlHelper readers.
                    _workingAgeMin = Convert.ToInt32(currNode.InnerText);
                }
                else if (currNode.Name == "max-working-age") {
                    _workingAgeMax = Convert.ToInt32(currNode.InnerText);
                }
                else if (!ParseDerivedClassXml(currNode)) {
                    // The literal "Population" is passed instead of the object.
                    XmlHelper.ProcessUnknownNode("Population", currNode.Name);
                }
            }
        }

        public int Year {
            get {
                Util.Assert(_year != -1);
                return _year;
            }
        }

        /// <summary>Manage 'totalPop'.</summary>
        public double Total {
            get {
                Util.Assert( _totalPop != -1 );
                return _totalPop;
            }
            set { _totalPop = value; }
        }

        /// <summary>Return true if this data is from an input file.</summary>
        public bool IsParsed { get { return _isParsed; } }
        
        /// <summary>Return the population unit.</summary>
        public string PopulationUnit { get { return _populationUnit; } }

        /// <summary>
        /// Accept the specified visitor.
        /// </summary>
        /// <param name="visitor">Visitor.</param>
        /// <param name="period">Period.</param>
        public virtual void Accept(IVisitor visitor, int period)
        {
            visitor.StartVisitPopulation(this, period);
            visitor.EndVisitPopulation(this, period);
        }

        /// <summary>
        /// Clone this instance.
        /// </summary>
        internal Population Clone()
        {
            // A shallow copy is enough, because the fields shown are values and strings.
            return this.MemberwiseClone() as Population;
        }
    }
}
