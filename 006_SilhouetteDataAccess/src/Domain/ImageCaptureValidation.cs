/*
 * Wraps one image-capture validation row, linked to an attribute type and holding min and max
 * fields for images, rulers and outlines, as a domain object. Static finders fetch rows from the
 * data layer and map each one through Load, which snapshots it. CreateNew builds an unsaved row
 * for an attribute type. Save and Delete build audit items by comparing the live row with the
 * snapshot before writing to the database, and Save then refreshes the snapshot that IsDirty and
 * later audits compare against. Whether rulers or outlines may be used is derived from the max
 * fields alone.
 */
using log4net;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using Silhouette.DataAccess.Audit;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
	public class ImageCaptureValidation : IDomainObject, INonSoftDeletableDomainObject, IVersioned
	{
		/// <summary>
		/// Pending audit entries for the current save or delete. PopulateAuditItems clears the list
		/// at the start of each call.
		/// </summary>
		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
		ImageCaptureValidation_rowdata row = null;
		/// <summary>
		/// Copy of the row as last loaded or saved. A null value means the object has not been
		/// persisted, and the next audit logs every field as inserted.
		/// </summary>
		ImageCaptureValidation_rowdata originalRow = null;

		public static List<ImageCaptureValidation> GetByAttributeType(Guid attributeTypeId)
		{
			// Select(Load) binds to the row overload because the sequence holds rows. A null row
			// would become a null entry, and a new list is built on every call.
			return Database.Instance.ImageCaptureValidation.GetByAttributeType(attributeTypeId).Select(Load).ToList();
		}

		public static List<ImageCaptureValidation> SelectAll()
		{
			// Uses the parameterless select of the generic data-access interface and maps each row
			// through Load, like the other finders.
			return ((IDataAccessBase<ImageCaptureValidation_rowdata>)Database.Instance.ImageCaptureValidation).select().Select(Load).ToList();
		}

		public bool CanTraceImage
		{
			// True when either kind is enabled. For example, rulerMax 0 and outlineMax 3 give
			// AllowRulers false and AllowOutlines true, so the result is true.
			get { return AllowOutlines || AllowRulers; }
		}

		public bool AllowRulers
		{
			// Only the maximum is consulted. A row with rulerMin 1 and rulerMax 0 still reports
			// false.
			get { return Row.rulerMax != 0; }
		}

		public bool AllowOutlines
		{
			// Same rule as AllowRulers, applied to outlineMax with the min field ignored.
			get { return Row.outlineMax != 0; }
		}

		public static ImageCaptureValidation CreateNew(Guid attributeTypeId)
		{
			// IsNew is assigned before Row in this initializer, so the setter sees IsNew true and
			// takes no snapshot; PopulateAuditItems then treats the first save as an insert and
			// logs all fields.
			var val = new ImageCaptureValidation
			{
				IsNew = true,
				Row = new ImageCaptureValidation_rowdata { attributeTypeFk = attributeTypeId }
			};
			// Only attributeTypeFk is set. The other fields keep whatever the rowdata type starts
			// with, so AllowRulers and AllowOutlines read those starting values until they are
			// changed.
			return val;
		}

		public static List<ImageCaptureValidation> SelectByAttributeSet(
						System.Guid attributeSetId)
		{
			// Filtering by attribute set happens in the data layer. This method only wraps each
			// returned row through Load.
			return Database.Instance.ImageCaptureValidation.SelectByAttributeSet(attributeSetId).Select(Load).ToList();
		}

		public static List<ImageCaptureValidation> SelectByAssessmentTypeVersion(
						System.Guid assessmentTypeVersionId)
		{
			// Filtering by assessment type version happens in the data layer. The rows are wrapped
			// the same way as in the other finders.
			return Database.Instance.ImageCaptureValidation.SelectByAssessmentTypeVersion(assessmentTypeVersionId).Select(Load).ToList();
		}

		/// <summary>
		/// Get the id of this ImageCaptureValidation.
		/// </summary>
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
				return LoggingType.ImageCaptureValidation;
			}
		}


		/// <summary>
		/// Access underlying rowdata structure.
		///<para>(Warning: only use if you know what you're doing)</para>
		/// </summary>
		public ImageCaptureValidation_rowdata Row
		{
			get
			{
				return row;
			}
			internal set
			{
				row = value;
				// A snapshot is kept only for objects that are not new, so later audits can diff
				// against it. A new object or a null row leaves no snapshot, and the next audit
				// takes the insert branch.
				if ((value != null) && (!this.IsNew))
				{
					this.originalRow = value.Clone(false);
					return;
				}
				this.originalRow = null;
			}
		}

		/// <summary>
		/// A value which will change whenever the record in the database changes. Should be used for optimistic concurrency checking. The greater, the newer.
		/// </summary>
		public long Version
		{
			get
			{
				// Ticks since the Unix epoch of the row's server change timestamp, so a newer
				// server change gives a larger number.
				return Row.serverChangeDate.ToUnixTimeTicks();
			}
		}

		public bool IsNew
		{
			get;
			protected set;
		}

		public bool IsDirty
		{
			get
			{
				// A new object counts as dirty without any comparison. Otherwise the row type's
				// Equals decides against the snapshot.
				bool result = this.IsNew;

				if (!result)
				{
					result = !this.row.Equals(this.originalRow);
				}

				return result;
			}
		}

		/// <summary>
		/// Returns true if specified id is considered undefined or not set
		/// </summary>
		/// <param name="id">The id being tested</param>
		/// <returns>True if the id is undefined</returns>
		public static bool IsUndefinedId(Guid id)
		{
			return (id.Equals(Guid.Empty));
		}

		public static ImageCaptureValidation Load(Guid id)
		{
			// Reads the row by id through the generic interface. If select yields null, the row
			// overload turns that into a null result.
			return Load(((IDataAccessBase<ImageCaptureValidation_rowdata>)Database.Instance.ImageCaptureValidation).select(id));
		}

		public static ImageCaptureValidation Load(ImageCaptureValidation_rowdata row)
		{
			if (row == null)
				return null;

			// IsNew defaults to false here, so the Row setter snapshots the loaded row for later
			// diffs.
			var imageCaptureValidation = new ImageCaptureValidation
			{
				Row = row
			};

			return imageCaptureValidation;
		}

		public void Save(bool logChanges)
		{
			if (logChanges)
			{
				// Audit items must be built before the snapshot is refreshed below. Building them
				// afterwards would diff the row against itself and log nothing. The items are
				// written before the database call.
				this.PopulateAuditItems(false);
				if (this.auditItems.Count > 0)
				{
					Domain.AuditLog.LogChanges(this.auditItems);
				}
			}

			if (IsNew)
			{
				try
				{
					Database.Instance.ImageCaptureValidation.insert(Row);
				}
				catch (Exception)
				{
					throw;
				}
				// Set only after insert returns. A failed insert leaves IsNew true, so the next
				// Save inserts again.
				IsNew = false;
			}
			else
			{
				Database.Instance.ImageCaptureValidation.update(Row);
			}
			// Replaces the snapshot with the saved row, which makes IsDirty false and scopes the
			// next audit to later edits.
			originalRow = row.Clone(false);
		}

		/// <summary>
		/// Delete the entity
		/// </summary>
		public void Delete()
		{
			Delete(true);
		}

		/// <summary>
		/// Delete the entity
		/// <param name="logChanges">Whether or not changed should be logged</param>
		/// </summary>
		public void Delete(bool logChanges)
		{
			if (logChanges)
			{
				// True forces the deletion branch, which logs every field of the snapshot with an
				// empty new value. Without a snapshot the insert branch runs first and is used
				// instead.
				this.PopulateAuditItems(true);
				if (this.auditItems.Count > 0)
				{
					Domain.AuditLog.LogChanges(this.auditItems);
				}
			}

			((IDataAccessBase<ImageCaptureValidation_rowdata>)Database.Instance.ImageCaptureValidation).delete(Row.id, true);
		}

		private void PopulateAuditItems(bool hardDelete)
		{
			// Prefers the user from the current audit context and falls back to the claims
			// principal only when that is missing.
			AuditLogUser identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
			auditItems.Clear();
			// No row and no snapshot means there is nothing to log, so the buffer stays empty.
			if (Row == null && this.originalRow == null)
				return;
			var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

			var loggingType = AuditLog.GetLoggingType(LoggingType);
			// Uses the live row's id when present, otherwise the snapshot's id.
			var objectId = Row?.id ?? originalRow.id;
			if (this.originalRow == null)
			{
				// New entity inserted - log all fields
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.ImageCaptureValidation.Id, null, (Row.id), true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "attributeTypeFk", AuditLogControlIds.ImageCaptureValidation.AttributeTypeFk, null, (Row.attributeTypeFk), true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "imageMin", AuditLogControlIds.ImageCaptureValidation.ImageMin, null, (Row.imageMin), true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "imageMax", AuditLogControlIds.ImageCaptureValidation.ImageMax, null, (Row.imageMax), true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "rulerMin", AuditLogControlIds.ImageCaptureValidation.RulerMin, null, (Row.rulerMin), true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "rulerMax", AuditLogControlIds.ImageCaptureValidation.RulerMax, null, (Row.rulerMax), true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.ImageCaptureValidation.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "outlineMin", AuditLogControlIds.ImageCaptureValidation.OutlineMin, null, (Row.outlineMin), true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "outlineMax", AuditLogControlIds.ImageCaptureValidation.OutlineMax, null, (Row.outlineMax), true, auditLogActionId);
				return;
			}
			// Checked after the insert case, so hardDelete only affects objects that have a
			// snapshot.
			if ((Row == null) || hardDelete)
			{
				// This entity is deleted - old data replaced with nulls
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.ImageCaptureValidation.Id, (originalRow.id), null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "attributeTypeFk", AuditLogControlIds.ImageCaptureValidation.AttributeTypeFk, (originalRow.attributeTypeFk), null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "imageMin", AuditLogControlIds.ImageCaptureValidation.ImageMin, (originalRow.imageMin), null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "imageMax", AuditLogControlIds.ImageCaptureValidation.ImageMax, (originalRow.imageMax), null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "rulerMin", AuditLogControlIds.ImageCaptureValidation.RulerMin, (originalRow.rulerMin), null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "rulerMax", AuditLogControlIds.ImageCaptureValidation.RulerMax, (originalRow.rulerMax), null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.ImageCaptureValidation.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "outlineMin", AuditLogControlIds.ImageCaptureValidation.OutlineMin, (originalRow.outlineMin), null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "outlineMax", AuditLogControlIds.ImageCaptureValidation.OutlineMax, (originalRow.outlineMax), null, true, auditLogActionId);
				return;
			}
			// Some record data are altered - log those that are changed
			this.AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.ImageCaptureValidation.Id, (originalRow.id), (Row.id), false, auditLogActionId);
			this.AddAuditItemIfRequired(identity, objectId, loggingType, "attributeTypeFk", AuditLogControlIds.ImageCaptureValidation.AttributeTypeFk, (originalRow.attributeTypeFk), (Row.attributeTypeFk), false, auditLogActionId);
			this.AddAuditItemIfRequired(identity, objectId, loggingType, "imageMin", AuditLogControlIds.ImageCaptureValidation.ImageMin, (originalRow.imageMin), (Row.imageMin), false, auditLogActionId);
			this.AddAuditItemIfRequired(identity, objectId, loggingType, "imageMax", AuditLogControlIds.ImageCaptureValidation.ImageMax, (originalRow.imageMax), (Row.imageMax), false, auditLogActionId);
			this.AddAuditItemIfRequired(identity, objectId, loggingType, "rulerMin", AuditLogControlIds.ImageCaptureValidation.RulerMin, (originalRow.rulerMin), (Row.rulerMin), false, auditLogActionId);
			this.AddAuditItemIfRequired(identity, objectId, loggingType, "rulerMax", AuditLogControlIds.ImageCaptureValidation.RulerMax, (originalRow.rulerMax), (Row.rulerMax), false, auditLogActionId);
			this.AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.ImageCaptureValidation.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
			this.AddAuditItemIfRequired(identity, objectId, loggingType, "outlineMin", AuditLogControlIds.ImageCaptureValidation.OutlineMin, (originalRow.outlineMin), (Row.outlineMin), false, auditLogActionId);
			this.AddAuditItemIfRequired(identity, objectId, loggingType, "outlineMax", AuditLogControlIds.ImageCaptureValidation.OutlineMax, (originalRow.outlineMax), (Row.outlineMax), false, auditLogActionId);
		}

		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId,
			object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
		{
			// Converting with the invariant culture makes the text, and so the comparison,
			// independent of the thread culture. Null maps to an empty string, so a null and an
			// empty-text value are treated as unchanged.
			var oldStringValue = oldValue == null
				? string.Empty
				: Convert.ToString(oldValue, CultureInfo.InvariantCulture);
			var newStringValue = newValue == null
				? string.Empty
				: Convert.ToString(newValue, CultureInfo.InvariantCulture);

			if (logAll || (oldStringValue != newStringValue))
			{
				// Each item is stamped with the current system-clock instant, and this overload
				// passes null for the id slot.
				AuditLog.LogItems logItems = new AuditLog.LogItems(objectId, identity, auditLogControlId,
					objectProperty, oldStringValue, newStringValue, NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
				auditItems.Add(logItems);
			}
		}

		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId,
			Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
		{
			// Guid values compare by their default string form, and a missing value compares as an
			// empty string.
			var oldStringValue = oldValue.HasValue
				? oldValue.Value.ToString()
				: string.Empty;
			var newStringValue = newValue.HasValue
				? newValue.Value.ToString()
				: string.Empty;

			if (logAll || (oldStringValue != newStringValue))
			{
				AuditLog.LogItems logItems = new AuditLog.LogItems(objectId, identity, auditLogControlId,
					objectProperty, oldStringValue, newStringValue, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId); // Note that NEW_ID is always newValue!
				auditItems.Add(logItems);
			}
		}

	}
}
