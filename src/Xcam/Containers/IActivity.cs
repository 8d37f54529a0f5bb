/*
 * A described unit of work that is calculated for a given period.
 */
namespace Xcam.Containers
{
    public interface IActivity
    {
        string Description { get; }
        void Calc(int period);
    }
}
