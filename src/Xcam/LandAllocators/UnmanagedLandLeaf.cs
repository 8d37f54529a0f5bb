/*
 * Gives a land leaf whose calibrated allocation counts only toward any-land and unmanaged totals,
 * and whose profit rate comes from an average rate passed down by its parent node rather than
 * being computed by the leaf. That rate is lowered by a land expansion cost price when one is
 * configured, then raised by carbon subsidy and land constraint cost and floored at zero.
 */
namespace Xcam.LandAllocators
{
    using System;
    using Xcam.Containers;
    using Xcam.Markets;
    using Xcam.Utils;

    /// <summary>
    /// Land leaf for unmanaged land.
    /// </summary>
    public class UnmanagedLandLeaf : LandLeaf
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">Parent LandAllocatorItem.</param>
        public UnmanagedLandLeaf( LandAllocatorItem parent ) : base( parent )
        {
        }

        public static string XmlNameStatic => "UnmanagedLandLeaf";

        public override string XmlName => XmlNameStatic;

        /// <summary>
        /// Gets calculated land allocation.
        /// </summary>
        /// <returns>Calculated land allocation.</returns>
        internal override double GetCalLandAllocation(
            AllocationType type, int period )
        {
            // Every other allocation type gets zero, so this leaf's read-in land is left out of
            // those totals.
            if( type == AllocationType.AnyLand
                || type == AllocationType.Unmanaged )
            {
                return _readinLandAllocation[ period ];
            }

            return 0.0;
        }

        internal override void SetUnmanagedLandProfitRate(
            string regionName, double averageProfitRate, int period )
        {
            double newProfitRate = averageProfitRate;

            if( _isLandExpansionCost )
            {
                double landExpansionCost = _marketplace.GetPrice(
                    _landExpansionCostName, regionName, period );
                newProfitRate -= landExpansionCost;
            }

            // Example: average 50, expansion cost 60, subsidy 5, constraint 0 sums to -5, clamped
            // to 0.
            _profitRate[ period ] = Math.Max( newProfitRate + GetCarbonSubsidy( regionName, period ) + GetLandConstraintCost( regionName, period ), 0.0 );
        }

        /// <summary>
        /// LandNode.GetChildWithHighestShare skips leaves reporting true when includeAllChildren is
        /// false.
        /// </summary>
        public override bool IsUnmanagedLandLeaf => true;
    } // end of UnmanagedLandLeaf
} // end of Xcam.LandAllocators
