/*
 * Holds a statistics row with two integer counters, emailsSent and systemEvents, next to an id and
 * a server change instant. Unlike the other rows here it has no soft-delete flag and no sync
 * state. Equals and GetHashCode use the id and both counters and leave serverChangeDate out. Clone
 * returns a memberwise copy or a property copy built through the parameterless constructor.
 */
using NodaTime;
using System;
using System.Linq;
using System.Text;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	public class EmailStatistics_rowdata : RowDataBase
	{
		public System.Guid id { get; set; }
		public System.Int32 emailsSent { get; set; }
		public System.Int32 systemEvents { get; set; }
		public Instant serverChangeDate { get; set; }

		public EmailStatistics_rowdata() : this(System.Guid.NewGuid(), NodaTime.Instant.MinValue)
		{
			return;
		}

		/// <summary>
		/// Only id and the change instant are set; both counters start at 0.
		/// </summary>
		public EmailStatistics_rowdata(System.Guid id, NodaTime.Instant serverChangeDate)
		{
			this.id = id;
			this.serverChangeDate = serverChangeDate;
			
		}

		public override String ToString()
		{
			StringBuilder buffer = new StringBuilder();

			buffer.Append(" id:").Append(this.id.ToString());
			buffer.Append(" emailsSent:").Append(this.emailsSent.ToString());
			buffer.Append(" systemEvents:").Append(this.systemEvents.ToString());
			buffer.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			
			return buffer.ToString();
		}

		public EmailStatistics_rowdata Clone(System.Boolean shallow)
		{
			if(shallow)
			{
				return (EmailStatistics_rowdata)this.MemberwiseClone();
			}
			
			EmailStatistics_rowdata clone = new EmailStatistics_rowdata();
			
			clone.id = this.id;
			clone.emailsSent = this.emailsSent;
			clone.systemEvents = this.systemEvents;
			clone.serverChangeDate = this.serverChangeDate;
			
			return clone;
		}

		public override bool Equals(object obj)
		{
			if(obj is EmailStatistics_rowdata == false)
			{
				return base.Equals(obj);
			}
			
			EmailStatistics_rowdata target = (EmailStatistics_rowdata)obj;
			
			if(this.id.Equals(target.id) == false)
				return false;
			
			// The counters are compared as plain integers, so a row with counts 3 and 5 differs
			// from one with 5 and 3, though both give the same XOR hash.
			if(this.emailsSent.Equals(target.emailsSent) == false)
				return false;
			
			if(this.systemEvents.Equals(target.systemEvents) == false)
				return false;
			
			return true;
		}

		public override int GetHashCode()
		{
			int hash = 0;
			
			hash ^= this.id.GetHashCode();
			hash ^= this.emailsSent.GetHashCode();
			hash ^= this.systemEvents.GetHashCode();
			
			return hash;
		}
	}
}
