/*
 * Holds one read-in coefficient as an intensity and offers its reciprocal as an efficiency;
 * CompleteInit clamps a negative value to zero.
 */
using Common;
using Xcam.Utils;

namespace Xcam.Functions
{
    class Intensity : ICoefficient, IRoundTrippable
    {
        double _readInIntensity; // generally read-in from an XML 'coefficient' element.

        public Intensity(double intensity)
        {
            _readInIntensity = intensity;
        }

        public static string XmlNameStatic => "coefficient";

        public double Coefficient
        {
            get { return _readInIntensity; }
            set { _readInIntensity = value; }
        }

        /// <summary>
        /// Intensity 0.25 reads as efficiency 4, and setting efficiency 4 stores 0.25; an intensity
        /// of zero reads as infinity.
        /// </summary>
        public double Efficient { get => 1/_readInIntensity; set => _readInIntensity = 1/value; }

        public virtual void CompleteInit()
        {
            if (_readInIntensity < 0)
                _readInIntensity = 0;
        }
        
        public virtual ICoefficient Clone()
        {
            // The only field is a double, so the copy is fully independent.
            return MemberwiseClone() as ICoefficient;
        }
        
    }
}
