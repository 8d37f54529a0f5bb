namespace Xcam.Technologies
{
    /// <summary>
    /// Has no members and is not referenced in the shown code.
    /// </summary>
    class TechnologyType
    {
    }
}
