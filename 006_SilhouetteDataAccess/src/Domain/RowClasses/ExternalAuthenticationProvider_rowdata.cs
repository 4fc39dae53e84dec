/*
 * Represents an external authentication provider row: a scheme string, a display name, sync fields
 * and a soft-delete flag. It offers a text dump, shallow or property-by-property cloning, and
 * equality plus hashing over id, scheme, displayName and isDeleted. modSyncState and
 * serverChangeDate are copied and printed but do not affect equality.
 */
using Silhouette.DataAccess.Framework;
using System;
using NodaTime;
namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class ExternalAuthenticationProvider_rowdata : RowDataBase
    {
		public Guid id { get; set; }
		public string scheme { get; set; }
		public string displayName { get; set; }
		public int modSyncState { get; set; }
		public Instant serverChangeDate { get; set; }
		public bool isDeleted { get; set; }
		
		/// <summary>
		/// Defaults to a new random id, modSyncState 2 and Instant.MinValue, with isDeleted cleared
		/// by the other constructor.
		/// </summary>
		public ExternalAuthenticationProvider_rowdata() : this(Guid.NewGuid(), 2, Instant.MinValue) {}

		public ExternalAuthenticationProvider_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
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
			sb.Append(" scheme:").Append(scheme);
			sb.Append(" displayName:").Append(displayName);
			sb.Append(" modSyncState:").Append(modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
			sb.Append(" isDeleted:").Append(isDeleted.ToString());
			return sb.ToString();
		}
		
		/// <summary>
		/// The non-shallow copy is built through the parameterless constructor, and its random id
		/// is then overwritten with this row's id.
		/// </summary>
		public ExternalAuthenticationProvider_rowdata Clone(bool shallow)
		{
		    if (shallow)
		    {
		        return (ExternalAuthenticationProvider_rowdata) MemberwiseClone();
		    }

			ExternalAuthenticationProvider_rowdata clone = new ExternalAuthenticationProvider_rowdata();
			clone.id = id;
			clone.scheme = scheme;
			clone.displayName = displayName;
			clone.modSyncState = modSyncState;
			clone.serverChangeDate = serverChangeDate;
			clone.isDeleted = isDeleted;
			return clone;
		}

		public override bool Equals(object obj)
		{
			var that = obj as ExternalAuthenticationProvider_rowdata;
			if(that == null) return base.Equals(obj);
			if(!id.Equals(that.id)) return false;
			// Ordinal comparison means schemes differing only in letter case make the rows
			// unequal. Two null schemes count as equal.
			if(!string.Equals(scheme, that.scheme, System.StringComparison.Ordinal)) return false;
			if(!string.Equals(displayName, that.displayName, System.StringComparison.Ordinal)) return false;
			if(!isDeleted.Equals(that.isDeleted)) return false;
			return true;
		}
		
		/// <summary>
		/// A null scheme or displayName contributes nothing, matching Equals, where null equals
		/// null.
		/// </summary>
		public override int GetHashCode()
		{
		    var result = 0;
			result = result ^ id.GetHashCode();
			if (scheme != null)
				result = result ^ scheme.GetHashCode();
			if (displayName != null)
				result = result ^ displayName.GetHashCode();
			result = result ^ isDeleted.GetHashCode();
			return result;
		}

    }
}
