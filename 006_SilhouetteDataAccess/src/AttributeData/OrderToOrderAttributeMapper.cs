/*
 * Builds the attribute rows for an order from the assessment type version that the order names.
 * MapOrderToAttributes loads that version's data once. It then runs five mappings, and each one
 * resolves an attribute type key to the version's attribute type id and wraps one order value in a
 * row. Null or empty values are dropped, so the result holds at most five rows. A key that is
 * missing from the version throws instead of being skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.AttributeData
{
    public class OrderToOrderAttributeMapper : IOrderToOrderAttributeMapper
    {
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;

        public OrderToOrderAttributeMapper(IAssessmentTypeDataLoader assessmentTypeDataLoader)
        {
            // A null loader fails here, at construction, instead of on the first mapping.
            this.assessmentTypeDataLoader = assessmentTypeDataLoader
                                            ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
        }

        public IReadOnlyCollection<OrderAttribute_rowdata> MapOrderToAttributes(Order order)
        {
            if (order is null)
            {
                // A null order gives an empty array, not null, so callers can enumerate the result
                // without a check.
                return Array.Empty<OrderAttribute_rowdata>();
            }

            // Loaded once per order and passed to every mapping below, so all rows resolve against
            // the same version.
            var assessmentTypeData = assessmentTypeDataLoader.Get(order.AssessmentTypeVersionId);

            // MaxAssessments becomes text only when it has a value; otherwise the null goes to
            // MapAttribute, which drops it. The scheduled date always formats to non-empty text,
            // so it always yields a row. The status yields a row unless its lookup text is empty.
            var attributes = new[]
                             {
                                 MapAttribute(assessmentTypeData,
                                              order.Id,
                                              OrderAttributeTypes.OrderIdAttributeTypeKey,
                                              order.OrderId),
                                 MapAttribute(assessmentTypeData,
                                              order.Id,
                                              OrderAttributeTypes.DescriptionAttributeTypeKey,
                                              order.Description),
                                 MapAttribute(assessmentTypeData,
                                              order.Id,
                                              OrderAttributeTypes.MaximumAssessmentCountAttributeTypeKey,
                                              order.MaxAssessments.HasValue ? order.MaxAssessments.Value.ToString() : null),
                                 MapStatus(assessmentTypeData, order.Id, order.Status),
                                 MapScheduledDate(assessmentTypeData, order.Id, order.ScheduledDateUtc)
                             }
                             .Where(x => x != null)
                             .ToArray();

            // Rows keep the array order (order id, description, maximum count, status, scheduled
            // date), with the nulls removed.
            return attributes;
        }

        /// <summary>
        /// The instant is converted to a UTC DateTime and written as year/month/day with 24-hour
        /// time. No fraction of a second and no zone suffix are kept.
        /// </summary>
        private static OrderAttribute_rowdata MapScheduledDate(AssessmentTypeData assessmentTypeData, Guid orderId, NodaTime.Instant value)
        {
            // With the invariant culture the slashes and colons stay literal and the digits stay
            // fixed, whatever culture the server uses.
            var attributeValue = value.ToDateTimeUtc().ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);

            return MapAttribute(assessmentTypeData, orderId, OrderAttributeTypes.ScheduledDateAttributeTypeKey, attributeValue);
        }

        /// <summary>
        /// The status is stored as the display text of a lookup in the version, not as the enum
        /// number.
        /// </summary>
        private static OrderAttribute_rowdata MapStatus(AssessmentTypeData assessmentTypeData, Guid orderId, OrderStatus value)
        {
            // This check comes first because the attribute type's lookups are needed; MapAttribute
            // then repeats the same key lookup when it builds the row.
            if (!assessmentTypeData.TryGetAttributeTypeByAttributeTypeKey(OrderAttributeTypes.StatusAttributeTypeKey, out var attributeType))
            {
                throw new ApplicationException($"Unable to find order status attribute in AssessmentTypeVersion '{assessmentTypeData.AssessmentTypeVersion.Id}'");
            }

            var statusLookupKey = OrderAttributeTypes.MapStatusToLookupKey(value);
            // Single throws if no lookup has the mapped key, or if more than one does. Each status
            // therefore needs exactly one matching lookup in the version.
            var statusValue = attributeType.Lookups.Single(lookup => lookup.AttributeLookupKey == statusLookupKey).Text;

            return MapAttribute(assessmentTypeData, orderId, OrderAttributeTypes.StatusAttributeTypeKey, statusValue);
        }

        /// <summary>
        /// Shared by all the order mappings. A null or empty value returns null before the key is
        /// checked, so a key missing from the version throws only when there is a value to store.
        /// </summary>
        private static OrderAttribute_rowdata MapAttribute(AssessmentTypeData assessmentTypeData,
                                                           Guid orderId,
                                                           Guid attributeTypeKey,
                                                           string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            if (!assessmentTypeData.TryGetAttributeTypeByAttributeTypeKey(attributeTypeKey, out var attributeType))
            {
                throw new ApplicationException($"Unable to find attributeKey '{attributeTypeKey}' in AssessmentTypeVersion '{assessmentTypeData.AssessmentTypeVersion.Id}'");
            }

            // The row id is left as Guid.Empty; the row only links the order to the version's
            // attribute type id and holds the text.
            return new OrderAttribute_rowdata
                   {
                       attributeTypeFk = attributeType.Id,
                       id = Guid.Empty,
                       orderFk = orderId,
                       value = value
                   };
        }
    }
}
