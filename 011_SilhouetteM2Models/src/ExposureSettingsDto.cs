/*
 * Pairs an integer gain with a double-precision exposure value.
 */
namespace Silhouette.M2.Models
{
    public class ExposureSettingsDto
    {
        public int Gain { get; set; }

        public double Exposure { get; set; }

    }
}
