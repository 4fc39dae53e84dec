/*
 * Wraps one staff user's settings row as a domain object that knows whether it is new or changed
 * and writes audit entries when it is saved or deleted. CreateNew, SelectByUserId and Load all
 * assign the Row property, whose setter copies a loaded row into originalRow as a snapshot. Save
 * and Delete can call PopulateAuditItems, which compares Row with that snapshot and fills the
 * shared auditItems list through the AddAuditItemIfRequired overloads. That list then goes to
 * AuditLog.LogChanges before the database call. After a save the snapshot is taken again, so later
 * audits compare against the last persisted state.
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
/// Id, Version and every settings property read through Row, so each of them throws
/// NullReferenceException if Row has not been set.
/// </summary>
public class StaffUserSettings : IDomainObject, INonSoftDeletableDomainObject, IVersioned
{
    public Guid Id => Row.id;
    public LoggingType LoggingType => LoggingType.StaffUserSettings;

    /// <summary>
    /// row holds the current, editable values. originalRow holds the copy taken at load or at the
    /// last save, and it stays null for an object not yet inserted. PopulateAuditItems picks its
    /// Added, Deleted or Edited branch by checking which of the two is null.
    /// </summary>
    private StaffUserSettings_rowdata row;
    private StaffUserSettings_rowdata originalRow;

    public Guid? LastNetwork
    {
        get => Row.lastNetworkFk;
        set => Row.lastNetworkFk = value;
    }

    public bool ShowMobile2DFirstUse
    {
        get => Row.showMobile2DFirstUse;
        set => Row.showMobile2DFirstUse = value;
    }

    public bool ShowMobile3DFirstUse
    {
        get => Row.showMobile3DFirstUse;
        set => Row.showMobile3DFirstUse = value;
    }

    public DateTimeOffset? LastQueuedWelcomeEmailDate
    {
        get => Row.lastQueuedWelcomeEmailDate;
        set => Row.lastQueuedWelcomeEmailDate = value;
    }

    public Guid? DefaultFiducialTypeFk
    {
        get => Row.defaultFiducialTypeFk;
        set => Row.defaultFiducialTypeFk = value;
    }

    /// <summary>
    /// The setter takes the snapshot only when IsNew is already false at the moment of assignment.
    /// Code that creates a new object must therefore set IsNew before Row, as CreateNew does. If
    /// Row were set first, the fresh row would get a snapshot, Save would still insert it, but the
    /// audit would take the Edited branch instead of Added.
    /// </summary>
    public StaffUserSettings_rowdata Row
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
    /// Converts the row's server change timestamp to Unix ticks, so Version changes whenever that
    /// stored date changes.
    /// </summary>
    public long Version => Row.serverChangeDate.ToUnixTimeTicks();

    public bool IsNew { get; protected set; }

    /// <summary>
    /// Any unsaved object counts as dirty. For a loaded object the answer depends on how the row
    /// type's Equals compares the current row with the snapshot.
    /// </summary>
    public bool IsDirty =>
        this.IsNew ||
        !row.Equals(originalRow);

    /// <summary>
    /// The list is reused between calls. PopulateAuditItems clears it first, so it holds only the
    /// entries built for the most recent Save or Delete.
    /// </summary>
    private readonly List<AuditLog.LogItems> auditItems = new();

    /// <summary>
    /// The private constructor forces callers to use CreateNew, SelectByUserId or Load, and each of
    /// those sets Row.
    /// </summary>
    private StaffUserSettings() { }

    /// <summary>
    /// Both first-use flags start true, while every other column keeps the row type's defaults.
    /// IsNew is set before Row, so the setter leaves originalRow null. The first Save then inserts
    /// the row and audits it through the Added branch.
    /// </summary>
    public static StaffUserSettings CreateNew(Guid staffUserId)
    {
        StaffUserSettings temp = new StaffUserSettings();
        var newRow = new StaffUserSettings_rowdata()
        {
            staffUserFk = staffUserId,
            showMobile2DFirstUse = true,
            showMobile3DFirstUse = true
        };

        temp.IsNew = true;
        temp.Row = newRow;

        return temp;
    }

    /// <summary>
    /// Returns null when the user has no settings row. Otherwise the object initializer sets Row
    /// while IsNew is still false, so a snapshot is taken and later edits are audited as changes.
    /// </summary>
    public static StaffUserSettings SelectByUserId(Guid userId)
    {
        var action = Database.Instance.StaffUserSettings.SelectByUserId(userId);
        return action == null ? null : new StaffUserSettings
        {
            Row = action
        };
    }

    /// <summary>
    /// Compares against Guid.Empty only and makes no database lookup.
    /// </summary>
    public static bool IsUndefinedId(Guid id) => id.Equals(Guid.Empty);

    public static StaffUserSettings Load(Guid id) => Load(Database.Instance.StaffUserSettings.select(id));

    /// <summary>
    /// Wraps an existing row as a loaded object. A null row, for example from a select that found
    /// nothing, returns null instead of an object.
    /// </summary>
    public static StaffUserSettings Load(StaffUserSettings_rowdata row)
    {
        if (row == null)
            return null;

        StaffUserSettings temp = new StaffUserSettings();
        temp.Row = row;

        return temp;
    }


    /// <summary>
    /// When logging is on, the audit entries are built and written before the database call, so
    /// they describe the change about to be persisted. An insert clears IsNew only if it returns
    /// without throwing, and the catch rethrows the original exception unchanged. In both the
    /// insert and update cases, originalRow is then copied again from row. That makes IsDirty
    /// false, and the next audit compares against what was just saved.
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
                Database.Instance.StaffUserSettings.insert(Row);
            }
            catch (Exception e)
            {
                throw;
            }

            this.IsNew = false;
        }
        else
        {
            Database.Instance.StaffUserSettings.update(Row);
        }

        originalRow = row.Clone(false);
    }

    /// <summary>
    /// The parameterless form always writes audit entries.
    /// </summary>
    public void Delete() => Delete(true);

    /// <summary>
    /// Audit entries are built with hardDelete set to true, so a loaded object takes the Deleted
    /// branch and logs every field's old value with an empty new value. The database delete uses
    /// only the id of Row and always passes true as its second argument.
    /// </summary>
    public void Delete(bool logChanges)
    {
        if (logChanges)
        {
            PopulateAuditItems(true);

            if (auditItems.Count > 0)
            {
                AuditLog.LogChanges(auditItems);
            }
        }

        Database.Instance.StaffUserSettings.delete(this.Row.id, true);
    }

    /// <summary>
    /// Gets the acting user from the current audit context, or from the current claims principal
    /// when there is no context user. Added (no snapshot) logs every field with an empty old value.
    /// Deleted (Row missing, or hardDelete) logs every field's old value with an empty new value.
    /// Edited logs only the fields whose string form has changed. Example: if lastNetworkFk on a
    /// loaded row goes from null to a Guid, one entry is produced, with an empty old value and the
    /// Guid text as the new value, and every other field is skipped.
    /// </summary>
    void PopulateAuditItems(bool hardDelete)
    {
        AuditLogUser userIdentity = Audit.AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

        auditItems.Clear();

        if (Row == null && originalRow == null) return;

        var auditLogActionId = Audit.AuditContext.Current?.AuditAction?.AuditLogActionId;
        var objectType = AuditLog.GetLoggingType(this.LoggingType);
        // Falls back to the snapshot's id when Row is null, so a removed row still has an id to
        // log against.
        var objectId = Row != null ? Row.id : originalRow.id;

        // Added
        if (originalRow == null)
        {
            // Id
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "id", AuditLogControlIds.StaffUserSettings.Id, default(Guid?), this.Row.id, true, auditLogActionId);

            // StaffUserFk
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "staffUserFk", AuditLogControlIds.StaffUserSettings.StaffUserFk, default(Guid?), this.Row.staffUserFk, true, auditLogActionId);

            // lastNetworkFk
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "lastNetworkFk", AuditLogControlIds.StaffUserSettings.LastNetworkFk, default(Guid?), this.Row.lastNetworkFk, true, auditLogActionId);

            // lastQueuedWelcomeEmailDate
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "lastQueuedWelcomeEmailDate", AuditLogControlIds.StaffUserSettings.LastQueuedWelcomeEmailDate, (DateTimeOffset?)null, this.Row.lastQueuedWelcomeEmailDate, true, auditLogActionId);

            // showMobile2DFirstUse
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "showMobile2DFirstUse", AuditLogControlIds.StaffUserSettings.ShowMobile2DFirstUse, (bool?)null, this.Row.showMobile2DFirstUse, true, auditLogActionId);

            // showMobile3DFirstUse
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "showMobile3DFirstUse", AuditLogControlIds.StaffUserSettings.ShowMobile3DFirstUse, (bool?)null, this.Row.showMobile3DFirstUse, true, auditLogActionId);

            // defaultFiducialTypeFk
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "defaultFiducialTypeFk", AuditLogControlIds.StaffUserSettings.DefaultFiducialTypeFk, default(Guid?), this.Row.defaultFiducialTypeFk, true, auditLogActionId);

            // modSyncState
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "modSyncState", AuditLogControlIds.StaffUserSettings.ModSyncState, (byte?)null, this.Row.modSyncState, true, auditLogActionId);
        }
        // Deleted
        else if ((Row == null) || hardDelete)
        {
            // Id
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "id", AuditLogControlIds.StaffUserSettings.Id, originalRow.id, default(Guid?), true, auditLogActionId);

            // StaffUserFk
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "staffUserFk", AuditLogControlIds.StaffUserSettings.StaffUserFk, originalRow.staffUserFk, default(Guid?), true, auditLogActionId);

            // lastNetworkFk
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "lastNetworkFk", AuditLogControlIds.StaffUserSettings.LastNetworkFk, originalRow.lastNetworkFk, default(Guid?), true, auditLogActionId);

            // lastQueuedWelcomeEmailDate
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "lastQueuedWelcomeEmailDate", AuditLogControlIds.StaffUserSettings.LastQueuedWelcomeEmailDate, originalRow.lastQueuedWelcomeEmailDate, (DateTimeOffset?)null, true, auditLogActionId);

            // showMobile2DFirstUse
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "showMobile2DFirstUse", AuditLogControlIds.StaffUserSettings.ShowMobile2DFirstUse, originalRow.showMobile2DFirstUse, (bool?)null, true, auditLogActionId);

            // showMobile3DFirstUse
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "showMobile3DFirstUse", AuditLogControlIds.StaffUserSettings.ShowMobile3DFirstUse, originalRow.showMobile3DFirstUse, (bool?)null, true, auditLogActionId);

            // defaultFiducialTypeFk
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "defaultFiducialTypeFk", AuditLogControlIds.StaffUserSettings.DefaultFiducialTypeFk, originalRow.defaultFiducialTypeFk, default(Guid?), true, auditLogActionId);

            // modSyncState
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "modSyncState", AuditLogControlIds.StaffUserSettings.ModSyncState, originalRow.modSyncState, (byte?)null, true, auditLogActionId);
        }
        // Edited
        else
        {
            // Id
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "id", AuditLogControlIds.StaffUserSettings.Id, originalRow.id, this.Row.id, false, auditLogActionId);

            // StaffUserFk
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "staffUserFk", AuditLogControlIds.StaffUserSettings.StaffUserFk, originalRow.staffUserFk, this.Row.staffUserFk, false, auditLogActionId);

            // lastNetworkFk
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "lastNetworkFk", AuditLogControlIds.StaffUserSettings.LastNetworkFk, originalRow.lastNetworkFk, this.Row.lastNetworkFk, false, auditLogActionId);

            // lastQueuedWelcomeEmailDate
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "lastQueuedWelcomeEmailDate", AuditLogControlIds.StaffUserSettings.LastQueuedWelcomeEmailDate, originalRow.lastQueuedWelcomeEmailDate, this.Row.lastQueuedWelcomeEmailDate, false, auditLogActionId);

            // showMobile2DFirstUse
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "showMobile2DFirstUse", AuditLogControlIds.StaffUserSettings.ShowMobile2DFirstUse, originalRow.showMobile2DFirstUse, this.Row.showMobile2DFirstUse, false, auditLogActionId);

            // showMobile3DFirstUse
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "showMobile3DFirstUse", AuditLogControlIds.StaffUserSettings.ShowMobile3DFirstUse, originalRow.showMobile3DFirstUse, this.Row.showMobile3DFirstUse, false, auditLogActionId);

            // defaultFiducialTypeFk
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "defaultFiducialTypeFk", AuditLogControlIds.StaffUserSettings.DefaultFiducialTypeFk, originalRow.defaultFiducialTypeFk, this.Row.defaultFiducialTypeFk, false, auditLogActionId);

            // modSyncState
            AddAuditItemIfRequired(userIdentity, objectId, objectType, "modSyncState", AuditLogControlIds.StaffUserSettings.ModSyncState, originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
        }
    }

    /// <summary>
    /// Handles the bool, byte and DateTimeOffset fields, because Guid and Guid? arguments bind to
    /// the overload below. Both values become invariant-culture strings, with null as an empty
    /// string, and the decision rests on comparing those strings. Example: showMobile3DFirstUse
    /// going from true to false gives "True" and "False", which differ, so one item is added. When
    /// logAll is true, an item is added even if the two strings match.
    /// </summary>
    void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
    {
        // The invariant culture keeps the text of a DateTimeOffset the same whatever the current
        // thread's culture, so the comparison and the stored text do not vary between threads.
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
    /// Guid overload, picked for Guid and Guid? arguments, with the same empty-string rule for
    /// null. The new value is also passed as newValueObjectId, which is null on delete.
    /// </summary>
    void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
    {
        // Guid.ToString() with no format gives the hyphenated 32-digit form, so the same Guid
        // always produces identical text for the comparison.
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
