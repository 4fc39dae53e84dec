/*
 * Holds one row linking a staff user to an access group, with a soft-delete flag and the sync
 * fields modSyncState and serverChangeDate. Both constructors start the row as not deleted, and
 * the parameterless one also assigns a new Guid id, sync state 2 and Instant.MinValue. Equality
 * and hashing use id, both foreign keys and isDeleted, so soft-deleting a row changes both its
 * equality and its hash.
 */
using System;
using NodaTime;
using Silhouette.DataAccess.Framework;
using System.Linq;
using System.Text;

#pragma warning disable CS1591

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class StaffUserAccessGroup_rowdata : RowDataBase
    {
        public System.Guid id { get; set; }

        public System.Guid staffUserFk { get; set; }

        public System.Guid accessGroupFk { get; set; }

        public int modSyncState { get; set; }

        public NodaTime.Instant serverChangeDate { get; set; }

        public bool isDeleted { get; set; }



        /// <summary>
        /// staffUserFk and accessGroupFk stay Guid.Empty until a caller sets them.
        /// </summary>
        public StaffUserAccessGroup_rowdata() : this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue) {}

        public StaffUserAccessGroup_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate)
        {
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            this.isDeleted = false;
        }



        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" id:").Append(id.ToString());
            sb.Append(" staffUserFk:").Append(staffUserFk.ToString());
            sb.Append(" accessGroupFk:").Append(accessGroupFk.ToString());
            sb.Append(" modSyncState:").Append(modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
            sb.Append(" isDeleted:").Append(isDeleted.ToString());
            return sb.ToString();
        }

        public StaffUserAccessGroup_rowdata Clone(bool shallow)
        {
            // Shallow uses MemberwiseClone. The deep path copies all six properties onto a new row
            // and overwrites its fresh id, so either way the copy Equals the source.
            if(shallow)
                return (StaffUserAccessGroup_rowdata)this.MemberwiseClone();
            StaffUserAccessGroup_rowdata rd = new StaffUserAccessGroup_rowdata();
            
            rd.id = this.id;
            rd.staffUserFk = this.staffUserFk;
            rd.accessGroupFk = this.accessGroupFk;
            rd.modSyncState = this.modSyncState;
            rd.serverChangeDate = this.serverChangeDate;
            rd.isDeleted = this.isDeleted;
            return rd;
        }

        public override bool Equals(object obj)
        {
            StaffUserAccessGroup_rowdata theOther = obj as StaffUserAccessGroup_rowdata;
            // A null or differently typed argument goes to the base class's Equals. Otherwise the
            // first field that differs returns false.
            if(theOther != null)
            {
                if(this.id != theOther.id)
                    return false;
                if(this.staffUserFk != theOther.staffUserFk)
                    return false;
                if(this.accessGroupFk != theOther.accessGroupFk)
                    return false;
                if(this.isDeleted != theOther.isDeleted)
                    return false;
                return true;
            } 
            else 
                return base.Equals(obj);
        } 

        public override int GetHashCode()
        {
            int hc = 0;
            // XORs the same four fields that Equals checks, so equal rows hash alike. Flipping
            // isDeleted on a row already used as a hash key changes its hash.
            hc ^= this.id.GetHashCode();
            hc ^= this.staffUserFk.GetHashCode();
            hc ^= this.accessGroupFk.GetHashCode();
            hc ^= this.isDeleted.GetHashCode();
            return hc;
        }


    }

}


#pragma warning restore CS1591
