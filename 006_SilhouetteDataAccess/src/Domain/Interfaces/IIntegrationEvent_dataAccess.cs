using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for integration event rows.
	/// </summary>
	public interface IIntegrationEvent_dataAccess : IDataAccessBase<IntegrationEvent_rowdata>
	{
		/// <summary>
		/// Selects <see cref="IntegrationEvent_rowdata"/> instances that match the specified <see cref="IntegrationEvent_rowdata.Status"/>
		/// value, order by <see cref="IntegrationEvent_rowdata.VersionNumber"/> up to the specified <paramref name="fetch">fetch limit</paramref>,
		/// with an <see cref="IntegrationEvent_rowdata.LastValidationAttemptDateTimeUtc">LastValidationAttemptDateTimeUtc</see> date value that is
		/// greater than or equal to the <paramref name="cutOff">cut-off</paramref> date.
		/// </summary>
		/// <param name="status">The integration event status.</param>
		/// <param name="fetch">The max number of rows to return.</param>
		/// <param name="cutOff">The the minimum <see cref="IntegrationEvent_rowdata.LastValidationAttemptDateTimeUtc"/> value for the
		/// IntegrationEvent row.</param>
		/// <param name="includeDeleted"><c>true</c> to query for <see cref="IntegrationEvent_rowdata"/> records that also include deleted ones; otherwise, <c>false</c>.</param>
		/// <returns>A collection of integration event rows.</returns>
		IReadOnlyList<IntegrationEvent_rowdata> SelectByStatus(int status, int fetch, DateTime? cutOff, bool includeDeleted = false);

        /// <summary>
        /// Selects <see cref="IntegrationEvent_rowdata"/> instances that are associated with the specified system event id.
        /// </summary>
        /// <param name="systemEventId">The system event ID (e.g., <see cref="SystemEvent_rowdata.PrimaryKeyId"/> value)/</param>
        /// <param name="includeDeleted"><c>true</c> to query for <see cref="IntegrationEvent_rowdata"/> records that also include deleted ones; otherwise, <c>false</c>.</param>
        /// <returns>A collection of <see cref="IntegrationEvent_rowdata"/> instances associated with the specified <see cref="SystemEvent_rowdata"/> identifier (<see cref="SystemEvent_rowdata.PrimaryKeyId"/>).</returns>
        List<IntegrationEvent_rowdata> SelectBySystemEvent(Guid systemEventId, bool includeDeleted = false);
	}
}
