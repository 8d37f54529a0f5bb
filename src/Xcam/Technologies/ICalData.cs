namespace Xcam.Technologies
{
    /// <summary>Calibration data of a technology: the output it is calibrated to.</summary>
    public interface ICalData : Xcam.Utils.IParsable
    {
    }

    /// <summary>Marks an object that takes investment (subsectors and technologies).</summary>
    public interface IInvestable
    {
    }
}
