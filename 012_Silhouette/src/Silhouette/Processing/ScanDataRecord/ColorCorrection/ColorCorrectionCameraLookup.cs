/*
 * Pairs a camera model with its optional pixel lookup table. Enabled is true exactly when a table
 * was supplied, and ColorCorrectionFilter checks it before changing any pixels.
 */
namespace Silhouette.Processing.ScanDataRecord.ColorCorrection
{
    public sealed class ColorCorrectionCameraLookup
    {
        public ColorCorrectionCameraLookup(CameraModel cameraModel, ColorCorrectionPixelLookupTable lookupTable)
        {            
            CameraModel = cameraModel;
            Enabled = lookupTable != null;
            LookupTable = lookupTable;
        }

        public bool Enabled { get; }
        public CameraModel CameraModel { get; }
        public ColorCorrectionPixelLookupTable LookupTable { get; }
    }
}
