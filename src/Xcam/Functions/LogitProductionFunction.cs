/*
 * Reuses the nested CES demand and cost formulas unchanged, adding no members.
 */
namespace Xcam.Functions
{
    class LogitProductionFunction : NestedCESProductionFunction 
    {
    }
}
