/*
 * Checks a possibly null address against the DataAnnotations EmailAddress and MaxLength(255) rules
 * by wrapping it in a throwaway object and validating all of that object's properties.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Silhouette.Api.Email
{
    public static class EmailAddressValidator
    {
        public static bool IsEmailAddressValid(string? address)
        {
            var obj = new ValidatorObject(address);
            var results = new System.Collections.Generic.List<ValidationResult>();
            var context = new ValidationContext(obj);

            Validator.TryValidateObject(obj, context, results, true /* validate properties */);
            // The address is valid only when no rule produced a result, so null passes because
            // both attributes accept null.
            return !results.Any();
        }

        private class ValidatorObject
        {
            public ValidatorObject(string? address)
            {
                Address = address;
            }

            [EmailAddress]
            [MaxLength(255)]
            public string? Address { get; set; }
        }
    }
}
