/*
 * Validates assessment action DTOs before they are created or updated, and returns a list of
 * OperationError values in which an empty list means the action passes. CanCreate and CanUpdate
 * both reject a null DTO at once. They then run the inherited TryValidateObject check and a fixed
 * chain of private checks: basic data, condition, definition versions, relationships and output
 * type. The checks consult the repositories and the condition service and mostly add their errors
 * together rather than stopping at the first. CanUpdate first loads the stored action to compare
 * output types and to decide whether an email template may be omitted, while CanDelete returns no
 * errors for any id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Admin
{
    using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;

    /// <summary>
    ///     Validation service for assessment actions.
    /// </summary>
    public class AssessmentActionValidator : BaseValidator, IAssessmentActionValidator
    {
        /// <summary>
        /// Lookup sources used only to confirm that ids referenced by the DTO exist: the assessment
        /// type, the stored action on update, email templates, units and recipient groups.
        /// </summary>
        private readonly IAssessmentRepository assessmentRepository;
        private readonly IAssessmentActionRepository assessmentActionRepository;
        private readonly IEmailRepository emailConfigurationRepository;
        private readonly IUnitRepository unitRepository;
        /// <summary>
        /// Delegate that judges the condition text against an assessment type and definition
        /// version; its result supplies errors or a message.
        /// </summary>
        private readonly IAssessmentActionConditionService conditionService;
        private readonly IRecipientGroupRepository recipientGroupRepository;

        /// <summary>
        ///     Initializes a new instance of the <see cref="AssessmentActionValidator"/> class.
        /// </summary>
        /// <param name="assessmentRepository">
        ///     Assessment repository.
        /// </param>
        /// <param name="assessmentActionRepository">
        ///     Assessment action repository.
        /// </param>
        /// <param name="emailConfigurationRepository">
        ///     Email configuration repository.
        /// </param>
        /// <param name="unitRepository">
        ///     Unit repository.
        /// </param>
        /// <param name="conditionService">
        ///     Condition service.
        /// </param>
        /// <param name="recipientGroupRepository">
        ///     Recipient group repository.
        /// </param>
        public AssessmentActionValidator(
            IAssessmentRepository assessmentRepository,
            IAssessmentActionRepository assessmentActionRepository,
            IEmailRepository emailConfigurationRepository,
            IUnitRepository unitRepository,
            IAssessmentActionConditionService conditionService,
            IRecipientGroupRepository recipientGroupRepository)
        {
            // Each dependency is null-checked here, so a missing one fails when the validator is
            // built rather than partway through a validation.
            this.assessmentRepository =
                assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.assessmentActionRepository =
                assessmentActionRepository ?? throw new ArgumentNullException(nameof(assessmentActionRepository));
            this.emailConfigurationRepository =
                emailConfigurationRepository ?? throw new ArgumentNullException(nameof(emailConfigurationRepository));
            this.unitRepository =
                unitRepository ?? throw new ArgumentNullException(nameof(unitRepository));
            this.conditionService =
                conditionService ?? throw new ArgumentNullException(nameof(conditionService));
            this.recipientGroupRepository = recipientGroupRepository ?? throw new ArgumentNullException(nameof(recipientGroupRepository));
        }

        /// <summary>
        ///     Check if an assessment action can be created.
        /// </summary>
        /// <param name="dto">
        ///     Assessment action to validate.
        /// </param>
        /// <returns>
        ///     Collection of validation errors.  Empty collection when successful.
        /// </returns>
        public IReadOnlyList<OperationError> CanCreate(AssessmentActionDto dto)
        {
            // Errors from every check are appended to this one list, so a caller sees all problems
            // in a single pass.
            var errors = new List<OperationError>();

            // Check proposed dto does not have errors in its own right

            if (dto == null)
            {
                // Returning at once matters because every later check reads members of dto and
                // would throw on null.
                errors.Add(new OperationError(nameof(dto), "An assessment action is required."));
                return errors;
            }

            // Order of checks only affects the order of errors, except that a null dto never
            // reaches them.
            errors.AddRange(TryValidateObject(dto));
            errors.AddRange(this.ValidateBasicData(dto));
            errors.AddRange(this.ValidateCondition(dto));
            errors.AddRange(this.ValidateMinMaxDefinitionVersion(dto));

            errors.AddRange(this.ValidateRelationships(dto));
            // On create both flags are true: the email template Id may be left empty, and the
            // subject is checked explicitly instead of through TryValidateObject on the email DTO.
            errors.AddRange(this.ValidateOutputTypes(dto, true, true));

            return errors;
        }

        /// <summary>
        ///     Check if an assessment action can be updated.
        /// </summary>
        /// <param name="dto">
        ///     Assessment action to validate.
        /// </param>
        /// <param name="undelete">
        ///     Whether or not to un-delete prior to the update.
        /// </param>
        /// <returns>
        ///     Collection of validation errors.  Empty collection when successful.
        /// </returns>
        public IReadOnlyList<OperationError> CanUpdate(AssessmentActionDto dto, bool undelete = false)
        {
            var errors = new List<OperationError>();
            // Becomes the allowNullEmailTemplates argument, so on update a missing template Id is
            // accepted only when this is set.
            bool changedFromDeleteToNonDelete = false;

            if (dto == null)
            {
                errors.Add(new OperationError(nameof(dto), "An assessment action is required."));
                return errors;
            }

            // A missing Id adds an error but does not return, so the remaining checks still run
            // and report their own problems.
            if (dto.Id.HasValue == false)
            {
                errors.Add(new OperationError(nameof(dto), "An Id is required when updating an assessment action."));
            }
            else
            {
                // The undelete flag is passed straight to the repository lookup; a null result is
                // reported as an unknown Id.
                var action = this.assessmentActionRepository.Get(dto.Id.Value, undelete);
                if (action == null)
                {
                    errors.Add(new OperationError(nameof(dto), "Unknown assessment action Id."));
                }
                else
                {
                    // Output type is fixed once an action is stored; any difference from the
                    // stored Type is an error.
                    if (action.Type != dto.OutputType)
                    {
                        errors.Add(new OperationError(nameof(dto), "It is not possible to change the output type of an assessment action."));
                    }

                    // Check if yet to go live switch (i.e. un-delete)
                    if (action.Type != AssessmentActionOutputType.Email && dto.OutputType == AssessmentActionOutputType.Email)
                    {
                        // This is set only when the stored type is not Email and the DTO's type is
                        // Email, a pairing that also produces the output-type change error above.
                        changedFromDeleteToNonDelete = true;
                    }
                }
            }

            errors.AddRange(TryValidateObject(dto));
            errors.AddRange(this.ValidateBasicData(dto));
            errors.AddRange(this.ValidateCondition(dto));
            errors.AddRange(this.ValidateMinMaxDefinitionVersion(dto));
            errors.AddRange(this.ValidateRelationships(dto));
            // isCreating is false, so the email DTO goes through TryValidateObject instead of the
            // explicit subject checks used on create.
            errors.AddRange(this.ValidateOutputTypes(dto, changedFromDeleteToNonDelete, false));

            return errors;
        }

        /// <summary>
        ///     Check if an assessment action can be deleted.
        /// </summary>
        /// <param name="id">
        ///     The unique identifier of the assessment action to check.
        /// </param>
        /// <returns>
        ///     Collection of validation errors.  Empty collection when successful.
        /// </returns>
        public IReadOnlyList<OperationError> CanDelete(Guid id)
        {
            // Nothing to check for delete
            return new OperationError[0];
        }

        /// <summary>
        /// Checks that the referenced assessment type exists and is allowed for this action, that a
        /// trigger is given, and that only the progress-note action may omit the type.
        /// </summary>
        private IEnumerable<OperationError> ValidateBasicData(AssessmentActionDto dto)
        {
            var errors = new List<OperationError>();

            if (dto.AssessmentTypeId.HasValue)
            {
                AssessmentType assessmentType = this.assessmentRepository.GetAssessmentType(dto.AssessmentTypeId.Value);
                if (assessmentType == null)
                {
                    errors.Add(new OperationError(nameof(dto), "Assessment Type not found.."));
                }
                else
                {
                    if (!IsValidAssessmentType(assessmentType, dto.Id))
                    {
                        errors.Add(new OperationError(nameof(dto), "Invalid assessment type Id provided."));
                    }
                }

                // dto.Id is nullable and is compared with a Guid, so a new action with no Id is
                // never the patient action and must have a trigger other than None.
                if (dto.Id != AssessmentAction.PatientAssessmentActionId && dto.TriggerType == AssessmentActionTriggerType.None)
                {
                    errors.Add(new OperationError(nameof(dto), "Trigger Event has to be provided."));
                }
            }
            // Progress notes DUE action does not require an assessment type Id
            else
            {
                // With no assessment type Id, only the progress-note action is accepted; a create
                // with a null Id lands here and its message shows an empty id.
                if (dto.Id != AssessmentAction.ProgressNoteAssessmentActionId)
                {
                    errors.Add(new OperationError(nameof(dto), $"Assessment type id not specified for Assessment action with id: {dto.Id}."));
                }
            }
            return errors;

            // Wound and Skin types suit any action; every other type is accepted only as the
            // patient-details type on the patient action.
            bool IsValidAssessmentType(AssessmentType assessmentType, Guid? assessmentActionId)
            {
                if (assessmentType.AssessmentTypeType == AssessmentType.Type.Wound || assessmentType.AssessmentTypeType == AssessmentType.Type.Skin)
                {
                    return true;
                }

                // Patient details are only valid for the patient assessment action
                return assessmentActionId == AssessmentAction.PatientAssessmentActionId && assessmentType.Id == PatientDetailsIds.DetailsAssessmentTypeId;
            }
        }

        /// <summary>
        /// Checks version bounds: Disabled actions may not carry versions, min may not exceed max,
        /// and each given version must be at least 1.
        /// </summary>
        private IEnumerable<OperationError> ValidateMinMaxDefinitionVersion(AssessmentActionDto dto)
        {
            var errors = new List<OperationError>();

            // Either bound alone is enough to raise this error; for example, Disabled with only
            // MaxDefinitionVersion 4 fails.
            if (dto.Status == AssessmentActionStatus.Disabled && (dto.MinDefinitionVersion.HasValue || dto.MaxDefinitionVersion.HasValue))
            {
                errors.Add(new OperationError(nameof(dto.Status), "Min/Max definition versions are not applicable when status is 'Disabled (enable on next publish)"));
            }

            // Dto validation detects bad min-max values
            if (dto.MinDefinitionVersion.HasValue && dto.MaxDefinitionVersion.HasValue)
            {
                // Example: min 3 and max 2 gives one error, while min 2 and max 2 passes.
                if (dto.MinDefinitionVersion > dto.MaxDefinitionVersion)
                {
                    errors.Add(new OperationError(nameof(dto.MinDefinitionVersion), "Min definition version cannot be greater than the max version."));
                }
            }

            // A lifted comparison with null is false, so an absent version passes and only a
            // supplied value of 0 or below fails.
            if (dto.MinDefinitionVersion < 1)
            {
                errors.Add(new OperationError(nameof(dto.MinDefinitionVersion), "Must supply a valid min definition version."));
            }

            if (dto.MaxDefinitionVersion < 1)
            {
                errors.Add(new OperationError(nameof(dto.MaxDefinitionVersion), "Must supply a valid max definition version."));
            }

            return errors;
        }

        /// <summary>
        /// Forwards a non-blank condition to the condition service and turns a failed result into
        /// errors.
        /// </summary>
        private IEnumerable<OperationError> ValidateCondition(AssessmentActionDto dto)
        {
            var errors = new List<OperationError>();

            // Nothing to validate
            if (string.IsNullOrWhiteSpace(dto.Condition))
            {
                // An empty or whitespace condition means the action has no condition, so there is
                // nothing to check.
                return errors;
            }

            // Most probably will have already been detected in dto validation
            if (!dto.AssessmentTypeId.HasValue)
            {
                // Without an assessment type the service cannot be given a type, so the condition
                // is skipped; ValidateBasicData reports the missing type where it is required.
                return errors;
            }

            // If its a Disabled action, pass in -1 as its not yet live. (unlimited)
            int? definitionMaxVersion = dto.Status == AssessmentActionStatus.Disabled ? -1 : dto.MaxDefinitionVersion;

            // DefinitionVersion is -1 for a Disabled action and otherwise the DTO's max version,
            // which may be null.
            var condition = new AssessmentActionCondition
            {
                AssessmentTypeId = dto.AssessmentTypeId.Value,
                Condition = dto.Condition,
                DefinitionVersion = definitionMaxVersion,
            };

            var result = this.conditionService.ValidateCondition(condition);

            if (result.Success == false)
            {
                // The service's own errors are preferred; when it gives none, its message is used,
                // and failing that a generic text, always under the key "Condition".
                if (result.Errors?.Any() == true)
                {
                    errors.AddRange(result.Errors);
                }
                else
                {
                    string message = "The condition is invalid.";
                    if (string.IsNullOrWhiteSpace(result.Message) == false)
                    {
                        message = result.Message;
                    }

                    errors.Add(new OperationError("Condition", message));
                }
            }

            return errors;
        }

        /// <summary>
        /// Checks how the trigger combines with the output, and that the unit scope is either all
        /// units or a list of known units, not both and not neither.
        /// </summary>
        private IEnumerable<OperationError> ValidateRelationships(AssessmentActionDto dto)
        {
            var errors = new List<OperationError>();

            // TriggerType is used as bit flags, so the test is whether the AssessmentDeleted bit
            // is set among any others.
            if (dto.OutputType == AssessmentActionOutputType.Email && (dto.TriggerType & AssessmentActionTriggerType.AssessmentDeleted) != 0)
            {
                errors.Add(new OperationError(nameof(dto.TriggerType), "Email action not supported on Assessment deletion."));
            }

            // A null or empty Units list both count as no units.
            bool hasUnits = dto.Units != null && dto.Units.Any();
            // Giving both AllUnits and a list is rejected first; the list is still checked below
            // only when AllUnits is false.
            if (hasUnits == true && dto.AllUnits == true)
            {
                errors.Add(new OperationError(nameof(dto.AllUnits), "All units it set to true however unit Id's are also provided.  This combination is invalid."));
            }
            else if ((dto.Id == AssessmentAction.PatientAssessmentActionId || dto.Id == AssessmentAction.ProgressNoteAssessmentActionId) == false || dto.TriggerType != AssessmentActionTriggerType.None)
            {
                // A unit scope is required except for the patient and progress-note actions when
                // their trigger is None; returning here is harmless because there are no units to
                // look up.
                if (hasUnits == false && dto.AllUnits == false)
                {
                    errors.Add(new OperationError(nameof(dto.AllUnits), "All units is set to false and no units have been provided. This combination is invalid."));
                    return errors;
                }
            }

            // Each listed unit needs a non-empty Id that the unit repository can resolve, and each
            // failure is reported per unit.
            if (hasUnits && dto.AllUnits == false)
            {
                foreach (var unitDto in dto.Units)
                {
                    if (unitDto.Id == null || unitDto.Id.Value == Guid.Empty)
                    {
                        errors.Add(new OperationError(nameof(dto.Units), $"A unit with name '{unitDto.Name}' has been provided without an Id. Maybe the unit does not exist"));
                        // Skipping the lookup keeps a missing Id from being dereferenced and
                        // reports it by the unit's name instead.
                        continue;
                    }

                    if (this.unitRepository.Get(unitDto.Id.Value) == null)
                    {
                        errors.Add(new OperationError(nameof(dto.Units), "An unknown unit Id has been provided."));
                    }
                }
            }

            return errors;
        }

        /// <summary>
        /// Dispatches on output type: Email gets full checks, None needs nothing, and any other
        /// value is an unknown type.
        /// </summary>
        private IEnumerable<OperationError> ValidateOutputTypes(
            AssessmentActionDto dto,
            bool allowNullEmailTemplates,
            bool isCreating)
        {
            switch (dto.OutputType)
            {
                case AssessmentActionOutputType.Email:
                    return this.ValidateEmailOutput(dto, allowNullEmailTemplates, isCreating);

                case AssessmentActionOutputType.None:
                    return Enumerable.Empty<OperationError>();
            }

            // This covers any enum value outside the two handled cases, such as a cast integer.
            var errors = new List<OperationError>
            {
                new OperationError(
                    nameof(dto.OutputType),
                    $"An unknown Output Type has been provided ({dto.OutputType}).")
            };

            return errors;
        }

        /// <summary>
        /// Checks that email details exist, the subject or email DTO, the recipient groups, and the
        /// template Id, whose presence is required only when allowNullEmailTemplates is false.
        /// </summary>
        private IEnumerable<OperationError> ValidateEmailOutput(AssessmentActionDto dto, bool allowNullEmailTemplates, bool isCreating)
        {
            var errors = new List<OperationError>();
            var emailTemplateDto = dto.OutputEmail;

            // Both the OutputEmail object and its EmailTemplate must be present, otherwise only
            // this single error is reported.
            if (emailTemplateDto == null || dto.OutputEmail.EmailTemplate == null)
            {
                errors.Add(new OperationError(nameof(dto.OutputEmail), "Email output details have not been provided."));
            }
            else
            {
                // On create the subject must be non-blank and at most 128 characters, for example
                // 129 characters fails; on update TryValidateObject on the email DTO is used
                // instead.
                if (isCreating)
                {
                    if (string.IsNullOrWhiteSpace(dto.OutputEmail.EmailTemplate.Subject))
                    {
                        errors.Add(new OperationError(nameof(dto.OutputEmail), "Email subject is required."));
                    }
                    else if (dto.OutputEmail.EmailTemplate.Subject.Length > 128)
                    {
                        errors.Add(new OperationError(nameof(dto.OutputEmail), "Email subject cannot exceed 128 characters."));
                    }
                }
                else
                {
                    errors.AddRange(TryValidateObject(emailTemplateDto));
                }

                if (emailTemplateDto.EmailRecipientGroups != null && emailTemplateDto.EmailRecipientGroups.Any())
                {
                    foreach (EmailRecipientGroupDto recipientGroupDto in emailTemplateDto.EmailRecipientGroups)
                    {
                        // Every listed group is looked up by Id, and a null Id is looked up as the
                        // default Guid.
                        if (this.recipientGroupRepository.GetRecipientGroup(recipientGroupDto.Id.GetValueOrDefault()) == null)
                        {
                            errors.Add(new OperationError(nameof(emailTemplateDto.EmailRecipientGroups), $"Recipient group with name '{recipientGroupDto.Name}' has been provided, but it does not exist."));
                        }
                    }
                }

                // Email templates require a valid email template Id
                bool emailTemplateProvided = emailTemplateDto.EmailTemplate != null && emailTemplateDto.EmailTemplate.Id != Guid.Empty;

                // Supplied template Id
                if (emailTemplateProvided && this.emailConfigurationRepository.GetEmailTemplateFile(emailTemplateDto.EmailTemplate.Id) == null)
                {
                    // A template counts as provided when its Id is not Guid.Empty, and a provided
                    // Id must match a stored template file.
                    errors.Add(new OperationError(nameof(emailTemplateDto.EmailTemplate), "Unknown email template Id provided."));
                }

                // On create this flag is always true, so an empty template Id is accepted; on
                // update it is required unless the change flag was set.
                if (allowNullEmailTemplates == false && emailTemplateProvided == false)
                {
                    errors.Add(new OperationError(nameof(emailTemplateDto.EmailTemplate), "The email template Id is required."));
                }
            }

            return errors;
        }
    }
}
