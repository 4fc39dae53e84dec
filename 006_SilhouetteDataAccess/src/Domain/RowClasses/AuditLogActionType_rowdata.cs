/*
 * Holds one audit-log action-type row as plain settable properties, with value-style equality,
 * hashing, text output and copying built on top of them. A new row starts from the parameterless
 * constructor, which passes a fresh Guid, the New sync state and the earliest Instant to the
 * three-argument constructor. The other properties keep their type defaults until they are set.
 * Equals and GetHashCode read the same five properties and leave out modSyncState and
 * serverChangeDate, so two rows that differ only in sync bookkeeping compare equal and hash alike.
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
    public class AuditLogActionType_rowdata : RowDataBase
    {
        #region Public Properties

        /// <summary>
        /// id
        /// </summary>
        public System.Guid id { get; set; }
        /// <summary>
        /// action
        /// </summary>
        public int action { get; set; }
        /// <summary>
        /// auditLogActionFk
        /// </summary>
        public System.Guid auditLogActionFk { get; set; }
        /// <summary>
        /// child
        /// </summary>
        public bool child { get; set; }
        /// <summary>
        /// objectId
        /// </summary>
        public System.Guid? objectId { get; set; }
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
        public AuditLogActionType_rowdata() : this(Guid.NewGuid(), (int)ModSyncState.New, Instant.MinValue) { }

        /// <summary>
        /// Constructor
        /// </summary>
        public AuditLogActionType_rowdata(System.Guid id, int modSyncState, Instant serverChangeDate)
        {
            // Only the key and the two sync values are set here. The other fields keep their
            // defaults: action stays 0, auditLogActionFk is an empty Guid, child is false and
            // objectId is null.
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
            // Builds name:value pairs, each preceded by a space, so the text starts with a space,
            // e.g. " id:<guid> action:3 ... child:False ...".
            var sb = new System.Text.StringBuilder();
            sb.Append(" id:").Append(id.ToString());
            sb.Append(" action:").Append(action.ToString());
            sb.Append(" auditLogActionFk:").Append(auditLogActionFk.ToString());
            sb.Append(" child:").Append(child.ToString());
            // A null objectId is appended as an object, and StringBuilder adds nothing for it, so
            // the pair reads " objectId:" with an empty value.
            sb.Append(" objectId:").Append(objectId);
            sb.Append(" modSyncState:").Append(modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
            return sb.ToString();
        }

        #region Clone

        /// <summary>
        ///  Clone (deep or shallow option) (shallow by default).
        /// </summary>
        /// <param name="shallow">if set to <c>true</c> [shallow].</param>
        /// <returns>AuditLogActionType_rowdata.</returns>
        public AuditLogActionType_rowdata Clone(bool shallow)
        {
            if (shallow)
            {
                return (AuditLogActionType_rowdata)this.MemberwiseClone();
            }
            // The parameterless constructor makes a new Guid and sets the New sync state, but the
            // copies that follow overwrite both, so the result matches the source. Every property
            // is a value type, so this path gives the same values as the shallow one.
            var row = new AuditLogActionType_rowdata();
            //Clone the row
            row.id = this.id;
            row.action = this.action;
            row.auditLogActionFk = this.auditLogActionFk;
            row.child = this.child;
            row.objectId = this.objectId;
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
            var that = obj as AuditLogActionType_rowdata;
            if (null != that)
            {
                if (!(id.Equals(that.id))) return false;
                if (!(action.Equals(that.action))) return false;
                if (!(auditLogActionFk.Equals(that.auditLogActionFk))) return false;
                if (!(child.Equals(that.child))) return false;
                // Presence must agree before values are compared: null against null passes, null
                // against a Guid returns false, and two Guids must be equal.
                if (!(objectId.HasValue == that.objectId.HasValue && (!objectId.HasValue || objectId.Equals(that.objectId))))
                    return false;
                return true;
            }
            // Reached when obj is null or of another type; the base comparison then decides.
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
            hashcode = hashcode ^ action.GetHashCode();
            hashcode = hashcode ^ auditLogActionFk.GetHashCode();
            hashcode = hashcode ^ child.GetHashCode();
            // A null objectId is skipped, which leaves the hash unchanged. Two rows with null
            // objectIds and equal other fields therefore still hash alike.
            if (objectId != null) hashcode = hashcode ^ objectId.GetHashCode();
            return hashcode;
        }

        #endregion
    }
} //namespace
