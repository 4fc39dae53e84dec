using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared.Security;
using NodaTime;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Provides all repository methods for a <see cref="Order"/> and its observations e.g. <see cref="OrderAttribute"/>
    /// </summary>
    public interface IOrderRepository
    {
        /// <summary>
        /// Returns a order by id
        /// </summary>
        /// <param name="id">the id of the order</param>
        /// <param name="includeDeleted">true to include deleted records</param>
        /// <returns>an Order</returns>
        Order Get(Guid id, bool includeDeleted = false);

        /// <summary>
        /// Searches for not deleted orders for a patient, with the specified status, where <paramref name="status"/> is <c>null</c> the search excludes <see cref="OrderStatus.Completed"/> orders.
        /// </summary>
        /// <param name="patientId">the patient that the order belongs to</param>
        /// <param name="status">the orders status</param>
        /// <param name="offset">the first row to retrieve</param>
        /// <param name="fetch">the number of rows to fetch</param>
        /// <param name="sortExpression">the sorting expression</param>
        PaginatedDataset<Order> GetByPatient(Guid patientId, OrderStatus? status, int offset, int fetch, OrderSortExpression sortExpression);

        /// <summary>
        /// Searches for orders belonging to the specified unit selection.
        /// </summary>
        /// <param name="searchText">the main text to search for</param>
        /// <param name="filters">unit, product type id pairs</param>
        /// <param name="offset">the first row to retrieve</param>
        /// <param name="fetch">the number of rows to fetch</param>
        /// <param name="sortExpression">the sorting expression</param>
        PaginatedDataset<OrderSearchResultRow> Search(string searchText, IList<SearchFilter> filters, int offset, int fetch, OrderSortExpression sortExpression, SilhouetteUserInfo user);

        /// <summary>
        /// Gets the not deleted orders linked to a specified wound.
        /// </summary>
        /// <param name="woundId">the wound identity</param>
        /// <returns>a <see cref="List{Order}"/> of not deleted orders associated with a wound</returns>
        IList<Order> GetByWound(Guid woundId);

        /// <summary>
        /// Returns the order associated with the specified assessment
        /// Returns any deleted or inactive orders
        /// </summary>
        IList<Order> GetByAssessment(Guid assessmentId);

        /// <summary>
        /// Counts of the number of assessments linked to a specified order.
        /// </summary>
        int CountLinkedAssessments(Guid orderId);

        /// <summary>
        /// Links the assessment to the specified order, returns the created order series relationship.
        /// </summary>
        OrderSeries LinkAssessment(Guid orderId, Guid assessmentId, Guid patientId);

        /// <summary>
        /// Removes a link between an order and an assessment.
        /// </summary>
        void UnlinkAssessment(Guid orderId, Guid assessmentId, Guid patientId);

        /// <summary>
        /// Gets any order series relationships between an order and assessment
        /// </summary>
        IList<OrderSeries> GetOrderAssessmentLinks(Guid orderId, Guid assessmentId, bool includeDeleted = false);

        /// <summary>
        /// Returns a list of orders by encounter id and order id
        /// </summary>
        List<Order> GetOrdersByEncounterAndOrderId(Guid encounterId, string orderId, bool includeDeleted = false);

        /// <summary>
        /// Creates a new order entry
        /// </summary>
        Order Create(string orderId, Guid assessmentTypeVersionId, string description, OrderStatus status, Instant scheduledDateUtc, Guid encounterId, int? maxAssessments, Guid? expectedAssessmentTypeId);

        /// <summary>
        /// Updates an order entry
        /// </summary>
        Order Update(Guid orderId, string description, OrderStatus status, Instant scheduledDateUtc, int? maxAssessments, Guid? expectedAssessmentTypeId);

        /// <summary>
        /// Gets the current attributes for the given order
        /// </summary>
        List<OrderAttribute> GetAttributes(Guid orderId, bool includeDeleted = false);

        /// <summary>
        /// Creates a new order attribute
        /// </summary>
        OrderAttribute CreateAttribute(Guid orderId, Guid attributeTypeId, string value);

        /// <summary>
        /// Updates an order attribute
        /// </summary>
        OrderAttribute UpdateAttribute(Guid orderAttributeId, string value);

        /// <summary>
        /// Returns the deleted state of an order, and what versions it has.
        /// </summary>
        /// <param name="id">the order identity</param>
        DomainObjectStatus GetObjectStatus(Guid id);

        /// <summary>
        /// Soft deletes an order attribute entry
        /// </summary>
        void DeleteAttribute(Guid orderAttributeId);

        /// <summary>
        /// Gets the latest (i.e. last created not soft deleted) order series for an assessment
        /// </summary>
        Order GetLatestLinkedOrderForAssessment(Guid assessmentId);

        /// <summary>
        /// Updates the status for an order
        /// </summary>
        void UpdateOrderStatus(Guid orderId, OrderStatus status);

        /// <summary>
        /// Soft delete the given order
        /// </summary>
        Task DeleteOrder(Guid orderId, Guid auditLogActionId);
    }
}
