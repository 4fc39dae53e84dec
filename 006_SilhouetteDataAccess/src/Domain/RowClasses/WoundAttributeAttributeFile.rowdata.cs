/*
 * Holds one row linking a wound attribute key to an attribute file key, plus soft-delete and sync
 * fields, with each property mapped to a column. The parameterless constructor supplies a new
 * Guid, ModSyncState.New and Instant.MinValue to the full constructor, which clears isDeleted.
 * Equality and hashing use id, both keys and isDeleted, so rows that differ only in sync state or
 * serverChangeDate compare equal.
 */
namespace Silhouette.DataAccess.Domain.RowClasses
{
    using System;
    using System.Text;
    using Framework;
    using NodaTime;
    using Silhouette.DataAccess.Domain.Common;

    [BelongsToDatabase("Silhouette.Domain")]
    public class WoundAttributeAttributeFile_rowdata : RowDataBase
    {
        /// <summary>col:id</summary>
		[CurrentNullValue]
		public Guid id { get; set; }

		/// <summary>col:woundAttributeFk</summary>
		[CurrentNullValue]
		public Guid woundAttributeFk { get; set; }

		/// <summary>col:attributeFileFk</summary>
		[CurrentNullValue]
		public Guid attributeFileFk { get; set; }

		/// <summary>col:isDeleted</summary>
		[CurrentNullValue]
		public Boolean isDeleted { get; set; }

		/// <summary>col:modSyncState</summary>
		[CurrentNullValue]
		public Int32 modSyncState { get; set; }

		/// <summary>col:serverChangeDate</summary>
		[CurrentNullValue]
		[AsName("ServerChangeDate")]
		public NodaTime.Instant serverChangeDate { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="WoundAttributeAttributeFile_rowdata"/> class.
		/// </summary>
		public WoundAttributeAttributeFile_rowdata()
			: this(Guid.NewGuid(), (Int32)ModSyncState.New, NodaTime.Instant.MinValue)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WoundAttributeAttributeFile_rowdata"/> class.
		/// </summary>
		/// <param name="id">A Guid value.</param>
		public WoundAttributeAttributeFile_rowdata(Guid id, Int32 modSyncState, NodaTime.Instant serverChangeDate)
		{
			// Both link keys start as Guid.Empty until the caller assigns them.
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;

			// New links start not deleted.
			this.isDeleted = false;
		}

        /// <summary>
        /// Every property here is a value type, so no null checks are needed; each is written as a
        /// space-led label:value pair.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
			sb.Append(" woundAttributeFk:").Append(this.woundAttributeFk.ToString());
			sb.Append(" attributeFileFk:").Append(this.attributeFileFk.ToString());
			sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
			sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            return sb.ToString();
        }

		/// <summary>
		/// Shallow true returns MemberwiseClone. False constructs a new row and copies all six
		/// properties over its generated id and default sync values.
		/// </summary>
		public WoundAttributeAttributeFile_rowdata Clone(bool shallow)
		{
			if (shallow)
			{
				return (WoundAttributeAttributeFile_rowdata)base.MemberwiseClone();
			}
                
			WoundAttributeAttributeFile_rowdata data = new WoundAttributeAttributeFile_rowdata();
			data.id = this.id;
			data.woundAttributeFk = this.woundAttributeFk;
			data.attributeFileFk = this.attributeFileFk;
			data.isDeleted = this.isDeleted;
			data.modSyncState = this.modSyncState;
			data.serverChangeDate = this.serverChangeDate;

			return data;
		}

		public override bool Equals(object obj)
        {
            // Returns false at the first of id, woundAttributeFk, attributeFileFk or isDeleted
            // that differs.
            WoundAttributeAttributeFile_rowdata tmp = obj as WoundAttributeAttributeFile_rowdata;
            if (tmp != null)
            {
				if (!this.id.Equals(tmp.id)) return false;
				if (!this.woundAttributeFk.Equals(tmp.woundAttributeFk)) return false;
				if (!this.attributeFileFk.Equals(tmp.attributeFileFk)) return false;
				if (!this.isDeleted.Equals(tmp.isDeleted)) return false;
                
                return true;
            }
            else
            {
                // Null and other types are passed to the base Equals.
                return base.Equals(obj);
            }
        }
        
        public override int GetHashCode()
        {
            // XOR of the four compared fields' hashes. Because XOR cancels equal inputs, a row
            // whose two keys hold the same Guid gets 0 from that pair; equality is unaffected.
            int result = 0;
            
			result ^= this.id.GetHashCode();
			result ^= this.woundAttributeFk.GetHashCode();
			result ^= this.attributeFileFk.GetHashCode();
			result ^= this.isDeleted.GetHashCode();
                
            return result;
        }
    }
}
