namespace Silhouette.DataAccess.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Threading.Tasks;

    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.DataTypes;

    using NodaTime;

    using Framework;

    using Infrastructure;

    using Silhouette.Shared.Security;

    /// <summary>
    /// Repository class for working with <see cref="Order"/> objects.
    /// </summary>
    public class OrderRepository : IOrderRepository
    {
        /// <summary>
        /// Gets an order by Id.
        /// </summary>
        /// <param name="id">Order Id.</param>
        /// <param name="includeDeleted">
        /// Whether or not to include deleted records.
        /// </param>
        /// <returns>
        /// The <see cref="Order"/>.
        /// </returns>
        public Order Get(Guid id, bool includeDeleted = false)
        {
            // The empty Guid is rejected here rather than passed to Order.Load, so callers get an
            // argument error instead of a lookup for an ID that cannot exist.
            if (id == Guid.Empty)
            {
                throw new ArgumentException("An order ID is required");
            }

            // This can return null when no matching order is found. Callers in this class that
            // pass the result on, such as LinkAssessment and UnlinkAssessment, read order.Id
            // without checking for null first.
            Order order = Order.Load(id, includeDeleted);

            return order;
        }

        /// <summary>
        /// Gets a paginated result set of <see cref="Order"/> for a patient.
        /// </summary>
        /// <param name="patientId">Patient Id.</param>
        /// <param name="status">An optional filter for the order status.</param>
        /// <param name="offset">Offset to fetch from.</param>
        /// <param name="fetch">Maximum number of orders to retrieve.</param>
        /// <param name="sortExpression">
        /// The sort expression to apply to the query.
        /// </param>
        /// <returns>
        /// A <see cref="PaginatedDataset{Order}"/> with a list of <see cref="Order"/> for a patient.
        /// </returns>
        public PaginatedDataset<Order> GetByPatient(
            Guid patientId,
            OrderStatus? status,
            int offset,
            int fetch,
            OrderSortExpression sortExpression)
        {
            // The count runs with the same patient and status filter as the page query, so
            // TotalCount describes the whole filtered set and not just this page.
            int count = Order.CountForPatient(patientId, status);
            // A zero count skips the page query entirely and returns an empty list with a total of
            // 0.
            if (count == 0)
            {
                return new PaginatedDataset<Order>(new List<Order>(), count);
            }

            List<Order> collection = Order.SelectByPatient(
                patientId,
                status,
                offset,
                fetch,
                sortExpression);

            // The count and the page come from two separate calls, so rows written between them
            // can make TotalCount disagree with the rows returned.
            var pagedResult = new PaginatedDataset<Order>(collection, count);

            return pagedResult;
        }

        /// <summary>
        /// Gets all the orders linked to the specified wound.
        /// </summary>
        /// <param name="woundId">
        /// The wound ID.
        /// </param>
        /// <returns>
        /// A <see cref="IList{T}"/> of <see cref="Order"/>
        /// </returns>
        public IList<Order> GetByWound(Guid woundId)
        {
            return Order.SelectByWound(woundId);
        }

        /// <summary>
        /// Search for orders.
        /// </summary>
        /// <param name="searchText">
        /// The search Text.
        /// </param>
        /// <param name="filters">
        /// Any search filters to include in the criteria.
        /// </param>
        /// <param name="offset">
        /// Offset to fetch from.
        /// </param>
        /// <param name="fetch">
        /// Maximum number of rows to retrieve.
        /// </param>
        /// <param name="sortExpression">
        /// The sort expression.
        /// </param>
        /// <param name="user">
        /// The user who is requesting the search
        /// </param>
        /// <returns>
        /// A <see cref="PaginatedDataset{OrderSearchResultRow}"/> with the matching orders represented
        /// as <see cref="OrderSearchResultRow"/>.
        /// </returns>
        public PaginatedDataset<OrderSearchResultRow> Search(
            string searchText,
            IList<SearchFilter> filters,
            int offset,
            int fetch,
            OrderSortExpression sortExpression,
            SilhouetteUserInfo user)
        {
            PaginatedDataset<OrderSearchResultRow> result = Order.Search(
                searchText,
                filters,
                offset,
                fetch,
                sortExpression,
                user);

            return result;
        }


        /// <summary>
        /// Gets the number of assessent series linked to an order.
        /// </summary>
        /// <param name="orderId">
        /// The order Id.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int CountLinkedAssessments(Guid orderId)
        {
            int count = OrderSeries.CountForOrder(orderId);

            return count;
        }

        /// <summary>
        /// Links an assessment series to an order.
        /// </summary>
        /// <param name="orderId">
        /// The order ID to link to.
        /// </param>
        /// <param name="assessmentId">
        /// The assessment ID to link.
        /// </param>
        /// <param name="patientId">
        /// The patient the assessment is for
        /// </param>
        /// <returns>
        /// The <see cref="OrderSeries"/> link.
        /// </returns>
        public OrderSeries LinkAssessment(Guid orderId, Guid assessmentId, Guid patientId)
        {
            // The order is loaded before anything is written so that its Id can be attached to the
            // system event, and so that it can be saved again inside the same transaction.
            Order order = Get(orderId);

            OrderSeries link = OrderSeries.CreateNew(orderId, assessmentId);

            // The event payload records the patient ID exactly as the caller supplied it. It is
            // not compared with the order's encounter.
            var orderLinkEvent = new OrderLinkedEvent
                                     {
                                         AssessmentId = assessmentId,
                                         OrderId = orderId,
                                         PatientId = patientId
                                     };

            var systemEvent = SystemEvent.CreateNew(
                SilhouetteSystemEvent.OrderLinked,
                orderLinkEvent.SerializeToXml(),
                order.Id);

            // The link, the order and the event are saved inside one transaction so that a failure
            // in any of them leaves none of them written. The Save(false) calls are made inside
            // the transaction scope so they enlist in it.
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                link.Save();

                // The order is saved again even though none of its fields change here.
                order.Save(false);

                systemEvent.Save(false);

                // If Commit is never reached, disposing the transaction ends it without
                // committing, so none of the three writes persist.
                transaction.Commit();
            }

            return link;
        }

        /// <summary>
        /// Unlinks the given assessment from the specified order.
        /// </summary>
        /// <param name="orderId">
        /// The order ID.
        /// </param>
        /// <param name="assessmentId">
        /// The assessment ID.
        /// </param>
        /// <param name="patientId">
        /// The patient ID.
        /// </param>
        public void UnlinkAssessment(Guid orderId, Guid assessmentId, Guid patientId)
        {
            // The order is loaded outside the transaction. Its Id is used for the event, and it is
            // saved again afterwards.
            Order order = Get(orderId);

            var orderUnlinkEvent = new OrderUnlinkedEvent
            {
                AssessmentId = assessmentId,
                OrderId = orderId,
                PatientId = patientId
            };

            var systemEvent = SystemEvent.CreateNew(
                SilhouetteSystemEvent.OrderUnlinked,
                orderUnlinkEvent.SerializeToXml(),
                order.Id);

            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                // Should really only ever be one active link, but who knows...
                IList<OrderSeries> orderSeriesLinks = GetOrderAssessmentLinks(orderId, assessmentId);
                // Every non-deleted link for this pair is removed, not just the first one. If
                // there are no links, only the order save and the event are written.
                foreach (OrderSeries orderSeriesLink in orderSeriesLinks)
                {
                    orderSeriesLink.Delete(false);
                }

                // The order and the event are written even when there was no link to remove.
                order.Save(false);

                systemEvent.Save(false);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Gets the link between the given order and assessment.
        /// </summary>
        /// <param name="orderId">
        /// The order ID.
        /// </param>
        /// <param name="assessmentId">
        /// The assessment ID.
        /// </param>
        /// <param name="includeDeleted">
        /// Whether or not to include deleted links.
        /// </param>
        /// <returns>
        /// The <see cref="OrderSeries"/>.
        /// </returns>
        public IList<OrderSeries> GetOrderAssessmentLinks(Guid orderId, Guid assessmentId, bool includeDeleted = false)
        {
            List<OrderSeries> orderSeries = OrderSeries.SelectByOrderAndAssessment(orderId, assessmentId, includeDeleted);

            return orderSeries;
        }

        /// <summary>
        /// Gets the orders by encounter ID and order ID.
        /// </summary>
        /// <param name="encounterId">
        /// The encounter id.
        /// </param>
        /// <param name="orderId">
        /// The order id.
        /// </param>
        /// <param name="includeDeleted">
        /// Whether to return deleted orders or not.
        /// </param>
        /// <returns>
        /// The <see cref="List{T}"/> of <see cref="Order"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// The encounter ID is empty.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// The order ID is empty.
        /// </exception>
        public List<Order> GetOrdersByEncounterAndOrderId(Guid encounterId, string orderId, bool includeDeleted = false)
        {
            // Both the encounter ID and the order ID are required. The order ID here is the
            // external string identifier, not the Guid key.
            if (encounterId == Guid.Empty)
            {
                throw new ArgumentNullException("encounterId");
            }

            if (string.IsNullOrWhiteSpace(orderId))
            {
                throw new ArgumentNullException("orderId");
            }

            List<Order> orders = Order.SelectByEncounterAndOrderId(encounterId, orderId, includeDeleted);

            return orders;
        }

        /// <summary>
        /// Gets the list of orders linked to the specified assessment.
        /// </summary>
        /// <param name="assessmentId">
        /// Assessment ID.
        /// </param>
        /// <returns>
        /// A list of orders or an empty list if there are no orders yet.
        /// </returns>
        public IList<Order> GetByAssessment(Guid assessmentId)
        {
            IList<Order> orders = Order.SelectByAssessment(assessmentId);

            return orders;
        }

        /// <summary>
        /// Creates a new order.
        /// </summary>
        /// <param name="orderId">
        /// The order ID.
        /// </param>
        /// <param name="assessmentTypeVersionId">
        /// The ID of the assessment type version used to create the order.
        /// </param>
        /// <param name="description">
        /// The order description.
        /// </param>
        /// <param name="status">
        /// The initial order status.
        /// </param>
        /// <param name="scheduledDateUtc">
        /// The scheduled date and time in UTC.
        /// </param>
        /// <param name="encounterId">
        /// The encounter ID.
        /// </param>
        /// <param name="maxAssessments">
        /// The maximum number of assessments to link when the order is marked as viable.
        /// </param>
        ///  <param name="expectedAssessmentTypeId">
        /// The expected assessment type ID.
        /// </param>
        /// <returns>
        /// The new <see cref="Order"/>.
        /// </returns>
        public Order Create(
            string orderId,
            Guid assessmentTypeVersionId,
            string description,
            OrderStatus status,
            Instant scheduledDateUtc,
            Guid encounterId,
            int? maxAssessments,
            Guid? expectedAssessmentTypeId)
        {
            // Whitespace-only order IDs are rejected, but the description only has to be non-null,
            // so an empty description is accepted.
            if (string.IsNullOrWhiteSpace(orderId))
            {
                throw new ArgumentNullException("orderId");
            }

            if (description == null)
            {
                throw new ArgumentNullException("description");
            }
            
            Order order = Order.CreateNew(
                orderId,
                assessmentTypeVersionId,
                description,
                status,
                scheduledDateUtc.ToDateTimeUtc(),
                encounterId,
                maxAssessments,
                expectedAssessmentTypeId);

            // The order is saved immediately, outside any transaction, and no system event is
            // recorded.
            order.Save();

            return order;
        }

        /// <summary>
        /// Updates an existing order.
        /// </summary>
        /// <param name="orderId">
        /// The order ID.
        /// </param>
        /// <param name="description">
        /// The updated description.
        /// </param>
        /// <param name="status">
        /// The updated status.
        /// </param>
        /// <param name="scheduledDateUtc">
        /// The updated scheduled date and time in UTC.
        /// </param>
        /// <param name="maxAssessments">
        /// The maximum number of assessments to link when the order is marked as viable.
        /// </param>
        ///  <param name="expectedAssessmentTypeId">
        /// The expected assessment type ID.
        /// </param>
        /// <returns>
        /// The <see cref="Order"/>.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// <see cref="Order"/> cannot be found.
        /// </exception>
        public Order Update(
            Guid orderId, 
            string description, 
            OrderStatus status, 
            Instant scheduledDateUtc,
            int? maxAssessments,
            Guid? expectedAssessmentTypeId)
        {
            if (orderId == Guid.Empty)
            {
                throw new ArgumentException("An order Id is required.");
            }

            if (description == null)
            {
                throw new ArgumentNullException("description");
            }

            // Unlike Get, this load leaves out includeDeleted, so the default behaviour of
            // Order.Load applies.
            Order order = Order.Load(orderId);
            if (order == null)
            {
                throw new InvalidOperationException(string.Format("Unknown order id '{0}'", orderId));
            }

            // Every editable field is overwritten, so a null maxAssessments or
            // expectedAssessmentTypeId clears any stored value rather than keeping it.
            order.Description = description;
            order.Status = status;
            order.ScheduledDateUtc = scheduledDateUtc;
            order.MaxAssessments = maxAssessments;
            order.ExpectedAssessmentTypeId = expectedAssessmentTypeId;

            order.Save();

            return order;
        }

        /// <summary>
        /// Gets all attributes for an order..
        /// </summary>
        /// <param name="orderId">
        /// Order ID.
        /// </param>
        /// <param name="includeDeleted">
        /// Whether or not to include deleted records.
        /// </param>
        /// <returns>
        /// <see cref="OrderAttribute"/> collection.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// No order ID has been provided.
        /// </exception>
        public List<OrderAttribute> GetAttributes(Guid orderId, bool includeDeleted = false)
        {
            if (orderId == Guid.Empty)
            {
                throw new ArgumentException("An order Id is required.");
            }

            List<OrderAttribute> result = OrderAttribute.SelectByOrder(orderId, includeDeleted);

            return result;
        }

        /// <summary>
        /// Create a new <see cref="OrderAttribute"/>.
        /// </summary>
        /// <param name="orderId">
        /// Order Id.
        /// </param>
        /// <param name="attributeTypeId">
        /// Attribute type Id.
        /// </param>
        /// <param name="value">
        /// Value.
        /// </param>
        /// <returns>
        /// The new <see cref="OrderAttribute"/>.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// No order ID has been provided.
        /// No attribute type ID has been provided.
        /// The value is empty.
        /// </exception>
        public OrderAttribute CreateAttribute(Guid orderId, Guid attributeTypeId, string value)
        {
            if (orderId == Guid.Empty)
            {
                throw new ArgumentException("An order Id is required.");
            }

            if (attributeTypeId == Guid.Empty)
            {
                throw new ArgumentException("An attribute type Id is required.");
            }

            // Values that are null, empty or whitespace are rejected here and in UpdateAttribute.
            // To clear an attribute, delete it.
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("The value cannot be null, empty or whitespace.");
            }

            OrderAttribute attribute = OrderAttribute.CreateNew(orderId, attributeTypeId, value);

            attribute.Save();

            return attribute;
        }

        /// <summary>
        /// Update an existing <see cref="OrderAttribute"/> value.
        /// </summary>
        /// <param name="orderAttributeId">
        /// Order Attribute Id.
        /// </param>
        /// <param name="value">
        /// Updated value.
        /// </param>
        /// <returns>
        /// The updated attribute.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// The order attribute ID was empty.
        /// The new value is empty.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The attribute cannot be found.
        /// </exception>
        public OrderAttribute UpdateAttribute(Guid orderAttributeId, string value)
        {
            if (orderAttributeId == Guid.Empty)
            {
                throw new ArgumentException("An order attribute Id is required.");
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("The value cannot be null, empty or whitespace.");
            }

            OrderAttribute attribute = OrderAttribute.Load(orderAttributeId);
            if (attribute == null)
            {
                throw new InvalidOperationException(string.Format("Unknown order attribute id '{0}'", orderAttributeId));
            }

            attribute.value = value;

            attribute.Save();

            return attribute;
        }

        /// <summary>
        /// Determine the specified order's status.
        /// </summary>
        /// <param name="id">The order id.</param>
        /// <returns>The status.</returns>
        public DomainObjectStatus GetObjectStatus(Guid id)
        {
            return Database.Instance.Order.GetObjectStatus(id);
        }

        /// <summary>
        /// Deletes an existing <see cref="OrderAttribute"/>.
        /// </summary>
        /// <param name="orderAttributeId">
        /// Order Attribute Id.
        /// </param>
        /// <exception cref="ArgumentException">
        /// The order attribute ID was empty.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The attribute cannot be found.
        /// </exception>
        public void DeleteAttribute(Guid orderAttributeId)
        {
            if (orderAttributeId == Guid.Empty)
            {
                throw new ArgumentException("An order attribute Id is required.");
            }

            OrderAttribute attribute = OrderAttribute.Load(orderAttributeId);
            if (attribute == null)
            {
                throw new InvalidOperationException(string.Format("Unknown order attribute id '{0}'", orderAttributeId));
            }

            // This is passed false, which is the same argument used for the saves that record no
            // change log elsewhere in this class.
            attribute.Delete(false);
        }

        /// <summary>
        /// Gets the latest order for the specified assessment series id
        /// </summary>
        /// <param name="assessmentId">
        /// The assessment id.
        /// </param>
        /// <returns>
        /// The <see cref="Order"/>.
        /// </returns>
        public Order GetLatestLinkedOrderForAssessment(Guid assessmentId)
        {
            // Only the latest link for the series is followed. The method returns null when the
            // assessment has no links.
            OrderSeries orderSeries = OrderSeries.SelectLatestBySeriesId(assessmentId);
            if (orderSeries != null)
            {
                // Get throws on an empty OrderId and otherwise returns whatever Order.Load
                // returns.
                return Get(orderSeries.OrderId);
            }

            return null;
        }

        /// <summary>
        /// Sets the order status
        /// </summary>
        /// <param name="orderId">
        /// The order ID
        /// </param>
        /// <param name="status">
        /// The order status
        /// </param>
        public void UpdateOrderStatus(Guid orderId, OrderStatus status)
        {
            if (orderId == Guid.Empty)
            {
                throw new ArgumentException("An order id is required.");
            }

            Order order = Order.Load(orderId);
            if (order == null)
            {
                throw new InvalidOperationException(string.Format("Unknown order id '{0}'", orderId));
            }

            // No change, so let's bail out...
            if (order.Status == status)
            {
                return;
            }
            
            // The encounter is needed only for the PatientId in the event payload. A missing
            // encounter stops the change before any write happens.
            Encounter encounter = Encounter.Load(order.EncounterId);
            if (encounter == null)
            {
                throw new InvalidOperationException(string.Format("Unknown encounter id '{0}'", order.EncounterId));
            }

            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                // The linked assessment IDs are read inside the transaction so that the event
                // lists the links as they stand when the status changes.
                Guid[] linkedAssessmentIds = OrderSeries.SelectByOrderId(orderId)
                                                  .Select(link => link.AssessmentId)
                                                  .ToArray();

                var orderAssessmentStatusChanged = new OrderStatusChangedEvent
                                                       {
                                                           OrderStatus = status,
                                                           OrderId = orderId,
                                                           PatientId = encounter.PatientId,
                                                           LinkedAssessmentIds = linkedAssessmentIds
                                                       };

                var systemEvent = SystemEvent.CreateNew(
                    SilhouetteSystemEvent.OrderStatusChanged,
                    orderAssessmentStatusChanged.SerializeToXml(),
                    order.Id);

                // The event is saved before the order. Both commit together, so their order only
                // matters if the transaction is shared with other work.
                systemEvent.Save(false);

                order.Status = status;

                order.Save();

                transaction.Commit();
            }
        }

        /// <summary>
        /// Deletes an order.
        /// </summary>
        /// <param name="orderId">
        /// The order Id.
        /// </param>
        /// <param name="auditLogActionId">
        /// The audit log action Id.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Unknown order.
        /// </exception>
        public async Task DeleteOrder(Guid orderId, Guid auditLogActionId)
        {
            // Deleted orders are loaded too, so that deleting an order twice returns quietly
            // instead of throwing.
            Order order = Order.Load(orderId, true);
            if (order == null)
            {
                throw new InvalidOperationException(string.Format("Unknown order id '{0}'", orderId));
            }
            
            if (order.IsDeleted)
            {
                return;
            }

            using (SqlCommand command = new SqlCommand())
            {
                // The deletion is done by the stored procedure, which may take longer than the
                // default command timeout allows.
                command.CommandTimeout = 120; //// seconds
                command.CommandText = "sp_deleteOrder";
                command.CommandType = CommandType.StoredProcedure;

                command.AddParameterWithValue("@orderId", DbType.Guid, orderId);
                command.AddParameterWithValue("@auditLogActionId", DbType.Guid, auditLogActionId);

                // The command has no connection set here. It is run through Database.Instance.
                await Database.Instance.ExecuteNonQueryAsync(command);
            }
        }
    }
}
