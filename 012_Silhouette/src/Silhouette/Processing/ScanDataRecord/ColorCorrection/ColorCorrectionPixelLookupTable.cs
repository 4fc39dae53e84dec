/*
 * Turns ColorCorrectionSettings into three 256-entry byte tables, one each for red, green and
 * blue. Each entry i holds the channel's polynomial evaluated at i, rounded and clamped to a byte.
 * ColorCorrectionFilter then maps each pixel channel value straight through its table.
 */
using System;
using Silhouette.Common;

namespace Silhouette.Processing.ScanDataRecord.ColorCorrection
{
    public sealed class ColorCorrectionPixelLookupTable
    {
        private const int LookupArrayCount = 256;

        public byte[] Red { get; }
        public byte[] Green { get; }
        public byte[] Blue { get; }

        /// <summary>
        /// Private so that tables come only from Create. Every array is checked to be non-null with
        /// exactly 256 entries, so the filter can index any byte value safely.
        /// </summary>
        private ColorCorrectionPixelLookupTable(byte[] red, byte[] green, byte[] blue)
        {
            Red = red ?? throw new ArgumentNullException(nameof(red));
            Green = green ?? throw new ArgumentNullException(nameof(green));
            Blue = blue ?? throw new ArgumentNullException(nameof(blue));
            if (red.Length != LookupArrayCount)
                throw new ArgumentException("Lookup table must have 256 elements", nameof(red));
            if (blue.Length != LookupArrayCount)
                throw new ArgumentException("Lookup table must have 256 elements", nameof(blue));
            if (green.Length != LookupArrayCount)
                throw new ArgumentException("Lookup table must have 256 elements", nameof(green));            
        }

        public static ColorCorrectionPixelLookupTable Create(ColorCorrectionSettings settings)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));

            var red = CalculateLookupTable(settings.Red);
            var blue = CalculateLookupTable(settings.Blue);
            var green = CalculateLookupTable(settings.Green);

            return new ColorCorrectionPixelLookupTable(red, green, blue);
        }

        /// <summary>
        /// Evaluates the polynomial for each possible channel value 0 to 255, so per-pixel work
        /// later is a single array read.
        /// </summary>
        private static byte[] CalculateLookupTable(ColorCorrectionCoefficients coefficients)
        {
            var lookupArray = new byte[LookupArrayCount];
            for (int i = 0; i < LookupArrayCount; i++)
            {
                lookupArray[i] = CalculateLookupTable(i, coefficients);
            }

            return lookupArray;
        }

        private static byte CalculateLookupTable(double x, ColorCorrectionCoefficients coefficients)
        {
            double value = coefficients.A4 * Math.Pow(x, 4) + coefficients.A3 * Math.Pow(x, 3)
                + coefficients.A2 * Math.Pow(x, 2) + coefficients.A1 * x + coefficients.A0;

            // Math.Round uses round-half-to-even by default, so 126.5 becomes 126 and 127.5
            // becomes 128. For example, with A1 = 1.1 and the rest 0, input 200 gives 220. Input
            // 250 gives 275, which goes through Clamp(0, 255) before the cast to byte.
            double roundedValue = Math.Round(value);
            int clampedValue = ((int)roundedValue).Clamp(0, 255);
            return (byte)clampedValue;
        }
    }
}
