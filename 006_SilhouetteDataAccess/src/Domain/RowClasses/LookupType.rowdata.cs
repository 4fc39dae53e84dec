/*
 * Holds one LookupType row as a mutable set of properties, with a text dump, a copy method and
 * value equality built on them. A new instance gets a fresh Guid, the New sync state and
 * Instant.MinValue as its server change date. Code loading an existing row passes its own id,
 * state and date to the second constructor instead. Equals and GetHashCode read the same seven
 * properties and both leave out modSyncState and serverChangeDate, so sync bookkeeping does not
 * make two rows unequal.
 */
#pragma warning disable 1591
namespace Silhouette.DataAccess.Domain.RowClasses {
	using System;
	using System.Text;

	using Silhouette.DataAccess.Framework;

	/// <summary>
	/// Table Wrapper Class For LookupType
	///</summary>
	public class LookupType_rowdata : Silhouette.DataAccess.Framework.RowDataBase {
		

		#region Public Accessors

		/// <summary>
		/// Property id:{id}
		/// </summary>
		public System.Guid id { get ; set; }

		/// <summary>
		/// Property name:{name}
		/// </summary>
		public string name { get ; set; }

		/// <summary>
		/// Property description:{description}
		/// </summary>
		public string description { get ; set; }

		/// <summary>
		/// Property lookupItemCount:{lookupItemCount}
		/// </summary>
		public int lookupItemCount { get ; set; }

		/// <summary>
		/// Property lastUpdated:{lastUpdated}
		/// </summary>
		public System.DateTime? lastUpdated { get ; set; }

		/// <summary>
		/// Property lastUpdatedByStaffUserFk:{lastUpdatedByStaffUserFk}
		/// </summary>
		public System.Guid? lastUpdatedByStaffUserFk { get ; set; }

		/// <summary>
		/// Property isDeleted:{isDeleted}
		/// </summary>
		public bool isDeleted { get ; set; }

		/// <summary>
		/// Property modSyncState:{modSyncState}
		/// </summary>
		public int modSyncState { get ; set; }

		/// <summary>
		/// Property serverChangeDate:{serverChangeDate}
		/// </summary>
		public NodaTime.Instant serverChangeDate { get ; set; }

		#endregion //End of Table Properties

		#region Constructors

		/// <summary>
		/// Default constructor generates GUID and marks object as <save>Added</save>.
		/// </summary>
		public LookupType_rowdata() : this(System.Guid.NewGuid(), (int)ModSyncState.New, NodaTime.Instant.MinValue) { }

		/// <summary>
		/// Constructor sets all GUID Primarykeys and required properties excluding foreign relationships.
		/// </summary>
		public LookupType_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
			// Only the key, sync state and change date are set here; name, description,
			// lookupItemCount and the nullable columns keep their language defaults until the
			// caller assigns them.
			this.id = id;
		
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
			this.isDeleted = false;
		}

		#endregion 
		#region Object Overrides

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();

			builder.Append(" id:").Append(this.id.ToString());
			// For a null string or an empty nullable, ?. gives null and Append adds nothing, so
			// the label runs straight into the next one, as in " name: description:x".
			builder.Append(" name:").Append(this.name?.ToString());
			builder.Append(" description:").Append(this.description?.ToString());
			builder.Append(" lookupItemCount:").Append(this.lookupItemCount.ToString());
			builder.Append(" lastUpdated:").Append(this.lastUpdated?.ToString());
			builder.Append(" lastUpdatedByStaffUserFk:").Append(this.lastUpdatedByStaffUserFk?.ToString());
			builder.Append(" isDeleted:").Append(this.isDeleted.ToString());
			builder.Append(" modSyncState:").Append(this.modSyncState.ToString());
			builder.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
				return builder.ToString();
		}

		#endregion

		#region IClonable Impl

		/// <summary>
		/// Both branches end with every property equal to this row's, since each is a value type or
		/// an immutable string.
		/// </summary>
		public LookupType_rowdata Clone(bool shallow)
		{
			if (shallow)
				return (LookupType_rowdata)MemberwiseClone();
			else 
			{
				// The default constructor's new Guid and New state are overwritten below; state
				// held in RowDataBase is copied by MemberwiseClone but not by this branch.
				LookupType_rowdata cloned_rowdata = new LookupType_rowdata();
				cloned_rowdata.id = this.id;
				cloned_rowdata.name = this.name;
				cloned_rowdata.description = this.description;
				cloned_rowdata.lookupItemCount = this.lookupItemCount;
				cloned_rowdata.lastUpdated = this.lastUpdated;
				cloned_rowdata.lastUpdatedByStaffUserFk = this.lastUpdatedByStaffUserFk;
				cloned_rowdata.isDeleted = this.isDeleted;
				cloned_rowdata.modSyncState = this.modSyncState;
				cloned_rowdata.serverChangeDate = this.serverChangeDate;
				return cloned_rowdata;
			}
		}

		#endregion //End IClonable Impl

		#region Equals Overrides

		public override bool Equals(object obj)	
		{
			if (obj is LookupType_rowdata rowdata) 
			{
				if (!this.id.Equals(rowdata.id)) return false;
				// Ordinal comparison is case-sensitive and counts two nulls as equal, so "Abc" and
				// "abc" differ.
				if (!string.Equals(this.name,rowdata.name, StringComparison.Ordinal)) return false;
				if (!string.Equals(this.description,rowdata.description, StringComparison.Ordinal)) return false;
				if (!this.lookupItemCount.Equals(rowdata.lookupItemCount)) return false;
				// Fails when just one side has a value, or when both do and the values differ; two
				// nulls pass.
				if (this.lastUpdated.HasValue != rowdata.lastUpdated.HasValue || this.lastUpdated != null && rowdata.lastUpdated != null && !this.lastUpdated.Equals(rowdata.lastUpdated)) return false;
				if (this.lastUpdatedByStaffUserFk.HasValue != rowdata.lastUpdatedByStaffUserFk.HasValue || this.lastUpdatedByStaffUserFk != null && rowdata.lastUpdatedByStaffUserFk != null && !this.lastUpdatedByStaffUserFk.Equals(rowdata.lastUpdatedByStaffUserFk)) return false;
				if (!this.isDeleted.Equals(rowdata.isDeleted)) return false;

				// modSyncState and serverChangeDate are not compared, so a row and its copy that
				// differ only in sync state are equal.
				return true;
			} 
			return base.Equals(obj);
		}

		/// <summary>
		/// Hashcode overload using XOR of property instances.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{	
			// XOR over the same properties that Equals compares keeps the two consistent; a
			// skipped null leaves the hash as XOR with 0 would. Changing a property changes the
			// hash, which matters once the row is stored as a hash key.
			int hash = 0;
			hash ^= this.id.GetHashCode();
			if(this.name != null) hash ^= this.name.GetHashCode();
			if(this.description != null) hash ^= this.description.GetHashCode();
			hash ^= this.lookupItemCount.GetHashCode();
			if(this.lastUpdated != null) hash ^= this.lastUpdated.GetHashCode();
			if(this.lastUpdatedByStaffUserFk != null) hash ^= this.lastUpdatedByStaffUserFk.GetHashCode();
			// bool hashes to 1 for true and 0 for false, so setting isDeleted flips the lowest
			// bit: 0x10 becomes 0x11.
			hash ^= this.isDeleted.GetHashCode();
			return hash;
		}
		#endregion
	}	
} //End of namepace Silhouette.DataAccess.Domain.RowClasses

#pragma warning restore 1591
