/*
 * Holds the five coefficients of a fourth-degree polynomial, A0 + A1·x + A2·x² + A3·x³ + A4·x⁴.
 * ColorCorrectionPixelLookupTable evaluates it for every channel value from 0 to 255. Instances
 * can be built from JSON through the marked constructor.
 */
using Newtonsoft.Json;

namespace Silhouette.Processing.ScanDataRecord.ColorCorrection
{
    public sealed class ColorCorrectionCoefficients
    {
        /// <summary>
        /// With (0, 1, 0, 0, 0) the polynomial is f(x) = x, so each channel value maps to itself;
        /// for example 200 stays 200.
        /// </summary>
        public static readonly ColorCorrectionCoefficients IdentityCoefficients
            = new ColorCorrectionCoefficients(0, 1, 0, 0, 0);

        [JsonConstructor]
        public ColorCorrectionCoefficients(double a0, double a1, double a2,
            double a3, double a4)
        {
            A0 = a0;
            A1 = a1;
            A2 = a2;
            A3 = a3;
            A4 = a4;
        }

        public double A0 { get; }
        public double A1 { get; }
        public double A2 { get; }
        public double A3 { get; }
        public double A4 { get; }
    }
}
