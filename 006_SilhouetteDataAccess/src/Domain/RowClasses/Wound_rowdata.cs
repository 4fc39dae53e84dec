namespace Silhouette.DataAccess.Domain.RowClasses {
    using System;
    using NodaTime;
    using Silhouette.DataAccess;
    using Silhouette.DataAccess.Framework;
    
    
    /// <summary>
    /// A wound belonging to a patient. Its baseline moment is kept both as a ZonedDateTime and as
    /// baselineDate plus baselineTimeZoneId. Equality ignores modSyncState and serverChangeDate.
    /// </summary>
    public class Wound_rowdata : Silhouette.DataAccess.Framework.RowDataBase {

        private ZonedDateTime baselineDateWithTimezone;
        
        /// <summary>
        /// Gets or sets the value of the id field.
        /// </summary>
        public System.Guid id
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the patientFk field.
        /// </summary>
        public System.Guid patientFk
        { get; set; }

        /// <summary>
        /// The setter truncates to whole seconds and then derives baselineDate and
        /// baselineTimeZoneId. For example, 08:00:05.9 is stored as 08:00:05.
        /// </summary>
        public ZonedDateTime BaselineDate
        {
            get => this.baselineDateWithTimezone;
            set
            {
                var wound = value;
                {
                    // Values already on a whole second are kept unchanged.
                    if (value.NanosecondOfSecond != 0)
                    {
                        wound = DateHelper.TruncateToSeconds(value);
                    }

                    // The zoned value is stored before the two columns so they are computed from
                    // the truncated value.
                    this.baselineDateWithTimezone = wound;
                    this.baselineDate = this.baselineDateWithTimezone.ToDateTimeOffset();
                    this.baselineTimeZoneId = this.baselineDateWithTimezone.Zone.Id;
                }
            }
        }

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
        /// Gets or sets the value of the anatomyFk field.
        /// </summary>
        public System.Guid anatomyFk
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the auxText field.
        /// </summary>
        public string auxText
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the woundIndex field.
        /// </summary>
        public System.Nullable<int> woundIndex
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the lastCentralChangeDate field.
        /// </summary>
        public System.DateTime lastCentralChangeDate
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the baselineDate field.
        /// </summary>
        public System.DateTimeOffset baselineDate
        { get; set; }
        
        /// <summary>
        /// Gets or sets the value of the baselineTimeZoneId field.
        /// </summary>
        public string baselineTimeZoneId
        { get; set; }
        
        /// <summary>
        /// Initializes an instance of Wound_rowdata class.
        /// </summary>
        public Wound_rowdata() : 
                this(System.Guid.NewGuid(), 2, NodaTime.Instant.MinValue) {
        }
        
        /// <summary>
        /// Initializes an instance of Wound_rowdata class.
        /// </summary>
        /// <param name="id">Initial value of the id field.</param>
        /// <param name="modSyncState">Initial value of the modSyncState field.</param>
        /// <param name="serverChangeDate">Initial value of the serverChangeDate field.</param>
        public Wound_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
            // Rows always start not deleted. The default constructor supplies a new Guid, sync
            // state 2 and Instant.MinValue.
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
            this.isDeleted = false;
        }
        
        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(" id:").Append(this.id.ToString());
            sb.Append(" patientFk:").Append(this.patientFk.ToString());
            sb.Append(" modSyncState:").Append(this.modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
            sb.Append(" isDeleted:").Append(this.isDeleted.ToString());
            sb.Append(" anatomyFk:").Append(this.anatomyFk.ToString());
            sb.Append(" auxText:").Append(this.auxText);
            sb.Append(" woundIndex:").Append(this.woundIndex.ToString());
            sb.Append(" lastCentralChangeDate:").Append(this.lastCentralChangeDate.ToString());
            sb.Append(" baselineDate:").Append(this.baselineDate.ToString());
            sb.Append(" baselineTimeZoneId:").Append(this.baselineTimeZoneId);
            return sb.ToString();
        }
        
        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <param name="shallow">Determines if the copy is shallow or deep. Currently, all members are value types. Therefore a deep copy is the same as a shallow copy. However this may change in the future therefore a useful clone function should call this with:
        /// Clone_TableName(false)</param>
        /// <returns>A copy of this Wound_rowdata instance.</returns>
        public Wound_rowdata Clone(bool shallow) {
            // A shallow clone also carries the private zoned baseline field.
            if (shallow) {
                return ((Wound_rowdata)(this.MemberwiseClone()));
            }
            // The field-by-field copy starts from a default-constructed row and then overwrites
            // its id.
            Wound_rowdata rowdataclone = new Wound_rowdata();
            rowdataclone.id = this.id;
            rowdataclone.patientFk = this.patientFk;
            rowdataclone.modSyncState = this.modSyncState;
            rowdataclone.serverChangeDate = this.serverChangeDate;
            rowdataclone.isDeleted = this.isDeleted;
            rowdataclone.anatomyFk = this.anatomyFk;
            rowdataclone.auxText = this.auxText;
            rowdataclone.woundIndex = this.woundIndex;
            rowdataclone.lastCentralChangeDate = this.lastCentralChangeDate;
            rowdataclone.baselineDate = this.baselineDate;
            rowdataclone.baselineTimeZoneId = this.baselineTimeZoneId;
            rowdataclone.baselineDateWithTimezone = this.baselineDateWithTimezone;
            return rowdataclone;
        }

        /// <summary>
        ///   Check if this object is equal to the given object
        /// </summary>
        public override bool Equals(object obj) {
            // An argument of another type, or null, is decided by base.Equals.
            Wound_rowdata other = (obj as Wound_rowdata);
            if (other != null) {
                if (!(this.id.Equals(other.id))) {
                    return false;
                }
                if (!(this.patientFk.Equals(other.patientFk))) {
                    return false;
                }
                if (!(this.isDeleted.Equals(other.isDeleted))) {
                    return false;
                }
                if (!(this.anatomyFk.Equals(other.anatomyFk))) {
                    return false;
                }
                // auxText is compared ordinally, so case differences count; null equals only null.
                if (!(string.Equals(this.auxText, other.auxText, StringComparison.Ordinal))) {
                    return false;
                }
                // woundIndex matches when both are null or both hold the same number. A null and a
                // 0 are unequal.
                if ((this.woundIndex.HasValue != other.woundIndex.HasValue) 
                            || ((this.woundIndex.HasValue 
                            && (other.woundIndex.HasValue && (this.woundIndex.Equals(other.woundIndex)) == false)))) {
                    return false;
                }
                if (!(this.lastCentralChangeDate.Equals(other.lastCentralChangeDate))) {
                    return false;
                }
                // Offsets are not compared, only instants; the zone is compared separately through
                // baselineTimeZoneId.
                if (!(this.baselineDate.Equals(other.baselineDate))) {
                    return false;
                }
                if (!(string.Equals(this.baselineTimeZoneId, other.baselineTimeZoneId, StringComparison.Ordinal))) {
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
            // The hash mirrors the fields used by Equals, and null reference and nullable fields
            // contribute nothing.
            int hashCode = 0;
            hashCode = (hashCode ^ this.id.GetHashCode());
            hashCode = (hashCode ^ this.patientFk.GetHashCode());
            hashCode = (hashCode ^ this.isDeleted.GetHashCode());
            hashCode = (hashCode ^ this.anatomyFk.GetHashCode());
            if ((this.auxText != null)) {
                hashCode = (hashCode ^ this.auxText.GetHashCode());
            }
            if ((this.woundIndex != null)) {
                hashCode = (hashCode ^ this.woundIndex.GetHashCode());
            }
            hashCode = (hashCode ^ this.lastCentralChangeDate.GetHashCode());
            hashCode = (hashCode ^ this.baselineDate.GetHashCode());
            if ((this.baselineTimeZoneId != null)) {
                hashCode = (hashCode ^ this.baselineTimeZoneId.GetHashCode());
            }
            return hashCode;
        }
    }
}
