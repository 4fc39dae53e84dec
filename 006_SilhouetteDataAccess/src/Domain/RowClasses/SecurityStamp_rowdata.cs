/*
 * Holds one security stamp row as mutable properties, and supports a text dump, cloning and value
 * equality. The parameterless constructor gives each row a fresh Guid id, sync state 2 and
 * Instant.MinValue. Equals and GetHashCode both use only id and staffUserFk, so two rows that
 * differ only in modSyncState or serverChangeDate compare equal and hash alike.
 */
using System;
using NodaTime;
using Silhouette.DataAccess.Framework;
using System.Linq;
using System.Text;

#pragma warning disable CS1591

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class SecurityStamp_rowdata : RowDataBase
    {
        public System.Guid id { get; set; }

        public System.Guid staffUserFk { get; set; }


        public int modSyncState { get; set; }

        public Instant serverChangeDate { get; set; }



        /// <summary>
        /// Because it delegates here, every instance starts with a new random id unless a caller
        /// overwrites it. staffUserFk stays Guid.Empty until it is set.
        /// </summary>
        public SecurityStamp_rowdata() : this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue) {}

        public SecurityStamp_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate)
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
            return sb.ToString();
        }

        /// <summary>
        /// With shallow true this returns a MemberwiseClone. Otherwise it builds a new row and
        /// copies all four properties, which overwrites the constructor's fresh id, so both paths
        /// give the same values.
        /// </summary>
        public SecurityStamp_rowdata Clone(bool shallow)
        {
            if (shallow)
                return (SecurityStamp_rowdata)this.MemberwiseClone();
            SecurityStamp_rowdata rd = new SecurityStamp_rowdata();

            rd.id = this.id;
            rd.staffUserFk = this.staffUserFk;

            rd.modSyncState = this.modSyncState;
            rd.serverChangeDate = this.serverChangeDate;
            return rd;
        }

        public override bool Equals(object obj)
        {
            SecurityStamp_rowdata theOther = obj as SecurityStamp_rowdata;
            if (theOther != null)
            {
                if (id != theOther.id)
                    return false;
                if (staffUserFk != theOther.staffUserFk)
                    return false;
                
                return true;
            }
            // An argument that is null or not of this row type falls back to the base class's
            // Equals.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            int hc = 0;
            // XORs the same two fields that Equals checks, so rows that are equal under Equals
            // also get equal hashes.
            hc ^= id.GetHashCode();
            hc ^= staffUserFk.GetHashCode();

            return hc;
        }


    }
    
}


#pragma warning restore CS1591
