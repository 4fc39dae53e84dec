using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for order attribute rows, selected by order id.
	/// </summary>
	public interface IOrderAttribute_dataAccess : IDataAccessBase<OrderAttribute_rowdata>
	{
		/// <summary>
		/// Selects Order attributes by an Assessment of an Outcome.
		/// </summary>
		/// <param name="orderId">The order id.</param>
		/// <param name="includeDeleted"><c>true</c> to include deleted records; otherwise, <c>false</c>.</param>
		List<OrderAttribute_rowdata> SelectByOrder(Guid orderId, bool includeDeleted = false);
	}
}
