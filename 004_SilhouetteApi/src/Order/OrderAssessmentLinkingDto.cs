/*
 * Carries one assessment id and the order ids to link to it; OrderIds starts as an empty list
 * rather than null.
 */
using System;
using System.Collections.Generic;

namespace Silhouette.Api.Order
{
  public class OrderAssessmentLinkingDto
  {
    public OrderAssessmentLinkingDto()
    {
      OrderIds = new List<Guid>();
    }

    public Guid AssessmentId { get; set; }
    public List<Guid> OrderIds { get; set; }
  }
}
