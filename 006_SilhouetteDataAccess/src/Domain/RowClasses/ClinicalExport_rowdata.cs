/*
 * Holds one clinical export row: its type and status codes, an optional time window, output file
 * name, job id, patient and staff keys and flags. The parameterless constructor draws a new id and
 * sets serverChangeDate to Instant.MinValue, and the other constructor takes both values and
 * clears isDeleted. Equals walks every field except serverChangeDate and stops at the first
 * difference, and GetHashCode XORs the same fields, so equal rows hash alike. Clone returns either
 * a MemberwiseClone or a copy built field by field.
 */
using System;
using System.Text;
using NodaTime;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	/// <summary>
	/// A report generated to analyse clinical data for a patient
	/// </summary>
	public class ClinicalExport_rowdata : RowDataBase
	{
		/// <summary/>
		public System.Guid id { get; set; }

		/// <summary>
		/// 10 - Episode report
		/// 20 - Smart Report
		/// 30 - Kiosk Responses
		/// </summary>
		public int exportType { get; set; }

		/// <summary/>
		public int status { get; set; }

		/// <summary/>
		public System.DateTime createdDateTime { get; set; }

		/// <summary>
		/// UTC. null means there is no limit. Used for certain report types.
		/// </summary>
		public System.DateTimeOffset? fromDateTime { get; set; }

		/// <summary/>
		public System.DateTimeOffset? toDateTime { get; set; }

		/// <summary>
		/// Max length: 256
		/// Precision: 256
		/// </summary>
		public string fileName { get; set; }

		/// <summary>
		/// Max length: 36
		/// Precision: 36
		/// </summary>
		public string hangFireJobId { get; set; }

		/// <summary/>
		public System.Guid? patientFk { get; set; }

		/// <summary/>
		public System.Guid staffUserFk { get; set; }

		/// <summary/>
		public System.Boolean isDeleted { get; set; }

		/// <summary/>
		public NodaTime.Instant serverChangeDate { get; set; }

		/// <summary/>
		public System.Boolean isDataArchive { get; set; }

		/// <summary/>
		public System.Guid assessmentTypeVersionFk { get; set; }

		/// <summary/>
		public ClinicalExport_rowdata() : this(
			id: Guid.NewGuid(),
			serverChangeDate: Instant.MinValue)
		{
		}

		/// <summary/>
		public ClinicalExport_rowdata(Guid id, Instant serverChangeDate)
		{
			// Only these three are set; staffUserFk and assessmentTypeVersionFk stay Guid.Empty
			// and the window bounds and patientFk stay null until assigned.
			this.id = id;
			this.serverChangeDate = serverChangeDate;
			this.isDeleted = false;
		}

		/// <summary>
		/// Returns human-readable text of the properties of this instance along with their current values.
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder();
			// Ints are written directly, while DateTime, DateTimeOffset and Guid values are boxed
			// and written by their ToString, with dates in the current culture; a null
			// fromDateTime, toDateTime or patientFk appends nothing.
			sb.Append(" id:").Append(this.id);
			sb.Append(" exportType:").Append(this.exportType);
			sb.Append(" status:").Append(this.status);
			sb.Append(" createdDateTime:").Append(this.createdDateTime);
			sb.Append(" fromDateTime:").Append(this.fromDateTime);
			sb.Append(" toDateTime:").Append(this.toDateTime);
			sb.Append(" fileName:").Append(this.fileName?.ToString());
			sb.Append(" hangFireJobId:").Append(this.hangFireJobId?.ToString());
			sb.Append(" patientFk:").Append(this.patientFk);
			sb.Append(" staffUserFk:").Append(this.staffUserFk);
			sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
			sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			sb.Append(" isDataArchive:").Append(this.isDataArchive.ToString());
			sb.Append(" assessmentTypeVersionFk:").Append(this.assessmentTypeVersionFk);
			return sb.ToString();
		}

		/// <summary/>
		public ClinicalExport_rowdata Clone(bool shallow)
		{
			// The shallow copy skips the constructors entirely.
			if (shallow)
			{
				return (ClinicalExport_rowdata)MemberwiseClone();
			}

			// Every field is a value type or a string, so this copy holds the same values and
			// references as the shallow one; the Guid the constructor draws is replaced by id at
			// once.
			var _result = new ClinicalExport_rowdata();
			_result.id = this.id;
			_result.exportType = this.exportType;
			_result.status = this.status;
			_result.createdDateTime = this.createdDateTime;
			_result.fromDateTime = this.fromDateTime;
			_result.toDateTime = this.toDateTime;
			_result.fileName = this.fileName;
			_result.hangFireJobId = this.hangFireJobId;
			_result.patientFk = this.patientFk;
			_result.staffUserFk = this.staffUserFk;
			_result.isDeleted = this.isDeleted;
			_result.serverChangeDate = this.serverChangeDate;
			_result.isDataArchive = this.isDataArchive;
			_result.assessmentTypeVersionFk = this.assessmentTypeVersionFk;
			return _result;
		}

		/// <summary/>
		public override bool Equals(object obj)
		{
			// No check here reads serverChangeDate, so a row reread with a newer server instant
			// still equals its earlier copy.
			if (obj is ClinicalExport_rowdata o)
			{
				if (!this.id.Equals(o.id))
				{
					return false;
				}

				if (!this.exportType.Equals(o.exportType))
				{
					return false;
				}

				if (!this.status.Equals(o.status))
				{
					return false;
				}

				if (!this.createdDateTime.Equals(o.createdDateTime))
				{
					return false;
				}

				// Missing bounds on both sides count as equal. DateTimeOffset equality compares
				// the instant, so 10:00 +01:00 matches 09:00 +00:00 even though the offsets
				// differ.
				if (this.fromDateTime.HasValue != o.fromDateTime.HasValue || (this.fromDateTime.HasValue && o.fromDateTime.HasValue && !this.fromDateTime.Equals(o.fromDateTime)))
				{
					return false;
				}

				if (this.toDateTime.HasValue != o.toDateTime.HasValue || (this.toDateTime.HasValue && o.toDateTime.HasValue && !this.toDateTime.Equals(o.toDateTime)))
				{
					return false;
				}

				// Ordinal comparison checks exact characters and case, and null equals only null.
				if (!string.Equals(this.fileName, o.fileName, StringComparison.Ordinal))
				{
					return false;
				}

				if (!string.Equals(this.hangFireJobId, o.hangFireJobId, StringComparison.Ordinal))
				{
					return false;
				}

				if (this.patientFk.HasValue != o.patientFk.HasValue || (this.patientFk.HasValue && o.patientFk.HasValue && !this.patientFk.Equals(o.patientFk)))
				{
					return false;
				}

				if (!this.staffUserFk.Equals(o.staffUserFk))
				{
					return false;
				}

				if (!this.isDeleted.Equals(o.isDeleted))
				{
					return false;
				}

				if (!this.isDataArchive.Equals(o.isDataArchive))
				{
					return false;
				}

				if (!this.assessmentTypeVersionFk.Equals(o.assessmentTypeVersionFk))
				{
					return false;
				}

				return true;
			}
			// Arguments that are not ClinicalExport_rowdata, including null, go to the base class
			// comparison.
			return base.Equals(obj);
		}

		/// <summary/>
		public override int GetHashCode()
		{
			// XOR from zero over the compared fields; null strings and empty nullables add
			// nothing, which fits Equals treating two missing values as equal.
			var _result = 0;
			_result ^= this.id.GetHashCode();
			_result ^= this.exportType.GetHashCode();
			_result ^= this.status.GetHashCode();
			_result ^= this.createdDateTime.GetHashCode();
			if (this.fromDateTime.HasValue)
			{
				// DateTimeOffset hashes by its UTC instant, so the two matching values in the
				// Equals example also hash alike.
				_result ^= this.fromDateTime.GetHashCode();
			}

			if (this.toDateTime.HasValue)
			{
				_result ^= this.toDateTime.GetHashCode();
			}

			if (this.fileName != null)
			{
				_result ^= this.fileName.GetHashCode();
			}

			if (this.hangFireJobId != null)
			{
				_result ^= this.hangFireJobId.GetHashCode();
			}

			if (this.patientFk.HasValue)
			{
				_result ^= this.patientFk.GetHashCode();
			}

			_result ^= this.staffUserFk.GetHashCode();
			_result ^= this.isDeleted.GetHashCode();
			_result ^= this.isDataArchive.GetHashCode();
			_result ^= this.assessmentTypeVersionFk.GetHashCode();
			// An int hashes to its own value, so exportType 10 and status 10 cancel each other in
			// the XOR; Equals still compares each field separately.
			return _result;
		}

	}
}
