/*
 * Models one row linking a patient key to a view log key, with an optional device key and
 * soft-delete and sync fields. Construction passes through the three-argument constructor, which
 * sets id and the sync values and marks the row not deleted. Equals and GetHashCode compare id,
 * patientFk, viewLogFk, isDeleted and deviceFk, and ignore modSyncState and serverChangeDate.
 */
namespace Silhouette.DataAccess.Domain.RowClasses
{
    using System;
    using System.Text;
    using Framework;
    using NodaTime;
    using Silhouette.DataAccess.Domain.Common;

    [BelongsToDatabase("Silhouette.Domain")]
    public class ViewLogPatient_rowdata : RowDataBase
    {
        /// <summary>col:id</summary>
		[CurrentNullValue]
		public Guid id { get; set; }

		/// <summary>col:patientFk</summary>
		[CurrentNullValue]
		public Guid patientFk { get; set; }

		/// <summary>col:viewLogFk</summary>
		[CurrentNullValue]
		public Guid viewLogFk { get; set; }

		/// <summary>col:isDeleted</summary>
		[CurrentNullValue]
		public Boolean isDeleted { get; set; }

		/// <summary>col:serverChangeDate</summary>
		[CurrentNullValue]
		[AsName("ServerChangeDate")]
		public NodaTime.Instant serverChangeDate { get; set; }

		/// <summary>col:modSyncState</summary>
		[CurrentNullValue]
		public Int32 modSyncState { get; set; }

		/// <summary>col:deviceFk</summary>
		[CurrentNullValue]
		public Guid? deviceFk { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ViewLogPatient_rowdata"/> class.
		/// </summary>
		public ViewLogPatient_rowdata()
			: this(Guid.NewGuid(), (Int32)ModSyncState.New, NodaTime.Instant.MinValue)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ViewLogPatient_rowdata"/> class.
		/// </summary>
		/// <param name="id">A Guid value.</param>
		public ViewLogPatient_rowdata(Guid id, Int32 modSyncState, NodaTime.Instant serverChangeDate)
		{
			// patientFk and viewLogFk begin as Guid.Empty and deviceFk as null; the caller must
			// fill the keys.
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;

			// Each new link starts not deleted, whichever constructor built it.
			this.isDeleted = false;
		}

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
			sb.Append(" patientFk:").Append(this.patientFk.ToString());
			sb.Append(" viewLogFk:").Append(this.viewLogFk.ToString());
			sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
			sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
			// An unset deviceFk prints as an empty string, since ToString on an empty nullable
			// returns "".
			sb.Append(" deviceFk:").Append(this.deviceFk.ToString());
            return sb.ToString();
        }

		/// <summary>
		/// Shallow true returns MemberwiseClone. False builds a fresh row and copies each property,
		/// overwriting the Guid and sync defaults of the parameterless constructor.
		/// </summary>
		public ViewLogPatient_rowdata Clone(bool shallow)
		{
			if (shallow)
			{
				return (ViewLogPatient_rowdata)base.MemberwiseClone();
			}
                
			ViewLogPatient_rowdata data = new ViewLogPatient_rowdata();
			data.id = this.id;
			data.patientFk = this.patientFk;
			data.viewLogFk = this.viewLogFk;
			data.isDeleted = this.isDeleted;
			data.serverChangeDate = this.serverChangeDate;
			data.modSyncState = this.modSyncState;
			data.deviceFk = this.deviceFk;

			return data;
		}

		public override bool Equals(object obj)
        {
            // Compares the keys and isDeleted in order and stops at the first difference.
            ViewLogPatient_rowdata tmp = obj as ViewLogPatient_rowdata;
            if (tmp != null)
            {
				if (!this.id.Equals(tmp.id)) return false;
				if (!this.patientFk.Equals(tmp.patientFk)) return false;
				if (!this.viewLogFk.Equals(tmp.viewLogFk)) return false;
				if (!this.isDeleted.Equals(tmp.isDeleted)) return false;
				// Two rows without a deviceFk are equal on this field, one with and one without
				// are not, and when both have one the Guid values decide.
				if (this.deviceFk.HasValue != tmp.deviceFk.HasValue || this.deviceFk.HasValue && tmp.deviceFk.HasValue && !this.deviceFk.Equals(tmp.deviceFk)) return false;
                
                return true;
            }
            else
            {
                // A null argument or a different type is passed to the base Equals.
                return base.Equals(obj);
            }
        }
        
        public override int GetHashCode()
        {
            // XORs the hashes of exactly the Equals fields and skips deviceFk when unset. If
            // patientFk and viewLogFk held the same Guid, their hashes would cancel to 0, with no
            // effect on equality.
            int result = 0;
            
			result ^= this.id.GetHashCode();
			result ^= this.patientFk.GetHashCode();
			result ^= this.viewLogFk.GetHashCode();
			result ^= this.isDeleted.GetHashCode();
			if (this.deviceFk.HasValue) result ^= this.deviceFk.GetHashCode();
                
            return result;
        }
    }
}
