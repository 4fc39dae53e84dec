/*
 * Holds one attribute row: a value string tied to an attribute type key and optionally to a
 * patient note key, plus modSyncState, serverChangeDate and an isDeleted flag. The parameterless
 * constructor gives a fresh Guid, modSyncState 2 and Instant.MinValue. Equals and GetHashCode use
 * id, attributeTypeFk, value, isDeleted and patientNoteFk, ignoring modSyncState and
 * serverChangeDate.
 */
using Silhouette.Common;
using Silhouette.DataAccess.Framework;
using System;
using System.Data.SqlClient;
using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class
    PatientAttribute_rowdata : RowDataBase
    {
        public Guid id { get; set; }
        public Guid attributeTypeFk { get; set; }
        public string value { get; set; }
        public int modSyncState { get; set; }
        public Instant serverChangeDate { get; set; }
        public bool isDeleted { get; set; }
        /// <summary>
        /// Nullable: an unset note key prints nothing after its label, is skipped by the hash and
        /// only equals another unset key.
        /// </summary>
        public Guid? patientNoteFk { get; set; }

        /// <summary>
        /// Chains to the three-argument constructor with a new Guid, modSyncState 2 and
        /// Instant.MinValue; attributeTypeFk stays Guid.Empty and value stays null.
        /// </summary>
        public PatientAttribute_rowdata()
            :this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
        {
        }

        public PatientAttribute_rowdata(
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

        public override string ToString(){
            var str = new System.Text.StringBuilder();
            str.Append(" id:" + this.id.ToString());
            str.Append(" attributeTypeFk:" + this.attributeTypeFk.ToString());
            str.Append(" value:" + (this.value?.ToString()));
            str.Append(" modSyncState:" + this.modSyncState.ToString());
            str.Append(" serverChangeDate:" + this.serverChangeDate.ToString());
            str.Append(" isDeleted:" + this.isDeleted.ToString());
            str.Append(" patientNoteFk:" + (this.patientNoteFk == null ? null : this.patientNoteFk.Value.ToString()));
            return str.ToString();
        }

        /// <summary>
        /// The shallow path copies every field via MemberwiseClone; the other builds a new row,
        /// overwrites its generated id and assigns all seven properties.
        /// </summary>
        public PatientAttribute_rowdata Clone(bool shallow)
        {
            if (shallow)
            {
                return (PatientAttribute_rowdata)MemberwiseClone();
            }

            var res = new PatientAttribute_rowdata();
            res.id = id;
            res.attributeTypeFk = attributeTypeFk;
            res.value = value;
            res.modSyncState = modSyncState;
            res.serverChangeDate = serverChangeDate;
            res.isDeleted = isDeleted;
            res.patientNoteFk = patientNoteFk;
            return res;
        }

        /// <summary>
        /// Compares ordinally and case-sensitively, so "A" and "a" differ, while two null values
        /// are equal; a non-PatientAttribute_rowdata argument, null included, goes to the base
        /// class's Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            var val = obj as PatientAttribute_rowdata;
            if (val != null)
            {
                if (!this.id.Equals(val.id))
                {
                    return false;
                }
                if (!this.attributeTypeFk.Equals(val.attributeTypeFk))
                {
                    return false;
                }
                if (!String.Equals(this.value, val.value, StringComparison.Ordinal))
                {
                    return false;
                }
                if (!this.isDeleted.Equals(val.isDeleted))
                {
                    return false;
                }
                // A set and an unset patientNoteFk differ; two unset ones count as equal.
                if (this.patientNoteFk.HasValue != val.patientNoteFk.HasValue)
                {
                    return false;
                }
                if (this.patientNoteFk.HasValue && val.patientNoteFk.HasValue)
                {
                    if (!this.patientNoteFk.Equals(val.patientNoteFk))
                    {
                        return false;
                    }
                }
                return true;
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// XOR of the five compared properties; a null value or unset patientNoteFk contributes
        /// nothing.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            hashCode = hashCode ^ id.GetHashCode();
            hashCode = hashCode ^ attributeTypeFk.GetHashCode();
            if (value != null)
            {
                hashCode = hashCode ^ value.GetHashCode();
            }
            hashCode = hashCode ^ isDeleted.GetHashCode();
            if (patientNoteFk.HasValue)
            {
                hashCode = hashCode ^ patientNoteFk.GetHashCode();
            }
            return hashCode;
        }
    }
}
