namespace Silhouette.DataAccess.Domain.RowClasses {
    using System;
    using NodaTime;
    using Silhouette.DataAccess;
    using Silhouette.DataAccess.Framework;
    
    
    /// <summary>
    /// A wound assessment. It stores its creation moment as a DateTimeOffset plus a zone id, both
    /// kept in step by the CreationDate setter. Equality ignores the sync fields.
    /// </summary>
    public class WoundState_rowdata : Silhouette.DataAccess.Framework.RowDataBase {
        
        private ZonedDateTime creationDate;

        /// <summary>
        /// Gets or sets the value of the id field.
        /// </summary>
        public System.Guid id
        { get; set; }

        /// <summary>
        /// Setting CreationDate truncates to whole seconds, then writes the derived date and
        /// timeZoneId. For example, 10:15:30.250 becomes 10:15:30 with the same zone.
        /// </summary>
        public ZonedDateTime CreationDate {
            get => this.creationDate;
            set {
                var wound = value;
                {
                    // Truncation is only applied when there is a sub-second part; whole-second
                    // values are stored as given.
                    if (value.NanosecondOfSecond != 0)
                    {
                        wound = DateHelper.TruncateToSeconds(value);
                    }

                    // The truncated value is stored first so that date and timeZoneId are derived
                    // from it, not from the raw input.
                    this.creationDate = wound;
                    // date keeps the offset in force at that instant, and timeZoneId keeps the
                    // zone id. The zone is needed to rebuild the zoned value, for example across
                    // daylight-saving changes.
                    this.date = this.creationDate.ToDateTimeOffset();
                    this.timeZoneId = this.creationDate.Zone.Id;
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of the attributeLookupFk field.
        /// </summary>
        public System.Guid attributeLookupFk
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the woundFk field.
        /// </summary>
        public System.Guid woundFk
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the seriesFk field.
        /// </summary>
        public System.Nullable<System.Guid> seriesFk
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the timeZoneId field.
        /// </summary>
        public string timeZoneId
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the date field.
        /// </summary>
        public System.DateTimeOffset date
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
        /// Gets or sets the value of the lastCentralChangeDate field.
        /// </summary>
        public System.DateTime lastCentralChangeDate
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the assessmentTypeVersionFk field.
        /// </summary>
        public System.Guid assessmentTypeVersionFk
        { get; set; }
        
        /// <summary>
        /// Initializes an instance of WoundState_rowdata class.
        /// </summary>
        public WoundState_rowdata() : 
                this(System.Guid.NewGuid(), 2, NodaTime.Instant.MinValue) {
        }
        
        /// <summary>
        /// Initializes an instance of WoundState_rowdata class.
        /// </summary>
        /// <param name="id">Initial value of the id field.</param>
        /// <param name="modSyncState">Initial value of the modSyncState field.</param>
        /// <param name="serverChangeDate">Initial value of the serverChangeDate field.</param>
        public WoundState_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
            // isDeleted always starts false. The parameterless constructor uses a new Guid, sync
            // state 2 and Instant.MinValue.
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            this.isDeleted = false;
        }
        
        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
            sb.Append(" attributeLookupFk:").Append(this.attributeLookupFk.ToString());
            sb.Append(" woundFk:").Append(this.woundFk.ToString());
            sb.Append(" seriesFk:").Append(this.seriesFk.ToString());
            sb.Append(" timeZoneId:").Append(this.timeZoneId);
            sb.Append(" date:").Append(this.date.ToString());
            sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
            sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            sb.Append(" lastCentralChangeDate:").Append(this.lastCentralChangeDate.ToString());
            sb.Append(" assessmentTypeVersionFk:").Append(this.assessmentTypeVersionFk.ToString());
            return sb.ToString();
        }
        
        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <param name="shallow">Determines if the copy is shallow or deep. Currently, all members are value types. Therefore a deep copy is the same as a shallow copy. However this may change in the future therefore a useful clone function should call this with:
        /// Clone_TableName(false)</param>
        /// <returns>A copy of this WoundState_rowdata instance.</returns>
        public WoundState_rowdata Clone(bool shallow) {
            // MemberwiseClone also copies the private creationDate field together with date and
            // timeZoneId.
            if (shallow) {
                return ((WoundState_rowdata)(this.MemberwiseClone()));
            }
            // This path copies the column properties one by one.
            WoundState_rowdata rowdataclone = new WoundState_rowdata();
            rowdataclone.id = this.id;
            rowdataclone.attributeLookupFk = this.attributeLookupFk;
            rowdataclone.woundFk = this.woundFk;
            rowdataclone.seriesFk = this.seriesFk;
            rowdataclone.timeZoneId = this.timeZoneId;
            rowdataclone.date = this.date;
            rowdataclone.creationDate = this.creationDate;
            rowdataclone.isDeleted = this.isDeleted;
            rowdataclone.modSyncState = this.modSyncState;
            rowdataclone.serverChangeDate = this.serverChangeDate;
            rowdataclone.lastCentralChangeDate = this.lastCentralChangeDate;
            rowdataclone.assessmentTypeVersionFk = this.assessmentTypeVersionFk;
            return rowdataclone;
        }

        /// <summary>
        ///   Check if this object is equal to the given object
        /// </summary>
        public override bool Equals(object obj) {
            // Values of any other type, and null, fall through to base.Equals.
            WoundState_rowdata other = (obj as WoundState_rowdata);
            if (other != null) {
                if (!(this.id.Equals(other.id))) {
                    return false;
                }
                if (!(this.attributeLookupFk.Equals(other.attributeLookupFk))) {
                    return false;
                }
                if (!(this.woundFk.Equals(other.woundFk))) {
                    return false;
                }
                // Two nulls are equal, one null and one value are unequal, and two values must
                // match.
                if ((this.seriesFk.HasValue != other.seriesFk.HasValue) 
                            || ((this.seriesFk.HasValue 
                            && (other.seriesFk.HasValue && (this.seriesFk.Equals(other.seriesFk)) == false)))) {
                    return false;
                }
                if (!(string.Equals(this.timeZoneId, other.timeZoneId, StringComparison.Ordinal))) {
                    return false;
                }
                // DateTimeOffset.Equals compares the instants, so the same moment at different
                // offsets is equal here. The zone difference is still caught by timeZoneId.
                if (!(this.date.Equals(other.date))) {
                    return false;
                }
                if (!(this.isDeleted.Equals(other.isDeleted))) {
                    return false;
                }
                if (!(this.lastCentralChangeDate.Equals(other.lastCentralChangeDate))) {
                    return false;
                }
                if (!(this.assessmentTypeVersionFk.Equals(other.assessmentTypeVersionFk))) {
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
            // The hash XORs exactly the fields Equals compares. Nullable and string fields are
            // skipped when null.
            int hashCode = 0;
            hashCode = (hashCode ^ this.id.GetHashCode());
            hashCode = (hashCode ^ this.attributeLookupFk.GetHashCode());
            hashCode = (hashCode ^ this.woundFk.GetHashCode());
            if ((this.seriesFk != null)) {
                hashCode = (hashCode ^ this.seriesFk.GetHashCode());
            }
            if ((this.timeZoneId != null)) {
                hashCode = (hashCode ^ this.timeZoneId.GetHashCode());
            }
            hashCode = (hashCode ^ this.date.GetHashCode());
            hashCode = (hashCode ^ this.isDeleted.GetHashCode());
            hashCode = (hashCode ^ this.lastCentralChangeDate.GetHashCode());
            hashCode = (hashCode ^ this.assessmentTypeVersionFk.GetHashCode());
            return hashCode;
        }
    }
}
