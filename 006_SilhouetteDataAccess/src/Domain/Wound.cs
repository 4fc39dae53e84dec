using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Globalization;
using System.Security.Claims;
using NodaTime;
using Silhouette.AuditLog;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared;
using Silhouette.Shared.Security;
using Silhouette.Shared.Settings;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Represents a wound (active or healed) that is receiving or has received care.
    /// </summary>
	public class Wound : IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
        private Anatomy anatomy;

        private Wound() 
        {
        }

		/// <summary>
		/// Returns an independent label for this wound that is unique among
		/// a patient's wounds.
		/// </summary>
		public string Label => GetWoundLabel(this.Row.woundIndex, OrganisationSettings.Instance.WoundLabelFormat);

        /// <summary>
        /// Returns a label with the prefix "Wound"
        /// </summary>
        public string LabelWithPrefix => $"Wound {this.Label}";

        public ZonedDateTime BaselineDate
        {
            get { return this.Row.BaselineDate; }
        }

        public bool IsDeleted => this.row.isDeleted;
        public Guid AnatomyId => this.Row.anatomyFk;

        public static string GetWoundLabel(int? i, WoundLabelFormat format)
        {
            // A wound that has not been given an index yet shows "-". A zero or negative index
            // gives an empty string.
            if (i == null)
            {
                return "-";
            }

            // This branch also ends the alphabetical recursion, because the recursive call passes
            // 0 once the leading letter has been produced.
            if (i <= 0)
            {
                return string.Empty;
            }

            switch (format)
            {
                case WoundLabelFormat.Alphabetical:
                    // A remainder of 0 means the last letter is 'Z', so -1 is mapped to 25 below.
                    // For example, 26 % 26 - 1 = -1, which becomes 25, giving 'Z'.
                    int modResult = (i.Value % 26) - 1;
                    if (modResult == -1)
                    {
                        modResult = 25;
                    }

                    char code = (char) ((int) ('A') + modResult);
                    // Subtracting 1 before dividing keeps a multiple of 26 from carrying an extra
                    // leading letter. For example, (26 - 1) / 26 = 0, so 26 gives "Z" and not
                    // "AZ".
                    int? recursedValue = (i - 1) / 26;
                    
                    // Bijective base-26 label: 1 gives "A", 26 gives "Z", 27 gives "AA", 28 gives
                    // "AB", 703 gives "AAA". The recursion ends when (i - 1) / 26 reaches 0, which
                    // returns an empty prefix.
                    return GetWoundLabel(recursedValue, format) + code;
                case WoundLabelFormat.Numeric:
                    return i.ToString();
            }

            // An unrecognised format gives an empty label and does not throw.
            return string.Empty;
        }

        public static Wound CreateNew(Guid patientId, Guid anatomyId, string auxText, ZonedDateTime baselineDate)
        {
            return CreateNew(Guid.NewGuid(), patientId, anatomyId, auxText, baselineDate);
        }

        public static Wound CreateNew(
            Guid newId,
            Guid patientId,
            Guid anatomyId,
            string auxText,
            ZonedDateTime baselineDate)
        {
            Wound obj = new Wound();
            Wound_rowdata rd = new Wound_rowdata
            {
                id = newId,
                patientFk = patientId,
                anatomyFk = anatomyId,
                auxText = (auxText ?? String.Empty).Trim(),
                lastCentralChangeDate = SystemTime.UtcNow(),
                BaselineDate = baselineDate
            };

            obj.IsNew = true;
            obj.Row = rd;
            // This overload performs its own anatomy lookup. The overload below takes an already
            // loaded anatomy to avoid it.
            obj.anatomy = Anatomy.Load(anatomyId);

            return obj;
        }
        
        public static Wound CreateNew(
            Guid newId,
            Guid patientId,
            Guid anatomyId,
            string auxText,
            ZonedDateTime baselineDate,
            Anatomy anatomy)
        {
            Wound obj = new Wound();
            Wound_rowdata rd = new Wound_rowdata
            {
                id = newId,
                patientFk = patientId,
                anatomyFk = anatomyId,
                auxText = (auxText ?? String.Empty).Trim(),
                lastCentralChangeDate = SystemTime.UtcNow(),
                BaselineDate = baselineDate
            };

            obj.IsNew = true;
            obj.Row = rd;
            obj.anatomy = anatomy;

            return obj;
        }

        private static readonly object WoundIndexLock = new object();

        /// <summary>
        /// Deletes a Wound.
        /// </summary>
        /// <param name="woundId">The wound Id to delete</param>
        public static void Delete(Guid woundId)
        {
            Database.Instance.Wound.delete(woundId);
        }

        /// <summary>
        /// Gets the next wound index for a wound.
        /// </summary>
        /// <param name="patientFk">The patient FK for this wound.</param>
        /// <returns>The next wound index.</returns>
        public static int GetNextWoundIndex(Guid patientFk)
        {
            var currentWoundIndex = Database.Instance.Wound.GetCurrentWoundIndex(patientFk);
            // A patient with no indexed wounds starts at 1. After that, the next index is the
            // current index plus one.
            return currentWoundIndex.HasValue ? currentWoundIndex.Value + 1 : 1;
        }

        /// <summary>
        /// Selects the wound associated with the image capture.
        /// </summary>
        /// <param name="imageCaptureId">The image capture id.</param>
        /// <returns>The wound associated with the image capture.</returns>
        public static Wound SelectByImageCapture(Guid imageCaptureId)
        {
            return Load(Database.Instance.Wound.SelectByImageCapture(imageCaptureId));
        }
        
        /// <summary>
        /// Selects all unassigned wounds.
        /// </summary>
        /// <returns>List of Wounds</returns>
        public static List<Wound> SelectAllUnassigned()
        {
            return Database.Instance.Wound.SelectAllUnassigned().Select(Load).ToList();
        }
        
        /// <summary>
        /// Selects all wounds.        
        /// </summary>
        /// <returns>All wound records.</returns>
        public static List<Wound> SelectAll()
        {
            return Database.Instance.Wound.SelectAll()
                    .ConvertAll(x => Load(x));

        }

        /// <summary>
        /// Selects all wounds associated with the specified patient.
        /// </summary>
        /// <param name="patientId">The patient whose wounds should be loaded.</param>
        /// <returns>A collection of wound records associated with the specified patient,
        ///     or an empty collection if none are found.</returns>
        public static List<Wound> SelectByPatient(Guid patientId)
        {
            var rows = Database.Instance.Wound.SelectByPatient(patientId)
                .ConvertAll(x => Load(x));

            // Wounds with no index sort after all indexed wounds. Ties are ordered by
            // serverChangeDate.
            rows = rows.OrderBy(w => w.Row.woundIndex ?? int.MaxValue)
                .ThenBy(w => w.Row.serverChangeDate)
                .ToList();
            return rows;
        }

        /// <summary>
        /// Selects wounds associated with the specified patients.
        /// </summary>
        /// <param name="patientIds">The patients whose wounds should be loaded.</param>
        /// <returns>A collection of wound records associated with the specified patients,
        ///     or an empty collection if none are found.</returns>
        public static List<Wound> SelectWoundsForPatients(List<Guid> patientIds)
        {
            if (patientIds == null)
            {
                throw new ArgumentNullException(nameof(patientIds));
            }

            // An empty id list returns early without a database call.
            if (!patientIds.Any())
            {
                return new List<Wound>();
            }

            return Database.Instance.Wound.SelectWoundsForPatients(patientIds)
                .Select(Load).ToList();
        }

        #region Properties

        /// <summary>
        /// Gets an abbreviated textual representation of the wound, suitable for displaying 
        /// in a heading or title.
        /// </summary>
        public string AbbreviatedText => this.AnatomicalSiteDisplayText + (string.IsNullOrEmpty(this.Row.auxText) ? string.Empty : "; " + this.Row.auxText);
        
        /// <summary>
		/// Gets the x-coordinate of the wound on the body diagram image.
		/// </summary>
		public int? XCoordinate => this.anatomy.Row.xCoordinate;

        /// <summary>
        /// Gets the y-coordinate of the wound on the body diagram image.
        /// </summary>
        public int? YCoordinate => this.anatomy.Row.yCoordinate;
        
		/// <summary>
		/// Gets the anatomical site code (e.g., "LLLG").
		/// </summary>
		public string AnatomicalSiteCode => this.anatomy.Code;

		/// <summary>
		/// Gets the anatomical site display text.
		/// </summary>
		public string AnatomicalSiteDisplayText => this.anatomy.Row.displayText;

	    /// <summary>
	    /// Gets the id of the patient to whom this wound belongs.
	    /// </summary>
	    public Guid PatientId => this.row.patientFk;

	    #endregion

		/// <summary>
		/// Gets a string representation of this instance.
		/// </summary>
		/// <returns>A string representation of this instance.</returns>
		public override string ToString()
		{
		    return this.LabelWithPrefix;
		}
        
        /// <summary>
        /// Loads the entire object fully populated with all rows.
        /// </summary>
        public static Wound Load(Guid id, bool includeDeleted)
        {
            return Load(Database.Instance.Wound.select(id,includeDeleted));
        }
        
        /// <summary>
        /// The index is generated and saved inside one process-wide lock, so two wounds labelled in
        /// the same process cannot both read the same current index. The lock does nothing across
        /// processes or machines.
        /// </summary>
        public void SetWoundIndexAndSave(IWoundLabeler woundLabeler)
		{
			if (woundLabeler == null)
			{
				throw new ArgumentNullException(nameof(woundLabeler));
			}

			lock (WoundIndexLock)
			{
				// The labeler's value is stored before Save, so the audit trail and the insert or
				// update both carry the new index.
				this.Row.woundIndex = woundLabeler.GenerateLabelForWound(this);
				this.Save(true);
			}
		}

        public Guid Id => this.Row.id;

        public LoggingType LoggingType => LoggingType.Wound;

        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        private Wound_rowdata row;

        /// <summary>
        /// Gets or sets the row data for this instance.
        /// </summary>
        public Wound_rowdata Row
        {
            get => this.row;
            internal set
            {
                this.row = value;

                // A snapshot of the loaded values is taken for audit comparison and dirty checks.
                // A new wound keeps a null snapshot, so its first save logs every field as
                // created.
                if (value != null && !this.IsNew)
                {
                    this.originalRow = value.Clone(false);
                }
                else
                {
                    this.originalRow = null;
                }
            }
        }

        /// <summary>
        /// Gets the version. A monotonically increasing version marker, using the serverChangeDate
        /// column to version each row, since the serverChangeDate is only updated on the server in
        /// response to a change. Uses the unix ticks representation (number of 100 nanosecond ticks
        /// since 1970/01/01 00:00:00 UTC).
        /// </summary>
        public long Version => this.Row.serverChangeDate.ToUnixTimeTicks();

        private Wound_rowdata originalRow;

        /// <summary>
        /// Gets the indicator for whether this instance is new.
        /// </summary>
        public bool IsNew { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this instance is dirty.
        /// </summary>
        public bool IsDirty => this.IsNew || !this.row.Equals(this.originalRow);

        /// <summary>
        /// Determines whether the specified id is the undefined identifier (Guid.Empty).
        /// </summary>
        /// <param name="id">The id value to test.</param>
        /// <returns><c>true</c> if the specified id is the undefined identifier; otherwise, <c>false</c>.</returns>
        public static bool IsUndefinedId(Guid id)
        {
            return (id == Guid.Empty);
        }
        
        /// <summary>
        /// Loads the anatomy for the specified wound.
        /// </summary>
        /// <param name="obj">The object.</param>
        private static void AfterLoad(Wound obj)
        {
            // The anatomy is loaded with the wound's own deleted flag, so a deleted wound can
            // still resolve its site.
            obj.anatomy = Anatomy.Load(obj.Row.anatomyFk, obj.row.isDeleted);
        }

        /// <summary>
        /// Load the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>The wound.</returns>
        public static Wound Load(Guid id)
        {
            return Load(Database.Instance.Wound.select(id));
        }

        /// <summary>
        /// Loads the specified row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>The wound, or null if the row is null.</returns>
        public static Wound Load(Wound_rowdata row)
        {
            if (row == null)
            {
                return null;
            }

            Wound obj = new Wound { Row = row };
           
            AfterLoad(obj);

            return obj;
        }
        
        /// <summary>
        /// Saves this instance.
        /// </summary>
        /// <param name="logChanges">if set to <c>true</c> [log changes].</param>
        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                this.PopulateAuditItems(false);

                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            if (this.IsNew)
            {
                try
                {
                    Database.Instance.Wound.insert(this.Row);
                }
                catch (Exception)
                {
                    throw;
                }

                // IsNew is cleared only after a successful insert, so a failed insert leaves the
                // wound new and a retry inserts again.
                this.IsNew = false;
            }
            else
            {
                Database.Instance.Wound.update(this.Row);
            }

            // Re-snapshotting after the write makes the next save log only fields changed since
            // this one.
            this.originalRow = this.row.Clone(false);
        }
        
	    /// <summary>
	    /// Deletes this instance. Soft delete first
	    /// </summary>
	    public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        
        /// <summary>
        /// Deletes the instance. Soft or hard 
        /// </summary>
        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                if (!hardDelete)
                {
                    // isDeleted is set before auditing so the soft delete shows as a false-to-true
                    // change on that field.
                    this.row.isDeleted = true;
                }

                // A hard delete logs every original value against an empty new value. A soft
                // delete logs only the fields that changed.
                this.PopulateAuditItems(hardDelete);

                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            // The in-memory snapshot is not refreshed here, so IsDirty may still report true after
            // a soft delete.
            Database.Instance.Wound.delete(this.Row.id, hardDelete);
         }

        /// <summary>
        /// The audit user comes from the ambient audit context if one exists, otherwise from the
        /// current claims principal.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete)
        {
            AuditLogUser user = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            // Items from any earlier save are cleared so each log call carries only this
            // operation's changes.
            this.auditItems.Clear();
            if (this.Row == null && this.originalRow == null)
            {
                return;
            }

            Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            string loggingType = AuditLog.GetLoggingType(this.LoggingType);
            Guid objectId = this.Row != null ? this.Row.id : this.originalRow.id;
            
            // There is no snapshot, so this is a creation. Every field is logged from empty to its
            // current value.
            if (this.originalRow == null)
            {
                AddAuditItemIfRequired(user, objectId, loggingType, "id", AuditLogControlIds.Wound.Id, null, this.Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "patientFk", AuditLogControlIds.Wound.PatientFk, null, this.Row.patientFk, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "modSyncState", AuditLogControlIds.Wound.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "isDeleted", AuditLogControlIds.Wound.IsDeleted, null, this.Row.isDeleted, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "anatomyFk", AuditLogControlIds.Wound.AnatomyFk, null, this.Row.anatomyFk, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "auxText", AuditLogControlIds.Wound.AuxText, null, this.Row.auxText, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "woundIndex", AuditLogControlIds.Wound.WoundIndex, null, this.Row.woundIndex, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "lastCentralChangeDate", AuditLogControlIds.Wound.LastCentralChangeDate, null, this.Row.lastCentralChangeDate, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "baselineDate", AuditLogControlIds.Wound.BaselineDate, null, this.Row.baselineDate, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "baselineTimeZoneId", AuditLogControlIds.Wound.BaselineTimeZoneId, null, this.Row.baselineTimeZoneId, true, auditLogActionId);
                return;
            }
            // This is a removal. Every field is logged from its original value to empty.
            if (this.Row == null || hardDelete)
            {
                AddAuditItemIfRequired(user, objectId, loggingType, "id", AuditLogControlIds.Wound.Id, this.originalRow.id, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "patientFk", AuditLogControlIds.Wound.PatientFk, this.originalRow.patientFk, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "modSyncState", AuditLogControlIds.Wound.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "isDeleted", AuditLogControlIds.Wound.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "anatomyFk", AuditLogControlIds.Wound.AnatomyFk, this.originalRow.anatomyFk, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "auxText", AuditLogControlIds.Wound.AuxText, this.originalRow.auxText, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "woundIndex", AuditLogControlIds.Wound.WoundIndex, this.originalRow.woundIndex, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "lastCentralChangeDate", AuditLogControlIds.Wound.LastCentralChangeDate, this.originalRow.lastCentralChangeDate, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "baselineDate", AuditLogControlIds.Wound.BaselineDate, this.originalRow.baselineDate, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "baselineTimeZoneId", AuditLogControlIds.Wound.BaselineTimeZoneId, this.originalRow.baselineTimeZoneId, null, true, auditLogActionId);
                return;
            }

            // This is an ordinary update. With logAll false, only fields whose text differs are
            // logged.
            AddAuditItemIfRequired(user, objectId, loggingType, "id", AuditLogControlIds.Wound.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, "patientFk", AuditLogControlIds.Wound.PatientFk, this.originalRow.patientFk, this.Row.patientFk, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, "modSyncState", AuditLogControlIds.Wound.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, "isDeleted", AuditLogControlIds.Wound.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, "anatomyFk", AuditLogControlIds.Wound.AnatomyFk, this.originalRow.anatomyFk, this.Row.anatomyFk, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, "auxText", AuditLogControlIds.Wound.AuxText, this.originalRow.auxText, this.Row.auxText, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, "woundIndex", AuditLogControlIds.Wound.WoundIndex, this.originalRow.woundIndex, this.Row.woundIndex, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, "lastCentralChangeDate", AuditLogControlIds.Wound.LastCentralChangeDate, this.originalRow.lastCentralChangeDate, this.Row.lastCentralChangeDate, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, "baselineDate", AuditLogControlIds.Wound.BaselineDate, this.originalRow.baselineDate, this.Row.baselineDate, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, "baselineTimeZoneId", AuditLogControlIds.Wound.BaselineTimeZoneId, this.originalRow.baselineTimeZoneId, this.Row.baselineTimeZoneId, false, auditLogActionId);
        }
        
        private void AddAuditItemIfRequired(
            AuditLogUser identity, Guid objectId, string objectType,
            string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Values are compared as invariant-culture text, so a null and an empty string count
            // as equal and are not logged as a change.
            string oldValueStr = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            string newValueStr = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
            
            if (logAll || oldValueStr != newValueStr)
            {
                AuditLog.LogItems logItem = new AuditLog.LogItems(
                    objectId,
                    identity,
                    auditLogControlId,
                    objectProperty,
                    oldValueStr,
                    newValueStr,
                    SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                this.auditItems.Add(logItem);
            }
        }

        /// <summary>
        /// Guid and Guid? arguments bind to this overload in preference to the object one. The new
        /// Guid value is also passed through to the log item.
        /// </summary>
        private void AddAuditItemIfRequired(
            AuditLogUser identity, Guid objectId,
            string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            
            string oldValueStr = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string newValueStr = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
            
            if (logAll || oldValueStr != newValueStr)
            {
                AuditLog.LogItems logItem = new AuditLog.LogItems(
                    objectId,
                    identity,
                    auditLogControlId,
                    objectProperty,
                    oldValueStr,
                    newValueStr,
                    SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                this.auditItems.Add(logItem);
            }

        }

    }
}
