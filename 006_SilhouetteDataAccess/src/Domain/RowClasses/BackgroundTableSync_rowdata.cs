using System;
using System.Text;
using NodaTime;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	/// <summary>
	/// This table is populated during a sync with the last 12 months of data from either the transactional or the reporting database. 
	/// The data can then be inserted in the background during normal application operation.
	/// </summary>
	public class BackgroundTableSync_rowdata : RowDataBase
	{
		/// <summary/>
		public System.Guid id { get; set; }

		/// <summary/>
		public string name { get; set; }

		/// <summary/>
		public string tempName { get; set; }

		/// <summary/>
		public string where { get; set; }

		/// <summary/>
		public int state { get; set; }

		/// <summary/>
		public int modSyncState { get; set; }

		/// <summary/>
		public NodaTime.Instant serverChangeDate { get; set; }

		/// <summary/>
		public int order { get; set; }

		/// <summary/>
		public BackgroundTableSync_rowdata() : this(
			id: Guid.NewGuid(),
			modSyncState: 2, // ModSyncState.New
			serverChangeDate: Instant.MinValue)
		{
		}

		/// <summary/>
		public BackgroundTableSync_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
		{
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
		}

		/// <summary>
		/// Returns human-readable text of the properties of this instance along with their current values.
		/// </summary>
		public override string ToString()
		{
			// Strings are appended directly, so a null name, tempName or where
			// appears as empty text.
			var sb = new StringBuilder();
			sb.Append(" id:").Append(this.id.ToString());
			sb.Append(" name:").Append(this.name);
			sb.Append(" tempName:").Append(this.tempName);
			sb.Append(" where:").Append(this.where);
			sb.Append(" state:").Append(this.state.ToString());
			sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			sb.Append(" order:").Append(this.order.ToString());
			return sb.ToString();
		}

		/// <summary/>
		public BackgroundTableSync_rowdata Clone(bool shallow)
		{
			if (shallow)
			{
				return (BackgroundTableSync_rowdata)MemberwiseClone();
			}

			var _result = new BackgroundTableSync_rowdata();
			_result.id = this.id;
			_result.name = this.name;
			_result.tempName = this.tempName;
			_result.where = this.where;
			_result.state = this.state;
			_result.modSyncState = this.modSyncState;
			_result.serverChangeDate = this.serverChangeDate;
			_result.order = this.order;
			return _result;
		}

		/// <summary/>
		public override bool Equals(object obj)
		{
			// modSyncState and serverChangeDate are not compared; order is.
			if (obj is BackgroundTableSync_rowdata o)
			{
				if (!this.id.Equals(o.id))
				{
					return false;
				}

				if (!string.Equals(this.name, o.name, StringComparison.Ordinal))
				{
					return false;
				}

				if (!string.Equals(this.tempName, o.tempName, StringComparison.Ordinal))
				{
					return false;
				}

				// where is a C# keyword, hence the @ prefix on the member name.
				if (!string.Equals(this.@where, o.@where, StringComparison.Ordinal))
				{
					return false;
				}

				if (!this.state.Equals(o.state))
				{
					return false;
				}

				if (!this.order.Equals(o.order))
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
			var _result = 0;
			_result ^= this.id.GetHashCode();
			if (this.name != null)
			{
				_result ^= this.name.GetHashCode();
			}

			if (this.tempName != null)
			{
				_result ^= this.tempName.GetHashCode();
			}

			if (this.@where != null)
			{
				_result ^= this.@where.GetHashCode();
			}

			_result ^= this.state.GetHashCode();
			_result ^= this.order.GetHashCode();
			return _result;
		}

	}
}
