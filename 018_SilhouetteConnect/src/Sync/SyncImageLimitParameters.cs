namespace Silhouette.Connect.Sync;

/// <summary>
/// Parameters for limiting the number of images in a patient sync
/// </summary>
public struct SyncImageLimitParameters
{
    /// <summary>
    /// Include all assessments in WL info
    /// </summary>
    public bool IncludeInactiveWounds;

    /// <summary>
    /// Include the baseline images for all the assessments even if no imaging data 
    /// has been requested
    /// </summary>
    public bool AlwaysDownloadBaselineImages;

    /// <summary>
    /// The number of days of assessments to use for WAV data in a pinned patient
    /// This is only used if IncludeInactiveWounds is false
    /// </summary>
    public int DaysPinnedPatients;

    /// <summary>
    /// The number of days of assessments to use for WAV data in an unpinned patient
    /// This is only used if IncludeInactiveWounds is false
    /// </summary>
    public int DaysUnpinnedPatients;
}
