using System;
using System.Xml;
using Xcam.Containers;
using Xcam.Demographics;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Sectors
{
    /// <summary>
    /// Final demand that turns the demand and price of its own market into a value added to a
    /// policy market's demand.
    /// </summary>
    public class NegativeEmissionsFinalDemand : FinalDemand
    {
        public static string XmlNameStatic { get { return "negative-emissions-final-demand"; } }

        string _name;
        string _policyName;
        Common.MyValue _currNegEmissValue;

        public override string Name { get { return _name; } }

        /// <summary>
        /// Every field is a string or a value, so a member-wise copy is independent.
        /// </summary>
        internal override FinalDemand Clone()
        {
            return MemberwiseClone() as NegativeEmissionsFinalDemand;
        }

        public override void ParseXml( XmlNode aNode )
        {
            _name = XmlHelper.GetAttr<string>( aNode, "name" );
            Modeltime modeltime = Modeltime.Instance;
            foreach( XmlNode node in aNode.ChildNodes )
            {
                // Whitespace text nodes are skipped so they are not logged as unknown elements.
                if( node.Name != "#text" )
                {
                    if( node.Name == "policy-name" )
                    {
                        _policyName = XmlHelper.GetValue<string>( node );
                    }
                    else
                    {
                        Logger.DebugLog.Log( Logger.Level.Warning, "Unknown element " + node.Name );
                    }
                }
            }
        }

        internal override void CompleteInit( string regionName, Info regionInfo, Marketplace marketplace )
        {
            // Without a policy name there is no market to add the value to, so setup stops here.
            if( string.IsNullOrEmpty( _policyName ) )
            {
                Logger.DebugLog.Log( Logger.Level.Severe, "No policy-name set for " + XmlNameStatic + ": in region " + regionName );
                Util.Assert( false, "CompleteInit" );
            }

            bool bFindPath = Configuration.Instance.GetBool( "find-path", false );
            // A price of exactly 1e6 is read as the sign that no market was created for this good.
            bool bUsingDefaultValue = marketplace.GetPrice( _name, regionName, 0, false )
                == Marketplace.NoMarketPrice;
            if( bFindPath && bUsingDefaultValue )
            {
                Logger.DebugLog.Log( Logger.Level.Warning, "Using " + XmlNameStatic + " wth target-finder without explicitly "
                      + "creating a market for " + _name + " may hinder solution performance.\n"
                      + "Please read in a policy file with a zero tax." );
            }

            // Links the policy market to this good's market so the solver recomputes it when the
            // policy changes.
            marketplace.DependencyFinder.AddDependency( _policyName, regionName, _name, regionName, true );
        }

        internal override void InitCalc( string regionName, GDP gdp, Demographic demographic, int period )
        {
        }

        // @param regionName Name of the region.
        // @param period Model period.
        // @param marketplace The marketplace.
        internal override double GetWeightedEnergyPrice( string regionName, int period, Marketplace marketplace )
        {
            // Contributes no energy price, so it never adds to a weighted energy price.
            return 0;
        }

        // Should be called after the emissions competition function.
        // @param regionName Name of the region (e.g. USA ).
        // @param demographic Demographic data object.
        // @param gdp Gdp data object.
        // @param period Model period.
        // @param marketplace The marketplace.
        internal override void SetFinalDemand( string regionName, Demographic demographic, GDP gdp, int period,
                                 Marketplace marketplace )
        {

            // Compute the negative emission value from the product of quantity and price.
            double price = marketplace.GetPrice( _name, regionName, period, false );
            // if not found for stored regions. return here
            if( price == Marketplace.NoMarketPrice )
            {
                // No market for this good in this region, so nothing is added to the policy
                // demand.
                return;
            }

            double demand = marketplace.GetDemand( _name, regionName, period );
            // Negated so that positive demand at a positive price gives a negative value, e.g.
            // demand 2 at price 3 gives -6.
            double value = -1 * demand * price;

            // if value & the policy's competitive advantage is positive, market is not taxable, thus must adjust the value of emissions.
            // e.g. policy is negative tax
            if( value > 0 )
            {
                // The policy price is capped at 1 so the adjustment factor never goes below zero;
                // e.g. a policy price of 0.25 keeps 75% of the value.
                double policyPrice = Math.Min( marketplace.GetPrice( _policyName, regionName, period ), 1.0 );
                double adjustment = 1 - policyPrice;
                value = value * adjustment;
            }

            _currNegEmissValue = value;

            // negative emissions must be added, not set in the demand, so that its included in a consistent manner to the
            // primary demands competition function otherwise it will cancel out and stop all other calcuations
            marketplace.AddToDemand( _policyName, regionName, NegativeEmissionsFinalDemand.XmlNameStatic, _currNegEmissValue, period );
            // Cleared by the emissions energy competition function.
        }

        /// <summary>
        /// Final demand has no children, so end follows start at once.
        /// </summary>
        public override void Accept( IVisitor visitor, int period )
        {
            visitor.StartVisitFinalDemand( this, period );
            visitor.EndVisitFinalDemand( this, period );
        }
    }
}
