namespace Xcam.Containers
{
    /// <summary>
    /// A region's national accounts for one period; a fresh one is made every period.
    /// </summary>
    public class NationalAccount
    {
    }
}
