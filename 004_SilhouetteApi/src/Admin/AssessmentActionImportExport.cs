/*
 * Moves an assessment type's actions between the database and an import/export payload, along with
 * the .cshtml email template files those actions reference. Export reads the type's actions from
 * the repositories and turns each one into an AssessmentActionImportDto with its units and email
 * output. It then reads each referenced template file from disk, once per file name. Import walks
 * the payload's actions in order: for an email action it first updates the template from the
 * matching file bytes, then maps the action to an AssessmentActionDto and creates or updates it
 * through the action service. Any failed step throws, which stops the remaining actions.
 */
using Silhouette.Api.AssessmentType;
using Silhouette.Api.Admin.EmailTemplate;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared;
using System;
using System.IO;
using System.IO.Abstractions;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Api.Admin
{
    public sealed class AssessmentActionImportExport : IAssessmentActionImportExport
    {
        private readonly IAssessmentActionService assessmentActionService;
        private readonly IEmailTemplateService emailTemplateService;
        private readonly IAssessmentActionRepository assessmentActionRepository;
        private readonly IEmailRepository emailRepository;
        private readonly IUnitRepository unitRepository;
        private readonly IRecipientGroupRepository recipientGroupRepository;
        /// <summary>
        /// Resolves the on-disk path of a template file by its stored file name during export.
        /// </summary>
        private readonly IDirectoryManager directoryManager;
        /// <summary>
        /// File abstraction used for the existence check and for reading template bytes during
        /// export.
        /// </summary>
        private readonly IFileSystem fileSystem;

        public AssessmentActionImportExport(
            IDirectoryManager directoryManager,
            IFileSystem fileSystem,
            IAssessmentActionService assessmentActionService,
            IEmailTemplateService emailTemplateService,
            IAssessmentActionRepository assessmentActionRepository,
            IEmailRepository emailRepository,
            IUnitRepository unitRepository,
            IRecipientGroupRepository recipientGroupRepository)
        {
            // Each dependency is required, so a null argument throws ArgumentNullException at
            // construction rather than failing partway through an import or export.
            this.assessmentActionService = assessmentActionService ?? throw new ArgumentNullException(nameof(assessmentActionService));
            this.emailTemplateService = emailTemplateService ?? throw new ArgumentNullException(nameof(emailTemplateService));
            this.assessmentActionRepository = assessmentActionRepository ?? throw new ArgumentNullException(nameof(assessmentActionRepository));
            this.emailRepository = emailRepository ?? throw new ArgumentNullException(nameof(emailRepository));
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.unitRepository = unitRepository ?? throw new ArgumentNullException(nameof(unitRepository));
            this.recipientGroupRepository = recipientGroupRepository ?? throw new ArgumentNullException(nameof(recipientGroupRepository));
        }

        public void Import(AssessmentTypeImportExportFileContent content)
        {
            if (content == null) throw new ArgumentNullException(nameof(content));
            // AssessmentTypeImportDto is dereferenced without a check, so the payload must carry
            // it; its AssessmentTypeId is used for every imported action and template.
            var assessmentTypeId = content.AssessmentTypeImportDto.AssessmentTypeId;
            var assessmentActionImportDtos = content.AssessmentTypeImportDto.AssessmentActions;
            // A null or empty action list is a no-op, so any templates in the payload are left
            // untouched as well.
            if (assessmentActionImportDtos == null || !assessmentActionImportDtos.Any())
            {
                return;
            }

            foreach (var assessmentActionImportDto in assessmentActionImportDtos)
            {
                EmailTemplateDto emailTemplateDto = null;
                // FileName is held without an extension; a null anywhere along this chain means
                // the action has no template to import, and emailTemplateDto stays null.
                var templateNameWithoutExtension = assessmentActionImportDto.OutputEmail?.EmailTemplate?.FileName;
                if (templateNameWithoutExtension != null)
                {
                    var templateNameWithExtension = $"{templateNameWithoutExtension}.cshtml";
                    // Matching is exact and case-sensitive on the full name: FileName "Welcome"
                    // looks for an entry named "Welcome.cshtml".
                    var emailTemplatesInImport = content.EmailTemplates.Where(template => template.Name == templateNameWithExtension).ToList();
                    // Both zero and several matching entries reject the payload; a payload holding
                    // Welcome.cshtml twice reports "2 found".
                    if (emailTemplatesInImport.Count != 1)
                    {
                        throw new ValidationException($"Expected a single email template named '{templateNameWithExtension}' in the zip file. {emailTemplatesInImport.Count} found.");
                    }

                    var emailTemplateToImport = emailTemplatesInImport.Single();
                    // The template is written before the action so that the action can reference
                    // the template DTO this returns.
                    emailTemplateDto = ImportEmailTemplate(assessmentTypeId, assessmentActionImportDto, emailTemplateToImport.Content);
                }

                // Nothing in this loop undoes actions or templates handled earlier when a later
                // one throws.
                ImportAssessmentAction(assessmentTypeId, assessmentActionImportDto, emailTemplateDto);
            }
        }

        /// <summary>
        /// Upserts one action keyed by the Id carried in the payload, so importing the same payload
        /// again updates the existing actions instead of creating new ones.
        /// </summary>
        private void ImportAssessmentAction(Guid assessmentTypeId,
            AssessmentActionImportDto assessmentActionImportDto,
            EmailTemplateDto emailTemplateDto)
        {
            var assessmentActionDto = MapToDto(new AssessmentActionDto(), assessmentActionImportDto, emailTemplateDto, assessmentTypeId);

            // A null result means no stored action has this Id, and Create is given the DTO
            // carrying the imported Id.
            var assessmentAction = assessmentActionRepository.Get(assessmentActionImportDto.Id, true);
            if (assessmentAction == null)
            {
                var createResult = assessmentActionService.Create(assessmentActionDto);
                if (!createResult.Success)
                {
                    throw new InvalidOperationException($"Unable to create assessment action {assessmentActionImportDto.Id} " +
                                                        $"because the following error occurred. {createResult.GetErrorMessageForException()}");
                }
            }
            else
            {
                // MapToDto never sets the definition version range, so for a non-archived action
                // the stored Min/MaxDefinitionVersion are copied in to keep the existing range
                // through the update; an archived import skips this copy and sends the range as
                // MapToDto left it.
                if (assessmentActionDto.Status != AssessmentActionStatus.Archived)
                {
                    assessmentActionDto.MinDefinitionVersion = assessmentAction.MinDefinitionVersion;
                    assessmentActionDto.MaxDefinitionVersion = assessmentAction.MaxDefinitionVersion;
                }

                var updateResult = assessmentActionService.Update(assessmentActionDto, true);
                if (!updateResult.Success)
                {
                    throw new InvalidOperationException($"Unable to update assessment action {assessmentActionImportDto.Id} " +
                                                        $"because the following error occurred. {updateResult.GetErrorMessageForException()}");
                }
            }
        }

        /// <summary>
        /// Overwrites the stored template identified by the payload's template Id with the new
        /// subject, display name and file bytes, and returns the saved template DTO for the action
        /// to reference.
        /// </summary>
        private EmailTemplateDto ImportEmailTemplate(Guid assessmentTypeId,
            AssessmentActionImportDto assessmentAction,
            byte[] emailTemplate)
        {
            // Returns null when the action names no template; Import only calls this method after
            // making the same check.
            if (assessmentAction.OutputEmail?.EmailTemplate?.FileName == null)
            {
                return null;
            }

            var emailTemplateUpdateParams = new EmailTemplateUpdateParameters
            {
                AssessmentTypeId = assessmentTypeId,
                DisplayFilename = assessmentAction.OutputEmail.EmailTemplate.DisplayFilename,
                Subject = assessmentAction.OutputEmail.EmailTemplate.Subject
            };

            var emailTemplateUpdateResult = emailTemplateService.UpdateTemplate(assessmentAction.OutputEmail.EmailTemplate.Id, emailTemplateUpdateParams, emailTemplate);
            if (!emailTemplateUpdateResult.Success)
            {
                throw new InvalidOperationException($"Unable to import email template {assessmentAction.OutputEmail.EmailTemplate.FileName} " +
                                                    $"because the following error has occurred {emailTemplateUpdateResult.Message}");
            }

            return emailTemplateUpdateResult.Result;
        }

        /// <summary>
        /// Copies the imported fields onto the supplied DTO; the numeric Status, OutputType and
        /// TriggerType values are cast straight to their enums, so they must use the same numbering
        /// as those enums.
        /// </summary>
        private AssessmentActionDto MapToDto(
            AssessmentActionDto assessmentActionDto,
            AssessmentActionImportDto assessmentActionImportDto,
            EmailTemplateDto emailTemplateDto,
            Guid assessmentTypeId)
        {
            // This test runs before Id is overwritten below, so it sees the Id of the DTO passed
            // in, which Import always constructs fresh.
            if (assessmentActionDto.Id == null)
            {
                assessmentActionDto.AssessmentTypeId = assessmentTypeId;
            }

            assessmentActionDto.Id = assessmentActionImportDto.Id;
            assessmentActionDto.AllUnits = assessmentActionImportDto.AllUnits;
            assessmentActionDto.Condition = assessmentActionImportDto.Condition;
            assessmentActionDto.Description = assessmentActionImportDto.Description;
            assessmentActionDto.Status = (AssessmentActionStatus)assessmentActionImportDto.Status;
            assessmentActionDto.Name = assessmentActionImportDto.Name;
            assessmentActionDto.OutputType = (AssessmentActionOutputType)assessmentActionImportDto.OutputType;
            assessmentActionDto.TriggerType = (AssessmentActionTriggerType)assessmentActionImportDto.TriggerType;
            if (assessmentActionImportDto.Units != null && assessmentActionImportDto.Units.Any())
            {
                // Units are linked by name, not by Id: an imported "north" takes the id of a
                // stored "North", an unmatched name gets a null Id, and two stored names that
                // differ only in case make SingleOrDefault throw.
                var allUnits = unitRepository.GetAll();
                assessmentActionDto.Units = assessmentActionImportDto.Units.Select(unit => new UnitDto
                {
                    Id = allUnits.SingleOrDefault(u => u.Name.Equals(unit.Name, StringComparison.OrdinalIgnoreCase))?.Id,
                    Name = unit.Name
                }).ToList();
            }

            // OutputEmail is built only for Email actions; for any other output type it is left
            // unset.
            if (assessmentActionDto.OutputType == AssessmentActionOutputType.Email)
            {
                // When no template was imported, a bare template holding only the payload's
                // subject (or an empty string) is used; recipient groups are looked up by name, so
                // an unknown group gets a null Id, and a null group list stays null.
                assessmentActionDto.OutputEmail = new AssessmentActionOutputEmailDto
                {
                    AttachReport = assessmentActionImportDto.OutputEmail.AttachReport,
                    EmailTemplate = emailTemplateDto ?? new EmailTemplateDto { Subject = assessmentActionImportDto.OutputEmail?.EmailTemplate?.Subject ?? string.Empty },
                    EmailRecipientGroups =
                        assessmentActionImportDto.OutputEmail?.RecipientGroups?.Select(group => new EmailRecipientGroupDto()
                        {
                            Id = recipientGroupRepository.GetRecipientGroup(group.Name)?.Id,
                            Name = group.Name,
                            Description = group.Description
                        }).ToList(),
                };
            }

            return assessmentActionDto;
        }

        /// <summary>
        /// Returns the actions together with the template files they need, in the shape that Import
        /// consumes.
        /// </summary>
        public (IReadOnlyList<AssessmentActionImportDto> actions, IReadOnlyList<AssessmentTypeImportExportFileContent.TemplateContent> templates) Export(Guid assessmentTypeId)
        {
            var assessmentActions = assessmentActionRepository.GetByAssessmentType(assessmentTypeId, false);

            var assessmentActionImports = PopulateAssessmentActionImportDtos(assessmentActions);

            var emailTemplates = PopulateEmailTemplates(assessmentActionImports);
            
            return (assessmentActionImports, emailTemplates);
        }

        /// <summary>
        /// A missing template file is skipped without error, and a template shared by several
        /// actions is added once, keyed by file name; two actions using Welcome produce a single
        /// entry.
        /// </summary>
        private IReadOnlyList<AssessmentTypeImportExportFileContent.TemplateContent> PopulateEmailTemplates(
            IReadOnlyList<AssessmentActionImportDto> assessmentActionImportDtos)
        {
            var templates = new List<AssessmentTypeImportExportFileContent.TemplateContent>();
            foreach (var assessmentActionImport in assessmentActionImportDtos)
            {
                if (assessmentActionImport.OutputEmail != null)
                {
                    // Relies on EmailTemplate being set whenever OutputEmail is, which
                    // PopulateAssessmentActionImportDtos does for every email action.
                    var path = directoryManager.GetEmailTemplatePath(assessmentActionImport.OutputEmail.EmailTemplate.FileName);
                    if (fileSystem.File.Exists(path) && !templates.Any(template => template.Name == Path.GetFileName(path)))
                    {
                        templates.Add(new AssessmentTypeImportExportFileContent.TemplateContent
                        {
                            Name = Path.GetFileName(path),
                            Content = fileSystem.File.ReadAllBytes(path),                            
                        });                        
                    }
                }
            }

            return templates;
        }

        /// <summary>
        /// Builds one export DTO per stored action, querying units and email output separately for
        /// each action.
        /// </summary>
        private IReadOnlyList<AssessmentActionImportDto> PopulateAssessmentActionImportDtos(
            IList<AssessmentAction> assessmentActions)
        {
            var assessmentActionImportDtos = new List<AssessmentActionImportDto>();

            foreach (var assessmentAction in assessmentActions)
            {
                var units = assessmentActionRepository.GetUnitsForAssessmentAction(assessmentAction.Id);
                var assessmentActionExportDto = new AssessmentActionImportDto(assessmentAction, units);
                if (assessmentAction.Type == AssessmentActionOutputType.Email)
                {
                    // Single requires exactly one output email row per email action; none or
                    // several throws and aborts the whole export.
                    var assessmentActionOutputEmail = assessmentActionRepository.GetAssessmentActionOutputEmailsByAssessmentAction(assessmentAction.Id, false).Single();
                    var emailTemplate = emailRepository.GetEmailTemplateFile(assessmentActionOutputEmail.EmailTemplateId);
                    var recipientGroups = assessmentActionRepository.GetRecipientGroupsForAssessmentActionOutputEmail(assessmentActionOutputEmail.Id);
                    // A null AttachReport exports as false, and a null recipient group list stays
                    // null rather than becoming empty.
                    assessmentActionExportDto.OutputEmail =
                        new ActionOutputEmailImportDto
                        {
                            AttachReport = assessmentActionOutputEmail.AttachReport.GetValueOrDefault(),
                            EmailTemplate = new EmailTemplateImportDto(emailTemplate),
                            RecipientGroups = recipientGroups?.Select(recipientGroup => new RecipientGroupImportDto(recipientGroup)).ToArray()
                        };
                }

                assessmentActionImportDtos.Add(assessmentActionExportDto);
            }

            return assessmentActionImportDtos;
        }
    }
}
