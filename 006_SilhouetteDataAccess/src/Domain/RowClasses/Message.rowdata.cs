/*
 * Holds one Message row as settable properties, with a text dump, a copy method and value equality
 * over its columns. The parameterless constructor makes a new row with a fresh Guid, the New sync
 * state and Instant.MinValue. The three-argument constructor rebuilds a known row from its stored
 * id, state and change date. Equality and hashing use ten of the twelve properties: modSyncState
 * and serverChangeDate are left out, so two copies of a message that differ only in sync tracking
 * compare equal and hash alike.
 */
#pragma warning disable 1591
namespace Silhouette.DataAccess.Domain.RowClasses {
	using System;
	using System.Text;

	using Silhouette.DataAccess.Framework;

	/// <summary>
	/// Table Wrapper Class For Message
	///</summary>
	public class Message_rowdata : Silhouette.DataAccess.Framework.RowDataBase {
		

		#region Public Accessors

		/// <summary>
		/// Property id:{id}
		/// </summary>
		public System.Guid id { get ; set; }

		/// <summary>
		/// Property messageId:{messageId}
		/// </summary>
		public string messageId { get ; set; }

		/// <summary>
		/// Property patientFk:{patientFk}
		/// </summary>
		public System.Guid patientFk { get ; set; }

		/// <summary>
		/// Property assessmentFk:{assessmentFk}
		/// </summary>
		public System.Guid? assessmentFk { get ; set; }

		/// <summary>
		/// Property creationDate:{creationDate}
		/// </summary>
		public System.DateTime creationDate { get ; set; }

		/// <summary>
		/// Property summary:{summary}
		/// </summary>
		public string summary { get ; set; }

		/// <summary>
		/// Property viewedUserFk:{viewedUserFk}
		/// </summary>
		public System.Guid? viewedUserFk { get ; set; }

		/// <summary>
		/// Property state:{state}
		/// </summary>
		public int state { get ; set; }

		/// <summary>
		/// Property assessmentTypeVersionFk:{assessmentTypeVersionFk}
		/// </summary>
		public System.Guid assessmentTypeVersionFk { get ; set; }

		/// <summary>
		/// Property modSyncState:{modSyncState}
		/// </summary>
		public int modSyncState { get ; set; }

		/// <summary>
		/// Property serverChangeDate:{serverChangeDate}
		/// </summary>
		public NodaTime.Instant serverChangeDate { get ; set; }

		/// <summary>
		/// Property isDeleted:{isDeleted}
		/// </summary>
		public bool isDeleted { get ; set; }

		#endregion //End of Table Properties

		#region Constructors

		/// <summary>
		/// Default constructor generates GUID and marks object as <save>Added</save>.
		/// </summary>
		public Message_rowdata() : this(System.Guid.NewGuid(), (int)ModSyncState.New, NodaTime.Instant.MinValue) { }

		/// <summary>
		/// Constructor sets all GUID Primarykeys and required properties excluding foreign relationships.
		/// </summary>
		public Message_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
			// patientFk, assessmentTypeVersionFk and creationDate are non-nullable but not set
			// here; they keep their type defaults until the caller assigns them.
			this.id = id;
		
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
			this.isDeleted = false;
		}

		#endregion 
		#region Object Overrides

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();

