using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for e-mail rows.
	/// </summary>
	public interface IEmail_dataAccess : IDataAccessBase<Email_rowdata>
	{
		/// <summary>
		/// Selects the emails by their email status.
		/// </summary>
		/// <param name="status">The email status.</param>
		/// <param name="offset">The record offset.</param>
		/// <param name="fetch">The limit on the number of records returned.</param>
		/// <param name="nextRetryDateTimeUtc">A value to be used when <paramref name="status"/> is <see cref="EmailStatus.Failed"/>
		/// emails must have <see cref="Silhouette.DataAccess.Domain.RowClasses.Email_rowdata.NextRetryDateTimeUtc"/> less than
		/// or equal to this value.</param>
		/// <param name="includeDeleted"><c>true</c> to include deleted roles, <c>false</c> otherwise.</param>
		/// <returns>A collection of <see cref="Email_rowdata"/> records whose <see cref="Silhouette.DataAccess.Domain.RowClasses.Email_rowdata.EmailStatus"/>
		/// value matches specified <paramref name="status"/>; for <see cref="EmailStatus.Failed"/> instances the <see cref="Silhouette.DataAccess.Domain.RowClasses.Email_rowdata.NextRetryDateTimeUtc"/>
		/// must be less than or equal to the specified <paramref name="nextRetryDateTimeUtc"/>.</returns>
		IList<Email_rowdata> SelectByEmailStatus(EmailStatus status, int offset, int fetch,
			DateTime? nextRetryDateTimeUtc = null, bool includeDeleted = false);

		/// <summary>
		/// Both bounds of the date range are nullable, and includeDeleted defaults to false.
		/// </summary>
		int CountByEmailStatus(EmailStatus emailStatus, DateTime? from, DateTime? to, bool includeDeleted = false);
	}
}
