/*
 * Produces lists of OperationError for camera network create, update and delete requests, where an
 * empty list means the operation may proceed. Create and update first return any errors from the
 * base class's TryValidateObject on their own. They then check the network type and whether the
 * description is free, collecting several errors at once. Update also requires an Id that exists
 * in the repository. Delete only checks existence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Admin;

public sealed class CameraNetworkValidator : BaseValidator, ICameraNetworkValidator
{
    private readonly ICameraNetworkRepository networkRepository;

    public CameraNetworkValidator(ICameraNetworkRepository networkRepository)
    {
        this.networkRepository = networkRepository ?? throw new ArgumentNullException(nameof(networkRepository));
    }

    public IReadOnlyList<OperationError> CanUpdate(CameraNetworkDto networkDto)
    {
        // Errors are gathered here from this point on. The earlier exits return a one-item list or
        // the annotation errors directly.
        var errors = new List<OperationError>();

        if (networkDto == null)
        {
            return new List<OperationError> { new OperationError(nameof(networkDto), "A Network is required.") };
        }

        var tryValidateErrors = TryValidateObject(networkDto);

        if (tryValidateErrors.Any())
        {
            return tryValidateErrors;
        }

        // Guid.Empty is treated the same as a missing Id.
        if (!networkDto.Id.HasValue || networkDto.Id == Guid.Empty)
        {
            errors.Add(new OperationError(nameof(CameraNetworkDto.Id), "A Network Id is required."));
            return errors;
        }

        var network = networkRepository.Get(networkDto.Id.Value);
        if (network == null)
        {
            errors.Add(new OperationError(nameof(CameraNetworkDto.Id), "The Network Id is invalid."));
            return errors;
        }

        var networkTypeError = ValidateCameraNetwork(networkDto);
        if (networkTypeError != null)
        {
            errors.Add(networkTypeError);
        }

        // The description is compared after trimming, so leading and trailing spaces cannot be
        // used to get past the uniqueness check.
        var networkDescription = networkDto.NetworkDescription.Trim();

        // The duplicate lookup runs only when the description actually changed. For example,
        // stored "Lab" and input " lab " trim to "lab", compare equal ignoring case, and skip the
        // lookup.
        if (!string.Equals(networkDescription, network.Row.networkDescription, StringComparison.CurrentCultureIgnoreCase))
        {
            var existingNetwork = networkRepository.Get(networkDescription);

            // A match on the network's own id is ignored, so re-saving its current name is
            // allowed.
            if (existingNetwork != null && existingNetwork.Id != network.Id)
            {
                errors.Add(new OperationError(nameof(CameraNetworkDto.NetworkDescription),
                    "The Network description has already been used."));
            }
        }

        return errors;
    }

    public IReadOnlyList<OperationError> CanDelete(Guid id)
    {
        var errors = new List<OperationError>();

        var network = networkRepository.Get(id);
        if (network == null)
        {
            errors.Add(new OperationError(nameof(id), "The Network Id is invalid."));
        }

        return errors;
    }

    public IReadOnlyList<OperationError> CanCreate(CameraNetworkDto networkDto)
    {
        var errors = new List<OperationError>();

        if (networkDto == null)
        {
            return new List<OperationError> { new OperationError(nameof(networkDto), "A Network is required.") };
        }

        var tryValidateErrors = TryValidateObject(networkDto);

        if (tryValidateErrors.Any())
        {
            return tryValidateErrors;
        }

        // The key is required only on create. CanUpdate does not require it.
        if (string.IsNullOrWhiteSpace(networkDto.NetworkKey))
        {
            errors.Add(new OperationError(nameof(CameraNetworkDto.NetworkKey), "The Network key is required for a new network"));
        }

        var networkTypeError = ValidateCameraNetwork(networkDto);
        if (networkTypeError != null)
        {
            errors.Add(networkTypeError);
        }

        // A new network's trimmed description must not match any existing one. The lookup is by
        // the trimmed text.
        var networkDescription = networkDto.NetworkDescription.Trim();
        var existingNetwork = networkRepository.Get(networkDescription);

        if (existingNetwork != null)
        {
            errors.Add(new OperationError(nameof(CameraNetworkDto.NetworkDescription), "The Network description has already been used."));
        }

        return errors;
    }

    private OperationError ValidateCameraNetwork(CameraNetworkDto networkDto)
    {
        // IsEnumDefined fails for any value that has no matching NetworkType member, so
        // out-of-range numbers are rejected.
        if (!typeof(NetworkType).IsEnumDefined(networkDto.NetworkType))
        {
            return new OperationError(nameof(CameraNetworkDto.NetworkType), "The Network type is invalid.");
        }

        return null;
    }
}
