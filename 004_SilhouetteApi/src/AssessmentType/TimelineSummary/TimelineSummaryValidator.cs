/*
 * Checks a timeline summary before Save writes it: each item is validated in turn, then the
 * attribute type ids are checked for duplicates.
 */
using System.Collections.Generic;
using System.Linq;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.AssessmentType.TimelineSummary
{
    public class TimelineSummaryValidator : BaseValidator, ITimelineSummaryValidator
    {
        public IReadOnlyList<OperationError> TimelineSummaryValidation(TimelineSummaryDto timelineSummaryDto)
        {
            var errors = new List<OperationError>();

            foreach (var item in timelineSummaryDto.Items)
            {
                // The list is replaced on each pass, and the first item with errors returns only
                // its own errors, so later items are not checked.
                errors = TryValidateObject(item);

                if (errors.Any())
                {
                    return errors;
                }
            }

            var items = timelineSummaryDto.Items;
            var attributeTypeIds = items.Select(x => x.AttributeTypeId).ToList();

            // Comparing the count with the distinct count catches repeats; for example, ids [A, B,
            // A] give 3 against 2 and one error, and an empty list passes.
            if (attributeTypeIds.Count != attributeTypeIds.Distinct().Count())
            {
                errors.Add(new OperationError(nameof(timelineSummaryDto), "AttributeTypeIds cannot have duplicate Id."));
            }

            return errors;
        }
    }
}
