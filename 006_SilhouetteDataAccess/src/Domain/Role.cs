/*
 * Wraps one Role_rowdata row as a domain object exposing a role's name, user type and rights
 * values, with lookups by name, by user, for assignable clinical roles and for home-user roles
 * through Database.Instance.Role. The Row setter keeps a cloned snapshot in originalRow for loaded
 * objects; IsDirty and PopulateAuditItems both compare the live row against it. Save and Delete
 * build audit items first, send them to AuditLog.LogChanges, then write to the database, and Save
 * refreshes the snapshot afterwards. The audit covers sixteen row columns, among them description
 * and forcePasswordReset, which this class exposes no property for.
 */
using System;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Globalization;
using Silhouette.Shared;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
	public class Role : IUserPermissions, IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		/// <summary>
		/// Live row behind every property; the getters and setters all dereference it through Row.
		/// </summary>
		private Role_rowdata row;

		/// <summary>
		/// Private, so inside this class instances come only from CreateNew and Load, both of which
		/// assign Row before returning.
		/// </summary>
		private Role() 
		{
		}

		/// <summary>
		/// Baseline copy of the row as last loaded or saved; null for a new role, which is what
		/// makes the audit log every field as an insert.
		/// </summary>
		private Role_rowdata originalRow;

		/// <summary>
		/// Reused buffer for audit entries; PopulateAuditItems clears it at the start of every
		/// call.
		/// </summary>
		private readonly List <AuditLog.LogItems> auditItems    = new List <AuditLog.LogItems>();

		#region Properties

		// Base properties
		public string    Name                   { get { return Row.name; }}
		/// <summary>
		/// A value cast from an integer with no named UserType member throws
		/// ArgumentOutOfRangeException and leaves Row.type as it was; a valid value is stored as a
		/// short.
		/// </summary>
		public Silhouette.Shared.UserType Type   { get { return (Silhouette.Shared.UserType)Row.type; } set { if (Enum.IsDefined(typeof(Silhouette.Shared.UserType), value)) Row.type = (short)value; else throw new ArgumentOutOfRangeException("value", "Invalid staff group type provided"); } }

		// Rights member properties
		public AssessmentRights AssessmentRights       { get { return (AssessmentRights)Row.assessmentRights; }      set { Row.assessmentRights = (short)value; } }
		public OrderRights      OrderRights            { get { return (OrderRights)Row.orderRights; }                set { Row.orderRights = (short)value; } }
		public ImagingRights    ImagingRights          { get { return (ImagingRights)Row.imagingRights; }            set { Row.imagingRights = (short)value; } }
		public OrganizationRights OrganizationRights   { get { return (OrganizationRights)Row.organizationRights; }  set { Row.organizationRights = (short)value; } }
		public PatientRights    PatientRights          { get { return (PatientRights)Row.patientRights; }            set { Row.patientRights = (short)value; } }
		public ProductRights    ProductRights          { get { return (ProductRights)Row.productRights; }            set { Row.productRights = (short)value; } }
		public UnitRights       UnitRights             { get { return (UnitRights)Row.unitRights; }                  set { Row.unitRights = (short)value; } }
		public UserRights       UserRights             { get { return (UserRights)Row.userRights; }                  set { Row.userRights = (short)value; } }
		public WoundRights      WoundRights            { get { return (WoundRights)Row.woundRights; }                set { Row.woundRights = (short)value; } }
		#endregion

		#region Methods

		public static Role CreateNew()
		{
			var result = new Role();
			// Name and description start empty and type starts at 0; the rights columns keep the
			// row class defaults.
			var row = new Role_rowdata() { name = string.Empty, description = string.Empty, type = 0 };
			// IsNew must be set before Row, because the Row setter reads IsNew and only skips the
			// snapshot when it is true.
			result.IsNew = true;
			result.Row = row;
			return result;
		}

		public static Role LoadByName( string name )
		{
			// Only null is rejected; an empty string is passed on to the query as it is.
			if( name == null )
			{
				throw new ArgumentException( "Group name should not be null.", "name" );
			}

			Role_rowdata row = Database.Instance.Role.SelectByName( name );
			// Through Load, a null row from the lookup becomes a null Role rather than an
			// exception.
			return Load( row );
		}

		#endregion Methods

		public static List <Role> SelectByUser( Guid userId )
		{
			// Each returned row is wrapped by Load, so every Role in the list has a snapshot and
			// IsNew false.
			return Database.Instance.Role.SelectByUserId( userId ).Select( Load ).ToList();
		}

		public static List <Role> GetAssignableClinicalRoles( Guid staffUserId )
		{
			// Same wrapping as SelectByUser; the query filters roles by the given staff user id.
			return Database.Instance.Role.GetAssignableClinicalRolesByUser( staffUserId ).Select( Load ).ToList();
		}

		public static List <Role> GetHomeUserRoles()
		{
			// Takes no arguments; each row goes through Load like the other list queries.
			return Database.Instance.Role.GetHomeUserRoles().Select( Load ).ToList();
		}

		public Guid      Id                        { get { return Row.id;} }

		public LoggingType LoggingType             { get { return LoggingType.Role; } }

		/// <summary>
		/// Assigning a non-null row to a loaded object stores a clone as the new baseline; for a
		/// new object or a null value the baseline is cleared.
		/// </summary>
		public Role_rowdata Row { get { return row; } internal set { row = value; if (value != null && IsNew == false) originalRow = value.Clone(false /* cloneId */); else originalRow = null; } }

		/// <summary>
		/// Derived from the row's serverChangeDate by ToUnixTimeTicks.
		/// </summary>
		public long Version { get { return Row.serverChangeDate.ToUnixTimeTicks(); } }

		/// <summary>
		/// This is true if this.Save has never been called for this instance, false otherwise.
		/// </summary>
		public bool IsNew { get; protected set; }

		/// <summary>
		/// This is true if the current state of the row appears to differ from what was last
		/// loaded from or saved to the DB.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				var result = IsNew;
				if (result == false)
				{
					// Only reached for a stored role; the answer comes from the row class's Equals
					// against the snapshot.
					result = !row.Equals(originalRow);
				}
				return result;
			}
		}

		public static bool IsUndefinedId(Guid id)
		{
			return id == Guid.Empty;
		}

		public static Role Load(Guid id)
		{
			// Fetches by id and hands the result to the row overload, which maps a null row to
			// null.
			return Load(Database.Instance.Role.select(id));
		}

		public static Role Load(Role_rowdata row)
		{
			if (row == null)
			{
				return null;
			}
			var result = new Role();
			// The row is treated as already stored: IsNew keeps its default false, so the Row
			// setter takes the snapshot.
			result.Row = row;
			return result;
		}

		/// <summary>
		/// Call this to save the state of the row.
		/// </summary>
		public void Save(bool logChanges)
		{
			if( logChanges )
			{
				// The diff must be built before the snapshot is refreshed at the end of this
				// method; built afterwards, the update branch would compare a row with its own
				// copy and log nothing.
				PopulateAuditItems( false );
				if( auditItems.Count > 0 )
				{
					AuditLog.LogChanges( auditItems );
				}
			}
			
			if (IsNew)
			{
				try
				{
					Database.Instance.Role.insert(Row);
				}
				catch (Exception e)
				{
					throw;
				}
				// Reached only when the insert returns normally; after an exception the role stays
				// new, so the next Save inserts again.
				IsNew = false;
			}
			else
			{
				Database.Instance.Role.update(Row);
			}
			// The fresh copy makes the saved state the baseline for the next dirty check and audit
			// diff.
			originalRow = row.Clone(false /* cloneId*/);
		}

		/// <summary>
		/// Send appropriate deletion SQL to the server for this row.
		/// </summary>
		/// <param name="hardDelete">If true, then always delete the row,
		/// never just set IsDeleted = 1.</param>
		public void Delete(bool hardDelete)
		{
			// Logging is always on through this overload.
			Delete( hardDelete, true );
		}

		public void Delete(bool hardDelete, bool logChanges)
		{
			if( logChanges )	
			{
				if ( !hardDelete )
				{
					// Setting the flag before the audit makes the update branch record it, e.g.
					// isDeleted with old "False" and new "True". With logChanges false the row
					// object is not changed here.
					row.isDeleted = true;
				}

				PopulateAuditItems( hardDelete );
				if( auditItems.Count > 0 )
				{
					AuditLog.LogChanges( auditItems );
				}
			}
			
			// The hard or soft choice is passed to the database layer; the snapshot is not
			// refreshed after this call.
			Database.Instance.Role.delete( Row.id, hardDelete);
		}

		private void PopulateAuditItems( bool hardDelete )
		{
			// Falls back to ClaimsPrincipal.Current through GetAuditLogUser when no AuditContext
			// user is set.
			var identity   = Audit.AuditContext.Current?.User ?? System.Security.Claims.ClaimsPrincipal.Current.GetAuditLogUser();
			auditItems.Clear();

			if (Row == null && originalRow == null)
			{
				// Returning here leaves the buffer empty, so callers see Count 0 and log nothing.
				return;
			}

			// Stays null when there is no current AuditContext or no action on it.
			Guid? auditLogActionId   = Audit.AuditContext.Current?.AuditAction?.AuditLogActionId;
			string 				objectType 	= AuditLog.GetLoggingType(LoggingType);
			// Uses the snapshot id when there is no live row.
			Guid objectId   = Row != null ? Row.id : originalRow.id;

			if( originalRow == null )
			{
				// Insert case: each of the sixteen columns is logged with an empty old value
				// because logAll is true. The id call passes Guid values and binds to the Guid?
				// overload, where default is null and is logged as an empty string.
				AddAuditItemIfRequired( identity, objectId, objectType, "id",   Silhouette.AuditLog.AuditLogControlIds.Role.Id,   default, Row.id, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "name",   Silhouette.AuditLog.AuditLogControlIds.Role.Name,   null, Row.name, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "description",   Silhouette.AuditLog.AuditLogControlIds.Role.Description,   null, Row.description, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "productRights",   Silhouette.AuditLog.AuditLogControlIds.Role.ProductRights,   null, Row.productRights, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "patientRights",   Silhouette.AuditLog.AuditLogControlIds.Role.PatientRights,   null, Row.patientRights, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "userRights",   Silhouette.AuditLog.AuditLogControlIds.Role.UserRights,   null, Row.userRights, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "organizationRights",   Silhouette.AuditLog.AuditLogControlIds.Role.OrganizationRights,   null, Row.organizationRights, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "unitRights",   Silhouette.AuditLog.AuditLogControlIds.Role.UnitRights,   null, Row.unitRights, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "modSyncState",   Silhouette.AuditLog.AuditLogControlIds.Role.ModSyncState,   null, Row.modSyncState, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "isDeleted",   Silhouette.AuditLog.AuditLogControlIds.Role.IsDeleted,   null, Row.isDeleted, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "forcePasswordReset",   Silhouette.AuditLog.AuditLogControlIds.Role.ForcePasswordReset,   null, Row.forcePasswordReset, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "woundRights",   Silhouette.AuditLog.AuditLogControlIds.Role.WoundRights,   null, Row.woundRights, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "assessmentRights",   Silhouette.AuditLog.AuditLogControlIds.Role.AssessmentRights,   null, Row.assessmentRights, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "orderRights",   Silhouette.AuditLog.AuditLogControlIds.Role.OrderRights,   null, Row.orderRights, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "type",   Silhouette.AuditLog.AuditLogControlIds.Role.Type,   null, Row.type, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "imagingRights",   Silhouette.AuditLog.AuditLogControlIds.Role.ImagingRights,   null, Row.imagingRights, true, auditLogActionId );
			}
			else if ( Row == null || hardDelete )
			{
				// Hard delete or missing row: each column is logged with its snapshot value as old
				// and an empty new value, even where the value is empty or zero.
				AddAuditItemIfRequired( identity, objectId, objectType, "id",   Silhouette.AuditLog.AuditLogControlIds.Role.Id,   originalRow.id, default, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "name",   Silhouette.AuditLog.AuditLogControlIds.Role.Name,   originalRow.name, null, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "description",   Silhouette.AuditLog.AuditLogControlIds.Role.Description,   originalRow.description, null, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "productRights",   Silhouette.AuditLog.AuditLogControlIds.Role.ProductRights,   originalRow.productRights, null, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "patientRights",   Silhouette.AuditLog.AuditLogControlIds.Role.PatientRights,   originalRow.patientRights, null, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "userRights",   Silhouette.AuditLog.AuditLogControlIds.Role.UserRights,   originalRow.userRights, null, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "organizationRights",   Silhouette.AuditLog.AuditLogControlIds.Role.OrganizationRights,   originalRow.organizationRights, null, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "unitRights",   Silhouette.AuditLog.AuditLogControlIds.Role.UnitRights,   originalRow.unitRights, null, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "modSyncState",   Silhouette.AuditLog.AuditLogControlIds.Role.ModSyncState,   originalRow.modSyncState, null, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "isDeleted",   Silhouette.AuditLog.AuditLogControlIds.Role.IsDeleted,   originalRow.isDeleted, null, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "forcePasswordReset",   Silhouette.AuditLog.AuditLogControlIds.Role.ForcePasswordReset,   originalRow.forcePasswordReset, null, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "woundRights",   Silhouette.AuditLog.AuditLogControlIds.Role.WoundRights,   originalRow.woundRights, null, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "assessmentRights",   Silhouette.AuditLog.AuditLogControlIds.Role.AssessmentRights,   originalRow.assessmentRights, null, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "orderRights",   Silhouette.AuditLog.AuditLogControlIds.Role.OrderRights,   originalRow.orderRights, null, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "type",   Silhouette.AuditLog.AuditLogControlIds.Role.Type,   originalRow.type, null, true, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "imagingRights",   Silhouette.AuditLog.AuditLogControlIds.Role.ImagingRights,   originalRow.imagingRights, null, true, auditLogActionId );
			}
			else
			{
				// Update or soft delete: with logAll false only columns whose strings differ are
				// logged, e.g. productRights going from 3 to 7 yields one item with "3" and "7",
				// and unchanged columns yield none.
				AddAuditItemIfRequired( identity, objectId, objectType, "id",   Silhouette.AuditLog.AuditLogControlIds.Role.Id,   originalRow.id, Row.id, false, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "name",   Silhouette.AuditLog.AuditLogControlIds.Role.Name,   originalRow.name, Row.name, false, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "description",   Silhouette.AuditLog.AuditLogControlIds.Role.Description,   originalRow.description, Row.description, false, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "productRights",   Silhouette.AuditLog.AuditLogControlIds.Role.ProductRights,   originalRow.productRights, Row.productRights, false, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "patientRights",   Silhouette.AuditLog.AuditLogControlIds.Role.PatientRights,   originalRow.patientRights, Row.patientRights, false, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "userRights",   Silhouette.AuditLog.AuditLogControlIds.Role.UserRights,   originalRow.userRights, Row.userRights, false, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "organizationRights",   Silhouette.AuditLog.AuditLogControlIds.Role.OrganizationRights,   originalRow.organizationRights, Row.organizationRights, false, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "unitRights",   Silhouette.AuditLog.AuditLogControlIds.Role.UnitRights,   originalRow.unitRights, Row.unitRights, false, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "modSyncState",   Silhouette.AuditLog.AuditLogControlIds.Role.ModSyncState,   originalRow.modSyncState, Row.modSyncState, false, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "isDeleted",   Silhouette.AuditLog.AuditLogControlIds.Role.IsDeleted,   originalRow.isDeleted, Row.isDeleted, false, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "forcePasswordReset",   Silhouette.AuditLog.AuditLogControlIds.Role.ForcePasswordReset,   originalRow.forcePasswordReset, Row.forcePasswordReset, false, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "woundRights",   Silhouette.AuditLog.AuditLogControlIds.Role.WoundRights,   originalRow.woundRights, Row.woundRights, false, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "assessmentRights",   Silhouette.AuditLog.AuditLogControlIds.Role.AssessmentRights,   originalRow.assessmentRights, Row.assessmentRights, false, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "orderRights",   Silhouette.AuditLog.AuditLogControlIds.Role.OrderRights,   originalRow.orderRights, Row.orderRights, false, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "type",   Silhouette.AuditLog.AuditLogControlIds.Role.Type,   originalRow.type, Row.type, false, auditLogActionId );
				AddAuditItemIfRequired( identity, objectId, objectType, "imagingRights",   Silhouette.AuditLog.AuditLogControlIds.Role.ImagingRights,   originalRow.imagingRights, Row.imagingRights, false, auditLogActionId );
			}
		}

		private void AddAuditItemIfRequired( Silhouette.Shared.Security.AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null )
		{
			// Invariant culture keeps number and date strings independent of the thread culture;
			// null becomes an empty string, so null and "" count as the same value and log
			// nothing.
			string oldValueString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
			string newValueString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

			if( logAll || oldValueString != newValueString )
			{
				var itemToLog = new AuditLog.LogItems( objectId, identity, auditLogControlId
					, objectProperty, oldValueString, newValueString, NodaTime.SystemClock.Instance.GetCurrentInstant(), auditLogActionId: auditLogActionId );
					
				auditItems.Add(itemToLog);
			}
		}
		private void AddAuditItemIfRequired( Silhouette.Shared.Security.AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null )
		{
			// Guids are formatted with their default ToString; an item also carries the new Guid
			// itself, which the object overload does not pass.
			string oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
			string newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

			if( logAll || oldValueString != newValueString )
			{
				var itemToLog = new AuditLog.LogItems( objectId, identity, auditLogControlId
					, objectProperty, oldValueString, newValueString, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId: auditLogActionId );

				auditItems.Add( itemToLog );
			}
		}
	}
}
