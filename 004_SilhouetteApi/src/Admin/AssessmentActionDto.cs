/*
 * Request and response shape for an assessment action. The constructor starts Units as an empty
 * list, so it is non-null unless a caller replaces it. Validation attributes require Name and cap
 * Name and Description at 128 characters and Condition at 255. Optional minimum and maximum
 * definition versions bound the action.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Silhouette.Api.Admin.Dtos;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin
{
    public class AssessmentActionDto
    {
        public AssessmentActionDto()
        {
            Units = new List<UnitDto>();
        }

        public Guid? Id { get; set; }

        public AssessmentActionStatus Status { get; set; }

        [Required]
        [MaxLength(128)]
        public string Name { get; set; }

        [MaxLength(128)]
        public string Description { get; set; }

        public AssessmentActionTriggerType TriggerType { get; set; }

        [MaxLength(255)]
        public string Condition { get; set; }

        public bool AllUnits { get; set; }

        public IList<UnitDto> Units { get; set; }

        public Guid? AssessmentTypeId { get; set; }

        public AssessmentActionOutputType OutputType { get; set; }

        public AssessmentActionOutputEmailDto OutputEmail { get; set; }

        public int? MinDefinitionVersion { get; set; }

        public int? MaxDefinitionVersion { get; set; }
    }
}
