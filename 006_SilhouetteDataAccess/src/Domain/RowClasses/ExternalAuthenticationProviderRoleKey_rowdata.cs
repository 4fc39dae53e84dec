/*
 * Represents a row that ties an external authentication provider to a role through a key string,
 * carrying sync fields and a soft-delete flag. The constructors set id and the sync values and
 * clear isDeleted. Clone, Equals and GetHashCode all work over the same set of properties, with
 * equality and hashing ignoring modSyncState and serverChangeDate.
 */
using Silhouette.DataAccess.Framework;
using System;
using NodaTime;
namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class ExternalAuthenticationProviderRoleKey_rowdata : RowDataBase
    {
        public Guid id { get; set; }
		public Guid externalAuthenticationProviderFk { get; set; }
		public Guid roleFk { get; set; }
		public string key { get; set; }
		public int modSyncState { get; set; }
		public Instant serverChangeDate { get; set; }
		public bool isDeleted { get; set; }
		
		/// <summary>
		/// The random id and modSyncState 2 come from here, and the foreign keys start at
		/// Guid.Empty.
		/// </summary>
		public ExternalAuthenticationProviderRoleKey_rowdata() : this(Guid.NewGuid(), 2, Instant.MinValue) {}

		public ExternalAuthenticationProviderRoleKey_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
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
			sb.Append(" roleFk:").Append(roleFk.ToString());
			sb.Append(" key:").Append(key);
			sb.Append(" modSyncState:").Append(modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
			sb.Append(" isDeleted:").Append(isDeleted.ToString());
			return sb.ToString();
		}
		
		/// <summary>
		/// Shallow uses MemberwiseClone. Otherwise a new instance is filled property by property,
		/// with its generated id replaced by this one.
		/// </summary>
		public ExternalAuthenticationProviderRoleKey_rowdata Clone(bool shallow)
		{
		    if (shallow)
		    {
		        return (ExternalAuthenticationProviderRoleKey_rowdata) MemberwiseClone();
		    }

			ExternalAuthenticationProviderRoleKey_rowdata clone = new ExternalAuthenticationProviderRoleKey_rowdata();
			clone.id = id;
			clone.externalAuthenticationProviderFk = externalAuthenticationProviderFk;
			clone.roleFk = roleFk;
			clone.key = key;
			clone.modSyncState = modSyncState;
			clone.serverChangeDate = serverChangeDate;
			clone.isDeleted = isDeleted;
			return clone;
		}

		public override bool Equals(object obj)
		{
			var that = obj as ExternalAuthenticationProviderRoleKey_rowdata;
			// Anything not of this type, null included, falls back to the base class's Equals. key
			// is compared ordinally, so case differences count.
			if(that == null) return base.Equals(obj);
			if(!id.Equals(that.id)) return false;
			if(!externalAuthenticationProviderFk.Equals(that.externalAuthenticationProviderFk)) return false;
			if(!roleFk.Equals(that.roleFk)) return false;
			if(!string.Equals(key, that.key, System.StringComparison.Ordinal)) return false;
			if(!isDeleted.Equals(that.isDeleted)) return false;
			return true;
		}
		
		/// <summary>
		/// XOR is order-independent, so swapping the provider and role Guids gives the same hash.
		/// Equal Guids cancel, so when externalAuthenticationProviderFk == roleFk neither affects
		/// the result.
		/// </summary>
		public override int GetHashCode()
		{
		    var result = 0;
			result = result ^ id.GetHashCode();
			result = result ^ externalAuthenticationProviderFk.GetHashCode();
			result = result ^ roleFk.GetHashCode();
			if (key != null)
				result = result ^ key.GetHashCode();
			result = result ^ isDeleted.GetHashCode();
			return result;
		}

    }
}
