/*
 * Checks an organization settings DTO before it is saved and returns the errors it finds, or an
 * empty list when it passes. A null DTO yields a single error; otherwise the errors from the base
 * class's TryValidateObject are returned unchanged.
 */
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Api.Config;
using Silhouette.Common.OperationHandling;
using Silhouette.Email;

namespace Silhouette.Api.Admin.OrganizationSettings
{
    public sealed class OrganizationSettingsValidator : BaseValidator, IOrganizationSettingsValidator
    {
        public IReadOnlyList<OperationError> CanUpdate(OrganizationSettingsDto settings)
        {
            var errors = new List<OperationError>();

            if (settings == null)
            {
                return new List<OperationError>
                {
                    new OperationError("OrganisationSettings", "A OrganizationSettingsDto is required.")
                };
            }

            // Nothing is added to the errors list, so a DTO that passes TryValidateObject gets an
            // empty list back.
            var result = this.TryValidateObject(settings);
            if (result.Any())
            {
                return result;
            }

            return errors;
        }
    }
}
