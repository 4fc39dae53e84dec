/*
 * Represents one system event row: an event type code, a free-text data string, creation and
 * optional processing timestamps, a related object id, and soft-delete and sync fields.
 * Construction fixes id, modSyncState and serverChangeDate, and forces isDeleted to false. The
 * default constructor uses a new Guid, ModSyncState.New and Instant.MinValue. Equals and
 * GetHashCode cover id, eventType, data, createdDate, processedDate, isDeleted and objectId, and
 * ignore the two sync fields.
 */
namespace Silhouette.DataAccess.Domain.RowClasses
{
    using System;
    using System.Text;
    using Framework;
    using NodaTime;
    using Silhouette.DataAccess.Domain.Common;

    [BelongsToDatabase("Silhouette.Domain")]
    public class SystemEvent_rowdata : RowDataBase
    {
        /// <summary>col:id</summary>
		[CurrentNullValue]
		public Guid id { get; set; }

		/// <summary>col:eventType</summary>
		[CurrentNullValue]
		public Int32 eventType { get; set; }

		/// <summary>col:data</summary>
		[CurrentNullValue]
		public String data { get; set; }

		/// <summary>col:createdDate</summary>
		[CurrentNullValue]
		public DateTime createdDate { get; set; }

		/// <summary>col:processedDate</summary>
		[CurrentNullValue]
		public DateTime? processedDate { get; set; }

		/// <summary>col:isDeleted</summary>
		[CurrentNullValue]
		public Boolean isDeleted { get; set; }

		/// <summary>col:serverChangeDate</summary>
		[CurrentNullValue]
		[AsName("ServerChangeDate")]
		public NodaTime.Instant serverChangeDate { get; set; }

		/// <summary>col:modSyncState</summary>
		[CurrentNullValue]
		public Int32 modSyncState { get; set; }

		/// <summary>col:objectId</summary>
		[CurrentNullValue]
		public Guid objectId { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="SystemEvent_rowdata"/> class.
		/// </summary>
		public SystemEvent_rowdata()
			: this(Guid.NewGuid(), (Int32)ModSyncState.New, NodaTime.Instant.MinValue)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SystemEvent_rowdata"/> class.
		/// </summary>
		/// <param name="id">A Guid value.</param>
		public SystemEvent_rowdata(Guid id, Int32 modSyncState, NodaTime.Instant serverChangeDate)
		{
			// processedDate starts as null, createdDate as DateTime.MinValue, data as null, and
			// eventType and objectId at their zero values until assigned.
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;

			// Every new event is marked not deleted, whichever constructor was used.
			this.isDeleted = false;
		}

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
			sb.Append(" eventType:").Append(this.eventType.ToString());
			sb.Append(" data:").Append(this.data != null ? this.data.ToString() : null);
			sb.Append(" createdDate:").Append(this.createdDate.ToString());
			// An unprocessed event has a null processedDate, which is appended as nothing, so the
			// output shows the bare label.
			sb.Append(" processedDate:").Append(this.processedDate != null ? this.processedDate.ToString() : null);
			sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
			sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
			sb.Append(" objectId:").Append(this.objectId.ToString());
            return sb.ToString();
        }

		/// <summary>
		/// Shallow true copies every field with MemberwiseClone. Otherwise a new instance is made
		/// through the parameterless constructor and each of the nine properties is assigned. The
		/// nullable processedDate and the data string carry over as they are in both cases.
		/// </summary>
		public SystemEvent_rowdata Clone(bool shallow)
		{
			if (shallow)
			{
				return (SystemEvent_rowdata)base.MemberwiseClone();
			}
                
			SystemEvent_rowdata data = new SystemEvent_rowdata();
			data.id = this.id;
			data.eventType = this.eventType;
			data.data = this.data;
			data.createdDate = this.createdDate;
			data.processedDate = this.processedDate;
			data.isDeleted = this.isDeleted;
			data.serverChangeDate = this.serverChangeDate;
			data.modSyncState = this.modSyncState;
			data.objectId = this.objectId;

			return data;
		}

		public override bool Equals(object obj)
        {
            // Stops at the first field that differs. The data string compares ordinally, and two
            // null data values are equal.
            SystemEvent_rowdata tmp = obj as SystemEvent_rowdata;
            if (tmp != null)
            {
				if (!this.id.Equals(tmp.id)) return false;
				if (!this.eventType.Equals(tmp.eventType)) return false;
				if (!String.Equals(this.data, tmp.data, StringComparison.Ordinal)) return false;
				if (!this.createdDate.Equals(tmp.createdDate)) return false;
				// Two null processedDates are equal, and a null against a set date is unequal.
				// When both are set, the DateTime values themselves are compared, so 10:00 and
				// 10:00 match while 10:00 and 10:01 do not.
				if (this.processedDate.HasValue != tmp.processedDate.HasValue || this.processedDate.HasValue && tmp.processedDate.HasValue && !this.processedDate.Equals(tmp.processedDate)) return false;
				if (!this.isDeleted.Equals(tmp.isDeleted)) return false;
				if (!this.objectId.Equals(tmp.objectId)) return false;
                
                return true;
            }
            else
            {
                // Anything that is not a SystemEvent_rowdata, including null, gets the base Equals
                // result.
                return base.Equals(obj);
            }
        }
        
        public override int GetHashCode()
        {
            // XORs the hashes of the same seven fields Equals checks. A null data string and an
            // unset processedDate are left out, so they contribute the same nothing to two rows
            // that Equals counts as equal.
            int result = 0;
            
			result ^= this.id.GetHashCode();
			result ^= this.eventType.GetHashCode();
			if (this.data != null) result ^= this.data.GetHashCode();
			result ^= this.createdDate.GetHashCode();
			if (this.processedDate.HasValue) result ^= this.processedDate.GetHashCode();
			result ^= this.isDeleted.GetHashCode();
			result ^= this.objectId.GetHashCode();
                
            return result;
        }
    }
}
