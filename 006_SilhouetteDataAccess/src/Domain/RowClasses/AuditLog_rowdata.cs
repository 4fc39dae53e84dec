/*
 * Holds one audit-log row as settable properties and gives it value equality. The parameterless
 * constructor draws a new Guid for id, sets modSyncState to 2 and sets serverChangeDate to
 * Instant.MinValue, while the three-argument constructor sets only those three fields. Equals and
 * GetHashCode cover the same ten fields and leave out modSyncState and serverChangeDate, so two
 * rows that differ only in those two compare equal and hash alike. Clone copies the row either
 * through MemberwiseClone or field by field.
 */
using System;
using System.Text;
using NodaTime;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	/// <summary>
	/// The audit log.
	/// </summary>
	public class AuditLog_rowdata : RowDataBase
	{
		/// <summary/>
		public System.Guid id { get; set; }

		/// <summary/>
		public System.Guid auditLogControlFK { get; set; }

		/// <summary/>
		public System.Guid objectId { get; set; }

		/// <summary>
		/// Max length: 2147483647
		/// Precision: 2147483647
		/// </summary>
		public string oldValue { get; set; }

		/// <summary>
		/// Max length: 2147483647
		/// Precision: 2147483647
		/// </summary>
		public string newValue { get; set; }

		/// <summary/>
		public Guid? newValueObjectId { get; set; }

		/// <summary/>
		public System.Guid? staffUserFk { get; set; }

		/// <summary/>
		public System.DateTime changedDate { get; set; }

		/// <summary/>
		public int modSyncState { get; set; }

		/// <summary/>
		public NodaTime.Instant serverChangeDate { get; set; }

		/// <summary/>
		public System.Guid? auditLogActionFk { get; set; }

		/// <summary>
		/// Max length: 36
		/// Precision: 36
		/// </summary>
		public string clientId { get; set; }

		/// <summary/>
		public AuditLog_rowdata() : this(
			id: Guid.NewGuid(),
			modSyncState: 2, // ModSyncState.New
			serverChangeDate: Instant.MinValue)
		{
		}

		/// <summary/>
		public AuditLog_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
		{
			// Only these three are set here; the foreign keys stay Guid.Empty and the strings and
			// nullable Guids stay null until a caller assigns them.
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
		}

		/// <summary>
		/// Returns human-readable text of the properties of this instance along with their current values.
		/// </summary>
		public override string ToString()
		{
			// A null string or a nullable Guid without a value appends nothing, so a row with no
			// staffUserFk gives " staffUserFk: changedDate:..." with the next label straight
			// after; changedDate is written with the current culture.
			var sb = new StringBuilder();
			sb.Append(" id:").Append(this.id.ToString());
			sb.Append(" auditLogControlFK:").Append(this.auditLogControlFK.ToString());
			sb.Append(" objectId:").Append(this.objectId.ToString());
			sb.Append(" oldValue:").Append(this.oldValue?.ToString());
			sb.Append(" newValue:").Append(this.newValue?.ToString());
			sb.Append(" newValueObjectId:").Append(this.newValueObjectId);
			sb.Append(" staffUserFk:").Append(this.staffUserFk);
			sb.Append(" changedDate:").Append(this.changedDate.ToString());
			sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			sb.Append(" auditLogActionFk:").Append(this.auditLogActionFk);
			sb.Append(" clientId:").Append(this.clientId?.ToString());
			return sb.ToString();
		}

		/// <summary/>
		public AuditLog_rowdata Clone(bool shallow)
		{
			// The shallow path copies every field without running any constructor.
			if (shallow)
			{
				return (AuditLog_rowdata)MemberwiseClone();
			}

			// The deep path runs the parameterless constructor, which draws a throwaway Guid, then
			// overwrites id and every other field; strings keep the same references, so the result
			// holds the same values as the shallow copy.
			var _result = new AuditLog_rowdata();
			_result.id = this.id;
			_result.auditLogControlFK = this.auditLogControlFK;
			_result.objectId = this.objectId;
			_result.oldValue = this.oldValue;
			_result.newValue = this.newValue;
			_result.newValueObjectId = this.newValueObjectId;
			_result.staffUserFk = this.staffUserFk;
			_result.changedDate = this.changedDate;
			_result.modSyncState = this.modSyncState;
			_result.serverChangeDate = this.serverChangeDate;
			_result.auditLogActionFk = this.auditLogActionFk;
			_result.clientId = this.clientId;
			return _result;
		}

		/// <summary/>
		public override bool Equals(object obj)
		{
			// Fields are checked in order and the first mismatch returns false; modSyncState and
			// serverChangeDate are never compared.
			if (obj is AuditLog_rowdata o)
			{
				if (!this.id.Equals(o.id))
				{
					return false;
				}

				if (!this.auditLogControlFK.Equals(o.auditLogControlFK))
				{
					return false;
				}

				if (!this.objectId.Equals(o.objectId))
				{
					return false;
				}

				// Ordinal comparison means two null strings are equal, null and empty are not, and
				// case counts, so "A" and "a" differ.
				if (!string.Equals(this.oldValue, o.oldValue, StringComparison.Ordinal))
				{
					return false;
				}

				if (!string.Equals(this.newValue, o.newValue, StringComparison.Ordinal))
				{
					return false;
				}

				// Two missing values count as equal, one missing and one present differ, and
				// otherwise the Guids themselves are compared.
				if (this.newValueObjectId.HasValue != o.newValueObjectId.HasValue || (this.newValueObjectId.HasValue && o.newValueObjectId.HasValue && !this.newValueObjectId.Equals(o.newValueObjectId)))
				{
					return false;
				}

				if (this.staffUserFk.HasValue != o.staffUserFk.HasValue || (this.staffUserFk.HasValue && o.staffUserFk.HasValue && !this.staffUserFk.Equals(o.staffUserFk)))
				{
					return false;
				}

				// DateTime.Equals compares ticks only, so the same clock value with a different
				// Kind, Utc versus Local, still matches.
				if (!this.changedDate.Equals(o.changedDate))
				{
					return false;
				}

				if (this.auditLogActionFk.HasValue != o.auditLogActionFk.HasValue || (this.auditLogActionFk.HasValue && o.auditLogActionFk.HasValue && !this.auditLogActionFk.Equals(o.auditLogActionFk)))
				{
					return false;
				}

				if (!string.Equals(this.clientId, o.clientId, StringComparison.Ordinal))
				{
					return false;
				}

				return true;
			}
			// Any object that is not an AuditLog_rowdata, including null, goes to the base class
			// comparison.
			return base.Equals(obj);
		}

		/// <summary/>
		public override int GetHashCode()
		{
			// Hashes are XORed together starting from zero; a null string or empty nullable is
			// skipped, which matches Equals treating two missing values as equal, and only the
			// fields Equals checks are mixed in.
			var _result = 0;
			_result ^= this.id.GetHashCode();
			_result ^= this.auditLogControlFK.GetHashCode();
			_result ^= this.objectId.GetHashCode();
			if (this.oldValue != null)
			{
				_result ^= this.oldValue.GetHashCode();
			}

			if (this.newValue != null)
			{
				_result ^= this.newValue.GetHashCode();
			}

			if (this.newValueObjectId.HasValue)
			{
				_result ^= this.newValueObjectId.GetHashCode();
			}

			if (this.staffUserFk.HasValue)
			{
				_result ^= this.staffUserFk.GetHashCode();
			}

			_result ^= this.changedDate.GetHashCode();
			if (this.auditLogActionFk.HasValue)
			{
				_result ^= this.auditLogActionFk.GetHashCode();
			}

			if (this.clientId != null)
			{
				_result ^= this.clientId.GetHashCode();
			}

			// XOR ignores order, so swapping the values of auditLogControlFK and objectId gives
			// the same hash, while Equals still tells such rows apart.
			return _result;
		}

	}
}
