namespace Silhouette.DataAccess.Domain.RowClasses
{
    public partial class PatientUnitFilter_rowdata
    {
        /// <summary>
        /// The column names of this row, as the audit log records them.
        /// </summary>
        public static class Fields
        {
            public const string id = nameof(PatientUnitFilter_rowdata.id);
            public const string modSyncState = nameof(PatientUnitFilter_rowdata.modSyncState);
            public const string staffUserFk = nameof(PatientUnitFilter_rowdata.staffUserFk);
            public const string unitFk = nameof(PatientUnitFilter_rowdata.unitFk);
        }
    }
}
