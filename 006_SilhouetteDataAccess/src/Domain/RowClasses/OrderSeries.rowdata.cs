#pragma warning disable 1591
namespace Silhouette.DataAccess.Domain.RowClasses {
	using System;
	using System.Text;

	using Silhouette.DataAccess.Framework;

	/// <summary>
	/// Table Wrapper Class For OrderSeries
	///</summary>
	public class OrderSeries_rowdata : Silhouette.DataAccess.Framework.RowDataBase {
		

		#region Public Accessors

		/// <summary>
		/// Property id:{id}
		/// </summary>
		public System.Guid id { get ; set; }

		/// <summary>
		/// Property orderFk:{orderFk}
		/// </summary>
		public System.Guid orderFk { get ; set; }

		/// <summary>
		/// Property seriesFk:{seriesFk}
		/// </summary>
		public System.Guid seriesFk { get ; set; }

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
		public OrderSeries_rowdata() : this(System.Guid.NewGuid(), (int)ModSyncState.New, NodaTime.Instant.MinValue) { }

		/// <summary>
		/// Constructor sets all GUID Primarykeys and required properties excluding foreign relationships.
		/// </summary>
		public OrderSeries_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
			// isDeleted is always false on construction.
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
			builder.Append(" orderFk:").Append(this.orderFk.ToString());
			builder.Append(" seriesFk:").Append(this.seriesFk.ToString());
			builder.Append(" modSyncState:").Append(this.modSyncState.ToString());
			builder.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			builder.Append(" isDeleted:").Append(this.isDeleted.ToString());
				return builder.ToString();
		}

		#endregion

		#region IClonable Impl

		/// <summary>
		/// A shallow clone is memberwise. A deep clone copies each property by hand.
		/// </summary>
		public OrderSeries_rowdata Clone(bool shallow)
		{
			if (shallow)
				return (OrderSeries_rowdata)MemberwiseClone();
			else 
			{
				// The fresh GUID and Added state from the default constructor are overwritten from
				// the source.
				OrderSeries_rowdata cloned_rowdata = new OrderSeries_rowdata();
				cloned_rowdata.id = this.id;
				cloned_rowdata.orderFk = this.orderFk;
				cloned_rowdata.seriesFk = this.seriesFk;
				cloned_rowdata.modSyncState = this.modSyncState;
				cloned_rowdata.serverChangeDate = this.serverChangeDate;
				cloned_rowdata.isDeleted = this.isDeleted;
				return cloned_rowdata;
			}
		}

		#endregion //End IClonable Impl

		#region Equals Overrides

		/// <summary>
		/// Equality compares id, orderFk, seriesFk and isDeleted. Sync state and server change time
		/// are ignored.
		/// </summary>
		public override bool Equals(object obj)	
		{
			if (obj is OrderSeries_rowdata rowdata) 
			{
				if (!this.id.Equals(rowdata.id)) return false;
				if (!this.orderFk.Equals(rowdata.orderFk)) return false;
				if (!this.seriesFk.Equals(rowdata.seriesFk)) return false;
				if (!this.isDeleted.Equals(rowdata.isDeleted)) return false;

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
			// The hash XORs the four Equals fields, so equal rows hash alike. A field XORed with
			// an equal value cancels out: if orderFk equals seriesFk, the two add nothing.
			int hash = 0;
			hash ^= this.id.GetHashCode();
			hash ^= this.orderFk.GetHashCode();
			hash ^= this.seriesFk.GetHashCode();
			hash ^= this.isDeleted.GetHashCode();
			return hash;
		}
		#endregion
	}	
} //End of namepace Silhouette.DataAccess.Domain.RowClasses

#pragma warning restore 1591
