/*
 * Per-camera color correction settings: an on/off flag and a set of polynomial coefficients for
 * each channel. The disabled instance is what ColorCorrectionFilter uses when no settings exist
 * for a model.
 */
using Newtonsoft.Json;

namespace Silhouette.Processing.ScanDataRecord.ColorCorrection
{
    public sealed class ColorCorrectionSettings
    {
        public static readonly ColorCorrectionSettings Disabled = 
            new ColorCorrectionSettings(false, null, null, null);

        [JsonConstructor]
        public ColorCorrectionSettings(bool enabled,
            ColorCorrectionCoefficients red, ColorCorrectionCoefficients green, ColorCorrectionCoefficients blue)
        {
            // A channel given as null, including one missing from JSON, gets identity
            // coefficients. The other channels can then be corrected while this one stays
            // unchanged.
            Red = red ?? ColorCorrectionCoefficients.IdentityCoefficients;
            Green = green ?? ColorCorrectionCoefficients.IdentityCoefficients;
            Blue = blue ?? ColorCorrectionCoefficients.IdentityCoefficients;
            Enabled = enabled;
        }

        public bool Enabled { get; }
        public ColorCorrectionCoefficients Red{ get; }
        public ColorCorrectionCoefficients Green { get; }
        public ColorCorrectionCoefficients Blue { get; }
    }
}
