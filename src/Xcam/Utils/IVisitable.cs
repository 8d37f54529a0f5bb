/*
 * Accepts a visitor for a given period, letting it traverse the object.
 */
namespace Xcam.Utils
{
    public interface IVisitable
    {
        void Accept(IVisitor visitor, int period);
    }
}
