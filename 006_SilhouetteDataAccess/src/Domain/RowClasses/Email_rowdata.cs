/*
 * Holds one email row: subject, body and recipient strings, a creation time, an optional system
 * event key, integer status and type codes, retry settings with optional next and last retry
 * times, a sync state, a soft-delete flag and a server change instant. Equals checks every
 * property except serverChangeDate and modSyncState, using ordinal comparison for strings and a
 * matching-presence rule for each nullable value. GetHashCode XORs the hashes of that same set,
 * skipping null strings and empty nullables, so equal rows always hash alike. Clone gives either a
 * memberwise copy or a property copy built through the parameterless constructor.
 */
using NodaTime;
using System;
using System.Linq;
using System.Text;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	public class Email_rowdata : RowDataBase
	{
		public System.Guid id { get; set; }
		public System.String subject { get; set; }
		public System.String body { get; set; }
		public System.String to { get; set; }
		public System.DateTime created { get; set; }
		/// <summary>
		/// systemEventId, retryFrequency, nextRetryDate and lastRetryDate are nullable, and an
		/// empty one is a value of its own for Equals, distinct from any set value.
		/// </summary>
		public Nullable<System.Guid> systemEventId { get; set; }
		public System.Int32 status { get; set; }
		public System.Boolean isDeleted { get; set; }
		public Instant serverChangeDate { get; set; }
		public System.Int32 modSyncState { get; set; }
		public Nullable<System.Int32> retryFrequency { get; set; }
		public Nullable<System.DateTime> nextRetryDate { get; set; }
		public Nullable<System.DateTime> lastRetryDate { get; set; }
		public System.Int32 type { get; set; }

		/// <summary>
		/// Defaults to a fresh id, modSyncState 2 and Instant.MinValue; status and type start at 0
		/// and every nullable starts empty.
		/// </summary>
		public Email_rowdata() : this(System.Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
		{
			return;
		}

		public Email_rowdata(System.Guid id, System.Int32 modSyncState, NodaTime.Instant serverChangeDate)
		{
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
			
			isDeleted = false;
		}

		/// <summary>
		/// A null subject, body or to, and the nullable id, retry and date fields, print nothing
		/// after their label when empty.
		/// </summary>
		public override String ToString()
		{
			StringBuilder buffer = new StringBuilder();

			buffer.Append(" id:").Append(this.id.ToString());
			buffer.Append(" subject:").Append(this.subject == null? null:this.subject.ToString());
			buffer.Append(" body:").Append(this.body == null? null:this.body.ToString());
			buffer.Append(" to:").Append(this.to == null? null:this.to.ToString());
			// created and the two retry dates print through DateTime.ToString in the current
			// culture.
			buffer.Append(" created:").Append(this.created.ToString());
			buffer.Append(" systemEventId:").Append(this.systemEventId == null? null:this.systemEventId.ToString());
			buffer.Append(" status:").Append(this.status.ToString());
			buffer.Append(" isDeleted:").Append(this.isDeleted.ToString());
			buffer.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			buffer.Append(" modSyncState:").Append(this.modSyncState.ToString());
			buffer.Append(" retryFrequency:").Append(this.retryFrequency == null? null:this.retryFrequency.ToString());
			buffer.Append(" nextRetryDate:").Append(this.nextRetryDate == null? null:this.nextRetryDate.ToString());
			buffer.Append(" lastRetryDate:").Append(this.lastRetryDate == null? null:this.lastRetryDate.ToString());
			buffer.Append(" type:").Append(this.type.ToString());
			
			return buffer.ToString();
		}

		public Email_rowdata Clone(System.Boolean shallow)
		{
			if(shallow)
			{
				return (Email_rowdata)this.MemberwiseClone();
			}
			
			// The constructor's id and modSyncState are replaced below by the source's values; the
			// string references are shared, which is harmless because strings are immutable.
			Email_rowdata clone = new Email_rowdata();
			
			clone.id = this.id;
			clone.subject = this.subject;
			clone.body = this.body;
			clone.to = this.to;
			clone.created = this.created;
			clone.systemEventId = this.systemEventId;
			clone.status = this.status;
			clone.isDeleted = this.isDeleted;
			clone.serverChangeDate = this.serverChangeDate;
			clone.modSyncState = this.modSyncState;
			clone.retryFrequency = this.retryFrequency;
			clone.nextRetryDate = this.nextRetryDate;
			clone.lastRetryDate = this.lastRetryDate;
			clone.type = this.type;
			
			return clone;
		}

		public override bool Equals(object obj)
		{
			if(obj is Email_rowdata == false)
			{
				return base.Equals(obj);
			}
			
			// Each check returns false on the first mismatch, so the order only changes how soon a
			// difference is found, not the result.
			Email_rowdata target = (Email_rowdata)obj;
			
			if(this.id.Equals(target.id) == false)
				return false;
			
			// Ordinal comparison is case-sensitive, so a subject differing only in letter case
			// makes the rows unequal; two null subjects match.
			if(String.Equals(this.subject, target.subject, StringComparison.Ordinal) == false)
				return false;
			
			if(String.Equals(this.body, target.body, StringComparison.Ordinal) == false)
				return false;
			
			if(String.Equals(this.to, target.to, StringComparison.Ordinal) == false)
				return false;
			
			if(this.created.Equals(target.created) == false)
				return false;
			
			// Both present compares the Guids, exactly one present is a mismatch, and both empty
			// passes.
			if (this.systemEventId.HasValue && target.systemEventId.HasValue)
			{
				if (this.systemEventId.Equals(target.systemEventId) == false)
				return false;
			}
			else if (this.systemEventId.HasValue != target.systemEventId.HasValue)
			{
				return false;
			}
			
			if(this.status.Equals(target.status) == false)
				return false;
			
			if(this.isDeleted.Equals(target.isDeleted) == false)
				return false;
			
			// A retryFrequency of 0 and an empty retryFrequency are different here, because
			// presence is checked before the value.
			if (this.retryFrequency.HasValue && target.retryFrequency.HasValue)
			{
				if (this.retryFrequency.Equals(target.retryFrequency) == false)
				return false;
			}
			else if (this.retryFrequency.HasValue != target.retryFrequency.HasValue)
			{
				return false;
			}
			
			if (this.nextRetryDate.HasValue && target.nextRetryDate.HasValue)
			{
				if (this.nextRetryDate.Equals(target.nextRetryDate) == false)
				return false;
			}
			else if (this.nextRetryDate.HasValue != target.nextRetryDate.HasValue)
			{
				return false;
			}
			
			if (this.lastRetryDate.HasValue && target.lastRetryDate.HasValue)
			{
				if (this.lastRetryDate.Equals(target.lastRetryDate) == false)
				return false;
			}
			else if (this.lastRetryDate.HasValue != target.lastRetryDate.HasValue)
			{
				return false;
			}
			
			// type is compared as a plain integer after all the optional fields.
			if(this.type.Equals(target.type) == false)
				return false;
			
			return true;
		}

		public override int GetHashCode()
		{
			// Empty nullables and null strings are skipped, so for example an email with only id,
			// created, status, isDeleted and type set hashes from just those five values.
			int hash = 0;
			
			hash ^= this.id.GetHashCode();
			if(this.subject != null)
				hash ^= this.subject.GetHashCode();
			if(this.body != null)
				hash ^= this.body.GetHashCode();
			if(this.to != null)
				hash ^= this.to.GetHashCode();
			hash ^= this.created.GetHashCode();
			if(this.systemEventId.HasValue)
				hash ^= this.systemEventId.GetHashCode();
			hash ^= this.status.GetHashCode();
			hash ^= this.isDeleted.GetHashCode();
			if(this.retryFrequency.HasValue)
				hash ^= this.retryFrequency.GetHashCode();
			if(this.nextRetryDate.HasValue)
				hash ^= this.nextRetryDate.GetHashCode();
			if(this.lastRetryDate.HasValue)
				hash ^= this.lastRetryDate.GetHashCode();
			hash ^= this.type.GetHashCode();
			
			return hash;
		}
	}
}
