/*
 * Holds one NetworkConfiguration row: a description, an integer network type, an SSID and a key
 * string. New rows get a fresh Guid, the New sync state and Instant.MinValue; stored rows are
 * rebuilt from their id, state and date. ToString prints every property, networkKey included, as
 * plain text. Equals and GetHashCode compare id, the three strings, networkType and isDeleted, and
 * leave out the sync fields.
 */
#pragma warning disable 1591
namespace Silhouette.DataAccess.Domain.RowClasses {
	using System;
	using System.Text;

	using Silhouette.DataAccess.Framework;

	/// <summary>
	/// Table Wrapper Class For NetworkConfiguration
	///</summary>
	public class NetworkConfiguration_rowdata : Silhouette.DataAccess.Framework.RowDataBase {
		

		#region Public Accessors

		/// <summary>
		/// Property id:{id}
		/// </summary>
		public System.Guid id { get ; set; }

		/// <summary>
		/// Property networkDescription:{networkDescription}
		/// </summary>
		public string networkDescription { get ; set; }

		/// <summary>
		/// Property networkType:{networkType}
		/// </summary>
		public int networkType { get ; set; }

		/// <summary>
		/// Property networkSSID:{networkSSID}
		/// </summary>
		public string networkSSID { get ; set; }

		/// <summary>
		/// Property networkKey:{networkKey}
		/// </summary>
		public string networkKey { get ; set; }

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
		public NetworkConfiguration_rowdata() : this(System.Guid.NewGuid(), (int)ModSyncState.New, NodaTime.Instant.MinValue) { }

		/// <summary>
		/// Constructor sets all GUID Primarykeys and required properties excluding foreign relationships.
		/// </summary>
		public NetworkConfiguration_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
			// The three strings stay null and networkType stays 0 until the caller sets them.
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
			// Strings are appended directly; a null one adds nothing after its label.
			builder.Append(" networkDescription:").Append(this.networkDescription);
			builder.Append(" networkType:").Append(this.networkType.ToString());
			builder.Append(" networkSSID:").Append(this.networkSSID);
			// The key string appears in the output as stored.
			builder.Append(" networkKey:").Append(this.networkKey);
			builder.Append(" modSyncState:").Append(this.modSyncState.ToString());
			builder.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			builder.Append(" isDeleted:").Append(this.isDeleted.ToString());
				return builder.ToString();
		}

		#endregion

		#region IClonable Impl

		/// <summary>
		/// The strings are shared between copy and original in both branches; since strings are
		/// immutable, editing one row's property does not change the other's.
		/// </summary>
		public NetworkConfiguration_rowdata Clone(bool shallow)
		{
			if (shallow)
				return (NetworkConfiguration_rowdata)MemberwiseClone();
			else 
			{
				// Every property, including id, is overwritten after construction, so the clone
				// keeps the source's key and state.
				NetworkConfiguration_rowdata cloned_rowdata = new NetworkConfiguration_rowdata();
				cloned_rowdata.id = this.id;
				cloned_rowdata.networkDescription = this.networkDescription;
				cloned_rowdata.networkType = this.networkType;
				cloned_rowdata.networkSSID = this.networkSSID;
				cloned_rowdata.networkKey = this.networkKey;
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
			if (obj is NetworkConfiguration_rowdata rowdata) 
			{
				if (!this.id.Equals(rowdata.id)) return false;
				// Ordinal comparison: case-sensitive, and null matches only null, not "".
				if (!string.Equals(this.networkDescription,rowdata.networkDescription, StringComparison.Ordinal)) return false;
				if (!this.networkType.Equals(rowdata.networkType)) return false;
				if (!string.Equals(this.networkSSID,rowdata.networkSSID, StringComparison.Ordinal)) return false;
				// A differing networkKey alone makes two rows unequal.
				if (!string.Equals(this.networkKey,rowdata.networkKey, StringComparison.Ordinal)) return false;
				if (!this.isDeleted.Equals(rowdata.isDeleted)) return false;

				// Rows that differ only in modSyncState or serverChangeDate pass all checks and
				// are equal.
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
			// XOR of the hashes of id, the non-null strings, networkType and isDeleted, matching
			// what Equals compares.
			int hash = 0;
			hash ^= this.id.GetHashCode();
			if(this.networkDescription != null) hash ^= this.networkDescription.GetHashCode();
			hash ^= this.networkType.GetHashCode();
			if(this.networkSSID != null) hash ^= this.networkSSID.GetHashCode();
			// A null string is skipped, hashing the same as XOR with 0, so null and a string whose
			// hash is 0 collide.
			if(this.networkKey != null) hash ^= this.networkKey.GetHashCode();
			hash ^= this.isDeleted.GetHashCode();
			return hash;
		}
		#endregion
	}	
} //End of namepace Silhouette.DataAccess.Domain.RowClasses

#pragma warning restore 1591
