/*
 * Bundles a full set of capture options for one command. It covers light switches, flash power,
 * channel gains, image-processing toggles, white balance mode, output file settings, starting
 * exposure and gain, and frame averaging. The first seven properties mirror
 * ColorCorrectionCommand. The parameterless constructor gives every property a default, so callers
 * change only what differs.
 */
namespace Silhouette.M2.Models
{
    public class StarSDRCommand
    {
        /// <summary>
        /// Defaults: laser and flash on, torch off, and flash power 3. All three channel gains are
        /// 1024. Edge enhancement, gamma, lens correction and special effects are on. Scaling, UV
        /// averaging, image saving and verbose output are off. White balance is manual. Starting
        /// texture exposure is 6 and laser exposure is 10, each with gain 1, and one frame is
        /// averaged.
        /// </summary>
        public StarSDRCommand()
        {
            this.LaserOn = true;
            this.FlashOn = true;
            this.TorchOn = false;
            this.FlashPower = 3;
            this.RedChannelGain = 1024;
            this.BlueChannelGain = 1024;
            this.GreenChannelGain = 1024;
            this.EdgeEnhancement = true;
            this.Gamma = true;
            this.Scaling = false;
            this.UVAverage = false;
            this.LensCorrection = true;
            this.WhiteBalance = WHITEBALANCE.MANUAL;
            this.SpecialDigitalEffects = true;
            this.SaveAllImages = false;
            this.SaveYUVtoBMP = false;
            this.Verbose = false;
            this.OutputDirectory = "/var/logs";
            this.OutputFileName = "image";
            this.ColorCorrectionFileName = string.Empty;
            this.InitialTextureExposure = 6;
            this.InitialTextureGain = 1;
            this.InitialLaserExposure = 10;
            this.InitialLaserGain = 1;
            this.AverageNFrames = 1;
        }

        public bool LaserOn { get; set; }

        public bool FlashOn { get; set; }

        public bool TorchOn { get; set; }

        public byte FlashPower { get; set; }

        public ushort RedChannelGain { get; set; }

        public ushort GreenChannelGain { get; set; }

        public ushort BlueChannelGain { get; set; }

        public bool EdgeEnhancement { get; set; }

        public bool Gamma { get; set; }

        public bool Scaling { get; set; }

        public bool UVAverage { get; set; }

        public bool LensCorrection { get; set; }

        /// <summary>
        /// The explicit values 0, 1 and 2 fix each member's number, so reordering the members would
        /// not change them.
        /// </summary>
        public enum WHITEBALANCE
        {
            OFF = 0,
            MANUAL = 1,
            AUTO = 2
        }

        public WHITEBALANCE WhiteBalance { get; set; }

        public bool SpecialDigitalEffects { get; set; }

        public bool SaveAllImages { get; set; }

        public bool SaveYUVtoBMP { get; set; }

        public bool Verbose { get; set; }

        public string? OutputDirectory { get; set; }

        public string? OutputFileName { get; set; }

        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public string? ColorCorrectionFileName { get; set; }

        public float InitialTextureExposure { get; set; }

        public float InitialLaserExposure { get; set; }

        public float InitialTextureGain { get; set; }

        public float InitialLaserGain { get; set; }

        public uint AverageNFrames { get; set; }
    }
}
