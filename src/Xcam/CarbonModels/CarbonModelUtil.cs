using Xcam.Utils;

namespace Xcam.CarbonModels
{
    class CarbonModelUtil
    {
        public static int SoilTimeScale { get { return 40; } }

        /// <summary>
        /// Returns the carbon model start year. This is the modeltime carbon model start year if set,
        /// otherwise the modeltime start year.
        /// </summary>
        public static int StartYear
        {
            get
            {
                int startYear = Modeltime.Instance.CarbonModelStartYear;
                // A value of -1 means no carbon model start year was set, so the model start year
                // is used.
                return ( startYear != -1 ) ? startYear : Modeltime.Instance.StartYear;
            }
        }

        /// <summary>
        /// Simple passthrough function that returns the modeltime values
        /// </summary>
        public static int EndYear { get { return Modeltime.Instance.EndYear; } }
    
    }
}
