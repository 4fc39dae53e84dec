/*
 * Wraps one image-capture status row as a domain object that can be created, loaded, saved and
 * deleted with field-level audit logging. Create builds an unsaved row, and Load wraps a row read
 * from the database and snapshots it through the Row setter. Save and Delete first build audit
 * items by comparing the live row with that snapshot, then write to the database. Save refreshes
 * the snapshot afterwards. IsDirty and the change-only audit path both rely on the snapshot
 * matching what was last read or written.
 */
using log4net;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Security.Claims;
using Silhouette.DataAccess.Audit;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
	public class ImageCaptureStatus : IDomainObject, INonSoftDeletableDomainObject, IVersioned
	{
		/// <summary>
		/// Reused buffer of pending audit entries. PopulateAuditItems clears it on every call, so
		/// it only ever holds the entries for the current save or delete.
		/// </summary>
		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
		ImageCaptureStatus_rowdata row = null;
		/// <summary>
		/// Snapshot of the row as last loaded or saved. A null snapshot makes PopulateAuditItems
		/// log the object as an insert.
		/// </summary>
		ImageCaptureStatus_rowdata originalRow = null;

		public Guid ImageCaptureId
		{
			get
			{
				return Row.imageCaptureFk;
			}
		}

		public ImageCaptureState State
		{
			get
			{
				// Cast without a range check, so a stored number with no named member comes back
				// as an undefined enum value.
				return (ImageCaptureState)Row.state;
			}
			set
			{
				// Rejects a number with no named member before the row is touched, so an invalid
				// value never reaches the database. A valid value is stored as its underlying
				// number.
				if (!Enum.IsDefined(typeof(ImageCaptureState), value))
					throw new InvalidEnumArgumentException("value", (int)value, typeof(ImageCaptureState));

				Row.state = (short)value;
			}
		}

		/// <summary>
		/// The state is checked before any row exists, so an undefined value never produces an
		/// object; the row gets a new id from its constructor and IsNew is true until Save inserts it.
		/// </summary>
		public static ImageCaptureStatus Create(Guid imageCaptureId, ImageCaptureState state)
		{
			if (!Enum.IsDefined(typeof(ImageCaptureState), state))
				throw new InvalidEnumArgumentException("state", (int)state, typeof(ImageCaptureState));

			ImageCaptureStatus_rowdata rowData = new ImageCaptureStatus_rowdata
			{
				imageCaptureFk = imageCaptureId,
				state = (short)state
			};

			// The initializer assigns the row field rather than the Row property, so no snapshot
			// is taken and the first Save logs every field.
			return new ImageCaptureStatus { IsNew = true, row = rowData };
		}

		/// <summary>
		/// Get the id of this ImageCaptureStatus.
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
				return LoggingType.ImageCaptureStatus;
			}
		}


		/// <summary>
		/// Access underlying rowdata structure.
		///<para>(Warning: only use if you know what you're doing)</para>
		/// </summary>
		public ImageCaptureStatus_rowdata Row
		{
			get
			{
				return row;
			}
			internal set
			{
				row = value;
				// A snapshot is kept only when IsNew is false, so loaded rows can be diffed later.
				// For a new object or a null row the snapshot is cleared, and the next audit takes
				// the insert branch.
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
				// Converts the row's server change timestamp to ticks since the Unix epoch, so a
				// later change on the server gives a larger number.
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
				// A new object is always dirty. Otherwise the live row is compared with the
				// snapshot through the row type's Equals.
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

		public static ImageCaptureStatus Load(Guid id)
		{
			// When select yields null, the row overload returns null rather than an object.
			return Load(((IDataAccessBase<ImageCaptureStatus_rowdata>)Database.Instance.ImageCaptureStatus).select(id));
		}

        public static ImageCaptureStatus Load(ImageCaptureStatus_rowdata row)
        {
            if (row == null)
                return null;

            // IsNew is still false when Row is assigned here, so the setter snapshots the loaded
            // row.
            var imageCaptureStatus = new ImageCaptureStatus
            {
                Row = row
            };

            return imageCaptureStatus;
        }

        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                // Must run before originalRow is refreshed at the end of Save. Afterwards the row
                // would be compared with itself and an update would log nothing. The items are
                // logged before the database write.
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
                    Database.Instance.ImageCaptureStatus.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }
                // Reached only when insert succeeds. If insert throws, IsNew stays true and a
                // later Save tries an insert again.
                IsNew = false;
            }
            else
            {
                Database.Instance.ImageCaptureStatus.update(Row);
            }
            // Refreshing the snapshot makes IsDirty false, and the next Save logs only changes
            // made after this one.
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
                // Passing true selects the deletion branch even though Row is still set, so every
                // field is logged with an empty new value. An object with no snapshot goes through
                // the insert branch instead, because that check comes first.
                this.PopulateAuditItems(true);
                if (this.auditItems.Count > 0)
                {
                    Domain.AuditLog.LogChanges(this.auditItems);
                }
            }
            ((IDataAccessBase<ImageCaptureStatus_rowdata>)Database.Instance.ImageCaptureStatus).delete(Row.id, true);
        }

        private void PopulateAuditItems(bool hardDelete)
        {
            // The audit context's user takes precedence. The current claims principal is used only
            // when there is no context or the context has no user.
            AuditLogUser identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            auditItems.Clear();
            // With nothing to compare, the buffer stays empty and callers skip LogChanges.
            if (Row == null && this.originalRow == null)
                return;
            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            var loggingType = AuditLog.GetLoggingType(LoggingType);
            var objectId = Row?.id ?? originalRow.id;
            if (this.originalRow == null)
            {
                // New entity inserted - log all fields
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.ImageCaptureStatus.Id, null, (Row.id), true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "imageCaptureFk", AuditLogControlIds.ImageCaptureStatus.ImageCaptureFk, null, (Row.imageCaptureFk), true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "state", AuditLogControlIds.ImageCaptureStatus.State, null, (Row.state), true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.ImageCaptureStatus.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
                return;
            }
            if ((Row == null) || hardDelete)
            {
                // This entity is deleted - old data replaced with nulls
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.ImageCaptureStatus.Id, (originalRow.id), null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "imageCaptureFk", AuditLogControlIds.ImageCaptureStatus.ImageCaptureFk, (originalRow.imageCaptureFk), null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "state", AuditLogControlIds.ImageCaptureStatus.State, (originalRow.state), null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.ImageCaptureStatus.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
                return;
            }
            // Some record data are altered - log those that are changed
            this.AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.ImageCaptureStatus.Id, (originalRow.id), (Row.id), false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, loggingType, "imageCaptureFk", AuditLogControlIds.ImageCaptureStatus.ImageCaptureFk, (originalRow.imageCaptureFk), (Row.imageCaptureFk), false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, loggingType, "state", AuditLogControlIds.ImageCaptureStatus.State, (originalRow.state), (Row.state), false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.ImageCaptureStatus.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
        }

        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId,
            object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Invariant-culture text keeps both the comparison and the stored values independent
            // of the thread culture. Null becomes an empty string, so null and a value whose text
            // is empty compare equal and produce no entry.
            var oldStringValue = oldValue == null
                ? string.Empty
                : Convert.ToString(oldValue, CultureInfo.InvariantCulture);
            var newStringValue = newValue == null
                ? string.Empty
                : Convert.ToString(newValue, CultureInfo.InvariantCulture);

            if (logAll || (oldStringValue != newStringValue))
            {
                AuditLog.LogItems logItems = new AuditLog.LogItems(objectId, identity, auditLogControlId,
                    objectProperty, oldStringValue, newStringValue, NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                auditItems.Add(logItems);
            }
        }

        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId,
            Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Guids are compared by their default string form, and an absent value counts as an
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
