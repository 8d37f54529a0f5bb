namespace Xcam.Technologies
{
    using Common;
    using Xcam;
    using Util = Xcam.Utils.Util;

    /// <summary>
    /// Class which holds physical output for a generic sector.
    /// Contains an amount produced. Has no units, actual number containts thousands, millions etc.
    /// </summary>
    internal class GenericOutput : PrimaryOutput
    {
        public GenericOutput(string sectorName):base(sectorName, "")
        {
        }

        public override string XmlReportingName
        {
            get { return "output-generic"; }
        }

        /// <summary>
        /// Set primary output. This is the amount produced by the technology.
        /// </summary>
        /// <param name="primaryOutput">Value to set for the primary output.</param>
        /// <param name="regionName">Not used.</param>
        /// <param name="captureComponent">Not used.</param>
        /// <param name="period">The period.</param>
        public override void SetPhysicalOutput(double primaryOutput, string regionName, ICaptureComponent captureComponent, int period)
        {
            // Negative production fails the assert.
            Util.Assert(primaryOutput >= 0);
            // Only stores the value. Unlike FractionalSecondaryOutput, nothing is added to market
            // supply here.
            _physicalOutputs[period] = primaryOutput;
        }

        public override string GetOutputUnits(string regionName)
        {
            // No units, since the values carry their own scale.
            return "";
        }
    }
}
