/*
 * Holds five on/off switches for three lasers and two LEDs. They can be set through properties or
 * through one constructor that takes them in that order.
 */
namespace Silhouette.M2.Models
{
    public class LaserLedCommand
    {
        /// <summary>
        /// Leaves all five switches off.
        /// </summary>
        public LaserLedCommand()
        {
        }

        public LaserLedCommand(bool laser1, bool laser2, bool laser3, bool led1, bool led2)
        {
            this.Laser1 = laser1;
            this.Laser2 = laser2;
            this.Laser3 = laser3;
            this.LED1 = led1;
            this.LED2 = led2;
        }

        public bool Laser1 { get; set; }

        public bool Laser2 { get; set; }

        public bool Laser3 { get; set; }

        public bool LED1 { get; set; }

        public bool LED2 { get; set; }
    }
}
