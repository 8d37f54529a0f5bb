/*
 * Parsable predicate deciding whether a solution info entry is accepted.
 */
using Xcam.Utils;




namespace Xcam.Solutions
{
    interface ISolutionInfoFilter : IParsable
    {
        bool AcceptSolutionInfo(SolutionInfo solutionInfo);
    }
}
