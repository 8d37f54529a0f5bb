/*
 * Holds a read-in efficiency and exposes it as a coefficient, which is its reciprocal. For
 * example, an efficiency of 0.8 reads back as a coefficient of 1.25, and setting the coefficient
 * to 2 stores an efficiency of 0.5.
 */
using Xcam.Utils;

namespace Xcam.Functions
{
    class Efficiency : ICoefficient, IRoundTrippable
    {
        private double _readInEfficiency;

        public Efficiency(double efficiency)
        {
            _readInEfficiency = efficiency;
        }
        public static string XmlNameStatic => "efficiency";

        /// <summary>
        /// Both directions divide, so a zero on either side gives an infinite value on the other.
        /// </summary>
        public double Coefficient
        {
            get => 1 / _readInEfficiency;
            set => _readInEfficiency = 1 / value;
        }

        /// <summary>
        /// An efficiency below Util.SmallNumber, including zero or a negative value, is replaced by
        /// 1 with a warning. This keeps the reciprocal in Coefficient finite.
        /// </summary>
        public virtual void CompleteInit()
        {
            if (_readInEfficiency < Util.SmallNumber)
            {
                string msg = string.Format("Resetting invalid efficiency to 1.");
                Logger.Default.Log(Logger.Level.Warning, msg);
                _readInEfficiency = 1;
            }
        }

        /// <summary>
        /// The only field is a double, so the memberwise copy is fully independent of the original.
        /// </summary>
        public virtual ICoefficient Clone()
        {
            return this.MemberwiseClone() as ICoefficient;
        }
    }
}
