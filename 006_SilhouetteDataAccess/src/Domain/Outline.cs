/*
 * Wraps one outline row as a domain object that can be loaded, created, saved, soft- or
 * hard-deleted and audited; the row holds a point polygon with its measured area, perimeter, axes
 * and depths, tied to an image capture. Each instance keeps the live row plus a clone taken when
 * an existing row was attached or last saved. IsDirty compares the two, and PopulateAuditItems
 * diffs them field by field into audit entries before Save or Delete writes to
 * Database.Instance.Outline. Static helpers load rows and total area, perimeter and island area
 * across collections, handling island outlines according to organisation settings. New outlines
 * must come from CreateNew, which sets IsNew before Row, because the Row setter reads IsNew to
 * decide whether to take a snapshot.
 */
#region

using log4net;
using NodaTime;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using Silhouette.Shared.Settings;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using Silhouette.DataAccess.Audit;

#endregion

namespace Silhouette.DataAccess.Domain
{
    public class Outline : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        #region Fields

        /// <summary>
        /// Audit entries built for the current save or delete; PopulateAuditItems clears it first,
        /// so entries never carry over from an earlier call.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
        /// <summary>
        /// Live row that property getters and setters read and write directly.
        /// </summary>
        private Outline_rowdata row;
        /// <summary>
        /// Snapshot of the row as last loaded or saved, null for a new outline; it is the baseline
        /// for IsDirty and the "old" side of every audit entry.
        /// </summary>
        private Outline_rowdata originalRow;

        #endregion

        #region Constructors

