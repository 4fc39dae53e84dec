using System;
using System.Linq;
using System.Text;
using NodaTime;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	/// <summary>
	/// WOPR authentication certificates
	/// </summary>
	public class AuthenticationCertificate_rowdata : RowDataBase
	{
		/// <summary/>
		public System.Guid id { get; set; }

		/// <summary>
		/// Unique identifier for client
		/// Max length: 50
		/// Precision: 50
		/// </summary>
		public string clientCode { get; set; }

		/// <summary>
		/// Azure client ID for Azure AD application registrion.  Should be a GUID string.
		/// </summary>
		public System.Guid azureClientId { get; set; }

		/// <summary>
		/// Required to find correct certificate - clients may have several active concurently
		/// Max length: 128
		/// Precision: 128
		/// </summary>
		public string thumbprint { get; set; }

		/// <summary>
		/// Certificate subject
		/// Max length: 2147483647
		/// Precision: 2147483647
		/// </summary>
		public string subject { get; set; }

		/// <summary>
		/// Date certificate issued
		/// </summary>
		public System.DateTime issuedAt { get; set; }

		/// <summary>
		/// Calculated from issue date
		/// </summary>
		public System.DateTime expiry { get; set; }

		/// <summary>
		/// 0: New, 1: Processed
		/// </summary>
		public short state { get; set; }

		/// <summary>
		/// 2560 byte encrypted binary
		/// </summary>
		public byte[] data { get; set; }

		/// <summary/>
		public int modSyncState { get; set; }

		/// <summary/>
		public NodaTime.Instant serverChangeDate { get; set; }

		/// <summary/>
		public System.Boolean isDeleted { get; set; }

		/// <summary/>
		public AuthenticationCertificate_rowdata() : this(
			id: Guid.NewGuid(),
			modSyncState: 2, // ModSyncState.New
			serverChangeDate: Instant.MinValue)
		{
		}

		/// <summary/>
		public AuthenticationCertificate_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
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
			// Strings and data are appended with a null-conditional ToString(), so a null
			// clientCode, thumbprint, subject or data appends nothing.
			var sb = new StringBuilder();
			sb.Append(" id:").Append(this.id.ToString());
			sb.Append(" clientCode:").Append(this.clientCode?.ToString());
			sb.Append(" azureClientId:").Append(this.azureClientId.ToString());
			sb.Append(" thumbprint:").Append(this.thumbprint?.ToString());
			sb.Append(" subject:").Append(this.subject?.ToString());
			sb.Append(" issuedAt:").Append(this.issuedAt.ToString());
			sb.Append(" expiry:").Append(this.expiry.ToString());
			sb.Append(" state:").Append(this.state.ToString());
			// An array prints its type name, not its bytes.
			sb.Append(" data:").Append(this.data?.ToString());
			sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
			return sb.ToString();
		}

		/// <summary/>
		public AuthenticationCertificate_rowdata Clone(bool shallow)
		{
			if (shallow)
			{
				return (AuthenticationCertificate_rowdata)MemberwiseClone();
			}

			var _result = new AuthenticationCertificate_rowdata();
			_result.id = this.id;
			_result.clientCode = this.clientCode;
			_result.azureClientId = this.azureClientId;
			_result.thumbprint = this.thumbprint;
			_result.subject = this.subject;
			_result.issuedAt = this.issuedAt;
			_result.expiry = this.expiry;
			_result.state = this.state;
			// The deep copy shares the same data array, so changing its bytes changes both rows.
			_result.data = this.data;
			_result.modSyncState = this.modSyncState;
			_result.serverChangeDate = this.serverChangeDate;
			_result.isDeleted = this.isDeleted;
			return _result;
		}

		/// <summary/>
		public override bool Equals(object obj)
		{
			// modSyncState and serverChangeDate do not take part in equality.
			if (obj is AuthenticationCertificate_rowdata o)
			{
				if (!this.id.Equals(o.id))
				{
					return false;
				}

				if (!string.Equals(this.clientCode, o.clientCode, StringComparison.Ordinal))
				{
					return false;
				}

				if (!this.azureClientId.Equals(o.azureClientId))
				{
					return false;
				}

				if (!string.Equals(this.thumbprint, o.thumbprint, StringComparison.Ordinal))
				{
					return false;
				}

				if (!string.Equals(this.subject, o.subject, StringComparison.Ordinal))
				{
					return false;
				}

				if (!this.issuedAt.Equals(o.issuedAt))
				{
					return false;
				}

				if (!this.expiry.Equals(o.expiry))
				{
					return false;
				}

				if (!this.state.Equals(o.state))
				{
					return false;
				}

				// The data bytes are compared by content, so two arrays with the same bytes count
				// as equal.
				if ((this.data == null) != (o.data == null) || (this.data != null && o.data != null && !this.data.SequenceEqual(o.data)))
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
			var _result = 0;
			_result ^= this.id.GetHashCode();
			if (this.clientCode != null)
			{
				_result ^= this.clientCode.GetHashCode();
			}

			_result ^= this.azureClientId.GetHashCode();
			if (this.thumbprint != null)
			{
				_result ^= this.thumbprint.GetHashCode();
			}

			if (this.subject != null)
			{
				_result ^= this.subject.GetHashCode();
			}

			_result ^= this.issuedAt.GetHashCode();
			_result ^= this.expiry.GetHashCode();
			_result ^= this.state.GetHashCode();
			if (this.data != null)
			{
				// This hash comes from the array content, matching the comparison in Equals.
				_result ^= this.data.Aggregate(17, (h, b) => unchecked(h * 31 + b));
			}

			_result ^= this.isDeleted.GetHashCode();
			return _result;
		}

	}
}
