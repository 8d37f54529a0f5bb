using System.Collections.Generic;

using Xcam.Containers;
using F = Xcam.Functions;
using Mrk = Xcam.Markets;

namespace Xcam.Utils
{
    static class FunctionUtil
    {
        /// <summary>
        /// Returns 0 when the market is absent and mustExist is false, so a missing market counts
        /// as zero emissions.
        /// </summary>
        internal static double GetCO2Coef(string regionName, string goodName, int period, Mrk.Marketplace mp, bool mustExist = true) {
            Info info = mp.GetMarketInfo(goodName, regionName, period, mustExist);
            if(info == null)
                return 0;
            return info.GetDouble("CO2coefficient", false);
        }

        /// <summary>
        /// Matches inputs by name; an input that has no counterpart in the current list is warned
        /// about and skipped rather than failing.
        /// </summary>
        internal static void CopyInputParamsForward(List<F.IInput> prevInputs, List<F.IInput> currInputs, int period) {
            foreach(F.IInput prevInput in prevInputs) {
                F.IInput currInput = GetInput(currInputs, prevInput.Name);
                if(currInput == null) {
                    string message = string.Format("Input {0} does not have a matching input in the next period.",prevInput.Name);
                    Logger.Default.Log(Logger.Level.Warning, message);
                    continue;
                }
                currInput.CopyParam(prevInput, period);
            }
        }

        /// <summary>
        /// Linear search by exact name; returns the first match or null.
        /// </summary>
        internal static F.IInput GetInput(List<F.IInput> inputs, string inputName) {
            foreach(F.IInput input in inputs) {
                if(input.Name == inputName)
                    return input;
            }
            return null;
        }

        //! Computes automatically all the leaf inputs from a given nested input.
        /*! \param nestedInput this is the pointer to the initial nestedInput,
    * that is going to be used as root to search for the Leaf Inputs.
    * \return A vector of the final set of Leaf Inputs. A Leaf input
    * is the deepest level input from the given nestedInput. So a Leaf input just contains an Input object and it is not going to contain another middle NestedInput objects.
    *
    *Example:
    * \code
                      Input    Input        
    *                      \   /
    *       Input           MiddleNestedInput
    *              \       /                     
    *               FinalNestedInput
    * \endcode
    * This function will return the Leaf inputs = { Input (far from the left of figure),
    * and the two inputs that are under the middleNestedInput }
    *
    * \pre nestedInput != 0
    */
        internal static List<F.IInput> GetLeafInputs(F.INestedInput nestedInput) {
            // Only logs on null; the Accept call below would still throw on a null argument.
            Util.Assert(nestedInput != null, "GetLeafInputs", @"D:\Proejct_VS\Main\src\XcamCore\Util\base\Util.cs" );

            F.LeafInputFinder finder = new F.LeafInputFinder();
            // The visitor collects the leaves while walking the tree; -1 is passed as the period.
            nestedInput.Accept(finder, -1);
            return finder.Inputs;
        }

        /*!
     * \brief Returns the hours per year used in the model.
     * \return Hours per year.
     */

        public static double HOURS_PER_YEAR {
            // 365.25 days times 24 hours, so leap years are averaged in.
            get { return 8766.0; }
        }

        /*!
     * \brief Returns the hours per day used in the model.
     * \return Hours per day.
     */

        public static double HOURS_PER_DAY {
            get { return 24.0; }
        }

        /*!
     * \warning This constant is shared with Electric Sector.
     * \return GJ per kwh
     */
        public static double GJ_PER_KWH {
            get { return 0.003600457; }
        }

        //! Get the physical demand from all the inputs for period t.
        internal static double GetPhysicalDemandSum(List<F.IInput> inputs, int period) {
            double physicalDemand = 0;
            for(int i = 0; i < inputs.Count; i++) {
                physicalDemand += inputs[i].GetPhysicalDemand(period);
            }
            return physicalDemand;
        }

        //! Calculate energy service Price received
        /*! \return priceReceived  price in $/kWh. */
        internal static double GetPriceReceived(string regionName, string goodName, int period, Mrk.Marketplace mp) {
            // Logs if the region name is passed where the good name belongs, which would catch
            // swapped arguments.
            Util.Assert(goodName != "USA", "GetPriceReceived", @"D:\Proejct_VS\Main\src\XcamCore\Util\base\Util.cs");
            Info info = mp.GetMarketInfo(goodName, regionName, period, true);
            Util.Assert(info != null, "GetPriceReceived", @"D:\Proejct_VS\Main\src\XcamCore\Util\base\Util.cs");
            // The true flag asks for the value to exist in the market info.
            return info.GetDouble("priceReceived", true);

        }
    }
}
