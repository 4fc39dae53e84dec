/*
 * Holds one OrderAttribute row: a string value that the foreign keys attributeTypeFk and orderFk
 * tie to an attribute type and an order. New rows get a fresh Guid, the New sync state and
 * Instant.MinValue; stored rows come in through the three-argument constructor. ToString, Clone,
 * Equals and GetHashCode each cover the properties in declaration order. Equality and hashing
 * leave out modSyncState and serverChangeDate.
 */
#pragma warning disable 1591
namespace Silhouette.DataAccess.Domain.RowClasses {
	using System;
	using System.Text;

	using Silhouette.DataAccess.Framework;

	/// <summary>
	/// Table Wrapper Class For OrderAttribute
	///</summary>
	public class OrderAttribute_rowdata : Silhouette.DataAccess.Framework.RowDataBase {
		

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
		/// Property orderFk:{orderFk}
		/// </summary>
		public System.Guid orderFk { get ; set; }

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
		public OrderAttribute_rowdata() : this(System.Guid.NewGuid(), (int)ModSyncState.New, NodaTime.Instant.MinValue) { }

		/// <summary>
		/// Constructor sets all GUID Primarykeys and required properties excluding foreign relationships.
		/// </summary>
		public OrderAttribute_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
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
			builder.Append(" orderFk:").Append(this.orderFk.ToString());
			// value is appended directly; null adds nothing after the label.
			builder.Append(" value:").Append(this.value);
			builder.Append(" modSyncState:").Append(this.modSyncState.ToString());
			builder.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			builder.Append(" isDeleted:").Append(this.isDeleted.ToString());
				return builder.ToString();
		}

		#endregion

		#region IClonable Impl

		/// <summary>
		/// The shallow branch also copies base-class fields; the other copies the seven properties
		/// only, which hold the same values either way.
		/// </summary>
		public OrderAttribute_rowdata Clone(bool shallow)
		{
			if (shallow)
				return (OrderAttribute_rowdata)MemberwiseClone();
			else 
			{
				// The default constructor's new id and New state are replaced below.
				OrderAttribute_rowdata cloned_rowdata = new OrderAttribute_rowdata();
				cloned_rowdata.id = this.id;
				cloned_rowdata.attributeTypeFk = this.attributeTypeFk;
				cloned_rowdata.orderFk = this.orderFk;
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
			// Any other type, null included, goes to the base class's Equals.
			if (obj is OrderAttribute_rowdata rowdata) 
			{
				if (!this.id.Equals(rowdata.id)) return false;
				if (!this.attributeTypeFk.Equals(rowdata.attributeTypeFk)) return false;
				if (!this.orderFk.Equals(rowdata.orderFk)) return false;
				// Ordinal, case-sensitive; "A" and "a" differ, two nulls match.
				if (!string.Equals(this.value,rowdata.value, StringComparison.Ordinal)) return false;
				if (!this.isDeleted.Equals(rowdata.isDeleted)) return false;

				// Sync fields were not compared, so a New row and its synced copy can be equal.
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
			// XOR over id, both keys, value and isDeleted, the same properties Equals checks.
			int hash = 0;
			hash ^= this.id.GetHashCode();
			hash ^= this.attributeTypeFk.GetHashCode();
			hash ^= this.orderFk.GetHashCode();
			if(this.value != null) hash ^= this.value.GetHashCode();
			// Setting isDeleted to true flips the lowest bit of the hash, since true hashes to 1.
			hash ^= this.isDeleted.GetHashCode();
			return hash;
		}
		#endregion
	}	
} //End of namepace Silhouette.DataAccess.Domain.RowClasses

#pragma warning restore 1591
