/*
 * Holds one row that links a clinical export to a unit through two Guid keys, with a deleted flag
 * and a server change instant. The constructors set id, serverChangeDate and isDeleted, and this
 * row has no sync-state field. Equals and GetHashCode use id, both keys and isDeleted and ignore
 * serverChangeDate, so rows that differ only in that instant are equal.
 */
using System;
using System.Text;
using NodaTime;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	/// <summary>
	/// User selects to include information from units in the clinical export (we can't really export the whole unit hierarchy).
	/// </summary>
	public class ClinicalExportUnit_rowdata : RowDataBase
	{
		/// <summary/>
		public System.Guid id { get; set; }

		/// <summary/>
		public System.Guid clinicalExportFk { get; set; }

		/// <summary/>
		public System.Guid unitFk { get; set; }

		/// <summary/>
		public System.Boolean isDeleted { get; set; }

		/// <summary/>
		public NodaTime.Instant serverChangeDate { get; set; }

		/// <summary/>
		public ClinicalExportUnit_rowdata() : this(
			id: Guid.NewGuid(),
			serverChangeDate: Instant.MinValue)
		{
		}

		/// <summary/>
		public ClinicalExportUnit_rowdata(Guid id, Instant serverChangeDate)
		{
			// clinicalExportFk and unitFk stay Guid.Empty until a caller sets them.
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
			sb.Append(" id:").Append(this.id.ToString());
			sb.Append(" clinicalExportFk:").Append(this.clinicalExportFk.ToString());
			sb.Append(" unitFk:").Append(this.unitFk.ToString());
			sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
			sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			return sb.ToString();
		}

		/// <summary/>
		public ClinicalExportUnit_rowdata Clone(bool shallow)
		{
			if (shallow)
			{
				return (ClinicalExportUnit_rowdata)MemberwiseClone();
			}

			// Every field is a value type, so this copy matches the MemberwiseClone result; the
			// Guid the constructor draws is replaced by id straight away.
			var _result = new ClinicalExportUnit_rowdata();
			_result.id = this.id;
			_result.clinicalExportFk = this.clinicalExportFk;
			_result.unitFk = this.unitFk;
			_result.isDeleted = this.isDeleted;
			_result.serverChangeDate = this.serverChangeDate;
			return _result;
		}

		/// <summary/>
		public override bool Equals(object obj)
		{
			if (obj is ClinicalExportUnit_rowdata o)
			{
				if (!this.id.Equals(o.id))
				{
					return false;
				}

				if (!this.clinicalExportFk.Equals(o.clinicalExportFk))
				{
					return false;
				}

				if (!this.unitFk.Equals(o.unitFk))
				{
					return false;
				}

				if (!this.isDeleted.Equals(o.isDeleted))
				{
					return false;
				}

				return true;
			}
			// Objects of other types, and null, fall through to the base class comparison.
			return base.Equals(obj);
		}

		/// <summary/>
		public override int GetHashCode()
		{
			// XOR of the four compared fields, starting from zero; serverChangeDate is left out to
			// match Equals.
			var _result = 0;
			_result ^= this.id.GetHashCode();
			_result ^= this.clinicalExportFk.GetHashCode();
			_result ^= this.unitFk.GetHashCode();
			_result ^= this.isDeleted.GetHashCode();
			return _result;
		}

	}
}
