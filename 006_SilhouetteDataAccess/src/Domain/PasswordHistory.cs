using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.Security.Cryptography;

namespace Silhouette.DataAccess.Domain
{
	/// <summary>
	/// One earlier password of a staff user, kept so that a new password can be checked against the
	/// most recent ones. The hash, salt and version are stored as in <see cref="StaffUserPassword"/>.
	/// </summary>
	public class PasswordHistory
	{
		private PasswordHistory(PasswordHistory_rowdata row)
		{
			Row = row;
		}

		public PasswordHistory_rowdata Row { get; }

		/// <summary>
		/// Returns HashedPassword.Empty when the stored hash, salt and version cannot be turned into
		/// a HashedPassword, the same as <see cref="StaffUserPassword.Password"/>.
		/// </summary>
		public HashedPassword Password =>
			HashedPassword.TryCreate(Row.password, Row.passwordSalt, (PasswordVersion)Row.passwordVersion, out var result)
				? result
				: HashedPassword.Empty;

		/// <summary>
		/// The newest entries first; the table's select already orders by lastUsed descending.
		/// </summary>
		public static IReadOnlyList<PasswordHistory> SelectMostRecent(Guid staffUserId, int count)
		{
			return Database.Instance.PasswordHistory.SelectByUser(staffUserId)
				.Take(count)
				.Select(row => new PasswordHistory(row))
				.ToList();
		}

		/// <summary>
		/// Stores the password as used from now on.
		/// </summary>
		public static void Add(Guid staffUserId, HashedPassword password)
		{
			if (password == (HashedPassword)null)
			{
				throw new ArgumentNullException(nameof(password));
			}

			Database.Instance.PasswordHistory.insert(new PasswordHistory_rowdata
			{
				staffUserFk = staffUserId,
				password = password.Password,
				passwordSalt = password.Salt,
				passwordVersion = (int)password.PasswordVersion,
				lastUsed = SystemTime.UtcNow()
			});
		}
	}
}
