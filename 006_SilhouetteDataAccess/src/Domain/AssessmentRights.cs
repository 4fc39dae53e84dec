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
        CanReplicateImage = 128,

        // Other names the callers use for the rights above: one bit each.
        Update = Edit,
        EditAssessment = Edit,
        DeleteAssessment = Delete,
        Read = CanCreateReport,
        CreateReport = CanCreateReport,
        ExportData = CanExportData,
        ExportResults = CanExportData,
        ClinicalExportUserPermission = CanExportData,
        CanExportSelectedRecords = CanExportData,
        TraceImage = CanTraceImage,
        Measurement_Write = CanTraceImage,
        Sign = CanSignAssessment,
        Signing = CanSignAssessment,
        SignAssessment = CanSignAssessment,
        Measure_Read = CanReplicateImage,

        // The role editor's rights; the column is a smallint, so they stop below bit 15.
        ReadResults = 256,
        Stop = 512,
        ReAssessment = 1024,
        Archive = 2048,
        Retire = 4096,
        IsAdministrator = 8192,
        ViewHomeHealthUnassigned = 16384
    }
}
