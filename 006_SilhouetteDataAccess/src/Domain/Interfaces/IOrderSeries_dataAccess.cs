using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for order series rows.
	/// </summary>
	public interface IOrderSeries_dataAccess : IDataAccessBase<OrderSeries_rowdata>
	{
		/// <summary>
		/// Counts the number of order series for an order id.
		/// </summary>
		/// <param name="orderId">The order id.</param>
		int CountForOrder(Guid orderId);

		/// <summary>
		/// Selects by order id and assessment id.
		/// </summary>
		/// <param name="orderId">The order id.</param>
		/// <param name="assessmentId">The assessment id.</param>
		/// <param name="includeDeleted"><c>true</c> to include deleted records; <c>false</c> otherwise.</param>
		IList<OrderSeries_rowdata> SelectByOrderAndAssessment(Guid orderId, Guid assessmentId, bool includeDeleted = false);

		/// <summary>
		/// Selects the latest version for the specified series identifier by sorting its related assessment's
		/// <see cref="Silhouette.DataAccess.Domain.RowClasses.OrderSeries_rowdata.Assessment_rowdataInstance.AssessmentSeries_rowdataInstance.CreatedDateTimeUtc"/> value.
		/// </summary>
		/// <param name="seriesId">The series identifier.</param>
		/// <param name="includeDeleted">Pass <c>true</c> to include deleted records.</param>
		/// <returns>An instance of <see cref="OrderSeries_rowdata"/> if a match is found; <c>null</c> otherwise.</returns>
		OrderSeries_rowdata SelectLatestBySeriesId(Guid seriesId, bool includeDeleted);

		/// <summary>
		/// Selects the by order id.
		/// </summary>
		/// <param name="orderId">The order id.</param>
		/// <param name="includeDeleted"><c>true</c> to include deleted records; <c>false</c> otherwise.</param>
		IList<OrderSeries_rowdata> SelectByOrderId(Guid orderId, bool includeDeleted = false);
	}
}
