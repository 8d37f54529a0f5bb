/*
 * Contract for a climate model exposing its carbon start year, initialization and visitor access.
 */
using Xcam.Utils;

namespace Xcam.Climates
{
    public interface IClimateModel
    {
        int CarbonModelStartYear { get; }

        void CompleteInit();
        void Accept(IVisitor visitor, int period);
    }
}
