namespace Silhouette.DataAccess.Domain.RowClasses {
    using System;
    using Silhouette.DataAccess;
    using Silhouette.DataAccess.Framework;
    
    
    /// <summary>
    /// One attribute value recorded for a wound state (assessment). Equality and hashing ignore the
    /// sync fields modSyncState and serverChangeDate.
    /// </summary>
    public class WoundStateAttribute_rowdata : Silhouette.DataAccess.Framework.RowDataBase {
        
        /// <summary>
        /// Gets or sets the value of the id field.
        /// </summary>
        public System.Guid id
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the isDeleted field.
        /// </summary>
        public bool isDeleted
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
        /// Gets or sets the value of the value field.
        /// </summary>
        public string value
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the attributeTypeFk field.
        /// </summary>
        public System.Guid attributeTypeFk
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the woundStateFk field.
        /// </summary>
        public System.Guid woundStateFk
        { get; set; }
        
        /// <summary>
        /// Initializes an instance of WoundStateAttribute_rowdata class.
        /// </summary>
        public WoundStateAttribute_rowdata() : 
                this(System.Guid.NewGuid(), 2, NodaTime.Instant.MinValue) {
        }
        
        /// <summary>
        /// Initializes an instance of WoundStateAttribute_rowdata class.
        /// </summary>
        /// <param name="id">Initial value of the id field.</param>
        /// <param name="modSyncState">Initial value of the modSyncState field.</param>
        /// <param name="serverChangeDate">Initial value of the serverChangeDate field.</param>
        public WoundStateAttribute_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
            // Shared initialisation. isDeleted always starts false; the default constructor passes
            // a new Guid, sync state 2 and Instant.MinValue.
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            this.isDeleted = false;
        }
        
        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
            sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
            sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            sb.Append(" value:").Append(this.value);
            sb.Append(" attributeTypeFk:").Append(this.attributeTypeFk.ToString());
            sb.Append(" woundStateFk:").Append(this.woundStateFk.ToString());
            return sb.ToString();
        }
        
        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <param name="shallow">Determines if the copy is shallow or deep. Currently, all members are value types. Therefore a deep copy is the same as a shallow copy. However this may change in the future therefore a useful clone function should call this with:
        /// Clone_TableName(false)</param>
        /// <returns>A copy of this WoundStateAttribute_rowdata instance.</returns>
        public WoundStateAttribute_rowdata Clone(bool shallow) {
            // With shallow true, the clone is a field-by-field copy made by the runtime.
            if (shallow) {
                return ((WoundStateAttribute_rowdata)(this.MemberwiseClone()));
            }
            // The explicit copy goes through the parameterless constructor, then restores this
            // row's id and other fields.
            WoundStateAttribute_rowdata rowdataclone = new WoundStateAttribute_rowdata();
            rowdataclone.id = this.id;
            rowdataclone.isDeleted = this.isDeleted;
            rowdataclone.modSyncState = this.modSyncState;
            rowdataclone.serverChangeDate = this.serverChangeDate;
            rowdataclone.value = this.value;
            rowdataclone.attributeTypeFk = this.attributeTypeFk;
            rowdataclone.woundStateFk = this.woundStateFk;
            return rowdataclone;
        }

        /// <summary>
        ///   Check if this object is equal to the given object
        /// </summary>
        public override bool Equals(object obj) {
            // Values of other types or null go to base.Equals.
            WoundStateAttribute_rowdata other = (obj as WoundStateAttribute_rowdata);
            if (other != null) {
                if (!(this.id.Equals(other.id))) {
                    return false;
                }
                if (!(this.isDeleted.Equals(other.isDeleted))) {
                    return false;
                }
                // The comparison is ordinal and treats null as equal to null, but null is not
                // equal to the empty string.
                if (!(string.Equals(this.value, other.value, StringComparison.Ordinal))) {
                    return false;
                }
                if (!(this.attributeTypeFk.Equals(other.attributeTypeFk))) {
                    return false;
                }
                if (!(this.woundStateFk.Equals(other.woundStateFk))) {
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
            // Only the fields that Equals checks are hashed. A null value is skipped, so null
            // hashes like a missing term.
            int hashCode = 0;
            hashCode = (hashCode ^ this.id.GetHashCode());
            hashCode = (hashCode ^ this.isDeleted.GetHashCode());
            if ((this.value != null)) {
                hashCode = (hashCode ^ this.value.GetHashCode());
            }
            hashCode = (hashCode ^ this.attributeTypeFk.GetHashCode());
            hashCode = (hashCode ^ this.woundStateFk.GetHashCode());
            return hashCode;
        }
    }
}
