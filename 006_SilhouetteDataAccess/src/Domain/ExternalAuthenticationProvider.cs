/*
 * Wraps one database row holding a scheme and a display name as a domain object that can be
 * created, loaded, saved and deleted, with audit logging per field. Each instance keeps the live
 * row and a snapshot taken when the row is loaded or saved. IsDirty compares the two, and
 * PopulateAuditItems turns their differences into audit entries. Save and Delete first build and
 * send those entries when asked, then call the matching Database.Instance table method. Save
 * refreshes the snapshot after writing, so later comparisons start from the stored values.
 */
namespace Silhouette.DataAccess.Domain
{
    using Audit;
using Silhouette.AuditLog;
    using Silhouette.Common;
    using Silhouette.Shared;
    using System;
    using System.Collections.Generic;
    using System.Security.Claims;
    using Framework;
    using System.Security.Principal;
    using NodaTime;
    using System.Globalization;
    using Silhouette.Shared.Security;

    /// <summary>
    /// Business Object for <tt>ExternalAuthenticationProvider</tt>
    /// 
    /// </summary>
    [Serializable]
    public class ExternalAuthenticationProvider : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Holds the audit entries for the current Save or Delete. PopulateAuditItems clears and
        /// refills it on every call, so entries from an earlier call are never sent again.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        private Domain.RowClasses.ExternalAuthenticationProvider_rowdata row = null;

        /// <summary>
        /// Baseline from the last load or save. It stays null while the object is new, and
        /// PopulateAuditItems reads that as every field being created.
        /// </summary>
        private Domain.RowClasses.ExternalAuthenticationProvider_rowdata originalRow = null;

        /// <summary>
        /// Standard factory method
        /// </summary>
        /// <returns>New object instance</returns>
        public static ExternalAuthenticationProvider CreateNew(string scheme, string displayName)
        {
            // Object initializers run in order, so IsNew is already true when the Row setter runs
            // and no snapshot is taken. A fresh object therefore counts as dirty, and its first
            // save audits every field as created.
            return new ExternalAuthenticationProvider
            {
                IsNew = true,
                Row = new DataAccess.Domain.RowClasses.ExternalAuthenticationProvider_rowdata
                {
                    displayName = displayName,
                    scheme = scheme
                }
            };
        }



        /// <summary>
        /// displayName
        /// </summary>
        public string DisplayName
        {
            get
            {
                return Row.displayName;
            }
        }

        /// <summary>
        /// scheme
        /// </summary>
        public string Scheme
        {
            get
            {
                return Row.scheme;
            }
        }




        /// <summary>
        /// Gets Id.
        /// </summary>
        public Guid Id
        {
            get
            {
                return this.Row.id;
            }
        }


        /// <summary>
        /// Gets the LoggingType.
        /// </summary>
        public LoggingType LoggingType
        {
            get
            {
                return LoggingType.ExternalAuthenticationProvider;
            }
        }

        /// <summary>
        /// Gets and sets the underlying database row.
        /// </summary>
        /// <value>The row.</value>
        public Silhouette.DataAccess.Domain.RowClasses.ExternalAuthenticationProvider_rowdata Row
        {
            get
            {
                return row;
            }

            internal set
            {
                this.row = value;

                // Only existing objects get a baseline, taken from the row's Clone(false).
                // Assigning null, or assigning a row while IsNew is true, clears the baseline.
                if (value != null && !this.IsNew)
                {
                    this.originalRow = value.Clone(false);
                }
                else
                {
                    this.originalRow = null;
                }
            }
        }


