using System;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Flags: rights combine bitwise; value 1 is unused and None is zero.
    /// </summary>
    [Flags]
    public enum AssessmentRights
    {
        None = 0,
        Edit = 2,
        Delete = 4,
        CanCreateReport = 8,
        CanExportData = 16,
        CanTraceImage = 32,
        CanSignAssessment = 64,
        CanReplicateImage = 128
    }
}
