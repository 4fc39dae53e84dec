namespace Silhouette.DataAccess.Domain {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Security.Claims;

    using Framework;
    using RowClasses;
    using Silhouette.AuditLog;
    using Silhouette.DataAccess.Audit;
    using Silhouette.Shared.Security;

    /// <summary>
    /// Domain wrapper for a named e-mail recipient group. It uses the same snapshot and audit
    /// pattern as the other domain objects: the diff between row and originalRow drives IsDirty and
    /// the audit log entries.
    /// </summary>
    public class RecipientGroup : IDomainObject, ISoftDeletableDomainObject, IVersioned {
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        private RecipientGroup_rowdata row;
        private RecipientGroup_rowdata originalRow;

        /// <summary>
        /// The constructor is private, so instances come only from CreateNew or Load. This ensures
        /// IsNew and the snapshot are always set up consistently.
        /// </summary>
        private RecipientGroup() {
        }

        /// <summary>
        /// Name and Description write straight through to the live row. Changes show up in IsDirty
        /// and the audit log only when compared against the snapshot.
        /// </summary>
        public string Name {
            get => this.row.name;
            set => this.row.name = value;
        }

        public string Description {
            get => this.row.description;
            set => this.row.description = value;
        }

        public static RecipientGroup CreateNew(string name, string description) {
            // IsNew is assigned before Row in the initializer. This order matters: the Row setter
            // then leaves originalRow null instead of cloning a row that has never been stored.
            return new RecipientGroup {
                IsNew = true,
                Row = new RecipientGroup_rowdata {
                    description = description,
                    name = name
                }
            };
        }

        public static List<RecipientGroup> SelectAll(bool includeDeleted) {
            // Each row is wrapped by Load. Loaded objects are not new, so each one gets its own
            // snapshot clone.
            return Database.Instance.RecipientGroup.SelectAll(includeDeleted).Select(Load).ToList();
        }

        /// <summary>
        /// The offset and fetch values are passed through unchanged. When both are null, the call
        /// is made without them.
        /// </summary>
        public static IReadOnlyList<StaffUser> SelectStaffUsersInGroup(Guid recipientGroupId, int? offset = null, int? fetch = null) {
            return StaffUser.SelectByRecipientGroup(recipientGroupId, offset, fetch);
        }

        public static int CountStaffUsersInGroup(Guid recipientGroupId) {
            return Database.Instance.StaffUserRecipientGroup.CountStaffUsersInGroup(recipientGroupId);
        }

        public static IList<RecipientGroup> SelectByAssessmentAction(Guid assessmentActionId, bool includeDeleted = false) {
            return Database.Instance.RecipientGroup.SelectByAssessmentAction(assessmentActionId, includeDeleted).Select(Load).ToList();
        }

        public static int CountRecipientGroups(bool includeDeleted = false) {
            return Database.Instance.RecipientGroup.CountRecipientGroups(includeDeleted);
        }

        public static List<RecipientGroup> SelectRecipientGroups(int offset, int fetch, bool includeDeleted = false) {
            return Database.Instance.RecipientGroup.SelectRecipientGroups(offset, fetch, includeDeleted).Select(Load).ToList();
        }

        public static RecipientGroup LoadByName(string name) {
            // A null result from the lookup by name becomes a null group instead of an exception.
            return Load(Database.Instance.RecipientGroup.Select(name));
        }

        /// <summary>
        /// Returns a list of RecipientGroups by assessment action output email.  Currently this is only used when retrieving recipient groups
        /// for an assessment action's output emails.
        /// </summary>
        /// <param name="outputEmailId">The id of the template element which holds the output email.</param>
        /// <param name="includeDeleted">Boolean indicating whether or not to include recipient groups that have been deleted.</param>
        /// <returns>Returns a list of recipientgroup domains</returns>
        [SuppressMessage("ReSharper", "StyleCop.SA1623")]
        public static IList<RecipientGroup> SelectByAssessmentActionOutputEmail(Guid outputEmailId, bool includeDeleted = false) {
            return Database.Instance.RecipientGroup.SelectByAssessmentActionOutputEmail(outputEmailId, includeDeleted).Select(Load).ToList();
        }

        /// <summary>
        /// Returns a list of the unique email addresses contained in the group.
        /// </summary>
        /// <param name="recipientGroupId">The id of the group for which to return the email addresses.</param>
        /// <returns>Returns a list of the unique email addresses contained in the group specified by the id.</returns>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1629:Documentation text must end with a period", Justification = "Text has a ? that should not be a period.")]
        public static IList<string> SelectGroupAddresses(Guid recipientGroupId) {
            // Unlike the other selectors, this returns raw address strings rather than domain
            // objects.
            return Database.Instance.RecipientGroup.SelectGroupAddresses(recipientGroupId);
        }

        public Guid Id => this.Row.id;

        public LoggingType LoggingType => LoggingType.RecipientGroup;

        public RecipientGroup_rowdata Row {
            get => this.row;
            // Only rows that are not new are snapshotted. A new row keeps a null originalRow, so
            // its first save is logged as a full insert.
            internal set {
                this.row = value;
                // The clone keeps the snapshot separate from later edits to row. Without it, the
                // audit diff would compare the row to itself.
                if (this.row != null && !this.IsNew) {
                    this.originalRow = this.row.Clone(false);
                } else {
                    this.originalRow = null;
                }
            }
        }

        /// <summary>
        /// A 64-bit integer representing the serverChangeDate of this recipient group.
        /// This value can be passed to a client to then be sent back when making updates to detect edit conflicts.
        /// </summary>
        public long Version => this.Row.serverChangeDate.ToUnixTimeTicks();

        public bool IsNew { get; protected set; }

        /// <summary>
        /// A new group is always dirty. A loaded group is dirty once any field differs from the
        /// snapshot, as judged by the row's Equals.
        /// </summary>
        public bool IsDirty => this.IsNew || !this.row.Equals(this.originalRow);

        /// <summary>
        /// Tests whether the given id is the undefined id used to represent new items.
        /// </summary>
        /// <param name="id">The id to test.</param>
        /// <returns>
        /// <c>true</c>, if the undefined id, or <c>false</c>, otherwise.
        /// </returns>
        public static bool IsUndefinedId(Guid id) {
            // Guid.Empty marks an id that has not been assigned yet.
            return id.Equals(Guid.Empty);
        }

        public static RecipientGroup Load(Guid id) {
            return Load(Database.Instance.RecipientGroup.select(id));
        }

        public static RecipientGroup Load(RecipientGroup_rowdata row) {
            // A missing row gives a null object, so Load(Guid) and LoadByName return null when no
            // group matches.
            if (row == null) {
                return null;
            }

            return new RecipientGroup() { Row = row };
        }

        /// <summary>
        /// Saves this object and all child objects if not marked for deletion.
        /// </summary>
        /// <param name="logChanges">Indicates whether the changes should be saved in audit log table.</param>
        public void Save(bool logChanges) {
            // Audit items are built before the database write, because the diff relies on
            // originalRow still holding the stored values.
            if (logChanges) {
                this.PopulateAuditItems(false);

                if (this.auditItems.Count > 0) {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            // The insert runs only while IsNew is true. After a successful insert, later saves go
            // down the update path.
            if (this.IsNew) {
                try {
                    Database.Instance.RecipientGroup.insert(this.Row);
                }
                catch (Exception) {
                    throw;
                }

                // IsNew is cleared only after a successful insert. A failed insert leaves the
                // group new, so a retry inserts again.
                this.IsNew = false;
            }
            else {
                Database.Instance.RecipientGroup.update(this.Row);
            }

            // The snapshot is refreshed after the write, so the next save logs only changes made
            // after this point.
            this.originalRow = this.row.Clone(false);
        }

        /// <summary>
        /// Deletes this object from data source. Soft deletes are written to audit log while hard deletes are not written to audit log.
        /// </summary>
        /// <param name="hardDelete">boolean indicating, if this object has to be hard deleted.</param>
        public void Delete(bool hardDelete) {
            this.Delete(hardDelete, true);
        }

        /// <summary>
        /// Deletes this object from data source.
        /// </summary>
        /// <param name="hardDelete">boolean indicating, if this object has to be hard deleted.</param>
        /// <param name="logChanges">Indicates whether the delete should be saved in audit log table.</param>
        public void Delete(bool hardDelete, bool logChanges) {
            // With logChanges false, the in-memory isDeleted flag stays unchanged. Only the
            // database call marks or removes the group.
            if (logChanges) {
                if (!hardDelete) {
                    // For a soft delete, the flag is set before the diff is built, so the audit
                    // log records isDeleted changing to true.
                    this.row.isDeleted = true;
                }

                // A hard delete logs every stored field as removed, even though the summary says
                // hard deletes are not logged.
                this.PopulateAuditItems(hardDelete);

                if (this.auditItems.Count > 0) {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            Database.Instance.RecipientGroup.delete(this.Row.id, hardDelete);
        }

        /// <summary>
        /// Populates the list of items that need to be written in audit logging
        /// </summary>
        /// <param name="hardDelete">Boolean to indicate if the object is being hard deleted</param>
        private void PopulateAuditItems(bool hardDelete) {
            // The user from the ambient audit context takes priority. The current claims principal
            // is the fallback when no context user is set.
            var user = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            this.auditItems.Clear();

            // Nothing is logged when there is neither a current row nor a snapshot.
            if (this.Row == null && this.originalRow == null) {
                return;
            }

            Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            string loggingType = AuditLog.GetLoggingType(this.LoggingType);
            // The id comes from the live row when one exists. Otherwise it comes from the
            // snapshot.
            Guid objectId = this.Row != null ? this.Row.id : this.originalRow.id;

            // An unsaved group logs all of its fields with logAll set to true. An empty name or
            // description still produces an entry.
            if (this.originalRow == null) {
                this.AddAuditItemIfRequired(user, objectId, loggingType, "id", AuditLogControlIds.RecipientGroup.Id, null, this.Row.id, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "name", AuditLogControlIds.RecipientGroup.Name, null, this.Row.name, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "description", AuditLogControlIds.RecipientGroup.Description, null, this.Row.description, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "isDeleted", AuditLogControlIds.RecipientGroup.IsDeleted, null, this.Row.isDeleted, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "modSyncState", AuditLogControlIds.RecipientGroup.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);
                return;
            }

            // A removed row or a hard delete records the stored values as cleared, with empty new
            // values.
            if (this.Row == null || hardDelete) {
                this.AddAuditItemIfRequired(user, objectId, loggingType, "id", AuditLogControlIds.RecipientGroup.Id, this.originalRow.id, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "name", AuditLogControlIds.RecipientGroup.Name, this.originalRow.name, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "description", AuditLogControlIds.RecipientGroup.Description, this.originalRow.description, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "isDeleted", AuditLogControlIds.RecipientGroup.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(user, objectId, loggingType, "modSyncState", AuditLogControlIds.RecipientGroup.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);
                return;
            }

            // For an ordinary update, only fields whose invariant string form changed are logged.
            // For example, renaming a group from "A" to "B" yields a single name entry.
            this.AddAuditItemIfRequired(user, objectId, loggingType, "id", AuditLogControlIds.RecipientGroup.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
            this.AddAuditItemIfRequired(user, objectId, loggingType, "name", AuditLogControlIds.RecipientGroup.Name, this.originalRow.name, this.Row.name, false, auditLogActionId);
            this.AddAuditItemIfRequired(user, objectId, loggingType, "description", AuditLogControlIds.RecipientGroup.Description, this.originalRow.description, this.Row.description, false, auditLogActionId);
            this.AddAuditItemIfRequired(user, objectId, loggingType, "isDeleted", AuditLogControlIds.RecipientGroup.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);
            this.AddAuditItemIfRequired(user, objectId, loggingType, "modSyncState", AuditLogControlIds.RecipientGroup.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
        }

        /// <summary>
        /// Adds audit items to list if values are different
        /// </summary>
        /// <param name="identity">Object of type AuditLogUser containing username</param>
        /// <param name="objectId">The identifier of the object</param>
        /// <param name="objectType">The type of user control</param>
        /// <param name="objectProperty">The property of the object that changed</param>
        /// <param name="auditLogControlId">The AuditLogControlId of the object property</param>
        /// <param name="oldValue">Original value of object property</param>
        /// <param name="newValue">New value of object property</param>
        /// <param name="logAll">Boolean to indicate if we should log regardless of whether value has actually changed</param>
        /// <param name="auditLogActionId">The AuditLogActionId to differentiate between different types of edits being done on the same object type.</param>
        [SuppressMessage("ReSharper", "RedundantNameQualifier", Justification = "Not every type is in this namespace.")]
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null) {
            //Fix for warning message - Possible null value
            string oldValueString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            // Null values become empty strings, so changing a description from null to "" is not
            // logged as a change.
            string newValueString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

            // The comparison is by rendered text, not by value identity.
            if (logAll || oldValueString != newValueString) {
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, NodaTime.SystemClock.Instance.GetCurrentInstant(), auditLogActionId: auditLogActionId);
                auditItems.Add(item);
            }
        }

        /// <summary>
        ///  Adds audit items to list if values are different
        /// </summary>
        /// <param name="identity">Object of type AuditLogUser containing username</param>
        /// <param name="objectId">The identifier of the object</param>
        /// <param name="objectType">The type of user control</param>
        /// <param name="objectProperty">The property of the object that changed</param>
        /// <param name="auditLogControlId">The AuditLogControlId of the object property</param>
        /// <param name="oldValue">Original value of object property</param>
        /// <param name="newValue">New value of object property</param>
        /// <param name="logAll">Boolean to indicate if we should log regardless of whether value has actually changed</param>
        /// <param name="auditLogActionId">The AuditLogActionId to differentiate between different types of edits being done on the same object type.</param>
        [SuppressMessage("ReSharper", "RedundantNameQualifier", Justification = "Not every type is in this namespace.")]
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null) {
            //Fix for warning message - Possible null value
            string oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            // The id fields resolve to this overload. A missing Guid renders as an empty string.
            string newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (logAll || oldValueString != newValueString) {
                // This overload additionally passes the raw Guid new value to the log item.
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                auditItems.Add(item);
            }
        }
    }
}
