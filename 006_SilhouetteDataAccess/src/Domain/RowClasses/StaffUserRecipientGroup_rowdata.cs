/*
 * Holds one row linking a staff user to a recipient group, with a soft-delete flag and the sync
 * fields serverChangeDate and modSyncState. Both constructors set isDeleted to false, and the
 * parameterless one also assigns a fresh Guid id, sync state 2 and Instant.MinValue. Equals and
 * GetHashCode use staffUserFk, id, recipientGroupFk and isDeleted, so rows that differ only in
 * sync fields compare equal and hash alike.
 */
using System;
using NodaTime;
using Silhouette.DataAccess.Framework;
using System.Linq;
using System.Text;

#pragma warning disable CS1591

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class StaffUserRecipientGroup_rowdata : RowDataBase
    {
        public System.Guid staffUserFk { get; set; }

        public System.Guid id { get; set; }

        public System.Guid recipientGroupFk { get; set; }

        public bool isDeleted { get; set; }

        public NodaTime.Instant serverChangeDate { get; set; }

        public int modSyncState { get; set; }



        /// <summary>
        /// staffUserFk and recipientGroupFk stay Guid.Empty until a caller sets them.
        /// </summary>
        public StaffUserRecipientGroup_rowdata() : this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue) {}

        public StaffUserRecipientGroup_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate)
        {
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            this.isDeleted = false;
        }



        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" staffUserFk:").Append(staffUserFk.ToString());
            sb.Append(" id:").Append(id.ToString());
            sb.Append(" recipientGroupFk:").Append(recipientGroupFk.ToString());
            sb.Append(" isDeleted:").Append(isDeleted.ToString());
            sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
            sb.Append(" modSyncState:").Append(modSyncState.ToString());
            return sb.ToString();
        }

        public StaffUserRecipientGroup_rowdata Clone(bool shallow)
        {
            // Shallow uses MemberwiseClone. The deep path copies all six properties onto a new row
            // and overwrites its generated id, so the copy Equals the source.
            if(shallow)
                return (StaffUserRecipientGroup_rowdata)this.MemberwiseClone();
            StaffUserRecipientGroup_rowdata rd = new StaffUserRecipientGroup_rowdata();
            
            rd.staffUserFk = this.staffUserFk;
            rd.id = this.id;
            rd.recipientGroupFk = this.recipientGroupFk;
            rd.isDeleted = this.isDeleted;
            rd.serverChangeDate = this.serverChangeDate;
            rd.modSyncState = this.modSyncState;
            return rd;
        }

        public override bool Equals(object obj)
        {
            StaffUserRecipientGroup_rowdata theOther = obj as StaffUserRecipientGroup_rowdata;
            // A null or differently typed argument goes to the base class's Equals. Otherwise the
            // first field that differs returns false.
            if(theOther != null)
            {
                if(this.staffUserFk != theOther.staffUserFk)
                    return false;
                if(this.id != theOther.id)
                    return false;
                if(this.recipientGroupFk != theOther.recipientGroupFk)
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
            // isDeleted changes the hash.
            hc ^= this.staffUserFk.GetHashCode();
            hc ^= this.id.GetHashCode();
            hc ^= this.recipientGroupFk.GetHashCode();
            hc ^= this.isDeleted.GetHashCode();
            return hc;
        }


    }

}


#pragma warning restore CS1591
