/*
 * Handles admin operations on email lists (recipient groups): reading one group or a page of
 * groups, creating, updating, deleting, exporting members and paging through members. Each
 * operation returns an operation result instead of throwing: an unknown group gives NotFound and a
 * broken rule gives UnableToProcess. Create and Update run the validator first and call the
 * repository only when it reports no errors, trimming name and description before saving.
 * Single-group responses carry the full member id list, while page entries carry only a member
 * count. Deletion is refused while an assessment action or the certificate-expiry alert setting
 * refers to the group.
 */
namespace Silhouette.Api.Admin
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Silhouette.Api.Admin.Configuration;
    using Silhouette.Common.OperationHandling;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Repositories;

    public class EmailRecipientService : IEmailRecipientService
    {
        private readonly IRecipientGroupRepository recipientGroupRepository;
        private readonly IEmailRecipientExporter emailRecipientExporter;
        private readonly IEmailRecipientValidator emailRecipientValidator;
        /// <summary>
        /// Used only by Delete, to name the assessment that blocks a deletion.
        /// </summary>
        private readonly IAssessmentRepository assessmentRepository;
        /// <summary>
        /// Used only by Delete, to read the certificate-expiry alert settings.
        /// </summary>
        private readonly IConfigurationRepository configurationRepository;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException here rather
        /// than failing later on first use.
        /// </summary>
        public EmailRecipientService(IRecipientGroupRepository recipientGroupRepository, IEmailRecipientExporter emailRecipientExporter, IEmailRecipientValidator emailRecipientValidator, IAssessmentRepository assessmentRepository, IConfigurationRepository configurationRepository)
        {
            this.recipientGroupRepository = recipientGroupRepository ?? throw new ArgumentNullException(nameof(recipientGroupRepository));
            this.emailRecipientExporter = emailRecipientExporter ?? throw new ArgumentNullException(nameof(emailRecipientExporter));
            this.emailRecipientValidator = emailRecipientValidator ?? throw new ArgumentNullException(nameof(emailRecipientValidator));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        }

        public IOperationResult<EmailRecipientGroupDto> Get(Guid recipientGroupId)
        {
            var recipientGroup = this.recipientGroupRepository.GetRecipientGroup(recipientGroupId);
            if (recipientGroup == null)
            {
                return OperationResult<EmailRecipientGroupDto>.Error(OperationStatus.NotFound, $"Unknown email list Id '{recipientGroupId}'");
            }

            // Single-group reads include member ids, which costs one extra query loading all
            // members.
            return OperationResult<EmailRecipientGroupDto>.Ok(this.ToDto(recipientGroup, true));
        }

        public IOperationResult<PaginatedDatasetResponse<EmailRecipientGroupDto>> Get(int page, int pageSize)
        {
            // PaginationHelper turns the page number and size into the offset and fetch count the
            // repository takes; the response echoes the caller's page and pageSize together with
            // the repository's total count.
            var fetchOffset = PaginationHelper.GetFetchOffSet(page, pageSize);
            var recipientGroups = this.recipientGroupRepository.GetRecipientGroups(fetchOffset.Offset, fetchOffset.Fetch);

            // Page entries omit member ids, but ToDto runs one count query per group, so a page of
            // N groups makes N extra count calls.
            var emailRecipientGroupDtos = recipientGroups.Dataset.Select(recipientGroup => this.ToDto(recipientGroup)).ToList();

            var paginatedDatasetResponse = new PaginatedDatasetResponse<EmailRecipientGroupDto>(emailRecipientGroupDtos, page, pageSize, recipientGroups.TotalCount);
            return OperationResult<PaginatedDatasetResponse<EmailRecipientGroupDto>>.Ok(paginatedDatasetResponse);
        }

        public IOperationResult<EmailRecipientGroupDto> Create(EmailRecipientGroupDto emailRecipientGroupDto)
        {
            // All validation errors go back together, so the caller sees every problem in one
            // response and nothing is written.
            var validationResults = this.emailRecipientValidator.CanCreate(emailRecipientGroupDto);
            if (validationResults.Any())
            {
                return OperationResult<EmailRecipientGroupDto>.Error(OperationStatus.UnableToProcess, validationResults.ToArray());
            }

            // Validation ensures Name is not blank, so Trim has a value to work on; a null
            // description is stored as an empty string. The name is trimmed here just as it was
            // for the uniqueness check.
            var recipientGroup = this.recipientGroupRepository.CreateRecipientGroup(
                emailRecipientGroupDto.Name.Trim(),
                (emailRecipientGroupDto.Description ?? string.Empty).Trim(),
                emailRecipientGroupDto.MemberIds);

            return OperationResult<EmailRecipientGroupDto>.Ok(this.ToDto(recipientGroup, true));
        }

        public IOperationResult<EmailRecipientGroupDto> Update(EmailRecipientGroupDto emailRecipientGroupDto)
        {
            var validationResults = this.emailRecipientValidator.CanUpdate(emailRecipientGroupDto);
            if (validationResults.Any())
            {
                return OperationResult<EmailRecipientGroupDto>.Error(OperationStatus.UnableToProcess, validationResults.ToArray());
            }

            // CanUpdate reports a missing Id as an error, so Id has a value here; the existence
            // check is still needed because validation looks groups up only by name.
            var recipientGroup = this.recipientGroupRepository.GetRecipientGroup(emailRecipientGroupDto.Id.GetValueOrDefault());
            if (recipientGroup == null)
            {
                return OperationResult<EmailRecipientGroupDto>.Error(OperationStatus.NotFound, new OperationError("Id", "Unknown email list Id", emailRecipientGroupDto.Id));
            }

            // The stored group is mapped back with member ids, so the response shows what the
            // repository saved rather than echoing the request.
            var updatedRecipientGroup = this.recipientGroupRepository.UpdateRecipientGroup(
                emailRecipientGroupDto.Id.Value,
                emailRecipientGroupDto.Name.Trim(),
                (emailRecipientGroupDto.Description ?? string.Empty).Trim(),
                emailRecipientGroupDto.MemberIds);

            return OperationResult<EmailRecipientGroupDto>.Ok(this.ToDto(updatedRecipientGroup, true));
        }

        public IOperationResult Delete(Guid recipientGroupId)
        {
            var recipientGroup = this.recipientGroupRepository.GetRecipientGroup(recipientGroupId);
            if (recipientGroup == null)
            {
                return OperationResult<EmailRecipientGroupDto>.Error(OperationStatus.NotFound, $"Unknown email list Id '{recipientGroupId}'");
            }

            // Only the first blocking assessment action is named in the message, even when several
            // refer to the group.
            var actions = this.recipientGroupRepository.GetAssessmentActions(recipientGroupId, false);
            if (actions.Any())
            {
                var firstAction = actions.First();
                // The assessment is looked up only for the message; when none is returned, the
                // null-conditional leaves its name empty in the text.
                var assessment = this.assessmentRepository.GetActiveAssessmentTypeVersion(firstAction.AssessmentTypeId.Value);
                return OperationResult<EmailRecipientGroupDto>.Error(OperationStatus.UnableToProcess, $"Unable to delete email list because it is assigned to the assessment action '{firstAction.Name}' of assessment '{assessment?.Name}'");
            }

            // The alert group setting is read only when the alert feature setting is true, with
            // false passed as the default; while the feature is off, the group named in that
            // setting can be deleted.
            var certificateExpiryAlertEmailEnabled = this.configurationRepository.GetByName("3d-mobile.certificate-expiry-alert-email-enabled").GetConfigurationValue(false);
            if (certificateExpiryAlertEmailEnabled)
            {
                // A configured id equal to this group's Id blocks deletion; a null setting never
                // equals a group Id.
                var certificateExpiryAlertEmailGroupId = this.configurationRepository.GetByName("3d-mobile.certificate-expiry-alert-email-group").GetConfigurationValue<Guid?>(default);
                if (recipientGroup.Id == certificateExpiryAlertEmailGroupId)
                {
                    return OperationResult<EmailRecipientGroupDto>.Error(OperationStatus.UnableToProcess, "Unable to delete email list because it is assigned to receive alert emails about expiring surface modelling service certificates");
                }
            }

            // Reached only after both reference checks pass.
            this.recipientGroupRepository.DeleteRecipientGroup(recipientGroupId);

            return OperationResult.Ok();
        }

        public IOperationResult<MemoryStream> Export(Guid recipientGroupId)
        {
            var recipientGroup = this.recipientGroupRepository.GetRecipientGroup(recipientGroupId);
            if (recipientGroup == null)
            {
                return OperationResult<MemoryStream>.Error(OperationStatus.NotFound, $"Unknown email list Id '{recipientGroupId}'");
            }

            // Export works from the full, unpaged member list, unlike GetGroupMembers.
            var members = this.recipientGroupRepository.GetAllRecipientGroupMembers(recipientGroupId);

            // This method does not dispose the stream; it is handed on to the caller inside the
            // result.
            var memoryStream = this.emailRecipientExporter.Export(recipientGroupId, members);
            return OperationResult<MemoryStream>.Ok(memoryStream);
        }

        public IOperationResult<PaginatedDatasetResponse<EmailRecipientGroupMember>> GetGroupMembers(Guid recipientGroupId, int page, int pageSize)
        {
            // The group is checked first so that an unknown id gives NotFound rather than an empty
            // page.
            var recipientGroup = this.recipientGroupRepository.GetRecipientGroup(recipientGroupId);
            if (recipientGroup == null)
            {
                return OperationResult<PaginatedDatasetResponse<EmailRecipientGroupMember>>.Error(OperationStatus.NotFound, $"Unknown email list Id '{recipientGroupId}'");
            }

            var fetchOffset = PaginationHelper.GetFetchOffSet(page, pageSize);
            var members = this.recipientGroupRepository.GetRecipientGroupMembers(recipientGroupId, fetchOffset.Offset, fetchOffset.Fetch);

            var emailRecipientGroupMembersDtos = members.Dataset.Select(this.ToDto).ToList();

            var paginatedDatasetResponse = new PaginatedDatasetResponse<EmailRecipientGroupMember>(emailRecipientGroupMembersDtos, page, pageSize, members.TotalCount);
            return OperationResult<PaginatedDatasetResponse<EmailRecipientGroupMember>>.Ok(paginatedDatasetResponse);
        }

        /// <summary>
        /// Builds a member entry from the staff user's row, casting the numeric status directly to
        /// StaffUserStatus.
        /// </summary>
        private EmailRecipientGroupMember ToDto(StaffUser user)
        {
            var emailRecipientGroupMember = new EmailRecipientGroupMember
            {
                StaffUserId = user.Id,
                UserName = user.Row.login,
                EmailAddress = user.Row.email,
                Status = (StaffUserStatus)user.Row.status,
                FirstName = user.Row.firstName,
                MiddleName = user.Row.middleName,
                LastName = user.Row.lastName,
            };

            return emailRecipientGroupMember;
        }

        /// <summary>
        /// With populatedMemberIds true, loads every member to fill MemberIds and takes
        /// TotalMembers from that list's count; otherwise only a count query runs and MemberIds is
        /// left unset. Example: a group with 3 members gives 3 ids and TotalMembers 3 in the first
        /// case, and just TotalMembers 3 in the second.
        /// </summary>
        private EmailRecipientGroupDto ToDto(RecipientGroup recipientGroup, bool populatedMemberIds = false)
        {
            var emailRecipientGroupDto = new EmailRecipientGroupDto
            {
                Id = recipientGroup.Id,
                Name = recipientGroup.Name,
                Description = recipientGroup.Description,
            };

            if (populatedMemberIds)
            {
                var members = this.recipientGroupRepository.GetAllRecipientGroupMembers(recipientGroup.Id);
                emailRecipientGroupDto.MemberIds = members.Select(member => member.Id).ToList();
                emailRecipientGroupDto.TotalMembers = members.Count;
            }
            else
            {
                emailRecipientGroupDto.TotalMembers = this.recipientGroupRepository.GetRecipientGroupMembersCount(recipientGroup.Id);
            }

            return emailRecipientGroupDto;
        }
    }
}
