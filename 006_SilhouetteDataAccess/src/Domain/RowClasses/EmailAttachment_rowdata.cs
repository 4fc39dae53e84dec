/*
 * Holds one attachment row for an email: an attachment string, a creation time, the email's key, a
 * soft-delete flag, a server change instant and a sync state. Equals compares id, attachment,
 * created, emailFk and isDeleted in that order and ignores serverChangeDate and modSyncState, and
 * GetHashCode mixes the same five values so equal rows hash alike. Clone gives a memberwise copy
 * or a property copy through the parameterless constructor.
 */
using NodaTime;
using System;
using System.Linq;
using System.Text;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	public class EmailAttachment_rowdata : RowDataBase
	{
		public System.Guid id { get; set; }
		public System.String attachment { get; set; }
		public System.DateTime created { get; set; }
		public System.Guid emailFk { get; set; }
		public System.Boolean isDeleted { get; set; }
		public Instant serverChangeDate { get; set; }
		public System.Int32 modSyncState { get; set; }

		/// <summary>
		/// Defaults to a new id, modSyncState 2 and Instant.MinValue; created stays at DateTime's
		/// default until set.
		/// </summary>
		public EmailAttachment_rowdata() : this(System.Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
		{
			return;
		}

		public EmailAttachment_rowdata(System.Guid id, System.Int32 modSyncState, NodaTime.Instant serverChangeDate)
		{
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
			
			isDeleted = false;
		}

		/// <summary>
		/// A null attachment appends nothing after its label.
		/// </summary>
		public override String ToString()
		{
			StringBuilder buffer = new StringBuilder();

			buffer.Append(" id:").Append(this.id.ToString());
			buffer.Append(" attachment:").Append(this.attachment == null? null:this.attachment.ToString());
			// created prints in the current culture's date and time format.
			buffer.Append(" created:").Append(this.created.ToString());
			buffer.Append(" emailFk:").Append(this.emailFk.ToString());
			buffer.Append(" isDeleted:").Append(this.isDeleted.ToString());
			buffer.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			buffer.Append(" modSyncState:").Append(this.modSyncState.ToString());
			
			return buffer.ToString();
		}

		public EmailAttachment_rowdata Clone(System.Boolean shallow)
		{
			if(shallow)
			{
				return (EmailAttachment_rowdata)this.MemberwiseClone();
			}
			
			// The attachment string reference is copied; strings are immutable, so the two rows
			// cannot affect each other through it.
			EmailAttachment_rowdata clone = new EmailAttachment_rowdata();
			
			clone.id = this.id;
			clone.attachment = this.attachment;
			clone.created = this.created;
			clone.emailFk = this.emailFk;
			clone.isDeleted = this.isDeleted;
			clone.serverChangeDate = this.serverChangeDate;
			clone.modSyncState = this.modSyncState;
			
			return clone;
		}

		public override bool Equals(object obj)
		{
			if(obj is EmailAttachment_rowdata == false)
			{
				return base.Equals(obj);
			}
			
			EmailAttachment_rowdata target = (EmailAttachment_rowdata)obj;
			
			if(this.id.Equals(target.id) == false)
				return false;
			
			if(String.Equals(this.attachment, target.attachment, StringComparison.Ordinal) == false)
				return false;
			
			// DateTime.Equals compares ticks and ignores Kind, so the same ticks read as UTC and
			// as local time count as the same creation time.
			if(this.created.Equals(target.created) == false)
				return false;
			
			if(this.emailFk.Equals(target.emailFk) == false)
				return false;
			
			if(this.isDeleted.Equals(target.isDeleted) == false)
				return false;
			
			return true;
		}

		public override int GetHashCode()
		{
			int hash = 0;
			
			hash ^= this.id.GetHashCode();
			// A null attachment is skipped, adding nothing to the hash.
			if(this.attachment != null)
				hash ^= this.attachment.GetHashCode();
			hash ^= this.created.GetHashCode();
			hash ^= this.emailFk.GetHashCode();
			hash ^= this.isDeleted.GetHashCode();
			
			return hash;
		}
	}
}
