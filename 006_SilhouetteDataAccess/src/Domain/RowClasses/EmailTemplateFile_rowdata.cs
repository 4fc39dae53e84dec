/*
 * Holds an email template file row: a stored file name, a display file name, a subject, an
 * optional creation date, a sync state, a soft-delete flag and a server change instant. Equals
 * checks id, fileName, createdDate, isDeleted, displayFilename and subject, ordinally for strings,
 * and leaves out serverChangeDate and modSyncState. GetHashCode XORs the same six properties,
 * skipping null strings and an empty date, so equal rows hash alike. Clone returns either a
 * memberwise copy or a property copy made through the parameterless constructor.
 */
using NodaTime;
using System;
using System.Linq;
using System.Text;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	public class EmailTemplateFile_rowdata : RowDataBase
	{
		public System.Guid id { get; set; }
		public System.String fileName { get; set; }
		public Nullable<System.DateTime> createdDate { get; set; }
		public System.Boolean isDeleted { get; set; }
		public Instant serverChangeDate { get; set; }
		public System.Int32 modSyncState { get; set; }
		public System.String displayFilename { get; set; }
		public System.String subject { get; set; }

		/// <summary>
		/// A new template row gets a fresh id, modSyncState 2 and Instant.MinValue, with every
		/// string and createdDate empty.
		/// </summary>
		public EmailTemplateFile_rowdata() : this(System.Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
		{
			return;
		}

		public EmailTemplateFile_rowdata(System.Guid id, System.Int32 modSyncState, NodaTime.Instant serverChangeDate)
		{
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
			
			isDeleted = false;
		}

		/// <summary>
		/// fileName, displayFilename, createdDate and subject may be null; they then append
		/// nothing after the label.
		/// </summary>
		public override String ToString()
		{
			StringBuilder buffer = new StringBuilder();

			buffer.Append(" id:").Append(this.id.ToString());
			buffer.Append(" fileName:").Append(this.fileName == null? null:this.fileName.ToString());
			// A set createdDate prints via DateTime.ToString in the current culture.
			buffer.Append(" createdDate:").Append(this.createdDate == null? null:this.createdDate.ToString());
			buffer.Append(" isDeleted:").Append(this.isDeleted.ToString());
			buffer.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			buffer.Append(" modSyncState:").Append(this.modSyncState.ToString());
			buffer.Append(" displayFilename:").Append(this.displayFilename == null? null:this.displayFilename.ToString());
			buffer.Append(" subject:").Append(this.subject == null? null:this.subject.ToString());
			
			return buffer.ToString();
		}

		public EmailTemplateFile_rowdata Clone(System.Boolean shallow)
		{
			if(shallow)
			{
				return (EmailTemplateFile_rowdata)this.MemberwiseClone();
			}
			
			EmailTemplateFile_rowdata clone = new EmailTemplateFile_rowdata();
			
			clone.id = this.id;
			clone.fileName = this.fileName;
			clone.createdDate = this.createdDate;
			clone.isDeleted = this.isDeleted;
			clone.serverChangeDate = this.serverChangeDate;
			clone.modSyncState = this.modSyncState;
			clone.displayFilename = this.displayFilename;
			clone.subject = this.subject;
			
			return clone;
		}

		public override bool Equals(object obj)
		{
			if(obj is EmailTemplateFile_rowdata == false)
			{
				return base.Equals(obj);
			}
			
			EmailTemplateFile_rowdata target = (EmailTemplateFile_rowdata)obj;
			
			if(this.id.Equals(target.id) == false)
				return false;
			
			if(String.Equals(this.fileName, target.fileName, StringComparison.Ordinal) == false)
				return false;
			
			// Both set compares the dates; only one set is a mismatch; both empty counts as a
			// match and moves on.
			if (this.createdDate.HasValue && target.createdDate.HasValue)
			{
				if (this.createdDate.Equals(target.createdDate) == false)
				return false;
			}
			else if (this.createdDate.HasValue != target.createdDate.HasValue)
			{
				return false;
			}
			
			if(this.isDeleted.Equals(target.isDeleted) == false)
				return false;
			
			// fileName and displayFilename are compared separately, so rows with the same stored
			// file but different display names are not equal.
			if(String.Equals(this.displayFilename, target.displayFilename, StringComparison.Ordinal) == false)
				return false;
			
			if(String.Equals(this.subject, target.subject, StringComparison.Ordinal) == false)
				return false;
			
			return true;
		}

		public override int GetHashCode()
		{
			int hash = 0;
			
			hash ^= this.id.GetHashCode();
			// Each optional property is XORed in only when present; nulls contribute nothing.
			if(this.fileName != null)
				hash ^= this.fileName.GetHashCode();
			if(this.createdDate.HasValue)
				hash ^= this.createdDate.GetHashCode();
			hash ^= this.isDeleted.GetHashCode();
			if(this.displayFilename != null)
				hash ^= this.displayFilename.GetHashCode();
			if(this.subject != null)
				hash ^= this.subject.GetHashCode();
			
			return hash;
		}
	}
}
