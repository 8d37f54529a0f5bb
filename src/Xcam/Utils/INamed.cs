/*
 * Exposes a read-only name for items identified by name.
 */
namespace Xcam.Utils
{
    public interface INamed
    {
        string Name { get; }
    }
}