			builder.Append(" id:").Append(this.id.ToString());
			// A null messageId or summary, or an empty assessmentFk or viewedUserFk, adds nothing
			// after its label.
			builder.Append(" messageId:").Append(this.messageId?.ToString());
			builder.Append(" patientFk:").Append(this.patientFk.ToString());
			builder.Append(" assessmentFk:").Append(this.assessmentFk?.ToString());
			// DateTime.ToString without a format uses the current culture, so this text is not
			// stable across machines.
			builder.Append(" creationDate:").Append(this.creationDate.ToString());
			builder.Append(" summary:").Append(this.summary?.ToString());
			builder.Append(" viewedUserFk:").Append(this.viewedUserFk?.ToString());
			builder.Append(" state:").Append(this.state.ToString());
			builder.Append(" assessmentTypeVersionFk:").Append(this.assessmentTypeVersionFk.ToString());
			builder.Append(" modSyncState:").Append(this.modSyncState.ToString());
			builder.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			builder.Append(" isDeleted:").Append(this.isDeleted.ToString());
				return builder.ToString();
		}

		#endregion

		#region IClonable Impl

		/// <summary>
		/// Shallow copies every field, including any held in RowDataBase; the other branch copies
		/// just the twelve properties below. Since those are value types and strings, the values
		/// match either way.
		/// </summary>
		public Message_rowdata Clone(bool shallow)
		{
			if (shallow)
				return (Message_rowdata)MemberwiseClone();
			else 
			{
				// The Guid made by the default constructor is replaced by this.id on the next
				// line.
				Message_rowdata cloned_rowdata = new Message_rowdata();
				cloned_rowdata.id = this.id;
				cloned_rowdata.messageId = this.messageId;
				cloned_rowdata.patientFk = this.patientFk;
				cloned_rowdata.assessmentFk = this.assessmentFk;
				cloned_rowdata.creationDate = this.creationDate;
				cloned_rowdata.summary = this.summary;
				cloned_rowdata.viewedUserFk = this.viewedUserFk;
				cloned_rowdata.state = this.state;
				cloned_rowdata.assessmentTypeVersionFk = this.assessmentTypeVersionFk;
				cloned_rowdata.modSyncState = this.modSyncState;
				cloned_rowdata.serverChangeDate = this.serverChangeDate;
				cloned_rowdata.isDeleted = this.isDeleted;
				return cloned_rowdata;
			}
		}

		#endregion //End IClonable Impl

		#region Equals Overrides

		public override bool Equals(object obj)	
		{
			// Any other type, null included, goes to the base class's Equals.
			if (obj is Message_rowdata rowdata) 
			{
				if (!this.id.Equals(rowdata.id)) return false;
				if (!string.Equals(this.messageId,rowdata.messageId, StringComparison.Ordinal)) return false;
				if (!this.patientFk.Equals(rowdata.patientFk)) return false;
				// Two empty assessmentFk values pass; one empty against one set fails on the
				// HasValue check before any value is compared.
				if (this.assessmentFk.HasValue != rowdata.assessmentFk.HasValue || this.assessmentFk != null && rowdata.assessmentFk != null && !this.assessmentFk.Equals(rowdata.assessmentFk)) return false;
				// DateTime.Equals compares ticks and ignores Kind, so a Utc and a Local value with
				// the same ticks count as equal.
				if (!this.creationDate.Equals(rowdata.creationDate)) return false;
				if (!string.Equals(this.summary,rowdata.summary, StringComparison.Ordinal)) return false;
				if (this.viewedUserFk.HasValue != rowdata.viewedUserFk.HasValue || this.viewedUserFk != null && rowdata.viewedUserFk != null && !this.viewedUserFk.Equals(rowdata.viewedUserFk)) return false;
				if (!this.state.Equals(rowdata.state)) return false;
				if (!this.assessmentTypeVersionFk.Equals(rowdata.assessmentTypeVersionFk)) return false;
				if (!this.isDeleted.Equals(rowdata.isDeleted)) return false;

				// Reaching here means all ten compared properties matched; modSyncState and
				// serverChangeDate were not looked at.
				return true;
			} 
			return base.Equals(obj);
		}

		/// <summary>
		/// Hashcode overload using XOR of property instances.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{	
			// XOR of the hashes of the properties compared in Equals, so equal rows hash alike;
			// null strings and empty Guids? are skipped.
			int hash = 0;
			hash ^= this.id.GetHashCode();
			if(this.messageId != null) hash ^= this.messageId.GetHashCode();
			hash ^= this.patientFk.GetHashCode();
			if(this.assessmentFk != null) hash ^= this.assessmentFk.GetHashCode();
			// The hash of creationDate changes when the row's date is edited, so a stored row
			// should not be edited while it is a dictionary key.
			hash ^= this.creationDate.GetHashCode();
			if(this.summary != null) hash ^= this.summary.GetHashCode();
			if(this.viewedUserFk != null) hash ^= this.viewedUserFk.GetHashCode();
			hash ^= this.state.GetHashCode();
			hash ^= this.assessmentTypeVersionFk.GetHashCode();
			hash ^= this.isDeleted.GetHashCode();
			return hash;
		}
		#endregion
	}	
} //End of namepace Silhouette.DataAccess.Domain.RowClasses

#pragma warning restore 1591
