/*
 * Validates, reads, creates, updates and deletes assessment actions, turning repository entities
 * into DTOs through the mapper and reporting outcomes as operation results rather than exceptions.
 * The create paths run the validator first. For email-output actions whose template id equals
 * Guid.Empty, they then build a default template from the repository's default body through the
 * template service, and afterwards write the action and its output email in one database
 * transaction. Update follows the same validate-then-write order but never creates templates, and
 * it rewrites the action's first output email. Delete removes output-email rows before the action
 * row. DeleteByAssessmentType repeats Delete inside an outer transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Api.Admin.EmailTemplate;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using AssessmentAction = Silhouette.DataAccess.Domain.AssessmentAction;

namespace Silhouette.Api.Admin
{
    public class AssessmentActionService : IAssessmentActionService
    {
        /// <summary>
        /// Shared by every instance; written to when default-template creation fails.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(AssessmentActionService));
        private readonly IEmailRepository emailRepository;
        private readonly IAssessmentActionValidator validator;
        private readonly IEmailTemplateService emailTemplateService;
        private readonly IAssessmentActionRepository assessmentActionRepository;
        private readonly IAssessmentActionMapper mapper;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException at
        /// construction.
        /// </summary>
        public AssessmentActionService(IEmailRepository emailRepository, IAssessmentActionValidator validator, IEmailTemplateService emailTemplateService, IAssessmentActionRepository assessmentActionRepository, IAssessmentActionMapper assessmentActionMapper)
        {
            this.emailRepository = emailRepository ?? throw new ArgumentNullException(nameof(emailRepository));
            this.validator = validator ?? throw new ArgumentNullException(nameof(validator));
            this.emailTemplateService = emailTemplateService ?? throw new ArgumentNullException(nameof(emailTemplateService));
            this.assessmentActionRepository = assessmentActionRepository ?? throw new ArgumentNullException(nameof(assessmentActionRepository));
            this.mapper = assessmentActionMapper ?? throw new ArgumentNullException(nameof(assessmentActionMapper));
        }

        /// <summary>
        /// A null from the repository becomes a NotFound status; otherwise the entity is mapped to
        /// a DTO.
        /// </summary>
        public IOperationResult<AssessmentActionDto> Get(Guid id)
        {
            var entity = assessmentActionRepository.Get(id);
            if (entity == null)
            {
                return OperationResult<AssessmentActionDto>.Error(OperationStatus.NotFound);
            }

            return OperationResult<AssessmentActionDto>.Ok(this.mapper.ToDto(entity));
        }

        /// <summary>
        /// Returns Ok even when the repository finds nothing, giving an empty list in that case.
        /// </summary>
        public IOperationResult<IList<AssessmentActionDto>> GetByAssessmentType(Guid assessmentTypeId)
        {
            var entities = assessmentActionRepository.GetByAssessmentType(assessmentTypeId);
            var dtos = entities.Select(aa => this.mapper.ToDto(aa)).ToList<AssessmentActionDto>();
            return OperationResult<IList<AssessmentActionDto>>.Ok(dtos);
        }

        /// <summary>
        /// Validation runs before any template is created, so a DTO that fails validation leaves no
        /// template behind. The DTO is changed in place: its EmailTemplate is replaced by the
        /// created one, so CreateAssessmentAction stores the new template's id.
        /// </summary>
        public async Task<IOperationResult<AssessmentActionDto>> CreateAsync(AssessmentActionDto dto)
        {
            List<OperationError> errors = validator.CanCreate(dto).ToList();
            if (errors.Any())
            {
                return OperationResult<AssessmentActionDto>.Error(OperationStatus.ValidationFailed, errors.ToArray());
            }

            // Create default email templates for any output actions that require it
            if (dto.OutputType == AssessmentActionOutputType.Email)
            {
                // A template is created only for this id value; any other id is passed to the
                // repository as given.
                if (dto.OutputEmail.EmailTemplate.Id == Guid.Empty)
                {
                    try
                    {
                        // A missing AssessmentTypeId makes Value throw inside this try, so that
                        // case also ends as ServerError rather than escaping.
                        dto.OutputEmail.EmailTemplate = await CreateDefaultEmailTemplateAsync(dto.AssessmentTypeId!.Value, dto.OutputEmail.EmailTemplate.Subject);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Unable to create the default email template", ex);
                        // Only the exception's message reaches the caller, and no assessment
                        // action is written.
                        return OperationResult<AssessmentActionDto>.Error(OperationStatus.ServerError, ex.Message);
                    }
                }
            }

            var assessmentAction = CreateAssessmentAction(dto);
            return OperationResult<AssessmentActionDto>.Ok(this.mapper.ToDto(assessmentAction));
        }

        /// <summary>
        /// Synchronous twin of CreateAsync with the same order of steps; here the catch does not
        /// log, though CreateDefaultEmailTemplate logs before it throws.
        /// </summary>
        public IOperationResult<AssessmentActionDto> Create(AssessmentActionDto dto)
        {
            List<OperationError> errors = validator.CanCreate(dto).ToList();
            if (errors.Any())
            {
                return OperationResult<AssessmentActionDto>.Error(OperationStatus.ValidationFailed, errors.ToArray());
            }

            // Create default email templates for any output actions that require it
            if (dto.OutputType == AssessmentActionOutputType.Email)
            {
                if (dto.OutputEmail.EmailTemplate.Id == Guid.Empty)
                {
                    try
                    {
                        dto.OutputEmail.EmailTemplate = CreateDefaultEmailTemplate(dto.AssessmentTypeId!.Value, dto.OutputEmail.EmailTemplate.Subject);
                    }
                    catch (Exception ex)
                    {
                        return OperationResult<AssessmentActionDto>.Error(OperationStatus.ServerError, ex.Message);
                    }
                }
            }

            var assessmentAction = CreateAssessmentAction(dto);
            return OperationResult<AssessmentActionDto>.Ok(this.mapper.ToDto(assessmentAction));
        }

        /// <summary>
        /// The undelete flag reaches both the validator and the repository writes, so validation
        /// and storage see the same mode. No default template is created here; the DTO's template
        /// id is used unchanged.
        /// </summary>
        public IOperationResult<AssessmentActionDto> Update(AssessmentActionDto dto, bool undelete = false)
        {
            List<OperationError> errors = validator.CanUpdate(dto, undelete).ToList();
            if (errors.Any())
            {
                return OperationResult<AssessmentActionDto>.Error(OperationStatus.ValidationFailed, errors.ToArray());
            }

            var assessmentAction = UpdateAssessmentAction(dto, undelete);
            return OperationResult<AssessmentActionDto>.Ok(this.mapper.ToDto(assessmentAction));
        }

        /// <summary>
        /// Existence is checked before the validator runs, so an unknown id yields NotFound rather
        /// than validation errors.
        /// </summary>
        public IOperationResult Delete(Guid id, bool logChanges = true)
        {
            var entityToDelete = assessmentActionRepository.Get(id);

            if (entityToDelete == null)
            {
                return OperationResult<AssessmentActionDto>.Error(OperationStatus.NotFound);
            }

            var errors = validator.CanDelete(id).ToList();
            if (errors.Any())
            {
                return OperationResult<AssessmentActionDto>.Error(OperationStatus.ValidationFailed, errors.ToArray());
            }

            using (DatabaseTransaction transaction = new DatabaseTransaction())
            {
                // Output emails are removed before the action they belong to, in the same
                // transaction. The logChanges flag is passed only to this deletion, not to the
                // action delete.
                assessmentActionRepository.DeleteAssessmentActionOutputEmailByAssessmentAction(entityToDelete.Id, logChanges);
                assessmentActionRepository.Delete(entityToDelete.Id);
                transaction.Commit();
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// If the repository returns no actions, nothing is deleted and the result is Ok.
        /// </summary>
        public IOperationResult DeleteByAssessmentType(Guid assessmentTypeId, bool logChanges = true)
        {
            var entitiesToDelete = assessmentActionRepository.GetByAssessmentType(assessmentTypeId);

            using (DatabaseTransaction transaction = new DatabaseTransaction())
            {
                foreach (var entity in entitiesToDelete)
                {
                    // Each Delete opens its own transaction inside this outer one.
                    var result = Delete(entity.Id, logChanges);
                    if (!result.Success)
                    {
                        // The first failing Delete is returned at once, before the outer Commit is
                        // reached; actions later in the list are not attempted.
                        return result;
                    }
                }

                transaction.Commit();
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// Null Description and Condition are stored as empty strings, and a null Units list passes
        /// a null id list to the repository. A unit with a null Id throws.
        /// </summary>
        private AssessmentAction CreateAssessmentAction(AssessmentActionDto dto)
        {
            using (DatabaseTransaction transaction = new DatabaseTransaction())
            {
                // For example, two units with ids A and B produce the list [A, B] in the same
                // order.
                var unitIds = dto.Units?.Select(unit => unit.Id!.Value).ToList();

                var assessmentAction = assessmentActionRepository.Create(dto.Id, dto.Name, dto.Description ?? string.Empty, dto.Status, dto.OutputType, dto.TriggerType, dto.Condition ?? string.Empty, dto.AllUnits, dto.AssessmentTypeId!.Value, unitIds, dto.MinDefinitionVersion, dto.MaxDefinitionVersion);

                // The output row must be written after the action so that assessmentAction.Id
                // exists to link it.
                switch (dto.OutputType)
                {
                    case AssessmentActionOutputType.None:
                        // Do nothing
                        break;

                    case AssessmentActionOutputType.Email:
                        // Stores one output email per action, with the template id and subject
                        // from the DTO and one id for each recipient group.
                        assessmentActionRepository.CreateOutputEmail(assessmentAction.Id, dto.OutputEmail.AttachReport, dto.OutputEmail.EmailTemplate.Id, dto.OutputEmail.EmailTemplate.Subject, dto.OutputEmail.EmailRecipientGroups.Select(group => group.Id!.Value).ToList());
                        break;

                    default:
                        // Thrown before Commit, so the transaction is disposed without committing
                        // the action written above.
                        throw new ApplicationException($"Unknown assessment action output type {dto.OutputType}");
                }

                transaction.Commit();
                return assessmentAction;
            }
        }

        /// <summary>
        /// The DTO must carry an Id here, unlike in create. AssessmentTypeId is passed as nullable
        /// rather than unwrapped.
        /// </summary>
        private AssessmentAction UpdateAssessmentAction(AssessmentActionDto dto, bool undelete)
        {
            using (DatabaseTransaction transaction = new DatabaseTransaction())
            {
                var unitIds = dto.Units?.Select(unit => unit.Id!.Value).ToList();

                var assessmentAction = assessmentActionRepository.Update(dto.Id!.Value, dto.Name, dto.Description ?? string.Empty, dto.Status, dto.OutputType, dto.TriggerType, dto.Condition ?? string.Empty, dto.AllUnits, dto.AssessmentTypeId, unitIds, dto.MinDefinitionVersion, dto.MaxDefinitionVersion, undelete);

                switch (dto.OutputType)
                {
                    case AssessmentActionOutputType.None:
                        // Do nothing
                        break;

                    case AssessmentActionOutputType.Email:
                        // A recipient group with a null Id throws here, before any output-email
                        // lookup.
                        var outputEmailRecipientGroupIds = dto.OutputEmail.EmailRecipientGroups.Select(g => g.Id.Value).ToList();
                        // First() throws when the action has no output email, so updating an
                        // action to Email output succeeds only if an output-email row already
                        // exists for it.
                        var outputEmail = assessmentActionRepository.GetAssessmentActionOutputEmailsByAssessmentAction(dto.Id!.Value, undelete).First();
                        assessmentActionRepository.UpdateOutputEmail(outputEmail.Id, dto.OutputEmail.AttachReport, dto.OutputEmail.EmailTemplate.Id, dto.OutputEmail.EmailTemplate.Subject, outputEmailRecipientGroupIds, undelete);
                        break;

                    default:
                        throw new ApplicationException($"Unknown assessment action output type {dto.OutputType}");
                }

                transaction.Commit();
                return assessmentAction;
            }
        }

        /// <summary>
        /// Reads the default body from the email repository, encodes it as UTF-8 bytes and passes
        /// it with the subject and assessment type to UpdateTemplate, using Guid.Empty as the id.
        /// The returned DTO is the created template.
        /// </summary>
        private EmailTemplateDto CreateDefaultEmailTemplate(Guid assessmentTypeId, string subject)
        {
            var htmlBody = emailRepository.GetDefaultEmailTemplate(DefaultEmailTemplate.Default);
            var data = System.Text.Encoding.UTF8.GetBytes(htmlBody);
            var updateParameters = new EmailTemplateUpdateParameters
            {
                AssessmentTypeId = assessmentTypeId,
                DisplayFilename = "DefaultTemplate.cshtml",
                Subject = subject
            };

            var result = emailTemplateService.UpdateTemplate(Guid.Empty, updateParameters, data);
            if (!result.Success)
            {
                Log.Error($"Unable to create the default email template for assessment type {assessmentTypeId}");
                // Failure is logged and then raised as ApplicationException; both create paths
                // catch it and return ServerError.
                throw new ApplicationException(result.GetErrorMessageForException());
            }

            return result.Result;
        }

        /// <summary>
        /// Same steps as CreateDefaultEmailTemplate, except that the template service call is
        /// awaited; the repository read stays synchronous.
        /// </summary>
        private async Task<EmailTemplateDto> CreateDefaultEmailTemplateAsync(Guid assessmentTypeId, string subject)
        {
            var htmlBody = emailRepository.GetDefaultEmailTemplate(DefaultEmailTemplate.Default);
            var data = System.Text.Encoding.UTF8.GetBytes(htmlBody);
            var updateParameters = new EmailTemplateUpdateParameters
            {
                AssessmentTypeId = assessmentTypeId,
                DisplayFilename = "DefaultTemplate.cshtml",
                Subject = subject
            };

            var result = await emailTemplateService.UpdateTemplateAsync(Guid.Empty, updateParameters, data);
            if (!result.Success)
            {
                Log.Error($"Unable to create the default email template for assessment type {assessmentTypeId}");
                throw new ApplicationException(result.GetErrorMessageForException());
            }

            return result.Result;
        }
    }
}
