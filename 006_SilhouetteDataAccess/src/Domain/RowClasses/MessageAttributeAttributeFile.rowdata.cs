/*
 * Holds one MessageAttributeAttributeFile row, which links a message attribute to an attribute
 * file through two Guid foreign keys. New rows get a fresh Guid, the New sync state and
 * Instant.MinValue; stored rows are rebuilt through the three-argument constructor. Every property
 * is a non-nullable value type, so ToString, Clone and Equals need no null handling. Equals and
 * GetHashCode use id, both keys and isDeleted, and leave out the sync fields.
 */
#pragma warning disable 1591
namespace Silhouette.DataAccess.Domain.RowClasses {
	using System;
	using System.Text;

	using Silhouette.DataAccess.Framework;

	/// <summary>
	/// Table Wrapper Class For MessageAttributeAttributeFile
	///</summary>
	public class MessageAttributeAttributeFile_rowdata : Silhouette.DataAccess.Framework.RowDataBase {
		

		#region Public Accessors

		/// <summary>
		/// Property id:{id}
		/// </summary>
		public System.Guid id { get ; set; }

		/// <summary>
		/// Property messageAttributeFk:{messageAttributeFk}
		/// </summary>
		public System.Guid messageAttributeFk { get ; set; }

		/// <summary>
		/// Property attributeFileFk:{attributeFileFk}
		/// </summary>
		public System.Guid attributeFileFk { get ; set; }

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
		public MessageAttributeAttributeFile_rowdata() : this(System.Guid.NewGuid(), (int)ModSyncState.New, NodaTime.Instant.MinValue) { }

		/// <summary>
		/// Constructor sets all GUID Primarykeys and required properties excluding foreign relationships.
		/// </summary>
		public MessageAttributeAttributeFile_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
			// messageAttributeFk and attributeFileFk are not set here and keep their default value
			// until assigned.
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
			builder.Append(" messageAttributeFk:").Append(this.messageAttributeFk.ToString());
			builder.Append(" attributeFileFk:").Append(this.attributeFileFk.ToString());
			// Unlike the sibling row classes, isDeleted is printed before the sync fields here,
			// matching the property order above.
			builder.Append(" isDeleted:").Append(this.isDeleted.ToString());
			builder.Append(" modSyncState:").Append(this.modSyncState.ToString());
			builder.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
				return builder.ToString();
		}

		#endregion

		#region IClonable Impl

		/// <summary>
		/// Because no property is a reference type, both branches produce the same property values;
		/// only base-class fields differ between them.
		/// </summary>
		public MessageAttributeAttributeFile_rowdata Clone(bool shallow)
		{
			if (shallow)
				return (MessageAttributeAttributeFile_rowdata)MemberwiseClone();
			else 
			{
				// Built through the default constructor, then every property is overwritten, so
				// the fresh Guid and New state do not survive.
				MessageAttributeAttributeFile_rowdata cloned_rowdata = new MessageAttributeAttributeFile_rowdata();
				cloned_rowdata.id = this.id;
				cloned_rowdata.messageAttributeFk = this.messageAttributeFk;
				cloned_rowdata.attributeFileFk = this.attributeFileFk;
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
			// Any other type is handed to the base class's Equals.
			if (obj is MessageAttributeAttributeFile_rowdata rowdata) 
			{
				if (!this.id.Equals(rowdata.id)) return false;
				if (!this.messageAttributeFk.Equals(rowdata.messageAttributeFk)) return false;
				if (!this.attributeFileFk.Equals(rowdata.attributeFileFk)) return false;
				// modSyncState and serverChangeDate are not compared.
				if (!this.isDeleted.Equals(rowdata.isDeleted)) return false;

				// Two rows with the same id, keys and deleted flag are equal even if one is New
				// and the other already synced.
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
			// XOR is order-free, so the result does not depend on the sequence below.
			int hash = 0;
			hash ^= this.id.GetHashCode();
			hash ^= this.messageAttributeFk.GetHashCode();
			hash ^= this.attributeFileFk.GetHashCode();
			// If both foreign keys are the same Guid, their hashes cancel (x ^ x = 0), leaving
			// id's hash XOR the deleted bit.
			hash ^= this.isDeleted.GetHashCode();
			return hash;
		}
		#endregion
	}	
} //End of namepace Silhouette.DataAccess.Domain.RowClasses

#pragma warning restore 1591
