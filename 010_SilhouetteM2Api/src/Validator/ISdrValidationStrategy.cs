/*
 * Validation of SDR uploads: ValidateImageType checks an image type string, given whether it is
 * required, and CanSaveSdr checks the header dictionary. Both report problems as OperationError
 * collections.
 */
using System.Collections.Generic;
using Silhouette.Common.OperationHandling;

namespace Silhouette.M2.Api.Validator
{
    public interface ISdrValidationStrategy
    {
        IReadOnlyList<OperationError> ValidateImageType(string imageType, bool required);

        IReadOnlyCollection<OperationError> CanSaveSdr(Dictionary<string, string> headers);
    }
}
