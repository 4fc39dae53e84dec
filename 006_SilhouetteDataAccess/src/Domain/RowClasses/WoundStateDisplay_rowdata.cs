namespace Silhouette.DataAccess.Domain.RowClasses {
    using System;
    using Silhouette.DataAccess;
    using Silhouette.DataAccess.Framework;
    
    
    /// <summary>
    /// Marks whether an attribute lookup is active for display. Equality covers id,
    /// attributeLookupFk, isActive and isDeleted only.
    /// </summary>
    public class WoundStateDisplay_rowdata : Silhouette.DataAccess.Framework.RowDataBase {
        
        /// <summary>
        /// Gets or sets the value of the id field.
        /// </summary>
        public System.Guid id
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the attributeLookupFk field.
        /// </summary>
        public System.Guid attributeLookupFk
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the isActive field.
        /// </summary>
        public bool isActive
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
        /// Initializes an instance of WoundStateDisplay_rowdata class.
        /// </summary>
        public WoundStateDisplay_rowdata() : 
                this(System.Guid.NewGuid(), 2, NodaTime.Instant.MinValue) {
        }
        
        /// <summary>
        /// Initializes an instance of WoundStateDisplay_rowdata class.
        /// </summary>
        /// <param name="id">Initial value of the id field.</param>
        /// <param name="modSyncState">Initial value of the modSyncState field.</param>
        /// <param name="serverChangeDate">Initial value of the serverChangeDate field.</param>
        public WoundStateDisplay_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
            // New rows are never created deleted. The default constructor supplies a new Guid,
            // sync state 2 and Instant.MinValue.
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            this.isDeleted = false;
        }
        
        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
            sb.Append(" attributeLookupFk:").Append(this.attributeLookupFk.ToString());
            sb.Append(" isActive:").Append(this.isActive.ToString());
            sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
            sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            return sb.ToString();
        }
        
        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <param name="shallow">Determines if the copy is shallow or deep. Currently, all members are value types. Therefore a deep copy is the same as a shallow copy. However this may change in the future therefore a useful clone function should call this with:
        /// Clone_TableName(false)</param>
        /// <returns>A copy of this WoundStateDisplay_rowdata instance.</returns>
        public WoundStateDisplay_rowdata Clone(bool shallow) {
            // A shallow copy via MemberwiseClone. All fields here are value types, so it is a full
            // copy.
            if (shallow) {
                return ((WoundStateDisplay_rowdata)(this.MemberwiseClone()));
            }
            // This copy is built through the default constructor; its generated id is replaced by
            // this row's id.
            WoundStateDisplay_rowdata rowdataclone = new WoundStateDisplay_rowdata();
            rowdataclone.id = this.id;
            rowdataclone.attributeLookupFk = this.attributeLookupFk;
            rowdataclone.isActive = this.isActive;
            rowdataclone.isDeleted = this.isDeleted;
            rowdataclone.modSyncState = this.modSyncState;
            rowdataclone.serverChangeDate = this.serverChangeDate;
            return rowdataclone;
        }

        /// <summary>
        ///   Check if this object is equal to the given object
        /// </summary>
        public override bool Equals(object obj) {
            // Any argument that is not a WoundStateDisplay_rowdata, including null, is handled by
            // base.Equals.
            WoundStateDisplay_rowdata other = (obj as WoundStateDisplay_rowdata);
            if (other != null) {
                if (!(this.id.Equals(other.id))) {
                    return false;
                }
                if (!(this.attributeLookupFk.Equals(other.attributeLookupFk))) {
                    return false;
                }
                if (!(this.isActive.Equals(other.isActive))) {
                    return false;
                }
                if (!(this.isDeleted.Equals(other.isDeleted))) {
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
            // The hash combines the same four fields Equals compares. Two rows differing only in
            // sync state get the same hash.
            int hashCode = 0;
            hashCode = (hashCode ^ this.id.GetHashCode());
            hashCode = (hashCode ^ this.attributeLookupFk.GetHashCode());
            hashCode = (hashCode ^ this.isActive.GetHashCode());
            hashCode = (hashCode ^ this.isDeleted.GetHashCode());
            return hashCode;
        }
    }
}
