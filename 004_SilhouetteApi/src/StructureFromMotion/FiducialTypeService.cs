/*
 * Implements listing, lookup, creation, update, deletion and default selection of fiducial types
 * on top of IFiducialTypeRepository, and uses AutoMapper to turn domain records into DTOs. Every
 * method returns an IOperationResult instead of throwing: Fail with a message for bad input,
 * NotFound for a missing record, and Ok with the mapped record otherwise. Methods that take an id
 * reject Guid.Empty first, then load the stored record and check it before calling the repository
 * to write.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AutoMapper;

using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.StructureFromMotion;

public class FiducialTypeService : IFiducialTypeService
{
    private readonly IMapper                   mapper;
    private readonly IFiducialTypeRepository  fiducialRepository;

    public FiducialTypeService(IMapper mapper, IFiducialTypeRepository fiducialRepository)
    {
        // Both dependencies are required, so a null fails at construction instead of at the first
        // call.
        this.mapper            = mapper ?? throw new ArgumentNullException(nameof(mapper));
        this.fiducialRepository = fiducialRepository ?? throw new ArgumentNullException(nameof(fiducialRepository));
    }

    #region other

    /// <summary>
    /// When includeDisabled is false, only records whose Enabled is true are kept; the filter is
    /// applied before mapping, so an empty result maps to an empty list and still returns Ok.
    /// </summary>
    public IOperationResult<IList<FiducialTypeDto>> GetAll(bool includeDisabled)
    {
        IEnumerable<Silhouette.DataAccess.Domain.FiducialType> records = fiducialRepository.GetAll();

        if (!includeDisabled)
        {
            records = records.Where(f => f.Enabled);
        }

        var fiducials = this.mapper.Map<IList<FiducialTypeDto>>(records);

        return OperationResult<IList<FiducialTypeDto>>.Ok(fiducials);
    }

    /// <summary>
    /// Loads through GetWithAdditionalProperties, the same call Delete uses to read IsUsed, and
    /// maps the record to the details DTO; an unknown id gives NotFound.
    /// </summary>
    public IOperationResult<FiducialTypeDetailsDto> Get(Guid id)
    {
        var record = fiducialRepository.GetWithAdditionalProperties(id);

        if (record is null)
        {
            return OperationResult<FiducialTypeDetailsDto>.Error(OperationStatus.NotFound);
        }

        var fiducial = this.mapper.Map<FiducialTypeDetailsDto>(record);

        return OperationResult<FiducialTypeDetailsDto>.Ok(fiducial);
    }

    /// <summary>
    /// Guid.Empty is rejected before any lookup; the record comes from GetWithAdditionalProperties
    /// because the guard below reads IsUsed from it.
    /// </summary>
    public IOperationResult Delete(Guid id)
    {
        if (id == Guid.Empty)
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.Fail, "An id is required.");
        }
        var fiducial = fiducialRepository.GetWithAdditionalProperties(id);
        if (fiducial is null)
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.NotFound);
        }

        // A system default or a type already used on a capture cannot be deleted, and both cases
        // return the same message.
        if (fiducial.IsSystemDefault || fiducial.IsUsed)
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.Fail, "Reference sticker is in use.");
        }

        fiducialRepository.Delete(id);

        return OperationResult.Ok();
    }

    public IOperationResult<FiducialTypeDto> Create(FiducialTypeDto dto)
    {
        var validateResult = ValidateFiducialData(dto);
        if (validateResult is not null)
        {
            return validateResult;
        }

        // The new record is made system default only when no existing record is both default and
        // enabled, so the first type created takes the role; callers cannot ask for it, because
        // validation rejects IsSystemDefault.
        var makeDefault = !fiducialRepository.GetAll().Any(f => f.IsSystemDefault && f.Enabled);

        // The null-forgiving operators rest on validation: ShortName and Brand are known to be
        // non-blank, while the supplier and purchasing texts pass validation even when null.
        var created = this.fiducialRepository.Create(
            dto.ShortName!,
            dto.Brand!,
            dto.SupplierDescription!,
            dto.Diameter,
            dto.PurchasingDetails!,
            makeDefault);

        var record = this.mapper.Map<FiducialTypeDto>(created);

        return OperationResult<FiducialTypeDto>.Ok(record);
    }

    public IOperationResult<FiducialTypeDto> Update(Guid id, FiducialTypeDto dto)
    {
        if (id == Guid.Empty)
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.Fail, "An id is required.");
        }
        // Plain Get is enough here, because the update check reads only IsSystemDefault and
        // Enabled from the stored record.
        var fiducial = fiducialRepository.Get(id);
        if (fiducial is null)
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.NotFound);
        }

        var validateResult = ValidateFiducialDataUpdate(dto, fiducial);
        if (validateResult is not null)
        {
            return validateResult;
        }

        // Diameter and the default flag are not passed, so only the names, the two texts and
        // Enabled reach the repository.
        var updated = this.fiducialRepository.Update(id, dto.ShortName!, dto.Brand!, dto.SupplierDescription!, dto.PurchasingDetails!, dto.Enabled!);

        var record = this.mapper.Map<FiducialTypeDto>(updated);

        return OperationResult<FiducialTypeDto>.Ok(record);
    }

    /// <summary>
    /// Only the id and the record's existence are checked before the repository call builds the
    /// returned record.
    /// </summary>
    public IOperationResult<FiducialTypeDto> MakeDefault(Guid id)
    {
        if (id == Guid.Empty)
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.Fail, "An id is required.");
        }
        var fiducial = fiducialRepository.Get(id);
        if (fiducial is null)
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.NotFound);
        }

        var updated = fiducialRepository.MakeDefault(id);

        var record = this.mapper.Map<FiducialTypeDto>(updated);

        return OperationResult<FiducialTypeDto>.Ok(record);
    }

    /// <summary>
    /// Returns null when the DTO passes, or the error for the first rule it breaks, so the order of
    /// the checks decides which message the caller sees; a create payload must not carry an Id.
    /// </summary>
    private static IOperationResult<FiducialTypeDto>? ValidateFiducialData(FiducialTypeDto dto)
    {
        if (dto is null)
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.Fail, "Reference sticker information not provided.");
        }

        if (dto.Id is not null)
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.Fail, "An id should not be provided.");
        }

        if (string.IsNullOrWhiteSpace(dto.ShortName))
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.Fail, "A short name is required.");
        }

        if (dto.ShortName.Length > 20)
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.Fail, "The short name is too long (max 20 characters).");
        }

        if (string.IsNullOrWhiteSpace(dto.Brand))
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.Fail, "A brand is required.");
        }

        if (dto.Brand.Length > 50)
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.Fail, "The brand is too long (max 50 characters).");
        }

        // A null supplier description or null purchasing details passes, since a lifted comparison
        // with null is false; only text over 500 characters fails.
        if (dto.SupplierDescription?.Length > 500)
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.Fail, "The supplier description is too long (max 500 characters).");
        }

        if (dto.PurchasingDetails?.Length > 500)
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.Fail, "The purchasing details is too long (max 500 characters).");
        }

        // The bounds are inclusive, in millimetres: 10 and 20 pass, while 9.99 and 20.01 fail.
        if (dto.Diameter < 10 || dto.Diameter > 20)
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.Fail, $"The diameter should be between 10mm and 20mm (received {dto.Diameter}mm).");
        }

        // Rejects more than two decimal places: 12.34 rounds to itself and passes, while 12.345
        // rounds to 12.34 and fails.
        if (decimal.Round(dto.Diameter, 2) != dto.Diameter)
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.Fail, "The diameter should have up to 2 decimals.");
        }

        if (dto.IsSystemDefault)
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.Fail, "A new record must not be initially set as System Default.");
        }

        // Enabled is a plain bool, so this is Enabled == false; a new type must start enabled.
        if (dto.Enabled is false)
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.Fail, "The status must be enabled.");
        }

        return null;
    }

    private static IOperationResult<FiducialTypeDto>? ValidateFiducialDataUpdate(FiducialTypeDto dto, Silhouette.DataAccess.Domain.FiducialType fiducialType)
    {
        if (dto is null)
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.Fail, "Reference sticker information not provided.");
        }

        // A default type's Enabled cannot change: for a stored default that is enabled, a DTO with
        // Enabled false is rejected and one with true passes; a type that is not default may
        // switch freely.
        if (fiducialType.IsSystemDefault && dto.Enabled != fiducialType.Enabled)
        {
            return OperationResult<FiducialTypeDto>.Error(OperationStatus.Fail, "Status cannot be changed when sticker is System Default.");
        }

        return null;
    }

    #endregion
}
