namespace Silhouette.DataAccess.Domain.RowClasses {
    using System;
    using Silhouette.DataAccess;
    using Silhouette.DataAccess.Framework;
    
    
    /// <summary>
    /// One stored value of an attribute type for a series. Equality and hashing cover every field
    /// except modSyncState and serverChangeDate, so two rows that differ only in sync bookkeeping
    /// compare equal.
    /// </summary>
    public class WoundAttribute_rowdata : Silhouette.DataAccess.Framework.RowDataBase {
        
        /// <summary>
        /// Gets or sets the value of the id field.
        /// </summary>
        public System.Guid id
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the attributeTypeFk field.
        /// </summary>
        public System.Guid attributeTypeFk
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the value field.
        /// </summary>
        public string value
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the modSyncState field.
        /// </summary>
        public int modSyncState
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the serverChangeDate field.
        /// </summary>
        public NodaTime.Instant serverChangeDate
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the isDeleted field.
        /// </summary>
        public bool isDeleted
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the seriesFk field.
        /// </summary>
        public System.Guid seriesFk
        { get; set; }
        
        /// <summary>
        /// Initializes an instance of WoundAttribute_rowdata class.
        /// </summary>
        public WoundAttribute_rowdata() : 
                this(System.Guid.NewGuid(), 2, NodaTime.Instant.MinValue) {
        }
        
        /// <summary>
        /// Initializes an instance of WoundAttribute_rowdata class.
        /// </summary>
        /// <param name="id">Initial value of the id field.</param>
        /// <param name="modSyncState">Initial value of the modSyncState field.</param>
        /// <param name="serverChangeDate">Initial value of the serverChangeDate field.</param>
        public WoundAttribute_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
            // Both constructors pass through here, so every new row starts with isDeleted false.
            // The parameterless constructor supplies a fresh Guid, sync state 2 and
            // Instant.MinValue.
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            this.isDeleted = false;
        }
        
        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
            sb.Append(" attributeTypeFk:").Append(this.attributeTypeFk.ToString());
            sb.Append(" value:").Append(this.value);
            sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
            sb.Append(" seriesFk:").Append(this.seriesFk.ToString());
            return sb.ToString();
        }
        
        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <param name="shallow">Determines if the copy is shallow or deep. Currently, all members are value types. Therefore a deep copy is the same as a shallow copy. However this may change in the future therefore a useful clone function should call this with:
        /// Clone_TableName(false)</param>
        /// <returns>A copy of this WoundAttribute_rowdata instance.</returns>
        public WoundAttribute_rowdata Clone(bool shallow) {
            // With shallow true, MemberwiseClone copies every field as it stands, including
            // references.
            if (shallow) {
                return ((WoundAttribute_rowdata)(this.MemberwiseClone()));
            }
            // The deep path builds the copy through the parameterless constructor and then
            // overwrites each field, so the fresh Guid it generates is replaced by this row's id.
            WoundAttribute_rowdata rowdataclone = new WoundAttribute_rowdata();
            rowdataclone.id = this.id;
            rowdataclone.attributeTypeFk = this.attributeTypeFk;
            rowdataclone.value = this.value;
            rowdataclone.modSyncState = this.modSyncState;
            rowdataclone.serverChangeDate = this.serverChangeDate;
            rowdataclone.isDeleted = this.isDeleted;
            rowdataclone.seriesFk = this.seriesFk;
            return rowdataclone;
        }

        /// <summary>
        ///   Check if this object is equal to the given object
        /// </summary>
        public override bool Equals(object obj) {
            // The as-cast returns null for any other type and for null, so those cases fall
            // through to base.Equals.
            WoundAttribute_rowdata other = (obj as WoundAttribute_rowdata);
            if (other != null) {
                if (!(this.id.Equals(other.id))) {
                    return false;
                }
                if (!(this.attributeTypeFk.Equals(other.attributeTypeFk))) {
                    return false;
                }
                // Ordinal comparison is case- and culture-sensitive, so "Red" and "red" are
                // different values. Two null values compare equal.
                if (!(string.Equals(this.value, other.value, StringComparison.Ordinal))) {
                    return false;
                }
                if (!(this.isDeleted.Equals(other.isDeleted))) {
                    return false;
                }
                if (!(this.seriesFk.Equals(other.seriesFk))) {
                    return false;
                }
                return true;
            }
            else {
                return base.Equals(obj);
            }
        }
        
        /// <summary>
        ///   Get the hash code for this item
        /// </summary>
        public override int GetHashCode() {
            // The hash XORs the same fields that Equals compares, so equal rows always hash alike.
            // A null value is skipped rather than hashed.
            int hashCode = 0;
            hashCode = (hashCode ^ this.id.GetHashCode());
            hashCode = (hashCode ^ this.attributeTypeFk.GetHashCode());
            if ((this.value != null)) {
                hashCode = (hashCode ^ this.value.GetHashCode());
            }
            hashCode = (hashCode ^ this.isDeleted.GetHashCode());
            hashCode = (hashCode ^ this.seriesFk.GetHashCode());
            return hashCode;
        }
    }
}
