namespace Silhouette.DataAccess.Domain.RowClasses
{
    public partial class AssessmentActionUnit_rowdata
    {
        /// <summary>
        /// The column names of this row, as the audit log records them.
        /// </summary>
        public static class ColumnNames
        {
            public const string assessmentActionFk = nameof(AssessmentActionUnit_rowdata.assessmentActionFk);
            public const string id = nameof(AssessmentActionUnit_rowdata.id);
            public const string isDeleted = nameof(AssessmentActionUnit_rowdata.isDeleted);
            public const string modSyncState = nameof(AssessmentActionUnit_rowdata.modSyncState);
            public const string unitFk = nameof(AssessmentActionUnit_rowdata.unitFk);
        }
    }
}
