/*
 * Wraps one surface model image set database row as a domain object, exposing its columns as typed
 * properties and keeping a snapshot of the row as last loaded or saved so changes can be detected.
 * Static factories either build unsaved instances or fetch rows through
 * Database.Instance.SurfaceModelImageSet and wrap them with Load(row), which takes the snapshot.
 * Save and Delete can first build audit entries by comparing the live row with that snapshot and
 * pass them to AuditLog.LogChanges, then write to the database. The auditItems list is shared
 * between those calls and refilled on each audit pass. Auditing has to run before Save refreshes
 * the snapshot, because the old values come from it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.DataTypes;
using Silhouette.Processing.Camera;
using Silhouette.Shared.Security;
using AuditLog = Silhouette.AuditLog;
using NodaTime;
using IdsSurfaceModelImageSet = Silhouette.AuditLog.AuditLogControlIds.SurfaceModelImageSet;

namespace Silhouette.DataAccess.Domain
{
	public class SurfaceModelImageSet : IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		/// <summary>
		/// Live row holding the current values; every property reads and writes it directly, so
		/// setters change what Save persists and what IsDirty compares.
		/// </summary>
		private SurfaceModelImageSet_rowdata row = null;

		/// <summary>
		/// Clone of row as last loaded or saved; null for new objects, which makes the audit pass
		/// record every column as created with empty old values.
		/// </summary>
		private SurfaceModelImageSet_rowdata originalRow = null;

		public Guid FiducialTypeId
		{
			get { return row.fiducialTypeFk; }
			set { row.fiducialTypeFk = value; }
		}

		public Guid? MainImageId
		{
			get { return row.mainImageFk; }
			set { row.mainImageFk = value; }
		}

		public Guid SurfaceModelVersionId
		{
			get { return row.surfaceModelVersionFk; }
		}

		public SurfaceModelImageSetStatus State
		{
			// Cast straight from the stored int with no range check, so a stored number outside
			// the enum's members comes back as an undefined enum value.
			get { return (SurfaceModelImageSetStatus) row.state; }
			set { row.state = (int) value; }
		}

		public string ErrorLog
		{
			get { return row.errorLog; }
			set { row.errorLog = value; }
		}

		public SurfaceModellingTaskResult? ProcessResultCode
		{
			get
			{
				// A null column stays null; otherwise the int is cast to the enum.
				int? processResultCode = row.processResultCode;
				if (processResultCode.HasValue)
				{
					return (SurfaceModellingTaskResult) processResultCode.GetValueOrDefault();
				}

				return null;
			}

			// Casting a null enum gives a null int, so setting null clears the column.
			set { row.processResultCode = (int?) value; }
		}

		public bool AcceptedByUser
		{
			get { return row.acceptedByUser; }
			set { row.acceptedByUser = value; }
		}

		public bool IsDeleted
		{
			get { return row.isDeleted; }
			set { row.isDeleted = value; }
		}

		public CameraParameters.RotationDegrees MainImageRotation
		{
			// Stored as a short column; the setter narrows the enum value to short.
			get => (CameraParameters.RotationDegrees) row.mainImageRotation;
			set => row.mainImageRotation = (short) value;
		}

		public string FeatureMatchingJobId
		{
			get => row.featureMatchingJobId;
			set => row.featureMatchingJobId = value;
		}

		/// <summary>
		/// Goes through the generic interface to reach select; a null row from it makes Load(row)
		/// return null.
		/// </summary>
		public static SurfaceModelImageSet Load(Guid id, bool includeDeleted)
		{
			return Load(((IDataAccessBase<SurfaceModelImageSet_rowdata>) Database.Instance.SurfaceModelImageSet).select(id, includeDeleted));
		}

		/// <summary>
		/// Returns null when SelectByMainImage yields no row.
		/// </summary>
		public static SurfaceModelImageSet GetByMainImage(Guid imageCaptureId)
		{
			return Load(Database.Instance.SurfaceModelImageSet.SelectByMainImage(imageCaptureId));
		}

		/// <summary>
		/// The initializer sets the row field rather than the Row property, so no snapshot is
		/// taken: IsDirty is true and Save inserts. Columns not listed here, including id, keep the
		/// row class's defaults.
		/// </summary>
		public static SurfaceModelImageSet CreateNew(Guid fiducialTypeId, Guid surfaceModelVersionId, SurfaceModelImageSetStatus state)
		{
			var data = new SurfaceModelImageSet
			{
				IsNew = true,
				row = new SurfaceModelImageSet_rowdata
				{
					fiducialTypeFk = fiducialTypeId,
					surfaceModelVersionFk = surfaceModelVersionId,
					state = (int) state
				}
			};

			return data;
		}

		/// <summary>
		/// The row id is set to mainImageId, so the set and its main image share the same Guid. As
		/// in the other factory, the field is assigned directly, leaving originalRow null.
		/// </summary>
		public static SurfaceModelImageSet CreateNew(Guid mainImageId, Guid fiducialTypeId, Guid surfaceModelVersionId, bool acceptedByUser, CameraParameters.RotationDegrees mainImageRotation, string overridenParameters, SurfaceModellingTaskResult processResultCode, SurfaceModelImageSetStatus state, string errorLog = null)
		{
			var data = new SurfaceModelImageSet
			{
				IsNew = true,
				row = new SurfaceModelImageSet_rowdata
				{
					id = mainImageId,
					acceptedByUser = acceptedByUser,
					errorLog = errorLog,
					fiducialTypeFk = fiducialTypeId,
					mainImageFk = mainImageId,
					mainImageRotation = (short)mainImageRotation,					
					overridenParameters = overridenParameters,
					processResultCode = (int)processResultCode,
					state = (int) state,
					surfaceModelVersionFk = surfaceModelVersionId,
				}
			};

			return data;
		}

		/// <summary>
		/// Each returned row is wrapped by Load(row), and ToList runs the query once, right away,
		/// giving loaded, unchanged objects.
		/// </summary>
		public static IReadOnlyList<SurfaceModelImageSet> SelectNotAcceptedData(DateTime olderThanDateTimeUtc)
		{
			return Database.Instance.SurfaceModelImageSet.SelectNotAcceptedData(olderThanDateTimeUtc).Select(Load).ToList();
		}

		/// <summary>
		/// Reads through Row, so an instance without a row throws NullReferenceException.
		/// </summary>
		public Guid Id => Row.id;

		public LoggingType LoggingType => LoggingType.SurfaceModelImageSet;

		/// <summary>
		/// The snapshot is only taken for existing objects. When IsNew is true or the value is null
		/// it is cleared, so auditing treats the row as newly created.
		/// </summary>
		public SurfaceModelImageSet_rowdata Row
		{
			get { return row; }
			internal set
			{
				this.row = value;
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

		/// <summary>
		/// Derived from the row's server change date, so the version moves whenever that column
		/// changes.
		/// </summary>
		public long Version => Row.serverChangeDate.ToUnixTimeTicks();

		public bool IsNew { get; protected set; }

		public bool IsDirty
		{
			get
			{
                // New objects count as dirty regardless of their contents.
                if (IsNew == true)
                {
                    return true;
                }

                // Relies on the row class's Equals to compare the live row with the snapshot.
                return !Row.Equals(originalRow);
			}
		}

		/// <summary>
		/// Reused buffer: PopulateAuditItems clears it at the start, so it only ever holds the
		/// entries from the most recent pass.
		/// </summary>
		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

		/// <summary>
		/// Guid.Empty is the only value treated as undefined.
		/// </summary>
		public static bool IsUndefinedId(Guid id)
		{
			return id.Equals(Guid.Empty);
		}

		public static SurfaceModelImageSet Load(Guid id)
		{
			return Load(((IDataAccessBase<SurfaceModelImageSet_rowdata>) Database.Instance.SurfaceModelImageSet).select(id));
		}

		/// <summary>
		/// A freshly constructed object has IsNew false, so assigning Row clones a snapshot and the
		/// loaded object starts clean. A null input gives null.
		/// </summary>
		public static SurfaceModelImageSet Load(SurfaceModelImageSet_rowdata row)
		{
			if (row == null)
				return null;

			SurfaceModelImageSet result = new SurfaceModelImageSet();
			result.Row = row;
			return result;
		}

		/// <summary>
		/// Audit entries are built before the database write so old values come from the snapshot;
		/// the snapshot is then re-cloned so the next Save logs only later edits. Example: load
		/// with state 1, set State to 2, Save(true): one audit item "1"→"2", then update. If insert
		/// throws, IsNew stays true and the snapshot is untouched, so a retry inserts again.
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

			// DB write
			if (IsNew)
			{
				try
				{
					Database.Instance.SurfaceModelImageSet.insert(Row);
				}
				catch (Exception)
				{
					throw;
				}

				// Cleared only after a successful insert, so later saves update instead.
				IsNew = false;
			}
			else
			{
				Database.Instance.SurfaceModelImageSet.update(Row);
			}

			// Set the original row
			originalRow = row.Clone(false);
		}

		/// <summary>
		/// Defaults to logging the deletion.
		/// </summary>
		public void Delete(bool hardDelete)
		{
			Delete(hardDelete, logChanges: true);
		}

		/// <summary>
		/// On a logged soft delete, isDeleted is set in memory before auditing, so the diff records
		/// isDeleted False→True. A hard delete logs every snapshot column with empty new values.
		/// With logChanges false the in-memory row is left unchanged, and only the database call
		/// receives hardDelete.
		/// </summary>
		public void Delete(bool hardDelete, bool logChanges)
		{
			if (logChanges)
			{
				if (!hardDelete)
				{
					row.isDeleted = true;
				}

				PopulateAuditItems(hardDelete);

				if (auditItems.Count > 0)
				{
					AuditLog.LogChanges(auditItems);
				}
			}
			// DB write 
			((IDataAccessBase<SurfaceModelImageSet_rowdata>) Database.Instance.SurfaceModelImageSet).delete(Row.id, hardDelete);
		}

		private void PopulateAuditItems(bool hardDelete)
		{
			// Prefers the ambient AuditContext user and falls back to the current claims
			// principal. This is resolved before the null-row check below.
			AuditLogUser identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

			auditItems.Clear();
			// With neither a live row nor a snapshot there is nothing to compare, so the list
			// stays empty.
			if (Row == null && originalRow == null)
			{
				return;
			}

			Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
			string objectType = AuditLog.GetLoggingType(LoggingType);
			// Uses the live row's id, falling back to the snapshot's when the row is gone.
			Guid objectId = Row != null ? Row.id : originalRow.id;

			// Three cases. With no snapshot, the row counts as created: every column is logged
			// with empty old values (logAll true). If the live row is gone or this is a hard
			// delete, it counts as removed: old values come from the snapshot and new values are
			// empty. Otherwise it is an update: with logAll false, only columns whose string forms
			// differ are logged.
			if (originalRow == null)
			{
				// The null as Guid? cast selects the Guid? overload, which also passes the new
				// Guid to LogItems.
				AddAuditItemIfRequired(identity, objectId, objectType, "id", IdsSurfaceModelImageSet.Id, null as Guid?, Row.id, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "state", IdsSurfaceModelImageSet.State, null, Row.state, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "mainImageFk", IdsSurfaceModelImageSet.MainImageFk, null as Guid?, Row.mainImageFk, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "surfaceModelVersionFk", IdsSurfaceModelImageSet.SurfaceModelVersionFk, null as Guid?, Row.surfaceModelVersionFk, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "fiducialTypeFk", IdsSurfaceModelImageSet.FiducialTypeFk, null as Guid?, Row.fiducialTypeFk, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "overridenParameters", IdsSurfaceModelImageSet.OverridenParameters, null, Row.overridenParameters, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "processResult", IdsSurfaceModelImageSet.ProcessResult, null, Row.processResult, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "errorLog", IdsSurfaceModelImageSet.ErrorLog, null, Row.errorLog, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", IdsSurfaceModelImageSet.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", IdsSurfaceModelImageSet.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "processResultCode", IdsSurfaceModelImageSet.ProcessResultCode, null, Row.processResultCode, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "acceptedByUser", IdsSurfaceModelImageSet.AcceptedByUser, null, Row.acceptedByUser, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "mainImageRotation", IdsSurfaceModelImageSet.MainImageRotation, null, Row.mainImageRotation, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "featureMatchingJobId", IdsSurfaceModelImageSet.FeatureMatchingJobId, null, Row.featureMatchingJobId, true, auditLogActionId);
			}
			else if (Row == null || hardDelete)
			{
				AddAuditItemIfRequired(identity, objectId, objectType, "id", IdsSurfaceModelImageSet.Id, originalRow.id, null as Guid?, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "state", IdsSurfaceModelImageSet.State, originalRow.state, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "mainImageFk", IdsSurfaceModelImageSet.MainImageFk, originalRow.mainImageFk, null as Guid?, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "surfaceModelVersionFk", IdsSurfaceModelImageSet.SurfaceModelVersionFk, originalRow.surfaceModelVersionFk, null as Guid?, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "fiducialTypeFk", IdsSurfaceModelImageSet.FiducialTypeFk, originalRow.fiducialTypeFk, null as Guid?, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "overridenParameters", IdsSurfaceModelImageSet.OverridenParameters, originalRow.overridenParameters, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "processResult", IdsSurfaceModelImageSet.ProcessResult, originalRow.processResult, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "errorLog", IdsSurfaceModelImageSet.ErrorLog, originalRow.errorLog, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", IdsSurfaceModelImageSet.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", IdsSurfaceModelImageSet.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "processResultCode", IdsSurfaceModelImageSet.ProcessResultCode, originalRow.processResultCode, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "acceptedByUser", IdsSurfaceModelImageSet.AcceptedByUser, originalRow.acceptedByUser, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "mainImageRotation", IdsSurfaceModelImageSet.MainImageRotation, originalRow.mainImageRotation, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "featureMatchingJobId", IdsSurfaceModelImageSet.FeatureMatchingJobId, originalRow.featureMatchingJobId, null, true, auditLogActionId);
			}
			else
			{
				AddAuditItemIfRequired(identity, objectId, objectType, "id", IdsSurfaceModelImageSet.Id, originalRow.id, Row.id, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "state", IdsSurfaceModelImageSet.State, originalRow.state, Row.state, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "mainImageFk", IdsSurfaceModelImageSet.MainImageFk, originalRow.mainImageFk, Row.mainImageFk, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "surfaceModelVersionFk", IdsSurfaceModelImageSet.SurfaceModelVersionFk, originalRow.surfaceModelVersionFk, Row.surfaceModelVersionFk, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "fiducialTypeFk", IdsSurfaceModelImageSet.FiducialTypeFk, originalRow.fiducialTypeFk, Row.fiducialTypeFk, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "overridenParameters", IdsSurfaceModelImageSet.OverridenParameters, originalRow.overridenParameters, Row.overridenParameters, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "processResult", IdsSurfaceModelImageSet.ProcessResult, originalRow.processResult, Row.processResult, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "errorLog", IdsSurfaceModelImageSet.ErrorLog, originalRow.errorLog, Row.errorLog, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", IdsSurfaceModelImageSet.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", IdsSurfaceModelImageSet.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "processResultCode", IdsSurfaceModelImageSet.ProcessResultCode, originalRow.processResultCode, Row.processResultCode, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "acceptedByUser", IdsSurfaceModelImageSet.AcceptedByUser, originalRow.acceptedByUser, Row.acceptedByUser, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "mainImageRotation", IdsSurfaceModelImageSet.MainImageRotation, originalRow.mainImageRotation, Row.mainImageRotation, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "featureMatchingJobId", IdsSurfaceModelImageSet.FeatureMatchingJobId, originalRow.featureMatchingJobId, Row.featureMatchingJobId, false, auditLogActionId);
			}
		}

		/// <summary>
		/// Formats values with the invariant culture so numbers and booleans compare and log the
		/// same whatever the thread culture is. Null becomes an empty string, so null and "" count
		/// as equal. Example: state 1→2 gives "1" and "2", which differ and are logged. Passes null
		/// as LogItems' extra value.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
		{
			string oldValueStr = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
			string newValueStr = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

			if (logAll || oldValueStr != newValueStr)
			{
				// Log this change
				AuditLog.LogItems auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueStr, newValueStr, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
				auditItems.Add(auditItem);
			}
		}

		/// <summary>
		/// Guid overload: an empty nullable becomes an empty string, a value uses Guid's default
		/// hyphenated format. Unlike the object overload, it passes newValue itself as LogItems'
		/// extra argument.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
		{
			string oldValueStr = oldValue != null ? oldValue.ToString() : string.Empty;
			string newValueStr = newValue != null ? newValue.ToString() : string.Empty;

			if (logAll || oldValueStr != newValueStr)
			{
				// Log this change
				AuditLog.LogItems auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueStr, newValueStr, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
				auditItems.Add(auditItem);
			}
		}
	}
}
