namespace Xcam.Utils
{
    /// <summary>Marks an object that is parsed from the input XML and written back to it.</summary>
    public interface IRoundTrippable
    {
    }
}
