/*
 * Holds one row linking a progress note revision key to an assessment type key, with modSyncState,
 * serverChangeDate and an isDeleted flag. The parameterless constructor gives a fresh Guid,
 * modSyncState 2 and Instant.MinValue. Equals and GetHashCode use id, both keys and isDeleted,
 * ignoring modSyncState and serverChangeDate.
 */
using Silhouette.Common;
using Silhouette.DataAccess.Framework;
using System;
using System.Data.SqlClient;
using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class
    ProgressNoteRevisionAssessmentType_rowdata : RowDataBase
    {
        /// <summary>
        /// Equals checks this first and GetHashCode starts from it.
        /// </summary>
        public Guid id { get; set; }
        public Guid progressNoteRevisionFk { get; set; }
        public Guid assessmentTypeFk { get; set; }
        public int modSyncState { get; set; }
        public Instant serverChangeDate { get; set; }
        public bool isDeleted { get; set; }

        /// <summary>
        /// Chains with a new Guid, modSyncState 2 and Instant.MinValue; both foreign keys start as
        /// Guid.Empty.
        /// </summary>
        public ProgressNoteRevisionAssessmentType_rowdata()
            :this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
        {
        }

        /// <summary>
        /// The caller supplies id, modSyncState and serverChangeDate; isDeleted is set false.
        /// </summary>
        public ProgressNoteRevisionAssessmentType_rowdata(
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
            str.Append(" progressNoteRevisionFk:" + this.progressNoteRevisionFk.ToString());
            str.Append(" assessmentTypeFk:" + this.assessmentTypeFk.ToString());
            str.Append(" modSyncState:" + this.modSyncState.ToString());
            str.Append(" serverChangeDate:" + this.serverChangeDate.ToString());
            str.Append(" isDeleted:" + this.isDeleted.ToString());
            return str.ToString();
        }

        /// <summary>
        /// The shallow path copies every field via MemberwiseClone; the other builds a new row,
        /// overwrites its generated id and assigns all six properties.
        /// </summary>
        public ProgressNoteRevisionAssessmentType_rowdata Clone(bool shallow)
        {
            if (shallow)
            {
                return (ProgressNoteRevisionAssessmentType_rowdata)MemberwiseClone();
            }

            var res = new ProgressNoteRevisionAssessmentType_rowdata();
            res.id = id;
            res.progressNoteRevisionFk = progressNoteRevisionFk;
            res.assessmentTypeFk = assessmentTypeFk;
            res.modSyncState = modSyncState;
            res.serverChangeDate = serverChangeDate;
            res.isDeleted = isDeleted;
            return res;
        }

        /// <summary>
        /// Returns false at the first differing property; a
        /// non-ProgressNoteRevisionAssessmentType_rowdata argument, null included, goes to the base
        /// class's Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            var val = obj as ProgressNoteRevisionAssessmentType_rowdata;
            if (val != null)
            {
                if (!this.id.Equals(val.id))
                {
                    return false;
                }
                if (!this.progressNoteRevisionFk.Equals(val.progressNoteRevisionFk))
                {
                    return false;
                }
                if (!this.assessmentTypeFk.Equals(val.assessmentTypeFk))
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
        /// XOR of the four compared properties; the two keys cancel if they hold the same Guid, and
        /// swapping them gives the same hash while Equals tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            hashCode = hashCode ^ id.GetHashCode();
            hashCode = hashCode ^ progressNoteRevisionFk.GetHashCode();
            hashCode = hashCode ^ assessmentTypeFk.GetHashCode();
            hashCode = hashCode ^ isDeleted.GetHashCode();
            return hashCode;
        }
    }
}
