/*
 * Holds one name/value row with an id and sync fields, and gives it a text dump, shallow or
 * property-by-property copies, and equality over id, name and value only. It has no isDeleted
 * flag. The parameterless constructor supplies a new Guid, modSyncState 2 and Instant.MinValue.
 */
using Silhouette.DataAccess.Framework;
using System;
using NodaTime;
namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class EnvironmentVariable_rowdata : RowDataBase
    {
        public Guid id { get; set; }
		public string name { get; set; }
		public string value { get; set; }
		public int modSyncState { get; set; }
		public Instant serverChangeDate { get; set; }
		
		public EnvironmentVariable_rowdata() : this(Guid.NewGuid(), 2, Instant.MinValue) {}

		public EnvironmentVariable_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
		{
            this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
		}
		
		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			sb.Append(" id:").Append(id.ToString());
			sb.Append(" name:").Append(name);
			sb.Append(" value:").Append(value);
			sb.Append(" modSyncState:").Append(modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
			return sb.ToString();
		}
		
		/// <summary>
		/// Shallow returns MemberwiseClone. Otherwise a default-built instance has its random id
		/// replaced, so the copy keeps this row's id.
		/// </summary>
		public EnvironmentVariable_rowdata Clone(bool shallow)
		{
		    if (shallow)
		    {
		        return (EnvironmentVariable_rowdata) MemberwiseClone();
		    }

			EnvironmentVariable_rowdata clone = new EnvironmentVariable_rowdata();
			clone.id = id;
			clone.name = name;
			clone.value = value;
			clone.modSyncState = modSyncState;
			clone.serverChangeDate = serverChangeDate;
			return clone;
		}

		public override bool Equals(object obj)
		{
			var that = obj as EnvironmentVariable_rowdata;
			if(that == null) return base.Equals(obj);
			if(!id.Equals(that.id)) return false;
			// Ordinal comparison is case-sensitive, so rows named "Path" and "PATH" are unequal.
			if(!string.Equals(name, that.name, System.StringComparison.Ordinal)) return false;
			if(!string.Equals(value, that.value, System.StringComparison.Ordinal)) return false;
			return true;
		}
		
		/// <summary>
		/// Null strings are skipped so the hash matches Equals. On .NET Core, string hashes change
		/// from one process to the next, so this value should not be stored between runs.
		/// </summary>
		public override int GetHashCode()
		{
		    var result = 0;
			result = result ^ id.GetHashCode();
			if (name != null)
				result = result ^ name.GetHashCode();
			if (value != null)
				result = result ^ value.GetHashCode();
			return result;
		}

    }
}
