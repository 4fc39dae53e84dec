/*
 * Records one view log row: an optional staff user key, a viewed DateTime, an activity type code,
 * a client id string and sync fields. Unlike most of its sibling rows it has no isDeleted, so the
 * full constructor sets only id, modSyncState and serverChangeDate. Equals and GetHashCode compare
 * id, staffUserFk, viewedDate, activityType and clientId, and leave out the sync fields.
 */
namespace Silhouette.DataAccess.Domain.RowClasses
{
    using System;
    using System.Text;
    using Framework;
    using NodaTime;
    using Silhouette.DataAccess.Domain.Common;

    [BelongsToDatabase("Silhouette.Domain")]
    public class ViewLog_rowdata : RowDataBase
    {
        /// <summary>col:id</summary>
		[CurrentNullValue]
		public Guid id { get; set; }

		/// <summary>col:staffUserFk</summary>
		[CurrentNullValue]
		public Guid? staffUserFk { get; set; }

		/// <summary>col:viewedDate</summary>
		[CurrentNullValue]
		public DateTime viewedDate { get; set; }

		/// <summary>col:modSyncState</summary>
		[CurrentNullValue]
		public Int32 modSyncState { get; set; }

		/// <summary>col:serverChangeDate</summary>
		[CurrentNullValue]
		[AsName("ServerChangeDate")]
		public NodaTime.Instant serverChangeDate { get; set; }

		/// <summary>col:activityType</summary>
		[CurrentNullValue]
		public Int32 activityType { get; set; }

		/// <summary>col:clientId</summary>
		[CurrentNullValue]
		public String clientId { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ViewLog_rowdata"/> class.
		/// </summary>
		public ViewLog_rowdata()
			: this(Guid.NewGuid(), (Int32)ModSyncState.New, NodaTime.Instant.MinValue)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ViewLog_rowdata"/> class.
		/// </summary>
		/// <param name="id">A Guid value.</param>
		public ViewLog_rowdata(Guid id, Int32 modSyncState, NodaTime.Instant serverChangeDate)
		{
			// staffUserFk and clientId start as null, viewedDate as DateTime.MinValue and
			// activityType as 0 until set.
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;

		}

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
			// Calling ToString on an empty Guid? gives an empty string rather than throwing, so no
			// null check is needed here.
			sb.Append(" staffUserFk:").Append(this.staffUserFk.ToString());
			sb.Append(" viewedDate:").Append(this.viewedDate.ToString());
			sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			sb.Append(" activityType:").Append(this.activityType.ToString());
			sb.Append(" clientId:").Append(this.clientId != null ? this.clientId.ToString() : null);
            return sb.ToString();
        }

		/// <summary>
		/// Shallow true returns MemberwiseClone. False starts from a new row and assigns all seven
		/// properties, including the nullable staffUserFk and clientId, over its defaults.
		/// </summary>
		public ViewLog_rowdata Clone(bool shallow)
		{
			if (shallow)
			{
				return (ViewLog_rowdata)base.MemberwiseClone();
			}
                
			ViewLog_rowdata data = new ViewLog_rowdata();
			data.id = this.id;
			data.staffUserFk = this.staffUserFk;
			data.viewedDate = this.viewedDate;
			data.modSyncState = this.modSyncState;
			data.serverChangeDate = this.serverChangeDate;
			data.activityType = this.activityType;
			data.clientId = this.clientId;

			return data;
		}

		public override bool Equals(object obj)
        {
            // Returns false at the first difference. clientId compares ordinally, with two nulls
            // equal.
            ViewLog_rowdata tmp = obj as ViewLog_rowdata;
            if (tmp != null)
            {
				if (!this.id.Equals(tmp.id)) return false;
				// A missing staffUserFk matches only another missing one. When both are present,
				// the Guids themselves are compared.
				if (this.staffUserFk.HasValue != tmp.staffUserFk.HasValue || this.staffUserFk.HasValue && tmp.staffUserFk.HasValue && !this.staffUserFk.Equals(tmp.staffUserFk)) return false;
				if (!this.viewedDate.Equals(tmp.viewedDate)) return false;
				if (!this.activityType.Equals(tmp.activityType)) return false;
				if (!String.Equals(this.clientId, tmp.clientId, StringComparison.Ordinal)) return false;
                
                return true;
            }
            else
            {
                // Null and other types get the base Equals result.
                return base.Equals(obj);
            }
        }
        
        public override int GetHashCode()
        {
            // XOR over the hashes of the fields Equals uses. An unset staffUserFk and a null
            // clientId are skipped, so two rows that Equals treats as equal get the same hash.
            int result = 0;
            
			result ^= this.id.GetHashCode();
			if (this.staffUserFk.HasValue) result ^= this.staffUserFk.GetHashCode();
			result ^= this.viewedDate.GetHashCode();
			result ^= this.activityType.GetHashCode();
			if (this.clientId != null) result ^= this.clientId.GetHashCode();
                
            return result;
        }
    }
}
