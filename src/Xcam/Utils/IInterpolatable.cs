/*
 * Interpolates an item for a year from its previous and next items and their years.
 */
namespace Xcam.Utils
{
    public interface IInterpolatable
    {
        void DoInterpolations(int year, int previousYear, int nextYear, IInterpolatable previousItem, IInterpolatable nextItem);
    }
}
