/*
 * Wraps one patient row in a domain object that records which fields changed and writes audit
 * entries for them. Load and CreateNew build instances, and the Row setter takes a snapshot of
 * loaded rows for later comparison. Save fills null names, compares the live row with the snapshot
 * to build audit items, logs them, then inserts or updates and takes a new snapshot. Delete can
 * set the soft-delete flag, audits, then deletes by id. The static query methods hand off to
 * Database.Instance.Patient and either return raw rows or wrap each row through Load.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using Silhouette.AuditLog;
using Silhouette.Common.Util;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared;
using Silhouette.Shared.Security;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
	/// <summary>
	/// Each instance owns one live row plus an optional snapshot; IsNew and the snapshot together
	/// decide whether Save inserts or updates and which audit branch runs.
	/// </summary>
	public class Patient : IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		#region Fields

		/// <summary>
		/// Live row that the property setters change and that Save sends to the database.
		/// </summary>
		private Patient_rowdata row;
		/// <summary>
		/// Snapshot of the row as last loaded or saved; null for a new object, which makes
		/// PopulateAuditItems treat the next save as a creation.
		/// </summary>
		private Patient_rowdata originalRow;
		/// <summary>
		/// Reused buffer, cleared at the start of each PopulateAuditItems call, so it only ever
		/// holds the items from the latest save or delete.
		/// </summary>
		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Private, so instances come only from Load or CreateNew, both of which assign Row before
		/// returning.
		/// </summary>
		private Patient() { }

		#endregion Constructors

		#region Properties
		public string FirstName
		{
			get { return row.firstName; }
		}
		
		public string LastName
		{
			get { return row.lastName; }
		}
		
		public string MiddleName
		{
			get { return row.middleName; }
		}
		
		public string DomainId
		{
			get { return row.domainId; }
		}
		
		public LocalDate? DateOfBirth
		{
			get
			{
			        // A null stored date passes through as null; otherwise LocalDate.FromDateTime
			        // keeps only the calendar date and drops any time of day.
			        if(row.dateOfBirth == null)
                	{
                		return null;
                	}
			        return LocalDate.FromDateTime(row.dateOfBirth.Value);
			}
		}
		
		public Guid UnitId
		{
			get { return row.unitFk; }
			set
			{
			    // The assignment stamp changes only on a real move: setting the same unit again
			    // leaves assignedToUnitDate as it was.
			    if(value != Row.unitFk)
                {
                    Row.assignedToUnitDate = SystemTime.UtcNow();
                }
				row.unitFk = value;
			}
		}

		public string AccessCode
		{
			get { return row.accessCode; }
			// Replaces the generated code directly; nothing regenerates or checks it, and the
			// change is audited on the next logged Save.
			set { row.accessCode = value; }
		}

		public static Patient Load(Guid id, bool includeDeleted)
		{
			// Uses the overload of select that can return soft-deleted rows; if it gives back
			// null, Load(row) returns null and the caller gets no object.
			return Load(Database.Instance.Patient.select(id, includeDeleted));
		}

		/// <inheritdoc />
		public bool IsDeleted => row.isDeleted;

		// Note: The following access code generation algorithm must NOT change as it needs
		// to be duplicated in the Silhouette app for use while offline.

		/// <summary>
		/// Creates a new instance, a unit that this object will be saved to should be specified.
		/// </summary>
		public static Patient CreateNew(Guid unitId) => CreateNew(Guid.NewGuid(), unitId);

		/// <summary>
		/// Creates a new instance with the specified unit, and allows the caller to specify the desired patient id.
		/// </summary>
		public static Patient CreateNew(Guid patientId, Guid unitId)
		{
			// Read once so that lastCentralChangeDate and assignedToUnitDate on a new row hold
			// exactly the same instant.
			var utcNow = SystemTime.UtcNow();

			// Object initializers assign in the order written, so IsNew is true before the Row
			// setter runs and no snapshot is taken; swapping these two would clone the new row and
			// audit it as an update.
			return new Patient { 
				IsNew = true, 
				Row = new Patient_rowdata { 
					id = patientId, 
					dateOfBirth = null, 
					lastName = string.Empty, 
					middleName = null,
					firstName = string.Empty,
					unitFk = unitId, 
					lastCentralChangeDate = utcNow, 
					accessCode = GenerateAccessCode(patientId), 
					assignedToUnitDate = utcNow
				} 
			};
		}

		public static string GenerateAccessCode(Guid patientId)
		{
			// Guid.ToString() gives the 36-character hyphenated form (8-4-4-4-12), and
			// lower-casing makes the result independent of any casing.
			var md5 = patientId.ToString().ToLowerInvariant();
			// The chosen offsets avoid the hyphens at 8, 13, 18 and 23, so the result is always
			// six hex characters; for example 0123abcd-4567-89ef-0123-456789abcdef gives "ab" +
			// "23" + "9" + "c" = "ab239c".
			return md5.Substring(30, 2) + md5.Substring(2, 2) + md5.Substring(15, 1) + md5.Substring(6, 1);
		}

		/// <summary>
		/// Selects all patients in the central database.
		/// </summary>
		public static List<Patient_rowdata> Select()
		{
			// Returns raw rows without wrapping them, so the results carry no snapshot or audit
			// tracking.
			return Database.Instance.Patient.select();
		}

		/// <summary>
		/// Selects all patients the logged in user can see.
		/// </summary>
		public static List<Patient_rowdata> SelectAllVisibleToCurrentUser()
		{
            return Database.Instance.Patient.SelectAllVisibleToCurrentUser();
		}

        public static List<Patient> SelectAllVisibleToUser(string prefix, int startRow, int endRow,
            SilhouetteUserInfo user, bool applyShortlistFilter = false, Guid[] units = null,
            bool includeDeleted = false, LocalDate? dob = null)
        {
            // The paging bounds and filters pass straight through; each returned row is then
            // wrapped by Load(row), so every result is a tracked Patient with its own snapshot.
            return Database.Instance.Patient
                .SelectAllVisibleToUser(prefix, startRow, endRow, user, applyShortlistFilter, units, includeDeleted, dob)
                .Select(Load)
                .ToList();
        }
        
        /// <summary>
        /// Selects all patients visible to the current user matching the specified prefix. Note similar queries are being done around the code - so be aware. This doesn't include patients with excluded patient ids.
        /// </summary>
        public static List<Patient_rowdata> SelectAllVisibleToUser(string prefix, Guid[] excludedPatientIds,
            int maxRows, SilhouetteUserInfo user)
        {
            // Passes null as the final argument, where SelectForHomeUser passes an access status,
            // so this overload applies no status filter of its own.
            return Database.Instance.Patient.SelectAllVisibleToUser(prefix, excludedPatientIds, maxRows, user, null);
        }

        public static IReadOnlyList<Patient> SelectPatientsWithOrders(SilhouetteUserInfo user, OrderStatus status, DateTime to)
        {
            // Materialised with ToArray, so the query runs once here and callers get a fixed list.
            return Database.Instance.Patient.SelectPatientsWithOrders(user, status, to).Select(Load).ToArray();
        }

        /// <summary>
        /// Determines if any patient exists in the specified unit.
        /// </summary>
        public static bool ExistsInUnit(Guid unitId)
        {
            return Database.Instance.Patient.ExistsInUnit(unitId);
        }

        /// <summary>
		/// Selects all patients in the unit with the given ID.
		/// </summary>
		/// <param name="unitId">The Unit ID.</param>
		/// <param name="includedDeleted"></param>
		public static List<Patient> SelectByUnit(Guid unitId, bool includedDeleted = false)
		{
			// includedDeleted is forwarded as given; the default false leaves soft-deleted
			// patients out of the query.
			return Database.Instance.Patient.SelectByUnit(unitId, includedDeleted).Select(Load).ToList();
		}

	    public static IReadOnlyList<Guid> SelectPatientIdsWithAssessmentsForAssessmentType(Guid assessmentTypeId, SilhouetteUserInfo user, bool applyShortlistFilter)
	    {
	       return Database.Instance.Patient.SelectPatientIdsWithAssessmentsForAssessmentType(assessmentTypeId, user, applyShortlistFilter);
	    }

	    /// <summary>
		/// Gets the collection of patient attributes for the patient.
		/// </summary>
		public static List<PatientAttribute> GetPatientAttributes(Guid patientId)
		{
			// Each attribute row goes through PatientAttribute.Load, so the result holds domain
			// objects rather than raw rows.
			return Database.Instance.PatientAttribute.SelectByPatient(patientId).Select(PatientAttribute.Load).ToList();
		}

		public static void TouchPatientServerChangeDate(Guid patientId)
		{
			// Works by id directly against the database, outside Save, so no audit items are built
			// for this change.
			Database.Instance.Patient.TouchPatientServerChangeDate(patientId);
		}

	    public static Guid? FindMergedPatientTargetPatientId(Guid patientId)
	    {
	        return Database.Instance.Patient.FindMergedPatientTargetPatientId(patientId);
	    }

	    public static IReadOnlyList<Guid> GetPatientsAccessedSinceDate(Guid deviceId, Instant minDate)
	    {
	        return Database.Instance.Patient.SelectPatientsAccessedSinceDate(deviceId, minDate);
	    }
	    
	    public static List<Patient> SelectForHomeUser(SilhouetteUserInfo user, StaffUserPatientAccessStatus? patientAccessStatus, string prefix = null) =>
            Database.Instance.Patient.SelectAllVisibleToUser(prefix, null, -1, user, patientAccessStatus).Select(Load).ToList();

	    public static List<Patient> FindPatientsWithValueForAttributeTypeKey(Guid attributeTypeKey, string value, Guid? excludedPatientId = null)
	    {
	        // excludedPatientId lets a caller leave one patient out of the match, and each
	        // matching row is wrapped through Load.
	        return Database.Instance.Patient.FindPatientsWithValueForAttributeTypeKey(attributeTypeKey, value, excludedPatientId).Select(Load).ToList();
	    }

        #endregion Public interface

        #region IDomainObject

        #region Properties

        /// <summary>Gets the id.</summary>
        /// <value>The id.</value>
        public Guid Id => Row.id;

        /// <summary>
        /// PopulateAuditItems turns this value into the object-type string through
        /// AuditLog.GetLoggingType.
        /// </summary>
        public LoggingType LoggingType => LoggingType.Patient;
		
		/// <summary>
		/// Gets or sets the row data object.
		/// </summary>
		/// <value>The row.</value>
		public Patient_rowdata Row { get { return row; } internal set { 
				// Every path that replaces the row goes through here, so the snapshot always
				// matches the row that was last assigned.
				row = value;
				// Clone a copy of the actual database document so that we can determine field modifications during save
				if (value != null && !IsNew)
				{
					originalRow = value.Clone(false);
				}
				else
				{
					// A null row or a new object gets no snapshot, so IsDirty reports true for new
					// objects and auditing treats the next save as a creation.
					originalRow = null;
				}
			} }

        /// <summary>
        /// Derived from the stored server change date, so the version moves only when that column
        /// changes and not when local fields are edited.
        /// </summary>
        public long Version => Row.serverChangeDate.ToUnixTimeTicks();

        /// <summary>
		/// Gets a value indicating if the object is new (hasn't been saved yet)
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is new; otherwise, <c>false</c>.
		/// </value>
		public bool IsNew { get; protected set; }

		/// <summary>
		/// Gets a value indicating if the object is dirty (ie. has been touched)
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is dirty; otherwise, <c>false</c>.
		/// </value>
		public bool IsDirty { get { return IsNew || !row.Equals(originalRow); } }

		#endregion Properties


		#region Methods
		
        /// <summary>
		/// Determines if the specified ID represents a 'not defined' ID
		/// </summary>
		/// <param name="id">The ID.</param>
		/// <returns>
		/// 	<c>true</c> if the id is undefined; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsUndefinedId(Guid id)
		{
			// Only Guid.Empty counts as undefined; any other value, even one with no matching row,
			// is treated as defined.
			return id.Equals(Guid.Empty);
		}

		/// <summary>
		/// Loads the specified data class.
		/// </summary>
		/// <param name="id">The ID.</param>
		/// <returns></returns>
		public static Patient Load(Guid id)
		{
			// Uses the one-argument select; a missing row comes back as a null Patient through
			// Load(row).
			return Load(Database.Instance.Patient.select(id));
		}

		/// <summary>
		/// Loads the specified data class.
		/// </summary>
		public static Patient Load(Patient_rowdata row)
		{
			// A null row gives a null result rather than an exception, so callers must check
			// before use.
			if (row == null)
			{
				return null;
			}
			
			var obj = new Patient();
			// Assigned through the Row property, not the field, so the setter clones the snapshot;
			// IsNew is still false here, so the clone is always taken.
			obj.Row = row;
			return obj;
		}

		private void BeforeSave(bool logChanges)
		{
			// no nulls allowed in these columns		
            row.firstName = row.firstName ?? string.Empty;
            // CreateNew leaves middleName null, so the first Save stores an empty string; the
            // audit maps null and empty string to the same text, so the change is never logged as
            // a difference.
            row.middleName = row.middleName ?? string.Empty;            
			row.lastName = row.lastName ?? string.Empty;
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public void Save(bool logChanges)
		{
			// Runs before the audit so the logged new values match what is written to the
			// database.
			BeforeSave(logChanges);

			if (logChanges)
			{
				// Audit entries are written before the insert or update, so if the database call
				// throws, the entries for this save are already logged.
				PopulateAuditItems(false);
				if (auditItems.Count > 0)
				{
					// Skipped when the comparison found no differing field, so an unchanged save
					// writes no audit entries.
					AuditLog.LogChanges(auditItems);
				}
			}

			if (IsNew)
			{
				// Any exception is rethrown as it is; IsNew then stays true, so a later Save tries
				// the insert again.
				try
				{
					Database.Instance.Patient.insert(Row);
				}
				catch(Exception)
				{
					throw;
				}

				// Cleared only after a successful insert, so the next Save updates the row instead
				// of inserting it again.
				IsNew = false;
			}
			else
			{
				Database.Instance.Patient.update(Row);
			}

            // The new snapshot resets IsDirty and makes the next logged save record only changes
            // made after this one.
            originalRow = row.Clone(false);
        }

		/// <summary>
		/// Deletes the object from the database.
		/// </summary>
        public void Delete(bool hardDelete)
		{
			// Always audits; use the two-argument overload to delete without logging.
			Delete(hardDelete, true);
		}

	    public void Delete(bool hardDelete, bool logChanges)
	    {
	        if (logChanges)
	        {
	            if (!hardDelete)
	            {
	                // Setting the flag before the audit makes the soft delete show up in the diff
	                // as isDeleted going from False to True. With logChanges false the flag is not
	                // set on this object, so IsDeleted keeps its old value here.
	                row.isDeleted = true;
	            }

	            PopulateAuditItems(hardDelete);
	            if (auditItems.Count > 0)
	            {
	                AuditLog.LogChanges(auditItems);
	            }
	        }

	        // Only the id and the hardDelete flag are sent; the audit, if any, has already been
	        // logged before this call.
	        Database.Instance.Patient.delete(Row.id, hardDelete);
	    }

	    #endregion Methods

		#endregion IDomainObject implementation
		#region Methods

		#region Audit

		private void PopulateAuditItems(bool hardDelete)
		{
			// Prefers the user from the ambient audit context and falls back to the current claims
			// principal when there is no context or no user in it.
			var user = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
			auditItems.Clear();

			// With neither a row nor a snapshot there is nothing to compare, and the buffer has
			// already been cleared.
			if (Row == null && originalRow == null)
				return;

			Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
			string objectType = AuditLog.GetLoggingType(LoggingType);
			// Taken from the live row when there is one, so a hard delete of a loaded object still
			// reports its id.
			var objectId = Row != null ? Row.id : originalRow.id;
			
			// Creation branch: logAll forces an entry for every field with an empty old value,
			// even when the new value is also empty.
			if (originalRow == null)
			{
				AddAuditItemIfRequired(user, objectId, objectType, "id", AuditLogControlIds.Patient.Id, null, Row.id, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "firstName", AuditLogControlIds.Patient.FirstName, null, Row.firstName, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "middleName", AuditLogControlIds.Patient.MiddleName, null, Row.middleName, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "lastName", AuditLogControlIds.Patient.LastName, null, Row.lastName, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "isDeleted", AuditLogControlIds.Patient.IsDeleted, null, Row.isDeleted, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "dateOfBirth", AuditLogControlIds.Patient.DateOfBirth, null, Row.dateOfBirth, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "addressStreet", AuditLogControlIds.Patient.AddressStreet, null, Row.addressStreet, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "addressSuburb", AuditLogControlIds.Patient.AddressSuburb, null, Row.addressSuburb, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "addressCity", AuditLogControlIds.Patient.AddressCity, null, Row.addressCity, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "addressState", AuditLogControlIds.Patient.AddressState, null, Row.addressState, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "addressPostcode", AuditLogControlIds.Patient.AddressPostcode, null, Row.addressPostcode, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "addressCountry", AuditLogControlIds.Patient.AddressCountry, null, Row.addressCountry, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "workPhone", AuditLogControlIds.Patient.WorkPhone, null, Row.workPhone, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "homePhone", AuditLogControlIds.Patient.HomePhone, null, Row.homePhone, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "mobilePhone", AuditLogControlIds.Patient.MobilePhone, null, Row.mobilePhone, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "modSyncState", AuditLogControlIds.Patient.ModSyncState, null, Row.modSyncState, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "unitFk", AuditLogControlIds.Patient.UnitFk, null, Row.unitFk, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "domainId", AuditLogControlIds.Patient.DomainId, null, Row.domainId, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "lastCentralChangeDate", AuditLogControlIds.Patient.LastCentralChangeDate, null, Row.lastCentralChangeDate, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "accessCode", AuditLogControlIds.Patient.AccessCode, null, Row.accessCode, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "assignedToUnitDate", AuditLogControlIds.Patient.AssignedToUnitDate, null, Row.assignedToUnitDate, logAll: true, auditLogActionId);
				return;
			}

			// A hard delete takes this branch even when a live row exists, and records every
			// snapshot value with an empty new value.
			if (Row == null || hardDelete)
			{
				// Deletion
				AddAuditItemIfRequired(user, objectId, objectType, "id", AuditLogControlIds.Patient.Id, originalRow.id, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "firstName", AuditLogControlIds.Patient.FirstName, originalRow.firstName, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "middleName", AuditLogControlIds.Patient.MiddleName, originalRow.middleName, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "lastName", AuditLogControlIds.Patient.LastName, originalRow.lastName, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "isDeleted", AuditLogControlIds.Patient.IsDeleted, originalRow.isDeleted, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "dateOfBirth", AuditLogControlIds.Patient.DateOfBirth, originalRow.dateOfBirth, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "addressStreet", AuditLogControlIds.Patient.AddressStreet, originalRow.addressStreet, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "addressSuburb", AuditLogControlIds.Patient.AddressSuburb, originalRow.addressSuburb, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "addressCity", AuditLogControlIds.Patient.AddressCity, originalRow.addressCity, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "addressState", AuditLogControlIds.Patient.AddressState, originalRow.addressState, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "addressPostcode", AuditLogControlIds.Patient.AddressPostcode, originalRow.addressPostcode, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "addressCountry", AuditLogControlIds.Patient.AddressCountry, originalRow.addressCountry, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "workPhone", AuditLogControlIds.Patient.WorkPhone, originalRow.workPhone, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "homePhone", AuditLogControlIds.Patient.HomePhone, originalRow.homePhone, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "mobilePhone", AuditLogControlIds.Patient.MobilePhone, originalRow.mobilePhone, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "modSyncState", AuditLogControlIds.Patient.ModSyncState, originalRow.modSyncState, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "unitFk", AuditLogControlIds.Patient.UnitFk, originalRow.unitFk, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "domainId", AuditLogControlIds.Patient.DomainId, originalRow.domainId, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "lastCentralChangeDate", AuditLogControlIds.Patient.LastCentralChangeDate, originalRow.lastCentralChangeDate, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "accessCode", AuditLogControlIds.Patient.AccessCode, originalRow.accessCode, null, logAll: true, auditLogActionId);
				AddAuditItemIfRequired(user, objectId, objectType, "assignedToUnitDate", AuditLogControlIds.Patient.AssignedToUnitDate, originalRow.assignedToUnitDate, null, logAll: true, auditLogActionId);
				return;
			}


			// Update branch: with logAll false, a field is logged only when its old and new values
			// format to different strings.
			AddAuditItemIfRequired(user, objectId, objectType, "id", AuditLogControlIds.Patient.Id, originalRow.id, Row.id, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "firstName", AuditLogControlIds.Patient.FirstName, originalRow.firstName, Row.firstName, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "middleName", AuditLogControlIds.Patient.MiddleName, originalRow.middleName, Row.middleName, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "lastName", AuditLogControlIds.Patient.LastName, originalRow.lastName, Row.lastName, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "isDeleted", AuditLogControlIds.Patient.IsDeleted, originalRow.isDeleted, Row.isDeleted, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "dateOfBirth", AuditLogControlIds.Patient.DateOfBirth, originalRow.dateOfBirth, Row.dateOfBirth, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "addressStreet", AuditLogControlIds.Patient.AddressStreet, originalRow.addressStreet, Row.addressStreet, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "addressSuburb", AuditLogControlIds.Patient.AddressSuburb, originalRow.addressSuburb, Row.addressSuburb, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "addressCity", AuditLogControlIds.Patient.AddressCity, originalRow.addressCity, Row.addressCity, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "addressState", AuditLogControlIds.Patient.AddressState, originalRow.addressState, Row.addressState, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "addressPostcode", AuditLogControlIds.Patient.AddressPostcode, originalRow.addressPostcode, Row.addressPostcode, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "addressCountry", AuditLogControlIds.Patient.AddressCountry, originalRow.addressCountry, Row.addressCountry, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "workPhone", AuditLogControlIds.Patient.WorkPhone, originalRow.workPhone, Row.workPhone, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "homePhone", AuditLogControlIds.Patient.HomePhone, originalRow.homePhone, Row.homePhone, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "mobilePhone", AuditLogControlIds.Patient.MobilePhone, originalRow.mobilePhone, Row.mobilePhone, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "modSyncState", AuditLogControlIds.Patient.ModSyncState, originalRow.modSyncState, Row.modSyncState, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "unitFk", AuditLogControlIds.Patient.UnitFk, originalRow.unitFk, Row.unitFk, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "domainId", AuditLogControlIds.Patient.DomainId, originalRow.domainId, Row.domainId, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "lastCentralChangeDate", AuditLogControlIds.Patient.LastCentralChangeDate, originalRow.lastCentralChangeDate, Row.lastCentralChangeDate, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "accessCode", AuditLogControlIds.Patient.AccessCode, originalRow.accessCode, Row.accessCode, logAll: false, auditLogActionId);
			AddAuditItemIfRequired(user, objectId, objectType, "assignedToUnitDate", AuditLogControlIds.Patient.AssignedToUnitDate, originalRow.assignedToUnitDate, Row.assignedToUnitDate, logAll: false, auditLogActionId);
		}


		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
		{
			// Invariant culture keeps number and date text the same on every machine, and null
			// becomes an empty string, so a change from null to an empty string produces no entry.
			string oldValueStr = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
  			string newValueStr = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
  			if(logAll || oldValueStr != newValueStr)
			{
				var instant = SystemClock.Instance.GetCurrentInstant();
				var auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueStr, newValueStr, instant, null, auditLogActionId);
		    	auditItems.Add(auditItem);
			}
		}

		/// <summary>
		/// Overload resolution picks this version when both values are Guid or Guid? (the id and
		/// unitFk calls, including those with a null literal), because Guid converts better to
		/// Guid? than to object.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
		{
  			// Guid.ToString() uses the hyphenated lowercase form, so both sides of the comparison
  			// are formatted the same way.
  			string oldValueStr = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
  			string newValueStr = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
  			if(logAll || oldValueStr != newValueStr)
			{
				var instant = SystemClock.Instance.GetCurrentInstant();
				// Unlike the object overload, which passes null here, this one passes the new Guid
				// value on to the log item alongside its text form.
				var auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueStr, newValueStr, instant, newValue, auditLogActionId);
		    	auditItems.Add(auditItem);
			}
		}
		
		#endregion

		#endregion Partial methods

		/// <summary>
		/// Static and readonly, so one shared value serves every patient and no instance state
		/// affects it.
		/// </summary>
		public static readonly Color WoundOutlineColor = Color.Blue;
	}
}
