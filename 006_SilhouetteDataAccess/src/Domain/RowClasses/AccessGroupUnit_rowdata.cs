/*
 * Holds one AccessGroupUnit row as a mutable object. The row links a unitFk Guid to an
 * accessGroupFk Guid and also carries modSyncState, serverChangeDate and isDeleted. The
 * constructors give a new row a fresh Guid, the New sync state and Instant.MinValue. Clone, Equals
 * and GetHashCode let callers copy and compare rows. Equality and hashing look only at id, the two
 * linked Guids and isDeleted, so two rows that differ only in modSyncState or serverChangeDate
 * count as equal.
 */
namespace Silhouette.DataAccess.Domain.RowClasses
{
    using System;
    using System.Text;
    using NodaTime;
    using Silhouette.DataAccess.Framework;

	public class AccessGroupUnit_rowdata : RowDataBase
	{
		public Guid id { get; set; }
		public Guid unitFk { get; set; }
		public Guid accessGroupFk { get; set; }
        public int modSyncState {get ; set; }
	    public Instant serverChangeDate { get; set; }
	    public bool isDeleted {get ; set; }

		/// <summary>
		/// A parameterless row starts with a newly generated id, ModSyncState.New, the earliest
		/// Instant and isDeleted false, while unitFk and accessGroupFk stay at Guid.Empty until
		/// set.
		/// </summary>
		public AccessGroupUnit_rowdata() : this(Guid.NewGuid(), (int)ModSyncState.New, Instant.MinValue) {}
		public AccessGroupUnit_rowdata(Guid id, int modSyncState, Instant serverChangeDate) : base()
		{
			this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
	        isDeleted = false;

		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append(" id:").Append(id.ToString());
			sb.Append(" unitFk:").Append(unitFk.ToString());
			sb.Append(" accessGroupFk:").Append(accessGroupFk.ToString());
			sb.Append(" modSyncState:").Append(modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
			sb.Append(" isDeleted:").Append(isDeleted.ToString());
			return sb.ToString();
		}

		/// <summary>
		/// Both paths end with the same field values because every field is a struct. The deep path
		/// builds through the default constructor, and the fresh Guid that constructor makes is
		/// then overwritten by id.
		/// </summary>
		public AccessGroupUnit_rowdata Clone(bool shallow)
		{
			if (shallow){
				return (AccessGroupUnit_rowdata)this.MemberwiseClone();}
			var result = new AccessGroupUnit_rowdata();
			result.id = id;
			result.unitFk = unitFk;
			result.accessGroupFk = accessGroupFk;
	        result.modSyncState = modSyncState;
	        result.serverChangeDate = serverChangeDate;
	        result.isDeleted = isDeleted;
			return result;
		}

        public override bool Equals(object obj)
        {
            var row = obj as AccessGroupUnit_rowdata;
            if (row == null) { return base.Equals(obj); }
            if (!this.id.Equals(row.id)) { return false; }
            if (!this.unitFk.Equals(row.unitFk)) { return false; }
            if (!this.accessGroupFk.Equals(row.accessGroupFk)) { return false; }
            if (!this.isDeleted.Equals(row.isDeleted)) { return false; }
            return true;
        }

		public override int GetHashCode()
		{
			int result = 0;
            result ^= this.id.GetHashCode();
            result ^= this.unitFk.GetHashCode();
            result ^= this.accessGroupFk.GetHashCode();
            result ^= this.isDeleted.GetHashCode();
			return result;
		}

	}
}
