using System;
using System.Text;
using Silhouette.DataAccess.Framework;
using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    /// <summary>
    /// Row for a report template. creationDate is a plain DateTime, so it carries no zone or
    /// offset.
    /// </summary>
    public class ReportTemplate_rowdata : RowDataBase
    {
        public Guid id { get; set; }
        public string name { get; set; }
        public DateTime creationDate { get; set; }
        public int modSyncState { get; set; }
        public Instant serverChangeDate { get; set; }
        public bool isDeleted { get; set; }

        /// <summary>
        /// A new row gets a fresh id, sync state 2 and Instant.MinValue as its server change time.
        /// isDeleted starts false.
        /// </summary>
        public ReportTemplate_rowdata()
            : this(Guid.NewGuid(), 2, Instant.MinValue)
        { }

        public ReportTemplate_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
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
            sb.Append(" name:").Append(this.name);
            sb.Append(" creationDate:").Append(this.creationDate.ToString());
            sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// A non-shallow clone starts from the default constructor and then overwrites the id and
        /// every listed field.
        /// </summary>
        public ReportTemplate_rowdata Clone(bool shallow)
        {
            if (shallow) return (ReportTemplate_rowdata)this.MemberwiseClone();

            var c = new ReportTemplate_rowdata();
            c.id = this.id;
            c.name = this.name;
            c.creationDate = this.creationDate;
            c.modSyncState = this.modSyncState;
            c.serverChangeDate = this.serverChangeDate;
            c.isDeleted = this.isDeleted;
            return c;
        }

        /// <summary>
        /// creationDate is compared through DateTime.Equals, which looks at ticks only. Sync state
        /// and server change time are ignored.
        /// </summary>
        public override bool Equals(Object obj)
        {
            var that = obj as ReportTemplate_rowdata;
            if (that == null) return base.Equals(obj);

            if (!this.id.Equals(that.id)) return false;
            if (!String.Equals(this.name, that.name, StringComparison.Ordinal)) return false;
            if (!this.creationDate.Equals(that.creationDate)) return false;
            if (!this.isDeleted.Equals(that.isDeleted)) return false;
            return true;
        }

        /// <summary>
        /// Hashes exactly the fields that Equals compares. A null name is skipped.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            hashCode ^= id.GetHashCode();
            if (name != null) hashCode ^= name.GetHashCode();
            hashCode ^= creationDate.GetHashCode();
            hashCode ^= isDeleted.GetHashCode();
            return hashCode;
        }
    }
}
