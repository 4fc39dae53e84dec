using System;
using System.Text;
using NodaTime;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	/// <summary>
	/// Mapping between a custom file uploaded by the user to the storage key for binary storage.
	/// </summary>
	public class CustomFile_rowdata : RowDataBase
	{
		/// <summary/>
		public System.Guid id { get; set; }

		/// <summary>
		/// Max length: 50
		/// Precision: 50
		/// </summary>
		public string key { get; set; }

		/// <summary>
		/// Max length: 50
		/// Precision: 50
		/// </summary>
		public string etag { get; set; }

		/// <summary>
		/// Max length: 256
		/// Precision: 256
		/// </summary>
		public string filename { get; set; }

		/// <summary>
		/// Max length: 100
		/// Precision: 100
		/// </summary>
		public string mimeType { get; set; }

		/// <summary/>
		public int modSyncState { get; set; }

		/// <summary/>
		public NodaTime.Instant serverChangeDate { get; set; }

		/// <summary/>
		public System.Boolean isDeleted { get; set; }

		/// <summary/>
		public CustomFile_rowdata() : this(
			id: Guid.NewGuid(),
			modSyncState: 2, // ModSyncState.New
			serverChangeDate: Instant.MinValue)
		{
		}

		/// <summary/>
		public CustomFile_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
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
			// key, etag, filename and mimeType use ?., so a freshly built row with these unset
			// appends nothing after their labels.
			var sb = new StringBuilder();
			sb.Append(" id:").Append(this.id.ToString());
			sb.Append(" key:").Append(this.key?.ToString());
			sb.Append(" etag:").Append(this.etag?.ToString());
			sb.Append(" filename:").Append(this.filename?.ToString());
			sb.Append(" mimeType:").Append(this.mimeType?.ToString());
			sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
			return sb.ToString();
		}

		/// <summary/>
		public CustomFile_rowdata Clone(bool shallow)
		{
			if (shallow)
			{
				return (CustomFile_rowdata)MemberwiseClone();
			}

			var _result = new CustomFile_rowdata();
			_result.id = this.id;
			_result.key = this.key;
			_result.etag = this.etag;
			_result.filename = this.filename;
			_result.mimeType = this.mimeType;
			_result.modSyncState = this.modSyncState;
			_result.serverChangeDate = this.serverChangeDate;
			_result.isDeleted = this.isDeleted;
			return _result;
		}

		/// <summary/>
		public override bool Equals(object obj)
		{
			// Names compare ordinally, so differing only in case makes rows unequal; modSyncState
			// and serverChangeDate are ignored.
			if (obj is CustomFile_rowdata o)
			{
				if (!this.id.Equals(o.id))
				{
					return false;
				}

				if (!string.Equals(this.key, o.key, StringComparison.Ordinal))
				{
					return false;
				}

				if (!string.Equals(this.etag, o.etag, StringComparison.Ordinal))
				{
					return false;
				}

				if (!string.Equals(this.filename, o.filename, StringComparison.Ordinal))
				{
					return false;
				}

				if (!string.Equals(this.mimeType, o.mimeType, StringComparison.Ordinal))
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
			// The hash is built from the same fields that Equals compares, so equal rows always
			// get equal hashes.
			var _result = 0;
			_result ^= this.id.GetHashCode();
			if (this.key != null)
			{
				_result ^= this.key.GetHashCode();
			}

			if (this.etag != null)
			{
				_result ^= this.etag.GetHashCode();
			}

			if (this.filename != null)
			{
				_result ^= this.filename.GetHashCode();
			}

			if (this.mimeType != null)
			{
				_result ^= this.mimeType.GetHashCode();
			}

			_result ^= this.isDeleted.GetHashCode();
			return _result;
		}

	}
}
