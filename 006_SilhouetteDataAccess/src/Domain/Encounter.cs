/*
 * Wraps an encounter row that ties a patient to an assessment type version under a string
 * encounter id. It supports creation, lookups by patient and domain id, saving, and soft or hard
 * deletion backed by audit logging. CreateNew sets IsNew before assigning Row so no baseline is
 * taken, while the Load overloads and list queries wrap database rows and snapshot them into
 * originalRow through the Row setter. Save and Delete call PopulateAuditItems, which compares row
 * with originalRow in an add, delete or modify pass over six columns and fills the shared
 * auditItems list. Those entries are written with AuditLog before Database.Instance is called, and
 * a successful Save takes the snapshot again so the next audit reports only later edits.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using Silhouette.Shared.Security;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using System.Security.Claims;
using System.Linq;
using NodaTime;
using Silhouette.DataAccess.Framework;
using RowClasses = Silhouette.DataAccess.Domain.RowClasses;


namespace Silhouette.DataAccess.Domain
{

    /// <summary>
    /// Generated domain class for Encounter
    /// </summary>
    public class Encounter : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Private, so instances come from CreateNew or the Load overloads, which control IsNew and
        /// the snapshot.
        /// </summary>
        private Encounter()
        {
        }

        /// <summary>
        /// Live column values that the properties read and write directly.
        /// </summary>
        private RowClasses.Encounter_rowdata row;
        /// <summary>
        /// Stored-state baseline for IsDirty and for audit old values; null until the object is
        /// loaded or saved.
        /// </summary>
        private RowClasses.Encounter_rowdata originalRow;
        readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
        
        /// <summary>
        /// Writes the patientFk column; when saved, the change is audited through the Guid
        /// overload.
        /// </summary>
        public Guid PatientId
        {
            get { return row.patientFk; }
            set { row.patientFk = value; }
        }
        
        public string EncounterId
        {
            get { return row.encounterId; }
            set { row.encounterId = value; }
        }
        
        /// <summary>
        /// Read-only view of the soft-delete flag; it reflects a soft delete in memory only after
        /// Delete has run with logChanges true.
        /// </summary>
        public bool IsDeleted => row.isDeleted;
        
        /// <summary>
        /// Read-only; the assessment type version is set only through CreateNew or by the row that
        /// is loaded.
        /// </summary>
        public Guid AssessmentTypeVersionId => Row.assessmentTypeVersionFk;
        
        public static Encounter CreateNew(
            Guid patientId,
            Guid assessmentTypeVersionId,
            string encounterId )
        {            
            // Initializer assignments run in order, so IsNew is already true when the Row setter
            // runs and it leaves originalRow null. Swapping the two would snapshot the unsaved
            // row, and the first Save would then audit it as a modify with no entries.
            Encounter instance = new Encounter()
                                                {
                                                    IsNew = true,
                                                    Row = new RowClasses.Encounter_rowdata()
                                                                {                                                                      
                                                                    patientFk = patientId,                                                                    
                                                                    assessmentTypeVersionFk = assessmentTypeVersionId,                                                                    
                                                                    encounterId = encounterId
                                                                }
                                                };
            return instance;
        }
        
        /// <summary>
        /// Each database row is wrapped by Load(row), so every returned object is snapshotted as
        /// stored; includeDeleted is passed through to the query.
        /// </summary>
        public static List<Encounter> SelectByPatient(Guid patientId, bool includeDeleted = false)
        {
            return (from row in Database.Instance.Encounter.SelectByPatient(patientId, includeDeleted)
                    select Load(row)).ToList();
        }
        
        /// <summary>
        /// Passes includeDeleted through to select, whereas the single-argument Load(Guid) calls
        /// select without it.
        /// </summary>
        public static Encounter Load(System.Guid id, bool includeDeleted)
        {
            return Load(Database.Instance.Encounter.select(id, includeDeleted));
        }
        
        public static List<Encounter> SelectByDomainId(string domainId)
        {
            // Fixed to false, so this lookup never asks the query for deleted encounters.
            bool includeDeleted = false;
            return (from row in Database.Instance.Encounter.SelectByDomainId(domainId, includeDeleted)
                    select Load(row)).ToList();
        }
        
        #region IDomainObject Implementation

        /// <summary>
        /// Returns the Id column for this row
        /// </summary>
        public Guid Id
        {
            get { return Row.id; }
        }

        public LoggingType LoggingType => LoggingType.Encounter;
        public RowClasses.Encounter_rowdata Row
        {
            get { return row; }
            // A loaded row is cloned as the audit baseline; a new or null row clears it, sending
            // the next audit down the add pass.
            internal set
            {
                row = value;
                if (value != null && !IsNew)
                {
                    originalRow = value.Clone(false);
                }
                else
                {
                    originalRow = null;
                }
            }
        }

        /// <summary>
        /// Throws if Row is null, since it reads Row.serverChangeDate.
        /// </summary>
        public long Version { get { return Row.serverChangeDate.ToUnixTimeTicks(); } }

        #endregion

        #region ISoftDeletableDomainObject Implementation

        /// <summary>
        /// Indicates if the object is undefined.  An object is considered
        /// defined if it has an Id from the DB
        /// </summary>
        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        /// <summary>
        /// Loads a specific Instance of Encounter from the database
        /// </summary>
        public static Encounter Load(Guid id)
        {
            return Load(Database.Instance.Encounter.select(id));
        }

        /// <summary>
        /// Loads a specific Instance of Encounter from the database
        /// </summary>
        public static Encounter Load(RowClasses.Encounter_rowdata row)
        {
            // Null in, null out; no empty Encounter is created for a missing row.
            if (row == null)
            {
                return null;
            }
            Encounter obj = new Encounter();
            obj.Row = row;
            return obj;
        }

        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                // Audit entries are built and written before the insert or update, so they are
                // recorded even if that call throws.
                PopulateAuditItems(false);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }

            // IsNew stays true if insert throws, so a later Save tries the insert again.
            if (IsNew)
            {
                try
                {
                    Database.Instance.Encounter.insert(Row);
                }
                catch (Exception e)
                {
                    throw;
                }
                IsNew = false;
            }
            else
            {
                Database.Instance.Encounter.update(Row);
            }
            // Taking a new baseline after the write makes IsDirty false, and a second Save with no
            // edits finds no differences and writes no modify entries.
            originalRow = row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // A soft delete sets the flag before auditing. For a loaded encounter, the modify
                // pass then logs isDeleted going from False to True, and nothing else unless other
                // columns changed.
                if (!hardDelete)
                {
                    row.isDeleted = true;
                }
                PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }
            // When logChanges is false, the in-memory isDeleted stays as it was; only the database
            // call receives hardDelete.
            Database.Instance.Encounter.delete(Row.id, hardDelete);
        }

        #endregion

        #region IAuditable Implementation

        public bool IsNew { get; protected set; }

        /// <summary>
        /// New objects count as dirty whatever their content; loaded ones compare the row with its
        /// snapshot using the row class's Equals.
        /// </summary>
        public bool IsDirty { get { return IsNew || !row.Equals(originalRow); } }

        #endregion
        private void PopulateAuditItems(bool hardDelete)
        {
            // Uses the context user first and the claims principal only as a fallback when no
            // context user is available.
            AuditLogUser identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            // Drops the previous pass's entries so that each Save or Delete logs only its own.
            auditItems.Clear();

            //Early exit if both rows are null, nothing to do
            if (Row == null && originalRow == null)
            {
                return;
            }

            //Get these close to beginning, so any change to their access is consistent
            //for enture audit
            Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            string objectType = AuditLog.GetLoggingType(LoggingType);
// Row can be null only on the delete side, so there the snapshot supplies the id.
Guid objectId = Row != null ? Row.id : originalRow.id; 
            // Also taken for a never-saved encounter that is being deleted, because the add check
            // comes before the delete check.
            if (originalRow == null)
            {
                //New Object Add
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "id",
                                       Silhouette.AuditLog.AuditLogControlIds.Encounter.Id,
                                       default(Guid?),
                                       Row.id, true, auditLogActionId);
                // A Guid new value with a default(Guid?) old value selects the Guid? overload, so
                // patientFk entries also pass the Guid itself to LogItems.
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "patientFk",
                                       Silhouette.AuditLog.AuditLogControlIds.Encounter.PatientFk,
                                       default(Guid?),
                                        Row.patientFk, true, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "modSyncState",
                                       Silhouette.AuditLog.AuditLogControlIds.Encounter.ModSyncState,
                                       null,
                                       Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "isDeleted",
                                       Silhouette.AuditLog.AuditLogControlIds.Encounter.IsDeleted,
                                       null,
                                       Row.isDeleted, true, auditLogActionId);
                // Uses the same overload as patientFk; the old side is empty text because the
                // object was never stored.
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "assessmentTypeVersionFk",
                                       Silhouette.AuditLog.AuditLogControlIds.Encounter.AssessmentTypeVersionFk,
                                       default(Guid?),
                                        Row.assessmentTypeVersionFk, true, auditLogActionId);
                // A null encounterId is logged as empty text.
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "encounterId",
                                       Silhouette.AuditLog.AuditLogControlIds.Encounter.EncounterId,
                                       null,
                                       Row.encounterId, true, auditLogActionId);
            }
            else if (Row == null || hardDelete)
            {
                //Object is being deleted
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "id",
                                       Silhouette.AuditLog.AuditLogControlIds.Encounter.Id,
                                       originalRow.id,
                                       default(Guid?), true, auditLogActionId);
                // In the delete pass, the Guid overload passes a null newValue on to LogItems.
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "patientFk",
                                       Silhouette.AuditLog.AuditLogControlIds.Encounter.PatientFk,
                                        originalRow.patientFk,
                                       default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "modSyncState",
                                       Silhouette.AuditLog.AuditLogControlIds.Encounter.ModSyncState,
                                       originalRow.modSyncState,
                                       null, true, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "isDeleted",
                                       Silhouette.AuditLog.AuditLogControlIds.Encounter.IsDeleted,
                                       originalRow.isDeleted,
                                       null, true, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "assessmentTypeVersionFk",
                                       Silhouette.AuditLog.AuditLogControlIds.Encounter.AssessmentTypeVersionFk,
                                        originalRow.assessmentTypeVersionFk,
                                       default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "encounterId",
                                       Silhouette.AuditLog.AuditLogControlIds.Encounter.EncounterId,
                                       originalRow.encounterId,
                                       null, true, auditLogActionId);
            }
            else
            {
                //Object is being Modified
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "id",
                                       Silhouette.AuditLog.AuditLogControlIds.Encounter.Id,
                                       originalRow.id,
                                       Row.id, false, auditLogActionId);
                // Modify pass with logAll false: moving the encounter from one patient Guid to
                // another logs one patientFk entry, and an unchanged patient logs none.
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "patientFk",
                                       Silhouette.AuditLog.AuditLogControlIds.Encounter.PatientFk,
                                        originalRow.patientFk,
                                        Row.patientFk, false, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "modSyncState",
                                       Silhouette.AuditLog.AuditLogControlIds.Encounter.ModSyncState,
                                       originalRow.modSyncState,
                                       Row.modSyncState, false, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "isDeleted",
                                       Silhouette.AuditLog.AuditLogControlIds.Encounter.IsDeleted,
                                       originalRow.isDeleted,
                                       Row.isDeleted, false, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "assessmentTypeVersionFk",
                                       Silhouette.AuditLog.AuditLogControlIds.Encounter.AssessmentTypeVersionFk,
                                        originalRow.assessmentTypeVersionFk,
                                        Row.assessmentTypeVersionFk, false, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "encounterId",
                                       Silhouette.AuditLog.AuditLogControlIds.Encounter.EncounterId,
                                       originalRow.encounterId,
                                       Row.encounterId, false, auditLogActionId);
            }
        }
        /// <summary>
        /// Covers strings, booleans and other non-Guid values, comparing them as invariant-culture
        /// text, with null becoming empty text.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, 
                                            Guid objectId,                                             
                                            string objectType,
                                            string objectProperty,
                                            Guid auditLogControlId,
                                            object oldValue, 
                                            object newValue, 
                                            bool logAll, 
                                            Guid? auditLogActionId = null)
        {
            string oldValueStr = oldValue != null ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            string newValueStr = newValue != null ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            // For example, isDeleted going from False to True gives differing text and is kept,
            // while encounterId going from "E1" to "E1" is skipped in the modify pass.
            if (logAll || oldValueStr != newValueStr)
            {
                // Each entry stamps its own current instant, so one pass can produce slightly
                // different times.
                Instant now = SystemClock.Instance.GetCurrentInstant();                
                AuditLog.LogItems logItem = new AuditLog.LogItems(objectId, 
                                                                  identity, 
                                                                  auditLogControlId, 
                                                                  objectProperty, 
                                                                  oldValueStr, 
                                                                  newValueStr, 
                                                                  now, null, auditLogActionId);
                auditItems.Add(logItem);
            }
        }
        /// <summary>
        /// Picked for id, patientFk and assessmentTypeVersionFk because Guid converts better to
        /// Guid? than to object.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity,
                                            Guid objectId,                                            
                                            string objectType, 
                                            string objectProperty,
                                            Guid auditLogControlId,
                                            Guid? oldValue,
                                            Guid? newValue,
                                            bool logAll,
                                            Guid? auditLogActionId = null)
        {
            // Compares default Guid text, which matches exactly when the Guid values are equal.
            string oldValueStr = oldValue != null ? oldValue.Value.ToString() : string.Empty;
            string newValueStr = newValue != null ? newValue.Value.ToString() : string.Empty;
            if (logAll || oldValueStr != newValueStr)
            {
                Instant now = SystemClock.Instance.GetCurrentInstant();                
                // newValue is the only argument that differs from the object overload, which
                // passes null in that position.
                AuditLog.LogItems logItem = new AuditLog.LogItems(objectId, 
                                                                  identity, 
                                                                  auditLogControlId, 
                                                                  objectProperty, 
                                                                  oldValueStr, 
                                                                  newValueStr, 
                                                                  now, 
                                                                  newValue, 
                                                                  auditLogActionId);
                auditItems.Add(logItem);
            }
        }
    }

}
