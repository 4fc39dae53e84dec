/*
 * Records the merge of one patient into another as a stored row, with a field-level audit trail
 * written alongside it. Log builds a new row holding the source and target patient ids and saves
 * it with logging on. SelectBySourcePatientId and Load wrap rows that already exist. The Row
 * setter keeps a snapshot clone of loaded rows, and Save and Delete diff the live row against it
 * to choose the audit items before they touch the database. Delete is always a hard delete.
 */
using System;
using NodaTime;

using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using Silhouette.AuditLog;
using System.Security.Claims;

namespace Silhouette.DataAccess.Domain
{
    public partial class PatientMergeLog : IDomainObject, INonSoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Private, so code outside the class gets instances through its static methods.
        /// </summary>
        private PatientMergeLog()
        {
        }

        public Guid TargetPatientFk
        {
            // Reads the backing field directly, which gives the same value as Row.targetPatientFk.
            get { return row.targetPatientFk; }
        }

        public static void Log(Guid sourcePatientId, Guid targetPatientId)
        {
            // The initializer sets IsNew before Row, so the Row setter sees a new object and
            // leaves the snapshot null. If the order were reversed, a snapshot equal to the row
            // would be taken and the save would find no differences to log.
            var logger = new PatientMergeLog
            {
                IsNew = true,
                Row = new PatientMergeLog_rowdata
                {
                    sourcePatientFk = sourcePatientId,
                    targetPatientFk = targetPatientId
                }
            };

            // Passing true writes one audit item for each of the three fields before the insert.
            logger.Save(true);
        }

