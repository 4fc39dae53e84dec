/*
 * Holds one staff user's password row: the password and salt byte arrays, a password version
 * number, the last change date and the sync fields. Equals compares the arrays by content rather
 * than by reference. GetHashCode folds each array into an int using the same content rule, so two
 * rows loaded separately with equal bytes are equal and hash alike. modSyncState and
 * serverChangeDate are left out of both.
 */
using System;
using NodaTime;
using Silhouette.DataAccess.Framework;
using System.Linq;
using System.Text;

#pragma warning disable CS1591

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class StaffUserPassword_rowdata : RowDataBase
    {
        public System.Guid id { get; set; }

        public System.Guid staffUserFk { get; set; }

        public int modSyncState { get; set; }

        public NodaTime.Instant serverChangeDate { get; set; }

        /// <summary>
        /// Both Clone paths assign this reference, so the copy shares the same array instance.
        /// Writing into the copy's bytes also changes the source.
        /// </summary>
        public byte[] password { get; set; }

        public byte[] passwordSalt { get; set; }

        public int passwordVersion { get; set; }

        public System.DateTime lastPasswordChangeDate { get; set; }



        /// <summary>
        /// The arrays start out null, passwordVersion starts at 0 and lastPasswordChangeDate at
        /// default(DateTime) until they are set.
        /// </summary>
        public StaffUserPassword_rowdata() : this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue) {}

        public StaffUserPassword_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate)
        {
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            
        }



        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" id:").Append(id.ToString());
            sb.Append(" staffUserFk:").Append(staffUserFk.ToString());
            sb.Append(" modSyncState:").Append(modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
            // byte[].ToString returns the type name, so the text shows System.Byte[] rather than
            // the bytes. A null array appends only the label.
            sb.Append(" password:").Append(password?.ToString());
            sb.Append(" passwordSalt:").Append(passwordSalt?.ToString());
            sb.Append(" passwordVersion:").Append(passwordVersion.ToString());
            sb.Append(" lastPasswordChangeDate:").Append(lastPasswordChangeDate.ToString());
            return sb.ToString();
        }

        public StaffUserPassword_rowdata Clone(bool shallow)
        {
            if(shallow)
                return (StaffUserPassword_rowdata)this.MemberwiseClone();
            StaffUserPassword_rowdata rd = new StaffUserPassword_rowdata();
            
            rd.id = this.id;
            rd.staffUserFk = this.staffUserFk;
            rd.modSyncState = this.modSyncState;
            rd.serverChangeDate = this.serverChangeDate;
            // These copy references only, so the deep clone shares the password and salt arrays
            // just as the shallow one does.
            rd.password = this.password;
            rd.passwordSalt = this.passwordSalt;
            rd.passwordVersion = this.passwordVersion;
            rd.lastPasswordChangeDate = this.lastPasswordChangeDate;
            return rd;
        }

        public override bool Equals(object obj)
        {
            StaffUserPassword_rowdata theOther = obj as StaffUserPassword_rowdata;
            if(theOther != null)
            {
                if(this.id != theOther.id)
                    return false;
                if(this.staffUserFk != theOther.staffUserFk)
                    return false;
                // Null-ness must match first: one null and one non-null array are unequal, and two
                // nulls are equal and skip the content check.
                if((this.password == null) != (theOther.password == null))
                    return false;
                // SequenceEqual compares the length and each byte in order, so two distinct arrays
                // holding {1,2} match.
                if(this.password != null && theOther.password != null && !this.password.SequenceEqual(theOther.password))
                    return false;
                if((this.passwordSalt == null) != (theOther.passwordSalt == null))
                    return false;
                if(this.passwordSalt != null && theOther.passwordSalt != null && !this.passwordSalt.SequenceEqual(theOther.passwordSalt))
                    return false;
                if(this.passwordVersion != theOther.passwordVersion)
                    return false;
                if(this.lastPasswordChangeDate != theOther.lastPasswordChangeDate)
                    return false;
                return true;
            } 
            else 
                return base.Equals(obj);
        } 

        public override int GetHashCode()
        {
            int hc = 0;
            hc ^= this.id.GetHashCode();
            hc ^= this.staffUserFk.GetHashCode();
            if(this.password != null)
                hc ^= this.password.Aggregate(17, (h, b) => unchecked(h * 31 + b));
            if(this.passwordSalt != null)
                hc ^= this.passwordSalt.Aggregate(17, (h, b) => unchecked(h * 31 + b));
            hc ^= this.passwordVersion.GetHashCode();
            hc ^= this.lastPasswordChangeDate.GetHashCode();
            return hc;
        }


    }

}


#pragma warning restore CS1591
