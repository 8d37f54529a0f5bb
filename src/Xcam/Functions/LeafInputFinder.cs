/*
 * Acts as a visitor that adds each BuildingServiceInput it starts visiting to a list, in visit
 * order, exposed through Inputs.
 */
using System.Collections.Generic;
using Xcam.Containers;
using Xcam.Utils;

namespace Xcam.Functions
{
    class LeafInputFinder : DefaultVisitor
    {
        List<IInput> _inputs = new List<IInput>();

        internal List<IInput> Inputs => _inputs;

        public override void StartVisitBuildingServiceInput(BuildingServiceInput buildingServiceInput, int period)
        {
            _inputs.Add(buildingServiceInput);
        }
    }
}
