/*
 * Holds one unit row: a name, an address, a showOrders flag, and soft-delete and sync fields, all
 * mapped to columns. Construction goes through the three-argument constructor, which takes id and
 * the sync values and sets isDeleted to false; the parameterless form supplies a new Guid,
 * ModSyncState.New and Instant.MinValue. Equals and GetHashCode use id, name, isDeleted, address
 * and showOrders and skip the sync fields.
 */
namespace Silhouette.DataAccess.Domain.RowClasses
{
    using System;
    using System.Text;
    using Framework;
    using NodaTime;
    using Silhouette.DataAccess.Domain.Common;

    [BelongsToDatabase("Silhouette.Domain")]
    public partial class Unit_rowdata : RowDataBase
    {
        /// <summary>col:id</summary>
		[CurrentNullValue]
		public Guid id { get; set; }

		/// <summary>col:name</summary>
		[CurrentNullValue]
		public String name { get; set; }

		/// <summary>col:modSyncState</summary>
		[CurrentNullValue]
		public Int32 modSyncState { get; set; }

		/// <summary>col:serverChangeDate</summary>
		[CurrentNullValue]
		[AsName("ServerChangeDate")]
		public NodaTime.Instant serverChangeDate { get; set; }

		/// <summary>col:isDeleted</summary>
		[CurrentNullValue]
		public Boolean isDeleted { get; set; }

		/// <summary>col:address</summary>
		[CurrentNullValue]
		public String address { get; set; }

		/// <summary>col:showOrders</summary>
		[CurrentNullValue]
		public Boolean showOrders { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Unit_rowdata"/> class.
		/// </summary>
		public Unit_rowdata()
			: this(Guid.NewGuid(), (Int32)ModSyncState.New, NodaTime.Instant.MinValue)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Unit_rowdata"/> class.
		/// </summary>
		/// <param name="id">A Guid value.</param>
		public Unit_rowdata(Guid id, Int32 modSyncState, NodaTime.Instant serverChangeDate)
		{
			// name and address start as null and showOrders as false until the caller sets them.
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;

			this.isDeleted = false;
		}

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
			// The null checks keep a missing name or address from being dereferenced; a null is
			// appended as nothing.
			sb.Append(" name:").Append(this.name != null ? this.name.ToString() : null);
			sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
			sb.Append(" address:").Append(this.address != null ? this.address.ToString() : null);
			sb.Append(" showOrders:").Append(this.showOrders.ToString());
            return sb.ToString();
        }

		/// <summary>
		/// Shallow true returns MemberwiseClone. False builds a new row with the parameterless
		/// constructor and copies the seven properties over its defaults, including the generated
		/// id.
		/// </summary>
		public Unit_rowdata Clone(bool shallow)
		{
			if (shallow)
			{
				return (Unit_rowdata)base.MemberwiseClone();
			}
                
			Unit_rowdata data = new Unit_rowdata();
			data.id = this.id;
			data.name = this.name;
			data.modSyncState = this.modSyncState;
			data.serverChangeDate = this.serverChangeDate;
			data.isDeleted = this.isDeleted;
			data.address = this.address;
			data.showOrders = this.showOrders;

			return data;
		}

		public override bool Equals(object obj)
        {
            // Checks id, then name, isDeleted, address and showOrders, and stops at the first
            // mismatch. Strings compare ordinally, and null equals only null.
            Unit_rowdata tmp = obj as Unit_rowdata;
            if (tmp != null)
            {
				if (!this.id.Equals(tmp.id)) return false;
				if (!String.Equals(this.name, tmp.name, StringComparison.Ordinal)) return false;
				if (!this.isDeleted.Equals(tmp.isDeleted)) return false;
				if (!String.Equals(this.address, tmp.address, StringComparison.Ordinal)) return false;
				if (!this.showOrders.Equals(tmp.showOrders)) return false;
                
                return true;
            }
            else
            {
                // Objects that are not Unit_rowdata, and null, go to the base Equals.
                return base.Equals(obj);
            }
        }
        
        public override int GetHashCode()
        {
            // XORs the hashes of the fields Equals reads and skips null strings. A boolean hashes
            // to 1 for true and 0 for false, so a row with isDeleted and showOrders both true gets
            // 1 ^ 1 = 0 from that pair.
            int result = 0;
            
			result ^= this.id.GetHashCode();
			if (this.name != null) result ^= this.name.GetHashCode();
			result ^= this.isDeleted.GetHashCode();
			if (this.address != null) result ^= this.address.GetHashCode();
			result ^= this.showOrders.GetHashCode();
                
            return result;
        }
    }
}
