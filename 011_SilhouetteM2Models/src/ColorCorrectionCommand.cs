/*
 * Describes a color-correction request: laser, flash and torch switches, a byte flash power and
 * 16-bit gains for each color channel. It can be filled through properties or all at once through
 * the constructor.
 */
namespace Silhouette.M2.Models
{
    public class ColorCorrectionCommand
    {
        /// <summary>
        /// Leaves every switch false and every number zero.
        /// </summary>
        public ColorCorrectionCommand()
        {
        }

        /// <summary>
        /// Arguments map in order: redGain, greenGain and blueGain go to the matching
        /// ...ChannelGain properties.
        /// </summary>
        public ColorCorrectionCommand(bool laserOn, bool flashOn, bool torchOn, byte flashPower, ushort redGain, ushort greenGain, ushort blueGain)
        {
            this.LaserOn = laserOn;
            this.FlashOn = flashOn;
            this.TorchOn = torchOn;
            this.FlashPower = flashPower;
            this.RedChannelGain = redGain;
            this.GreenChannelGain = greenGain;
            this.BlueChannelGain = blueGain;
        }

        public bool LaserOn { get; set; }

        public bool FlashOn { get; set; }

        public bool TorchOn { get; set; }

        public byte FlashPower { get; set; }

        public ushort RedChannelGain { get; set; }

        public ushort GreenChannelGain { get; set; }

        public ushort BlueChannelGain { get; set; }
    }
}
