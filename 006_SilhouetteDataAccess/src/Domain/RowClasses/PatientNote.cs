/*
 * Holds one patient note row tying a patient key to an assessment type version key, with
 * modSyncState, serverChangeDate and an isDeleted flag. New rows get a fresh Guid, modSyncState 2
 * and Instant.MinValue unless the three-argument constructor supplies them. Equals and GetHashCode
 * use id, patientFk, assessmentTypeVersionFk and isDeleted; ToString prints the six lower-case
 * properties.
 */
using Silhouette.Common;
using Silhouette.DataAccess.Framework;
using System;
using System.Data.SqlClient;
using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class
    PatientNote_rowdata : RowDataBase
    {
        /// <summary>
        /// The id of the AssessmentType to which this PatientNote relates.
        /// </summary>
        public Guid AssessmentTypeId { get; set; }

        /// <summary>
        /// The version of the definition to which this PatientNote pertains.
        /// </summary>
        public int DefinitionVersion { get; set; }

        /// <summary>
        /// Of the two key properties below, Equals checks this first and GetHashCode starts from
        /// it.
        /// </summary>
        public Guid id { get; set; }
        public Guid patientFk { get; set; }
        public Guid assessmentTypeVersionFk { get; set; }
        public int modSyncState { get; set; }
        public Instant serverChangeDate { get; set; }
        public bool isDeleted { get; set; }

        /// <summary>
        /// Chains with a new Guid, modSyncState 2 and Instant.MinValue; the foreign keys stay
        /// Guid.Empty.
        /// </summary>
        public PatientNote_rowdata()
            :this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
        {
        }

        public PatientNote_rowdata(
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
            str.Append(" patientFk:" + this.patientFk.ToString());
            str.Append(" assessmentTypeVersionFk:" + this.assessmentTypeVersionFk.ToString());
            str.Append(" modSyncState:" + this.modSyncState.ToString());
            str.Append(" serverChangeDate:" + this.serverChangeDate.ToString());
            str.Append(" isDeleted:" + this.isDeleted.ToString());
            return str.ToString();
        }

        /// <summary>
        /// The non-shallow path assigns the six properties from id to isDeleted; AssessmentTypeId
        /// and DefinitionVersion are carried over only by the shallow MemberwiseClone path.
        /// </summary>
        public PatientNote_rowdata Clone(bool shallow)
        {
            if (shallow)
            {
                return (PatientNote_rowdata)MemberwiseClone();
            }

            var res = new PatientNote_rowdata();
            res.id = id;
            res.patientFk = patientFk;
            res.assessmentTypeVersionFk = assessmentTypeVersionFk;
            res.modSyncState = modSyncState;
            res.serverChangeDate = serverChangeDate;
            res.isDeleted = isDeleted;
            return res;
        }

        /// <summary>
        /// Returns false at the first differing property; a non-PatientNote_rowdata argument, null
        /// included, goes to the base class's Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            var val = obj as PatientNote_rowdata;
            if (val != null)
            {
                if (!this.id.Equals(val.id))
                {
                    return false;
                }
                if (!this.patientFk.Equals(val.patientFk))
                {
                    return false;
                }
                if (!this.assessmentTypeVersionFk.Equals(val.assessmentTypeVersionFk))
                {
                    return false;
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
        /// XOR of the four compared properties; isDeleted adds 1 when true and 0 when false.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            hashCode = hashCode ^ id.GetHashCode();
            hashCode = hashCode ^ patientFk.GetHashCode();
            hashCode = hashCode ^ assessmentTypeVersionFk.GetHashCode();
            hashCode = hashCode ^ isDeleted.GetHashCode();
            return hashCode;
        }
    }
}
