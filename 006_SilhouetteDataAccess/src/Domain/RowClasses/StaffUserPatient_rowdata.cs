/*
 * Holds one staff-user-to-patient row with accessStatus, invalidAccessAttempts, a soft-delete flag
 * and the sync fields. Both constructors set isDeleted to false, and the parameterless one also
 * assigns a new Guid id, sync state 2 and Instant.MinValue. Equals and GetHashCode cover id, both
 * foreign keys, accessStatus, invalidAccessAttempts and isDeleted, leaving out serverChangeDate
 * and modSyncState. Changing the attempt count or the status therefore makes a row unequal to a
 * clone taken earlier.
 */
using System;
using NodaTime;
using Silhouette.DataAccess.Framework;
using System.Linq;
using System.Text;

#pragma warning disable CS1591

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class StaffUserPatient_rowdata : RowDataBase
    {
        public System.Guid id { get; set; }

        public System.Guid staffUserFk { get; set; }

        public System.Guid patientFk { get; set; }

        public short accessStatus { get; set; }

        /// <summary>
        /// Part of both equality and hashing, so a row whose count has been incremented no longer
        /// Equals a clone taken before the change.
        /// </summary>
        public int invalidAccessAttempts { get; set; }

        public bool isDeleted { get; set; }

        public NodaTime.Instant serverChangeDate { get; set; }

        public int modSyncState { get; set; }



        /// <summary>
        /// The foreign keys stay Guid.Empty, and accessStatus and invalidAccessAttempts stay 0,
        /// until a caller sets them.
        /// </summary>
        public StaffUserPatient_rowdata() : this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue) {}

        public StaffUserPatient_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate)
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
            sb.Append(" accessStatus:").Append(accessStatus.ToString());
            sb.Append(" invalidAccessAttempts:").Append(invalidAccessAttempts.ToString());
            sb.Append(" isDeleted:").Append(isDeleted.ToString());
            sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
            sb.Append(" modSyncState:").Append(modSyncState.ToString());
            return sb.ToString();
        }

        public StaffUserPatient_rowdata Clone(bool shallow)
        {
            // Shallow uses MemberwiseClone. The deep path copies all eight properties onto a new
            // row and overwrites its fresh id, so the copy Equals the source.
            if(shallow)
                return (StaffUserPatient_rowdata)this.MemberwiseClone();
            StaffUserPatient_rowdata rd = new StaffUserPatient_rowdata();
            
            rd.id = this.id;
            rd.staffUserFk = this.staffUserFk;
            rd.patientFk = this.patientFk;
            rd.accessStatus = this.accessStatus;
            rd.invalidAccessAttempts = this.invalidAccessAttempts;
            rd.isDeleted = this.isDeleted;
            rd.serverChangeDate = this.serverChangeDate;
            rd.modSyncState = this.modSyncState;
            return rd;
        }

        public override bool Equals(object obj)
        {
            StaffUserPatient_rowdata theOther = obj as StaffUserPatient_rowdata;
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
                if(this.accessStatus != theOther.accessStatus)
                    return false;
                if(this.invalidAccessAttempts != theOther.invalidAccessAttempts)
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
            // XORs the six fields that Equals checks, so equal rows hash alike. accessStatus is
            // hashed as a short.
            hc ^= this.id.GetHashCode();
            hc ^= this.staffUserFk.GetHashCode();
            hc ^= this.patientFk.GetHashCode();
            hc ^= this.accessStatus.GetHashCode();
            hc ^= this.invalidAccessAttempts.GetHashCode();
            hc ^= this.isDeleted.GetHashCode();
            return hc;
        }


    }

}


#pragma warning restore CS1591
