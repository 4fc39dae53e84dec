/*
 * Carries a list of assessment ids to link to an order; the list starts empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace Silhouette.Api.Order
{
	public class AssessmentsToOrderLinkingDto
	{
		public AssessmentsToOrderLinkingDto()
		{
			AssessmentIds = new List<Guid>();
		}

		public List<Guid> AssessmentIds { get; set; }
	}
}
