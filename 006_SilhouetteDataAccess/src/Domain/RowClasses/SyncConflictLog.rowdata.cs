/*
 * Carries one logged sync conflict as column-mapped properties: the object's id and type, the
 * conflict type, a description, a device string, a DateTime and a NodaTime instant. It has no
 * modSyncState or isDeleted, so its constructor takes only id and serverChangeDate; the
 * parameterless one supplies a new Guid and Instant.MinValue. Equals and GetHashCode cover every
 * property except serverChangeDate. Clone offers either a MemberwiseClone or a
 * property-by-property copy.
 */
namespace Silhouette.DataAccess.Domain.RowClasses
{
    using System;
    using System.Text;
    using Framework;
    using NodaTime;
    using Silhouette.DataAccess.Domain.Common;

    [BelongsToDatabase("Silhouette.Domain")]
    public class SyncConflictLog_rowdata : RowDataBase
    {
        /// <summary>col:id</summary>
		[CurrentNullValue]
		public Guid id { get; set; }

		/// <summary>col:objectId</summary>
		[CurrentNullValue]
		public Guid objectId { get; set; }

		/// <summary>col:objectType</summary>
		[CurrentNullValue]
		public Int32 objectType { get; set; }

		/// <summary>col:conflictType</summary>
		[CurrentNullValue]
		public Int32 conflictType { get; set; }

		/// <summary>col:description</summary>
		[CurrentNullValue]
		public String description { get; set; }

		/// <summary>col:deviceId</summary>
		[CurrentNullValue]
		public String deviceId { get; set; }

		/// <summary>col:connectLastCentralChangeDate</summary>
		[CurrentNullValue]
		public DateTime connectLastCentralChangeDate { get; set; }

		/// <summary>col:serverChangeDate</summary>
		[CurrentNullValue]
		[AsName("ServerChangeDate")]
		public NodaTime.Instant serverChangeDate { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="SyncConflictLog_rowdata"/> class.
		/// </summary>
		public SyncConflictLog_rowdata()
			: this(Guid.NewGuid(), NodaTime.Instant.MinValue)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SyncConflictLog_rowdata"/> class.
		/// </summary>
		/// <param name="id">A Guid value.</param>
		public SyncConflictLog_rowdata(Guid id, NodaTime.Instant serverChangeDate)
		{
			// Apart from these two, objectId starts as Guid.Empty, the Int32 codes as 0, the
			// strings as null and connectLastCentralChangeDate as DateTime.MinValue until the
			// caller sets them.
			this.id = id;
			this.serverChangeDate = serverChangeDate;
		}

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
			sb.Append(" objectId:").Append(this.objectId.ToString());
			sb.Append(" objectType:").Append(this.objectType.ToString());
			sb.Append(" conflictType:").Append(this.conflictType.ToString());
			// The null check stops a missing description from being dereferenced, and appending a
			// null string adds nothing.
			sb.Append(" description:").Append(this.description != null ? this.description.ToString() : null);
			// Null deviceId is appended as nothing, leaving just the label.
			sb.Append(" deviceId:").Append(this.deviceId != null ? this.deviceId.ToString() : null);
			// DateTime.ToString formats with the current culture, so the text for this field
			// depends on the machine's culture settings.
			sb.Append(" connectLastCentralChangeDate:").Append(this.connectLastCentralChangeDate.ToString());
			sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            return sb.ToString();
        }

		/// <summary>
		/// Shallow true returns MemberwiseClone, which also copies any fields held by the base
		/// class. False starts from the parameterless constructor, whose generated id and MinValue
		/// instant are then overwritten by the copied id and serverChangeDate. Because every
		/// property is a value type or an immutable string, both copies start with the same
		/// property values.
		/// </summary>
		public SyncConflictLog_rowdata Clone(bool shallow)
		{
			if (shallow)
			{
				return (SyncConflictLog_rowdata)base.MemberwiseClone();
			}
                
			SyncConflictLog_rowdata data = new SyncConflictLog_rowdata();
			data.id = this.id;
			data.objectId = this.objectId;
			data.objectType = this.objectType;
			data.conflictType = this.conflictType;
			data.description = this.description;
			data.deviceId = this.deviceId;
			data.connectLastCentralChangeDate = this.connectLastCentralChangeDate;
			data.serverChangeDate = this.serverChangeDate;

			return data;
		}

		public override bool Equals(object obj)
        {
            // Fields are checked in declaration order, and the first mismatch ends the check. Both
            // strings compare ordinally and count two nulls as equal. A row whose serverChangeDate
            // alone differs still equals this one.
            SyncConflictLog_rowdata tmp = obj as SyncConflictLog_rowdata;
            if (tmp != null)
            {
				if (!this.id.Equals(tmp.id)) return false;
				if (!this.objectId.Equals(tmp.objectId)) return false;
				if (!this.objectType.Equals(tmp.objectType)) return false;
				if (!this.conflictType.Equals(tmp.conflictType)) return false;
				if (!String.Equals(this.description, tmp.description, StringComparison.Ordinal)) return false;
				if (!String.Equals(this.deviceId, tmp.deviceId, StringComparison.Ordinal)) return false;
				// DateTime.Equals compares ticks only, so two timestamps with the same ticks but
				// different Kind count as equal here.
				if (!this.connectLastCentralChangeDate.Equals(tmp.connectLastCentralChangeDate)) return false;
                
                return true;
            }
            else
            {
                // Null and objects that are not SyncConflictLog_rowdata fall through to the base
                // Equals.
                return base.Equals(obj);
            }
        }
        
        public override int GetHashCode()
        {
            // Combines with XOR the hashes of the seven fields Equals compares. Null strings are
            // skipped so they add nothing, which keeps the hash equal for two rows that Equals
            // treats as equal.
            int result = 0;
            
			result ^= this.id.GetHashCode();
			result ^= this.objectId.GetHashCode();
			result ^= this.objectType.GetHashCode();
			result ^= this.conflictType.GetHashCode();
			if (this.description != null) result ^= this.description.GetHashCode();
			if (this.deviceId != null) result ^= this.deviceId.GetHashCode();
			result ^= this.connectLastCentralChangeDate.GetHashCode();
                
            return result;
        }
    }
}