        public Outline()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The primary key of the Image or Sample Area that this Outline belongs to.
        /// </summary>
        public Guid ImageCaptureFk
        {
            get { return Row.imageCaptureFk; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Casts to the generic data-access interface to reach the select overload that takes
        /// includeDeleted, then wraps the result via Load(row), so a missing row yields null.
        /// </summary>
        public static Outline Load(System.Guid id, bool includeDeleted)
        {
            return Load(((IDataAccessBase<Outline_rowdata>)Database.Instance.Outline).select(id, includeDeleted));
        }

        public static Outline CreateNew(System.Guid imageCaptureId, bool island)
        {
            // Area and pointCount start at -1 rather than 0, so ZeroMeasurement stays false until
            // Points is assigned and writes the real count.
            var row = new Outline_rowdata
                      {
                          area = -1,
                          island = island,
                          imageCaptureFk = imageCaptureId,
                          pointCount = -1
                      };
            // The initializer assigns IsNew before Row, so the Row setter sees a new object and
            // leaves originalRow null, which PopulateAuditItems treats as a creation.
            return new Outline
                   {
                       IsNew = true,
                       Row = row
                   };
        }

        public static List<Outline> SelectByImageCaptureId(Guid imageCaptureId)
        {
            // Rows are wrapped without IsNew, so each Row assignment snapshots a clone for later
            // dirty checks and audit diffs.
            var rows = Database.Instance.Outline.SelectByImageCaptureId(imageCaptureId);
            if (rows != null)
            {
                var outlines = new List<Outline>(rows.Count);
                outlines.AddRange(rows.Select(row => new Outline {Row = row}));
                return outlines;
            }
            // A null result from the data layer becomes an empty list, so callers never receive
            // null.
            return new List<Outline>();
        }

        public List<PointF> Points
        {
            get
            {
                // With a count of exactly 0 the stored bytes are never decoded; the -1 count from
                // CreateNew does not take this path.
                if (ZeroMeasurement)
                {
                    // No points recorded, no "plotted" area polygon.
                    return new List<PointF>();
                }

                return Converter.GetFloat_01_PointListFromByteArray(Row.points);
            }
            set
            {
                // A null assignment is stored as an empty list, so pointCount becomes 0 and the
                // outline then reads as a zero measurement.
                var points = value ?? new List<PointF>();
                // The count is cast to short, so in an unchecked context a list longer than 32767
                // points wraps to a negative count while all points are still serialised.
                Row.pointCount = (short) points.Count;
                Row.points = Converter.GetBytesFromFloatPointList(points);
            }
        }

        public bool ZeroMeasurement
        {
            get { return Row.pointCount == 0; }
        }

        /// <summary>
        /// Runs one query per id and concatenates the results in the order the ids are given; empty
        /// results are skipped, and duplicate ids return their outlines more than once.
        /// </summary>
        public static List<Outline> SelectByImageCaptureIds(IReadOnlyCollection<Guid> imageCaptureIds)
        {
            var allOutlines = new List<Outline>();
            foreach (
                var outlines in imageCaptureIds.Select(SelectByImageCaptureId).Where(fragment => fragment != null && fragment.Any()))
            {
                allOutlines.AddRange(outlines);
            }
            return allOutlines;
        }

        /// <summary>
        /// Unwraps each outline to its row and delegates to the row-based overload.
        /// </summary>
        public static double? GetTotalArea(IEnumerable<Outline> outlines)
        {
            return GetTotalArea(outlines.Select(x => x.Row));
        }

        /// <summary>
        /// Non-island areas are added and island areas subtracted unless
        /// IgnoreIslandsInAreaCalculations is set, in which case islands are skipped. Example:
        /// areas 10 (outline), 3 (island) and a deleted 5 give 10 - 3 = 7, or 10 with the setting
        /// on. It returns null when no row is undeleted with an area, and it can go negative if
        /// only islands remain.
        /// </summary>
        public static double? GetTotalArea(IEnumerable<Outline_rowdata> outlines)
        {
            // The query is lazy, so Any and the foreach each re-run the filter over the source
            // sequence.
            var activeOutlines = outlines.Where(outline => !outline.isDeleted && outline.area.HasValue);
            double? total = null;
            if (activeOutlines.Any())
            {
                total = 0.0;
                foreach (var outline in activeOutlines)
                {
                    if (!outline.island)
                    {
                        total += outline.area;
                        continue;
                    }

                    // The organisation setting is read again for each island row rather than once
                    // per call.
                    if (OrganisationSettings.Instance.IgnoreIslandsInAreaCalculations)
                    {
                        continue;
                    }

                    total -= outline.area;
                }
            }
            return total;
        }

        public static double? GetTotalPerimeter(IEnumerable<Outline> outlines)
        {
            return GetTotalPerimeter(outlines.Select(x => x.Row));
        }

        /// <summary>
        /// Unlike area, island perimeters are added, not subtracted; they are dropped only when
        /// IgnoreIslandsInPerimeterCalculations is set. Example: perimeters 20 (outline) and 6
        /// (island) give 26, or 20 with the setting on. It returns null when nothing qualifies.
        /// </summary>
        public static double? GetTotalPerimeter(IEnumerable<Outline_rowdata> outlines)
        {
            var activeOutlines = outlines.Where(outline => !outline.isDeleted && outline.perimeter.HasValue)
                .Where(outline => !outline.island || !OrganisationSettings.Instance.IgnoreIslandsInPerimeterCalculations);
            return activeOutlines.Any() ? activeOutlines.Sum(outline => outline.perimeter) : null;
        }

        public static double? GetTotalIslandArea(IEnumerable<Outline> outlines)
        {
            return GetTotalIslandArea(outlines.Select(x => x.Row));
        }

        /// <summary>
        /// Sums only undeleted island rows that have an area and ignores both organisation
        /// settings. Example: islands 3 and 2 give 5, and a set with no islands gives null.
        /// </summary>
        public static double? GetTotalIslandArea(IEnumerable<Outline_rowdata> outlines)
        {
            var activeOutlines =
                outlines.Where(
                    outline => !outline.isDeleted && outline.area.HasValue &&
                               outline.island);
            return activeOutlines.Any() ? activeOutlines.Sum(outline => outline.area) : null;
        }

        #endregion

        #region Methods from IDomainObject

        public Guid Id
        {
            get { return Row.id; }
        }

        #endregion

        #region Methods from ILoggableDomainObject

        public LoggingType LoggingType
        {
            get { return LoggingType.Outline; }
        }

        #endregion

        #region Methods from ISoftDeletableDomainObject

        /// <summary>
        /// Assigning the row also resets the baseline: an existing object gets a fresh clone, while
        /// a new object or a null row gets no snapshot.
        /// </summary>
        public Outline_rowdata Row
        {
            get { return row; }
            internal set
            {
                row = value;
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

        #endregion

        #region Methods from IVersioned

        /// <summary>
        /// Derived from the row's server change date as Unix ticks, so it changes whenever that
        /// stored date changes.
        /// </summary>
        public long Version
        {
            get
            {
                var dtInstant = Row.serverChangeDate;
                return dtInstant.ToUnixTimeTicks();
            }
        }

        #endregion

        #region Methods from IDomainObject

        public bool IsNew { get; protected set; }

        #endregion

        #region Methods from IDomainObject

        public bool IsDirty
        {
            // A new object is always dirty; otherwise the live row is compared with the snapshot
            // through the row type's Equals.
            get { return IsNew || !row.Equals(originalRow); }
        }

        #endregion

        #region Methods from IDomainObject

        /// <summary>
        /// Treats only Guid.Empty as undefined.
        /// </summary>
        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        public static Outline Load(System.Guid id)
        {
            return Load(((IDataAccessBase<Outline_rowdata>)Database.Instance.Outline).select(id));
        }

        /// <summary>
        /// Returns null for a null row; otherwise it wraps the row, and because IsNew is false the
        /// Row setter snapshots it.
        /// </summary>
        public static Outline Load(Outline_rowdata row)
        {
            if (row == null)
            {
                return null;
            }

            var note = new Outline();
            note.Row = row;
            return note;
        }

        /// <summary>
        /// Audit entries are written before the database call, so if the insert or update throws,
        /// the audit log already records the change. A new object goes through the creation branch
        /// of PopulateAuditItems and logs every field.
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

            if (IsNew)
            {
                // The catch only rethrows, so when the insert fails IsNew stays true and a retry
                // inserts again.
                try
                {
                    Database.Instance.Outline.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }

                IsNew = false;
            }
            else
            {
                Database.Instance.Outline.update(Row);
            }

            // Refreshing the snapshot after either path makes the next save diff against what was
            // just written.
            originalRow = row.Clone(false);
        }

        #endregion

        #region Methods from ISoftDeletableDomainObject

        /// <summary>
        /// Audits by default; call the two-argument overload to skip logging.
        /// </summary>
        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // The soft-delete flag is set before auditing so the update diff records isDeleted
                // changing from False to True. When logChanges is false the flag is left as it was
                // and only the database delete runs.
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

            ((IDataAccessBase<Outline_rowdata>)Database.Instance.Outline).delete(Row.id, hardDelete);
        }

        #endregion

        #region Audit Utils

        /// <summary>
        /// Picks one of three shapes from the snapshot state: creation (no snapshot), hard delete
        /// (no live row or hardDelete set), or an update diff of the two rows.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete)
        {

            // The user is resolved from the ambient audit context first, falling back to the
            // current claims principal, and this happens even when the early return below follows.
            var user = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            auditItems.Clear();
            // Neither row exists, so the list stays empty and callers log nothing.
            if (Row == null && originalRow == null)
            {
                return;
            }
            
            var actionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            var objectType = AuditLog.GetLoggingType(LoggingType);
            // The id comes from the live row when present, else from the snapshot, so deletes of a
            // detached row still log under the right object.
            var objectId = Row != null ? Row.id : originalRow.id;
            if (originalRow == null) //This means create a new record
            {
                // Creation branch: logAll is true, so every field is logged with an empty old
                // value even when the new value is empty.
                AddAuditItemIfRequired(user, objectId, objectType, "id", AuditLogControlIds.Outline.Id, null,
                    Row.id, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "points", AuditLogControlIds.Outline.Points, null,
                    Row.points, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "pointCount",
                    AuditLogControlIds.Outline.PointCount, null, Row.pointCount, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "area", AuditLogControlIds.Outline.Area, null,
                    Row.area, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "perimeter", AuditLogControlIds.Outline.Perimeter,
                    null, Row.perimeter, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "lengthAxis_length",
                    AuditLogControlIds.Outline.LengthAxis_length, null, Row.lengthAxis_length, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "lengthAxis_location",
                    AuditLogControlIds.Outline.LengthAxis_location, null, Row.lengthAxis_location, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "widthAxis_length",
                    AuditLogControlIds.Outline.WidthAxis_length, null, Row.widthAxis_length, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "widthAxis_location",
                    AuditLogControlIds.Outline.WidthAxis_location, null, Row.widthAxis_location, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "island", AuditLogControlIds.Outline.Island, null,
                    Row.island, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "modSyncState",
                    AuditLogControlIds.Outline.ModSyncState, null, Row.modSyncState, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "isDeleted", AuditLogControlIds.Outline.IsDeleted,
                    null, Row.isDeleted, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "imageCaptureFk",
                    AuditLogControlIds.Outline.ImageCaptureFk, null, Row.imageCaptureFk, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "maxDepth", AuditLogControlIds.Outline.MaxDepth, null,
                    Row.maxDepth, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "avgDepth", AuditLogControlIds.Outline.AvgDepth, null,
                    Row.avgDepth, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "volume", AuditLogControlIds.Outline.Volume, null,
                    Row.volume, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "axisExtentMethod",
                    AuditLogControlIds.Outline.AxisExtentMethod, null, Row.axisExtentMethod, true, actionId);
                
            }
            else if (Row == null || hardDelete) //this represents hard deleting a record
            {
                // Hard-delete branch: every original value is logged against an empty new value,
                // with logAll forcing entries for unchanged fields.
                AddAuditItemIfRequired(user, objectId, objectType, "id", AuditLogControlIds.Outline.Id, originalRow.id,
                    null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "points", AuditLogControlIds.Outline.Points,
                    originalRow.points, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "pointCount", AuditLogControlIds.Outline.PointCount,
                    originalRow.pointCount, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "area", AuditLogControlIds.Outline.Area,
                    originalRow.area, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "perimeter", AuditLogControlIds.Outline.Perimeter,
                    originalRow.perimeter, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "lengthAxis_length",
                    AuditLogControlIds.Outline.LengthAxis_length, originalRow.lengthAxis_length, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "lengthAxis_location",
                    AuditLogControlIds.Outline.LengthAxis_location, originalRow.lengthAxis_location, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "widthAxis_length",
                    AuditLogControlIds.Outline.WidthAxis_length, originalRow.widthAxis_length, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "widthAxis_location",
                    AuditLogControlIds.Outline.WidthAxis_location, originalRow.widthAxis_location, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "island", AuditLogControlIds.Outline.Island,
                    originalRow.island, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "modSyncState",
                    AuditLogControlIds.Outline.ModSyncState, originalRow.modSyncState, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "isDeleted", AuditLogControlIds.Outline.IsDeleted,
                    originalRow.isDeleted, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "imageCaptureFk",
                    AuditLogControlIds.Outline.ImageCaptureFk, originalRow.imageCaptureFk, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "maxDepth", AuditLogControlIds.Outline.MaxDepth,
                    originalRow.maxDepth, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "avgDepth", AuditLogControlIds.Outline.AvgDepth,
                    originalRow.avgDepth, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "volume", AuditLogControlIds.Outline.Volume,
                    originalRow.volume, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "axisExtentMethod",
                    AuditLogControlIds.Outline.AxisExtentMethod, originalRow.axisExtentMethod, null, true, actionId);
            }
            else
            {
                // Update branch: logAll is false, so only fields whose string form differs produce
                // an entry. Example: area 12.5 to 12.5 logs nothing, while isDeleted False to True
                // logs one entry. The Guid-typed id and imageCaptureFk arguments bind to the Guid?
                // overload below, since Guid? is the better conversion than object.
                AddAuditItemIfRequired(user, objectId, objectType, "id", AuditLogControlIds.Outline.Id,
                    originalRow.id, Row.id, false, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "points",
                    AuditLogControlIds.Outline.Points, originalRow.points, Row.points, false, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "pointCount",
                    AuditLogControlIds.Outline.PointCount, originalRow.pointCount, Row.pointCount, false, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "area", AuditLogControlIds.Outline.Area,
                    originalRow.area, Row.area, false, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "perimeter", AuditLogControlIds.Outline.Perimeter,
                    originalRow.perimeter, Row.perimeter, false, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "lengthAxis_length",
                    AuditLogControlIds.Outline.LengthAxis_length, originalRow.lengthAxis_length, Row.lengthAxis_length,
                    false, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "lengthAxis_location",
                    AuditLogControlIds.Outline.LengthAxis_location, originalRow.lengthAxis_location,
                    Row.lengthAxis_location, false, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "widthAxis_length",
                    AuditLogControlIds.Outline.WidthAxis_length, originalRow.widthAxis_length, Row.widthAxis_length,
                    false, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "widthAxis_location",
                    AuditLogControlIds.Outline.WidthAxis_location, originalRow.widthAxis_location,
                    Row.widthAxis_location, false, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "island", AuditLogControlIds.Outline.Island,
                    originalRow.island, Row.island, false, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "modSyncState",
                    AuditLogControlIds.Outline.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "isDeleted", AuditLogControlIds.Outline.IsDeleted,
                    originalRow.isDeleted, Row.isDeleted, false, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "imageCaptureFk",
                    AuditLogControlIds.Outline.ImageCaptureFk, originalRow.imageCaptureFk, Row.imageCaptureFk, false, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "maxDepth", AuditLogControlIds.Outline.MaxDepth,
                    originalRow.maxDepth, Row.maxDepth, false, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "avgDepth", AuditLogControlIds.Outline.AvgDepth,
                    originalRow.avgDepth, Row.avgDepth, false, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "volume", AuditLogControlIds.Outline.Volume,
                    originalRow.volume, Row.volume, false, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "axisExtentMethod",
                    AuditLogControlIds.Outline.AxisExtentMethod, originalRow.axisExtentMethod, Row.axisExtentMethod,
                    false, actionId);
            }
        }
        
        /// <summary>
        /// Logs an audit item when a change is detected between old and new values
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType,
            string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Byte arrays such as points become Base64 so binary data compares by content, other
            // values use the invariant culture so 12.5 never renders as "12,5", and null becomes
            // an empty string; a null and an empty string therefore compare equal and log nothing.
            string oldStringValue = oldValue is byte[] ? Convert.ToBase64String((byte[])oldValue) : oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            string newStringValue = newValue is byte[] ? Convert.ToBase64String((byte[])newValue) : newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
            
            // When logAll is true an entry is added even if both sides are identical.
            if (logAll || oldStringValue != newStringValue)
            {
                // The argument after the timestamp is null here, whereas the Guid overload passes
                // the new Guid in that position; the timestamp is taken from the NodaTime system
                // clock as each entry is built.
                AuditLog.LogItems item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldStringValue, newStringValue, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                auditItems.Add(item);
            }
        }

        /// <summary>
        /// Logs an audit item when a change is detected between old and new values
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Guids use their default string format, and a missing value becomes an empty string,
            // as in the object overload.
            string oldStringValue = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string newStringValue = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (logAll || oldStringValue != newStringValue)
            {
                // Unlike the object overload, this passes the nullable new Guid through to the log
                // item, along with the same clock timestamp and action id.
                AuditLog.LogItems item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldStringValue, newStringValue, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                auditItems.Add(item);
            }
        }
        #endregion
    }
}
