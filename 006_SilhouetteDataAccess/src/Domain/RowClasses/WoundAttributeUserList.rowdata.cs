/*
 * Represents one entry in a user list attached to a wound attribute: the attribute key, an
 * optional staff user key, a name, and soft-delete and sync fields. Construction passes through
 * the three-argument constructor, which fixes id and the sync fields and clears isDeleted. Equals
 * and GetHashCode cover id, woundAttributeFk, staffUserFk, name and isDeleted, and ignore
 * modSyncState and serverChangeDate.
 */
namespace Silhouette.DataAccess.Domain.RowClasses
{
    using System;
    using System.Text;
    using Framework;
    using NodaTime;
    using Silhouette.DataAccess.Domain.Common;

    [BelongsToDatabase("Silhouette.Domain")]
    public class WoundAttributeUserList_rowdata : RowDataBase
    {
        /// <summary>col:id</summary>
		[CurrentNullValue]
		public Guid id { get; set; }

		/// <summary>col:woundAttributeFk</summary>
		[CurrentNullValue]
		public Guid woundAttributeFk { get; set; }

		/// <summary>col:staffUserFk</summary>
		[CurrentNullValue]
		public Guid? staffUserFk { get; set; }

		/// <summary>col:name</summary>
		[CurrentNullValue]
		public String name { get; set; }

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
		/// Initializes a new instance of the <see cref="WoundAttributeUserList_rowdata"/> class.
		/// </summary>
		public WoundAttributeUserList_rowdata()
			: this(Guid.NewGuid(), (Int32)ModSyncState.New, NodaTime.Instant.MinValue)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WoundAttributeUserList_rowdata"/> class.
		/// </summary>
		/// <param name="id">A Guid value.</param>
		public WoundAttributeUserList_rowdata(Guid id, Int32 modSyncState, NodaTime.Instant serverChangeDate)
		{
			// woundAttributeFk starts as Guid.Empty, staffUserFk and name as null.
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;

			// Each new entry starts not deleted.
			this.isDeleted = false;
		}

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
			sb.Append(" woundAttributeFk:").Append(this.woundAttributeFk.ToString());
			// Calling ToString on an unset staffUserFk gives "" instead of throwing.
			sb.Append(" staffUserFk:").Append(this.staffUserFk.ToString());
			// A row without a name prints the name as empty, as a missing staffUserFk above
			// does.
			sb.Append(" name:").Append(this.name);
			sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
			sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            return sb.ToString();
        }

		/// <summary>
		/// Shallow true uses MemberwiseClone. False creates a new row and copies all seven
		/// properties, replacing the Guid and sync defaults set by the parameterless constructor.
		/// </summary>
		public WoundAttributeUserList_rowdata Clone(bool shallow)
		{
			if (shallow)
			{
				return (WoundAttributeUserList_rowdata)base.MemberwiseClone();
			}
                
			WoundAttributeUserList_rowdata data = new WoundAttributeUserList_rowdata();
			data.id = this.id;
			data.woundAttributeFk = this.woundAttributeFk;
			data.staffUserFk = this.staffUserFk;
			data.name = this.name;
			data.isDeleted = this.isDeleted;
			data.modSyncState = this.modSyncState;
			data.serverChangeDate = this.serverChangeDate;

			return data;
		}

		public override bool Equals(object obj)
        {
            // Stops at the first mismatch. name is compared ordinally, so "Ann" and "ann" differ,
            // and two null names are equal.
            WoundAttributeUserList_rowdata tmp = obj as WoundAttributeUserList_rowdata;
            if (tmp != null)
            {
				if (!this.id.Equals(tmp.id)) return false;
				if (!this.woundAttributeFk.Equals(tmp.woundAttributeFk)) return false;
				// An absent staffUserFk equals only another absent one. When both are present,
				// their Guids are compared.
				if (this.staffUserFk.HasValue != tmp.staffUserFk.HasValue || this.staffUserFk.HasValue && tmp.staffUserFk.HasValue && !this.staffUserFk.Equals(tmp.staffUserFk)) return false;
				if (!String.Equals(this.name, tmp.name, StringComparison.Ordinal)) return false;
				if (!this.isDeleted.Equals(tmp.isDeleted)) return false;
                
                return true;
            }
            else
            {
                // Null or an object of another type falls back to the base Equals.
                return base.Equals(obj);
            }
        }
        
        public override int GetHashCode()
        {
            // XORs the hashes of the fields Equals compares, skipping an unset staffUserFk and a
            // null name. Two rows that Equals accepts therefore produce the same value.
            int result = 0;
            
			result ^= this.id.GetHashCode();
			result ^= this.woundAttributeFk.GetHashCode();
			if (this.staffUserFk.HasValue) result ^= this.staffUserFk.GetHashCode();
			if (this.name != null) result ^= this.name.GetHashCode();
			result ^= this.isDeleted.GetHashCode();
                
            return result;
        }
    }
}
