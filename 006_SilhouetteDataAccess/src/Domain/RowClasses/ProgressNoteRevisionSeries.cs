/*
 * Holds one row linking a progress note revision key to a series key, with the series' own change
 * date as a DateTime, plus modSyncState, serverChangeDate and an isDeleted flag. New rows get a
 * fresh Guid, modSyncState 2 and Instant.MinValue. Equals and GetHashCode use id, both keys,
 * seriesServerChangeDate and isDeleted, ignoring modSyncState and serverChangeDate.
 */
using Silhouette.Common;
using Silhouette.DataAccess.Framework;
using System;
using System.Data.SqlClient;
using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class
    ProgressNoteRevisionSeries_rowdata : RowDataBase
    {
        public Guid id { get; set; }
        public Guid progressNoteRevisionFk { get; set; }
        public Guid seriesFk { get; set; }
        /// <summary>
        /// A DateTime that neither constructor sets, so it holds DateTime.MinValue until assigned;
        /// unlike the Instant serverChangeDate it takes part in Equals and GetHashCode.
        /// </summary>
        public DateTime seriesServerChangeDate { get; set; }
        public int modSyncState { get; set; }
        public Instant serverChangeDate { get; set; }
        public bool isDeleted { get; set; }

        /// <summary>
        /// Chains with a new Guid, modSyncState 2 and Instant.MinValue; both keys start as
        /// Guid.Empty.
        /// </summary>
        public ProgressNoteRevisionSeries_rowdata()
            :this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
        {
        }

        /// <summary>
        /// The caller supplies id, modSyncState and serverChangeDate; isDeleted is set false.
        /// </summary>
        public ProgressNoteRevisionSeries_rowdata(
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
        /// Each pair starts with a space; seriesServerChangeDate prints in the current culture's
        /// default DateTime format.
        /// </summary>
        public override string ToString(){
            var str = new System.Text.StringBuilder();
            str.Append(" id:" + this.id.ToString());
            str.Append(" progressNoteRevisionFk:" + this.progressNoteRevisionFk.ToString());
            str.Append(" seriesFk:" + this.seriesFk.ToString());
            str.Append(" seriesServerChangeDate:" + this.seriesServerChangeDate.ToString());
            str.Append(" modSyncState:" + this.modSyncState.ToString());
            str.Append(" serverChangeDate:" + this.serverChangeDate.ToString());
            str.Append(" isDeleted:" + this.isDeleted.ToString());
            return str.ToString();
        }

        /// <summary>
        /// The shallow path copies every field via MemberwiseClone; the other builds a new row,
        /// overwrites its generated id and assigns all seven properties.
        /// </summary>
        public ProgressNoteRevisionSeries_rowdata Clone(bool shallow)
        {
            if (shallow)
            {
                return (ProgressNoteRevisionSeries_rowdata)MemberwiseClone();
            }

            var res = new ProgressNoteRevisionSeries_rowdata();
            res.id = id;
            res.progressNoteRevisionFk = progressNoteRevisionFk;
            res.seriesFk = seriesFk;
            res.seriesServerChangeDate = seriesServerChangeDate;
            res.modSyncState = modSyncState;
            res.serverChangeDate = serverChangeDate;
            res.isDeleted = isDeleted;
            return res;
        }

        public override bool Equals(object obj)
        {
            var val = obj as ProgressNoteRevisionSeries_rowdata;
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
                if (!this.seriesFk.Equals(val.seriesFk))
                {
                    return false;
                }
                // DateTime.Equals compares ticks only, so the same moment with a different Kind
                // still counts as equal.
                if (!this.seriesServerChangeDate.Equals(val.seriesServerChangeDate))
                {
                    return false;
                }
                if (!this.isDeleted.Equals(val.isDeleted))
                {
                    return false;
                }
                return true;
            }
            // A non-ProgressNoteRevisionSeries_rowdata argument, null included, goes to the base
            // class's Equals.
            return base.Equals(obj);
        }

        /// <summary>
        /// XOR of the five compared properties; a change to serverChangeDate or modSyncState leaves
        /// the hash unchanged, matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            hashCode = hashCode ^ id.GetHashCode();
            hashCode = hashCode ^ progressNoteRevisionFk.GetHashCode();
            hashCode = hashCode ^ seriesFk.GetHashCode();
            hashCode = hashCode ^ seriesServerChangeDate.GetHashCode();
            hashCode = hashCode ^ isDeleted.GetHashCode();
            return hashCode;
        }
    }
}
