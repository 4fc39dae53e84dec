/*
 * Represents a row that links an external authentication provider to an access group through a key
 * string, with sync and soft-delete fields. Construction sets id, modSyncState and
 * serverChangeDate and clears isDeleted, and callers then assign the two foreign keys and the key.
 * Equality and the hash cover id, both foreign keys, key and isDeleted, but not modSyncState or
 * serverChangeDate, so a row re-stamped by sync still equals its earlier copy.
 */
using Silhouette.DataAccess.Framework;
using System;
using NodaTime;
namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class ExternalAuthenticationProviderAccessGroupKey_rowdata : RowDataBase
    {
        public Guid id { get; set; }
		public Guid externalAuthenticationProviderFk { get; set; }
		public Guid accessGroupFk { get; set; }
		public string key { get; set; }
		public int modSyncState { get; set; }
		public Instant serverChangeDate { get; set; }
		public bool isDeleted { get; set; }
		
		/// <summary>
		/// Default construction yields a fresh random id, modSyncState 2 and Instant.MinValue, and
		/// both foreign keys stay Guid.Empty until assigned.
		/// </summary>
		public ExternalAuthenticationProviderAccessGroupKey_rowdata() : this(Guid.NewGuid(), 2, Instant.MinValue) {}

		public ExternalAuthenticationProviderAccessGroupKey_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
		{
            this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
			this.isDeleted = false;
		}
		
		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			sb.Append(" id:").Append(id.ToString());
			sb.Append(" externalAuthenticationProviderFk:").Append(externalAuthenticationProviderFk.ToString());
			sb.Append(" accessGroupFk:").Append(accessGroupFk.ToString());
			sb.Append(" key:").Append(key);
			sb.Append(" modSyncState:").Append(modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
			sb.Append(" isDeleted:").Append(isDeleted.ToString());
			return sb.ToString();
		}
		
		/// <summary>
		/// The non-shallow path copies the seven properties one by one onto a new instance,
		/// replacing the random id the constructor drew.
		/// </summary>
		public ExternalAuthenticationProviderAccessGroupKey_rowdata Clone(bool shallow)
		{
		    if (shallow)
		    {
		        return (ExternalAuthenticationProviderAccessGroupKey_rowdata) MemberwiseClone();
		    }

			ExternalAuthenticationProviderAccessGroupKey_rowdata clone = new ExternalAuthenticationProviderAccessGroupKey_rowdata();
			clone.id = id;
			clone.externalAuthenticationProviderFk = externalAuthenticationProviderFk;
			clone.accessGroupFk = accessGroupFk;
			clone.key = key;
			clone.modSyncState = modSyncState;
			clone.serverChangeDate = serverChangeDate;
			clone.isDeleted = isDeleted;
			return clone;
		}

		public override bool Equals(object obj)
		{
			var that = obj as ExternalAuthenticationProviderAccessGroupKey_rowdata;
			// Null and other types go to the base class's Equals. The remaining checks run in
			// field order and return false at the first difference.
			if(that == null) return base.Equals(obj);
			if(!id.Equals(that.id)) return false;
			if(!externalAuthenticationProviderFk.Equals(that.externalAuthenticationProviderFk)) return false;
			if(!accessGroupFk.Equals(that.accessGroupFk)) return false;
			if(!string.Equals(key, that.key, System.StringComparison.Ordinal)) return false;
			if(!isDeleted.Equals(that.isDeleted)) return false;
			return true;
		}
		
		/// <summary>
		/// The hash is fed by the same fields Equals uses, so equal rows hash alike. isDeleted true
		/// adds 1 and false adds 0, so deleting a row flips only the lowest bit.
		/// </summary>
		public override int GetHashCode()
		{
		    var result = 0;
			result = result ^ id.GetHashCode();
			result = result ^ externalAuthenticationProviderFk.GetHashCode();
			result = result ^ accessGroupFk.GetHashCode();
			if (key != null)
				result = result ^ key.GetHashCode();
			result = result ^ isDeleted.GetHashCode();
			return result;
		}

    }
}
