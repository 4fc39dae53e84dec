using System;
using System.Text;
using NodaTime;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	/// <summary>
	/// table to persist unit configurations
	/// </summary>
	public class Configuration_rowdata : RowDataBase
	{
		/// <summary/>
		public System.Guid id { get; set; }

		/// <summary>
		/// Max length: 200
		/// Precision: 200
		/// </summary>
		public string name { get; set; }

		/// <summary>
		/// Max length: 1000
		/// Precision: 1000
		/// </summary>
		public string value { get; set; }

		/// <summary/>
		public int modSyncState { get; set; }

		/// <summary/>
		public NodaTime.Instant serverChangeDate { get; set; }

		/// <summary/>
		public System.Boolean syncAllowed { get; set; }

		/// <summary/>
		public Configuration_rowdata() : this(
			id: Guid.NewGuid(),
			modSyncState: 2, // ModSyncState.New
			serverChangeDate: Instant.MinValue)
		{
		}

		/// <summary/>
		public Configuration_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
		{
			// syncAllowed starts false unless the caller sets it.
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
		}

		/// <summary>
		/// Returns human-readable text of the properties of this instance along with their current values.
		/// </summary>
		public override string ToString()
		{
			// name and value may be unset; an unset one appends nothing after its label.
			var sb = new StringBuilder();
			sb.Append(" id:").Append(this.id.ToString());
			sb.Append(" name:").Append(this.name?.ToString());
			sb.Append(" value:").Append(this.value?.ToString());
			sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			sb.Append(" syncAllowed:").Append(this.syncAllowed.ToString());
			return sb.ToString();
		}

		/// <summary/>
		public Configuration_rowdata Clone(bool shallow)
		{
			if (shallow)
			{
				return (Configuration_rowdata)MemberwiseClone();
			}

			var _result = new Configuration_rowdata();
			_result.id = this.id;
			_result.name = this.name;
			_result.value = this.value;
			_result.modSyncState = this.modSyncState;
			_result.serverChangeDate = this.serverChangeDate;
			_result.syncAllowed = this.syncAllowed;
			return _result;
		}

		/// <summary/>
		public override bool Equals(object obj)
		{
			// Only id, name, value and syncAllowed decide equality; modSyncState and
			// serverChangeDate do not.
			if (obj is Configuration_rowdata o)
			{
				if (!this.id.Equals(o.id))
				{
					return false;
				}

				if (!string.Equals(this.name, o.name, StringComparison.Ordinal))
				{
					return false;
				}

				if (!string.Equals(this.value, o.value, StringComparison.Ordinal))
				{
					return false;
				}

				if (!this.syncAllowed.Equals(o.syncAllowed))
				{
					return false;
				}

				return true;
			}
			return base.Equals(obj);
		}

		/// <summary/>
		public override int GetHashCode()
		{
			// Null strings are skipped, which agrees with Equals treating two nulls as equal.
			var _result = 0;
			_result ^= this.id.GetHashCode();
			if (this.name != null)
			{
				_result ^= this.name.GetHashCode();
			}

			if (this.value != null)
			{
				_result ^= this.value.GetHashCode();
			}

			_result ^= this.syncAllowed.GetHashCode();
			return _result;
		}

	}
}
