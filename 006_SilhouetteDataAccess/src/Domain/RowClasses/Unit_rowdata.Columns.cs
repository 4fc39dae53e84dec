namespace Silhouette.DataAccess.Domain.RowClasses
{
    public partial class Unit_rowdata
    {
        /// <summary>
        /// The column names of this row, as the audit log records them.
        /// </summary>
        public static class Columns
        {
            public const string address = nameof(Unit_rowdata.address);
            public const string id = nameof(Unit_rowdata.id);
            public const string isDeleted = nameof(Unit_rowdata.isDeleted);
            public const string modSyncState = nameof(Unit_rowdata.modSyncState);
            public const string name = nameof(Unit_rowdata.name);
            public const string showOrders = nameof(Unit_rowdata.showOrders);
        }
    }
}
