/*
 * Wraps one encounter-attribute row as a domain object that can be created, loaded, saved, deleted
 * and audited. The static selectors fetch rows through Database.Instance.EncounterAttribute and
 * wrap each one with Load(row), while CreateNew builds a fresh row marked IsNew. The Row setter
 * keeps a deep-copied snapshot of loaded rows in originalRow, and both IsDirty and the audit
 * builder compare the live row against it. Save and Delete can first fill the shared auditItems
 * list through PopulateAuditItems and pass it to AuditLog.LogChanges before the database write;
 * Save then refreshes the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using NodaTime;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Domain Class Attribute
    /// </summary>
    public class EncounterAttribute : IAttributeDomainObject, IAttribute, IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// The live row data; every property reads and writes through it, so Row must be assigned
        /// before any property is used.
        /// </summary>
        private EncounterAttribute_rowdata row;
        /// <summary>
        /// A snapshot taken when a non-new row is assigned and after each Save; it stays null for
        /// new objects, which PopulateAuditItems treats as a creation.
        /// </summary>
        private EncounterAttribute_rowdata originalRow;
        /// <summary>
        /// Reused across calls and cleared at the start of each PopulateAuditItems, so it only
        /// holds the items from the latest Save or Delete.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
        
        /// <summary>
        /// Constructor. This should never be called directly. Always use one of the static methods to create an instance of this class.
        /// </summary>
        private EncounterAttribute()
        {
        }
        public Guid EncounterId { get { return row.encounterFk; } }
        public string Value { get { return row.value; } set { row.value = value; } }
        /// <summary>
        /// IsNew is set before Row because object initializers run in textual order; the Row setter
        /// then sees IsNew true and leaves originalRow null. The row's parameterless constructor
        /// supplies a new random id, modSyncState 2 and Instant.MinValue.
        /// </summary>
        public static EncounterAttribute CreateNew(Guid encounterId, Guid attributeTypeId, string value)
        {
            return new EncounterAttribute()
            {
                IsNew = true,
                Row = new EncounterAttribute_rowdata()
                {
                    encounterFk = encounterId, 
                    attributeTypeFk = attributeTypeId, 
                    value = value
                }
            };
        }

        /// <summary>
        /// Each returned row is wrapped through Load(row); includeDeleted is passed through to the
        /// data layer unchanged.
        /// </summary>
        public static List<EncounterAttribute> SelectByEncounter(Guid encounterId, bool includeDeleted = false)
        {
            return Database.Instance.EncounterAttribute.SelectByEncounter(encounterId, includeDeleted).Select(Load).ToList();
        }

        public static EncounterAttribute SelectByEncounterAndAttributeType(Guid encounterId, Guid attributeTypeId, bool includeDeleted = false)
        {
            var attributeRow = Database.Instance.EncounterAttribute.SelectByEncounterAndType(encounterId, attributeTypeId, includeDeleted);
            // Gives null when no row matches instead of wrapping a missing row.
            return attributeRow == null ? null : Load(attributeRow);
        }
        
        public static List<EncounterAttribute> SelectByAttributeTypeKeyAndValue(Guid attributeTypeKey, string value)
        {
            return Database.Instance.EncounterAttribute.SelectByAttributeTypeKeyAndValue(attributeTypeKey, value).Select(Load).ToList();
        }

        /// <summary>
        /// Returns null when the select finds nothing, because Load(row) maps a null row to null.
        /// </summary>
        public static EncounterAttribute Load(Guid id, bool includeDeleted)
        {
            return Load(Database.Instance.EncounterAttribute.select(id, includeDeleted));
        }
        
        
        #region IAttributeDomainObject members
        /// <summary>
        /// These members expose the row fields under the interface's names; value and Value read
        /// and write the same field.
        /// </summary>
        public Guid id { get { return row.id; } set { row.id = value; } }
        public bool isDeleted { get { return row.isDeleted; } set { row.isDeleted = value; } }
        public Guid attributeTypeFk { get { return row.attributeTypeFk; } set { row.attributeTypeFk = value; } }
        public string value { get { return row.value; } set { row.value = value; } }
        public Instant serverChangeDate { get { return row.serverChangeDate; } }
        #endregion

        /// <summary>
        /// Returns the attribute value, formatted for display.
        /// </summary>
        /// <param name="attributeType"></param>
        /// <param name="dateFormat"></param>
        /// <param name="keepImageCapturesAsListOfIds"></param>
        /// <returns></returns>
        public string FormatValue(AttributeType_rowdata attributeType, string dateFormat, bool keepImageCapturesAsListOfIds)
        {
            // Formatting is delegated entirely to AttributeTypeUtils, which receives the raw
            // stored string.
            return AttributeTypeUtils.FormatValue(value, attributeType, dateFormat, keepImageCapturesAsListOfIds);
        }

        #region ISilhouetteDomainObject members

        /// <summary>
        /// Reads through Row, so it throws a NullReferenceException if no row has been assigned.
        /// </summary>
        public Guid Id => this.Row.id;

        public LoggingType LoggingType => DataAccess.Domain.LoggingType.EncounterAttribute;

        public EncounterAttribute_rowdata Row
        {
            get
            {
                return this.row;
            }

            internal set
            {
                this.row = value;
                // The snapshot is taken only for loaded rows, so callers must set IsNew before
                // assigning Row.
                if (value != null && !this.IsNew)
                {
                    // Clone(false) copies field by field into a new row object, so later edits to
                    // row do not reach the snapshot.
                    this.originalRow = value.Clone(false);
                }
                else
                {
                    this.originalRow = null;
                }
            }
        }

        /// <summary>
        /// Derived from the server change date as ticks since the Unix epoch; a row built by the
        /// parameterless constructor gives Instant.MinValue's tick count.
        /// </summary>
        public long Version => Row.serverChangeDate.ToUnixTimeTicks();

        public bool IsNew { get; protected set; }

        /// <summary>
        /// New objects always count as dirty. Otherwise Equals compares only id, encounterFk,
        /// attributeTypeFk, value and isDeleted, so a change to modSyncState or serverChangeDate
        /// alone leaves the object clean.
        /// </summary>
        public bool IsDirty { get { return this.IsNew || !this.row.Equals(this.originalRow); } }

        public static bool IsUndefinedId(Guid id)
        {
            // Guid.Empty is the only id treated as undefined.
            return id.Equals(Guid.Empty);
        }

        /// <summary>
        /// Loads the object with the given id.
        /// Returns null if the give id was not found in the database.
        /// </summary>
        /// <param name="id">The id to load.</param>
        /// <returns>The object with the gven id.</returns>
        public static EncounterAttribute Load(Guid id)
        {
            return Load(Database.Instance.EncounterAttribute.select(id));
        }

        /// <summary>
        /// Creates an object from the given Row class.
        /// Waring this method will not load any related rows from the database, hence any
        /// methods of the created class relying on these rows will fail.
        /// </summary>
        /// <param name="row">row data to load into the object.</param>
        /// <returns>The object with the given row data.</returns>
        public static EncounterAttribute Load(EncounterAttribute_rowdata row)
        {
            // A null row yields null, which lets the selectors pass missing results straight
            // through.
            if (row == null)
            {
                return null;
            }
            var result = new EncounterAttribute();
            // Row is assigned while IsNew is still false, so every loaded object gets a snapshot.
            result.Row = row;
            return result;
        }

        /// <summary>
        /// Saves the EncounterAttribute_rowdata
        /// </summary>
        /// <param name="logChanges">When true, the changes made to this instance will be logged to the Audit Log.</param>
        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                // Audit entries are built and sent before the database write, so if insert or
                // update throws afterwards the log entries have already been sent.
                this.PopulateAuditItems(false);
                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }
            // IsNew decides between insert and update.
            if (this.IsNew)
            {
                try
                {
                    Database.Instance.EncounterAttribute.insert(this.Row);
                }
                catch (Exception)
                {
                    throw;
                }
                // Cleared only after a successful insert; if the insert throws, the exception
                // propagates and the object stays new.
                this.IsNew = false;
            }
            else
            {
                Database.Instance.EncounterAttribute.update(this.Row);
            }
            // Refreshing the snapshot makes IsDirty false until the next edit, and the next audit
            // then diffs against the saved state.
            this.originalRow = this.row.Clone(false);
        }

        /// <summary>
        /// This overload always writes audit entries.
        /// </summary>
        public void Delete(bool hardDelete)
        {
            this.Delete(hardDelete, true);
        }

        /// <summary>
        /// Deletes the EncounterAttribute from the EncounterAttribute table.
        /// </summary>
        /// <param name="hardDelete">Wether to delete record or to soft delete it</param>
        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // Only set IsDeleted flag when performing a soft delete.
                if (!hardDelete)
                {
                    // Setting the flag before auditing makes the update branch record isDeleted
                    // changing from False to True; with logChanges false the in-memory row keeps
                    // its old flag and only the database call runs.
                    this.row.isDeleted = true;
                }
                // With hardDelete true, PopulateAuditItems takes the removal branch and logs every
                // field from its old value to empty.
                this.PopulateAuditItems(hardDelete);
                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            // Uses Row.id, so Row must be set; the snapshot and IsNew are left unchanged here.
            Database.Instance.EncounterAttribute.delete(this.Row.id, hardDelete);
        }

        private void PopulateAuditItems(bool hardDelete)
        {
            // The user is taken from AuditContext.Current first and otherwise from
            // ClaimsPrincipal.Current, and it is resolved even when the method then returns early.
            var loggedInUser = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            this.auditItems.Clear();
            // With neither a row nor a snapshot, the list stays empty and nothing is logged.
            if (this.Row == null && this.originalRow == null)
            {
                return;
            }
            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var objectType = AuditLog.GetLoggingType(this.LoggingType);
            // The current row's id is used when present, otherwise the snapshot's id.
            var objectId = this.Row != null ? this.Row.id : this.originalRow.id;
            // Three cases follow. With no snapshot (a creation), every field is logged from empty
            // to its new value. With a null Row or a hard delete (a removal), every field is
            // logged from its old value to empty. In every other case (an update), only the fields
            // whose string forms differ are logged.
            if (this.originalRow == null)
            {
                // Guid arguments such as id, encounterFk and attributeTypeFk resolve to the Guid?
                // overload, while the string, int and bool fields below resolve to the object
                // overload.
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "id", AuditLogControlIds.EncounterAttribute.Id, null, this.Row.id, true, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "encounterFk", AuditLogControlIds.EncounterAttribute.EncounterFk, null, this.Row.encounterFk, true, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "attributeTypeFk", AuditLogControlIds.EncounterAttribute.AttributeTypeFk, null, this.Row.attributeTypeFk, true, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "value", AuditLogControlIds.EncounterAttribute.Value, null, this.Row.value, true, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "modSyncState", AuditLogControlIds.EncounterAttribute.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "isDeleted", AuditLogControlIds.EncounterAttribute.IsDeleted, null, this.Row.isDeleted, true, auditLogActionId);
            }
            else if (this.Row == null || hardDelete)
            {
                // For a removal, logAll is true, so all six fields are recorded even when they
                // hold empty or default values.
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "id", AuditLogControlIds.EncounterAttribute.Id, this.originalRow.id, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "encounterFk", AuditLogControlIds.EncounterAttribute.EncounterFk, this.originalRow.encounterFk, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "attributeTypeFk", AuditLogControlIds.EncounterAttribute.AttributeTypeFk, this.originalRow.attributeTypeFk, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "value", AuditLogControlIds.EncounterAttribute.Value, this.originalRow.value, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "modSyncState", AuditLogControlIds.EncounterAttribute.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "isDeleted", AuditLogControlIds.EncounterAttribute.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);
            }
            else
            {
                // For an update, logAll is false, so an unchanged id produces no entry.
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "id", AuditLogControlIds.EncounterAttribute.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "encounterFk", AuditLogControlIds.EncounterAttribute.EncounterFk, this.originalRow.encounterFk, this.Row.encounterFk, false, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "attributeTypeFk", AuditLogControlIds.EncounterAttribute.AttributeTypeFk, this.originalRow.attributeTypeFk, this.Row.attributeTypeFk, false, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "value", AuditLogControlIds.EncounterAttribute.Value, this.originalRow.value, this.Row.value, false, auditLogActionId);
                // modSyncState is diffed here even though Equals ignores it, so a sync-state
                // change can still be logged when Save is called.
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "modSyncState", AuditLogControlIds.EncounterAttribute.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "isDeleted", AuditLogControlIds.EncounterAttribute.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);
            }
        }

        /// <summary>
        /// Both values are formatted with the invariant culture, for example a bool true becomes
        /// "True". A null becomes an empty string, so a change between null and an empty string is
        /// never seen as a change.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldValueString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            var newValueString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
            // For example, value "a" to "a" with logAll false is skipped, while "a" to "b" adds
            // one entry.
            if (logAll || oldValueString != newValueString)
            {
                // The object overload passes null in the slot where the Guid overload passes the
                // new Guid.
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                this.auditItems.Add(item);
            }
        }

        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Guids use their default string form, and a null Guid? becomes an empty string.
            var oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            var newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
            if (logAll || oldValueString != newValueString)
            {
                // The new Guid value is passed to LogItems alongside its string form.
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                this.auditItems.Add(item);
            }
        }
        #endregion
    }
}
