/*
 * Holds one merge record linking a source patient key to a target patient key, with its own id and
 * a serverChangeDate. Unlike the sibling rows it has no modSyncState or isDeleted, so both
 * constructors deal only with id and serverChangeDate. Equals and GetHashCode use id and the two
 * patient keys, ignoring serverChangeDate.
 */
using Silhouette.Common;
using Silhouette.DataAccess.Framework;
using System;
using System.Data.SqlClient;
using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class
    PatientMergeLog_rowdata : RowDataBase
    {
        public Guid id { get; set; }
        public Guid sourcePatientFk { get; set; }
        public Guid targetPatientFk { get; set; }
        public Instant serverChangeDate { get; set; }

        /// <summary>
        /// Chains with a new Guid and Instant.MinValue; both patient keys start as Guid.Empty.
        /// </summary>
        public PatientMergeLog_rowdata()
            :this(Guid.NewGuid(), NodaTime.Instant.MinValue)
        {
        }

        public PatientMergeLog_rowdata(
            Guid id,
            NodaTime.Instant serverChangeDate
            )
        {
            this.id = id;
            this.serverChangeDate = serverChangeDate;
        }

        public override string ToString(){
            var str = new System.Text.StringBuilder();
            str.Append(" id:" + this.id.ToString());
            str.Append(" sourcePatientFk:" + this.sourcePatientFk.ToString());
            str.Append(" targetPatientFk:" + this.targetPatientFk.ToString());
            str.Append(" serverChangeDate:" + this.serverChangeDate.ToString());
            return str.ToString();
        }

        /// <summary>
        /// Both paths yield the same four values, since all are value types; the shallow one also
        /// copies any RowDataBase fields.
        /// </summary>
        public PatientMergeLog_rowdata Clone(bool shallow)
        {
            if (shallow)
            {
                return (PatientMergeLog_rowdata)MemberwiseClone();
            }

            var res = new PatientMergeLog_rowdata();
            res.id = id;
            res.sourcePatientFk = sourcePatientFk;
            res.targetPatientFk = targetPatientFk;
            res.serverChangeDate = serverChangeDate;
            return res;
        }

        /// <summary>
        /// The order of the two keys matters: swapping source and target makes the rows unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var val = obj as PatientMergeLog_rowdata;
            if (val != null)
            {
                if (!this.id.Equals(val.id))
                {
                    return false;
                }
                if (!this.sourcePatientFk.Equals(val.sourcePatientFk))
                {
                    return false;
                }
                if (!this.targetPatientFk.Equals(val.targetPatientFk))
                {
                    return false;
                }
                return true;
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// XOR ignores order, so swapped source and target hash alike while Equals tells them
        /// apart; if source and target are the same Guid their hashes cancel, leaving id's hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            hashCode = hashCode ^ id.GetHashCode();
            hashCode = hashCode ^ sourcePatientFk.GetHashCode();
            hashCode = hashCode ^ targetPatientFk.GetHashCode();
            return hashCode;
        }
    }
}
