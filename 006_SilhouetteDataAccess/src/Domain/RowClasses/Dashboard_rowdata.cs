using System;
using System.Text;
using NodaTime;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	/// <summary>
	/// A dashboard shows summary information for patient reporting and current patients.
	/// </summary>
	public class Dashboard_rowdata : RowDataBase
	{
		/// <summary/>
		public System.Guid id { get; set; }

		/// <summary>
		/// Max length: 200
		/// Precision: 200
		/// </summary>
		public string name { get; set; }

		/// <summary>
		/// Contains the JSON template that defines the dashboard components and their capabilities.
		/// Max length: 4000
		/// Precision: 4000
		/// </summary>
		public string template { get; set; }

		/// <summary/>
		public int modSyncState { get; set; }

		/// <summary/>
		public NodaTime.Instant serverChangeDate { get; set; }

		/// <summary/>
		public System.Boolean isDeleted { get; set; }

		/// <summary/>
		public Dashboard_rowdata() : this(
			id: Guid.NewGuid(),
			modSyncState: 2, // ModSyncState.New
			serverChangeDate: Instant.MinValue)
		{
		}

		/// <summary/>
		public Dashboard_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
		{
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
			this.isDeleted = false;
		}

		/// <summary>
		/// Returns human-readable text of the properties of this instance along with their current values.
		/// </summary>
		public override string ToString()
		{
			// name and template use ?., so a row with either still null appends nothing after its
			// label.
			var sb = new StringBuilder();
			sb.Append(" id:").Append(this.id.ToString());
			sb.Append(" name:").Append(this.name?.ToString());
			sb.Append(" template:").Append(this.template?.ToString());
			sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
			return sb.ToString();
		}

		/// <summary/>
		public Dashboard_rowdata Clone(bool shallow)
		{
			if (shallow)
			{
				return (Dashboard_rowdata)MemberwiseClone();
			}

			var _result = new Dashboard_rowdata();
			_result.id = this.id;
			_result.name = this.name;
			_result.template = this.template;
			_result.modSyncState = this.modSyncState;
			_result.serverChangeDate = this.serverChangeDate;
			_result.isDeleted = this.isDeleted;
			return _result;
		}

		/// <summary/>
		public override bool Equals(object obj)
		{
			// Sync fields are not compared; the template string must match exactly, character for
			// character.
			if (obj is Dashboard_rowdata o)
			{
				if (!this.id.Equals(o.id))
				{
					return false;
				}

				if (!string.Equals(this.name, o.name, StringComparison.Ordinal))
				{
					return false;
				}

				if (!string.Equals(this.template, o.template, StringComparison.Ordinal))
				{
					return false;
				}

				if (!this.isDeleted.Equals(o.isDeleted))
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
			// XOR combining means rows with swapped name and template values hash alike; Equals
			// still tells them apart.
			var _result = 0;
			_result ^= this.id.GetHashCode();
			if (this.name != null)
			{
				_result ^= this.name.GetHashCode();
			}

			if (this.template != null)
			{
				_result ^= this.template.GetHashCode();
			}

			_result ^= this.isDeleted.GetHashCode();
			return _result;
		}

	}
}
