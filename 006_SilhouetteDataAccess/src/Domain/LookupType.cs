/*
 * Holds a CSV record type for lookup items, with helpers that strip a leading caret which
 * spreadsheets can add to text cells, and LookupType, a soft-deletable domain object over
 * LookupType_rowdata. LookupType keeps a current row and a cloned snapshot taken when it is loaded
 * or saved. IsDirty compares the two, and Save and Delete can first turn their difference into
 * audit entries for AuditLog.LogChanges before calling Database.Instance.LookupType. A soft delete
 * that is logged also sets isDeleted on the in-memory row, so the audit records that flag
 * changing.
 */
using NodaTime;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// One CSV line of a lookup-item import. CsvHelper maps Code and Description by property name
    /// and SearchPattern by its header attribute.
    /// </summary>
    public class LookupItemRecordCsv
    {
        /// <summary>
        /// A leading caret is the label prefix a spreadsheet may put in front of a text cell; it is
        /// not part of the value.
        /// </summary>
        private const char ExcelCaret = '^';

        /// <summary>
        /// Reads the file with the invariant culture, so it does not depend on the server's locale.
        /// </summary>
        public static CsvConfiguration CsvConfiguration { get; } = new CsvConfiguration(CultureInfo.InvariantCulture);

        public string Code { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The header contains a space, so without this attribute the property name would not match
        /// the column.
        /// </summary>
        [Name("Search Pattern")]
        public string SearchPattern { get; set; }

        /// <summary>
        /// A code may not start with a caret: it could not be told apart from the prefix.
        /// </summary>
        public bool ContainsDisallowedExcelCaretChar()
        {
            // A null or empty code does not start with a caret, so it passes this check.
            return StartsWithCaret(Code);
        }

        /// <summary>
        /// True when the description or the search pattern carries the caret prefix.
        /// </summary>
        public bool ContainsExcelCaret()
        {
            return StartsWithCaret(Description) || StartsWithCaret(SearchPattern);
        }

        /// <summary>
        /// A copy with one leading caret taken off the description and the search pattern; the
        /// code is copied as it is.
        /// </summary>
        public LookupItemRecordCsv ExcelCaretDecode()
        {
            // Only the first caret is removed. For example, a description of "^^abc" becomes
            // "^abc", and one of "^" becomes an empty string.
            return new LookupItemRecordCsv
            {
                Code = Code,
                Description = RemoveCaret(Description),
                SearchPattern = RemoveCaret(SearchPattern)
            };
        }

        private static bool StartsWithCaret(string value)
        {
            // The empty check comes first, so value[0] is never read from a null or empty string.
            return !string.IsNullOrEmpty(value) && value[0] == ExcelCaret;
        }

        private static string RemoveCaret(string value)
        {
            return StartsWithCaret(value) ? value.Substring(1) : value;
        }
    }

    public class LookupItem
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// A named lookup type that can be soft-deleted. It tracks how many items it has and when it
    /// was last updated, and carries audit support like the other domain objects.
    /// </summary>
    public class LookupType : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        public const int NameMaxLength = 50;
        public const int DescriptionMaxLength = 256;

        private LookupType_rowdata row;
        private LookupType_rowdata originalRow;

        #region constructors and static methods

        /// <summary>
        /// Each row from select() is wrapped through Load, so each result carries a snapshot.
        /// ToList fixes the result, so enumerating it again does not call Load again.
        /// </summary>
        public static IReadOnlyList<LookupType> GetAll()
        {
            return Database.Instance.LookupType.select()
                .Select(Load)
                .ToList();
        }

        #endregion constructors and static methods

        public string Name => Row.name;

        public string Description => Row.description;

        /// <summary>
        /// The setter writes straight into Row. On a loaded object this makes IsDirty true, and an
        /// audited Save then logs the old and new counts.
        /// </summary>
        public int LookupItemCount
        {
            get => Row.lookupItemCount;
            set => Row.lookupItemCount = value;
        }

        public DateTime? LastUpdatedDate => Row.lastUpdated;

        /// <summary>
        /// Creates but does not save a new LookupType
        /// </summary>
        /// <param name="name">A unique name</param>
        /// <param name="description">A descriptive name</param>
        /// <returns></returns>
        public static LookupType CreateNew(string name, string description)
        {
            var newRow =
                new LookupType_rowdata
                {
                    name = name,
                    description = description
                };

            // The field is assigned rather than the Row property, so the setter is skipped and
            // originalRow stays null. The first audited Save therefore logs every field as an
            // insert.
            return new LookupType { row = newRow, IsNew = true };
        }

        public static LookupType GetByName(string lookupTypeName)
        {
            // Returns null when the data layer finds no row with this name, because Load passes a
            // null row through.
            var row = Database.Instance.LookupType.GetByName(lookupTypeName);
            return Load(row);
        }

        #region IDomainObject Members

        public Guid Id => Row.id;

        public LoggingType LoggingType => LoggingType.LookupType;

        /// <summary>
        /// Cloning happens only when IsNew is false. Load relies on this, because it sets Row in an
        /// initializer where IsNew is still false.
        /// </summary>
        public LookupType_rowdata Row
        {
            get => row;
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

        #endregion IDomainObject Members

        #region IVersioned Members

        /// <summary>
        /// Derived from serverChangeDate alone, so the version moves only when that timestamp
        /// changes.
        /// </summary>
        public long Version => Row.serverChangeDate.ToUnixTimeTicks();

        #endregion IVersioned Members

        #region ISoftDeletableDomainObject Members

        public bool IsNew { get; protected set; }

        /// <summary>
        /// Always true for a new object. Otherwise it uses the row type's Equals against the
        /// snapshot.
        /// </summary>
        public bool IsDirty => IsNew || !row.Equals(originalRow);

        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(default(Guid));
        }

        public static LookupType Load(Guid id)
        {
            return Load(Database.Instance.LookupType.select(id));
        }

        public static LookupType Load(LookupType_rowdata row)
        {
            if (row == null)
            {
                return null;
            }

            // IsNew defaults to false here, so assigning Row in the initializer takes the snapshot
            // for later update audits.
            return new LookupType { Row = row };
        }

        /// <summary>
        /// Calls AuditLog.LogChanges if logChanges = true
        /// calls either insert or update (which may compare row and originalRow to determine what to update)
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

            // If insert throws, IsNew is left true, so the next Save tries to insert again rather
            // than update.
            if (IsNew)
            {
                try
                {
                    Database.Instance.LookupType.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }

                IsNew = false;
            }
            else
            {
                Database.Instance.LookupType.update(Row);
            }
            // The new snapshot makes IsDirty false and becomes the baseline for the next audited
            // change.
            originalRow = row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        /// <summary>
        /// Audit entries are built and sent before the data layer's delete is called with the row's
        /// id and the hardDelete flag.
        /// </summary>
        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // For a logged soft delete, the flag is set first so the update branch sees a
                // difference. For example, isDeleted moves from False to True and produces one
                // entry. Without logging, the in-memory row is left unchanged.
                if (!hardDelete) row.isDeleted = true;
                // With hardDelete true, the delete branch runs even though Row is still present,
                // so every field is logged as removed.
                PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }
            Database.Instance.LookupType.delete(Row.id, hardDelete);
        }

        #endregion ISoftDeletableDomainObject Members

        #region Audit Log Methods

        /// <summary>
        /// Rebuilds auditItems by choosing insert when there is no snapshot, delete when the row is
        /// gone or the delete is hard, and update otherwise. The same eight fields are covered in
        /// each branch.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete)
        {
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            auditItems.Clear();
            // auditItems is already empty at this point, so callers see Count 0 and skip
            // LogChanges.
            if (Row == null && originalRow == null)
            {
                return;
            }
            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            var objType = AuditLog.GetLoggingType(LoggingType);
            var objId = Row != null ? Row.id : originalRow.id;
            if (originalRow == null)
            {
                #region insert

                // Insert: every field is logged with an empty old value, including isDeleted as
                // "False" and lookupItemCount as "0" for a fresh row.
                AddAuditItemIfRequired(identity, objId, objType, nameof(Row.id), AuditLogControlIds.LookupType.Id, oldValue: null, newValue: Row.id, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(Row.name), AuditLogControlIds.LookupType.Name, oldValue: null, newValue: Row.name, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(Row.description), AuditLogControlIds.LookupType.Description, oldValue: null, newValue: Row.description, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(Row.lookupItemCount), AuditLogControlIds.LookupType.LookupItemCount, oldValue: null, newValue: Row.lookupItemCount, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(Row.lastUpdated), AuditLogControlIds.LookupType.LastUpdated, oldValue: null, newValue: Row.lastUpdated, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(Row.lastUpdatedByStaffUserFk), AuditLogControlIds.LookupType.LastUpdatedByStaffUserFk, oldValue: default(Guid?), newValue: Row.lastUpdatedByStaffUserFk, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(Row.isDeleted), AuditLogControlIds.LookupType.IsDeleted, oldValue: null, newValue: Row.isDeleted, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(Row.modSyncState), AuditLogControlIds.LookupType.ModSyncState, oldValue: null, newValue: Row.modSyncState, logAll: true, auditLogActionId: auditLogActionId);

                #endregion insert
            }
            else if (Row == null || hardDelete)
            {
                #region delete

                // Delete: every field is logged with its snapshot value as the old value and an
                // empty new value.
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.id), AuditLogControlIds.LookupType.Id, oldValue: originalRow.id, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.name), AuditLogControlIds.LookupType.Name, oldValue: originalRow.name, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.description), AuditLogControlIds.LookupType.Description, oldValue: originalRow.description, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.lookupItemCount), AuditLogControlIds.LookupType.LookupItemCount, oldValue: originalRow.lookupItemCount, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.lastUpdated), AuditLogControlIds.LookupType.LastUpdated, oldValue: originalRow.lastUpdated, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.lastUpdatedByStaffUserFk), AuditLogControlIds.LookupType.LastUpdatedByStaffUserFk, oldValue: originalRow.lastUpdatedByStaffUserFk, newValue: default(Guid?), logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.isDeleted), AuditLogControlIds.LookupType.IsDeleted, oldValue: originalRow.isDeleted, newValue: null, logAll: true, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.modSyncState), AuditLogControlIds.LookupType.ModSyncState, oldValue: originalRow.modSyncState, newValue: null, logAll: true, auditLogActionId: auditLogActionId);

                #endregion delete
            }
            else
            {
                #region update

                // Update: a field is logged only when the string forms of its values differ. For
                // example, lastUpdated moving from null to a date is logged, while null to null is
                // not.
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.id), AuditLogControlIds.LookupType.Id, oldValue: originalRow.id, newValue: Row.id, logAll: false, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.name), AuditLogControlIds.LookupType.Name, oldValue: originalRow.name, newValue: Row.name, logAll: false, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.description), AuditLogControlIds.LookupType.Description, oldValue: originalRow.description, newValue: Row.description, logAll: false, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.lookupItemCount), AuditLogControlIds.LookupType.LookupItemCount, oldValue: originalRow.lookupItemCount, newValue: Row.lookupItemCount, logAll: false, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.lastUpdated), AuditLogControlIds.LookupType.LastUpdated, oldValue: originalRow.lastUpdated, newValue: Row.lastUpdated, logAll: false, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.lastUpdatedByStaffUserFk), AuditLogControlIds.LookupType.LastUpdatedByStaffUserFk, oldValue: originalRow.lastUpdatedByStaffUserFk, newValue: Row.lastUpdatedByStaffUserFk, logAll: false, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.isDeleted), AuditLogControlIds.LookupType.IsDeleted, oldValue: originalRow.isDeleted, newValue: Row.isDeleted, logAll: false, auditLogActionId: auditLogActionId);
                AddAuditItemIfRequired(identity, objId, objType, nameof(originalRow.modSyncState), AuditLogControlIds.LookupType.ModSyncState, oldValue: originalRow.modSyncState, newValue: Row.modSyncState, logAll: false, auditLogActionId: auditLogActionId);

                #endregion update
            }
        }

        /// <summary>
        /// Null becomes an empty string and other values are formatted with the invariant culture.
        /// As a result, a bool is logged as "True" or "False", and a DateTime is logged the same
        /// way on any server.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldVal = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            var newVal = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
            if (logAll || oldVal != newVal)
            {
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldVal, newVal, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                this.auditItems.Add(item);
            }
        }

        /// <summary>
        /// Chosen for Guid and Guid? values. Besides the string forms, it also passes the new Guid
        /// itself to the log item.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldVal = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            var newVal = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
            if (logAll || oldVal != newVal)
            {
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldVal, newVal, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                this.auditItems.Add(item);
            }
        }

        /// <summary>
        /// This buffer is shared by all audits of the object and is cleared at the start of each
        /// PopulateAuditItems, so it holds only the latest entries.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        #endregion Audit Log Methods
    }
}
