using System;
using System.Text;
using Silhouette.DataAccess.Framework;
using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    /// <summary>
    /// Link row stating that holders of roleFk may assign assignableRoleFk. The row has its own id,
    /// separate from the two role keys.
    /// </summary>
    public class RoleAssignableRoles_rowdata : RowDataBase
    {
        public Guid id { get; set; }
        public Guid roleFk { get; set; }
        public Guid assignableRoleFk { get; set; }
        public int modSyncState { get; set; }
        public Instant serverChangeDate { get; set; }
        public bool isDeleted { get; set; }

        /// <summary>
        /// A new row gets a fresh id, sync state 2 and Instant.MinValue as its server change time.
        /// isDeleted starts false.
        /// </summary>
        public RoleAssignableRoles_rowdata()
            : this(Guid.NewGuid(), 2, Instant.MinValue)
        { }

        public RoleAssignableRoles_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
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
            sb.Append(" assignableRoleFk:").Append(this.assignableRoleFk.ToString());
            sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// A non-shallow clone starts from the default constructor and then overwrites the id and
        /// both role keys.
        /// </summary>
        public RoleAssignableRoles_rowdata Clone(bool shallow)
        {
            if (shallow) return (RoleAssignableRoles_rowdata)this.MemberwiseClone();

            var c = new RoleAssignableRoles_rowdata();
            c.id = this.id;
            c.roleFk = this.roleFk;
            c.assignableRoleFk = this.assignableRoleFk;
            c.modSyncState = this.modSyncState;
            c.serverChangeDate = this.serverChangeDate;
            c.isDeleted = this.isDeleted;
            return c;
        }

        /// <summary>
        /// The id takes part in the comparison, so duplicate pairs stored under different ids stay
        /// distinct. Sync state and server change time are ignored.
        /// </summary>
        public override bool Equals(Object obj)
        {
            var that = obj as RoleAssignableRoles_rowdata;
            if (that == null) return base.Equals(obj);

            if (!this.id.Equals(that.id)) return false;
            if (!this.roleFk.Equals(that.roleFk)) return false;
            if (!this.assignableRoleFk.Equals(that.assignableRoleFk)) return false;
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
            hashCode ^= assignableRoleFk.GetHashCode();
            hashCode ^= isDeleted.GetHashCode();
            return hashCode;
        }
    }
}
