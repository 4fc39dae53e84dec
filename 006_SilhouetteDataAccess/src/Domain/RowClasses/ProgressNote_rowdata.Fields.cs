namespace Silhouette.DataAccess.Domain.RowClasses
{
    public partial class ProgressNote_rowdata
    {
        /// <summary>
        /// The column names of this row, as the audit log records them.
        /// </summary>
        public static class Fields
        {
            public const string createdInUnitFk = nameof(ProgressNote_rowdata.createdInUnitFk);
            public const string id = nameof(ProgressNote_rowdata.id);
            public const string isDeleted = nameof(ProgressNote_rowdata.isDeleted);
            public const string modSyncState = nameof(ProgressNote_rowdata.modSyncState);
            public const string patientFk = nameof(ProgressNote_rowdata.patientFk);
        }
    }
}
