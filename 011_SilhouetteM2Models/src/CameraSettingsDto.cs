/*
 * Holds three integer camera settings, each zero until set.
 */
namespace Silhouette.M2.Models
{
    public class CameraSettingsDto
    {
        public int IdleTimeNoImages { get; set; }

        public int IdleTimeoutWithImagesCount { get; set; }

        public int SleepTimeBeforeTurnOff { get; set; }
    }
}
