namespace Silhouette.DataAccess.Domain.RowClasses
{
    public partial class AssessmentSignature_rowdata
    {
        /// <summary>
        /// The column names of this row, as the audit log records them.
        /// </summary>
        public static class ColumnNames
        {
            /// <summary>
            /// Each value is the property name taken through nameof, so a rename changes the
            /// constant, and audit entries written after it carry the new name.
            /// </summary>
            public const string fullName = nameof(AssessmentSignature_rowdata.fullName);
            public const string id = nameof(AssessmentSignature_rowdata.id);
            public const string isDeleted = nameof(AssessmentSignature_rowdata.isDeleted);
            public const string medicalCredentials = nameof(AssessmentSignature_rowdata.medicalCredentials);
            public const string modSyncState = nameof(AssessmentSignature_rowdata.modSyncState);
            public const string seriesFk = nameof(AssessmentSignature_rowdata.seriesFk);
            public const string signedDate = nameof(AssessmentSignature_rowdata.signedDate);
            public const string staffUserFk = nameof(AssessmentSignature_rowdata.staffUserFk);
        }
    }
}