        public static PatientMergeLog SelectBySourcePatientId(Guid sourcePatientId)
        {
            // If the table returns no row for the source patient, Load turns that null into a null
            // result.
            return Load(Database.Instance.PatientMergeLog.SelectBySourcePatientId(sourcePatientId));
        }
    }

    public partial class PatientMergeLog
    {
        public Guid Id
        {
            get { return Row.id; }
        }

        public LoggingType LoggingType => LoggingType.PatientMergeLog;

        private PatientMergeLog_rowdata row;
		public PatientMergeLog_rowdata Row
		{
			get { return row; }
			internal set
			{
				// Only rows that already exist get a snapshot. A new or null row clears it, so the
				// next audit logs every field as created.
				row = value;
				if (value != null && !IsNew)
					originalRow = value.Clone(false);
				else
					originalRow = null;
			}
		}

        /// <summary>
        /// State as last loaded or saved; the audit diff and IsDirty compare against it.
        /// </summary>
        private PatientMergeLog_rowdata originalRow;
        /// <summary>
        /// The row's server change time as Unix ticks, used to tell whether a stored row has
        /// changed between reads.
        /// </summary>
        public long Version => Row.serverChangeDate.ToUnixTimeTicks();

        public bool IsNew { get; protected set; }

        public bool IsDirty
        {
            // New objects always count as dirty; otherwise Equals against the snapshot decides.
            get { return IsNew || !row.Equals(originalRow); }
        }

        public static bool IsUndefinedId(Guid id)
        {
            return (id == Guid.Empty);
        }

        public static PatientMergeLog Load(Guid id)
        {
            return Load(Database.Instance.PatientMergeLog.select(id));
        }

        public static PatientMergeLog Load(PatientMergeLog_rowdata row)
        {
            if (row == null)
                return null;
            // Row is assigned while IsNew is false, so the loaded object starts with a snapshot
            // and is clean.
            var obj = new PatientMergeLog();
            obj.Row = row;
            return obj;
        }

        public void Save(bool logChanges)
        {
            // The audit is written before the database call, so its entries exist even if the
            // insert or update throws.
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
					Database.Instance.PatientMergeLog.insert(Row);
				}
				catch (Exception)
				{
					throw;
				}
				IsNew = false;
			}
			else
			{
				Database.Instance.PatientMergeLog.update(Row);
			}
			// Resetting the snapshot after the write means the next audit diffs against what was
			// just stored.
			originalRow = row.Clone(false);
        }

        public void Delete()
        {
            // Defaults to logging the deletion.
            Delete(true);
        }

        public void Delete(bool logChanges)
        {
            if (logChanges)
            {
                // Always takes the removal branch, and the table call below passes true, so a
                // merge log has no soft-delete path.
                PopulateAuditItems(true);

                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }
            Database.Instance.PatientMergeLog.delete(Row.id, true);
        }

        private void PopulateAuditItems(bool hardDelete)
        {
            // The ambient audit context's user wins, with the current claims principal as
            // fallback.
            var auditLogUser = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            auditItems.Clear();

            if (Row == null && originalRow == null)
            {
                // nothing to do
                return;
            }

            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            var type = AuditLog.GetLoggingType(LoggingType);
            Guid objectId = Row != null ? Row.id : originalRow.id;
            // Insert case: all three ids are logged with an empty old value.
            if (originalRow == null)
            {
                AddAuditItemIfRequired(auditLogUser, objectId, type, "id", AuditLogControlIds.PatientMergeLog.Id, default(Guid?), Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "sourcePatientFk", AuditLogControlIds.PatientMergeLog.SourcePatientFk, default(Guid?), Row.sourcePatientFk, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "targetPatientFk", AuditLogControlIds.PatientMergeLog.TargetPatientFk, default(Guid?), Row.targetPatientFk, true, auditLogActionId);
            }
            else if (Row == null || hardDelete)
            {
                // Removal case: all three ids are logged from their stored values to empty.
                AddAuditItemIfRequired(auditLogUser, objectId, type, "id", AuditLogControlIds.PatientMergeLog.Id, originalRow.id, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "sourcePatientFk", AuditLogControlIds.PatientMergeLog.SourcePatientFk, originalRow.sourcePatientFk, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "targetPatientFk", AuditLogControlIds.PatientMergeLog.TargetPatientFk, originalRow.targetPatientFk, default(Guid?), true, auditLogActionId);
            }
            else
            {
                // Update case: only ids whose text changed are logged. For example, a target
                // changed from one Guid to another gives a single targetPatientFk item.
                AddAuditItemIfRequired(auditLogUser, objectId, type, "id", AuditLogControlIds.PatientMergeLog.Id, originalRow.id, Row.id, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "sourcePatientFk", AuditLogControlIds.PatientMergeLog.SourcePatientFk, originalRow.sourcePatientFk, Row.sourcePatientFk, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "targetPatientFk", AuditLogControlIds.PatientMergeLog.TargetPatientFk, originalRow.targetPatientFk, Row.targetPatientFk, false, auditLogActionId);
            }
        }

        /// <summary>
        /// Cleared at the start of every PopulateAuditItems, so items never carry over between
        /// calls.
        /// </summary>
        private readonly System.Collections.Generic.List<AuditLog.LogItems> auditItems = new System.Collections.Generic.List<AuditLog.LogItems>();
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Invariant-culture text with null as empty. An item is added when logAll is set or
            // the two texts differ.
            string originalValue = oldValue != null ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            string updatedValue = newValue != null ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

            if (logAll || originalValue != updatedValue)
            {
                var logItem = new AuditLog.LogItems(
                objectId,
                identity,
                auditLogControlId,
                objectProperty,
                 originalValue,
                 updatedValue,
                    SystemClock.Instance.GetCurrentInstant(),
                    auditLogActionId: auditLogActionId
                    );

                auditItems.Add(logItem);
            }
        }

        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Guids are compared by their default string form, with no value counting as empty.
            // The item built here also receives the new Guid itself.
            string originalValue = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string updatedValue = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (logAll || originalValue != updatedValue)
            {
                var logItem = new AuditLog.LogItems(
                objectId,
                identity,
                auditLogControlId,
                objectProperty,
                 originalValue,
                 updatedValue,
                 SystemClock.Instance.GetCurrentInstant(),
                 newValue,
                 auditLogActionId: auditLogActionId
                 );

                auditItems.Add(logItem);
            }
        }
    }
}
