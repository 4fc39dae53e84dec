/*
 * Represents one image in a surface model image set as a domain object that can be created, looked
 * up by set and index, saved, soft- or hard-deleted, and audited. A loaded instance keeps a
 * snapshot of its row in originalRow. PopulateAuditItems compares the snapshot with the current
 * row and fills the shared auditItems list through the AddAuditItemIfRequired overloads. Save and
 * Delete pass that list to AuditLog.LogChanges before they call the database. State, job id, error
 * log and the deleted flag can be edited through properties, while the set and the index are fixed
 * once the row exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Claims;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using NodaTime;

namespace Silhouette.DataAccess.Domain;

/// <summary>
/// Every accessor goes through the row, either as the row field or as the Row property, which
/// return the same object. Each one throws if no row has been set.
/// </summary>
public class SurfaceModelImage : IDomainObject, ISoftDeletableDomainObject, IVersioned
{
    public Guid Id => Row.id;
    public LoggingType LoggingType => LoggingType.SurfaceModelImage;

    private SurfaceModelImage_rowdata row;
    private SurfaceModelImage_rowdata originalRow;

    /// <summary>
    /// Set and index have getters only, so their values come from CreateNew or from the loaded row.
    /// </summary>
    public Guid SurfaceModelImageSetId => row.surfaceModelImageSetFk;

    public int ImageIndex => row.imageIndex;

    /// <summary>
    /// State is stored as an int and cast in both directions. A stored number with no matching enum
    /// member still reads back as that raw value, with no check.
    /// </summary>
    public SurfaceModelImageStatus State { get => (SurfaceModelImageStatus)row.state; set => row.state = (int)value; }

    public string FeatureExtractionJobId { get => row.featureExtractionJobId; set => row.featureExtractionJobId = value; }

    public string ErrorLog { get => row.errorLog; set => row.errorLog = value; }

    /// <summary>
    /// Setting IsDeleted changes only the in-memory row. The change is persisted by a later Save.
    /// </summary>
    public bool IsDeleted { get => row.isDeleted; set => row.isDeleted = value; }

    /// <summary>
    /// The snapshot is taken only when IsNew is false at the moment of assignment. A null or new
    /// row leaves originalRow null, and PopulateAuditItems treats that as an added object.
    /// </summary>
    public SurfaceModelImage_rowdata Row
    {
        get => row;
        internal set
        {
            row = value;

            if (value != null && (!this.IsNew))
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
    /// Converts the row's server change timestamp to Unix ticks, so Version moves whenever that
    /// stored date changes.
    /// </summary>
    public long Version => Row.serverChangeDate.ToUnixTimeTicks();

    public bool IsNew { get; protected set; }

    /// <summary>
    /// Any unsaved object counts as dirty. For a loaded object the answer depends on the row type's
    /// Equals against the snapshot.
    /// </summary>
    public bool IsDirty =>
        this.IsNew ||
        !row.Equals(originalRow);

    /// <summary>
    /// The list is cleared at the start of each PopulateAuditItems call, so it holds only the
    /// latest Save's or Delete's entries.
    /// </summary>
    private readonly List<AuditLog.LogItems> auditItems = new();

    /// <summary>
    /// Assigns the row field directly in the initializer, which bypasses the Row setter, so
    /// originalRow stays null. The first Save therefore inserts the row and audits it as Added.
    /// Example: CreateNew(setId, 2, state) gives a row with imageIndex 2 and the state stored as
    /// its int value, and every other column keeps the row type's defaults.
    /// </summary>
    public static SurfaceModelImage CreateNew(Guid surfaceModelImageSetId, int imageIndex, SurfaceModelImageStatus state)
    {
        var temp = new SurfaceModelImage()
        {
            IsNew = true,
            row = new SurfaceModelImage_rowdata()
            {
                surfaceModelImageSetFk = surfaceModelImageSetId,
                imageIndex = imageIndex,
                state = (int)state
            }
        };

        return temp;
    }

    /// <summary>
    /// Returns null when the set has no image at that index, because Load turns a null row into
    /// null.
    /// </summary>
    public static SurfaceModelImage SelectByImageSetAndIndex(Guid surfaceModelImageSetId, int imageIndex)
    {
        var row = Database.Instance.SurfaceModelImage.SelectByImageSetAndIndex(surfaceModelImageSetId, imageIndex);

        return Load(row);
    }

    /// <summary>
    /// ConvertAll binds Load to its row overload, so each row is wrapped with its own snapshot. An
    /// empty result from the database gives an empty list.
    /// </summary>
    public static IList<SurfaceModelImage> SelectByImageSet(Guid surfaceModelImageSetId)
    {
        var rows = Database.Instance.SurfaceModelImage.SelectByImageSet(surfaceModelImageSetId);
        return rows.ConvertAll(Load);
    }

    /// <summary>
    /// Passes the optional state to the database layer unchanged, null included. No filtering or
    /// counting happens here.
    /// </summary>
    public static int CountBySet(Guid surfaceModelImageSetId, SurfaceModelImageStatus? state = null)
    {
        return Database.Instance.SurfaceModelImage.CountBySet(surfaceModelImageSetId, state);
    }

    public static bool IsUndefinedId(Guid id) => id.Equals(Guid.Empty);

    /// <summary>
    /// Selects by id and hands the row, or null, to the row overload.
    /// </summary>
    public static SurfaceModelImage Load(Guid id) => Load(Database.Instance.SurfaceModelImage.select(id));

    /// <summary>
    /// Wraps an existing row as a loaded object with a snapshot. A null row returns null.
    /// </summary>
    public static SurfaceModelImage Load(SurfaceModelImage_rowdata row)
    {
        if (row == null)
            return null;

        SurfaceModelImage temp = new SurfaceModelImage();
        temp.Row = row;

        return temp;
    }

    /// <summary>
    /// When logging is on, the audit entries are written before the insert or update, so they
    /// describe the change about to be persisted. IsNew is cleared only after the insert returns,
    /// and the catch rethrows the original exception unchanged. The snapshot is then copied again
    /// from row, so IsDirty becomes false and the next audit compares against the saved state.
    /// </summary>
    public void Save(bool logChanges)
    {
        if (logChanges)
        {
            PopulateAuditItems(false);

            if (auditItems.Count > 0)
            {
                AuditLog.LogChanges(auditItems);
            }
        }

        if (IsNew)
        {
            try
            {
                Database.Instance.SurfaceModelImage.insert(Row);
            }
            catch (Exception e)
            {
                throw;
            }

            this.IsNew = false;
        }
        else
        {
            Database.Instance.SurfaceModelImage.update(Row);
        }

        originalRow = row.Clone(false);
    }

    /// <summary>
    /// Always writes audit entries. hardDelete is passed through to pick soft or hard deletion.
    /// </summary>
    public void Delete(bool hardDelete) => Delete(hardDelete, true);

    /// <summary>
    /// For a soft delete, the row is marked isDeleted before the audit is built. The Edited branch
    /// then sees isDeleted change from False to True and logs it together with any other unsaved
    /// edits. A hard delete takes the Deleted branch and logs every field's old value. The
    /// in-memory flag is set only on the logging path, and the database call receives only the id
    /// and hardDelete.
    /// </summary>
    public void Delete(bool hardDelete, bool logChanges)
    {
        if (logChanges)
        {
            if (!hardDelete)
            {
                this.row.isDeleted = true;
            }

            PopulateAuditItems(hardDelete);

            if (auditItems.Count > 0)
            {
                AuditLog.LogChanges(auditItems);
            }
        }

        Database.Instance.SurfaceModelImage.delete(this.Row.id, hardDelete);
    }

    /// <summary>
    /// Gets the acting user from the current audit context, or from the current claims principal
    /// when there is no context user. Added logs all fields with an empty old value. Deleted (Row
    /// null, or hardDelete) logs all old values with an empty new value. Edited logs only the
    /// fields whose text differs. Example: state going from 1 to 2 and errorLog from null to
    /// "timeout" gives two entries, "1" to "2" and "" to "timeout", while unchanged fields add
    /// nothing.
    /// </summary>
    void PopulateAuditItems(bool hardDelete)
    {
        AuditLogUser userIdentity = Audit.AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

        auditItems.Clear();

        if (Row == null && originalRow == null) return;

        var auditLogActionId = Audit.AuditContext.Current?.AuditAction?.AuditLogActionId;
        var objectType = AuditLog.GetLoggingType(this.LoggingType);
        // Falls back to the snapshot's id when Row is null, so a deleted image still has an id to
        // log against.
        var objectId = Row != null ? Row.id : originalRow.id;

        // Added
        if (originalRow == null)
        {
            // Id
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "id", AuditLogControlIds.SurfaceModelImage.Id, default(Guid?), this.Row.id, true, auditLogActionId);

            // surfaceModelImageSetFk
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "surfaceModelImageSetFk", AuditLogControlIds.SurfaceModelImage.SurfaceModelImageSetFk, default(Guid?), this.Row.surfaceModelImageSetFk, true, auditLogActionId);

            // imageIndex
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "imageIndex", AuditLogControlIds.SurfaceModelImage.ImageIndex, (int?)null, this.Row.imageIndex, true, auditLogActionId);

            // state
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "state", AuditLogControlIds.SurfaceModelImage.State, (int?)null, this.Row.state, true, auditLogActionId);

            // overridenParameters
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "overridenParameters", AuditLogControlIds.SurfaceModelImage.OverridenParameters, (object)null, (object)this.Row.overridenParameters, true, auditLogActionId);

            // processResult
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "processResult", AuditLogControlIds.SurfaceModelImage.ProcessResult, (string)null, this.Row.processResult, true, auditLogActionId);

            // errorLog
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "errorLog", AuditLogControlIds.SurfaceModelImage.ErrorLog, (string)null, this.Row.errorLog, true, auditLogActionId);

            // modSyncState
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "modSyncState", AuditLogControlIds.SurfaceModelImage.ModSyncState, (byte?)null, this.Row.modSyncState, true, auditLogActionId);

            // isDeleted
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "isDeleted", AuditLogControlIds.SurfaceModelImage.IsDeleted, (bool?)null, this.Row.isDeleted, true, auditLogActionId);

            // featureExtractionJobId
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "featureExtractionJobId", AuditLogControlIds.SurfaceModelImage.FeatureExtractionJobId, (string)null, this.Row.featureExtractionJobId, true, auditLogActionId);
        }
        // Deleted
        else if ((Row == null) || hardDelete)
        {
            // Id
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "id", AuditLogControlIds.SurfaceModelImage.Id, originalRow.id, default(Guid?), true, auditLogActionId);

            // surfaceModelImageSetFk
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "surfaceModelImageSetFk", AuditLogControlIds.SurfaceModelImage.SurfaceModelImageSetFk, originalRow.surfaceModelImageSetFk, default(Guid?), true, auditLogActionId);

            // imageIndex
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "imageIndex", AuditLogControlIds.SurfaceModelImage.ImageIndex, originalRow.imageIndex, (int?)null, true, auditLogActionId);

            // state
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "state", AuditLogControlIds.SurfaceModelImage.State, originalRow.state, (int?)null, true, auditLogActionId);

            // overridenParameters
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "overridenParameters", AuditLogControlIds.SurfaceModelImage.OverridenParameters, (object)originalRow.overridenParameters, (object)null, true, auditLogActionId);

            // processResult
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "processResult", AuditLogControlIds.SurfaceModelImage.ProcessResult, originalRow.processResult, (string)null, true, auditLogActionId);

            // errorLog
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "errorLog", AuditLogControlIds.SurfaceModelImage.ErrorLog, originalRow.errorLog, (string)null, true, auditLogActionId);

            // modSyncState
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "modSyncState", AuditLogControlIds.SurfaceModelImage.ModSyncState, originalRow.modSyncState, (byte?)null, true, auditLogActionId);

            // isDeleted
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "isDeleted", AuditLogControlIds.SurfaceModelImage.IsDeleted, originalRow.isDeleted, (bool?)null, true, auditLogActionId);

            // featureExtractionJobId
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "featureExtractionJobId", AuditLogControlIds.SurfaceModelImage.FeatureExtractionJobId, originalRow.featureExtractionJobId, (string)null, true, auditLogActionId);
        }
        // Edited
        else
        {
            // Id
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "id", AuditLogControlIds.SurfaceModelImage.Id, originalRow.id, this.Row.id, false, auditLogActionId);

            // surfaceModelImageSetFk
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "surfaceModelImageSetFk", AuditLogControlIds.SurfaceModelImage.SurfaceModelImageSetFk, originalRow.surfaceModelImageSetFk, this.Row.surfaceModelImageSetFk, false, auditLogActionId);

            // imageIndex
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "imageIndex", AuditLogControlIds.SurfaceModelImage.ImageIndex, originalRow.imageIndex, this.Row.imageIndex, false, auditLogActionId);

            // state
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "state", AuditLogControlIds.SurfaceModelImage.State, originalRow.state, this.Row.state, false, auditLogActionId);

            // overridenParameters
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "overridenParameters", AuditLogControlIds.SurfaceModelImage.OverridenParameters, (object)originalRow.overridenParameters, (object)this.Row.overridenParameters, false, auditLogActionId);

            // processResult
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "processResult", AuditLogControlIds.SurfaceModelImage.ProcessResult, originalRow.processResult, this.Row.processResult, false, auditLogActionId);

            // errorLog
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "errorLog", AuditLogControlIds.SurfaceModelImage.ErrorLog, originalRow.errorLog, this.Row.errorLog, false, auditLogActionId);

            // modSyncState
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "modSyncState", AuditLogControlIds.SurfaceModelImage.ModSyncState, originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);

            // isDeleted
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "isDeleted", AuditLogControlIds.SurfaceModelImage.IsDeleted, originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);

            // featureExtractionJobId
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "featureExtractionJobId", AuditLogControlIds.SurfaceModelImage.FeatureExtractionJobId, originalRow.featureExtractionJobId, this.Row.featureExtractionJobId, false, auditLogActionId);
        }
    }

    /// <summary>
    /// Handles the int, byte, bool and string fields, and also overridenParameters, whose explicit
    /// object casts select this overload whatever its declared type is. Values become
    /// invariant-culture strings, with null as an empty string, so errorLog going from null to ""
    /// compares equal and is not logged as an edit. Example: imageIndex 3 against 3 gives "3" and
    /// "3", which is skipped unless logAll is true.
    /// </summary>
    void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
    {
        // The invariant culture keeps number formatting independent of the thread's culture, so
        // the same value always gives the same text.
        var oldValueString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
        var newValueString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

        if (logAll || (oldValueString != newValueString))
        {
            // Each item reads the NodaTime system clock on its own, so items from a single call
            // can carry slightly different times.
            var auditItem = new AuditLog.LogItems(
                objectId: objectId,
                identity: identity,
                auditLogControlId: auditLogControlId,
                objectProperty: objectProperty,
                oldValue: oldValueString,
                newValue: newValueString,
                logDateTime: SystemClock.Instance.GetCurrentInstant(),
                auditLogActionId: auditLogActionId);

            auditItems.Add(auditItem);
        }
    }

    /// <summary>
    /// Guid overload with the same empty-for-null rule. The new value also goes to newValueObjectId,
    /// which is null when a row is deleted.
    /// </summary>
    void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
    {
        // Guid.ToString() with no format gives the hyphenated 32-digit form, so an unchanged set
        // id always compares equal and is skipped when editing.
        var oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
        var newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

        if (logAll || (oldValueString != newValueString))
        {
            var auditItem = new AuditLog.LogItems(
                objectId: objectId,
                identity: identity,
                auditLogControlId: auditLogControlId,
                objectProperty: objectProperty,
                oldValue: oldValueString,
                newValue: newValueString,
                logDateTime: SystemClock.Instance.GetCurrentInstant(),
                auditLogActionId: auditLogActionId,
                newValueObjectId: newValue);

            auditItems.Add(auditItem);
        }
    }
}
