using Xcam.Utils;

namespace Xcam.CarbonModels
{
    /// <summary>
    /// Carbon densities of a leaf whose emissions are not calculated by the leaf itself: the
    /// NodeCarbonCalc of a node above works them out for all its leaves together and stores each
    /// leaf's part here. Without such a node the leaf has no emissions.
    /// </summary>
    public class NoEmissCarbonCalc : LandCarbonDensity
    {
        /// <summary>
        /// Would-be total for the end year of the last return-total pass of the node.
        /// </summary>
        double _returnTotal;

        public NoEmissCarbonCalc()
        {
        }

        public new static string XmlNameStatic { get { return "no-emiss-carbon-calc"; } }
        public override string XmlName { get { return NoEmissCarbonCalc.XmlNameStatic; } }

        /// <summary>
        /// The node reverses a period's emissions for all its leaves, so nothing is done here.
        /// </summary>
        public override void InitCalc( int period )
        {
        }

        /// <summary>
        /// Returns the emissions the node stored for endYear, or in return-total mode the would-be
        /// total of the node's last return-total pass.
        /// </summary>
        public override double Calc( int period, int endYear, CarbonCalcMode calcMode )
        {
            if( calcMode == CarbonCalcMode.eReturnTotal )
            {
                return _returnTotal;
            }
            return _totalEmissions[ endYear ];
        }

        public override void Accept( IVisitor visitor, int period )
        {
            visitor.StartVisitNoEmissCarbonCalc( this, period );
            base.Accept( visitor, period );
            visitor.EndVisitNoEmissCarbonCalc( this, period );
        }

        /// <summary>
        /// Adds (sign 1) or takes back (sign -1) the node's emissions for one year.
        /// </summary>
        internal void AddEmissions( int year, double above, double below, double sign )
        {
            _totalEmissionsAbove[ year ] += sign * above;
            _totalEmissionsBelow[ year ] += sign * below;
            _totalEmissions[ year ] = _totalEmissionsAbove[ year ] + _totalEmissionsBelow[ year ];
        }

        internal void SetCarbonStock( int year, double stock )
        {
            _carbonStock[ year ] = stock;
        }

        internal double ReturnTotal
        {
            get { return _returnTotal; }
            set { _returnTotal = value; }
        }
    }
}
