/*
 * Holds one encounter-attribute record's columns as mutable properties. It also provides a
 * constructor that assigns a new random id, a field-copying Clone, and an Equals/GetHashCode pair
 * over the identifying and editable fields. The domain object uses Clone(false) for its change
 * snapshot and Equals for dirty checks, so fields left out of Equals never make an object dirty.
 */
using Silhouette.DataAccess.Framework;
using System;
using NodaTime;
namespace Silhouette.DataAccess.Domain.RowClasses
{
    public partial class EncounterAttribute_rowdata : RowDataBase
    {
        public Guid id { get; set; }
		public Guid encounterFk { get; set; }
		public Guid attributeTypeFk { get; set; }
		public string value { get; set; }
		public int modSyncState { get; set; }
		public Instant serverChangeDate { get; set; }
		public bool isDeleted { get; set; }
		
		/// <summary>
		/// Defaults: a new random id, modSyncState 2 and serverChangeDate Instant.MinValue.
		/// </summary>
		public EncounterAttribute_rowdata() : this(Guid.NewGuid(), 2, Instant.MinValue) {}

		public EncounterAttribute_rowdata(Guid id, int modSyncState, Instant serverChangeDate)
		{
            this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
			this.isDeleted = false;
		}
		
		/// <summary>
		/// Each field is written with a leading space, for example " id:… encounterFk:…", and a
		/// null value appends nothing after "value:".
		/// </summary>
		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			sb.Append(" id:").Append(id.ToString());
			sb.Append(" encounterFk:").Append(encounterFk.ToString());
			sb.Append(" attributeTypeFk:").Append(attributeTypeFk.ToString());
			sb.Append(" value:").Append(value);
			sb.Append(" modSyncState:").Append(modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
			sb.Append(" isDeleted:").Append(isDeleted.ToString());
			return sb.ToString();
		}
		
		/// <summary>
		/// The shallow path copies every field, including any RowDataBase state, via
		/// MemberwiseClone. The other path builds a row through the default constructor, which
		/// draws a throwaway Guid, and then overwrites only the seven fields declared here.
		/// </summary>
		public EncounterAttribute_rowdata Clone(bool shallow)
		{
		    if (shallow)
		    {
		        return (EncounterAttribute_rowdata) MemberwiseClone();
		    }

			EncounterAttribute_rowdata clone = new EncounterAttribute_rowdata();
			clone.id = id;
			clone.encounterFk = encounterFk;
			clone.attributeTypeFk = attributeTypeFk;
			clone.value = value;
			clone.modSyncState = modSyncState;
			clone.serverChangeDate = serverChangeDate;
			clone.isDeleted = isDeleted;
			return clone;
		}

		public override bool Equals(object obj)
		{
			var that = obj as EncounterAttribute_rowdata;
			// An argument that is not this row type, including null, is handed to the base class's
			// Equals.
			if(that == null) return base.Equals(obj);
			if(!id.Equals(that.id)) return false;
			if(!encounterFk.Equals(that.encounterFk)) return false;
			if(!attributeTypeFk.Equals(that.attributeTypeFk)) return false;
			// Values are compared ordinally, so "A" and "a" differ; modSyncState and
			// serverChangeDate are not compared.
			if(!string.Equals(value, that.value, System.StringComparison.Ordinal)) return false;
			if(!isDeleted.Equals(that.isDeleted)) return false;
			return true;
		}
		
		/// <summary>
		/// The hash XORs the same five fields that Equals compares, so equal rows hash equally; a
		/// null value contributes nothing.
		/// </summary>
		public override int GetHashCode()
		{
		    var result = 0;
			result = result ^ id.GetHashCode();
			result = result ^ encounterFk.GetHashCode();
			result = result ^ attributeTypeFk.GetHashCode();
			if (value != null)
				result = result ^ value.GetHashCode();
			result = result ^ isDeleted.GetHashCode();
			return result;
		}

    }
}
