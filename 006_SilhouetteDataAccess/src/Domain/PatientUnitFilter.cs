/*
 * Wraps one PatientUnitFilter database row, which pairs a staff user with a unit, as a domain
 * object that tracks its own edits and records field-level audit entries. Row holds the live
 * values. A row read through Load also gets a snapshot in originalRow, and IsDirty and
 * PopulateAuditItems compare the live row against that snapshot. Save and Delete first fill the
 * audit list through PopulateAuditItems and the AddAuditItemIfRequired overloads, pass it to
 * AuditLog, and only then call the database table. After a Save the snapshot is refreshed, so the
 * next Save audits only later edits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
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
   // Table Name: PatientUnitFilter
   // Primary Key Fields: id
   // Unique Fields: None
   // Unique Constraints: dbo.PatientUnitFilter.PK_PatientUnitFilter:id
   //
   public class PatientUnitFilter : IDomainObject, INonSoftDeletableDomainObject, IVersioned
   {
      /// <summary>
      /// Both ids read and write straight through to Row, so they throw NullReferenceException when
      /// Row is null. Setting either one on a loaded object makes IsDirty true until the next Save.
      /// </summary>
      public System.Guid UnitId { get { return Row.unitFk; } set { Row.unitFk = value; } }
      public System.Guid UserId { get { return Row.staffUserFk; } set { Row.staffUserFk = value; } }

      /// <summary>
      /// Fetches every stored row for the user and wraps each one through Load(row), so each
      /// returned object has IsNew false and its own snapshot, ready for change detection.
      /// </summary>
      public IReadOnlyList<PatientUnitFilter> GetByUser( Guid userId )
      {
         return( Database.Instance.PatientUnitFilter.GetByUser( userId ).Select( row => Load( row ) ).ToArray() );
      }

      /// <summary>
      /// IsNew is listed before Row in the initializer, and initializers run in the order written,
      /// so the Row setter sees IsNew true and leaves originalRow null. Swapping the two would
      /// snapshot an unsaved row, and the first Save would then audit a diff instead of a creation.
      /// </summary>
      public static PatientUnitFilter CreateNew( Guid userId, Guid unitId )
      {
         return( new PatientUnitFilter
         {
            IsNew = true,
            Row = new PatientUnitFilter_rowdata
            {
               unitFk = unitId,
               staffUserFk = userId
            }
         });
      }

      public System.Guid Id { get { return Row.id; } }

      /// <summary>
      /// PopulateAuditItems turns this constant into the object type through
      /// AuditLog.GetLoggingType.
      /// </summary>
      public LoggingType LoggingType
      {
         get { return( LoggingType.PatientUnitFilter ); }
      }

      private PatientUnitFilter_rowdata row = null;
      /// <summary>
      /// When saving the row to disk, serverChangeDate is NEVER looked at, it is used for optimistic concurrency checks,
      /// and data updates
      /// </summary>
      public PatientUnitFilter_rowdata Row
      {
         get { return( row ); }
         internal set
         {
            row = value;

            // Only a non-new object gets a snapshot. A null originalRow is what PopulateAuditItems
            // treats as the creation case, logging every field in full.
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
      /// Converts serverChangeDate into NodaTime ticks since the Unix epoch, in 100-nanosecond
      /// units, so a later server change gives a larger number. Throws when Row is null.
      /// </summary>
      public Int64 Version { get { return( Row.serverChangeDate.ToUnixTimeTicks() ); } }
      /// <summary>
      /// Snapshot of the row as last loaded or saved, and null while the object is new. Both the
      /// audit branch choice and IsDirty depend on that null.
      /// </summary>
      private PatientUnitFilter_rowdata originalRow = null;

      /// <summary>
      /// Within this class it is set true only by CreateNew and cleared only by Save after a
      /// successful insert. Load leaves it at its false default.
      /// </summary>
      public bool IsNew { get; protected set; }

      public bool IsDirty
      {
         get
         {
            // A new object always counts as dirty. Otherwise the answer is whatever the row
            // class's Equals reports for the live row against the snapshot.
            bool isDirty = IsNew;

            if ( false == isDirty )
            {
               isDirty = !( this.row.Equals( originalRow ) );
            }

            return( isDirty );
         }
      }

      /// <summary>
      /// Guid.Empty is the only value treated as undefined.
      /// </summary>
      public static bool IsUndefinedId( Guid id )
      {
         return( ( Guid.Empty == id ) );
      }


      /// <summary>
      /// Reads one row by primary key and hands it to Load(row). If the table returns null for an
      /// unknown id, the result is null rather than an exception.
      /// </summary>
      public static PatientUnitFilter Load( System.Guid id )
      {
         return( Load( Database.Instance.PatientUnitFilter.select( id )) );
      }

      public static PatientUnitFilter Load( PatientUnitFilter_rowdata row )
      {
         if ( null == row ) return null;

         // IsNew is still false when Row is assigned below, so the setter stores a snapshot and
         // the object starts clean.
         PatientUnitFilter ret = new PatientUnitFilter();
         ret.Row = row;

         return( ret );
      }

      public void Save( bool logChanges )
      {
         // Audit entries are built and sent to AuditLog before the database call, so they are
         // logged even if the insert or update then throws. A new object logs every field as
         // created; a loaded one logs only fields whose text changed.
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
               Database.Instance.PatientUnitFilter.insert( this.Row );
            }
            catch ( Exception )
            {
               throw;
            }
            // Reached only when insert returns. If it throws, the rethrow leaves IsNew true, so a
            // later Save attempts the insert again.
            IsNew = false;
         }
         else
         {
            Database.Instance.PatientUnitFilter.update( this.Row );
         }

         // Refreshing the snapshot makes IsDirty false and limits the next Save's audit to later
         // changes. Reads the field row, so Row must be set here.
         originalRow = row.Clone( false );
      }
      public void Delete()
      {
         // Deletes with audit logging turned on.
         Delete( true );
      }
      public void Delete( bool logChanges )
      {
         if( logChanges )
         {
            PopulateAuditItems( true );
            if ( auditItems.Count > 0 )
            {
               AuditLog.LogChanges( auditItems );
            }
         }

         // The second argument is fixed at true, so this class only hard-deletes, matching the
         // PopulateAuditItems(true) call above. IsNew, Row and the snapshot keep their values
         // afterwards.
         Database.Instance.PatientUnitFilter.delete( Row.id,
                                                      true
                                                    );
      }

      /// <summary>
      /// A reused buffer: every PopulateAuditItems call clears it first, so it holds only the
      /// entries of the latest Save or Delete.
      /// </summary>
      private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
      private void PopulateAuditItems( bool hardDelete )
      {
         // A user set on the current AuditContext takes priority; otherwise the audit user comes
         // from ClaimsPrincipal.Current.
         var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

         auditItems.Clear();

         // With neither a live row nor a snapshot there is nothing to describe. The list stays
         // empty, and the callers skip AuditLog.LogChanges.
         if ( null == Row && null == originalRow )
         {
            return;
         }

         var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
         var objectType = AuditLog.GetLoggingType( LoggingType );
         // Taken from the live row when there is one, otherwise from the snapshot.
         Guid objectId = ( null != Row ? Row.id : originalRow.id );

         // Creation case: each of the four fields is logged with an empty old value and its
         // current value. logAll forces an entry even when a value's text is empty. Guid fields
         // resolve to the Guid? overload.
         if(( null == originalRow ))
         {
            AddAuditItemIfRequired( identity,
                                    objectId,
                                    objectType,
                                    PatientUnitFilter_rowdata.Fields.id,
                                    AuditLogControlIds.PatientUnitFilter.Id,
                                    null,
                                    Row.id,
                                    logAll:true,
                                    auditLogActionId: auditLogActionId
                                    );
            AddAuditItemIfRequired( identity,
                                    objectId,
                                    objectType,
                                    PatientUnitFilter_rowdata.Fields.staffUserFk,
                                    AuditLogControlIds.PatientUnitFilter.StaffUserFk,
                                    null,
                                    Row.staffUserFk,
                                    logAll:true,
                                    auditLogActionId: auditLogActionId
                                    );
            AddAuditItemIfRequired( identity,
                                    objectId,
                                    objectType,
                                    PatientUnitFilter_rowdata.Fields.unitFk,
                                    AuditLogControlIds.PatientUnitFilter.UnitFk,
                                    null,
                                    Row.unitFk,
                                    logAll:true,
                                    auditLogActionId: auditLogActionId
                                    );
            AddAuditItemIfRequired( identity,
                                    objectId,
                                    objectType,
                                    PatientUnitFilter_rowdata.Fields.modSyncState,
                                    AuditLogControlIds.PatientUnitFilter.ModSyncState,
                                    null,
                                    Row.modSyncState,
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
                                    PatientUnitFilter_rowdata.Fields.id,
                                    AuditLogControlIds.PatientUnitFilter.Id,
                                    originalRow.id,
                                    null,
                                    logAll:true,
                                    auditLogActionId: auditLogActionId
                                    );
            AddAuditItemIfRequired( identity,
                                    objectId,
                                    objectType,
                                    PatientUnitFilter_rowdata.Fields.staffUserFk,
                                    AuditLogControlIds.PatientUnitFilter.StaffUserFk,
                                    originalRow.staffUserFk,
                                    null,
                                    logAll:true,
                                    auditLogActionId: auditLogActionId
                                    );
            AddAuditItemIfRequired( identity,
                                    objectId,
                                    objectType,
                                    PatientUnitFilter_rowdata.Fields.unitFk,
                                    AuditLogControlIds.PatientUnitFilter.UnitFk,
                                    originalRow.unitFk,
                                    null,
                                    logAll:true,
                                    auditLogActionId: auditLogActionId
                                    );
            AddAuditItemIfRequired( identity,
                                    objectId,
                                    objectType,
                                    PatientUnitFilter_rowdata.Fields.modSyncState,
                                    AuditLogControlIds.PatientUnitFilter.ModSyncState,
                                    originalRow.modSyncState,
                                    null,
                                    logAll:true,
                                    auditLogActionId: auditLogActionId
                                    );
            return;
         }

         // Plain update: logAll is false, so only fields whose text differs are recorded. For
         // example, if only unitFk changed, one entry is added with the old and new unit ids, and
         // the other three fields add nothing.
         AddAuditItemIfRequired( identity,
                                 objectId,
                                 objectType,
                                 PatientUnitFilter_rowdata.Fields.id,
                                 AuditLogControlIds.PatientUnitFilter.Id,
                                 originalRow.id,
                                 Row.id,
                                 logAll:false,
                                 auditLogActionId: auditLogActionId
                                 );
         AddAuditItemIfRequired( identity,
                                 objectId,
                                 objectType,
                                 PatientUnitFilter_rowdata.Fields.staffUserFk,
                                 AuditLogControlIds.PatientUnitFilter.StaffUserFk,
                                 originalRow.staffUserFk,
                                 Row.staffUserFk,
                                 logAll:false,
                                 auditLogActionId: auditLogActionId
                                 );
         AddAuditItemIfRequired( identity,
                                 objectId,
                                 objectType,
                                 PatientUnitFilter_rowdata.Fields.unitFk,
                                 AuditLogControlIds.PatientUnitFilter.UnitFk,
                                 originalRow.unitFk,
                                 Row.unitFk,
                                 logAll:false,
                                 auditLogActionId: auditLogActionId
                                 );
         AddAuditItemIfRequired( identity,
                                 objectId,
                                 objectType,
                                 PatientUnitFilter_rowdata.Fields.modSyncState,
                                 AuditLogControlIds.PatientUnitFilter.ModSyncState,
                                 originalRow.modSyncState,
                                 Row.modSyncState,
                                 logAll:false,
                                 auditLogActionId: auditLogActionId
                                 );
      }

      /// <summary>
      /// Used for values that do not convert to Guid?. Both sides become invariant-culture strings,
      /// and an entry is added when logAll is set or the strings differ. newValueObjectId is always
      /// null here, and each entry is stamped with the system clock's current instant.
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
         // Null becomes an empty string, so a change between null and an empty string is not
         // logged unless logAll is set.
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
      /// Chosen by overload resolution when both values are Guids or null. Ids are formatted with
      /// Guid.ToString's default hyphenated form, and the new Guid itself goes into
      /// newValueObjectId, so a deletion entry carries null there.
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
