namespace Silhouette.Scanner.uEye.IDS
{
    public enum ExposureCommand : uint
    {
        /// <summary>
        /// The codes are not contiguous (6 is absent). Keep each value equal to the driver's code.
        /// </summary>
        GetExposureDefault = 5,
        GetExposure = 7,
        GetExposureRangeMin = 8,
        GetExposureRangeMax = 9,
        GetExposureRangeInc = 10,
        GetExposureRange = 11,
        SetExposure = 12
    }
}
