/*
 * Holds a start period and a count of active periods. Both the technology and the resource
 * overloads of InitializeTechVintageVector route to one private method that takes the container as
 * a plain object.
 */
using Xcam.Containers;
using Xcam.Sectors;
using Xcam.Resources;

namespace Xcam.Utils
{
    class InitializeTechVectorHelper
    {
        private int startPer;
        private int numPeriodsActive;

        public InitializeTechVectorHelper(int startPer, int numPeriodsActive)
        {
            this.startPer = startPer;
            this.numPeriodsActive = numPeriodsActive;
        }

        internal void InitializeTechVintageVector(Technologies.ITechnology technology)
        {
            InitializeTechVintageVectorImpl(technology);
        }

        internal void InitializeTechVintageVector(Resource resource)
        {
            InitializeTechVintageVectorImpl(resource);
        }

        private void InitializeTechVintageVectorImpl(object container)
        {
        }
    }
}
