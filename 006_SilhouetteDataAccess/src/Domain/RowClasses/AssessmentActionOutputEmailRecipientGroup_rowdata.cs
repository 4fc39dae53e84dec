/*
 * Holds one AssessmentActionOutputEmailRecipientGroup row, which pairs a recipientGroupFk Guid
 * with an assessmentActionOutputEmailFk Guid and carries isDeleted, serverChangeDate and
 * modSyncState. It follows the same pattern as the other row classes. The default constructor sets
 * a fresh Guid, the New state and Instant.MinValue, and Clone is either shallow or field by field.
 * Equals and GetHashCode cover id, both linked Guids and isDeleted, but not the two sync fields.
 */
namespace Silhouette.DataAccess.Domain.RowClasses
{
    using System;
    using System.Text;
    using NodaTime;
    using Silhouette.DataAccess.Framework;

	public class AssessmentActionOutputEmailRecipientGroup_rowdata : RowDataBase
	{
		public Guid id { get; set; }
		public Guid recipientGroupFk { get; set; }
		public Guid assessmentActionOutputEmailFk { get; set; }
	    public bool isDeleted {get ; set; }
		public Instant serverChangeDate { get; set; }
		public int modSyncState {get ; set; }

		/// <summary>
		/// Chaining through the three-argument constructor sets isDeleted to false and leaves both
		/// linked Guids at Guid.Empty until the caller assigns them.
		/// </summary>
		public AssessmentActionOutputEmailRecipientGroup_rowdata() : this(Guid.NewGuid(), (int)ModSyncState.New, Instant.MinValue) {}
		public AssessmentActionOutputEmailRecipientGroup_rowdata(Guid id, int modSyncState, Instant serverChangeDate) : base()
		{
			this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
	        isDeleted = false;

		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append(" id:").Append(id.ToString());
			sb.Append(" recipientGroupFk:").Append(recipientGroupFk.ToString());
			sb.Append(" assessmentActionOutputEmailFk:").Append(assessmentActionOutputEmailFk.ToString());
			sb.Append(" isDeleted:").Append(isDeleted.ToString());
			sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
			sb.Append(" modSyncState:").Append(modSyncState.ToString());
			return sb.ToString();
		}

		public AssessmentActionOutputEmailRecipientGroup_rowdata Clone(bool shallow)
		{
			if (shallow){
				return (AssessmentActionOutputEmailRecipientGroup_rowdata)this.MemberwiseClone();}
			var result = new AssessmentActionOutputEmailRecipientGroup_rowdata();
			result.id = id;
			result.recipientGroupFk = recipientGroupFk;
			result.assessmentActionOutputEmailFk = assessmentActionOutputEmailFk;
	        result.isDeleted = isDeleted;
			result.serverChangeDate = serverChangeDate;
			result.modSyncState = modSyncState;
			return result;
		}

        public override bool Equals(object obj)
        {
            var row = obj as AssessmentActionOutputEmailRecipientGroup_rowdata;
            // An argument that is null or of another type never reaches the field checks; the
            // result comes from the base class Equals instead.
            if (row == null) { return base.Equals(obj); }
            if (!this.id.Equals(row.id)) { return false; }
            if (!this.recipientGroupFk.Equals(row.recipientGroupFk)) { return false; }
            if (!this.assessmentActionOutputEmailFk.Equals(row.assessmentActionOutputEmailFk)) { return false; }
            if (!this.isDeleted.Equals(row.isDeleted)) { return false; }
            return true;
        }

		public override int GetHashCode()
		{
			int result = 0;
            // XOR makes the hash independent of field order. Rows that are equal under Equals
            // still get equal hashes, which Dictionary and HashSet lookups depend on.
            result ^= this.id.GetHashCode();
            result ^= this.recipientGroupFk.GetHashCode();
            result ^= this.assessmentActionOutputEmailFk.GetHashCode();
            result ^= this.isDeleted.GetHashCode();
			return result;
		}

	}
}
