/*
 * Checks Star2 timer updates. A null DTO produces one error, and otherwise only the results of the
 * base class's TryValidateObject are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Admin;

public sealed class ScannerSettingsValidator : BaseValidator, IScannerSettingsValidator
{
    private readonly IConfigurationRepository configurationRepository;

    public ScannerSettingsValidator(IConfigurationRepository configurationRepository)
    {
        this.configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
    }

    public IReadOnlyList<OperationError> CanUpdate(Star2TimersDto star2TimersDto)
    {
        var errors = new List<OperationError>();

        if (star2TimersDto == null)
        {
            return new List<OperationError> { new OperationError(nameof(star2TimersDto), "A Star2 Timers dto is required.") };
        }

        // Rules declared on the DTO are checked by TryValidateObject. Any errors it finds are
        // returned unchanged.
        var tryValidateErrors = TryValidateObject(star2TimersDto);

        if (tryValidateErrors.Any())
        {
            return tryValidateErrors;
        }

        // An empty list means the DTO passed, and the service goes on to write the settings.
        return errors;
    }
}
