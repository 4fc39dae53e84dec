/*
 * Reads and updates the Star2 scanner timer settings, and the update returns the resulting timers.
 */
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Admin;

public interface IScannerSettingsService
{
    IOperationResult<Star2TimersDto> GetTimers();
    IOperationResult<Star2TimersDto> Update(Star2TimersDto star2TimersDto);
}
