/*
 * Holds one unit filter row pairing a staff user key with a unit key, with its own id,
 * modSyncState and serverChangeDate but no isDeleted flag. The parameterless constructor gives a
 * fresh Guid, modSyncState 2 and Instant.MinValue. Equals and GetHashCode use id, staffUserFk and
 * unitFk only.
 */
using Silhouette.Common;
using Silhouette.DataAccess.Framework;
using System;
using System.Data.SqlClient;
using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public partial class
    PatientUnitFilter_rowdata : RowDataBase
    {
        /// <summary>
        /// Equals checks this first and GetHashCode starts from it.
        /// </summary>
        public Guid id { get; set; }
        public Guid staffUserFk { get; set; }
        public Guid unitFk { get; set; }
        public int modSyncState { get; set; }
        public Instant serverChangeDate { get; set; }

        /// <summary>
        /// Chains with a new Guid, modSyncState 2 and Instant.MinValue; staffUserFk and unitFk
        /// start as Guid.Empty.
        /// </summary>
        public PatientUnitFilter_rowdata()
            :this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
        {
        }

        /// <summary>
        /// Sets just the three given values; with no isDeleted property there is no flag to reset.
        /// </summary>
        public PatientUnitFilter_rowdata(
            Guid id,
            int modSyncState,
            NodaTime.Instant serverChangeDate
            )
        {
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
        }

        public override string ToString(){
            var str = new System.Text.StringBuilder();
            str.Append(" id:" + this.id.ToString());
            str.Append(" staffUserFk:" + this.staffUserFk.ToString());
            str.Append(" unitFk:" + this.unitFk.ToString());
            str.Append(" modSyncState:" + this.modSyncState.ToString());
            str.Append(" serverChangeDate:" + this.serverChangeDate.ToString());
            return str.ToString();
        }

        /// <summary>
        /// The shallow path copies every field via MemberwiseClone; the other builds a new row,
        /// overwrites its generated id and assigns all five properties.
        /// </summary>
        public PatientUnitFilter_rowdata Clone(bool shallow)
        {
            if (shallow)
            {
                return (PatientUnitFilter_rowdata)MemberwiseClone();
            }

            var res = new PatientUnitFilter_rowdata();
            res.id = id;
            res.staffUserFk = staffUserFk;
            res.unitFk = unitFk;
            res.modSyncState = modSyncState;
            res.serverChangeDate = serverChangeDate;
            return res;
        }

        /// <summary>
        /// Returns false at the first differing key; a non-PatientUnitFilter_rowdata argument, null
        /// included, goes to the base class's Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            var val = obj as PatientUnitFilter_rowdata;
            if (val != null)
            {
                if (!this.id.Equals(val.id))
                {
                    return false;
                }
                if (!this.staffUserFk.Equals(val.staffUserFk))
                {
                    return false;
                }
                if (!this.unitFk.Equals(val.unitFk))
                {
                    return false;
                }
                return true;
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// XOR ignores order, so swapping staffUserFk and unitFk leaves the hash unchanged while
        /// Equals tells them apart; equal key values cancel each other.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            hashCode = hashCode ^ id.GetHashCode();
            hashCode = hashCode ^ staffUserFk.GetHashCode();
            hashCode = hashCode ^ unitFk.GetHashCode();
            return hashCode;
        }
    }
}
