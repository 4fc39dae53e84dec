/*
 * Wraps one MessageAttributeAttributeFile data row, which pairs a messageAttributeFk with an
 * attributeFileFk, and stores it through Database.Instance while recording field-level audit
 * entries. The Row setter keeps a Clone(false) of every loaded row in originalRow, and both
 * IsDirty and PopulateAuditItems compare the live row against that baseline. Save and Delete first
 * build audit items in one of three modes (new, hard delete or update), pass them to
 * AuditLog.LogChanges, and only then call insert, update or delete. After a successful Save the
 * baseline is taken again, so the next save audits only later edits.
 */
using System;
using System.Globalization;
using System.Security.Claims;

using NodaTime;

using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.Shared.Security;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
    
    
    /// <summary>Domain object (wrapper) class for "MessageAttributeAttributeFile".</summary>
    public class MessageAttributeAttributeFile : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>Creates a new instance of this class</summary>
        public static MessageAttributeAttributeFile CreateNew(
            System.Guid messageAttributeId
            , System.Guid attributeFileId)
        {
            // IsNew must be set before Row in this initializer because the Row setter reads IsNew.
            // In this order originalRow stays null, so the first Save audits every column in new
            // mode. The id column is not assigned here.
            MessageAttributeAttributeFile r = new MessageAttributeAttributeFile()
                                        {
                                            IsNew = true,
                                            Row = new MessageAttributeAttributeFile_rowdata()
                                                      {
                                                          attributeFileFk = attributeFileId
														  , messageAttributeFk = messageAttributeId 
                                                      }
                                        };
            return r;
        }
        
        /// <summary>Read-only property. The primary key.</summary>
        public System.Guid Id {
            get {
				return Row.id;
			}
        }

        public LoggingType LoggingType
        {
            get { return LoggingType.MessageAttributeAttributeFile; }
        }

        /// <summary>
        /// Backing field for Row. Save, Delete and IsDirty read it directly, so they work on the
        /// same instance the property returns.
        /// </summary>
        private MessageAttributeAttributeFile_rowdata row;
        /// <summary>The data layer row with the data for this object.</summary>
        public MessageAttributeAttributeFile_rowdata Row {
            get { return row; }
            internal set {
                // Only a row that is not new gets a baseline. The Clone(false) result becomes what
                // IsDirty and the update-mode audit compare against. Assigning null, or assigning
                // while IsNew is true, clears the baseline.
                row = value;
                if (value != null && !IsNew) {
                    originalRow = value.Clone(false);
                } else {
                    originalRow = null;
                }
            }
        }

        /// <summary>Indicates which version of this row that represent (Optimistic locking)</summary>
        public long Version
        {
            // Derived from the row's serverChangeDate through ToUnixTimeTicks, so two reads give
            // the same version only while that column is unchanged. Row must already be set.
            get { return Row.serverChangeDate.ToUnixTimeTicks(); }
        }
        
        /// <summary>
        /// Shared buffer that PopulateAuditItems clears and refills on each Save or Delete, so the
        /// items from one call are not sent again by the next.
        /// </summary>
        private readonly System.Collections.Generic.List<AuditLog.LogItems> auditItems 
            = new System.Collections.Generic.List<AuditLog.LogItems>();

        /// <summary>
        /// A null baseline marks an object with no stored state to compare against, and it sends
        /// PopulateAuditItems into its new-record branch.
        /// </summary>
        private MessageAttributeAttributeFile_rowdata originalRow = null;
        
        public bool IsNew { get; protected set; }

        public bool IsDirty {
            get {
                // A new object is always dirty. Otherwise the result comes from the row type's
                // Equals against the baseline taken at load or at the last Save.
                bool result = IsNew;
                if (!result) {
                    result = (!row.Equals(originalRow));
                }
                return result;
            }
        }
        
        public static bool IsUndefinedId(System.Guid id) {
            return (id.Equals(System.Guid.Empty));
        }        

        /// <summary>Loads/Selects the first row of data based on the id</summary>
        public static MessageAttributeAttributeFile Load(System.Guid id)
        {
			// Returns null when select yields no row, because the row overload turns a null row
			// into a null result.
			return Load(Database.Instance.MessageAttributeAttributeFile.select(id));
        }

        /// <summary>Creates a new instance of this class and loads/selects the first row of data based upon the data pass in as the row variable.</summary>
        public static MessageAttributeAttributeFile Load(MessageAttributeAttributeFile_rowdata row)
        {
            if (row == null)
                return null;
            // A fresh instance has IsNew false, so assigning Row on the next line takes the
            // baseline branch and the object starts with a snapshot of what was loaded.
            MessageAttributeAttributeFile result = new MessageAttributeAttributeFile();
            result.Row = row;
			return result;
        }
        
        /// <summary>Saves the data to the database, using the method "insert" for new rows and "update" for existing rows.</summary>
        public void Save(bool logChanges)
        {
            // Audit items are built and logged before the database call, and the false argument
            // means a stored object is compared in update mode. When logChanges is false, nothing
            // is audited but the row is still written.
            if (logChanges) {
                PopulateAuditItems(false);
                if (auditItems.Count > 0) {
                    AuditLog.LogChanges(auditItems);
                }
            }
            // The catch only rethrows. If the insert fails, IsNew stays true and a later Save
            // tries the insert again.
            if (IsNew) {
                try {
				    Database.Instance.MessageAttributeAttributeFile.insert(Row);
                } catch (Exception) {
                    throw;
                }
                this.IsNew = false;
			} else {
			    Database.Instance.MessageAttributeAttributeFile.update(Row);
			}
			// The baseline is taken again after the write, so IsDirty now compares against what
			// was just saved and the next Save audits only changes made after this point.
			originalRow = row.Clone(false);
        }
        
        /// <summary>Deletes the data row in the database identified by the primary key defined in the Row.</summary>
        public void Delete(bool hardDelete)
        {
            // This overload always logs changes.
            Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            // With logging on, a soft delete sets isDeleted on the in-memory row before auditing.
            // For a loaded row, update mode then records isDeleted going from False to True. With
            // logging off, the in-memory flag is left as it was and only the database call runs.
            if (logChanges) {
                //Set IsDeleted flag
                if (hardDelete == false) { row.isDeleted = true; }

                PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0) {
                    AuditLog.LogChanges(auditItems);
                }
            }
            // This call runs whether or not logging is on, and the hard/soft choice is handed to
            // the data layer. originalRow is not taken again afterwards.
            Database.Instance.MessageAttributeAttributeFile.delete(Row.id, hardDelete);
        }

        private void PopulateAuditItems(bool hardDelete) {

            // Uses the ambient AuditContext user when there is one, and otherwise the user derived
            // from the current claims principal.
            AuditLogUser identity
                = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            // Cleared first so that items from an earlier Save or Delete on this object are not
            // counted or logged again.
            this.auditItems.Clear();

            // With neither a row nor a baseline there is nothing to record. The list stays empty,
            // and the Count checks in Save and Delete then skip LogChanges.
            if (Row == null && originalRow == null) { return; }

            Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            string objectType = AuditLog.GetLoggingType(this.LoggingType);
            // Falls back to the baseline's id so that the hard-delete mode still has an identifier
            // when Row is null.
            Guid objectId = (Row != null) ? Row.id : originalRow.id;

            // How the mode is chosen: no baseline means new mode, with null old values and logAll
            // true. A null Row, or hardDelete, means every column is logged with its old value and
            // an empty new value. Otherwise each column is logged only when its text has changed.
            if (originalRow == null) {
			//New
                    AddAuditItemIfRequired(identity,
                                            objectId, objectType, "id", AuditLogControlIds.MessageAttributeAttributeFile.Id,
                                            null, Row.id,
                                            true,
                                            auditLogActionId); 
                    // The Guid-typed key columns bind to the Guid? overload of
                    // AddAuditItemIfRequired. Other column types bind to the object overload.
                    AddAuditItemIfRequired(identity,
                                            objectId, objectType, "messageAttributeFk", AuditLogControlIds.MessageAttributeAttributeFile.MessageAttributeFk,
                                            null, Row.messageAttributeFk,
                                            true,
                                            auditLogActionId); 
                    AddAuditItemIfRequired(identity,
                                            objectId, objectType, "attributeFileFk", AuditLogControlIds.MessageAttributeAttributeFile.AttributeFileFk,
                                            null, Row.attributeFileFk,
                                            true,
                                            auditLogActionId); 
                    // isDeleted goes through the object overload, so it is recorded as
                    // Convert.ToString's invariant text, for example "True" or "False".
                    AddAuditItemIfRequired(identity,
                                            objectId, objectType, "isDeleted", AuditLogControlIds.MessageAttributeAttributeFile.IsDeleted,
                                            null, Row.isDeleted,
                                            true,
                                            auditLogActionId); 
                    AddAuditItemIfRequired(identity,
                                            objectId, objectType, "modSyncState", AuditLogControlIds.MessageAttributeAttributeFile.ModSyncState,
                                            null, Row.modSyncState,
                                            true,
                                            auditLogActionId); 
            }
            else if (Row == null || hardDelete) {
                //Hard delete
                    AddAuditItemIfRequired(identity,
                                            objectId, objectType, "id", AuditLogControlIds.MessageAttributeAttributeFile.Id,
                                            originalRow.id, null,
                                            true,
                                            auditLogActionId); 
                    AddAuditItemIfRequired(identity,
                                            objectId, objectType, "messageAttributeFk", AuditLogControlIds.MessageAttributeAttributeFile.MessageAttributeFk,
                                            originalRow.messageAttributeFk, null,
                                            true,
                                            auditLogActionId); 
                    AddAuditItemIfRequired(identity,
                                            objectId, objectType, "attributeFileFk", AuditLogControlIds.MessageAttributeAttributeFile.AttributeFileFk,
                                            originalRow.attributeFileFk, null,
                                            true,
                                            auditLogActionId); 
                    AddAuditItemIfRequired(identity,
                                            objectId, objectType, "isDeleted", AuditLogControlIds.MessageAttributeAttributeFile.IsDeleted,
                                            originalRow.isDeleted, null,
                                            true,
                                            auditLogActionId); 
                    AddAuditItemIfRequired(identity,
                                            objectId, objectType, "modSyncState", AuditLogControlIds.MessageAttributeAttributeFile.ModSyncState,
                                            originalRow.modSyncState, null,
                                            true,
                                            auditLogActionId); 
            } else {
			//Update
                    AddAuditItemIfRequired(identity,
                                            objectId, objectType, "id", AuditLogControlIds.MessageAttributeAttributeFile.Id,
                                            originalRow.id, Row.id,
                                            false,
                                            auditLogActionId);
                    // Update mode passes logAll false. Changing messageAttributeFk from one Guid
                    // to another adds one item, while an unchanged id adds none.
                    AddAuditItemIfRequired(identity,
                                            objectId, objectType, "messageAttributeFk", AuditLogControlIds.MessageAttributeAttributeFile.MessageAttributeFk,
                                            originalRow.messageAttributeFk, Row.messageAttributeFk,
                                            false,
                                            auditLogActionId);
                    AddAuditItemIfRequired(identity,
                                            objectId, objectType, "attributeFileFk", AuditLogControlIds.MessageAttributeAttributeFile.AttributeFileFk,
                                            originalRow.attributeFileFk, Row.attributeFileFk,
                                            false,
                                            auditLogActionId);
                    AddAuditItemIfRequired(identity,
                                            objectId, objectType, "isDeleted", AuditLogControlIds.MessageAttributeAttributeFile.IsDeleted,
                                            originalRow.isDeleted, Row.isDeleted,
                                            false,
                                            auditLogActionId);
                    AddAuditItemIfRequired(identity,
                                            objectId, objectType, "modSyncState", AuditLogControlIds.MessageAttributeAttributeFile.ModSyncState,
                                            originalRow.modSyncState, Row.modSyncState,
                                            false,
                                            auditLogActionId);
            }
        }
		
        private void AddAuditItemIfRequired(AuditLogUser identity, System.Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Object oldValue, Object newValue, bool logAll, System.Nullable<System.Guid> auditLogActionId = null) {
            // Both values are turned into invariant-culture text, with null becoming an empty
            // string, and then compared as strings. Equality is therefore textual: a null and a
            // value whose text is empty look the same. For example, isDeleted changing from False
            // to True compares "False" with "True", which differ, so an item is added even with
            // logAll false.
            string oldValueStr = (oldValue != null) ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : String.Empty;
            string newValueStr = (newValue != null) ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : String.Empty;
            if (logAll || oldValueStr != newValueStr) {
                var logItem = new AuditLog.LogItems(
                    objectId, 
                    identity,
                    auditLogControlId, 
                    objectProperty, 
                    oldValueStr, 
                    newValueStr, 
                    SystemClock.Instance.GetCurrentInstant(),
                    null,
                    auditLogActionId);
                this.auditItems.Add(logItem);
            }
        }

        /// <summary>Required for V.3.x compatibility of Remote processes i.e. ALV</summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, System.Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, System.Nullable<System.Guid> auditLogActionId = null) {
            // Guid and Guid? arguments resolve here rather than to the object overload, because
            // Guid? is the more specific parameter type. A null argument also gives an empty
            // string here. Unlike the object overload, this one also passes newValue itself to
            // LogItems as the eighth argument.
            string oldValueStr = (oldValue.HasValue) ? oldValue.Value.ToString() : String.Empty;
            string newValueStr = (newValue.HasValue) ? newValue.Value.ToString() : String.Empty;
            if (logAll || oldValueStr != newValueStr) {
                var logItem = new AuditLog.LogItems(
                    objectId,
                    identity,
                auditLogControlId, 
                    objectProperty, 
                    oldValueStr, 
                    newValueStr,
                    SystemClock.Instance.GetCurrentInstant(),
                    newValue,
                    auditLogActionId);

                this.auditItems.Add(logItem);
            }
        }
    }
}
