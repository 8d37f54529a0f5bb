/*
 * Subresource for reserve-style resources that parses a single reserve technology, a per-period
 * cal-reserve vector and an average production lifetime. The lifetime must be positive before
 * initialization goes on. CompleteInit passes the lifetime to the base class through a child Info
 * named after the subresource. Accept walks the grades and then the technology.
 */
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Technologies;
using Xcam.Utils;

namespace Xcam.Resources
{
    public class ReserveSubResource : SubResource
    {
        public static new string XmlNameStatic
        {
            get { return "reserve-subresource"; }
        }

        public override string XmlName => XmlNameStatic;

        private MyValue _avgProdLifetime;
        private PeriodVector<MyValue> _calReserve = new PeriodVector<MyValue>();

        public ReserveSubResource()
        {
        }

        internal override void CompleteInit(string regionName, string resourceName, Info resourceInfo,
            Marketplace marketplace)
        {
            // A missing or non-positive lifetime is logged as severe and then asserted on before
            // the Info is built.
            if (_avgProdLifetime <= 0)
            {
                Logger.Default.Log(Logger.Level.Severe,
                    ("No average production lifetime set in " + XmlName + ": " + regionName + ", " + resourceName +
                     ", " + _name));
                Util.Assert(false, "CompleteInit");
            }

            // The base class gets this child Info instead of the resource's Info, so the lifetime
            // is found under this subresource.
            var newInfo = new Info(resourceInfo, _name);
            newInfo.SetDouble("average-production-lifetime", _avgProdLifetime);
            base.CompleteInit(regionName, resourceName, newInfo, marketplace);
        }


        protected override bool ParseDerivedClassXml(XmlNode node)
        {
            if (node.Name == ResourceReserveTechnology.XmlNameStatic)
            {
                //
                // parse but only expect one.
                // also, for simplicity assume we use a derived technology class 
                // that does not contain any other child technologies
                //
                XmlHelper.ParseSingleNode<ITechnologyContainer>(node, ref _technology,
                    new TechnologyContainer());
                return true;
            }

            if (node.Name == "cal-reserve")
            {
                XmlHelper.InsertValueIntoList(node, _calReserve);
                return true;
            }

            if (node.Name == "average-production-lifetime")
            {
                // The lifetime is read as an int and stored in a MyValue.
                _avgProdLifetime = XmlHelper.GetValue<int>(node);
                return true;
            }

            return false;
        }

        internal override void AnnualSupply(string regionName, string resourceName, int period, GDP gdp, double price)
        {
        }

        public override void Accept(IVisitor visitor, int period)
        {
            visitor.StartVisitReserveSubResource(this, period);
            foreach (var grade in _grades)
            {
                grade.Accept(visitor, period);
            }

            // The technology is visited after all grades, inside the subresource's start and end
            // calls.
            _technology.Accept(visitor, period);
            visitor.EndVisitReserveSubResource(this, period);
        }

        internal override double GetLowestPrice(int period)
        {
            // Returning 0 keeps the lower price bound that Resource.InitCalc computes for the
            // resource at or below 0.
            return 0;
        }
    }
}
