using System;
using System.Text;
using Silhouette.DataAccess.Framework;
using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    /// <summary>
    /// Row for a named recipient group with an optional description.
    /// </summary>
    public class RecipientGroup_rowdata : RowDataBase
    {
        public Guid id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public bool isDeleted { get; set; }
        public Instant serverChangeDate { get; set; }
        public int modSyncState { get; set; }

        /// <summary>
        /// A new row gets a fresh id, sync state 2 and Instant.MinValue as its server change time.
        /// isDeleted starts false.
        /// </summary>
        public RecipientGroup_rowdata()
            : this(Guid.NewGuid(), 2, Instant.MinValue)
        { }

        public RecipientGroup_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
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
            sb.Append(" description:").Append(this.description);
            sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
            sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// A non-shallow clone starts from the default constructor, whose new id is overwritten
        /// below, so the copy keeps this row's id.
        /// </summary>
        public RecipientGroup_rowdata Clone(bool shallow)
        {
            if (shallow) return (RecipientGroup_rowdata)this.MemberwiseClone();

            var c = new RecipientGroup_rowdata();
            c.id = this.id;
            c.name = this.name;
            c.description = this.description;
            c.isDeleted = this.isDeleted;
            c.serverChangeDate = this.serverChangeDate;
            c.modSyncState = this.modSyncState;
            return c;
        }

        /// <summary>
        /// name and description are compared ordinally, which makes the match case-sensitive, and
        /// two nulls count as equal. Sync state and server change time are ignored.
        /// </summary>
        public override bool Equals(Object obj)
        {
            var that = obj as RecipientGroup_rowdata;
            if (that == null) return base.Equals(obj);

            if (!this.id.Equals(that.id)) return false;
            if (!String.Equals(this.name, that.name, StringComparison.Ordinal)) return false;
            if (!String.Equals(this.description, that.description, StringComparison.Ordinal)) return false;
            if (!this.isDeleted.Equals(that.isDeleted)) return false;
            return true;
        }

        /// <summary>
        /// A null string adds nothing to the hash, which matches Equals treating two nulls as
        /// equal.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            hashCode ^= id.GetHashCode();
            if (name != null) hashCode ^= name.GetHashCode();
            if (description != null) hashCode ^= description.GetHashCode();
            hashCode ^= isDeleted.GetHashCode();
            return hashCode;
        }
    }
}
