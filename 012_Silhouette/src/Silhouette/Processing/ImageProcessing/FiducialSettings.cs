/*
 * Holds the tunable limits for fiducial detection, with defaults set in the constructor.
 * LocateFiducial checks Valid before any pixel work and converts the relative diameters to pixels
 * with DiameterPixelLimits.
 */
using System;

namespace Silhouette.Processing.ImageProcessing
{
    public class FiducialSettings
    {
        public double InitialThresholdFactor { get; set; }
        public double MaxSkew { get; set; }
        public Tuple<double, double> CompactnessLimits { get; set; }
        public double MaxPixelSkew { get; set; }
        public double MinPixelDensity { get; set; }
        public Tuple<double, double> DiameterRelativeLimits { get; set; }

        /// <summary>
        /// The order of the pair does not matter, since the smaller limit always comes first. With
        /// the defaults and a 2000-pixel side, 24.8 rounds to 25 and 471.2 to 471; Math.Round sends
        /// halves to the even neighbour.
        /// </summary>
        public Tuple<int, int> DiameterPixelLimits(int imageDimension)
        {
            return new Tuple<int, int>(
                Convert.ToInt32(Math.Round(Math.Min(DiameterRelativeLimits.Item1, DiameterRelativeLimits.Item2) * imageDimension)),
                Convert.ToInt32(Math.Round(Math.Max(DiameterRelativeLimits.Item1, DiameterRelativeLimits.Item2) * imageDimension))
                );
        }

        public bool Valid
        {
            get
            {
                // A null tuple makes the lifted comparisons false and NaN fails every comparison,
                // so either one leaves the settings invalid.
                bool valid = true;
                valid &= !double.IsInfinity(InitialThresholdFactor) && InitialThresholdFactor > 0;
                valid &= DiameterRelativeLimits != null;
                valid &= DiameterRelativeLimits?.Item1 >= 0d;
                valid &= DiameterRelativeLimits?.Item1 <= 1d;
                valid &= DiameterRelativeLimits?.Item2 >= 0d;
                valid &= DiameterRelativeLimits?.Item2 <= 1d;
                valid &= MaxSkew >= 1d;
                valid &= CompactnessLimits != null;
                valid &= CompactnessLimits?.Item1 >= 0d;
                valid &= CompactnessLimits?.Item1 <= 1d;
                valid &= CompactnessLimits?.Item2 >= 0d;
                valid &= CompactnessLimits?.Item2 <= 1d;
                valid &= MaxPixelSkew >= 0d;
                valid &= MinPixelDensity >= 0d;
                valid &= MinPixelDensity <= 1d;

                return valid;
            }
        }

        public FiducialSettings()
        {
            InitialThresholdFactor = 3;
            DiameterRelativeLimits = new Tuple<double, double>(0.0124, 0.2356);
            MaxSkew = 1.3;
            CompactnessLimits = new Tuple<double, double>(0.7, 0.81);
            MaxPixelSkew = 0.8;
            MinPixelDensity = 0.9;
        }
    }
}
