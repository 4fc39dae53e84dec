/*
 * Holds one MessageAttribute row: a string value that the foreign keys attributeTypeFk and
 * messageFk tie to an attribute type and a message. Rows are created new, with a fresh Guid, the
 * New state and Instant.MinValue, or rebuilt from stored id, state and date. ToString, Clone,
 * Equals and GetHashCode each walk the properties in the same order. Equality and hashing skip
 * modSyncState and serverChangeDate.
 */
#pragma warning disable 1591
namespace Silhouette.DataAccess.Domain.RowClasses {
	using System;
	using System.Text;

	using Silhouette.DataAccess.Framework;

	/// <summary>
	/// Table Wrapper Class For MessageAttribute
	///</summary>
	public class MessageAttribute_rowdata : Silhouette.DataAccess.Framework.RowDataBase {
		

		#region Public Accessors

		/// <summary>
		/// Property id:{id}
		/// </summary>
		public System.Guid id { get ; set; }

		/// <summary>
		/// Property attributeTypeFk:{attributeTypeFk}
		/// </summary>
		public System.Guid attributeTypeFk { get ; set; }

		/// <summary>
		/// Property messageFk:{messageFk}
		/// </summary>
		public System.Guid messageFk { get ; set; }

		/// <summary>
		/// Property value:{value}
		/// </summary>
		public string value { get ; set; }

		/// <summary>
		/// Property modSyncState:{modSyncState}
		/// </summary>
		public int modSyncState { get ; set; }

		/// <summary>
		/// Property serverChangeDate:{serverChangeDate}
		/// </summary>
		public NodaTime.Instant serverChangeDate { get ; set; }

		/// <summary>
		/// Property isDeleted:{isDeleted}
		/// </summary>
		public bool isDeleted { get ; set; }

		#endregion //End of Table Properties

		#region Constructors

		/// <summary>
		/// Default constructor generates GUID and marks object as <save>Added</save>.
		/// </summary>
		public MessageAttribute_rowdata() : this(System.Guid.NewGuid(), (int)ModSyncState.New, NodaTime.Instant.MinValue) { }

		/// <summary>
		/// Constructor sets all GUID Primarykeys and required properties excluding foreign relationships.
		/// </summary>
		public MessageAttribute_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
			// Both foreign keys and value keep their defaults until the caller sets them.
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
			builder.Append(" attributeTypeFk:").Append(this.attributeTypeFk.ToString());
			builder.Append(" messageFk:").Append(this.messageFk.ToString());
			// value is appended directly; a null string adds nothing after " value:".
			builder.Append(" value:").Append(this.value);
			builder.Append(" modSyncState:").Append(this.modSyncState.ToString());
			builder.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			builder.Append(" isDeleted:").Append(this.isDeleted.ToString());
				return builder.ToString();
		}

		#endregion

		#region IClonable Impl

		/// <summary>
		/// The shallow branch also copies base-class fields; the other branch copies just the seven
		/// properties listed.
		/// </summary>
		public MessageAttribute_rowdata Clone(bool shallow)
		{
			if (shallow)
				return (MessageAttribute_rowdata)MemberwiseClone();
			else 
			{
				// The constructor's new id is overwritten by this.id below.
				MessageAttribute_rowdata cloned_rowdata = new MessageAttribute_rowdata();
				cloned_rowdata.id = this.id;
				cloned_rowdata.attributeTypeFk = this.attributeTypeFk;
				cloned_rowdata.messageFk = this.messageFk;
				cloned_rowdata.value = this.value;
				cloned_rowdata.modSyncState = this.modSyncState;
				cloned_rowdata.serverChangeDate = this.serverChangeDate;
				cloned_rowdata.isDeleted = this.isDeleted;
				return cloned_rowdata;
			}
		}

		#endregion //End IClonable Impl

		#region Equals Overrides

		public override bool Equals(object obj)	
		{
			// Other types fall back to the base class's Equals.
			if (obj is MessageAttribute_rowdata rowdata) 
			{
				if (!this.id.Equals(rowdata.id)) return false;
				if (!this.attributeTypeFk.Equals(rowdata.attributeTypeFk)) return false;
				if (!this.messageFk.Equals(rowdata.messageFk)) return false;
				// Ordinal and case-sensitive; null equals null but not "".
				if (!string.Equals(this.value,rowdata.value, StringComparison.Ordinal)) return false;
				if (!this.isDeleted.Equals(rowdata.isDeleted)) return false;

				// A row and its clone that differ only in modSyncState or serverChangeDate pass
				// all checks.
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
			// XOR of the hashes of id, both keys, value and isDeleted, matching the properties
			// Equals checks.
			int hash = 0;
			hash ^= this.id.GetHashCode();
			hash ^= this.attributeTypeFk.GetHashCode();
			hash ^= this.messageFk.GetHashCode();
			// A null value is skipped, which hashes the same as XOR with 0.
			if(this.value != null) hash ^= this.value.GetHashCode();
			hash ^= this.isDeleted.GetHashCode();
			return hash;
		}
		#endregion
	}	
} //End of namepace Silhouette.DataAccess.Domain.RowClasses

#pragma warning restore 1591
