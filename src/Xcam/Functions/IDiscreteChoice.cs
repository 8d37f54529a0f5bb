namespace Xcam.Functions
{
    using Xcam.Utils;
    using Xcam.Containers;
    using System.Xml;
    using Xcam.Markets;
    using Common;

    /// <summary>
    /// Commentmodel for choice function elements.
    /// </summary>
    /// <remarks>
    /// Discrete choice functions were originally implemented for XCAM
    /// </remarks>
    public interface IDiscreteChoice : IParsable
    {
        /// <summary>
        /// Initialize below level-specific objects. This method is called below (top-down) for each Land Allocator Item.
        /// </summary>
        /// <param name="regionName">Region name.</param>
        /// <param name="containerName">Container name, used to print debugging info.</param>
        /// <param name="mustShareIncreaseWithValue">Flag to specify if unnormalized share should increase with an increase in value.</param>
        /// <param name="period">The current model period.</param>
        void InitCalc(
            string regionName, string containerName, 
            bool mustShareIncreaseWithValue, int period );

        /// <summary>
        /// Calculates unnormalized share.
        /// </summary>
        /// <param name="shareWeight">Share weight.</param>
        /// <param name="value">Level-specific value.</param>
        /// <param name="period">The current model period.</param>
        /// <returns>Calculated value of the unnormalized share</returns>
        double CalcUnnormalizedShare( MyValue shareWeight, double value, int period );

        /// <summary>
        /// Calculates average value from a logshare and its sum of each level.
        /// </summary>
        /// <param name="unnormalizedShareSum">Sum of the share weights at that level.</param>
        /// <param name="logShareFac">Log of the normalized share.</param>
        /// <param name="period">The current model period.</param>
        /// <returns>Calculated average value.</returns>
        double CalcAverageValue( double unnormalizedShareSum, double logShareFac, int period );

        /// <summary>
        /// Calculates a share weight given an inside share and its profit rate and an outside share and profit rate.
        /// </summary>
        /// <param name="share">Unnormalized share within the lower level (inside level).</param>
        /// <param name="value">Value within the lower level expressed as a natural logarithm.</param>
        /// <param name="anchorShare">Share within the upper level.</param>
        /// <param name="anchorValue">Value within the upper level expressed as a natural logarithm.</param>
        /// <param name="period">The current model period.</param>
        /// <returns>share weight</returns>
        double CalcShareWeight( double share, double value, double anchorShare, double anchorValue, int period );
        
        /// <summary>
        /// Calculates a share weight given that inside share and its value, relative to the outside anchor share and 
        /// anchor value. The anchorShare defaults to 1 making an absolute log share value based on the input value and
        /// the logit exponent. The anchorValue defaults to 0.
        /// </summary>
        /// <param name="share">Unnormalized share within the lower level (inside level).</param>
        /// <param name="value">Value within the lower level expressed as a natural logarithm.</param>
        /// <param name="period">The current model period.</param>
        /// <returns>share weight</returns>
        double CalcShareWeight( double share, double value, int period );

        /// <summary>
        /// Sets base value.
        /// </summary>
        /// <param name="baseValue">base value.</param>
        void SetBaseValue( double baseValue );

        /// <summary>
        /// Getter for the logit exponent.
        /// </summary>
        PeriodVector<double> LogitExponent { get; }

        /// <summary>
        /// Gets Xml Name of this element.
        /// </summary>
        string XmlName { get; }
    }
}
