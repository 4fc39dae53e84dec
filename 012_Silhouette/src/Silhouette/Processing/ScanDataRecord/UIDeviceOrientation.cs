using System.ComponentModel;

namespace Silhouette.Processing.ScanDataRecord
{
    /// <summary>
    /// Corresponds to the documented iPhone and iPad UIDeviceOrientation enum
    /// https://developer.apple.com/library/content/documentation/DeviceInformation/Reference/iOSDeviceCompatibility/Displays/Displays.html
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum UIDeviceOrientation
    {
        /// <summary>
        /// Orientation Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>Device oriented vertically, home button on the bottom.</summary>
        Portrait = 1,  // Device oriented vertically, 

        /// <summary>Device oriented vertically, home button on the top.</summary>
        PortraitUpsideDown = 2, // Device oriented vertically, home button on the top

        /// <summary>Device oriented horizontally, home button on the right.</summary>
        LandscapeLeft = 3, // Device oriented horizontally, home button on the right

        /// <summary>Device oriented horizontally, home button on the left.</summary>
        LandscapeRight = 4, // Device oriented horizontally, home button on the left

        /// <summary>Device oriented flat, face up</summary>
        FaceUp = 5,  // Device oriented flat, face up

        /// <summary>Device oriented flat, face down</summary>
        FaceDown = 6 // Device oriented flat, face down
    }
}
