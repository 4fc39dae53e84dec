/*
 * Holds one encounter row as plain properties and gives it value behaviour: a text dump, a shallow
 * or property-by-property copy, and equality with a matching hash. The parameterless constructor
 * supplies a fresh Guid, modSyncState 2 and Instant.MinValue. Equals and GetHashCode leave out
 * modSyncState and serverChangeDate, so two rows that differ only in those compare equal and hash
 * alike.
 */
using Silhouette.DataAccess.Framework;
using System;
using NodaTime;
namespace Silhouette.DataAccess.Domain.RowClasses
{
    public class Encounter_rowdata : RowDataBase
    {
        public Guid id { get; set; }
		public Guid patientFk { get; set; }
		public int modSyncState { get; set; }
		public Instant serverChangeDate { get; set; }
		public bool isDeleted { get; set; }
		public Guid assessmentTypeVersionFk { get; set; }
		public string encounterId { get; set; }
		
		/// <summary>
		/// Each default-built row draws its own random id, so two such rows differ in id and
		/// compare unequal.
		/// </summary>
		public Encounter_rowdata() : this(Guid.NewGuid(), 2, Instant.MinValue) {}

		public Encounter_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
		{
            this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
			this.isDeleted = false;
		}
		
		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			sb.Append(" id:").Append(id.ToString());
			sb.Append(" patientFk:").Append(patientFk.ToString());
			sb.Append(" modSyncState:").Append(modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
			sb.Append(" isDeleted:").Append(isDeleted.ToString());
			sb.Append(" assessmentTypeVersionFk:").Append(assessmentTypeVersionFk.ToString());
			sb.Append(" encounterId:").Append(encounterId);
			return sb.ToString();
		}
		
		/// <summary>
		/// The shallow path copies every field, inherited ones included. The other path starts from
		/// the parameterless constructor, overwrites its random id with this row's id, and copies
		/// only the seven listed properties. Strings are shared either way, which does no harm
		/// because they are immutable.
		/// </summary>
		public Encounter_rowdata Clone(bool shallow)
		{
		    if (shallow)
		    {
		        return (Encounter_rowdata) MemberwiseClone();
		    }

			Encounter_rowdata clone = new Encounter_rowdata();
			clone.id = id;
			clone.patientFk = patientFk;
			clone.modSyncState = modSyncState;
			clone.serverChangeDate = serverChangeDate;
			clone.isDeleted = isDeleted;
			clone.assessmentTypeVersionFk = assessmentTypeVersionFk;
			clone.encounterId = encounterId;
			return clone;
		}

		public override bool Equals(object obj)
		{
			var that = obj as Encounter_rowdata;
			// Null, or an object of another type, is handed to the base class's Equals.
			if(that == null) return base.Equals(obj);
			if(!id.Equals(that.id)) return false;
			if(!patientFk.Equals(that.patientFk)) return false;
			if(!isDeleted.Equals(that.isDeleted)) return false;
			if(!assessmentTypeVersionFk.Equals(that.assessmentTypeVersionFk)) return false;
			if(!string.Equals(encounterId, that.encounterId, System.StringComparison.Ordinal)) return false;
			return true;
		}
		
		/// <summary>
		/// XORs the fields Equals checks. A null encounterId adds nothing, which keeps it in step
		/// with Equals treating two nulls as equal. Equal Guids cancel out, so patientFk ==
		/// assessmentTypeVersionFk drops both from the hash.
		/// </summary>
		public override int GetHashCode()
		{
		    var result = 0;
			result = result ^ id.GetHashCode();
			result = result ^ patientFk.GetHashCode();
			result = result ^ isDeleted.GetHashCode();
			result = result ^ assessmentTypeVersionFk.GetHashCode();
			if (encounterId != null)
				result = result ^ encounterId.GetHashCode();
			return result;
		}

    }
}
