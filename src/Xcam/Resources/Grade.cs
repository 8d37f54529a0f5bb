/*
 * Holds one grade's parsed name, available quantity and extraction cost, and turns the extraction
 * cost into a per-period total cost by dividing it by a cumulative technical-change factor.
 * ParseXml fills the fields from XML and CompleteInit attaches a child Info named after the grade.
 * CalcCost must run for a period before GetCost or TotalCosts can give that period's cost. Clone
 * copies a grade and gives the copy its own cost vector.
 */
using System;
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Utils;

namespace Xcam.Resources
{
    public class Grade : IParsable, INamed, IVisitable
    {
        private string _name;
        private double _available;
        private double _extractCost;
        /// <summary>
        /// Indexed by period and written only by CalcCost.
        /// </summary>
        private PeriodVector<double> _totalCost = new PeriodVector<double>();
        private Info _gradeInfo;

        public Grade()
        {

        }

 
        public static string XmlNameStatic
        {
            get{return "grade";}
        }

        public string Name
        {
            get{return _name;}
        }

        public double Available
        {
            get{return _available;}
        }

        public double ExtractionCost
        {
            get{return _extractCost;}
        }

        public virtual void ParseXml(XmlNode aNode)
        {
            _name = XmlHelper.GetAttr<string>(aNode, "name");

            foreach (XmlNode curr in aNode.ChildNodes)
            {
                if (curr.Name == "available")
                {
                    _available = XmlHelper.GetValue<double>(curr);
                }
                else if (curr.Name == "extractioncost")
                {
                    _extractCost = XmlHelper.GetValue<double>(curr);
                }
                else
                {
                    // Any child other than available and extractioncost is passed on as unknown,
                    // so a misspelled tag leaves its field at 0.
                    XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            }
        }

        internal virtual void CompleteInit(Info subresourceInfo)
        {
            _gradeInfo = new Info(subresourceInfo, _name);
        }

        internal virtual void InitCalc(string regionName, string resourceName, int period)
        {
        }

        internal void CalcCost(double cumTechChange, int period)
        {
            // Example: an extraction cost of 4 with a cumulative tech change of 1.25 gives a total
            // cost of 3.2 for that period.
            _totalCost[period] = _extractCost/cumTechChange;
        }

        internal double GetCost(int period)
        {
            return _totalCost[period];
        }

        internal void PostCalc(string regionName, string resourceName, int period)
        {
        }

        public virtual void Accept(IVisitor visitor, int period)
        {
            // A grade has no children, so the visitor gets its start and end calls back to back.
            visitor.StartVisitGrade(this, period);
            visitor.EndVisitGrade(this, period);
        }

        public override string ToString()
        {
            return $"{this.GetType().Name}: {_name}";
        }

        public PeriodVector<double> TotalCosts
        {
            get{return _totalCost;}
        }

        internal Grade Clone()
        {
            //well, know: a member-wise copy
            var retValue = MemberwiseClone() as Grade;
            // MemberwiseClone shares reference fields, so the cost vector is replaced by its own
            // clone; the name and the Info stay shared with the source.
            retValue._totalCost = _totalCost.Clone();
            return retValue;
        }
    }
}
