/*
 * Carries out camera network operations for the controller. Writes are checked by
 * ICameraNetworkValidator, stored through ICameraNetworkRepository, and the stored result is read
 * back through CameraNetworkMapper. Failures come back as Invalid or NotFound operation results
 * rather than exceptions. Update and Delete check that the network exists before validating, so an
 * unknown id yields NotFound instead of a validation error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Admin;

public class CameraNetworkService : ICameraNetworkService
{
    private readonly ICameraNetworkRepository networkRepository;
    private readonly ICameraNetworkValidator networkValidator;

    public CameraNetworkService(ICameraNetworkRepository networkRepository, ICameraNetworkValidator networkValidator)
    {
        this.networkRepository = networkRepository ?? throw new ArgumentNullException(nameof(networkRepository));
        this.networkValidator = networkValidator ?? throw new ArgumentNullException(nameof(networkValidator));
    }

    public IOperationResult<IList<CameraNetworkDto>> Get(int page, int pageSize)
    {
        // PaginationHelper converts the page number and page size into the offset and fetch count
        // that the repository query expects.
        var pagination = PaginationHelper.GetFetchOffSet(page, pageSize);

        var networks = networkRepository.Get(pagination.Offset, pagination.Fetch).Select(network =>
        {
            return CameraNetworkMapper.Map(network);
        }).ToList();

        // The list is always returned as success. A page past the end simply gives an empty list.
        return OperationResult<IList<CameraNetworkDto>>.Ok(networks);
    }

    public IOperationResult<CameraNetworkDto> Get(Guid id)
    {
        var network = networkRepository.Get(id);

        if (network == null)
        {
            return OperationResult<CameraNetworkDto>.Error(OperationStatus.NotFound);
        }

        var networkDto = CameraNetworkMapper.Map(network);
        return OperationResult<CameraNetworkDto>.Ok(networkDto);
    }

    public IOperationResult<CameraNetworkDto> Create(CameraNetworkDto cameraNetworkDto)
    {
        // No null check is needed before this call: CanCreate returns an error for a null DTO, so
        // the method exits before dereferencing it.
        var errors = networkValidator.CanCreate(cameraNetworkDto);

        if (errors.Any())
        {
            return OperationResult<CameraNetworkDto>.Error(OperationStatus.Invalid, errors.ToArray());
        }

        // The cast to NetworkType relies on CanCreate having already rejected values that are not
        // defined in the enum.
        var newNetwork = networkRepository.Create(cameraNetworkDto.NetworkDescription, (NetworkType)cameraNetworkDto.NetworkType, cameraNetworkDto.NetworkSSID, cameraNetworkDto.NetworkKey);

        var networkDto = CameraNetworkMapper.Map(newNetwork);
        return OperationResult<CameraNetworkDto>.Ok(networkDto);
    }

    public IOperationResult<CameraNetworkDto> Update(CameraNetworkDto cameraNetworkDto)
    {
        // The null and Id checks are repeated here so the service keeps its rules when it is
        // called from somewhere other than the controller.
        if (cameraNetworkDto == null)
        {
            return OperationResult<CameraNetworkDto>.Error(OperationStatus.Invalid, new OperationError(nameof(cameraNetworkDto), "Please provided a network to update."));
        }

        if (!cameraNetworkDto.Id.HasValue)
        {
            return OperationResult<CameraNetworkDto>.Error(OperationStatus.Invalid, new OperationError(nameof(cameraNetworkDto.Id), "An Id must be provided to update a network."));
        }

        // Existence is checked first so that a missing network reports NotFound. CanUpdate would
        // otherwise report the same case as an Invalid id.
        var existingNetwork = networkRepository.Get(cameraNetworkDto.Id.Value);

        if (existingNetwork == null)
        {
            return OperationResult<CameraNetworkDto>.Error(OperationStatus.NotFound);
        }

        var errors = networkValidator.CanUpdate(cameraNetworkDto);

        if (errors.Any())
        {
            return OperationResult<CameraNetworkDto>.Error(OperationStatus.Invalid, errors.ToArray());
        }

        // The Id comes from the DTO, which has already been checked for presence and existence.
        var updatedNetwork = networkRepository.Update(cameraNetworkDto.Id.Value,
            cameraNetworkDto.NetworkDescription, (NetworkType)cameraNetworkDto.NetworkType,
            cameraNetworkDto.NetworkSSID, cameraNetworkDto.NetworkKey);

        var networkDto = CameraNetworkMapper.Map(updatedNetwork);

        return OperationResult<CameraNetworkDto>.Ok(networkDto);
    }

    public IOperationResult Delete(Guid id)
    {
        var existingNetwork = networkRepository.Get(id);
        if (existingNetwork == null)
        {
            return OperationResult.Error(OperationStatus.NotFound);
        }

        // CanDelete repeats the lookup by id. Any errors it returns become an Invalid result, and
        // the delete is skipped.
        var canDeleteResult = networkValidator.CanDelete(existingNetwork.Id);

        if (canDeleteResult.Any())
        {
            return OperationResult.Error(OperationStatus.Invalid, canDeleteResult.ToArray());
        }

        networkRepository.Delete(id);

        return OperationResult.Ok(); //Success
    }
}
