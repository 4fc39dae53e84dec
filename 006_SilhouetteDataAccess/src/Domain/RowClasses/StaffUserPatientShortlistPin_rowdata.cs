/*
 * Holds one row pairing a staff user with a patient in a shortlist pin, with a soft-delete flag
 * and the sync fields modSyncState and serverChangeDate. Both constructors start the row as not
 * deleted, and the parameterless one also assigns a fresh Guid id, sync state 2 and
 * Instant.MinValue. Equals and GetHashCode use id, staffUserFk, patientFk and isDeleted, so rows
 * that differ only in sync fields compare equal.
 */
using System;
using NodaTime;
using Silhouette.DataAccess.Framework;
using System.Linq;
using System.Text;

#pragma warning disable CS1591

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class StaffUserPatientShortlistPin_rowdata : RowDataBase
    {
        public System.Guid id { get; set; }

        public System.Guid staffUserFk { get; set; }

        public System.Guid patientFk { get; set; }

        public int modSyncState { get; set; }

        public NodaTime.Instant serverChangeDate { get; set; }

        public bool isDeleted { get; set; }



        /// <summary>
        /// staffUserFk and patientFk stay Guid.Empty until a caller sets them.
        /// </summary>
        public StaffUserPatientShortlistPin_rowdata() : this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue) {}

        public StaffUserPatientShortlistPin_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate)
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
            sb.Append(" patientFk:").Append(patientFk.ToString());
            sb.Append(" modSyncState:").Append(modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
            sb.Append(" isDeleted:").Append(isDeleted.ToString());
            return sb.ToString();
        }

        public StaffUserPatientShortlistPin_rowdata Clone(bool shallow)
        {
            // Shallow uses MemberwiseClone. The deep path copies all six properties onto a new row
            // and overwrites its generated id, so the results match.
            if(shallow)
                return (StaffUserPatientShortlistPin_rowdata)this.MemberwiseClone();
            StaffUserPatientShortlistPin_rowdata rd = new StaffUserPatientShortlistPin_rowdata();
            
            rd.id = this.id;
            rd.staffUserFk = this.staffUserFk;
            rd.patientFk = this.patientFk;
            rd.modSyncState = this.modSyncState;
            rd.serverChangeDate = this.serverChangeDate;
            rd.isDeleted = this.isDeleted;
            return rd;
        }

        public override bool Equals(object obj)
        {
            StaffUserPatientShortlistPin_rowdata theOther = obj as StaffUserPatientShortlistPin_rowdata;
            // A null or differently typed argument goes to the base class's Equals. Otherwise the
            // first field that differs returns false.
            if(theOther != null)
            {
                if(this.id != theOther.id)
                    return false;
                if(this.staffUserFk != theOther.staffUserFk)
                    return false;
                if(this.patientFk != theOther.patientFk)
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
            // XORs the same four fields that Equals checks, so equal rows hash alike. Changing
            // isDeleted changes the hash.
            hc ^= this.id.GetHashCode();
            hc ^= this.staffUserFk.GetHashCode();
            hc ^= this.patientFk.GetHashCode();
            hc ^= this.isDeleted.GetHashCode();
            return hc;
        }


    }

}


#pragma warning restore CS1591
