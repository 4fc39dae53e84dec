/*
 * Wraps a stored signature on an assessment series: who signed, their name and credentials as they
 * were at that moment, and when. New signatures are built by CreateNew with the signing time taken
 * from SystemTime; loaded ones come from the database with a snapshot of the row. Save and Delete
 * compute an audit diff between the working row and that snapshot before they write, then reset
 * the snapshot after a save. The public properties are read-only, so a signature's contents are
 * fixed by CreateNew or by the row it was loaded from.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;

using NodaTime;

using Silhouette.AuditLog;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
	/// <summary>
	/// Unlike most domain objects, this one has a public constructor, but an instance made that way
	/// has no row until Row is set.
	/// </summary>
	public class AssessmentSignature : IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		#region Members

		// Current data
		private AssessmentSignature_rowdata row;
		// Data at last commit
		private AssessmentSignature_rowdata originalRow;

		// Audit Log fields
		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

		#endregion

		#region Constructors

		public AssessmentSignature()
		{ }

		#endregion

		#region Public Interface

		/// <summary>
		/// 	Series Id - the series id of the assessment that was signed
		/// </summary>
		public Guid AssessmentId { get { return Row.seriesFk; } }

		/// <summary>
		/// 	Staff UserId - The user id of the person that signed.
		/// </summary>
		public Guid UserId { get { return Row.staffUserFk; } }

		/// <summary>
		///		Full name of signer at the time signed
		/// </summary>
		public string FullName { get { return Row.fullName; } }

		/// <summary>
        /// 	The combined list of all the credentials that the person had when he/she signed the note.
		/// </summary>
		public string MedicalCredentials { get { return Row.medicalCredentials; } }

		/// <summary>
		/// 	The time the note was signed.
		/// </summary>
		public DateTime SignedDate { get { return Row.signedDate; } }

		/// <summary>
        /// 	Whether the signature has been deleted.
		/// </summary>
		public bool IsDeleted { get { return Row.isDeleted; } }

		/// <summary>
		/// Joins the name and credentials with ", ", dropping null or empty parts: name "A" and
		/// credentials "B" give "A, B"; name "A" with empty credentials gives "A"; both empty gives
		/// an empty string.
		/// </summary>
		public string NameAndCredentials
		{
			get { return String.Join(", ", new[] { Row.fullName, Row.medicalCredentials }.Where(c => !String.IsNullOrEmpty(c))); }
		}

		#endregion

		#region Factory Methods

		/// <summary>
		/// Builds the row with the given id and stamps signedDate with the current UTC time from
		/// SystemTime, so the signing moment is when the object is created, not when it is saved.
		/// IsNew is set before Row so the setter leaves no snapshot and the first save is treated
		/// as an insert.
		/// </summary>
		static AssessmentSignature CreateNew(Guid id, Guid assessmentId, Guid userId, string fullName, string medicalCredentials)
		{
			var instance = new AssessmentSignature_rowdata(id, 2, Instant.MinValue)
			{
				seriesFk = assessmentId,
				staffUserFk = userId,
				fullName = fullName,
				medicalCredentials = medicalCredentials,
				signedDate = SystemTime.UtcNow()
			};

			return new AssessmentSignature { IsNew = true, Row = instance };
		}

		/// <summary>
		/// Generates a fresh Guid for the signature id and delegates to the private overload.
		/// </summary>
		public static AssessmentSignature CreateNew(Guid assessmentId, Guid userId, string fullName, string medicalCredentials )
		{
			return CreateNew(Guid.NewGuid(), assessmentId, userId, fullName, medicalCredentials);
		}

		/// <summary>
		/// The id here is the assessment's id, not the signature's; Load returns null when
		/// GetByAssessment finds no row.
		/// </summary>
		public static AssessmentSignature LoadByAssessment(Guid id)
		{
			return Load(Database.Instance.AssessmentSignature.GetByAssessment(id));
		}

		#endregion

		#region IDomainObject

		/// <summary>
		/// Throws if Row is null, as do all the other row-backed properties.
		/// </summary>
		public Guid Id { get { return Row.id; } }

		public LoggingType LoggingType { get { return LoggingType.AssessmentSignature; } }

		/// <summary>
		/// The setter is internal, so only this assembly can swap the row; each assignment to a
		/// non-new object makes the assigned row the clean baseline.
		/// </summary>
		public AssessmentSignature_rowdata Row
		{
			get { return row; }
			internal set
			{
				row = value;
				if (value != null && !this.IsNew)
					this.originalRow = value.Clone(false);
				else
					this.originalRow = null;
			}
		}

		/// <summary>
		/// Derived from the row's serverChangeDate as a long tick count, so a change to that stamp
		/// changes the version.
		/// </summary>
		public long Version { get { return Row.serverChangeDate.ToUnixTimeTicks(); } }

		public bool IsNew { get; protected set; }

		/// <summary>
		/// True for any new object; for loaded ones it depends on the row class's Equals against
		/// the snapshot.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				var result = IsNew;
				if (!result)
					result = !row.Equals(originalRow);
				return result;
			}
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Compares against Guid.Empty; no other value is treated as undefined.
		/// </summary>
		public static bool IsUndefinedId(Guid id)
		{
			return id.Equals(Guid.Empty);
		}

		#endregion

		#region Load Methods

		/// <summary>
		/// Goes through select and the row overload of Load, so a missing id gives null instead of
		/// an exception here.
		/// </summary>
		public static AssessmentSignature Load(Guid id)
		{
			return Load(Database.Instance.AssessmentSignature.select(id));
		}

		public static AssessmentSignature Load(AssessmentSignature_rowdata row)
		{
			if (row == null) { return null; }
			var obj = new AssessmentSignature();
			obj.Row = row;
			return obj;
		}

		#endregion

		#region Save Method

		/// <summary>
		/// The audit pass runs first and reads originalRow; replacing the snapshot before this
		/// point would make an update look like no change.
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

			if (this.IsNew)
			{
				try
				{
					Database.Instance.AssessmentSignature.insert(Row);
				}
				catch (Exception)
				{
					throw;
				}
				// Reached only when insert returns normally, so a failed insert leaves the object
				// marked new.
				this.IsNew = false;
			}
			else
				Database.Instance.AssessmentSignature.update(Row);

			// The snapshot now matches what was written, so IsDirty turns false and the next diff
			// starts from here.
			this.originalRow = row.Clone(false);
		}

		#endregion

		#region Delete Method

		public void Delete(bool hardDelete)
		{
			Delete(hardDelete, true);
		}

		/// <summary>
		/// With logging on, a soft delete first flips isDeleted on the working row so the
		/// update-branch diff records that one change. With logging off, only the database call
		/// runs.
		/// </summary>
		public void Delete(bool hardDelete, bool logChanges)
		{
			if (logChanges)
			{
				if (!hardDelete) row.isDeleted = true;
				PopulateAuditItems(hardDelete);
				if (auditItems.Count > 0)
				{
					AuditLog.LogChanges(auditItems);
				}
			}
			Database.Instance.AssessmentSignature.delete(Row.id, hardDelete);
		}

		#endregion

		#region Audit Log Methods

		/// <summary>
		/// Chooses insert, delete or update shape by which rows exist: no snapshot logs all eight
		/// columns with empty old values; a null row or hard delete logs all eight with empty new
		/// values from the snapshot; otherwise only columns whose string form changed are logged.
		/// The id is taken from the working row when present, else from the snapshot.
		/// </summary>
		private void PopulateAuditItems(bool hardDelete)
		{
			// Prefers the user on the current audit context and falls back to the claims principal
			// only when none is set.
			var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
			auditItems.Clear();

			//Early exit if the row is null
			if (this.Row == null && this.originalRow == null) return;

			// Null when there is no context or no audit action, and then passed on as a null
			// action id.
			var auditActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
			var objectType = AuditLog.GetLoggingType(this.LoggingType);
			var id = this.Row != null ? this.Row.id : this.originalRow.id;
			if (this.originalRow == null) //inserting
			{
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.id, AuditLogControlIds.AssessmentSignature.Id, null, this.Row.id, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.seriesFk, AuditLogControlIds.AssessmentSignature.SeriesFk, null, this.Row.seriesFk, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.staffUserFk, AuditLogControlIds.AssessmentSignature.StaffUserFk, null, this.Row.staffUserFk, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.fullName, AuditLogControlIds.AssessmentSignature.FullName, null, this.Row.fullName, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.medicalCredentials, AuditLogControlIds.AssessmentSignature.MedicalCredentials, null, this.Row.medicalCredentials, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.signedDate, AuditLogControlIds.AssessmentSignature.SignedDate, null, this.Row.signedDate, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.modSyncState, AuditLogControlIds.AssessmentSignature.ModSyncState, null, this.Row.modSyncState, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.isDeleted, AuditLogControlIds.AssessmentSignature.IsDeleted, null, this.Row.isDeleted, true, auditActionId);
			}
			else if (this.Row == null || hardDelete) //deleting
			{
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.id, AuditLogControlIds.AssessmentSignature.Id, this.originalRow.id, null, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.seriesFk, AuditLogControlIds.AssessmentSignature.SeriesFk, this.originalRow.seriesFk, null, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.staffUserFk, AuditLogControlIds.AssessmentSignature.StaffUserFk, this.originalRow.staffUserFk, null, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.fullName, AuditLogControlIds.AssessmentSignature.FullName, this.originalRow.fullName, null, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.medicalCredentials, AuditLogControlIds.AssessmentSignature.MedicalCredentials, this.originalRow.medicalCredentials, null, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.signedDate, AuditLogControlIds.AssessmentSignature.SignedDate, this.originalRow.signedDate, null, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.modSyncState, AuditLogControlIds.AssessmentSignature.ModSyncState, this.originalRow.modSyncState, null, true, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.isDeleted, AuditLogControlIds.AssessmentSignature.IsDeleted, this.originalRow.isDeleted, null, true, auditActionId);
			}
			else //updating
			{
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.id, AuditLogControlIds.AssessmentSignature.Id, this.originalRow.id, this.Row.id, false, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.seriesFk, AuditLogControlIds.AssessmentSignature.SeriesFk, this.originalRow.seriesFk, this.Row.seriesFk, false, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.staffUserFk, AuditLogControlIds.AssessmentSignature.StaffUserFk, this.originalRow.staffUserFk, this.Row.staffUserFk, false, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.fullName, AuditLogControlIds.AssessmentSignature.FullName, this.originalRow.fullName, this.Row.fullName, false, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.medicalCredentials, AuditLogControlIds.AssessmentSignature.MedicalCredentials, this.originalRow.medicalCredentials, this.Row.medicalCredentials, false, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.signedDate, AuditLogControlIds.AssessmentSignature.SignedDate, this.originalRow.signedDate, this.Row.signedDate, false, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.modSyncState, AuditLogControlIds.AssessmentSignature.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditActionId);
				AddAuditItemIfRequired(identity, id, objectType, AssessmentSignature_rowdata.ColumnNames.isDeleted, AuditLogControlIds.AssessmentSignature.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditActionId);
			}
		}

		/// <summary>
		/// Handles the string, DateTime and bool columns; values become invariant-culture strings
		/// so a signedDate reads the same whatever the thread's culture, and null becomes an empty
		/// string. With logAll false an item is added only when the two strings differ.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
		{
			var s1 = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
			var s2 = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
			if (logAll || s1 != s2)
			{
				var logEntry = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, s1, s2, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
				auditItems.Add(logEntry);
			}
		}

		/// <summary>
		/// Chosen for the id, seriesFk and staffUserFk columns, since a Guid argument converts more
		/// closely to Guid? than to object. An empty Guid? becomes an empty string, and the new
		/// Guid itself is also handed to the log item.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
		{
			//Convert from Guids to String
			var s1 = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
			var s2 = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

			if (logAll || s1 != s2)
			{
				var logEntry = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, s1, s2, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
				auditItems.Add(logEntry);
			}
		}
		#endregion
	}
}
