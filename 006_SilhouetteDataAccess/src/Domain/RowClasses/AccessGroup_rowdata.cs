/*
 * Holds one AccessGroup row: id, name, description and the canAccessAllUnits flag, plus
 * modSyncState, serverChangeDate and isDeleted. New rows get a fresh Guid, the New state and
 * Instant.MinValue. Clone copies either by MemberwiseClone or field by field. Equals and
 * GetHashCode compare the content fields and isDeleted but ignore the two sync fields.
 */
namespace Silhouette.DataAccess.Domain.RowClasses
{
    using System;
    using System.Text;
    using NodaTime;
    using Silhouette.DataAccess.Framework;

	public class AccessGroup_rowdata : RowDataBase
	{
		public Guid id { get; set; }
		public string name { get; set; }
		public string description { get; set; }
		public bool canAccessAllUnits { get; set; }
        public int modSyncState {get ; set; }
	    public Instant serverChangeDate { get; set; }
	    public bool isDeleted {get ; set; }

		public AccessGroup_rowdata() : this(Guid.NewGuid(), (int)ModSyncState.New, Instant.MinValue) {}
		public AccessGroup_rowdata(Guid id, int modSyncState, Instant serverChangeDate) : base()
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
			// A null name or description appends nothing after its label, so the output reads "
			// name: description:" rather than throwing.
			sb.Append(" name:").Append(name?.ToString());
			sb.Append(" description:").Append(description?.ToString());
			sb.Append(" canAccessAllUnits:").Append(canAccessAllUnits.ToString());
			sb.Append(" modSyncState:").Append(modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
			sb.Append(" isDeleted:").Append(isDeleted.ToString());
			return sb.ToString();
		}

		public AccessGroup_rowdata Clone(bool shallow)
		{
			if (shallow){
				// Shallow and deep copies hold the same string references, but assigning a new
				// name to one replaces only that row's reference and leaves the other row
				// unchanged.
				return (AccessGroup_rowdata)this.MemberwiseClone();}
			var result = new AccessGroup_rowdata();
			result.id = id;
			result.name = name;
			result.description = description;
			result.canAccessAllUnits = canAccessAllUnits;
	        result.modSyncState = modSyncState;
	        result.serverChangeDate = serverChangeDate;
	        result.isDeleted = isDeleted;
			return result;
		}

        public override bool Equals(object obj)
        {
            var row = obj as AccessGroup_rowdata;
            if (row == null) { return base.Equals(obj); }
            if (!this.id.Equals(row.id)) { return false; }
            // Strings compare ordinally, so case and culture matter: "Ward" and "ward" are
            // different names. Two null values are equal.
            if (!string.Equals(this.name,row.name, StringComparison.Ordinal)) { return false; }
            if (!string.Equals(this.description,row.description, StringComparison.Ordinal)) { return false; }
            if (!this.canAccessAllUnits.Equals(row.canAccessAllUnits)) { return false; }
            if (!this.isDeleted.Equals(row.isDeleted)) { return false; }
            return true;
        }

		public override int GetHashCode()
		{
			int result = 0;
            result ^= this.id.GetHashCode();
			// Null strings are skipped rather than hashed, which keeps the hash in step with
			// Equals treating two nulls as equal.
			if (name != null) { result ^= this.name.GetHashCode(); }
			if (description != null) { result ^= this.description.GetHashCode(); }
            result ^= this.canAccessAllUnits.GetHashCode();
            result ^= this.isDeleted.GetHashCode();
			return result;
		}

	}
}
