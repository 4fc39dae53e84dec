/*
 * Wraps one image-capture database row as a domain object. Static selects read rows and pass them
 * through Load, which sets Row and then runs AfterLoad to fill in a missing width or height; the
 * default size updater can save the object while it is still being loaded. Row setting keeps a
 * cloned snapshot in originalRow for loaded rows. IsDirty and the audit code compare the live row
 * against that snapshot. Save and Delete build audit items from that comparison, log them, and
 * then write to the database. Save refreshes the snapshot afterwards. Format and the properties
 * built on it resolve the image format on first use and cache it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Silhouette.DataAccess.Audit;
using Silhouette.Shared.Security;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using NodaTime;
using Silhouette.Common.Util;
using Silhouette.AuditLog;

namespace Silhouette.DataAccess.Domain
{
    public class ImageCapture : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Reused buffer that PopulateAuditItems clears first, so it holds only the items from the
        /// most recent Save or Delete call.
        /// </summary>
        [NonSerialized()]
        readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        #region constructor (private)
        /// <summary>
        /// Private, so instances outside this class come only from CreateNew and the Load
        /// overloads.
        /// </summary>
        private ImageCapture()
        {
            _imageFormat = null;
        }
        #endregion

        #region instance vars
        [NonSerialized()]
        private ImageFormat _imageFormat;
        #endregion

        #region TableDependency attributes

        /// <summary>
        /// Called by AfterLoad each time a loaded row lacks a dimension, so a new updater is built
        /// per such load. The setter lets callers swap in another IImageCaptureSizeUpdater.
        /// </summary>
        public static Func<IImageCaptureSizeUpdater> ImageCaptureSizeUpdaterFactory { get; set; } = () => new ImageCaptureSizeUpdater(Database.Instance.Images.ScanDataRecord);
        #endregion

        #region CRUD and lifetime
        /// <summary>
        /// _row is the live state. originalRow is the snapshot taken at load or last Save, and it
        /// is null for new objects, which is what marks an object as new to the audit code.
        /// </summary>
        Domain.RowClasses.ImageCapture_rowdata _row = null;
        [NonSerialized()]
        Domain.RowClasses.ImageCapture_rowdata originalRow = null;

        public ImageFormat Format 
        { 
            get 
            {
                // Null means not yet resolved. After the first read the cached format is returned
                // even if Row.imageFormatFk is changed later.
                if (this._imageFormat == null)
                {
                    _imageFormat = DataAccess.Domain.ImageFormat.GetImageFormat(Row.imageFormatFk);
                }
                return _imageFormat;            
            } 
        }

        public string Description
        {
            get
            {
                return Format.Description; //first time Format get is called, this._imageFormat is created/populated.
            }
        }

        public bool AllowTracing
        {
            get
            {
                // Both conditions must hold: a row flagged traceable whose format disallows
                // tracing gives false.
                return Format.AllowTracing && Row.isTraceable;
            }
        }

        public bool HasLaserDetection
        {
            get
            {
                return Format.HasLaserDetection;
            }
        }

        public bool IsDeleted
        {
            get
            {
                return Row.isDeleted;
            }
        }

        public Guid PatientId
        {
            get { return Row.patientFk; }
        }

        public Guid CapturedByStaffUserId
        {
            get { return Row.capturedByStaffUserFk; }
        }

        public int Height
        {
            // An unset height reads as 0, the same value the size updater writes when it cannot
            // read the scan data.
            get { return Row.height ?? 0; }
        }

        public int Width
        {
            get { return Row.width ?? 0; }
        }

        public ImageType ImageType => Format.ImageType;

        /// <summary>
        /// Stored as UTC: CreateNew converts the offset time, so 10:00 at +02:00 is kept as 08:00
        /// UTC.
        /// </summary>
        public DateTime Date => Row.date;

        public Guid? SourceImageCaptureId => Row.sourceImageCaptureFk;

        /// <summary>
        /// Triggers when either dimension is null, e.g. width 640 with height null. Because the
        /// updater may call Save, loading can write to the database and the audit log.
        /// </summary>
        private static void AfterLoad(ImageCapture obj)
        {
            if (!obj.Row.width.HasValue || !obj.Row.height.HasValue)
            {
                IImageCaptureSizeUpdater imageCaptureSizeUpdater = ImageCaptureSizeUpdaterFactory.Invoke();
                imageCaptureSizeUpdater.EnsureSizeIsSet(obj);
            }
        }


        ///////////////////////////////////////////////////////////////////
        /////SELECTS (static methods)
        ///////////////////////////////////////////////////////////////////

        public static ImageCapture Load (Guid id, bool includeDeleted)
        {
            // A null row from the query makes Load return null rather than throw.
            return Load(Database.Instance.ImageCapture.select(id, includeDeleted));
        }

        /// <summary>
        /// Returns raw rows without Load, so AfterLoad and its size fill do not run here; the same
        /// holds for SelectBySeries and SelectNewOrModifiedImages.
        /// </summary>
        static public List<Domain.RowClasses.ImageCapture_rowdata> Select(bool includeDeleted = false)
        {
            return Database.Instance.ImageCapture.select(includeDeleted);
        }

        public static List<ImageCapture> SelectByIdList(IReadOnlyCollection<Guid> idList)
        {
            // Each row goes through Load, so each one lacking a size may trigger a size update and
            // save.
            return Database.Instance.ImageCapture.SelectByIdList(idList).Select(Load).ToList();
        }
        
        public static List<ImageCapture_rowdata> SelectBySeries(Guid seriesId)
        {
            return Database.Instance.ImageCapture.SelectBySeries(seriesId);
        }
        
        public static List<ImageCapture_rowdata> SelectNewOrModifiedImages()
        {
            return Database.Instance.ImageCapture.selectNewOrModified().ToList();
        }
        
        public static IReadOnlyList<ImageCapture> SelectByWoundAttribute(Guid woundAttributeId)
        {
            return Database.Instance.ImageCapture.SelectByWoundAttribute(woundAttributeId).Select(Load).ToArray();
        }

        /// <summary>
        /// Outlines and then rulers for this capture are deleted before the capture itself, each
        /// with the same hard-delete flag and with audit logging on.
        /// </summary>
        public void DeleteWithAnnotations(bool forceHardDelete = false)
        {
            var outlines = Outline.SelectByImageCaptureId(this.Id);
            foreach (var outline in outlines)
            {
                outline.Delete(forceHardDelete);
            }
            var rulers = Ruler.SelectByImageCapture(Id);
            foreach (var ruler in rulers)
            {
                ruler.Delete(forceHardDelete);
            }
            Delete(forceHardDelete);
        }

        /// <summary>
        /// Builds the row in memory only; nothing reaches the database until Save is called.
        /// </summary>
        public static ImageCapture CreateNew(Guid id, Guid patientId, Guid? woundAttributeId, Guid capturedByStaffUserId, OffsetDateTime creationDate, Guid imageFormat, bool isTraceable, bool showInBucket, int width, int height, Guid? deviceFk = null, Guid? sourceImageId = null)
        {
            var newRow = new Domain.RowClasses.ImageCapture_rowdata
            {
                id = id,
                date = creationDate.ToInstant().ToDateTimeUtc(),
                patientFk = patientId,
                woundAttributeFk = woundAttributeId,
                capturedByStaffUserFk = capturedByStaffUserId,
                imageFormatFk = imageFormat,
                isTraceable = isTraceable,
                showInBucket = showInBucket,
                width = width,
                height = height,
                deviceFk = deviceFk,
                sourceImageCaptureFk = sourceImageId
            };
            // IsNew is assigned before Row in the initializer, so the Row setter sees a new object
            // and leaves originalRow null. Reversing them would snapshot the row and make the
            // first Save audit as an update.
            return new Domain.ImageCapture { IsNew = true, Row = newRow };
        }

        public static List<ImageCapture> SelectUnassignedImagesByPatientId(Guid patientId, bool isConnect)
        {
            return Database.Instance.ImageCapture.SelectUnassignedImagesByPatientId(patientId, isConnect).Select(Load).ToList();
        }

        public static IReadOnlyList<ImageCapture> SelectBySeriesAndAttributeType(Guid seriesId, Guid attributeTypeFk)
        {
            return Database.Instance.ImageCapture.SelectByAssessmentAndAttributeType(seriesId, attributeTypeFk).Select(Load).ToList();
        }

        public static IReadOnlyList<ImageCapture> SelectOrphanedImages(DateTime olderThanOrEqualToDateTimeUtc)
        {
            return Database.Instance.ImageCapture.SelectOrphanedImages(olderThanOrEqualToDateTimeUtc).Select(Load).ToList();
        }

        /// <summary>
        /// Count forces the lazy Select to run, so Load and therefore AfterLoad fill sizes for
        /// every row returned for batchSize. The result is the number of rows loaded, not the
        /// number whose size actually changed.
        /// </summary>
        public static int UpdateWidthHeightWhereNotSet(int batchSize)
        {
            return Database.Instance.ImageCapture.SelectMissingWidthOrHeight(batchSize).Select(Load).Count();
        }

        #endregion

        #region virtual ID (IDomainObject implementation)
        public Guid Id
        {
            get
            {
                return Row.id;
            }
        }

        public LoggingType LoggingType
        {
            get
            {
                return LoggingType.ImageCapture;
            }
        }

        public ImageCapture_rowdata Row
        {
            get
            {
                return _row;
            }
            // Loaded rows are cloned as the baseline for change detection. Null or new rows clear
            // the baseline.
            internal set
            {
                _row = value;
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

        public long Version
        {
            get
            {
                // Derived from the row's server change time as ticks since the Unix epoch, so any
                // server-side change yields a new version.
                return Row.serverChangeDate.ToUnixTimeTicks();
            }
        }

        public bool IsNew { get; protected set; }
        public bool IsDirty
        {
            get
            {
                // A new object is always dirty. Otherwise the live row is compared with the
                // snapshot through the row's Equals.
                bool isDirty = this.IsNew;
                if (!isDirty)
                {
                    isDirty = !(_row.Equals(originalRow));
                }
                return isDirty;
            }
        }
        #endregion

        /// <summary>
        /// Guid.Empty is the only value treated as undefined.
        /// </summary>
        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        public static ImageCapture Load (Guid id)
        {
            return Load(Database.Instance.ImageCapture.select(id));
        }

        static public ImageCapture Load(ImageCapture_rowdata row)
        {
            if (row == null)
            {
                return null;
            }
            ImageCapture fullObject = new Domain.ImageCapture();
            // Row must be set before AfterLoad, which reads Row.width and Row.height. IsNew is
            // still false here, so a snapshot exists and the updater's changes register as dirty.
            fullObject.Row = row;
            Domain.ImageCapture.AfterLoad(fullObject);

            return fullObject;
        }

        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                // Audit items are built and logged before the database write, because they compare
                // against originalRow, which is replaced at the end. If the insert or update
                // throws, the audit entries are already logged.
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
                    Database.Instance.ImageCapture.insert(_row);
                }
                catch (Exception)
                {
                    throw;
                }
                // Cleared only after a successful insert, so a failed insert leaves the object new
                // for a retry.
                IsNew = false;
            }
            else
            {
                Database.Instance.ImageCapture.update(_row);
            }
            // Refreshing the snapshot makes IsDirty false and makes the next audit compare against
            // what was just saved.
            originalRow = _row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        /// <summary>
        /// With logging on, a soft delete flags the in-memory row first, so the update branch
        /// records isDeleted changing to true. A hard delete takes the branch that records every
        /// old value against an empty new value. With logging off, the row is not flagged.
        /// </summary>
        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                if (!hardDelete) //there is obviously no row on a hard delete.
                {
                    _row.isDeleted = true; //manually flag it as deleted for the audit log.
                }
                PopulateAuditItems(hardDelete);

                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }
            Database.Instance.ImageCapture.delete(this.Row.id, hardDelete);        
        }

        /// <summary>
        /// Picks one of three shapes: new objects log every column with an empty old value, and
        /// deleted or hard-deleted objects log every column with an empty new value; both pass
        /// logAll true. Regular updates log only changed columns. The user comes from AuditContext,
        /// falling back to the current claims principal.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete)
        {
            //Dynamically snag the user details claims.
            var auditLogUser = AuditContext.Current?.User ?? System.Security.Claims.ClaimsPrincipal.Current.GetAuditLogUser();

            auditItems.Clear();
            if (Row == null && originalRow == null) { return; }
            
            Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            string objectType = AuditLog.GetLoggingType(LoggingType);

            // Falls back to the snapshot's id when the live row is null.
            Guid objectId = Row?.id ?? originalRow.id;
            
            if (originalRow == null) //new object
            {
                // Guid and Guid? columns bind to the Guid? overload, which also records the new id
                // as the item's object id. Other columns such as date, booleans and the nullable
                // sizes go to the object overload.
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.Id, null, new Guid?(Row.id), true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "date", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.Date, null, Row.date, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.IsDeleted, null, Row.isDeleted   , true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "capturedByStaffUserFk", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.CapturedByStaffUserFk, null, Row.capturedByStaffUserFk, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "patientFk", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.PatientFk, null, Row.patientFk, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "imageFormatFk", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.ImageFormatFk, null, Row.imageFormatFk, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isTraceable", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.IsTraceable, null, Row.isTraceable, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "woundAttributeFk", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.WoundAttributeFk, null, Row.woundAttributeFk, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "showInBucket", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.ShowInBucket, null, Row.showInBucket, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "width", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.Width, null, Row.width, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "height", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.Height, null, Row.height, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "deviceFk", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.DeviceFk, null, Row.deviceFk, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "sourceImageCaptureFk", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.SourceImageCaptureFk, null, Row.sourceImageCaptureFk, true, auditLogActionId);
            }
            else if (Row == null || hardDelete)  //deleted or hard deleted
            {
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.Id, originalRow.id, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "date", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.Date, originalRow.date, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.IsDeleted, originalRow.isDeleted   , null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "capturedByStaffUserFk", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.CapturedByStaffUserFk, originalRow.capturedByStaffUserFk, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "patientFk", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.PatientFk, originalRow.patientFk, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "imageFormatFk", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.ImageFormatFk, originalRow.imageFormatFk, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isTraceable", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.IsTraceable, originalRow.isTraceable, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "woundAttributeFk", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.WoundAttributeFk, originalRow.woundAttributeFk, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "showInBucket", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.ShowInBucket, originalRow.showInBucket, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "width", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.Width, originalRow.width, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "height", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.Height, originalRow.height, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "deviceFk", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.DeviceFk, originalRow.deviceFk, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "sourceImageCaptureFk", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.SourceImageCaptureFk, originalRow.sourceImageCaptureFk, null, true, auditLogActionId);
            }
            else    // regular update
            {
                // logAll is false, so only differing columns produce items; e.g. width going from
                // 0 to 640 yields one item from "0" to "640".
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.Id, new Guid?(originalRow.id), new Guid?(Row.id), false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "date", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.Date, originalRow.date, Row.date, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.IsDeleted, originalRow.isDeleted   , Row.isDeleted   , false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "capturedByStaffUserFk", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.CapturedByStaffUserFk, new Guid?(originalRow.capturedByStaffUserFk), new Guid?(Row.capturedByStaffUserFk), false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "patientFk", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.PatientFk, new Guid?(originalRow.patientFk), new Guid?(Row.patientFk), false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "imageFormatFk", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.ImageFormatFk, new Guid?(originalRow.imageFormatFk), new Guid?(Row.imageFormatFk), false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isTraceable", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.IsTraceable, originalRow.isTraceable, Row.isTraceable, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "woundAttributeFk", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.WoundAttributeFk, originalRow.woundAttributeFk, Row.woundAttributeFk, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "showInBucket", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.ShowInBucket, originalRow.showInBucket, Row.showInBucket, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "width", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.Width, originalRow.width, Row.width, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "height", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.Height, originalRow.height, Row.height, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "deviceFk", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.DeviceFk, originalRow.deviceFk, Row.deviceFk, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "sourceImageCaptureFk", Silhouette.AuditLog.AuditLogControlIds.ImageCapture.SourceImageCaptureFk, originalRow.sourceImageCaptureFk, Row.sourceImageCaptureFk, false, auditLogActionId);
            }
        }

        /// <summary>
        /// Adds a new LogItems object to the context if the oldValue and newValue do not compare with one another or logAll is set.
        /// Converts the input objects to invariant culture strings.
        /// </summary>
        /// <param name="identity"></param>
        /// <param name="objectId"></param>
        /// <param name="objectType"></param>
        /// <param name="objectProperty"></param>
        /// <param name="auditLogControlId"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        /// <param name="logAll"></param>
        /// <param name="auditLogActionId"></param>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Null becomes an empty string, so null and a value that formats as empty look the
            // same. Invariant culture keeps dates and numbers independent of the thread's culture.
            string oldValueString = oldValue == null ? string.Empty : Convert.ToString(oldValue, CultureInfo.InvariantCulture);
            string newValueString = newValue == null ? string.Empty : Convert.ToString(newValue, CultureInfo.InvariantCulture);
            
            // Compares the formatted strings, not the original values.
            if (logAll || (oldValueString != newValueString))
            {
                // Each item reads the clock itself, so items from one call can carry slightly
                // different instants.
                AuditLog.LogItems l = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), auditLogActionId: auditLogActionId);
                auditItems.Add(l);
            }
        }

        /// <summary>
        /// Adds a new LogItems object to the context if the Nullable oldValue and Nullable newValue do not compare with one another or logAll is set.
        /// The new value is recorded as the item's index value.
        /// </summary>
        /// <param name="identity"></param>
        /// <param name="objectId"></param>
        /// <param name="objectType"></param>
        /// <param name="objectProperty"></param>
        /// <param name="auditLogControlId"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        /// <param name="logAll"></param>
        /// <param name="auditLogActionId"></param>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Uses the default Guid format, with null written as an empty string.
            string oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (logAll || (oldValueString != newValueString))
            {
                // Also passes the new Guid as the item's object id; it is null for deleted
                // records.
                AuditLog.LogItems l = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), newValueObjectId: newValue, auditLogActionId: auditLogActionId);
                auditItems.Add(l);
            }
        }
    }
}
