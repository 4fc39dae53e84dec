using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Silhouette.Processing.Calibration
{
    /// <summary>
    /// RDM M2 Calibration Model
    /// </summary>
    public class RadialDistortionModelCoefficients
    {
        /// <summary>
        /// Validates and returns a <see cref="RadialDistortionModelCoefficientsValidation" /> for results
        /// </summary>
        /// <returns></returns>
        public RadialDistortionModelCoefficientsValidation Validate()
        {
            // Checks run in this order and stop at the first failure, so only one error is ever
            // reported. A null array and an empty array fail the same way.
            if (TanDistortedCoefficients == null || TanDistortedCoefficients.Length == 0)
                return new RadialDistortionModelCoefficientsValidation(
                    "TanDistortedCoefficicients are required");

            if (TanUndistortedCoefficients == null || TanUndistortedCoefficients.Length == 0)
                return new RadialDistortionModelCoefficientsValidation(
                    $"{nameof(TanUndistortedCoefficients)} are required");

            // Only the counts are compared. The coefficient values themselves are not inspected.
            if (TanDistortedCoefficients.Length != TanUndistortedCoefficients.Length)
                return new RadialDistortionModelCoefficientsValidation(
                    $"TanDistortedCoefficicients and {nameof(TanUndistortedCoefficients)} must have the same number of coeffiectients");

            // Returns the shared Success instance. FocalLength, PixelSize and
            // MaxTanUndistortedAngle are never checked here.
            return RadialDistortionModelCoefficientsValidation.Success;
        }

        /// <summary>
        /// Focal length in pixels
        /// </summary>
        public double FocalLength { get; set; }

        /// <summary>
        /// Pixel size in mm
        /// </summary>
        public double PixelSize { get; set; }

        /// <summary>
        /// Maximum Tangent Undistorted Angle
        /// </summary>
        public double MaxTanUndistortedAngle { get; set; }

        /// <summary>
        /// Array of double values for the Tangent Undistorted Coefficients
        /// </summary>
        public double[] TanUndistortedCoefficients { get; set; }

        /// <summary>
        /// Array of double values for the Tangent Distorted Coefficients
        /// </summary>
        public double[] TanDistortedCoefficients { get; set; }

        /// <summary>
        /// Pring the RDM calibration data
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder b = new StringBuilder();
            b.AppendLine("RDM M2 Coefficients");
            b.AppendLine($"Focal Length: {FocalLength}");
            b.AppendLine($"Pixel Size: {PixelSize}");
            b.AppendLine($"Max Tan Unistorted Angle: {MaxTanUndistortedAngle}");

            // A null coefficient array prints as an empty list. The
            // coefficients use the invariant culture, while the scalar lines above use the current
            // one. Under a comma-decimal culture, 0.5 prints as "0,5" above but as "0.5" here.
            string tuc = String.Join(", ", (TanUndistortedCoefficients ?? new double[0]).Select(a => a.ToString(CultureInfo.InvariantCulture)));
            b.AppendLine($"Tan Undistorted Coefficients: {tuc}");

            string tdc = String.Join(", ", (TanDistortedCoefficients ?? new double[0]).Select(a => a.ToString(CultureInfo.InvariantCulture)));
            b.AppendLine($"Tan Distorted Coefficients: {tdc}");
            return b.ToString();
        }
    }
}
