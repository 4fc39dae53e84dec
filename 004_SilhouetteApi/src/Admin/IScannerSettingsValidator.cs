/*
 * Returns the list of errors that would block updating the given Star2 timers.
 */
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using System.Collections.Generic;

namespace Silhouette.Api.Admin;

public interface IScannerSettingsValidator
{
    IReadOnlyList<OperationError> CanUpdate(Star2TimersDto timers);
}
