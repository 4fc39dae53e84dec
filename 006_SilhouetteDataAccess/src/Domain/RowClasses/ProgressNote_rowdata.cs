using System;
using System.Text;
using Silhouette.DataAccess.Framework;
using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    /// <summary>
    /// Row for a progress note, which is tied to a patient and to the unit it was created in.
    /// </summary>
    public partial class ProgressNote_rowdata : RowDataBase
    {
        public Guid id { get; set; }

        public Guid patientFk { get; set; }

        public int modSyncState { get; set; }

        public Instant serverChangeDate { get; set; }

        public bool isDeleted { get; set; }

        public Guid createdInUnitFk { get; set; }

        /// <summary>
        /// A new row gets a fresh id, sync state 2 and Instant.MinValue as its server change time.
        /// isDeleted starts false.
        /// </summary>
        public ProgressNote_rowdata()
            : this(Guid.NewGuid(), 2, Instant.MinValue)
        { }

        public ProgressNote_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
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
            sb.Append(" patientFk:").Append(this.patientFk.ToString());
            sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
            sb.Append(" createdInUnitFk:").Append(this.createdInUnitFk.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// A shallow clone reuses MemberwiseClone. A non-shallow clone starts from the default
        /// constructor and then overwrites the id along with the fields listed below.
        /// </summary>
        public ProgressNote_rowdata Clone(bool shallow)
        {
            if (shallow) return (ProgressNote_rowdata)this.MemberwiseClone();

            var c = new ProgressNote_rowdata();
            c.id = this.id;
            c.patientFk = this.patientFk;
            c.modSyncState = this.modSyncState;
            c.serverChangeDate = this.serverChangeDate;
            c.isDeleted = this.isDeleted;
            c.createdInUnitFk = this.createdInUnitFk;
            return c;
        }

        /// <summary>
        /// modSyncState and serverChangeDate are ignored, so sync bookkeeping alone never makes two
        /// rows unequal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            var that = obj as ProgressNote_rowdata;
            if (that == null) return base.Equals(obj);

            if (!this.id.Equals(that.id)) return false;
            if (!this.patientFk.Equals(that.patientFk)) return false;
            if (!this.isDeleted.Equals(that.isDeleted)) return false;
            if (!this.createdInUnitFk.Equals(that.createdInUnitFk)) return false;
            return true;
        }

        /// <summary>
        /// Uses only the fields that Equals compares, which keeps hashing consistent with equality.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            hashCode ^= id.GetHashCode();
            hashCode ^= patientFk.GetHashCode();
            hashCode ^= isDeleted.GetHashCode();
            hashCode ^= createdInUnitFk.GetHashCode();
            return hashCode;
        }
    }
}
