namespace Silhouette.DataAccess.Domain.RowClasses
{
    public partial class TimelineSummary_rowdata
    {
        /// <summary>
        /// The column names of this row, as the audit log records them.
        /// </summary>
        public static class Columns
        {
            /// <summary>
            /// Each string comes from nameof at compile time, so a rename updates it and a removed
            /// property stops the build.
            /// </summary>
            public const string assessmentTypeVersionFk = nameof(TimelineSummary_rowdata.assessmentTypeVersionFk);
            public const string attributeTypeFk = nameof(TimelineSummary_rowdata.attributeTypeFk);
            public const string id = nameof(TimelineSummary_rowdata.id);
            public const string isDeleted = nameof(TimelineSummary_rowdata.isDeleted);
            public const string label = nameof(TimelineSummary_rowdata.label);
            public const string modSyncState = nameof(TimelineSummary_rowdata.modSyncState);
            public const string orderIndex = nameof(TimelineSummary_rowdata.orderIndex);
        }
    }
}
