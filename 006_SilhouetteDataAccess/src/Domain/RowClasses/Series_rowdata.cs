/*
 * Holds one series row and keeps its creation moment in two forms: the private creationDate field,
 * and the stored pair date plus timeZoneId. Only the CreationDate setter keeps the two in step;
 * assigning date or timeZoneId directly leaves creationDate unchanged. Equals and GetHashCode
 * cover the same ten fields and leave out modSyncState, serverChangeDate and creationDate. So two
 * rows with the same date and zone id but different creationDate values still compare equal. Clone
 * copies everything, including the private field.
 */
using System;
using NodaTime;
using Silhouette.DataAccess.Framework;
using System.Linq;
using System.Text;

#pragma warning disable CS1591

namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class Series_rowdata : RowDataBase
    {
        /// <summary>
        /// Backing field for CreationDate. Only the setter and the deep Clone write it, and neither
        /// constructor does, so a new row holds the default ZonedDateTime here, a default date and
        /// a null timeZoneId.
        /// </summary>
        private ZonedDateTime creationDate;

        public System.Guid id { get; set; }

        public int modSyncState { get; set; }

        public Instant serverChangeDate { get; set; }

        public bool isDeleted { get; set; }

        public System.Guid patientFk { get; set; }

        /// <summary>
        /// Nullable, so Equals compares it with the lifted != operator (two nulls are equal), and
        /// GetHashCode skips it when it is null.
        /// </summary>
        public System.Nullable<System.Guid> woundFk { get; set; }

        public DateTimeOffset date { get; set; }

        public string timeZoneId { get; set; }

        public System.DateTime lastCentralChangeDate { get; set; }

        public System.Guid assessmentTypeVersionFk { get; set; }

        public System.Guid createdInUnitFk { get; set; }

        public System.Guid? lastSavedAnatomyFk { get; set; }

        public ZonedDateTime CreationDate
        {
            get => creationDate;
            set
            {
                // A value already on a whole second is kept unchanged. Any other value first goes
                // through DateHelper.TruncateToSeconds and is stored after that.
                var justToGetTime = value.NanosecondOfSecond == 0 ? value : DateHelper.TruncateToSeconds(value);
                creationDate = justToGetTime;

                // date and timeZoneId are derived from the stored value after that step, so they
                // carry the same instant. For example, a value in a zone at UTC+02:00 gives date a
                // +02:00 offset and gives timeZoneId that zone's Id.
                this.date = this.creationDate.ToDateTimeOffset();
                this.timeZoneId = this.creationDate.Zone.Id;
            }
        }

        /// <summary>
        /// Each new series gets a fresh Guid, sync state 2 and Instant.MinValue. The other
        /// constructor also sets isDeleted to false explicitly.
        /// </summary>
        public Series_rowdata() : this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue) {}

        public Series_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate)
        {
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            
            this.isDeleted = false;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
            sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
            sb.Append(" patientFk:").Append(this.patientFk.ToString());
            // Nullable and string members use ?. so that a null appends nothing after its label
            // instead of throwing.
            sb.Append(" woundFk:").Append(this.woundFk?.ToString());
            sb.Append(" date:").Append(this.date.ToString());
            sb.Append(" timeZoneId:").Append(this.timeZoneId?.ToString());
            sb.Append(" lastCentralChangeDate:").Append(this.lastCentralChangeDate.ToString());
            sb.Append(" assessmentTypeVersionFk:").Append(this.assessmentTypeVersionFk.ToString());
            sb.Append(" createdInUnitFk:").Append(this.createdInUnitFk.ToString());
            sb.Append(" lastSavedAnatomyFk:").Append(this.lastSavedAnatomyFk?.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// The deep path copies date and timeZoneId together with the creationDate field, as a
        /// shallow clone does.
        /// </summary>
        public Series_rowdata Clone(bool shallow)
        {
            // The deep path writes the creationDate field directly rather than calling the
            // CreationDate setter, so no truncation runs and date and timeZoneId are copied, not
            // recomputed.
            if (shallow)
                return (Series_rowdata)this.MemberwiseClone();
            Series_rowdata rd = new Series_rowdata();

            rd.id = this.id;

            rd.modSyncState = this.modSyncState;
            rd.serverChangeDate = this.serverChangeDate;
            rd.isDeleted = this.isDeleted;
            rd.patientFk = this.patientFk;
            rd.woundFk = this.woundFk;
            rd.date = this.date;
            rd.timeZoneId = this.timeZoneId;
            rd.creationDate = this.creationDate;
            rd.lastCentralChangeDate = this.lastCentralChangeDate;
            rd.assessmentTypeVersionFk = this.assessmentTypeVersionFk;
            rd.createdInUnitFk = this.createdInUnitFk;
            rd.lastSavedAnatomyFk = this.lastSavedAnatomyFk;
            return rd;
        }

        public override bool Equals(object obj)
        {
            Series_rowdata theOther = obj as Series_rowdata;
            if (theOther != null)
            {
                if (id != theOther.id)
                    return false;
                if (isDeleted != theOther.isDeleted)
                    return false;
                if (patientFk != theOther.patientFk)
                    return false;
                if (woundFk != theOther.woundFk)
                    return false;
                // DateTimeOffset equality compares the UTC instant, so the same moment written
                // with two different offsets passes this check. timeZoneId is then compared
                // ordinally, and two nulls count as equal.
                if (date != theOther.date)
                    return false;
                if (!String.Equals(timeZoneId, theOther.timeZoneId))
                    return false;
                if (lastCentralChangeDate != theOther.lastCentralChangeDate)
                    return false;
                if (assessmentTypeVersionFk != theOther.assessmentTypeVersionFk)
                    return false;
                if (createdInUnitFk != theOther.createdInUnitFk)
                    return false;
                if (lastSavedAnatomyFk != theOther.lastSavedAnatomyFk)
                    return false;
                
                return true;
            }
            // An argument that is null or not a Series_rowdata falls back to the base class's
            // Equals.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            int hc = 0;
            hc ^= this.id.GetHashCode();
            hc ^= this.isDeleted.GetHashCode();
            hc ^= this.patientFk.GetHashCode();
            // A null woundFk, timeZoneId or lastSavedAnatomyFk is skipped and adds nothing to the
            // XOR. Every field hashed here is one that Equals checks, so equal rows hash alike.
            if (woundFk != null)
                hc ^= this.woundFk.GetHashCode();
            hc ^= this.date.GetHashCode();
            if (timeZoneId != null)
                hc ^= this.timeZoneId.GetHashCode();
            hc ^= this.lastCentralChangeDate.GetHashCode();
            hc ^= this.assessmentTypeVersionFk.GetHashCode();
            hc ^= this.createdInUnitFk.GetHashCode();
            if (lastSavedAnatomyFk != null)
                hc ^= this.lastSavedAnatomyFk.GetHashCode();
            return hc;
        }

    }
}


#pragma warning restore CS1591
