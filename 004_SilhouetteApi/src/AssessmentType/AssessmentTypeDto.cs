/*
 * Transfer shapes for assessment types: AssessmentTypeDto holds one version of a type's definition
 * with its attribute sets, image attribute summaries and optional statistics, and
 * AssessmentTypeStatistics summarises its publishing state.
 */
using Silhouette.Api.AssessmentDefinitions.Dtos;
using Silhouette.DataAccess.Domain;
using static Silhouette.DataAccess.Domain.AssessmentType;
using NodaTime;
using System;
using System.ComponentModel.DataAnnotations;

namespace Silhouette.Api.AssessmentType
{
    public class AssessmentTypeStatistics
    {
        public int PublishedCount { get; set; }

        public bool DraftIsModified { get; set; }

        public bool Active { get; set; }
    }
    
    public class AssessmentTypeDto
    {
        /// <summary>
        /// Must be null when creating through POST and must equal the route id on PUT;
        /// AssessmentTypeController rejects either mismatch as Invalid.
        /// </summary>
        public Guid? Id { get; set; }
        
        public int DefinitionVersion { get; set; }

        public AssessmentTypeVersionType VersionType { get; set; }
       
        public string Name { get; set; }

        public string Description { get; set; }

        public string Abbreviation { get; set; }

        public Silhouette.DataAccess.Domain.AssessmentType.Type Type { get; set; }

        public short ApplicationRights { get; set; }
        
        public Guid? ReportTemplateId { get; set; }

        public OffsetDateTime? PublishedDate { get; set; }

        public OffsetDateTime? RetiredDate { get; set; }

        public bool CanIncludeInProgressNote { get; set; }

        /// <summary>
        /// Data-annotation validation caps the template at 2048 characters.
        /// </summary>
        [MaxLength(2048)]
        public string ReportNameTemplate { get; set; }
       
        public AttributeSetDto[] AttributeSets { get; set; }

        public ImageAttributeSummaryDto[] ImageAttributeTypes { get; set; }

        public AssessmentTypeStatistics Statistics { get; set; }
        
        public bool IsAllNotesIncluded { get; set; }
    }
}
