/*
 * Holds one audit-log action row as plain settable properties: a key, a text description, two
 * dates, several optional Guid references, client text fields and a rolled-back flag. Equality,
 * hashing, text output and copying are built on top of these properties. New rows come from the
 * parameterless constructor, which passes a fresh Guid, the New sync state and the earliest
 * Instant to the three-argument constructor. Equals and GetHashCode cover the same eleven
 * properties and skip modSyncState and serverChangeDate, so rows that differ only in sync
 * bookkeeping count as the same.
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
    public class AuditLogAction_rowdata : RowDataBase
    {
        #region Public Properties

        /// <summary>
        /// id
        /// </summary>
        public System.Guid id { get; set; }
        /// <summary>
        /// description
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// modSyncState
        /// </summary>
        public int modSyncState { get; set; }
        /// <summary>
        /// serverChangeDate
        /// </summary>
        public Instant serverChangeDate { get; set; }
        /// <summary>
        /// actionDate
        /// </summary>
        public DateTime actionDate { get; set; }
        /// <summary>
        /// centralDate
        /// </summary>
        public DateTime? centralDate { get; set; }
        /// <summary>
        /// deviceFk
        /// </summary>
        public System.Guid? deviceFk { get; set; }
        /// <summary>
        /// clientIp
        /// </summary>
        public string clientIp { get; set; }
        /// <summary>
        /// objectId
        /// </summary>
        public System.Guid? objectId { get; set; }
        /// <summary>
        /// unitFk
        /// </summary>
        public System.Guid? unitFk { get; set; }
        /// <summary>
        /// staffUserFk
        /// </summary>
        public System.Guid? staffUserFk { get; set; }
        /// <summary>
        /// clientId
        /// </summary>
        public string clientId { get; set; }
        /// <summary>
        /// rolledBack
        /// </summary>
        public bool rolledBack { get; set; }


        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Object"/> class.
        /// </summary>
        public AuditLogAction_rowdata() : this(Guid.NewGuid(), (int)ModSyncState.New, Instant.MinValue) { }

        /// <summary>
        /// Constructor
        /// </summary>
        public AuditLogAction_rowdata(System.Guid id, int modSyncState, Instant serverChangeDate)
        {
            // Only the key and the sync values are set. The three strings start null, the optional
            // Guids and centralDate start without a value, actionDate is DateTime.MinValue and
            // rolledBack is false.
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
            // Null strings go through ?.ToString() and empty nullables are appended as objects; in
            // both cases StringBuilder appends nothing. A missing value therefore shows as, for
            // example, " clientIp:" followed directly by the next pair.
            var sb = new System.Text.StringBuilder();
            sb.Append(" id:").Append(id.ToString());
            sb.Append(" description:").Append(description?.ToString());
            sb.Append(" modSyncState:").Append(modSyncState.ToString());
            sb.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
            sb.Append(" actionDate:").Append(actionDate.ToString());
            sb.Append(" centralDate:").Append(centralDate);
            sb.Append(" deviceFk:").Append(deviceFk);
            sb.Append(" clientIp:").Append(clientIp?.ToString());
            sb.Append(" objectId:").Append(objectId);
            sb.Append(" unitFk:").Append(unitFk);
            sb.Append(" staffUserFk:").Append(staffUserFk);
            sb.Append(" clientId:").Append(clientId?.ToString());
            sb.Append(" rolledBack:").Append(rolledBack.ToString());
            return sb.ToString();
        }

        #region Clone

        /// <summary>
        ///  Clone (deep or shallow option) (shallow by default).
        /// </summary>
        /// <param name="shallow">if set to <c>true</c> [shallow].</param>
        /// <returns>AuditLogAction_rowdata.</returns>
        public AuditLogAction_rowdata Clone(bool shallow)
        {
            if (shallow)
            {
                return (AuditLogAction_rowdata)this.MemberwiseClone();
            }
            // The fresh Guid and New state set by this constructor are overwritten by the copies
            // below. Strings are copied as shared references, but because .NET strings are
            // immutable this gives the same observable values as the shallow path.
            var row = new AuditLogAction_rowdata();
            //Clone the row
            row.id = this.id;
            row.description = this.description;
            row.modSyncState = this.modSyncState;
            row.serverChangeDate = this.serverChangeDate;
            row.actionDate = this.actionDate;
            row.centralDate = this.centralDate;
            row.deviceFk = this.deviceFk;
            row.clientIp = this.clientIp;
            row.objectId = this.objectId;
            row.unitFk = this.unitFk;
            row.staffUserFk = this.staffUserFk;
            row.clientId = this.clientId;
            row.rolledBack = this.rolledBack;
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
            var that = obj as AuditLogAction_rowdata;
            if (null != that)
            {
                if (!(id.Equals(that.id))) return false;
                // Text fields compare ordinally, so case matters: "Login" and "login" differ,
                // while two null descriptions count as equal.
                if (!String.Equals(description, that.description, StringComparison.Ordinal)) return false;
                // DateTime.Equals compares ticks only, so two values with equal ticks but
                // different Kind still match.
                if (!(actionDate.Equals(that.actionDate))) return false;
                // Every optional field uses the same two-step test: presence must agree, then the
                // values must match. A row with no centralDate never equals one that has a
                // centralDate.
                if (!(centralDate.HasValue == that.centralDate.HasValue && (!centralDate.HasValue || centralDate.Equals(that.centralDate))))
                    return false;
                if (!(deviceFk.HasValue == that.deviceFk.HasValue && (!deviceFk.HasValue || deviceFk.Equals(that.deviceFk))))
                    return false;
                if (!String.Equals(clientIp, that.clientIp, StringComparison.Ordinal)) return false;
                if (!(objectId.HasValue == that.objectId.HasValue && (!objectId.HasValue || objectId.Equals(that.objectId))))
                    return false;
                if (!(unitFk.HasValue == that.unitFk.HasValue && (!unitFk.HasValue || unitFk.Equals(that.unitFk))))
                    return false;
                if (!(staffUserFk.HasValue == that.staffUserFk.HasValue && (!staffUserFk.HasValue || staffUserFk.Equals(that.staffUserFk))))
                    return false;
                if (!String.Equals(clientId, that.clientId, StringComparison.Ordinal)) return false;
                // modSyncState and serverChangeDate are not compared, so a copy whose sync state
                // has changed still equals the original.
                if (!(rolledBack.Equals(that.rolledBack))) return false;
                return true;
            }
            // Reached when obj is null or of another type; the base comparison decides then.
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
            // Each null string or empty nullable is skipped, which has the same effect as XOR with
            // zero. Rows that Equals treats as equal therefore get the same hash.
            if (description != null) hashcode = hashcode ^ description.GetHashCode();
            hashcode = hashcode ^ actionDate.GetHashCode();
            if (centralDate != null) hashcode = hashcode ^ centralDate.GetHashCode();
            if (deviceFk != null) hashcode = hashcode ^ deviceFk.GetHashCode();
            if (clientIp != null) hashcode = hashcode ^ clientIp.GetHashCode();
            if (objectId != null) hashcode = hashcode ^ objectId.GetHashCode();
            if (unitFk != null) hashcode = hashcode ^ unitFk.GetHashCode();
            if (staffUserFk != null) hashcode = hashcode ^ staffUserFk.GetHashCode();
            if (clientId != null) hashcode = hashcode ^ clientId.GetHashCode();
            // XOR does not depend on order, so rearranging these lines keeps the result. Every
            // hashed property is settable, though, so changing one after the row is put in a
            // hash-based collection changes its hash.
            hashcode = hashcode ^ rolledBack.GetHashCode();
            return hashcode;
        }

        #endregion
    }
} //namespace
