using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api
{
    /// <summary>
    /// Checks an object against its data annotations ([Required], [Range], ...) on every property;
    /// each failure becomes an error named after the property.
    /// </summary>
    public static class ValidationExtension
    {
        public static List<OperationError> TryValidateObject<T>(T item) where T : class
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(item, new ValidationContext(item), results, validateAllProperties: true);

            return results
                .Select(result => new OperationError(result.MemberNames.FirstOrDefault() ?? string.Empty, result.ErrorMessage))
                .ToList();
        }
    }
}
