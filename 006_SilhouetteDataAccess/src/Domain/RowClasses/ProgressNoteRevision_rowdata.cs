using System;
using System.Text;
using Silhouette.DataAccess.Framework;
using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	/// <summary>
	/// Row for one signed revision of a progress note. PatientId, CreatedInUnitId and GeneratedDate
	/// are left out of ToString, Equals and GetHashCode, and PatientId and CreatedInUnitId of the
	/// non-shallow Clone.
	/// </summary>
	public class ProgressNoteRevision_rowdata : RowDataBase
	{
		public System.Guid PatientId { get; set; }

		public System.Guid CreatedInUnitId { get; set; }

		private NodaTime.ZonedDateTime generationDate;
		/// <summary>
		/// Setting this keeps generatedDate and timeZoneId in step, so the zoned value is stored as
		/// an offset plus a zone id.
		/// </summary>
		public NodaTime.ZonedDateTime GeneratedDate
		{
			get { return this.generationDate; }
			set
			{
				// Sub-second parts are dropped before storing. For example, 10:15:30.750 becomes
				// 10:15:30 through DateHelper, and a value already on a whole second passes
				// through unchanged.
				var newValue = (value.NanosecondOfSecond == 0) ? value : DateHelper.TruncateToSeconds(value);
				this.generationDate = newValue;
				this.generatedDate = this.generationDate.ToDateTimeOffset();
				this.timeZoneId = this.generationDate.Zone.Id;
			}
		}

		public Guid id { get; set; }
		public Guid progressNoteFk { get; set; }
		public short revision { get; set; }
		public DateTimeOffset generatedDate { get; set; }
		public string timeZoneId { get; set; }
		public string fileName { get; set; }
		public Guid signedByStaffUserFk { get; set; }
		public string signedByName { get; set; }
		public int modSyncState { get; set; }
		public Instant serverChangeDate { get; set; }
		public bool isDeleted { get; set; }

		/// <summary>
		/// A new row gets a fresh id, sync state 2 and Instant.MinValue as its server change time.
		/// isDeleted starts false.
		/// </summary>
		public ProgressNoteRevision_rowdata()
			: this(Guid.NewGuid(), 2, Instant.MinValue)
		{ }

		public ProgressNoteRevision_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
		{
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;

			this.isDeleted = false;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(" id:").Append(this.id.ToString());
			sb.Append(" progressNoteFk:").Append(this.progressNoteFk.ToString());
			sb.Append(" revision:").Append(this.revision.ToString());
			sb.Append(" generatedDate:").Append(this.generatedDate.ToString());
			sb.Append(" timeZoneId:").Append(this.timeZoneId);
			sb.Append(" fileName:").Append(this.fileName);
			sb.Append(" signedByStaffUserFk:").Append(this.signedByStaffUserFk.ToString());
			sb.Append(" signedByName:").Append(this.signedByName);
			sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
			return sb.ToString();
		}

		/// <summary>
		/// A shallow clone copies every field, including the ones outside the list below. A
		/// non-shallow clone builds a new row through the default constructor and then overwrites
		/// the id and each listed field.
		/// </summary>
		public ProgressNoteRevision_rowdata Clone(bool shallow)
		{
			if (shallow) return (ProgressNoteRevision_rowdata)this.MemberwiseClone();

			var c = new ProgressNoteRevision_rowdata();
			c.id = this.id;
			c.progressNoteFk = this.progressNoteFk;
			c.revision = this.revision;
			c.generatedDate = this.generatedDate;
			c.timeZoneId = this.timeZoneId;
			c.generationDate = this.generationDate;
			c.fileName = this.fileName;
			c.signedByStaffUserFk = this.signedByStaffUserFk;
			c.signedByName = this.signedByName;
			c.modSyncState = this.modSyncState;
			c.serverChangeDate = this.serverChangeDate;
			c.isDeleted = this.isDeleted;
			return c;
		}

		/// <summary>
		/// Only content fields are compared. modSyncState and serverChangeDate are left out, so a
		/// row whose sync state changed still equals its earlier copy. Strings are compared
		/// ordinally, and two nulls count as equal.
		/// </summary>
		public override bool Equals(Object obj)
		{
			var that = obj as ProgressNoteRevision_rowdata;
			if (that == null) return base.Equals(obj);

			if (!this.id.Equals(that.id)) return false;
			if (!this.progressNoteFk.Equals(that.progressNoteFk)) return false;
			if (!this.revision.Equals(that.revision)) return false;
			if (!this.generatedDate.Equals(that.generatedDate)) return false;
			if (!String.Equals(this.timeZoneId, that.timeZoneId, StringComparison.Ordinal)) return false;
			if (!String.Equals(this.fileName, that.fileName, StringComparison.Ordinal)) return false;
			if (!this.signedByStaffUserFk.Equals(that.signedByStaffUserFk)) return false;
			if (!String.Equals(this.signedByName, that.signedByName, StringComparison.Ordinal)) return false;
			if (!this.isDeleted.Equals(that.isDeleted)) return false;
			return true;
		}

		/// <summary>
		/// XORs the same fields that Equals checks and skips null strings, so rows that are equal
		/// also hash equally.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode = 0;
			hashCode ^= id.GetHashCode();
			hashCode ^= progressNoteFk.GetHashCode();
			hashCode ^= revision.GetHashCode();
			hashCode ^= generatedDate.GetHashCode();
			if (timeZoneId != null) hashCode ^= timeZoneId.GetHashCode();
			if (fileName != null) hashCode ^= fileName.GetHashCode();
			hashCode ^= signedByStaffUserFk.GetHashCode();
			if (signedByName != null) hashCode ^= signedByName.GetHashCode();
			hashCode ^= isDeleted.GetHashCode();
			return hashCode;
		}
	}
}
