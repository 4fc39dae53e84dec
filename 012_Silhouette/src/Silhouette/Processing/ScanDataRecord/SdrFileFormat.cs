using System;
using System.ComponentModel;

namespace Silhouette.Processing.ScanDataRecord
{
    /// <summary>
    /// Different SDR file format types enumerated
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    enum SdrFileFormat
    {
        /// <summary>
        /// Unknown 
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Sdr file format 
        /// </summary>
        [Description("Silhouette Star")]
        Star = 1,

        /// <summary>
        /// Sdr file format 
        /// </summary>
        [Description("Silhouette Lite")]
        Lite = 2,

        /// <summary>
        /// Sdr file format 
        /// </summary>
        [Description("Edge")]
        Image = 3,

        /// <summary>
        /// Sdr file format 
        /// </summary>
        [Description("Structure From Motion")]
        StructureFromMotion = 4,

        /// <summary>
        /// Sdr file format in a different size than CameraInformation.ImageSize
        /// </summary>
        ScaledImage = 5
    }
}
