/*
 * Holds one surface model version row as settable properties, each tagged with the column it maps
 * to, and gives that row copy, comparison and text output. Both constructors end in the
 * three-argument one: the parameterless path passes a fresh Guid, ModSyncState.New and
 * Instant.MinValue, and every row then starts not deleted. Equals and GetHashCode read the same
 * fields, which leave out modSyncState and serverChangeDate. So two rows that differ only in those
 * two fields compare equal and hash alike.
 */
namespace Silhouette.DataAccess.Domain.RowClasses
{
    using System;
    using System.Text;
    using Framework;
    using NodaTime;
    using Silhouette.DataAccess.Domain.Common;

    [BelongsToDatabase("Silhouette.Domain")]
    public class SurfaceModelVersion_rowdata : RowDataBase
    {
        /// <summary>col:id</summary>
		[CurrentNullValue]
		public Guid id { get; set; }

		/// <summary>col:description</summary>
		[CurrentNullValue]
		public String description { get; set; }

		/// <summary>col:versionNumber</summary>
		[CurrentNullValue]
		public Int32 versionNumber { get; set; }

		/// <summary>col:processingVersionNumber</summary>
		[CurrentNullValue]
		public Int32 processingVersionNumber { get; set; }

		/// <summary>col:imageCount</summary>
		[CurrentNullValue]
		public Int32 imageCount { get; set; }

		/// <summary>col:modSyncState</summary>
		[CurrentNullValue]
		public Int32 modSyncState { get; set; }

		/// <summary>col:serverChangeDate</summary>
		[CurrentNullValue]
		[AsName("ServerChangeDate")]
		public NodaTime.Instant serverChangeDate { get; set; }

		/// <summary>col:isDeleted</summary>
		[CurrentNullValue]
		public Boolean isDeleted { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="SurfaceModelVersion_rowdata"/> class.
		/// </summary>
		public SurfaceModelVersion_rowdata()
			: this(Guid.NewGuid(), (Int32)ModSyncState.New, NodaTime.Instant.MinValue)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SurfaceModelVersion_rowdata"/> class.
		/// </summary>
		/// <param name="id">A Guid value.</param>
		public SurfaceModelVersion_rowdata(Guid id, Int32 modSyncState, NodaTime.Instant serverChangeDate)
		{
			// Only id and the two sync fields come from the caller; versionNumber,
			// processingVersionNumber and imageCount start at 0 and description at null until set.
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;

			this.isDeleted = false;
		}

        /// <summary>
        /// Builds a chain of label:value pairs, each with a leading space, in property order, for
        /// example " id:… versionNumber:3 … isDeleted:False". Numbers and the boolean use their
        /// default ToString.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
			// A row with no description prints an empty description.
			sb.Append(" description:").Append(this.description);
			sb.Append(" versionNumber:").Append(this.versionNumber.ToString());
			sb.Append(" processingVersionNumber:").Append(this.processingVersionNumber.ToString());
			sb.Append(" imageCount:").Append(this.imageCount.ToString());
			sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
			sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
            return sb.ToString();
        }

		/// <summary>
		/// With shallow true, MemberwiseClone copies every instance field of the object, including
		/// any held by the base class. With false, a new row is built by the parameterless
		/// constructor and only the properties declared here are copied, so the Guid that
		/// constructor generates is overwritten by this row's id. Every property is a value type or
		/// a string, so both paths give the copy the same property values.
		/// </summary>
		public SurfaceModelVersion_rowdata Clone(bool shallow)
		{
			if (shallow)
			{
				return (SurfaceModelVersion_rowdata)base.MemberwiseClone();
			}
                
			SurfaceModelVersion_rowdata data = new SurfaceModelVersion_rowdata();
			data.id = this.id;
			data.description = this.description;
			data.versionNumber = this.versionNumber;
			data.processingVersionNumber = this.processingVersionNumber;
			data.imageCount = this.imageCount;
			data.modSyncState = this.modSyncState;
			data.serverChangeDate = this.serverChangeDate;
			data.isDeleted = this.isDeleted;

			return data;
		}

		public override bool Equals(object obj)
        {
            // The comparison returns false at the first field that differs. description uses
            // ordinal comparison, so "Ab" and "ab" differ; two null descriptions are equal, while
            // null and "" are not.
            SurfaceModelVersion_rowdata tmp = obj as SurfaceModelVersion_rowdata;
            if (tmp != null)
            {
				if (!this.id.Equals(tmp.id)) return false;
				if (!String.Equals(this.description, tmp.description, StringComparison.Ordinal)) return false;
				if (!this.versionNumber.Equals(tmp.versionNumber)) return false;
				if (!this.processingVersionNumber.Equals(tmp.processingVersionNumber)) return false;
				if (!this.imageCount.Equals(tmp.imageCount)) return false;
				if (!this.isDeleted.Equals(tmp.isDeleted)) return false;
                
                return true;
            }
            else
            {
                // Null and objects of any other type are passed to the base Equals.
                return base.Equals(obj);
            }
        }
        
        public override int GetHashCode()
        {
            // XORs the hashes of exactly the fields Equals compares, so equal rows get equal
            // hashes. A null description is skipped rather than dereferenced, which keeps two
            // null-description rows consistent with Equals. Equal parts cancel: an Int32 hashes to
            // its own value, so versionNumber 5 and processingVersionNumber 5 together contribute
            // 5 ^ 5 = 0.
            int result = 0;
            
			result ^= this.id.GetHashCode();
			if (this.description != null) result ^= this.description.GetHashCode();
			result ^= this.versionNumber.GetHashCode();
			result ^= this.processingVersionNumber.GetHashCode();
			result ^= this.imageCount.GetHashCode();
			result ^= this.isDeleted.GetHashCode();
                
            return result;
        }
    }
}
