using System;
using System.Text;
using Silhouette.DataAccess.Framework;
using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    /// <summary>
    /// Link row giving a role a dashboard. The row has its own id, separate from the two keys it
    /// links.
    /// </summary>
    public class RoleDashboard_rowdata : RowDataBase
    {
        public Guid id { get; set; }
        public Guid roleFk { get; set; }
        public Guid dashboardFk { get; set; }
        public int modSyncState { get; set; }
        public Instant serverChangeDate { get; set; }
        public bool isDeleted { get; set; }

        /// <summary>
        /// A new row gets a fresh id, sync state 2 and Instant.MinValue as its server change time.
        /// isDeleted starts false.
        /// </summary>
        public RoleDashboard_rowdata()
            : this(Guid.NewGuid(), 2, Instant.MinValue)
        { }

        public RoleDashboard_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
        {
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;

            this.isDeleted = false;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
            sb.Append(" roleFk:").Append(this.roleFk.ToString());
            sb.Append(" dashboardFk:").Append(this.dashboardFk.ToString());
            sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// A non-shallow clone starts from the default constructor and then overwrites the id and
        /// both keys.
        /// </summary>
        public RoleDashboard_rowdata Clone(bool shallow)
        {
            if (shallow) return (RoleDashboard_rowdata)this.MemberwiseClone();

            var c = new RoleDashboard_rowdata();
            c.id = this.id;
            c.roleFk = this.roleFk;
            c.dashboardFk = this.dashboardFk;
            c.modSyncState = this.modSyncState;
            c.serverChangeDate = this.serverChangeDate;
            c.isDeleted = this.isDeleted;
            return c;
        }

        /// <summary>
        /// Compares the id, both keys and the delete flag. Sync state and server change time are
        /// ignored.
        /// </summary>
        public override bool Equals(Object obj)
        {
            var that = obj as RoleDashboard_rowdata;
            if (that == null) return base.Equals(obj);

            if (!this.id.Equals(that.id)) return false;
            if (!this.roleFk.Equals(that.roleFk)) return false;
            if (!this.dashboardFk.Equals(that.dashboardFk)) return false;
            if (!this.isDeleted.Equals(that.isDeleted)) return false;
            return true;
        }

        /// <summary>
        /// Hashes the fields that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            hashCode ^= id.GetHashCode();
            hashCode ^= roleFk.GetHashCode();
            hashCode ^= dashboardFk.GetHashCode();
            hashCode ^= isDeleted.GetHashCode();
            return hashCode;
        }
    }
}
