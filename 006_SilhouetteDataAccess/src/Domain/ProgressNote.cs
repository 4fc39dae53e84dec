/*
 * Wraps one ProgressNote row, tied to a patient and to the unit it was created in, as a domain
 * object with change tracking, field-level auditing, and a choice between soft and hard deletion.
 * Load keeps a snapshot of stored rows in originalRow; CreateNew does not, so the first Save of a
 * new note both inserts it and audits it as created. Save and Delete build entries through
 * PopulateAuditItems and the two AddAuditItemIfRequired overloads, pass them to AuditLog, and then
 * write to the table. A soft delete sets isDeleted on the live row before auditing, so the audit
 * shows it as an ordinary field change.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Principal;

using NodaTime;
using log4net;

using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Licensing;
using Silhouette.Shared.Security;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;

namespace Silhouette.DataAccess.Domain
{
   //
   // Table Name: ProgressNote
   // Primary Key Fields: id
   // Unique Fields: None
   // Unique Constraints: dbo.ProgressNote.PK_ProgressNote:id
   //
   public class ProgressNote : IDomainObject, ISoftDeletableDomainObject, IVersioned
   {
      /// <summary>
      /// Read-only views of Row: the patient and the creating unit are fixed by CreateNew, and this
      /// class has no setters for them.
      /// </summary>
      public System.Guid PatientId { get { return Row.patientFk; } }
      public System.Guid CreatedInUnitId { get { return Row.createdInUnitFk; } }

      /// <summary>
      /// Assigns the private field row directly, not the Row property, so the setter never runs and
      /// originalRow keeps its null default. With IsNew true, the first Save inserts the note and
      /// takes the creation audit branch. createdInUnitFk is written afterwards through the same
      /// field.
      /// </summary>
      public static ProgressNote CreateNew( Guid patientId, Guid unitId )
      {
         var row = new ProgressNote
         {
            IsNew = true,
            row = new ProgressNote_rowdata
            {
               patientFk = patientId
            }
         };
         row.row.createdInUnitFk = unitId;
         return ( row );
      }

      public System.Guid Id { get { return Row.id; } }

      /// <summary>
      /// PopulateAuditItems maps this constant to the object type through AuditLog.GetLoggingType.
      /// </summary>
      public LoggingType LoggingType
      {
         get { return( LoggingType.ProgressNote ); }
      }

      private ProgressNote_rowdata row = null;
      /// <summary>
      /// When saving the row to disk, serverChangeDate is NEVER looked at, it is used for optimistic concurrency checks,
      /// and data updates
      /// </summary>
      public ProgressNote_rowdata Row
      {
         get { return( row ); }
         internal set
         {
            row = value;

            // Snapshots only a non-new object. The null left for new objects is how the audit code
            // recognises a creation.
            if (( value != null ) && ( false == IsNew ))
            {
              // Always keep the original row nice and pristine so we can detect changes!
              originalRow = value.Clone( false );
            }
            else
            {
              originalRow = null;
            }
         }
      }
      /// <summary>
      /// serverChangeDate expressed as ticks since the Unix epoch, so a later server change yields
      /// a larger number. Throws when Row is null.
      /// </summary>
      public Int64 Version { get { return( Row.serverChangeDate.ToUnixTimeTicks() ); } }
      /// <summary>
      /// State as last loaded or saved, compared against row by IsDirty and by the update audit
      /// branch.
      /// </summary>
      private ProgressNote_rowdata originalRow = null;

      /// <summary>
      /// Within this class it is set only by CreateNew and cleared only by Save after a successful
      /// insert. Loaded notes keep the false default.
      /// </summary>
      public bool IsNew { get; protected set; }

      public bool IsDirty
      {
         get
         {
            // A new note is always dirty. Otherwise the result depends on the row class's Equals
            // between the live row and the snapshot.
            bool isDirty = IsNew;

            if ( false == isDirty )
            {
               isDirty = !( this.row.Equals( originalRow ) );
            }

            return( isDirty );
         }
      }

      public static bool IsUndefinedId( Guid id )
      {
         // Only Guid.Empty counts as undefined.
         return( ( Guid.Empty == id ) );
      }


      public static ProgressNote Load( System.Guid id )
      {
         // Looks up one row by primary key and wraps it. If the table returns null for an unknown
         // id, null is returned.
         return( Load( Database.Instance.ProgressNote.select( id )) );
      }

      public static ProgressNote Load( ProgressNote_rowdata row )
      {
         if ( null == row ) return null;

         // IsNew is still false when Row is assigned, so the loaded note gets a snapshot and
         // starts clean.
         ProgressNote ret = new ProgressNote();
         ret.Row = row;

         return( ret );
      }

      public void Save( bool logChanges )
      {
         // Audit entries go to AuditLog before the insert or update, so they are logged even if
         // that call throws.
         if ( logChanges )
         {
            PopulateAuditItems( false );
            if ( auditItems.Count > 0 )
            {
               AuditLog.LogChanges( auditItems );
            }
         }

         if( IsNew )
         {
            try
            {
               Database.Instance.ProgressNote.insert( this.Row );
            }
            catch ( Exception )
            {
               throw;
            }
            // Runs only after insert returns. If it throws, IsNew stays true and a later Save
            // retries the insert.
            IsNew = false;
         }
         else
         {
            Database.Instance.ProgressNote.update( this.Row );
         }

         // Resets the comparison baseline: IsDirty becomes false, and the next audit covers only
         // later edits.
         originalRow = row.Clone( false );
      }
      public void Delete( bool hardDelete )
      {
         // Deletes with audit logging enabled.
         Delete( hardDelete, true );
      }
      public void Delete( bool hardDelete,
                          bool logChanges )
      {
         if( logChanges )
         {
            // A soft delete marks the live row before auditing, so PopulateAuditItems takes the
            // update branch. For a note loaded with isDeleted false, that yields one isDeleted
            // entry from "False" to "True". The flag is set only when logChanges is true; with
            // logging off, the in-memory row keeps its value.
            if( false == hardDelete )
            {
               row.isDeleted = true;
            }
            PopulateAuditItems( hardDelete );
            if ( auditItems.Count > 0 )
            {
               AuditLog.LogChanges( auditItems );
            }
         }

         // hardDelete is passed straight to the table, which receives the soft or hard choice. Row
         // and the snapshot are not refreshed afterwards.
         Database.Instance.ProgressNote.delete( Row.id,
                                                hardDelete
                                               );
      }

      /// <summary>
      /// Cleared at the start of each PopulateAuditItems call, so it holds only the entries of the
      /// latest Save or Delete.
      /// </summary>
      private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
      private void PopulateAuditItems( bool hardDelete )
      {
         // The AuditContext user takes priority; otherwise the user is read from
         // ClaimsPrincipal.Current.
         var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

         auditItems.Clear();

         // Nothing to describe, so the list stays empty and the callers skip logging.
         if ( null == Row && null == originalRow )
         {
            return;
         }

         var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
         var objectType = AuditLog.GetLoggingType( LoggingType );
         // Taken from the live row if present, otherwise from the snapshot.
         Guid objectId = ( null != Row ? Row.id : originalRow.id );

         // Creation case: all five fields are logged with empty old values and logAll set.
         // isDeleted is a bool and goes through the object overload, so a fresh note records it as
         // "False". The Guid fields go through the Guid? overload.
         if(( null == originalRow ))
         {
            AddAuditItemIfRequired( identity,
                                    objectId,
                                    objectType,
                                    ProgressNote_rowdata.Fields.id,
                                    AuditLogControlIds.ProgressNote.Id,
                                    null,
                                    Row.id,
                                    logAll:true,
                                    auditLogActionId: auditLogActionId
                                    );
            AddAuditItemIfRequired( identity,
                                    objectId,
                                    objectType,
                                    ProgressNote_rowdata.Fields.patientFk,
                                    AuditLogControlIds.ProgressNote.PatientFk,
                                    null,
                                    Row.patientFk,
                                    logAll:true,
                                    auditLogActionId: auditLogActionId
                                    );
            AddAuditItemIfRequired( identity,
                                    objectId,
                                    objectType,
                                    ProgressNote_rowdata.Fields.modSyncState,
                                    AuditLogControlIds.ProgressNote.ModSyncState,
                                    null,
                                    Row.modSyncState,
                                    logAll:true,
                                    auditLogActionId: auditLogActionId
                                    );
            AddAuditItemIfRequired( identity,
                                    objectId,
                                    objectType,
                                    ProgressNote_rowdata.Fields.isDeleted,
                                    AuditLogControlIds.ProgressNote.IsDeleted,
                                    null,
                                    Row.isDeleted,
                                    logAll:true,
                                    auditLogActionId: auditLogActionId
                                    );
            AddAuditItemIfRequired( identity,
                                    objectId,
                                    objectType,
                                    ProgressNote_rowdata.Fields.createdInUnitFk,
                                    AuditLogControlIds.ProgressNote.CreatedInUnitFk,
                                    null,
                                    Row.createdInUnitFk,
                                    logAll:true,
                                    auditLogActionId: auditLogActionId
                                    );
            return;
         }
         else if (( null == Row )
                  || hardDelete )
         {
            AddAuditItemIfRequired( identity,
                                    objectId,
                                    objectType,
                                    ProgressNote_rowdata.Fields.id,
                                    AuditLogControlIds.ProgressNote.Id,
                                    originalRow.id,
                                    null,
                                    logAll:true,
                                    auditLogActionId: auditLogActionId
                                    );
            AddAuditItemIfRequired( identity,
                                    objectId,
                                    objectType,
                                    ProgressNote_rowdata.Fields.patientFk,
                                    AuditLogControlIds.ProgressNote.PatientFk,
                                    originalRow.patientFk,
                                    null,
                                    logAll:true,
                                    auditLogActionId: auditLogActionId
                                    );
            AddAuditItemIfRequired( identity,
                                    objectId,
                                    objectType,
                                    ProgressNote_rowdata.Fields.modSyncState,
                                    AuditLogControlIds.ProgressNote.ModSyncState,
                                    originalRow.modSyncState,
                                    null,
                                    logAll:true,
                                    auditLogActionId: auditLogActionId
                                    );
            AddAuditItemIfRequired( identity,
                                    objectId,
                                    objectType,
                                    ProgressNote_rowdata.Fields.isDeleted,
                                    AuditLogControlIds.ProgressNote.IsDeleted,
                                    originalRow.isDeleted,
                                    null,
                                    logAll:true,
                                    auditLogActionId: auditLogActionId
                                    );
            AddAuditItemIfRequired( identity,
                                    objectId,
                                    objectType,
                                    ProgressNote_rowdata.Fields.createdInUnitFk,
                                    AuditLogControlIds.ProgressNote.CreatedInUnitFk,
                                    originalRow.createdInUnitFk,
                                    null,
                                    logAll:true,
                                    auditLogActionId: auditLogActionId
                                    );
            return;
         }

         // Update case: with logAll false, only fields whose text changed add an entry. A soft
         // delete on a loaded note typically adds only the isDeleted entry.
         AddAuditItemIfRequired( identity,
                                 objectId,
                                 objectType,
                                 ProgressNote_rowdata.Fields.id,
                                 AuditLogControlIds.ProgressNote.Id,
                                 originalRow.id,
                                 Row.id,
                                 logAll:false,
                                 auditLogActionId: auditLogActionId
                                 );
         AddAuditItemIfRequired( identity,
                                 objectId,
                                 objectType,
                                 ProgressNote_rowdata.Fields.patientFk,
                                 AuditLogControlIds.ProgressNote.PatientFk,
                                 originalRow.patientFk,
                                 Row.patientFk,
                                 logAll:false,
                                 auditLogActionId: auditLogActionId
                                 );
         AddAuditItemIfRequired( identity,
                                 objectId,
                                 objectType,
                                 ProgressNote_rowdata.Fields.modSyncState,
                                 AuditLogControlIds.ProgressNote.ModSyncState,
                                 originalRow.modSyncState,
                                 Row.modSyncState,
                                 logAll:false,
                                 auditLogActionId: auditLogActionId
                                 );
         AddAuditItemIfRequired( identity,
                                 objectId,
                                 objectType,
                                 ProgressNote_rowdata.Fields.isDeleted,
                                 AuditLogControlIds.ProgressNote.IsDeleted,
                                 originalRow.isDeleted,
                                 Row.isDeleted,
                                 logAll:false,
                                 auditLogActionId: auditLogActionId
                                 );
         AddAuditItemIfRequired( identity,
                                 objectId,
                                 objectType,
                                 ProgressNote_rowdata.Fields.createdInUnitFk,
                                 AuditLogControlIds.ProgressNote.CreatedInUnitFk,
                                 originalRow.createdInUnitFk,
                                 Row.createdInUnitFk,
                                 logAll:false,
                                 auditLogActionId: auditLogActionId
                                 );
      }

      /// <summary>
      /// Handles values that do not convert to Guid?, such as isDeleted. Both sides become
      /// invariant-culture strings, null becoming empty, and newValueObjectId is always null. An
      /// entry is added when logAll is set or the strings differ.
      /// </summary>
      private void AddAuditItemIfRequired( AuditLogUser identity,
                                           Guid objectId,
                                           string objectType,
                                           string objectProperty,
                                           Guid auditLogControlId,
                                           object oldValue,
                                           object newValue,
                                           bool logAll,
                                           Guid? auditLogActionId = null
                                         )
      {
         // Because null maps to an empty string, a change between null and an empty string
         // compares equal and is skipped unless logAll is set.
         string oldStr = ( null != oldValue ) ? Convert.ToString( oldValue, System.Globalization.CultureInfo.InvariantCulture ) : string.Empty;
         string newStr = ( null != newValue ) ? Convert.ToString( newValue, System.Globalization.CultureInfo.InvariantCulture ) : string.Empty;

         if( logAll
            || ( oldStr != newStr )
            )
         {
            var logItem = new AuditLog.LogItems( objectId: objectId,
                                        identity: identity,
                                        auditLogControlId: auditLogControlId,
                                        objectProperty: objectProperty,
                                        oldValue: oldStr,
                                        newValue: newStr,
                                        logDateTime: NodaTime.SystemClock.Instance.GetCurrentInstant(),
                                        newValueObjectId: null,
                                        auditLogActionId: auditLogActionId
                                      );
            this.auditItems.Add( logItem );
         }
      }

      /// <summary>
      /// Picked when both values are Guids or null. Ids use Guid.ToString's default hyphenated
      /// form, and the new Guid is passed as newValueObjectId, so deletion entries carry null
      /// there.
      /// </summary>
      private void AddAuditItemIfRequired( AuditLogUser identity,
                                           Guid objectId,
                                           string objectType,
                                           string objectProperty,
                                           Guid auditLogControlId,
                                           Guid? oldValue,
                                           Guid? newValue,
                                           bool logAll,
                                           Guid? auditLogActionId = null
                                         )
      {
         string oldStr = ( oldValue.HasValue ) ? oldValue.Value.ToString() : string.Empty;
         string newStr = ( newValue.HasValue ) ? newValue.Value.ToString() : string.Empty;

         if( logAll
            || ( oldStr != newStr )
            )
         {
            var logItem = new AuditLog.LogItems( objectId: objectId,
                                        identity: identity,
                                        auditLogControlId: auditLogControlId,
                                        objectProperty: objectProperty,
                                        oldValue: oldStr,
                                        newValue: newStr,
                                        logDateTime: NodaTime.SystemClock.Instance.GetCurrentInstant(),
                                        newValueObjectId: newValue,
                                        auditLogActionId: auditLogActionId
                                      );
            this.auditItems.Add( logItem );
         }
      }
   }
}
