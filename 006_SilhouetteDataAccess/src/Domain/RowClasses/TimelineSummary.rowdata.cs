/*
 * Maps one timeline summary row: two foreign-key Guids, a label, an orderIndex, and soft-delete
 * and sync fields. The parameterless constructor passes a new Guid, ModSyncState.New and
 * Instant.MinValue to the full constructor, which also clears isDeleted. Equals and GetHashCode
 * use id, both keys, label, orderIndex and isDeleted, so changes to modSyncState or
 * serverChangeDate alone do not make two rows unequal.
 */
namespace Silhouette.DataAccess.Domain.RowClasses
{
    using System;
    using System.Text;
    using Framework;
    using NodaTime;
    using Silhouette.DataAccess.Domain.Common;

    [BelongsToDatabase("Silhouette.Domain")]
    public partial class TimelineSummary_rowdata : RowDataBase
    {
        /// <summary>col:id</summary>
		[CurrentNullValue]
		public Guid id { get; set; }

		/// <summary>col:assessmentTypeVersionFk</summary>
		[CurrentNullValue]
		public Guid assessmentTypeVersionFk { get; set; }

		/// <summary>col:attributeTypeFk</summary>
		[CurrentNullValue]
		public Guid attributeTypeFk { get; set; }

		/// <summary>col:label</summary>
		[CurrentNullValue]
		public String label { get; set; }

		/// <summary>col:orderIndex</summary>
		[CurrentNullValue]
		public Int32 orderIndex { get; set; }

		/// <summary>col:isDeleted</summary>
		[CurrentNullValue]
		public Boolean isDeleted { get; set; }

		/// <summary>col:modSyncState</summary>
		[CurrentNullValue]
		public Int32 modSyncState { get; set; }

		/// <summary>col:serverChangeDate</summary>
		[CurrentNullValue]
		[AsName("ServerChangeDate")]
		public NodaTime.Instant serverChangeDate { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="TimelineSummary_rowdata"/> class.
		/// </summary>
		public TimelineSummary_rowdata()
			: this(Guid.NewGuid(), (Int32)ModSyncState.New, NodaTime.Instant.MinValue)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TimelineSummary_rowdata"/> class.
		/// </summary>
		/// <param name="id">A Guid value.</param>
		public TimelineSummary_rowdata(Guid id, Int32 modSyncState, NodaTime.Instant serverChangeDate)
		{
			// Both foreign keys start as Guid.Empty and label as null; callers must assign them
			// after construction.
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;

			// A new summary always starts not deleted.
			this.isDeleted = false;
		}

        /// <summary>
        /// Writes each property as a space-led label:value pair in declaration order; Guids use
        /// their default hyphenated format.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
			sb.Append(" assessmentTypeVersionFk:").Append(this.assessmentTypeVersionFk.ToString());
			sb.Append(" attributeTypeFk:").Append(this.attributeTypeFk.ToString());
			// label may be null; Append writes nothing for a null label.
			sb.Append(" label:").Append(this.label);
			sb.Append(" orderIndex:").Append(this.orderIndex.ToString());
			sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
			sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            return sb.ToString();
        }

		/// <summary>
		/// Shallow true uses MemberwiseClone. False creates a fresh row with its own generated id
		/// and then assigns this row's id and all other properties over it. The two paths give
		/// copies with the same property values.
		/// </summary>
		public TimelineSummary_rowdata Clone(bool shallow)
		{
			if (shallow)
			{
				return (TimelineSummary_rowdata)base.MemberwiseClone();
			}
                
			TimelineSummary_rowdata data = new TimelineSummary_rowdata();
			data.id = this.id;
			data.assessmentTypeVersionFk = this.assessmentTypeVersionFk;
			data.attributeTypeFk = this.attributeTypeFk;
			data.label = this.label;
			data.orderIndex = this.orderIndex;
			data.isDeleted = this.isDeleted;
			data.modSyncState = this.modSyncState;
			data.serverChangeDate = this.serverChangeDate;

			return data;
		}

		public override bool Equals(object obj)
        {
            // Returns false on the first field that differs. label is compared ordinally, so a
            // case change alone makes rows unequal, and two null labels are equal.
            TimelineSummary_rowdata tmp = obj as TimelineSummary_rowdata;
            if (tmp != null)
            {
				if (!this.id.Equals(tmp.id)) return false;
				if (!this.assessmentTypeVersionFk.Equals(tmp.assessmentTypeVersionFk)) return false;
				if (!this.attributeTypeFk.Equals(tmp.attributeTypeFk)) return false;
				if (!String.Equals(this.label, tmp.label, StringComparison.Ordinal)) return false;
				if (!this.orderIndex.Equals(tmp.orderIndex)) return false;
				if (!this.isDeleted.Equals(tmp.isDeleted)) return false;
                
                return true;
            }
            else
            {
                // Null or any other type is passed to the base Equals.
                return base.Equals(obj);
            }
        }
        
        public override int GetHashCode()
        {
            // XOR of the hashes of the fields Equals compares, with a null label skipped. When
            // both foreign keys hold the same Guid, their hashes cancel, which changes no equality
            // result.
            int result = 0;
            
			result ^= this.id.GetHashCode();
			result ^= this.assessmentTypeVersionFk.GetHashCode();
			result ^= this.attributeTypeFk.GetHashCode();
			if (this.label != null) result ^= this.label.GetHashCode();
			result ^= this.orderIndex.GetHashCode();
			result ^= this.isDeleted.GetHashCode();
                
            return result;
        }
    }
}
