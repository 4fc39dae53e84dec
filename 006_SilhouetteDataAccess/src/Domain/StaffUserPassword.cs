/*
 * Wraps the stored password row of one staff user in a tracked domain object. A HashedPassword is
 * split into password, salt and version columns on write and rebuilt from them on read, and every
 * password write also stamps lastPasswordChangeDate. That date also works as a flag: when it holds
 * ChangePasswordOnNextLoginDate, a change is required. Loading snapshots the row as originalRow.
 * Save and Delete can log audit items by comparing row with that snapshot before calling the data
 * layer, and Save then takes the snapshot again. Deletes are always hard deletes.
 */
using Silhouette.AuditLog;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Security.Cryptography;
using Silhouette.Shared.Security;
using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Security.Claims;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
	public class StaffUserPassword : IDomainObject, INonSoftDeletableDomainObject, IVersioned
	{
		/// <summary>
		/// The earliest value SqlDateTime allows, stored in lastPasswordChangeDate as a marker.
		/// Real change times come from SystemTime.UtcNow and are never this early.
		/// </summary>
		public static readonly DateTime ChangePasswordOnNextLoginDate = SqlDateTime.MinValue.Value;
		private Silhouette.DataAccess.Domain.RowClasses.StaffUserPassword_rowdata row;

		private Silhouette.DataAccess.Domain.RowClasses.StaffUserPassword_rowdata originalRow;

		/// <summary>
		/// Returns null when the user has no stored row, because Load(null) returns null.
		/// </summary>
		public static Silhouette.DataAccess.Domain.StaffUserPassword GetByStaffUserId(System.Guid staffUserId)
		{
			return Silhouette.DataAccess.Domain.StaffUserPassword.Load(Silhouette.DataAccess.Domain.Database.Instance.StaffUserPassword.GetByStaffUserId(staffUserId));
		}

		/// <summary>
		/// The new row takes the hash, salt and version from the password and stamps the current
		/// UTC time as the change date. A new password therefore does not require a change until
		/// RequirePasswordChange is set to true. IsNew is set before Row so that no snapshot is
		/// taken.
		/// </summary>
		public static Silhouette.DataAccess.Domain.StaffUserPassword Create(System.Guid staffUserId, HashedPassword password)
		{
			if (password == (HashedPassword)null)
			{
				throw new System.ArgumentNullException("password");
			}
			return new Silhouette.DataAccess.Domain.StaffUserPassword
			{
				IsNew = true,
				Row = new Silhouette.DataAccess.Domain.RowClasses.StaffUserPassword_rowdata
				{
					staffUserFk = staffUserId,
					password = password.Password,
					passwordSalt = password.Salt,
					passwordVersion = (short)password.PasswordVersion,
					lastPasswordChangeDate = SystemTime.UtcNow()
				}
			};
		}

		public HashedPassword Password
		{
			get
			{
				HashedPassword result;
				// If TryCreate cannot rebuild the stored columns, HashedPassword.Empty is returned
				// rather than an exception.
				if (HashedPassword.TryCreate(row.password, row.passwordSalt, (PasswordVersion)row.passwordVersion, out result))
				{
					return result;
				}
				return HashedPassword.Empty;
			}
			set
			{
				row.password = value.Password;
				row.passwordSalt = value.Salt;
				// The version is stored as a short, and the getter casts it back to
				// PasswordVersion.
				row.passwordVersion = (short)value.PasswordVersion;
				// Stamping the current time here replaces the marker date, so setting any password
				// clears a pending RequirePasswordChange.
				row.lastPasswordChangeDate = SystemTime.UtcNow();
			}
		}

		public bool RequirePasswordChange
		{
			get
			{
				// A change is required only when the date equals the marker exactly. Any other
				// date, however old, reads as not required.
				return this.row.lastPasswordChangeDate == StaffUserPassword.ChangePasswordOnNextLoginDate;
			}
			set
			{
				// Setting the value the object already has does nothing, so setting false when no
				// change is pending keeps the existing change date.
				if (this.RequirePasswordChange != value)
				{
					if (value)
					{
						this.LastPasswordChangeDate = StaffUserPassword.ChangePasswordOnNextLoginDate;
						return;
					}
					// Clearing the flag writes the current UTC time over the marker.
					this.LastPasswordChangeDate = SystemTime.UtcNow();
				}
			}
		}

		public System.DateTime LastPasswordChangeDate
		{
			get
			{
				return this.row.lastPasswordChangeDate;
			}
			// Private setter, written only by RequirePasswordChange.
			private set
			{
				this.row.lastPasswordChangeDate = value;
			}
		}

		public LoggingType LoggingType
		{
			get
			{
				return LoggingType.StaffUserPassword;
			}
		}

		public System.Guid Id
		{
			get
			{
				return this.Row.id;
			}
		}

		/// <summary>
		/// A non-null row given to an object that is not new is cloned into originalRow. A new
		/// object or a null row clears the baseline.
		/// </summary>
		public Silhouette.DataAccess.Domain.RowClasses.StaffUserPassword_rowdata Row
		{
			get
			{
				return this.row;
			}
			internal set
			{
				this.row = value;
				if (value != null && !this.IsNew)
				{
					this.originalRow = value.Clone(false);
					return;
				}
				this.originalRow = null;
			}
		}

		public long Version
		{
			get
			{
				return this.Row.serverChangeDate.ToUnixTimeTicks();
			}
		}

		public bool IsNew { get; protected set; }

		/// <summary>
		/// Always dirty while the object is new. Otherwise it is dirty when row.Equals(originalRow)
		/// is false.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				bool isNew = this.IsNew;
				if (!isNew)
				{
					isNew = !this.row.Equals(this.originalRow);
				}
				return isNew;
			}
		}

		public static bool IsUndefinedId(System.Guid id)
		{
			return id.Equals(System.Guid.Empty);
		}

		public static Silhouette.DataAccess.Domain.StaffUserPassword Load(System.Guid id)
		{
			return Silhouette.DataAccess.Domain.StaffUserPassword.Load(((IDataAccessBase<Silhouette.DataAccess.Domain.RowClasses.StaffUserPassword_rowdata>)Silhouette.DataAccess.Domain.Database.Instance.StaffUserPassword).select(id));
		}

		/// <summary>
		/// IsNew stays false here, so the Row setter takes the snapshot that audit diffs start
		/// from.
		/// </summary>
		public static Silhouette.DataAccess.Domain.StaffUserPassword Load(Silhouette.DataAccess.Domain.RowClasses.StaffUserPassword_rowdata row)
		{
			if (row == null)
			{
				return null;
			}
			return new Silhouette.DataAccess.Domain.StaffUserPassword
			{
				Row = row
			};
		}

		/// <summary>
		/// The audit runs before insert or update, while the snapshot still holds the state from
		/// before the save. IsNew is cleared only after insert returns, and the row is then cloned
		/// as the new baseline.
		/// </summary>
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
					Silhouette.DataAccess.Domain.Database.Instance.StaffUserPassword.insert(this.Row);
				}
				catch (System.Exception)
				{
					throw;
				}
				this.IsNew = false;
			}
			else
			{
				Silhouette.DataAccess.Domain.Database.Instance.StaffUserPassword.update(this.Row);
			}
			this.originalRow = this.row.Clone(false);
		}

		public void Delete()
		{
			// This overload always logs changes.
			this.Delete(true);
		}

		/// <summary>
		/// Always a hard delete: the audit pass runs with hardDelete true, so a loaded object logs
		/// every snapshot column with an empty new value. An object that was never saved has no
		/// snapshot, so it takes the creation branch and logs its row as if it had been inserted.
		/// </summary>
		public void Delete(bool logChanges)
		{
			if (logChanges)
			{
				this.PopulateAuditItems(true);
				if (this.auditItems.Count > 0)
				{
					AuditLog.LogChanges(this.auditItems);
				}
			}
			((IDataAccessBase<Silhouette.DataAccess.Domain.RowClasses.StaffUserPassword_rowdata>)Silhouette.DataAccess.Domain.Database.Instance.StaffUserPassword).delete(this.Row.id, true);
		}

		/// <summary>
		/// Covers seven columns, including the stored password and salt, each written as text.
		/// Example: setting Password on a loaded object changes password, passwordSalt,
		/// lastPasswordChangeDate and maybe passwordVersion, so it yields up to four items. The
		/// unchanged id, staffUserFk and modSyncState add none.
		/// </summary>
		private void PopulateAuditItems(bool hardDelete)
		{
			AuditLogUser identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
			this.auditItems.Clear();
			if (this.Row == null && this.originalRow == null)
			{
				return;
			}
			Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
			string loggingType = AuditLog.GetLoggingType(this.LoggingType);
			// Uses the snapshot id when row is null.
			Guid objectId = (this.Row != null) ? this.Row.id : this.originalRow.id;
			if (this.originalRow == null)
			{
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.StaffUserPassword.Id, null, new Guid?(this.Row.id), true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "staffUserFk", AuditLogControlIds.StaffUserPassword.StaffUserFk, null, new Guid?(this.Row.staffUserFk), true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.StaffUserPassword.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "password", AuditLogControlIds.StaffUserPassword.Password, null, this.Row.password, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "passwordSalt", AuditLogControlIds.StaffUserPassword.PasswordSalt, null, this.Row.passwordSalt, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "passwordVersion", AuditLogControlIds.StaffUserPassword.PasswordVersion, null, this.Row.passwordVersion, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "lastPasswordChangeDate", AuditLogControlIds.StaffUserPassword.LastPasswordChangeDate, null, this.Row.lastPasswordChangeDate, true, auditLogActionId);
				return;
			}
			if ((this.Row == null) || hardDelete)
			{
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.StaffUserPassword.Id, new Guid?(this.originalRow.id), null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "staffUserFk", AuditLogControlIds.StaffUserPassword.StaffUserFk, new Guid?(this.originalRow.staffUserFk), null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.StaffUserPassword.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "password", AuditLogControlIds.StaffUserPassword.Password, this.originalRow.password, null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "passwordSalt", AuditLogControlIds.StaffUserPassword.PasswordSalt, this.originalRow.passwordSalt, null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "passwordVersion", AuditLogControlIds.StaffUserPassword.PasswordVersion, this.originalRow.passwordVersion, null, true, auditLogActionId);
				this.AddAuditItemIfRequired(identity, objectId, loggingType, "lastPasswordChangeDate", AuditLogControlIds.StaffUserPassword.LastPasswordChangeDate, this.originalRow.lastPasswordChangeDate, null, true, auditLogActionId);
				return;
			}
			this.AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.StaffUserPassword.Id, new Guid?(this.originalRow.id), new Guid?(this.Row.id), false, auditLogActionId);
			this.AddAuditItemIfRequired(identity, objectId, loggingType, "staffUserFk", AuditLogControlIds.StaffUserPassword.StaffUserFk, new Guid?(this.originalRow.staffUserFk), new Guid?(this.Row.staffUserFk), false, auditLogActionId);
			this.AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.StaffUserPassword.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
			this.AddAuditItemIfRequired(identity, objectId, loggingType, "password", AuditLogControlIds.StaffUserPassword.Password, this.originalRow.password, this.Row.password, false, auditLogActionId);
			this.AddAuditItemIfRequired(identity, objectId, loggingType, "passwordSalt", AuditLogControlIds.StaffUserPassword.PasswordSalt, this.originalRow.passwordSalt, this.Row.passwordSalt, false, auditLogActionId);
			this.AddAuditItemIfRequired(identity, objectId, loggingType, "passwordVersion", AuditLogControlIds.StaffUserPassword.PasswordVersion, this.originalRow.passwordVersion, this.Row.passwordVersion, false, auditLogActionId);
			this.AddAuditItemIfRequired(identity, objectId, loggingType, "lastPasswordChangeDate", AuditLogControlIds.StaffUserPassword.LastPasswordChangeDate, this.originalRow.lastPasswordChangeDate, this.Row.lastPasswordChangeDate, false, auditLogActionId);
		}

		/// <summary>
		/// Null becomes an empty string and other values become invariant-culture text. An item is
		/// added when logAll is set or the two strings differ, and the item's extra value slot is
		/// null.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
		{
			string x = (oldValue != null) ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
			string y = (newValue != null) ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
			if (logAll || x != y)
			{
				AuditLog.LogItems item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, x, y, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
				this.auditItems.Add(item);
			}
		}

		/// <summary>
		/// Used for Guid? arguments. It compares each id's default string form and also passes
		/// newValue into the item.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
		{
			string x = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
			string y = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
			if (logAll || x != y)
			{
				AuditLog.LogItems item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, x, y, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
				this.auditItems.Add(item);
			}
		}

		/// <summary>
		/// Cleared and refilled on each audit pass, then handed to AuditLog.LogChanges.
		/// </summary>
		private readonly System.Collections.Generic.List<AuditLog.LogItems> auditItems = new System.Collections.Generic.List<AuditLog.LogItems>();
	}
}
