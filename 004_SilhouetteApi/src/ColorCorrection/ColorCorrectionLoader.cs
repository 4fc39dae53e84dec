/*
 * Feeds color correction settings to ColorCorrectionFilter by resetting it and installing
 * LoadSettings, which reads a JSON entry per camera model from Configuration.
 */
using Newtonsoft.Json;

using Silhouette.DataAccess.Domain;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Processing.ScanDataRecord.ColorCorrection;

namespace Silhouette.Api.ColorCorrection
{
    public static class ColorCorrectionLoader
    {
        public static void Init()
        {
            ColorCorrectionFilter.Reset();
            ColorCorrectionFilter.Settings = LoadSettings;
        }

        public static ColorCorrectionSettings LoadSettings(CameraModel cameraModel)
        {
            // Entry names use the enum's integer value, so a model with value 3 reads
            // color-correction.3; a missing entry yields null.
            var config = Configuration.GetByName($"color-correction.{(int)cameraModel}");
            if (config != null)
            {
                var correction = JsonConvert.DeserializeObject<ColorCorrectionSettings>(config.Value);
                return correction;
            }
            return null;
        }
    }
}
