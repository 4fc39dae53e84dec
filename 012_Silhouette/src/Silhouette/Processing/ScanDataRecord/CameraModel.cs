using System.ComponentModel;

namespace Silhouette.Processing.ScanDataRecord
{
    /// <summary>
    /// Represents the camera model that was used in recording the capture
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum CameraModel
    {
        /// <summary>
        /// Not specified
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The Silhouette RDM Version is the "Dummy Scanner", used with the Emulator. Not to be confused with the "Dummy Scanner M2"!
        /// </summary>
        DummyScanner = 1,

        /// <summary>
        /// The Silhouette RDM Version is the "DummyScannerM2", used for testing implementations that work with RDMM2.
        /// </summary>
        DummyScannerM2 = 2,

        /// <summary>
        /// The Silhouette RDM Version is the "Star3MP" scanner.
        /// </summary>
        SilhouetteStar3MP = 2000,

        /// <summary>
        /// The Silhouette RDM Version is the "Star5MP" scanner.
        /// </summary>
        SilhouetteStar5MP = 2005,

        /// <summary>
        /// The Silhouette RDM Version is the "StarM2" scanner.
        /// </summary>
        SilhouetteStarM2 = 2010
    }
}
