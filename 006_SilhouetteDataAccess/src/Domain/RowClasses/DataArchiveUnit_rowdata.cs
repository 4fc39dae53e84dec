/*
 * Holds one row that links a data archive to a unit through two Guid foreign keys, with a
 * soft-delete flag and a server change instant. Rows compare by value: Equals and GetHashCode both
 * use id, the two keys and isDeleted, and leave serverChangeDate out, so rows that differ only in
 * that instant are equal and hash alike. Clone returns either a memberwise copy or a new row built
 * through the parameterless constructor with each property copied across.
 */
using NodaTime;
using System;
using System.Linq;
using System.Text;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	public class DataArchiveUnit_rowdata : RowDataBase
	{
		public System.Guid id { get; set; }
		public System.Guid dataArchiveFk { get; set; }
		public System.Guid unitFk { get; set; }
		public System.Boolean isDeleted { get; set; }
		public Instant serverChangeDate { get; set; }

		/// <summary>
		/// A new row gets a freshly generated id and Instant.MinValue as its change instant; the
		/// foreign keys keep their default until a caller sets them.
		/// </summary>
		public DataArchiveUnit_rowdata() : this(System.Guid.NewGuid(), NodaTime.Instant.MinValue)
		{
			return;
		}

		public DataArchiveUnit_rowdata(System.Guid id, NodaTime.Instant serverChangeDate)
		{
			this.id = id;
			this.serverChangeDate = serverChangeDate;
			
			isDeleted = false;
		}

		public override String ToString()
		{
			StringBuilder buffer = new StringBuilder();

			buffer.Append(" id:").Append(this.id.ToString());
			buffer.Append(" dataArchiveFk:").Append(this.dataArchiveFk.ToString());
			buffer.Append(" unitFk:").Append(this.unitFk.ToString());
			buffer.Append(" isDeleted:").Append(this.isDeleted.ToString());
			buffer.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			
			return buffer.ToString();
		}

		public DataArchiveUnit_rowdata Clone(System.Boolean shallow)
		{
			if(shallow)
			{
				return (DataArchiveUnit_rowdata)this.MemberwiseClone();
			}
			
			// This path draws a Guid in the constructor that the next line overwrites, and any
			// RowDataBase state comes from that constructor rather than from this row.
			DataArchiveUnit_rowdata clone = new DataArchiveUnit_rowdata();
			
			clone.id = this.id;
			clone.dataArchiveFk = this.dataArchiveFk;
			clone.unitFk = this.unitFk;
			clone.isDeleted = this.isDeleted;
			clone.serverChangeDate = this.serverChangeDate;
			
			return clone;
		}

		public override bool Equals(object obj)
		{
			// A null obj also fails the type test, so it goes to the base class's Equals.
			if(obj is DataArchiveUnit_rowdata == false)
			{
				return base.Equals(obj);
			}
			
			DataArchiveUnit_rowdata target = (DataArchiveUnit_rowdata)obj;
			
			if(this.id.Equals(target.id) == false)
				return false;
			
			if(this.dataArchiveFk.Equals(target.dataArchiveFk) == false)
				return false;
			
			if(this.unitFk.Equals(target.unitFk) == false)
				return false;
			
			if(this.isDeleted.Equals(target.isDeleted) == false)
				return false;
			
			return true;
		}

		public override int GetHashCode()
		{
			int hash = 0;
			
			// XOR ignores order, so swapping the values of dataArchiveFk and unitFk leaves the
			// hash unchanged while Equals still tells the rows apart.
			hash ^= this.id.GetHashCode();
			hash ^= this.dataArchiveFk.GetHashCode();
			hash ^= this.unitFk.GetHashCode();
			hash ^= this.isDeleted.GetHashCode();
			
			return hash;
		}
	}
}
