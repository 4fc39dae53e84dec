using System;
using System.ComponentModel;

namespace Silhouette.Processing.ScanDataRecord
{
    /// <summary>
    /// Represents the possible statuses of the Laser Sensor on Silhouette Lite+.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum SilhouetteLitePlusSensorStatus
    {
        /// <summary>
        /// Everything is Ok.
        /// </summary>
        Ok,

        /// <summary>
        /// The Laser Sensor is not present on the Silhouette Lite+ device.
        /// </summary>
        NotPresent,

        /// <summary>
        /// The Arduino responded in a unexpeceted manner.
        /// </summary>
        InvalidResponse,

        /// <summary>
        /// The laser is low power and only detects points close up.
        /// </summary>
        OutOfRange
    }
}