        /// <summary>
        /// Gets the version from the row.
        /// </summary>
        public long Version
        {
            get
            {
                // Version is recomputed on every read from the row's serverChangeDate as a tick
                // count, so it follows the stored change date. It needs a non-null Row.
                return this.Row.serverChangeDate.ToUnixTimeTicks();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is a new transient business object.
        /// </summary>
        /// <value>
        ///    <c>true</c> if this is a new transient instance; otherwise, <c>false</c>.
        /// </value>
        public bool IsNew { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether IsDirty.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                // New objects are dirty without any check. Saved objects are compared with their
                // snapshot through the row type's Equals, so the result depends on how that Equals
                // defines equality.
                bool isDirty = this.IsNew;

                if (!isDirty)
                {
                    isDirty = !this.row.Equals(this.originalRow);
                }

                return isDirty;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Id is null.
        /// </summary>
        public static bool IsUndefinedId(Guid id)
        {
            // Guid.Empty is the only undefined id. Any other Guid returns false.
            return id.Equals(Guid.Empty);
        }

        public static ExternalAuthenticationProvider Load(Guid id)
        {
            // Whatever select returns goes to the row overload, which turns a null row into a null
            // result.
            return ExternalAuthenticationProvider.Load(Database.Instance.ExternalAuthenticationProvider.select(id));
        }

        public static ExternalAuthenticationProvider Load(Domain.RowClasses.ExternalAuthenticationProvider_rowdata row)
        {
            if (row == null)
            {
                return null;
            }

            // The parameterless constructor leaves IsNew false, so assigning Row takes the
            // snapshot that marks this object as already stored.
            ExternalAuthenticationProvider newInstance = new ExternalAuthenticationProvider();
            newInstance.Row = row;
            return newInstance;
        }



        public void Save(bool logChanges)
        {
            // Audit entries are built from the snapshot before the write replaces it. With
            // logChanges false, the write still happens but nothing is logged.
            if (logChanges)
            {
                this.PopulateAuditItems(false);
                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }

            // A new object is inserted once and then flagged as stored, so a second Save on the
            // same instance sends an update instead.
            if (this.IsNew)
            {
                try
                {
                    Database.Instance.ExternalAuthenticationProvider.insert(this.Row);
                }
                catch (Exception)
                {
                    throw;
                }

                this.IsNew = false;
            }
            else
            {
                Database.Instance.ExternalAuthenticationProvider.update(this.Row);
            }

            // The refreshed snapshot is the baseline for IsDirty and for the next audit diff.
            // Without it, later saves would log the same edits again.
            this.originalRow = this.row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            this.Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // A soft delete marks the live row before the diff is built, so the update branch
                // records isDeleted changing to true.
                if (!hardDelete)
                {
                    this.row.isDeleted = true;
                }

                // For a hard delete with a snapshot, every field is logged with its old value and
                // an empty new value.
                this.PopulateAuditItems(hardDelete);

                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }

            Database.Instance.ExternalAuthenticationProvider.delete(this.Row.id, hardDelete);
        }


        /// <summary>
        /// Populate the audititems list, or clear it if there is nothing to populate
        /// </summary>
        private void PopulateAuditItems(bool hardDelete)
        {
            // Each entry is attributed to the ambient audit context's user when there is one, and
            // otherwise to the user derived from the current claims principal.
            AuditLogUser identity = Audit.AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            this.auditItems.Clear();

            // With neither a live row nor a snapshot there is nothing to audit. The list stays
            // empty, so callers skip LogChanges.
            if (this.Row == null && this.originalRow == null)
            {
                return;
            }

            Guid? auditLogActionId = Audit.AuditContext.Current?.AuditAction?.AuditLogActionId;


            string objectType = AuditLog.GetLoggingType(this.LoggingType);
            // The id comes from the snapshot when the live row is gone, so removal entries still
            // name the object.
            Guid objectId = this.Row != null ? this.Row.id : this.originalRow.id;

            // The snapshot test comes first, so an object with no snapshot takes the creation
            // branch and logs every field, even when hardDelete is true.
            if (this.originalRow == null)
            {
                AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.ExternalAuthenticationProvider.Id, null, this.Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "scheme", AuditLogControlIds.ExternalAuthenticationProvider.Scheme, null, this.Row.scheme, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "displayName", AuditLogControlIds.ExternalAuthenticationProvider.DisplayName, null, this.Row.displayName, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.ExternalAuthenticationProvider.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.ExternalAuthenticationProvider.IsDeleted, null, this.Row.isDeleted, true, auditLogActionId);
            }
            else if(Row == null || hardDelete)
            {
                AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.ExternalAuthenticationProvider.Id, this.originalRow.id, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "scheme", AuditLogControlIds.ExternalAuthenticationProvider.Scheme, this.originalRow.scheme, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "displayName", AuditLogControlIds.ExternalAuthenticationProvider.DisplayName, this.originalRow.displayName, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.ExternalAuthenticationProvider.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.ExternalAuthenticationProvider.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);
            }
            else
            {
                // Here logAll is false, so a field is logged only when its text changed. For
                // example, scheme "a" changed to "b" adds one entry, while an unchanged
                // displayName adds none.
                AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.ExternalAuthenticationProvider.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "scheme", AuditLogControlIds.ExternalAuthenticationProvider.Scheme, this.originalRow.scheme, this.Row.scheme, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "displayName", AuditLogControlIds.ExternalAuthenticationProvider.DisplayName, this.originalRow.displayName, this.Row.displayName, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.ExternalAuthenticationProvider.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.ExternalAuthenticationProvider.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);
            }
        }


        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Values are compared as invariant-culture strings, and null becomes the empty string.
            // Null and "" therefore count as equal and add no entry when logAll is false.
            string oldValueString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            string newValueString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

            if (logAll || oldValueString != newValueString)
            {
                this.auditItems.Add(new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId));
            }
        }

        /// <summary>
        /// Guid fields such as id bind to this overload, because C# ranks the conversion to Guid?
        /// above boxing to object. Unlike the object overload, it also passes the new Guid itself
        /// to the log entry.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (logAll || oldValueString != newValueString)
            {
                this.auditItems.Add(new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId));
            }
        }
    }
}
