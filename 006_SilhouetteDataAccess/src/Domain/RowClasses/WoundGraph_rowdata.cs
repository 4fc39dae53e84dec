namespace Silhouette.DataAccess.Domain.RowClasses {
    using System;
    using Silhouette.DataAccess;
    using Silhouette.DataAccess.Framework;
    
    
    /// <summary>
    /// Display settings for one wound graph: its name, its position and which measurement series
    /// are visible. Equality and hashing ignore modSyncState and serverChangeDate.
    /// </summary>
    public class WoundGraph_rowdata : Silhouette.DataAccess.Framework.RowDataBase {
        
        /// <summary>
        /// Gets or sets the value of the id field.
        /// </summary>
        public System.Guid id
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the name field.
        /// </summary>
        public string name
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the orderIndex field.
        /// </summary>
        public int orderIndex
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the isAreaVisible field.
        /// </summary>
        public bool isAreaVisible
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the isMeanDepthVisible field.
        /// </summary>
        public bool isMeanDepthVisible
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the isMaxDepthVisible field.
        /// </summary>
        public bool isMaxDepthVisible
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the isVolumeVisible field.
        /// </summary>
        public bool isVolumeVisible
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the isPerimeterVisible field.
        /// </summary>
        public bool isPerimeterVisible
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
        /// Gets or sets the value of the isAreaReductionVisible field.
        /// </summary>
        public bool isAreaReductionVisible
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the attributeTypeKey field.
        /// </summary>
        public System.Guid attributeTypeKey
        { get; set; }
        
        /// <summary>
        /// Initializes an instance of WoundGraph_rowdata class.
        /// </summary>
        public WoundGraph_rowdata() : 
                this(System.Guid.NewGuid(), 2, NodaTime.Instant.MinValue) {
        }
        
        /// <summary>
        /// Initializes an instance of WoundGraph_rowdata class.
        /// </summary>
        /// <param name="id">Initial value of the id field.</param>
        /// <param name="modSyncState">Initial value of the modSyncState field.</param>
        /// <param name="serverChangeDate">Initial value of the serverChangeDate field.</param>
        public WoundGraph_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
            // Every row starts with isDeleted false. The parameterless constructor uses a new
            // Guid, sync state 2 and Instant.MinValue.
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            this.isDeleted = false;
        }
        
        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
            sb.Append(" name:").Append(this.name);
            sb.Append(" orderIndex:").Append(this.orderIndex.ToString());
            sb.Append(" isAreaVisible:").Append(this.isAreaVisible.ToString());
            sb.Append(" isMeanDepthVisible:").Append(this.isMeanDepthVisible.ToString());
            sb.Append(" isMaxDepthVisible:").Append(this.isMaxDepthVisible.ToString());
            sb.Append(" isVolumeVisible:").Append(this.isVolumeVisible.ToString());
            sb.Append(" isPerimeterVisible:").Append(this.isPerimeterVisible.ToString());
            sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
            sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            sb.Append(" isAreaReductionVisible:").Append(this.isAreaReductionVisible.ToString());
            sb.Append(" attributeTypeKey:").Append(this.attributeTypeKey.ToString());
            return sb.ToString();
        }
        
        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <param name="shallow">Determines if the copy is shallow or deep. Currently, all members are value types. Therefore a deep copy is the same as a shallow copy. However this may change in the future therefore a useful clone function should call this with:
        /// Clone_TableName(false)</param>
        /// <returns>A copy of this WoundGraph_rowdata instance.</returns>
        public WoundGraph_rowdata Clone(bool shallow) {
            if (shallow) {
                // A MemberwiseClone shares the name string reference with the original. Strings
                // are immutable, so this has no visible effect.
                return ((WoundGraph_rowdata)(this.MemberwiseClone()));
            }
            // This copies each column explicitly. The constructor's generated id is overwritten by
            // the original's id.
            WoundGraph_rowdata rowdataclone = new WoundGraph_rowdata();
            rowdataclone.id = this.id;
            rowdataclone.name = this.name;
            rowdataclone.orderIndex = this.orderIndex;
            rowdataclone.isAreaVisible = this.isAreaVisible;
            rowdataclone.isMeanDepthVisible = this.isMeanDepthVisible;
            rowdataclone.isMaxDepthVisible = this.isMaxDepthVisible;
            rowdataclone.isVolumeVisible = this.isVolumeVisible;
            rowdataclone.isPerimeterVisible = this.isPerimeterVisible;
            rowdataclone.isDeleted = this.isDeleted;
            rowdataclone.modSyncState = this.modSyncState;
            rowdataclone.serverChangeDate = this.serverChangeDate;
            rowdataclone.isAreaReductionVisible = this.isAreaReductionVisible;
            rowdataclone.attributeTypeKey = this.attributeTypeKey;
            return rowdataclone;
        }

        /// <summary>
        ///   Check if this object is equal to the given object
        /// </summary>
        public override bool Equals(object obj) {
            // A non-matching type or null goes to base.Equals, which is reference equality unless
            // RowDataBase changes it.
            WoundGraph_rowdata other = (obj as WoundGraph_rowdata);
            if (other != null) {
                if (!(this.id.Equals(other.id))) {
                    return false;
                }
                // Name comparison is ordinal, so differences in case or culture make the rows
                // unequal.
                if (!(string.Equals(this.name, other.name, StringComparison.Ordinal))) {
                    return false;
                }
                // orderIndex takes part in equality, so reordering graphs makes a row differ from
                // its earlier copy.
                if (!(this.orderIndex.Equals(other.orderIndex))) {
                    return false;
                }
                if (!(this.isAreaVisible.Equals(other.isAreaVisible))) {
                    return false;
                }
                if (!(this.isMeanDepthVisible.Equals(other.isMeanDepthVisible))) {
                    return false;
                }
                if (!(this.isMaxDepthVisible.Equals(other.isMaxDepthVisible))) {
                    return false;
                }
                if (!(this.isVolumeVisible.Equals(other.isVolumeVisible))) {
                    return false;
                }
                if (!(this.isPerimeterVisible.Equals(other.isPerimeterVisible))) {
                    return false;
                }
                if (!(this.isDeleted.Equals(other.isDeleted))) {
                    return false;
                }
                if (!(this.isAreaReductionVisible.Equals(other.isAreaReductionVisible))) {
                    return false;
                }
                if (!(this.attributeTypeKey.Equals(other.attributeTypeKey))) {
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
            // XOR of the fields used by Equals keeps hashing consistent with equality. Equal flags
            // cancel out under XOR, so many flag combinations share a hash value.
            int hashCode = 0;
            hashCode = (hashCode ^ this.id.GetHashCode());
            // A null name adds nothing to the hash, which matches string.Equals treating two nulls
            // as equal.
            if ((this.name != null)) {
                hashCode = (hashCode ^ this.name.GetHashCode());
            }
            hashCode = (hashCode ^ this.orderIndex.GetHashCode());
            hashCode = (hashCode ^ this.isAreaVisible.GetHashCode());
            hashCode = (hashCode ^ this.isMeanDepthVisible.GetHashCode());
            hashCode = (hashCode ^ this.isMaxDepthVisible.GetHashCode());
            hashCode = (hashCode ^ this.isVolumeVisible.GetHashCode());
            hashCode = (hashCode ^ this.isPerimeterVisible.GetHashCode());
            hashCode = (hashCode ^ this.isDeleted.GetHashCode());
            hashCode = (hashCode ^ this.isAreaReductionVisible.GetHashCode());
            hashCode = (hashCode ^ this.attributeTypeKey.GetHashCode());
            return hashCode;
        }
    }
}
