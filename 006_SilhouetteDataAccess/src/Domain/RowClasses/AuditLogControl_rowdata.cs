/*
 * Holds one audit-log control row as plain settable properties: a key, four text fields naming an
 * object type and property and a display type and property, plus sync bookkeeping. Equality,
 * hashing, text output and copying are built on top of these properties. The parameterless
 * constructor passes a fresh Guid, the New sync state and the earliest Instant to the
 * three-argument one. Equals and GetHashCode read the key and the four strings only, so rows that
 * differ in modSyncState or serverChangeDate compare equal.
 */
using System;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
    /// <summary>
    /// A generic, modifications view object
    /// </summary>
    public class AuditLogControl_rowdata : RowDataBase
    {
        #region Public Properties

        /// <summary>
        /// id
        /// </summary>
        public System.Guid id { get; set; }
        /// <summary>
        /// objectType
        /// </summary>
        public string objectType { get; set; }
        /// <summary>
        /// objectProperty
        /// </summary>
        public string objectProperty { get; set; }
        /// <summary>
        /// displayType
        /// </summary>
        public string displayType { get; set; }
        /// <summary>
        /// displayProperty
        /// </summary>
        public string displayProperty { get; set; }
        /// <summary>
        /// modSyncState
        /// </summary>
        public int modSyncState { get; set; }
        /// <summary>
        /// serverChangeDate
        /// </summary>
        public Instant serverChangeDate { get; set; }


        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Object"/> class.
        /// </summary>
        public AuditLogControl_rowdata() : this(Guid.NewGuid(), (int)ModSyncState.New, Instant.MinValue) { }

        /// <summary>
        /// Constructor
        /// </summary>
        public AuditLogControl_rowdata(System.Guid id, int modSyncState, Instant serverChangeDate)
        {
            // The four string properties stay null until they are assigned.
            this.id = id;
            this.modSyncState = modSyncState;
            this.serverChangeDate = serverChangeDate;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// ToString Override.
        /// </summary>
        /// <returns>string.</returns>
        public override string ToString()
        {
            // The strings are appended directly; a null one appends nothing, so it shows as, for
            // example, " displayType:" with no value.
            var sb = new System.Text.StringBuilder();
            sb.Append(" id:").Append(id.ToString());
            sb.Append(" objectType:").Append(objectType);
            sb.Append(" objectProperty:").Append(objectProperty);
            sb.Append(" displayType:").Append(displayType);
            sb.Append(" displayProperty:").Append(displayProperty);
            sb.Append(" modSyncState:").Append(modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
            return sb.ToString();
        }

        #region Clone

        /// <summary>
        ///  Clone (deep or shallow option) (shallow by default).
        /// </summary>
        /// <param name="shallow">if set to <c>true</c> [shallow].</param>
        /// <returns>AuditLogControl_rowdata.</returns>
        public AuditLogControl_rowdata Clone(bool shallow)
        {
            if (shallow)
            {
                return (AuditLogControl_rowdata)this.MemberwiseClone();
            }
            // The new Guid and New state from this constructor are replaced by the copies below.
            // The strings are shared references, and since strings are immutable the result holds
            // the same values as a shallow copy.
            var row = new AuditLogControl_rowdata();
            //Clone the row
            row.id = this.id;
            row.objectType = this.objectType;
            row.objectProperty = this.objectProperty;
            row.displayType = this.displayType;
            row.displayProperty = this.displayProperty;
            row.modSyncState = this.modSyncState;
            row.serverChangeDate = this.serverChangeDate;
            return row;
        }
        #endregion

        /// <summary>
        ///  Equals Override.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>bool.</returns>
        public override bool Equals(object obj)
        {
            var that = obj as AuditLogControl_rowdata;
            if (null != that)
            {
                if (!(id.Equals(that.id))) return false;
                // Ordinal comparison is case-sensitive and culture-free, and two nulls count as
                // equal; null against "" is not equal.
                if (!String.Equals(objectType, that.objectType, StringComparison.Ordinal)) return false;
                if (!String.Equals(objectProperty, that.objectProperty, StringComparison.Ordinal)) return false;
                if (!String.Equals(displayType, that.displayType, StringComparison.Ordinal)) return false;
                if (!String.Equals(displayProperty, that.displayProperty, StringComparison.Ordinal)) return false;
                // Sync fields are left out here, matching GetHashCode, so equal rows always
                // produce equal hashes.
                return true;
            }
            // Reached when obj is null or of another type; the base comparison decides.
            return base.Equals(obj);
        }

        /// <summary>
        /// GetHashCode Override.
        /// </summary>
        /// <returns>int.</returns>
        public override int GetHashCode()
        {
            var hashcode = 0;
            hashcode = hashcode ^ id.GetHashCode();
            // Null strings are skipped instead of XORed, which leaves the hash unchanged. Two rows
            // with the same null fields and equal other fields hash alike.
            if (objectType != null) hashcode = hashcode ^ objectType.GetHashCode();
            if (objectProperty != null) hashcode = hashcode ^ objectProperty.GetHashCode();
            if (displayType != null) hashcode = hashcode ^ displayType.GetHashCode();
            if (displayProperty != null) hashcode = hashcode ^ displayProperty.GetHashCode();
            return hashcode;
        }

        #endregion
    }
} //namespace
