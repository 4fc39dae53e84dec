/*
 * Holds one data archive row: an integer status, a name, an output file path, a background job id
 * string, a creation time, the creating staff user's key, a soft-delete flag and a server change
 * instant. Equals checks every property except serverChangeDate, comparing strings ordinally, and
 * GetHashCode XORs the hashes of that same set of properties, so two equal rows always hash alike.
 * A null string is skipped in the hash, which gives it the same contribution as a property that
 * was left out. Clone offers a memberwise copy or a property-by-property copy made through the
 * parameterless constructor.
 */
using NodaTime;
using System;
using System.Linq;
using System.Text;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	public class DataArchive_rowdata : RowDataBase
	{
		public System.Guid id { get; set; }
		public Int32 status { get; set; }
		public System.String name { get; set; }
		public System.String outputFilePath { get; set; }
		public System.String hangFireJobId { get; set; }
		public System.DateTime createdDateTime { get; set; }
		public System.Guid createdStaffUserFk { get; set; }
		public System.Boolean isDeleted { get; set; }
		public Instant serverChangeDate { get; set; }

		/// <summary>
		/// Starts with a new random id, Instant.MinValue, a zero status and null strings;
		/// createdDateTime stays at DateTime's default until set.
		/// </summary>
		public DataArchive_rowdata() : this(System.Guid.NewGuid(), NodaTime.Instant.MinValue)
		{
			return;
		}

		public DataArchive_rowdata(System.Guid id, NodaTime.Instant serverChangeDate)
		{
			this.id = id;
			this.serverChangeDate = serverChangeDate;
			
			isDeleted = false;
		}

		/// <summary>
		/// name, outputFilePath and hangFireJobId may be null; they then append nothing after the
		/// label.
		/// </summary>
		public override String ToString()
		{
			StringBuilder buffer = new StringBuilder();

			buffer.Append(" id:").Append(this.id.ToString());
			buffer.Append(" status:").Append(this.status.ToString());
			buffer.Append(" name:").Append(this.name == null? null:this.name.ToString());
			buffer.Append(" outputFilePath:").Append(this.outputFilePath == null? null:this.outputFilePath.ToString());
			buffer.Append(" hangFireJobId:").Append(this.hangFireJobId == null? null:this.hangFireJobId.ToString());
			// DateTime.ToString formats with the current culture, so the same row can print
			// differently on machines with different regional settings.
			buffer.Append(" createdDateTime:").Append(this.createdDateTime.ToString());
			buffer.Append(" createdStaffUserFk:").Append(this.createdStaffUserFk.ToString());
			buffer.Append(" isDeleted:").Append(this.isDeleted.ToString());
			buffer.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			
			return buffer.ToString();
		}

		public DataArchive_rowdata Clone(System.Boolean shallow)
		{
			if(shallow)
			{
				return (DataArchive_rowdata)this.MemberwiseClone();
			}
			
			// The strings are immutable, so copying their references gives a clone that cannot be
			// changed through the source's strings.
			DataArchive_rowdata clone = new DataArchive_rowdata();
			
			clone.id = this.id;
			clone.status = this.status;
			clone.name = this.name;
			clone.outputFilePath = this.outputFilePath;
			clone.hangFireJobId = this.hangFireJobId;
			clone.createdDateTime = this.createdDateTime;
			clone.createdStaffUserFk = this.createdStaffUserFk;
			clone.isDeleted = this.isDeleted;
			clone.serverChangeDate = this.serverChangeDate;
			
			return clone;
		}

		/// <summary>
		/// The checks run cheapest-first in property order and return on the first mismatch; adding
		/// a property means adding it both here and in GetHashCode to keep equal rows hashing
		/// alike.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj is DataArchive_rowdata == false)
			{
				return base.Equals(obj);
			}
			
			DataArchive_rowdata target = (DataArchive_rowdata)obj;
			
			if(this.id.Equals(target.id) == false)
				return false;
			
			if(this.status.Equals(target.status) == false)
				return false;
			
			// String.Equals with two nulls returns true, so a pair of unset names counts as a
			// match, while a null against an empty string does not.
			if(String.Equals(this.name, target.name, StringComparison.Ordinal) == false)
				return false;
			
			if(String.Equals(this.outputFilePath, target.outputFilePath, StringComparison.Ordinal) == false)
				return false;
			
			if(String.Equals(this.hangFireJobId, target.hangFireJobId, StringComparison.Ordinal) == false)
				return false;
			
			// DateTime.Equals compares ticks only, so a UTC and a local time with the same ticks
			// count as equal.
			if(this.createdDateTime.Equals(target.createdDateTime) == false)
				return false;
			
			if(this.createdStaffUserFk.Equals(target.createdStaffUserFk) == false)
				return false;
			
			if(this.isDeleted.Equals(target.isDeleted) == false)
				return false;
			
			return true;
		}

		public override int GetHashCode()
		{
			int hash = 0;
			
			// Each hash is XORed in, so two properties whose hashes happen to match cancel each
			// other out; equal rows still always produce equal values.
			hash ^= this.id.GetHashCode();
			hash ^= this.status.GetHashCode();
			if(this.name != null)
				hash ^= this.name.GetHashCode();
			if(this.outputFilePath != null)
				hash ^= this.outputFilePath.GetHashCode();
			if(this.hangFireJobId != null)
				hash ^= this.hangFireJobId.GetHashCode();
			hash ^= this.createdDateTime.GetHashCode();
			hash ^= this.createdStaffUserFk.GetHashCode();
			hash ^= this.isDeleted.GetHashCode();
			
			return hash;
		}
	}
}
