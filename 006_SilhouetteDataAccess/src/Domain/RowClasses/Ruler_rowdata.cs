using System;
using System.Linq;
using System.Text;
using Silhouette.DataAccess.Framework;
using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    /// <summary>
    /// Row for a measuring ruler on an image capture. points holds the ruler's data as raw bytes,
    /// and length is null when no length is recorded.
    /// </summary>
    public class Ruler_rowdata : RowDataBase
    {
        public Guid id { get; set; }
        public byte[] points { get; set; }
        public int modSyncState { get; set; }
        public Instant serverChangeDate { get; set; }
        public bool isDeleted { get; set; }
        public Guid imageCaptureFk { get; set; }
        public Double? length { get; set; }

        /// <summary>
        /// A new row gets a fresh id, sync state 2 and Instant.MinValue as its server change time.
        /// isDeleted starts false.
        /// </summary>
        public Ruler_rowdata()
            : this(Guid.NewGuid(), 2, Instant.MinValue)
        { }

        public Ruler_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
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
            // StringBuilder.Append(object) calls ToString on the array, so this writes the array's
            // type name, not its bytes.
            sb.Append(" points:").Append(this.points);
            sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
            sb.Append(" imageCaptureFk:").Append(this.imageCaptureFk.ToString());
            sb.Append(" length:").Append(this.length.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// A non-shallow clone assigns the same points array to the copy.
        /// </summary>
        public Ruler_rowdata Clone(bool shallow)
        {
            if (shallow) return (Ruler_rowdata)this.MemberwiseClone();

            var c = new Ruler_rowdata();
            c.id = this.id;
            c.points = this.points;
            c.modSyncState = this.modSyncState;
            c.serverChangeDate = this.serverChangeDate;
            c.isDeleted = this.isDeleted;
            c.imageCaptureFk = this.imageCaptureFk;
            c.length = this.length;
            return c;
        }

        /// <summary>
        /// points is compared byte by byte. A null array and a non-null array are never equal, and
        /// two null arrays are equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            var that = obj as Ruler_rowdata;
            if (that == null) return base.Equals(obj);

            if (!this.id.Equals(that.id)) return false;
            if (this.points == null != (that.points == null)) /* one, but not both, are null */ return false;
            if (this.points != null && that.points != null)
            {
                if (!this.points.SequenceEqual(that.points)) return false;
            }
            if (!this.isDeleted.Equals(that.isDeleted)) return false;
            if (!this.imageCaptureFk.Equals(that.imageCaptureFk)) return false;
            // Nullable<double>
			if (this.length.HasValue != that.length.HasValue) return false;
			// Two rows with no length are equal on this field. Two lengths are compared as
			// doubles.
			if (this.length.HasValue && that.length.HasValue && !this.length.Equals(that.length)) return false;
            return true;
        }

        /// <summary>
        /// Null points and a missing length are skipped, so they add nothing to the hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            hashCode ^= id.GetHashCode();
            if (points != null) hashCode ^= points.Aggregate(17, (h, b) => unchecked(h * 31 + b));
            hashCode ^= isDeleted.GetHashCode();
            hashCode ^= imageCaptureFk.GetHashCode();
            if (length.HasValue) hashCode ^= length.GetHashCode();
            return hashCode;
        }
    }
}
