using System;
using System.ComponentModel;

namespace Silhouette.Processing.ScanDataRecord
{
    /// <summary>
    /// Sdr file version 
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum SDRVersion
    {
        /// <summary>
        /// Initial version
        /// </summary>
        V1 = 1,

        /// <summary>
        /// Added Brightness Adjustment
        /// </summary>
        V2 = 2,
    };
}
