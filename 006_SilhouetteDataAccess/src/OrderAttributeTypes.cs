/*
 * Holds fixed attribute-type keys for order fields, a set of those keys, and lookup keys standing
 * for order statuses. MapStatusToLookupKey turns an OrderStatus into its lookup key so a status
 * can be stored or compared as a key.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.DataAccess
{
  public static class OrderAttributeTypes
  {
    public static readonly Guid OrderIdAttributeTypeKey = new Guid("F97F3D24-9F36-A8A2-AB0D-1C7200536FA9");
    public static readonly Guid ScheduledDateAttributeTypeKey = new Guid("35B6E9E3-9998-A69F-A26D-1C72005514EE");
    public static readonly Guid StatusAttributeTypeKey = new Guid("FAD6475A-0F31-AD1F-B9D6-1C720057A35B");
    public static readonly Guid DescriptionAttributeTypeKey = new Guid("8BC87770-D51E-A0A6-8594-1C7200EA002A");
    public static readonly Guid MaximumAssessmentCountAttributeTypeKey = new Guid("E43014F3-7EB5-AF5D-9695-1C7200EB097C");
    /// <summary>
    /// Holds the five order field keys above for quick membership tests.
    /// </summary>
    public static readonly IReadOnlyCollection<Guid> OrderAttributeTypeKeys = new HashSet<Guid>
    {
      OrderIdAttributeTypeKey,
      ScheduledDateAttributeTypeKey,
      StatusAttributeTypeKey,
      DescriptionAttributeTypeKey,
      MaximumAssessmentCountAttributeTypeKey      
    };

// WATCH OUT: There is a duplicate of this file in the EnrichedReports repository

    public static readonly Guid ActiveLookupKey = new Guid("191FB06D-E755-A782-B6A6-1C720057A39A");
    public static readonly Guid CompletedLookupKey = new Guid("33450ABD-4FAC-A007-AD6A-1C720057A3AE");

    /// <summary>
    /// Only Completed and Active have lookup keys; any other status throws NotSupportedException
    /// naming the value.
    /// </summary>
    public static Guid MapStatusToLookupKey(OrderStatus value)
    {
      switch (value)
      {
        case OrderStatus.Completed:
          return CompletedLookupKey;
        case OrderStatus.Active:
          return ActiveLookupKey;
        default:
          throw new NotSupportedException(String.Format("OrderStatus {0} is not mapped.", value));
      }

    }
  }
}
