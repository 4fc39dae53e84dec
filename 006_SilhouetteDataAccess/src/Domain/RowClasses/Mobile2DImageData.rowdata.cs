/*
 * Holds one Mobile2DImageData row: an integer state, a user-accepted flag, a fiducial type key, an
 * optional scale and an optional image capture key. New rows get a fresh Guid, the New sync state
 * and Instant.MinValue; stored rows come in through the three-argument constructor. ToString,
 * Clone, Equals and GetHashCode walk the same properties. Equality and hashing skip modSyncState
 * and serverChangeDate, so sync tracking alone never makes two rows unequal.
 */
#pragma warning disable 1591
namespace Silhouette.DataAccess.Domain.RowClasses {
	using System;
	using System.Text;

	using Silhouette.DataAccess.Framework;

	/// <summary>
	/// Table Wrapper Class For Mobile2DImageData
	///</summary>
	public class Mobile2DImageData_rowdata : Silhouette.DataAccess.Framework.RowDataBase {
		

		#region Public Accessors

		/// <summary>
		/// Property id:{id}
		/// </summary>
		public System.Guid id { get ; set; }

		/// <summary>
		/// Property state:{state}
		/// </summary>
		public int state { get ; set; }

		/// <summary>
		/// Property acceptedByUser:{acceptedByUser}
		/// </summary>
		public bool acceptedByUser { get ; set; }

		/// <summary>
		/// Property fiducialTypeFk:{fiducialTypeFk}
		/// </summary>
		public System.Guid fiducialTypeFk { get ; set; }

		/// <summary>
		/// Property imageScale:{imageScale}
		/// </summary>
		public double? imageScale { get ; set; }

		/// <summary>
		/// Property imageCaptureFk:{imageCaptureFk}
		/// </summary>
		public System.Guid? imageCaptureFk { get ; set; }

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
		public Mobile2DImageData_rowdata() : this(System.Guid.NewGuid(), (int)ModSyncState.New, NodaTime.Instant.MinValue) { }

		/// <summary>
		/// Constructor sets all GUID Primarykeys and required properties excluding foreign relationships.
		/// </summary>
		public Mobile2DImageData_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
			// state, acceptedByUser, fiducialTypeFk and the nullable columns keep their defaults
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
			builder.Append(" state:").Append(this.state.ToString());
			builder.Append(" acceptedByUser:").Append(this.acceptedByUser.ToString());
			builder.Append(" fiducialTypeFk:").Append(this.fiducialTypeFk.ToString());
			// double.ToString uses the current culture, so 1.5 may print as "1,5"; an empty value
			// prints nothing.
			builder.Append(" imageScale:").Append(this.imageScale?.ToString());
			builder.Append(" imageCaptureFk:").Append(this.imageCaptureFk?.ToString());
			builder.Append(" modSyncState:").Append(this.modSyncState.ToString());
			builder.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			builder.Append(" isDeleted:").Append(this.isDeleted.ToString());
				return builder.ToString();
		}

		#endregion

		#region IClonable Impl

		/// <summary>
		/// Every property is a value type, so both branches yield the same property values;
		/// MemberwiseClone also copies base-class fields.
		/// </summary>
		public Mobile2DImageData_rowdata Clone(bool shallow)
		{
			if (shallow)
				return (Mobile2DImageData_rowdata)MemberwiseClone();
			else 
			{
				// The new Guid from the default constructor is replaced by this.id on the next
				// line.
				Mobile2DImageData_rowdata cloned_rowdata = new Mobile2DImageData_rowdata();
				cloned_rowdata.id = this.id;
				cloned_rowdata.state = this.state;
				cloned_rowdata.acceptedByUser = this.acceptedByUser;
				cloned_rowdata.fiducialTypeFk = this.fiducialTypeFk;
				cloned_rowdata.imageScale = this.imageScale;
				cloned_rowdata.imageCaptureFk = this.imageCaptureFk;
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
			// Other types go to the base class's Equals.
			if (obj is Mobile2DImageData_rowdata rowdata) 
			{
				if (!this.id.Equals(rowdata.id)) return false;
				if (!this.state.Equals(rowdata.state)) return false;
				if (!this.acceptedByUser.Equals(rowdata.acceptedByUser)) return false;
				if (!this.fiducialTypeFk.Equals(rowdata.fiducialTypeFk)) return false;
				// Passes on two empty values; with both set, Nullable.Equals calls double.Equals,
				// which treats NaN as equal to NaN, unlike ==.
				if (this.imageScale.HasValue != rowdata.imageScale.HasValue || this.imageScale != null && rowdata.imageScale != null && !this.imageScale.Equals(rowdata.imageScale)) return false;
				if (this.imageCaptureFk.HasValue != rowdata.imageCaptureFk.HasValue || this.imageCaptureFk != null && rowdata.imageCaptureFk != null && !this.imageCaptureFk.Equals(rowdata.imageCaptureFk)) return false;
				// modSyncState and serverChangeDate are not compared.
				if (!this.isDeleted.Equals(rowdata.isDeleted)) return false;

				// True means id, state, both flags, fiducialTypeFk and both nullables matched.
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
			// XOR over the same properties Equals checks; an empty nullable is skipped.
			int hash = 0;
			hash ^= this.id.GetHashCode();
			hash ^= this.state.GetHashCode();
			// acceptedByUser and isDeleted both hash to 0 or 1 on the low bit, so when both are
			// true they cancel and hash like both false.
			hash ^= this.acceptedByUser.GetHashCode();
			hash ^= this.fiducialTypeFk.GetHashCode();
			if(this.imageScale != null) hash ^= this.imageScale.GetHashCode();
			if(this.imageCaptureFk != null) hash ^= this.imageCaptureFk.GetHashCode();
			hash ^= this.isDeleted.GetHashCode();
			return hash;
		}
		#endregion
	}	
} //End of namepace Silhouette.DataAccess.Domain.RowClasses

#pragma warning restore 1591
