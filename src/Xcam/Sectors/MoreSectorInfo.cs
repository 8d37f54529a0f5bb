using Xcam.Utils;

namespace Xcam.Sectors
{
    /// <summary>
    /// Marker type with no members of its own; it is passed to subsector InitCalc and may be null
    /// there.
    /// </summary>
    public class MoreSectorInfo : IRoundTrippable, IParsable
    {
        public static string XmlNameStatic { get { return "moreSectorInfo"; } }
    }
}
