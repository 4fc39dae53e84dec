/*
 * Holds a user's default unit filter row: the owning user's key, a units string, a shortlist
 * switch, an optional date of birth, a sync state, a soft-delete flag and a server change instant.
 * Equality uses id, userFk, units, isDeleted, ApplyShortlistFilter and dateOfBirth, leaving out
 * both serverChangeDate and modSyncState, and GetHashCode mixes exactly those same properties.
 * Null strings and an empty dateOfBirth add nothing to the hash. Clone returns either a memberwise
 * copy or a copy built through the parameterless constructor.
 */
using NodaTime;
using System;
using System.Linq;
using System.Text;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
	public class DefaultUnitFilter_rowdata : RowDataBase
	{
		public System.Guid id { get; set; }
		public System.Guid userFk { get; set; }
		public System.String units { get; set; }
		public Instant serverChangeDate { get; set; }
		public Int32 modSyncState { get; set; }
		public System.Boolean isDeleted { get; set; }
		public System.Boolean ApplyShortlistFilter { get; set; }
		public Nullable<System.DateTime> dateOfBirth { get; set; }

		/// <summary>
		/// The parameterless form passes 2 as modSyncState along with a fresh id and
		/// Instant.MinValue; callers that load an existing row use the three-argument form instead.
		/// </summary>
		public DefaultUnitFilter_rowdata() : this(System.Guid.NewGuid(), 2, NodaTime.Instant.MinValue)
		{
			return;
		}

		public DefaultUnitFilter_rowdata(System.Guid id, System.Int32 modSyncState, NodaTime.Instant serverChangeDate)
		{
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
			
			isDeleted = false;
		}

		/// <summary>
		/// A null units or dateOfBirth appends nothing after its label.
		/// </summary>
		public override String ToString()
		{
			StringBuilder buffer = new StringBuilder();

			buffer.Append(" id:").Append(this.id.ToString());
			buffer.Append(" userFk:").Append(this.userFk.ToString());
			buffer.Append(" units:").Append(this.units == null? null:this.units.ToString());
			buffer.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			buffer.Append(" modSyncState:").Append(this.modSyncState.ToString());
			buffer.Append(" isDeleted:").Append(this.isDeleted.ToString());
			buffer.Append(" ApplyShortlistFilter:").Append(this.ApplyShortlistFilter.ToString());
			// A set dateOfBirth prints through DateTime.ToString in the current culture and
			// includes the time of day.
			buffer.Append(" dateOfBirth:").Append(this.dateOfBirth == null? null:this.dateOfBirth.ToString());
			
			return buffer.ToString();
		}

		public DefaultUnitFilter_rowdata Clone(System.Boolean shallow)
		{
			if(shallow)
			{
				return (DefaultUnitFilter_rowdata)this.MemberwiseClone();
			}
			
			// The constructor's modSyncState of 2 and its new id are overwritten below by the
			// source's values.
			DefaultUnitFilter_rowdata clone = new DefaultUnitFilter_rowdata();
			
			clone.id = this.id;
			clone.userFk = this.userFk;
			clone.units = this.units;
			clone.serverChangeDate = this.serverChangeDate;
			clone.modSyncState = this.modSyncState;
			clone.isDeleted = this.isDeleted;
			clone.ApplyShortlistFilter = this.ApplyShortlistFilter;
			clone.dateOfBirth = this.dateOfBirth;
			
			return clone;
		}

		public override bool Equals(object obj)
		{
			if(obj is DefaultUnitFilter_rowdata == false)
			{
				return base.Equals(obj);
			}
			
			DefaultUnitFilter_rowdata target = (DefaultUnitFilter_rowdata)obj;
			
			if(this.id.Equals(target.id) == false)
				return false;
			
			if(this.userFk.Equals(target.userFk) == false)
				return false;
			
			if(String.Equals(this.units, target.units, StringComparison.Ordinal) == false)
				return false;
			
			if(this.isDeleted.Equals(target.isDeleted) == false)
				return false;
			
			if(this.ApplyShortlistFilter.Equals(target.ApplyShortlistFilter) == false)
				return false;
			
			// Both set compares the dates; exactly one set is a mismatch; both empty falls through
			// as equal, as a Nullable comparison would.
			if (this.dateOfBirth.HasValue && target.dateOfBirth.HasValue)
			{
				if (this.dateOfBirth.Equals(target.dateOfBirth) == false)
				return false;
			}
			else if (this.dateOfBirth.HasValue != target.dateOfBirth.HasValue)
			{
				return false;
			}
			
			return true;
		}

		public override int GetHashCode()
		{
			int hash = 0;
			
			hash ^= this.id.GetHashCode();
			hash ^= this.userFk.GetHashCode();
			if(this.units != null)
				hash ^= this.units.GetHashCode();
			hash ^= this.isDeleted.GetHashCode();
			hash ^= this.ApplyShortlistFilter.GetHashCode();
			// For a set value Nullable.GetHashCode returns the inner DateTime's hash, so a present
			// date mixes in the same bits as the plain value would.
			if(this.dateOfBirth.HasValue)
				hash ^= this.dateOfBirth.GetHashCode();
			
			return hash;
		}
	}
}
