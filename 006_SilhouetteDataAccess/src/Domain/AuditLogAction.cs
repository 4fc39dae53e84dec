/*
 * Wraps one audit-log action row as a domain object and adds static counting queries that forward
 * to `Database.Instance.AuditLogAction`. Each instance keeps the current row plus a snapshot of
 * the last loaded or saved state. `IsDirty` and the per-field audit trail are both worked out by
 * comparing the two. `Save` and `Delete` can first turn that comparison into audit entries and
 * pass them to `AuditLog.LogChanges`, then write to the database. The image-based assessment
 * counts are built by running several queries in order and adding or removing their assessment ids
 * from one set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using NodaTime;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Licensing.DataTypes;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Instances come only from `CreateNew`, which marks them new and takes no snapshot, or from
    /// `Load`, which takes a snapshot through the `Row` setter. The private constructor leaves no
    /// other way in.
    /// </summary>
    public class AuditLogAction : IDomainObject, INonSoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Current values of the record; every public property reads and writes straight through
        /// this field.
        /// </summary>
        private RowClasses.AuditLogAction_rowdata row;
        /// <summary>
        /// Snapshot used as the baseline for `IsDirty` and for audit diffs. It is null for objects
        /// built by `CreateNew`, and `PopulateAuditItems` treats a null snapshot as a creation.
        /// </summary>
        private RowClasses.AuditLogAction_rowdata originalRow;

        #region Public properties

        /// <summary>
        /// There is no setter here, so the description is fixed by `CreateNew` or by whatever row
        /// is loaded.
        /// </summary>
        public string Description
        {
            get { return this.row.description; }
        }

        public DateTime ActionDate
        {
            get { return this.row.actionDate; }
            set { this.row.actionDate = value; }
        }

        public Guid? StaffUserId
        {
            get { return this.row.staffUserFk; }
            set { this.row.staffUserFk = value; }
        }

        public Guid? UnitId
        {
            get { return this.row.unitFk; }
            set { this.row.unitFk = value; }
        }

        public Guid? ObjectId
        {
            get { return this.row.objectId; }
            set { this.row.objectId = value; }
        }

        public string ClientId
        {
            get { return this.row.clientId; }
            set { this.row.clientId = value; }
        }

        public string ClientIp
        {
            get { return this.row.clientIp; }
            set { this.row.clientIp = value; }
        }

        public Guid? DeviceId
        {
            get { return this.row.deviceFk; }
            set { this.row.deviceFk = value; }
        }

        public DateTime? CentralDate
        {
            get { return this.row.centralDate; }
            set { this.row.centralDate = value; }
        }

        public bool RolledBack
        {
            get { return this.row.rolledBack; }
            set { this.row.rolledBack = value; }
        }

        #endregion

        /// <summary>
        /// Reusable buffer: `PopulateAuditItems` clears it and refills it on each call, and `Save`
        /// or `Delete` then hands it to `AuditLog.LogChanges`.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        private AuditLogAction()
        {
        }

        /// <summary>
        /// The initializer assigns the `row` field directly rather than the `Row` property, so no
        /// snapshot is taken and `originalRow` stays null. `ClientId` and `StaffUserId` are copied
        /// from `user`. `rolledBack` starts false, and fields not listed keep the row class's
        /// defaults until set through the properties.
        /// </summary>
        public static AuditLogAction CreateNew(DateTime actionDate, AuditLogUser user, Guid? objectId, Guid? unitId, string description)
        {
            AuditLogAction result = new AuditLogAction
            {
                IsNew = true,
                row = new RowClasses.AuditLogAction_rowdata
                {
                    actionDate = actionDate,
                    description = description,
                    clientId = user.ClientId,
                    staffUserFk = user.StaffUserId,
                    objectId = objectId,
                    unitFk = unitId,
                    rolledBack = false,
                }
            };

            return result;
        }

        /// <summary>
        /// Thin pass-through to the data layer; the filtering by action, time range, image type and
        /// metric kind happens there.
        /// </summary>
        public static int CountForAuditAction(AuditAction action, Instant startDate, Instant endDate, MetricImageType imageType, MetricKind metricKind)
        {
            return Database.Instance.AuditLogAction.CountForAction(action, startDate, endDate, imageType, metricKind);
        }

        /// <summary>
        /// The no-images metric uses its own query. Other metrics replay the steps from
        /// `GetAssessmentsCreatedQueryData` in order, unioning the ids of include steps and
        /// subtracting the ids of exclude steps. The `HashSet` makes an assessment found by several
        /// actions count once. Example for 2D: LitePlus gives {A,B}, Mobile2D gives {B,C}, Device2D
        /// gives {}, so the set is {A,B,C}; Star then gives {C}, leaving {A,B} and a count of 2.
        /// </summary>
        public static int CountAssessmentsCreatedWithImaging(Instant startDate, Instant endDate, UsageMetricType metricType)
        {
            if (metricType == UsageMetricType.AssessmentsWithNoImages)
                return Database.Instance.AuditLogAction.CountAssessmentsCreatedWithNoImages(startDate, endDate);

            var actions = GetAssessmentsCreatedQueryData(metricType);

            var ids = new HashSet<Guid>();

            foreach (var action in actions)
            {
                // Each step runs its own query for its action and image type over the same time
                // range.
                var assessmentsCreatedWithImages = Database.Instance.AuditLogAction.AssessmentsCreatedWithImages(startDate, endDate, action.Action, action.ImageType);

                // Order matters: every list puts its exclude steps after all its include steps. An
                // exclude placed before an include would be undone by the later union.
                if (action.Include)
                    ids.UnionWith(assessmentsCreatedWithImages);
                else
                    ids.ExceptWith(assessmentsCreatedWithImages);
            }

            return ids.Count;
        }

        /// <summary>
        /// Returns the ordered include/exclude steps for each image-based metric. Any other value
        /// throws `ArgumentOutOfRangeException`, including `AssessmentsWithNoImages`, which callers
        /// must handle before getting here.
        /// </summary>
        private static IReadOnlyCollection<AssessmentsCreatedQueryData> GetAssessmentsCreatedQueryData(UsageMetricType metricType)
        {
            switch (metricType)
            {
                case UsageMetricType.AssessmentsWith3DImages:
                    return new[]
                    {
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureStar, MetricImageType.Traceable, true),
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureMobile3D, MetricImageType.Traceable, true),
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureDevice3D, MetricImageType.Traceable, true)
                    };

                // An assessment that also has a traceable 3D capture is subtracted, so it counts
                // under 3D and not under 2D.
                case UsageMetricType.AssessmentsWith2DImages:
                    return new[]
                    {
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureLitePlus, MetricImageType.Traceable, true),
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureMobile2D, MetricImageType.Traceable, true),
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureDevice2D, MetricImageType.Traceable, true),
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureStar, MetricImageType.Traceable, false),
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureMobile3D, MetricImageType.Traceable, false),
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureDevice3D, MetricImageType.Traceable, false)
                    };

                // Adds assessments with any Lite or Image capture, or with untraceable captures
                // from three other sources. It then removes every assessment that has a traceable
                // capture from any of the listed sources.
                case UsageMetricType.AssessmentsWithReferenceImages:
                    return new[]
                    {
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureLite, MetricImageType.All, true),
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureImage, MetricImageType.All, true),
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureMobile2D, MetricImageType.Untraceable, true),
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureMobile3D, MetricImageType.Untraceable, true),
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureLitePlus, MetricImageType.Untraceable, true),
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureLitePlus, MetricImageType.Traceable, false),
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureMobile2D, MetricImageType.Traceable, false),
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureStar, MetricImageType.Traceable, false),
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureMobile3D, MetricImageType.Traceable, false),
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureDevice2D, MetricImageType.Traceable, false),
                        new AssessmentsCreatedQueryData(AuditAction.ImageCaptureDevice3D, MetricImageType.Traceable, false)
                    };

                default:
                    throw new ArgumentOutOfRangeException("metricType", metricType, null);
            }
        }

        /// <summary>
        /// Returns null when the data layer finds no row, because `Load(row)` maps a null row to
        /// null.
        /// </summary>
        public static AuditLogAction GetLatestActionForEntity(Guid objectId, AuditAction action)
        {
            var row = Database.Instance.AuditLogAction.GetLatestActionForEntity(objectId, action);

            return Load(row);
        }

        public static int CountAssessmentsCreatedWithFiles(Instant startDate, Instant endDate)
        {
            return Database.Instance.AuditLogAction.CountAssessmentsCreatedWithFiles(startDate, endDate);
        }

        #region IDomainObject, INonSoftDeletableDomainObject

        /// <summary>
        /// Reads through `Row`, so it throws if no row has been assigned.
        /// </summary>
        public Guid Id
        {
            get { return this.Row.id; }
        }

        public LoggingType LoggingType
        {
            get { return LoggingType.AuditLogAction; }
        }

        /// <summary>
        /// The data access row this data holds.
        /// </summary>
        public RowClasses.AuditLogAction_rowdata Row
        {
            get { return this.row; }
            // `IsNew` must already be set before this runs, because it decides whether a snapshot
            // is taken; `Load` relies on a fresh instance having `IsNew` false.
            internal set
            {
                this.row = value;
                // Only an existing, non-null row gets a snapshot; a new object or a null row
                // clears it so the next audit treats the data as created.
                if (value != null && !this.IsNew)
                {
                    // Snapshot the value
                    this.originalRow = value.Clone(false);
                }
                else
                {
                    this.originalRow = null;
                }
            }
        }

        /// <summary>
        /// A number representing a version of the underlying <see cref="Row"/>.
        ///
        /// It is expected that this value will change when the values of <see cref="Row"/> change.
        /// It is expected that it won't change when only <see cref="IsNew"/> and/or <see cref="IsDirty"/> change.
        ///
        /// This number can be used, for instance, to detect whether something has changed in this object while the user was editing it in the UI.
        /// This number can also be used to execute "compare-and-set-if-not-changed" types of updates.
        /// </summary>
        public long Version
        {
            // Unix-epoch ticks of the row's `serverChangeDate`. This value changes only when that
            // stored date changes, not when `IsNew` or `IsDirty` flip.
            get { return this.Row.serverChangeDate.ToUnixTimeTicks(); }
        }

        /// <summary>
        /// Indicates whether this object already exists in the database or not
        /// </summary>
        public bool IsNew { get; protected set; }

        /// <summary>
        /// Indicates whether this object contains unsaved changes
        /// </summary>
        public bool IsDirty
        {
            get
            {
                // A new object counts as dirty even with no edits. An existing one is dirty when
                // its row no longer `Equals` the snapshot.
                if (this.IsNew)
                    return true;
                if (!this.row.Equals(this.originalRow))
                    return true;
                return false;
            }
        }

        #endregion

        /// <returns><c>true</c> if the given ID is something that could be considered undefined.</returns>
        public static bool IsUndefinedId(Guid id)
        {
            // Only `Guid.Empty` counts as undefined.
            return id.Equals(Guid.Empty);
        }

        public static AuditLogAction Load(Guid id)
        {
            // The cast reaches the generic `select`; if it returns null, the overload below
            // returns null too.
            return Load(((IDataAccessBase<RowClasses.AuditLogAction_rowdata>)Database.Instance.AuditLogAction).select(id));
        }

        public static AuditLogAction Load(RowClasses.AuditLogAction_rowdata row)
        {
            // A missing row yields null rather than an empty domain object, so callers must check
            // the result.
            if (row == null)
                return null;

            // A fresh instance has `IsNew` false, so assigning `Row` next takes the snapshot.
            var result = new AuditLogAction();
            result.Row = row;
            return result;
        }

        public void Save(bool logChanges)
        {
            // Audit entries are built before the write, while `originalRow` still holds the
            // pre-save state to diff against.
            if (logChanges)
            {
                PopulateAuditItems(false);
                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }
            if (this.IsNew)
            {
                try
                {
                    Database.Instance.AuditLogAction.insert(this.Row);
                }
                catch (Exception)
                {
                    throw;
                }
                // Reached only after `insert` returns, so a failed insert leaves the object new
                // and a later `Save` tries the insert again.
                this.IsNew = false;
            }
            else
            {
                Database.Instance.AuditLogAction.update(this.Row);
            }
            // Refreshing the snapshot makes `IsDirty` false and makes the next audit diff against
            // what was just saved.
            this.originalRow = this.row.Clone(false);
        }

        public void Delete()
        {
            Delete(true);
        }

        /// <summary>
        /// Audit entries are built in delete mode, so each field is logged as its old value
        /// changing to empty. The object's `row` and `IsNew` are left untouched after the row is
        /// removed.
        /// </summary>
        public void Delete(bool logChanges)
        {
            if (logChanges)
            {
                this.PopulateAuditItems(true);
                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }
            ((IDataAccessBase<RowClasses.AuditLogAction_rowdata>)Database.Instance.AuditLogAction).delete(this.Row.id, true);
        }

        /// <summary>
        /// Produces one entry per field in one of three modes. With no snapshot, every field is
        /// logged as going from empty to its value. With no current row, or when `hardDelete` is
        /// true, every field is logged as going from its snapshot value to empty. Otherwise only
        /// fields whose text differs from the snapshot are logged. The first mode is taken whenever
        /// the snapshot is null, even if `hardDelete` is true.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete)
        {
            // Audit current user with original user as preference, can flip this if the identity becomes more important
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            this.auditItems.Clear();
            // With neither a row nor a snapshot there is nothing to describe, and the buffer stays
            // empty.
            if (this.Row == null && this.originalRow == null)
            {
                return;
            }

            // Links each entry to the surrounding audit action when an `AuditContext` with an
            // action exists; otherwise it is null.
            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var objectType = AuditLog.GetLoggingType(this.LoggingType);

            // In delete mode the current row may be null, so the id falls back to the snapshot.
            var objectId = Row != null ?
                Row.id :
                originalRow.id;

            if (this.originalRow == null)
            {
                // Overload choice follows the argument types. Guid-typed fields, passed with
                // `default(Guid?)`, bind to the `Guid?` overload; strings, dates, booleans and
                // other values bind to the `object` overload.
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.AuditLogAction.Id, default(Guid?), this.Row.id, true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "description", AuditLogControlIds.AuditLogAction.Description, null, this.Row.description, true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.AuditLogAction.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "actionDate", AuditLogControlIds.AuditLogAction.ActionDate, null, this.Row.actionDate, true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "centralDate", AuditLogControlIds.AuditLogAction.CentralDate, null, this.Row.centralDate, true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "deviceFk", AuditLogControlIds.AuditLogAction.DeviceFk, default(Guid?), this.Row.deviceFk, true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "clientIp", AuditLogControlIds.AuditLogAction.ClientIp, null, this.Row.clientIp, true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "objectId", AuditLogControlIds.AuditLogAction.ObjectId, default(Guid?), this.Row.objectId, true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "unitFk", AuditLogControlIds.AuditLogAction.UnitFk, default(Guid?), this.Row.unitFk, true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "staffUserFk", AuditLogControlIds.AuditLogAction.StaffUserFk, default(Guid?), this.Row.staffUserFk, true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "clientId", AuditLogControlIds.AuditLogAction.ClientId, null, this.Row.clientId, true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "rolledBack", AuditLogControlIds.AuditLogAction.RolledBack, null, this.Row.rolledBack, true, auditLogActionId); ;
                return;
            }
            // `logAll` is true in this branch too, so a field that was already empty is still
            // recorded.
            if (this.Row == null || hardDelete)
            {
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.AuditLogAction.Id, this.originalRow.id, default(Guid?), true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "description", AuditLogControlIds.AuditLogAction.Description, this.originalRow.description, null, true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.AuditLogAction.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "actionDate", AuditLogControlIds.AuditLogAction.ActionDate, this.originalRow.actionDate, null, true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "centralDate", AuditLogControlIds.AuditLogAction.CentralDate, this.originalRow.centralDate, null, true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "deviceFk", AuditLogControlIds.AuditLogAction.DeviceFk, this.originalRow.deviceFk, default(Guid?), true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "clientIp", AuditLogControlIds.AuditLogAction.ClientIp, this.originalRow.clientIp, null, true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "objectId", AuditLogControlIds.AuditLogAction.ObjectId, this.originalRow.objectId, default(Guid?), true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "unitFk", AuditLogControlIds.AuditLogAction.UnitFk, this.originalRow.unitFk, default(Guid?), true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "staffUserFk", AuditLogControlIds.AuditLogAction.StaffUserFk, this.originalRow.staffUserFk, default(Guid?), true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "clientId", AuditLogControlIds.AuditLogAction.ClientId, this.originalRow.clientId, null, true, auditLogActionId); ;
                this.AddAuditItemIfRequired(identity, objectId, objectType, "rolledBack", AuditLogControlIds.AuditLogAction.RolledBack, this.originalRow.rolledBack, null, true, auditLogActionId); ;
                return;
            }
            // `logAll` false: each call compares old and new text and adds an entry only when they
            // differ.
            this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.AuditLogAction.Id, this.originalRow.id, this.Row.id, false, auditLogActionId); ;
            this.AddAuditItemIfRequired(identity, objectId, objectType, "description", AuditLogControlIds.AuditLogAction.Description, this.originalRow.description, this.Row.description, false, auditLogActionId); ;
            this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.AuditLogAction.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId); ;
            this.AddAuditItemIfRequired(identity, objectId, objectType, "actionDate", AuditLogControlIds.AuditLogAction.ActionDate, this.originalRow.actionDate, this.Row.actionDate, false, auditLogActionId); ;
            this.AddAuditItemIfRequired(identity, objectId, objectType, "centralDate", AuditLogControlIds.AuditLogAction.CentralDate, this.originalRow.centralDate, this.Row.centralDate, false, auditLogActionId); ;
            this.AddAuditItemIfRequired(identity, objectId, objectType, "deviceFk", AuditLogControlIds.AuditLogAction.DeviceFk, this.originalRow.deviceFk, this.Row.deviceFk, false, auditLogActionId); ;
            this.AddAuditItemIfRequired(identity, objectId, objectType, "clientIp", AuditLogControlIds.AuditLogAction.ClientIp, this.originalRow.clientIp, this.Row.clientIp, false, auditLogActionId); ;
            this.AddAuditItemIfRequired(identity, objectId, objectType, "objectId", AuditLogControlIds.AuditLogAction.ObjectId, this.originalRow.objectId, this.Row.objectId, false, auditLogActionId); ;
            this.AddAuditItemIfRequired(identity, objectId, objectType, "unitFk", AuditLogControlIds.AuditLogAction.UnitFk, this.originalRow.unitFk, this.Row.unitFk, false, auditLogActionId); ;
            this.AddAuditItemIfRequired(identity, objectId, objectType, "staffUserFk", AuditLogControlIds.AuditLogAction.StaffUserFk, this.originalRow.staffUserFk, this.Row.staffUserFk, false, auditLogActionId); ;
            this.AddAuditItemIfRequired(identity, objectId, objectType, "clientId", AuditLogControlIds.AuditLogAction.ClientId, this.originalRow.clientId, this.Row.clientId, false, auditLogActionId); ;
            this.AddAuditItemIfRequired(identity, objectId, objectType, "rolledBack", AuditLogControlIds.AuditLogAction.RolledBack, this.originalRow.rolledBack, this.Row.rolledBack, false, auditLogActionId); ;
        }

        /// <summary>
        /// Converts both values with the invariant culture so the text compared and stored does not
        /// depend on the thread's culture; null becomes an empty string. Change detection is by
        /// text alone, so two values that print the same count as unchanged.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldValueString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            var newValueString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
            if (logAll || oldValueString != newValueString)
            {
                // This overload passes `default(Guid?)` for the extra `LogItems` argument; only
                // the `Guid?` overload fills it.
                AuditLog.LogItems auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), default(Guid?), auditLogActionId);
                this.auditItems.Add(auditItem);
            }
        }

        /// <summary>
        /// Guid form of the overload above. A missing value becomes an empty string, so null to `G`
        /// logs "" to `G`'s text. It also hands the raw new Guid to `LogItems`, which is null in
        /// delete mode.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            var newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
            if (logAll || oldValueString != newValueString)
            {
                AuditLog.LogItems auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                this.auditItems.Add(auditItem);
            }
        }

        /// <summary>
        /// One step of the set calculation in `CountAssessmentsCreatedWithImaging`. `Include` true
        /// adds the query's assessment ids, false removes them.
        /// </summary>
        private sealed class AssessmentsCreatedQueryData
        {
            public AuditAction Action { get; }
            public MetricImageType ImageType { get; }
            public bool Include { get; }

            public AssessmentsCreatedQueryData(AuditAction action, MetricImageType imageType, bool include)
            {
                Action = action;
                ImageType = imageType;
                Include = include;
            }
        }
    }
}
