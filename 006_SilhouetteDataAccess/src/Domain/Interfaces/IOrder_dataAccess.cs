using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for order rows.
	/// </summary>
	public interface IOrder_dataAccess : IDataAccessBase<Order_rowdata>
	{

		/// <summary>
		/// Counts the number of results in the <see cref="SelectByPatient"/> query.
		/// </summary>
		/// <param name="patientId">The patient identifier.</param>
		int CountForPatient(Guid patientId, OrderStatus? status);

		/// <summary>
		/// Selects the outcomes for a patient.
		/// </summary>
		/// <param name="patientId">The patient identifier.</param>
		/// <param name="offset">The record offset.</param>
		/// <param name="fetch">The limit on the number of records returned.</param>
		/// <param name="sortExpression">The sorting expression.</param>
		IList<Order_rowdata> SelectByPatient(Guid patientId, OrderStatus? status, int offset, int fetch, 
			OrderSortExpression sortExpression);

		/// <summary>
		/// Searches the outcomes according to the specified parameters.
		/// </summary>
		/// <param name="searchText">The search text.</param>
		/// <param name="filters">The filters.</param>
		/// <param name="offset">The offset.</param>
		/// <param name="fetch">The fetch.</param>
        /// <param name="sortExpression">The sorting expression.</param>
		/// <param name="user">The user requesting the operation.</param>
		/// <returns>The search results.</returns>
		PaginatedDataset<OrderSearchResultRow> Search(string searchText, IList<SearchFilter> filters, int offset,
			int fetch, OrderSortExpression sortExpression, SilhouetteUserInfo user);

		/// <summary>
		/// Returns the orders linked to one wound.
		/// </summary>
		IList<Order_rowdata> SelectByWound(Guid woundId);
		/// <summary>
		/// Returns the orders linked to one assessment.
		/// </summary>
		IList<Order_rowdata> SelectByAssessment(Guid assessmentId);

        /// <summary>
        /// Selects by encounter and order id.
        /// </summary>
        /// <param name="encounterId">The encounter id.</param>
        /// <param name="orderId">The order id.</param>
        /// <param name="includeDeleted">Whether to include deleted or not</param>
        List<Order_rowdata> SelectByEncounterAndOrderId(Guid encounterId, string orderId, bool includeDeleted);
	}
}
