/*
 * Holds a device row made of an id, a device identifier string, a sync state, a soft-delete flag
 * and a server change instant. Equals uses only id, deviceId and isDeleted, so rows differing in
 * modSyncState or serverChangeDate are still equal, and GetHashCode XORs those same three
 * properties. Clone returns a memberwise copy or one built through the parameterless constructor.
 */
using NodaTime;
using System;
using System.Linq;
using System.Text;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	public class Device_rowdata : RowDataBase
	{
		public System.Guid id { get; set; }
		public System.String deviceId { get; set; }
		public System.Int32 modSyncState { get; set; }
		public Instant serverChangeDate { get; set; }
		public System.Boolean isDeleted { get; set; }

		/// <summary>
		/// A new device row gets a fresh id, modSyncState 2 and Instant.MinValue, with deviceId
		/// null until assigned.
		/// </summary>
		public Device_rowdata() : this(System.Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
		{
			return;
		}

		public Device_rowdata(System.Guid id, System.Int32 modSyncState, NodaTime.Instant serverChangeDate)
		{
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
			
			isDeleted = false;
		}

		/// <summary>
		/// A deviceId that is not set yet appends nothing after its label.
		/// </summary>
		public override String ToString()
		{
			StringBuilder buffer = new StringBuilder();

			buffer.Append(" id:").Append(this.id.ToString());
			buffer.Append(" deviceId:").Append(this.deviceId == null? null:this.deviceId.ToString());
			buffer.Append(" modSyncState:").Append(this.modSyncState.ToString());
			buffer.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			buffer.Append(" isDeleted:").Append(this.isDeleted.ToString());
			
			return buffer.ToString();
		}

		public Device_rowdata Clone(System.Boolean shallow)
		{
			if(shallow)
			{
				return (Device_rowdata)this.MemberwiseClone();
			}
			
			Device_rowdata clone = new Device_rowdata();
			
			clone.id = this.id;
			clone.deviceId = this.deviceId;
			clone.modSyncState = this.modSyncState;
			clone.serverChangeDate = this.serverChangeDate;
			clone.isDeleted = this.isDeleted;
			
			return clone;
		}

		public override bool Equals(object obj)
		{
			if(obj is Device_rowdata == false)
			{
				return base.Equals(obj);
			}
			
			Device_rowdata target = (Device_rowdata)obj;
			
			if(this.id.Equals(target.id) == false)
				return false;
			
			// Ordinal comparison is case-sensitive and culture-free, so identifiers differing only
			// in letter case are different devices here.
			if(String.Equals(this.deviceId, target.deviceId, StringComparison.Ordinal) == false)
				return false;
			
			if(this.isDeleted.Equals(target.isDeleted) == false)
				return false;
			
			return true;
		}

		public override int GetHashCode()
		{
			int hash = 0;
			
			// A null deviceId is skipped, so it adds nothing to the hash beyond id and isDeleted.
			hash ^= this.id.GetHashCode();
			if(this.deviceId != null)
				hash ^= this.deviceId.GetHashCode();
			hash ^= this.isDeleted.GetHashCode();
			
			return hash;
		}
	}
}
