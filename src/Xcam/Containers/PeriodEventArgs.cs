/*
 * Carries one period's progress to PeriodEvent handlers: the period, whether it has finished, and
 * a calculation count.
 */
using System;

namespace Xcam.Containers
{
    public class PeriodEventArgs : EventArgs
    {
        public int Period;
        public bool IsComplete;
        public int PeriodCalcCount;
        public PeriodEventArgs(int period, bool complete, int periodCalcCount)
        {
            this.Period = period;
            this.IsComplete = complete;
            this.PeriodCalcCount = periodCalcCount;
        }
    }

}
