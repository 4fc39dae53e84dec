/*
 * Builds the admin AssessmentActionDto for a stored action, pulling its units from the
 * repositories and, for email actions, its output email, template and recipient groups as well.
 * ToDto copies the entity fields and branches on the output type, and MapRecipientGroups turns the
 * group entities into DTOs.
 */
using Silhouette.Api.Admin.Dtos;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Api.Admin
{
    public class AssessmentActionMapper : IAssessmentActionMapper
    {
        private readonly IEmailRepository emailRepository;
        private readonly IAssessmentActionRepository assessmentActionRepository;

        public AssessmentActionMapper(IEmailRepository emailRepository,
                                      IAssessmentActionRepository assessmentActionRepository)
        {
            this.emailRepository = emailRepository ?? throw new ArgumentNullException(nameof(emailRepository));
            this.assessmentActionRepository = assessmentActionRepository ?? throw new ArgumentNullException(nameof(assessmentActionRepository));
        }

        /// <summary>
        /// Throws ArgumentNullException on a null entity. The stored definition version range is
        /// carried into the DTO, which the import path relies on when it copies the range back.
        /// </summary>
        public AssessmentActionDto ToDto(AssessmentAction assessmentAction)
        {
            if (assessmentAction == null) throw new ArgumentNullException(nameof(assessmentAction));

            var units = assessmentActionRepository.GetUnitsForAssessmentAction(assessmentAction.Id);

            // A null AllUnits on the entity maps to false.
            var dto = new AssessmentActionDto()
            {
                Id = assessmentAction.Id,
                Status = assessmentAction.Status,
                Name = assessmentAction.Name,
                Description = assessmentAction.Description,
                TriggerType = assessmentAction.TriggerType,
                Condition = assessmentAction.Condition,
                AllUnits = assessmentAction.AllUnits.GetValueOrDefault(),
                AssessmentTypeId = assessmentAction.AssessmentTypeId,
                OutputType = assessmentAction.Type,
                Units = units.Select(unit => UnitMapper.Map(unit, false)).ToList(),
                MinDefinitionVersion = assessmentAction.MinDefinitionVersion,
                MaxDefinitionVersion = assessmentAction.MaxDefinitionVersion
            };

            // None adds nothing, Email adds OutputEmail, and any other enum value throws
            // ApplicationException instead of returning a partial DTO.
            switch (dto.OutputType)
            {
                case AssessmentActionOutputType.None:
                    break;
                case AssessmentActionOutputType.Email:
                    // First takes the first output email row and throws when the action has none;
                    // any extra rows are ignored.
                    var email = assessmentActionRepository.GetAssessmentActionOutputEmailsByAssessmentAction(
                        assessmentAction.Id, false).First();
                    var emailTemplate = emailRepository.GetEmailTemplateFile(email.EmailTemplateId);
                    // A null group list from the repository becomes an empty list, so
                    // EmailRecipientGroups is never null here.
                    var recipientGroups = assessmentActionRepository.GetRecipientGroupsForAssessmentActionOutputEmail(email.Id) ?? new List<RecipientGroup>();
                    {
                        // A missing creation time maps to DateTime.MinValue, and ".cshtml" is
                        // appended to the stored file name, so "Welcome" becomes "Welcome.cshtml".
                        dto.OutputEmail = new AssessmentActionOutputEmailDto
                        {
                            Id = email.Id,
                            AttachReport = email.AttachReport.GetValueOrDefault(),
                            EmailTemplate = new EmailTemplateDto
                            {
                                Id = emailTemplate.Id,
                                CreatedDateTime = emailTemplate.CreatedDateTime ?? DateTime.MinValue,
                                FileName = $"{emailTemplate.FileName}.cshtml",
                                DisplayFilename = emailTemplate.DisplayFilename,
                                Subject = emailTemplate.Subject
                            },
                            EmailRecipientGroups = MapRecipientGroups(recipientGroups)
                        };
                    }
                    break;
                default: throw new ApplicationException($"Unknown assessment action output type {dto.OutputType}");

            }

            return dto;
        }

        /// <summary>
        /// Returns an empty list for null input, so the result can always be enumerated.
        /// </summary>
        private static IList<EmailRecipientGroupDto> MapRecipientGroups(
            IList<RecipientGroup> recipientGroups)
        {
            var groups = new List<EmailRecipientGroupDto>();

            if (recipientGroups != null)
            {
                groups.AddRange(recipientGroups.Select(recipientGroup =>
                    new EmailRecipientGroupDto
                    {
                        Id = recipientGroup.Id,
                        Name = recipientGroup.Name,
                        Description = recipientGroup.Description
                    }));
            }

            return groups;
        }
    }
}
