/*
 * Checks email list create and update requests and returns every broken rule as a list of
 * OperationErrors, which is empty when the request can proceed. Both checks stop at once on a null
 * request, then check that the name is non-blank and not used by another group, run the base class
 * object validation and check the members. Update also requires an Id and lets a group keep its
 * own name. Member checks cap the list size and require each id to resolve to a clinical staff
 * user.
 */
namespace Silhouette.Api.Admin
{
    using System;
    using System.Collections.Generic;
    using Silhouette.Common.OperationHandling;
    using Silhouette.DataAccess.Repositories;
    using Silhouette.Shared;

    public class EmailRecipientValidator : BaseValidator, IEmailRecipientValidator
    {
        private readonly IRecipientGroupRepository recipientGroupRepository;
        private readonly IStaffUserRepository userRepository;

        /// <summary>
        /// Exceeding this limit adds a single error, yet each member id is still checked on its
        /// own.
        /// </summary>
        public const int MaximumNumberOfEmailRecipientGroupMembers = 100;

        public EmailRecipientValidator(IRecipientGroupRepository recipientGroupRepository, IStaffUserRepository userRepository)
        {
            this.recipientGroupRepository = recipientGroupRepository ?? throw new ArgumentNullException(nameof(recipientGroupRepository));
            this.userRepository = userRepository ?? throw new ArgumentNullException(nameof(userRepository));
        }

        public IReadOnlyList<OperationError> CanCreate(EmailRecipientGroupDto dto)
        {
            var validationResults = new List<OperationError>();
            // A null request returns one error straight away, since every later check reads dto.
            if (dto == null)
            {
                validationResults.Add(new OperationError(nameof(dto), "An email list is required."));
                return validationResults;
            }

            if (string.IsNullOrWhiteSpace(dto.Name))
            {
                validationResults.Add(new OperationError(nameof(dto), $"An email list name is required."));
            }
            else
            {
                // The lookup uses the trimmed name, matching what the service stores, so " Team "
                // clashes with an existing group named "Team".
                var recipientGroup = this.recipientGroupRepository.GetRecipientGroup(dto.Name.Trim());
                if (recipientGroup != null)
                {
                    validationResults.Add(new OperationError(nameof(dto.Name), $"The email list name has already been used."));
                }
            }

            validationResults.AddRange(this.TryValidateObject(dto));

            validationResults.AddRange(this.ValidateMembers(dto.MemberIds));

            return validationResults;
        }

        public IReadOnlyList<OperationError> CanUpdate(EmailRecipientGroupDto dto)
        {
            var validationResults = new List<OperationError>();
            if (dto == null)
            {
                validationResults.Add(new OperationError(nameof(dto), "An email list is required."));
                return validationResults;
            }

            if (string.IsNullOrWhiteSpace(dto.Name))
            {
                validationResults.Add(new OperationError(nameof(dto), $"An email list name is required."));
            }
            else
            {
                var recipientGroup = this.recipientGroupRepository.GetRecipientGroup(dto.Name.Trim());
                // A match on the group's own Id is not a clash, so saving a group under its
                // current name passes.
                if (recipientGroup != null && recipientGroup.Id != dto.Id)
                {
                    validationResults.Add(new OperationError(nameof(dto.Name), $"The email list name has already been used."));
                }
            }

            validationResults.AddRange(this.TryValidateObject(dto));

            // Checked after the name rules, so other errors are still reported in the same call;
            // with a null Id any name match counts as a clash, because no group Id equals null.
            if (dto.Id == null)
            {
                validationResults.Add(new OperationError(nameof(dto), "An email list Id is required."));
            }

            validationResults.AddRange(this.ValidateMembers(dto.MemberIds));

            return validationResults;
        }

        private IReadOnlyList<OperationError> ValidateMembers(IReadOnlyList<Guid> memberIds)
        {
            var validationResults = new List<OperationError>();
            // A null member list is accepted and produces no errors.
            if (memberIds == null)
            {
                return validationResults;
            }

            if (memberIds.Count > MaximumNumberOfEmailRecipientGroupMembers)
            {
                validationResults.Add(new OperationError("memberIds", $"The maximum number ({MaximumNumberOfEmailRecipientGroupMembers}) of email list recipients has been exceeded."));
            }

            // Ids are looked up one repository call at a time, and each bad id adds its own error,
            // so repeated ids repeat their messages. Example: 101 ids with 2 unknown give 3
            // errors, one for the size and one for each unknown id.
            foreach (var userId in memberIds)
            {
                var user = this.userRepository.Get(userId, false);
                if (user == null)
                {
                    validationResults.Add(new OperationError("memberIds", "A user id included in the list is not valid."));
                }
                else
                {
                    // Users that exist but are not of the Clinical type are rejected.
                    if (user.Type != UserType.Clinical)
                    {
                        validationResults.Add(new OperationError("memberIds", "Only clinical users are allowed on an email list."));
                    }
                }
            }

            return validationResults;
        }
    }
}
