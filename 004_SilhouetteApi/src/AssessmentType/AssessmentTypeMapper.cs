/*
 * Turns one AssessmentTypeVersion into an AssessmentTypeDto by copying its scalar fields. Extra
 * lookups run only when the matching AssessmentTypeMapperOptions flag is set: visible image
 * attributes, type-wide statistics and attribute sets. Each optional section stays null when its
 * flag is absent, so callers pay for those queries only when they ask for them. Attribute-set and
 * image lookups are keyed by the version Id. Statistics are computed across every version of the
 * assessment type, using the publish service and the assessment repository.
 */
using AutoMapper;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using System;
using System.Linq;
using Silhouette.Api.AssessmentDefinitions.Dtos;

namespace Silhouette.Api.AssessmentType
{
    public sealed class AssessmentTypeMapper : IAssessmentTypeMapper
    {
        private readonly IMapper mapper;
        private readonly IAssessmentTypeVersionPublishService publishService;
        private readonly IAttributeRepository attributeRepository;
        private readonly IAssessmentRepository assessmentRepository;

        /// <summary>
        /// All four dependencies are required, so a null one fails here at construction rather than
        /// later inside Map.
        /// </summary>
        public AssessmentTypeMapper(IMapper mapper, IAssessmentTypeVersionPublishService publishService,
            IAttributeRepository attributeRepository, IAssessmentRepository assessmentRepository)
        {
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            this.publishService = publishService ?? throw new ArgumentNullException(nameof(publishService));
            this.attributeRepository = attributeRepository ?? throw new ArgumentNullException(nameof(attributeRepository));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
        }

        public AssessmentTypeDto Map(AssessmentTypeVersion assessmentTypeVersion,
            AssessmentTypeMapperOptions options = AssessmentTypeMapperOptions.None)
        {
            var imageAttributes = default(System.Collections.Generic.IReadOnlyList<AttributeType>);
            // Image attributes are gathered only for Inspection and Assessment types. For any
            // other type the flag is ignored and the list stays null, although it is still passed
            // to the mapper below.
            if (options.HasFlag(AssessmentTypeMapperOptions.ImageAttributes) &&
                (assessmentTypeVersion.AssessmentTypeType == Silhouette.DataAccess.Domain.AssessmentType.Type.Inspection || assessmentTypeVersion.AssessmentTypeType == Silhouette.DataAccess.Domain.AssessmentType.Type.Assessment))
            {
                // Keeps only the visible Image-typed attributes of this exact version, and
                // materialises them so the mapping below enumerates a fixed list.
                imageAttributes = AttributeType.SelectByAssessmentTypeVersion(assessmentTypeVersion.Id,
                        AttributeTypeDataType.Image)
                    .Where(at => at.IsVisible)
                    .ToList();
            }

            var statistics = default(AssessmentTypeStatistics);
            if (options.HasFlag(AssessmentTypeMapperOptions.Statistics))
            {
                statistics = this.CalculateStatistics(assessmentTypeVersion.AssessmentTypeId);
            }

            // Attribute sets are fetched by version Id, so two versions of one type can return
            // different sets.
            var attributeSetDtos = options.HasFlag(AssessmentTypeMapperOptions.AttributeSets)
                ? this.attributeRepository.GetAttributeSets(assessmentTypeVersion.Id)
                : null;

            // Id is the assessment type's Id, not the version's, so every version of one type maps
            // to the same Id. ApplicationRights is narrowed to short, and AttributeSets is
            // projected into a new array only when sets were fetched.
            return new AssessmentTypeDto
            {
                Id = assessmentTypeVersion.AssessmentTypeId,
                DefinitionVersion = assessmentTypeVersion.DefinitionVersion,
                VersionType = assessmentTypeVersion.VersionType,
                Type = assessmentTypeVersion.AssessmentTypeType,
                Name = assessmentTypeVersion.Name,
                Description = assessmentTypeVersion.Description,
                Abbreviation = assessmentTypeVersion.Abbreviation,
                ApplicationRights = (short)assessmentTypeVersion.ApplicationRights,
                ReportTemplateId = assessmentTypeVersion.ReportTemplateId,
                ReportNameTemplate = assessmentTypeVersion.ReportNameTemplate,
                PublishedDate = assessmentTypeVersion.PublishDate?.ToOffsetDateTimeInUtc(),
                RetiredDate = assessmentTypeVersion.RetiredDate?.ToOffsetDateTimeInUtc(),
                CanIncludeInProgressNote = assessmentTypeVersion.CanIncludeInProgressNote,
                AttributeSets = attributeSetDtos?.Select(set => new AttributeSetDto
                {
                    Id = set.Id,
                    Name = set.Name,
                    AttributeSetKey = set.AttributeSetKey,
                    Description = set.Description,
                    ViewerInfo = set.ViewerInfo,
                    EditorInfo = set.EditorInfo,
                    PublishedDate = set.PublishDate,
                    Type = set.AttributeSetType
                }).ToArray(),
                ImageAttributeTypes = this.mapper?.Map<ImageAttributeSummaryDto[]>(imageAttributes),
                Statistics = statistics,
                IsAllNotesIncluded = assessmentTypeVersion.IsAllNotesIncluded
            };
        }

        /// <summary>
        /// Derives statistics from all versions of the type: PublishedCount counts the non-draft
        /// versions, and Active is true if any version is active. For example, three versions of
        /// which one is a draft give a PublishedCount of 2. With no versions at all, the count is 0
        /// and Active is false.
        /// </summary>
        private AssessmentTypeStatistics CalculateStatistics(Guid assessmentTypeId)
        {
            var draftModified = this.publishService.DraftIsModified(assessmentTypeId);

            var assessmentTypeVersions = this.assessmentRepository.GetAssessmentTypeVersions(assessmentTypeId);
            var publishedCount = assessmentTypeVersions.Count(at => !at.IsDraft());
            var activeVersionExists = assessmentTypeVersions.Any(at => at.IsActive());

            return new AssessmentTypeStatistics
            {
                DraftIsModified = draftModified,
                Active = activeVersionExists,
                PublishedCount = publishedCount
            };
        }
    }
}
