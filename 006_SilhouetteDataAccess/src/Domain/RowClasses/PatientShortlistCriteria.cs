/*
 * Holds one shortlist criteria row: three day counts, an optional staff user key, modSyncState,
 * serverChangeDate and an isDeleted flag. The parameterless constructor gives a fresh Guid,
 * modSyncState 2 and Instant.MinValue. Equals and GetHashCode use id, the three counts,
 * staffUserFk and isDeleted, ignoring modSyncState and serverChangeDate.
 */
using Silhouette.Common;
using Silhouette.DataAccess.Framework;
using System;
using System.Data.SqlClient;
using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class
    PatientShortlistCriteria_rowdata : RowDataBase
    {
        public Guid id { get; set; }
        /// <summary>
        /// No range is enforced on this or the next two counts: any int, zero or negative included,
        /// is stored, printed and compared as given.
        /// </summary>
        public int viewedWithinDays { get; set; }
        public int assignedToUnitWithinDays { get; set; }
        public int pinsExpireAfterDays { get; set; }
        /// <summary>
        /// Nullable: an unset staff key prints nothing after its label, is skipped by the hash and
        /// only equals another unset key.
        /// </summary>
        public Guid? staffUserFk { get; set; }
        public int modSyncState { get; set; }
        public Instant serverChangeDate { get; set; }
        public bool isDeleted { get; set; }

        /// <summary>
        /// Chains with a new Guid, modSyncState 2 and Instant.MinValue; the three counts start at 0
        /// and staffUserFk unset.
        /// </summary>
        public PatientShortlistCriteria_rowdata()
            :this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
        {
        }

        public PatientShortlistCriteria_rowdata(
            Guid id,
            int modSyncState,
            NodaTime.Instant serverChangeDate
            )
        {
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            isDeleted = false;
        }

        /// <summary>
        /// Each pair starts with a space; an unset staffUserFk gives " staffUserFk:" with nothing
        /// after the colon.
        /// </summary>
        public override string ToString(){
            var str = new System.Text.StringBuilder();
            str.Append(" id:" + this.id.ToString());
            str.Append(" viewedWithinDays:" + this.viewedWithinDays.ToString());
            str.Append(" assignedToUnitWithinDays:" + this.assignedToUnitWithinDays.ToString());
            str.Append(" pinsExpireAfterDays:" + this.pinsExpireAfterDays.ToString());
            str.Append(" staffUserFk:" + (this.staffUserFk == null ? null : this.staffUserFk.Value.ToString()));
            str.Append(" modSyncState:" + this.modSyncState.ToString());
            str.Append(" serverChangeDate:" + this.serverChangeDate.ToString());
            str.Append(" isDeleted:" + this.isDeleted.ToString());
            return str.ToString();
        }

        /// <summary>
        /// The shallow path copies every field via MemberwiseClone; the other builds a new row,
        /// overwrites its generated id and assigns all eight properties.
        /// </summary>
        public PatientShortlistCriteria_rowdata Clone(bool shallow)
        {
            if (shallow)
            {
                return (PatientShortlistCriteria_rowdata)MemberwiseClone();
            }

            var res = new PatientShortlistCriteria_rowdata();
            res.id = id;
            res.viewedWithinDays = viewedWithinDays;
            res.assignedToUnitWithinDays = assignedToUnitWithinDays;
            res.pinsExpireAfterDays = pinsExpireAfterDays;
            res.staffUserFk = staffUserFk;
            res.modSyncState = modSyncState;
            res.serverChangeDate = serverChangeDate;
            res.isDeleted = isDeleted;
            return res;
        }

        /// <summary>
        /// Returns false at the first differing property; a non-PatientShortlistCriteria_rowdata
        /// argument, null included, goes to the base class's Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            var val = obj as PatientShortlistCriteria_rowdata;
            if (val != null)
            {
                if (!this.id.Equals(val.id))
                {
                    return false;
                }
                if (!this.viewedWithinDays.Equals(val.viewedWithinDays))
                {
                    return false;
                }
                if (!this.assignedToUnitWithinDays.Equals(val.assignedToUnitWithinDays))
                {
                    return false;
                }
                if (!this.pinsExpireAfterDays.Equals(val.pinsExpireAfterDays))
                {
                    return false;
                }
                // A set and an unset staffUserFk differ; two unset ones fall through to isDeleted.
                if (this.staffUserFk.HasValue != val.staffUserFk.HasValue)
                {
                    return false;
                }
                if (this.staffUserFk.HasValue && val.staffUserFk.HasValue)
                {
                    if (!this.staffUserFk.Equals(val.staffUserFk))
                    {
                        return false;
                    }
                }
                if (!this.isDeleted.Equals(val.isDeleted))
                {
                    return false;
                }
                return true;
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Int32.GetHashCode is the value itself, so equal counts cancel under XOR:
        /// viewedWithinDays 7 and assignedToUnitWithinDays 7 add nothing together, and (7, 7, 30)
        /// hashes like (0, 0, 30).
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            hashCode = hashCode ^ id.GetHashCode();
            hashCode = hashCode ^ viewedWithinDays.GetHashCode();
            hashCode = hashCode ^ assignedToUnitWithinDays.GetHashCode();
            hashCode = hashCode ^ pinsExpireAfterDays.GetHashCode();
            if (staffUserFk.HasValue)
            {
                hashCode = hashCode ^ staffUserFk.GetHashCode();
            }
            hashCode = hashCode ^ isDeleted.GetHashCode();
            return hashCode;
        }
    }
}
