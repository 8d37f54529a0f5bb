/*
 * Builds a fixed set of eight ratios from the children of one XML element. Each child is matched
 * by its exact name, its text is converted to double by XmlHelper.GetValue, and the value is
 * stored in the matching property. Only the constructor writes them, since every setter is
 * private.
 */
using System;
using System.Xml;
using Xcam.Utils;

namespace Xcam.Containers
{
    /// <summary>
    /// Load-duration split of electricity: the shares of peak, subpeak and offpeak hours in the
    /// load, and the shares of peak, intermediate and base generation in peak and subpeak hours.
    /// </summary>
    public class LoadDurationCurve
    {
        public LoadDurationCurve(XmlNode node)
        {
            // Children are read in document order, so an element that appears twice leaves its
            // later value. A ratio whose element is absent keeps the default 0. No relation
            // between the ratios is enforced here.
            foreach (XmlNode child in node.ChildNodes)
            {
                // Names are compared with case-sensitive ordinal equality, so
                // "Peak-Hour-Load-Ratio" would reach the unknown-node branch.
                if (child.Name == "peak-hour-load-ratio")
                {
                    PeakHourLoadRatio = XmlHelper.GetValue<double>(child);
                }
                else if (child.Name == "subpeak-hour-load-ratio")
                {
                    SubPeakHourLoadRatio = XmlHelper.GetValue<double>(child);
                }
                else if (child.Name == "offpeak-hour-load-ratio")
                {
                    OffPeakHourLoadRatio = XmlHelper.GetValue<double>(child);
                }
                else if (child.Name == "peak-generation-in-peak-hour-ratio")
                {
                    PeakGenerationInPeakHourRatio = XmlHelper.GetValue<double>(child);
                }
                else if (child.Name == "intermediate-generation-in-peak-hour-ratio")
                {
                    IntermediateGenerationInPeakHourRatio = XmlHelper.GetValue<double>(child);
                }
                else if (child.Name == "base-generation-in-peak-hour-ratio")
                {
                    BaseGenerationInPeakHourRatio = XmlHelper.GetValue<double>(child);
                }
                else if (child.Name == "intermediate-generation-in-subpeak-hour-ratio")
                {
                    IntermediateGenerationInSubPeakHourRatio = XmlHelper.GetValue<double>(child);
                }
                else if (child.Name == "base-generation-in-subpeak-hour-ratio")
                {
                    BaseGenerationInSubPeakHourRatio = XmlHelper.GetValue<double>(child);
                }
                else if (child.Name == "#comment")
                {
                    // ignore
                }
                else
                {
                    // Any other node name, such as #text for stray text, is handed to
                    // XmlHelper.ProcessUnknownNode along with this object.
                    XmlHelper.ProcessUnknownNode(this, child.Name);
                }
            }
        }

        public double PeakHourLoadRatio { get; private set; }
        public double SubPeakHourLoadRatio { get; private set; }
        public double OffPeakHourLoadRatio { get; private set; }
        /// <summary>
        /// Subpeak hours get only intermediate and base shares; no peak-generation element is read
        /// for them.
        /// </summary>
        public double PeakGenerationInPeakHourRatio { get; private set; }
        public double IntermediateGenerationInPeakHourRatio { get; private set; }
        public double BaseGenerationInPeakHourRatio { get; private set; }
        public double IntermediateGenerationInSubPeakHourRatio { get; private set; }
        public double BaseGenerationInSubPeakHourRatio { get; private set; }
    }
}
