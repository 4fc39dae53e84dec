/*
 * Reads and writes the three Star2 timer settings, which are stored as string name/value pairs in
 * the Star2 configuration group. GetTimers parses each stored value as an integer and falls back
 * to a fixed default when a value is missing or not a number. Update validates the DTO, writes
 * each value under its setting name, and then calls GetTimers so the response shows what is now
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.Api.Admin.Configuration;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Admin;

public class ScannerSettingsService : IScannerSettingsService
{
    private readonly IConfigurationRepository configurationRepository;
    private readonly IScannerSettingsValidator scannerValidator;

    public ScannerSettingsService(IConfigurationRepository configurationRepository, IScannerSettingsValidator scannerValidator)
    {
        this.configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        this.scannerValidator = scannerValidator ?? throw new ArgumentNullException(nameof(scannerValidator));
    }

    public IOperationResult<Star2TimersDto> GetTimers()
    {
        var configurations = configurationRepository.GetGroup(ConfigurationConstants.ConfigurationGroup.Star2);
        var star2TimersDto = ToStar2TimersDto(configurations);
        return OperationResult<Star2TimersDto>.Ok(star2TimersDto);
    }

    private Star2TimersDto ToStar2TimersDto(IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
    {
        // Each setting is read with "" as the fallback. int.TryParse fails on "" or on text such
        // as "abc", so the default is used. For example, a stored "abc" for idle time gives 120, a
        // missing count gives 5, and a missing sleep time gives 900.
        var idleTimeNoImagesFound = int.TryParse(configurations.GetConfigurationValue("star2.idle-time-no-images-seconds", ""), out var idleTimeNoImages);
        var idleTimeoutWithImagesCountFound = int.TryParse(configurations.GetConfigurationValue("star2.idle-timeout-with-images-count", ""), out var idleTimeoutWithImages);
        var sleepTimeBeforeTurnOffFound = int.TryParse(configurations.GetConfigurationValue("star2.sleep-time-before-turn-off-seconds", ""), out var sleepTimeBeforeTurnOff);
        return new Star2TimersDto
        {
            IdleTimeNoImagesSeconds = idleTimeNoImagesFound ? idleTimeNoImages : 120,
            IdleTimeoutWithImagesCount = idleTimeoutWithImagesCountFound ? idleTimeoutWithImages : 5,
            SleepTimeBeforeTurnOffSeconds = sleepTimeBeforeTurnOffFound ? sleepTimeBeforeTurnOff : 900,
        };
    }

    public IOperationResult<Star2TimersDto> Update(Star2TimersDto star2TimersDto)
    {
        if (star2TimersDto == null)
        {
            // The null check is repeated even though the controller does it too, so callers other
            // than the controller get the same answer.
            return OperationResult<Star2TimersDto>.Error(OperationStatus.Invalid, "A Star 2 Timer DTO is required.");
        }

        var errors = scannerValidator.CanUpdate(star2TimersDto);

        if (errors.Any())
        {
            return OperationResult<Star2TimersDto>.Error(OperationStatus.Invalid, errors.ToArray());
        }

        // Configuration objects are created here only to pair each setting name with its value.
        // Each pair is written with its own repository Update call.
        var configurations = new List<Silhouette.DataAccess.Domain.Configuration>();

        // Values are written with ToString(), and GetTimers parses them back with int.TryParse.
        configurations.Add(Silhouette.DataAccess.Domain.Configuration.CreateNew(
            "star2.idle-time-no-images-seconds",
            star2TimersDto.IdleTimeNoImagesSeconds.ToString()));

        configurations.Add(Silhouette.DataAccess.Domain.Configuration.CreateNew(
            "star2.sleep-time-before-turn-off-seconds",
            star2TimersDto.SleepTimeBeforeTurnOffSeconds.ToString()));

        configurations.Add(Silhouette.DataAccess.Domain.Configuration.CreateNew(
            "star2.idle-timeout-with-images-count",
            star2TimersDto.IdleTimeoutWithImagesCount.ToString()));

        foreach (var configuration in configurations)
        {
            configurationRepository.Update(configuration.Name, configuration.Value);
        }

        // Reading back after the writes makes the response match the stored values instead of
        // echoing the request.
        return GetTimers();
    }
}
