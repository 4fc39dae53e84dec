/*
 * Serves search definitions and per-user default unit filters for patient search. GetBySearchType
 * loads the attribute types and lookups for a search type and joins them. It then pairs each
 * stored search definition with its attribute type and maps the pair to a DTO. The unit filter
 * methods look the user up first and return an InvalidArgument result, not an exception, when the
 * user is unusable.
 */
using AutoMapper;
using Silhouette.Api.AssessmentDefinitions;
using Silhouette.Api.AssessmentDefinitions.Dtos;
using Silhouette.Common;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Api.SearchDefinition
{
    /// <summary>
    /// One search definition as returned to clients: its search type, position, filter flag and the
    /// mapped attribute definition.
    /// </summary>
    public class SearchDefinitionDto
    {
        public Silhouette.DataAccess.DataTypes.SearchDefinitionType SearchType { get; set; }

        public int OrderIndex { get; set; }

        public bool IsFilter { get; set; }

        public AttributeDefinitionDto AttributeType { get; set; }
    }

    public class SearchDefinitionService : ISearchDefinitionService
    {
        private readonly IDefaultUnitFilterRepository defaultUnitFilterRepository;
        private readonly IMapper mapper;
        private readonly IAttributeRepository attributeRepository;
        private readonly ISearchDefinitionRepository searchDefinitionRepository;
        private readonly IStaffUserRepository staffUserRepository;

        public SearchDefinitionService(
            ISearchDefinitionRepository searchDefinitionRepository,
            IStaffUserRepository staffUserRepository,
            IDefaultUnitFilterRepository defaultUnitFilterRepository,
            IMapper mapper,
            IAttributeRepository attributeRepository)
        {
            this.searchDefinitionRepository = searchDefinitionRepository ?? throw new ArgumentNullException(nameof(searchDefinitionRepository));
            this.staffUserRepository = staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));
            this.defaultUnitFilterRepository = defaultUnitFilterRepository ?? throw new ArgumentNullException(nameof(defaultUnitFilterRepository));
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            this.attributeRepository = attributeRepository ?? throw new ArgumentNullException(nameof(attributeRepository));
        }

        public IOperationResult<IReadOnlyList<SearchDefinitionDto>> GetBySearchType(Silhouette.DataAccess.DataTypes.SearchDefinitionType searchDefinitionType)
        {
            var attributeTypes = attributeRepository.GetAttributeTypesBySearchDefinitionType(searchDefinitionType);
            var attributeLookups = attributeRepository.GetAttributeLookupsBySearchDefinitionType(searchDefinitionType);
            // Fills the attribute types' child collections from the loaded lookups, with an empty
            // set of image capture validations. This must happen before the mapping below reads
            // these types.
            AttributeType.SetAttributeTypeChildCollections(attributeTypes, attributeLookups, Array.Empty<ImageCaptureValidation>(), Unit.SelectAllClinicallyVisibleToCurrentUser);


            // Results keep the repository's order; OrderIndex is copied, not sorted on. ToList
            // runs Map at once, so one definition whose attribute type is missing makes the whole
            // call throw.
            var searchDefinitions = searchDefinitionRepository
                .GetBySearchType(searchDefinitionType)
                .Select(definitionAttributeType => Map(definitionAttributeType, attributeTypes))
                .ToList();

            return OperationResult<IReadOnlyList<SearchDefinitionDto>>.Ok(searchDefinitions);
        }

        public IOperationResult SavePatientSearchUnitFilterDefaults(Guid userId, DefaultUnitFilterDto filter)
        {
            var staffUser = staffUserRepository.Get(userId, false);
            if (staffUser == null)
            {
                return OperationResult.Error(
                    OperationStatus.InvalidArgument,
                    new OperationError(nameof(userId), "Invalid user."));
            }
            // Only saving checks the user type: home users can still read their defaults through
            // GetPatientSearchUnitFilterDefaults.
            if (staffUser.Type == UserType.HomeUser)
            {
                return OperationResult.Error(
                    OperationStatus.InvalidArgument,
                    new OperationError(nameof(userId), "This operation is not available for Home Users."));
            }
            // Units is copied to an array; the shortlist flag and date of birth go to the
            // repository as given.
            defaultUnitFilterRepository.SaveDefaultUnitFilter(userId, filter.Units.ToArray(), filter.ApplyShortlistFilter, filter.DateOfBirth);
            return OperationResult.Ok();
        }

        public IOperationResult<DefaultUnitFilterDto> GetPatientSearchUnitFilterDefaults(Guid userId)
        {
            var staffUser = staffUserRepository.Get(userId, false);
            if (staffUser == null)
            {
                return OperationResult<DefaultUnitFilterDto>.Error(
                    OperationStatus.InvalidArgument,
                    new OperationError(nameof(userId), "Invalid user."));
            }

            var defaultUnitFilter = defaultUnitFilterRepository.GetByUserId(userId);
            // A user with no stored filter gets a new, default-valued DTO rather than an error.
            var defaultFilterDto = defaultUnitFilter != null ? this.mapper.Map<DefaultUnitFilterDto>(defaultUnitFilter) : new DefaultUnitFilterDto();
            return OperationResult<DefaultUnitFilterDto>.Ok(defaultFilterDto);
        }

        private SearchDefinitionDto Map(SearchDefinitionAttributeType searchDefinitionAttributeType, IReadOnlyCollection<AttributeType> attributeTypes)
        {
            // Each definition scans the loaded types linearly, so the cost grows with definitions
            // times attribute types.
            var attributeType = attributeTypes.FirstOrDefault(at => at.Id == searchDefinitionAttributeType.AttributeTypeId);
            if (attributeType == null)
            {
                // This exception carries both ids and propagates out of GetBySearchType; it is not
                // turned into an operation result.
                throw new ApplicationException($"Invalid search definition '{searchDefinitionAttributeType.Id}'. Unable to find AttributeType '{searchDefinitionAttributeType.AttributeTypeId}'");
            }

            var searchDefinitionDto = new SearchDefinitionDto
            {
                SearchType = searchDefinitionAttributeType.SearchType,
                OrderIndex = searchDefinitionAttributeType.OrderIndex,
                IsFilter = searchDefinitionAttributeType.IsFilter,
                AttributeType = AttributeMapper.Map(attributeType),
            };

            return searchDefinitionDto;
        }
    }
}
