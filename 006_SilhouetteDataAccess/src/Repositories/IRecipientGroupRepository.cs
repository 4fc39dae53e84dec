using System;
using System.Collections.Generic;

using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Repository contract for recipient groups, their members and the assessment actions that use
    /// them.
    /// </summary>
    public interface IRecipientGroupRepository
    {
        /// <summary>
        /// Gets the recipient group.
        /// </summary>
        /// <param name="recipientGroupId">Id of the recipient group.</param>
        RecipientGroup GetRecipientGroup(Guid recipientGroupId);

        /// <summary>
        /// Gets the recipient group by name.
        /// </summary>
        /// <param name="recipientGroupName">Name of the recipient group.</param>
        RecipientGroup GetRecipientGroup(string recipientGroupName);

        /// <summary>
        /// Gets the recipient group members count.
        /// </summary>
        /// <param name="recipientGroupId">Id of the recipient group.</param>
        int GetRecipientGroupMembersCount(Guid recipientGroupId);

        /// <summary>
        /// Gets the recipient group count for staff user.
        /// </summary>
        /// <param name="staffUserId">Id of the staff user.</param>
        int GetRecipientGroupCountForStaffUser(Guid staffUserId);

        /// <summary>
        /// Deletes the recipient group.
        /// </summary>
        /// <param name="recipientGroupId">Id of the recipient group.</param>
        void DeleteRecipientGroup(Guid recipientGroupId);

        /// <summary>
        /// Gets the recipient group members.
        /// </summary>
        /// <param name="recipientGroupId">Id of the recipient group.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="fetch">The fetch.</param>
        PaginatedDataset<StaffUser> GetRecipientGroupMembers(Guid recipientGroupId, int offset, int fetch);

        /// <summary>
        /// Gets all recipient group members. Not paginated.
        /// </summary>
        /// <param name="recipientGroupId">Id of the recipient group.</param>
        IReadOnlyList<StaffUser> GetAllRecipientGroupMembers(Guid recipientGroupId);

        /// <summary>
        /// Gets the recipient groups.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="fetch">The fetch.</param>
        PaginatedDataset<RecipientGroup> GetRecipientGroups(int offset, int fetch);

        /// <summary>
        /// Gets the assessment action output emails.
        /// </summary>
        /// <param name="recipientGroupId">The recipient group id.</param>
        IList<AssessmentActionOutputEmail> GetAssessmentActionOutputEmails(Guid recipientGroupId);

        /// <summary>
        /// Full list of distinct primary (i.e. username) email addresses of the members of a recipient group.
        /// </summary>
        IList<string> GetRecipientAddresses(Guid recipientGroupId);

        /// <summary>
        /// Creates a new recipient group.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <param name="memberIds">The member ids.</param>
        RecipientGroup CreateRecipientGroup(string name, string description, List<Guid> memberIds);

        /// <summary>
        /// Updates an existing recipient group.
        /// </summary>
        /// <param name="recipientGroupId">The recipient group id.</param>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <param name="memberIds">The member ids.</param>
        RecipientGroup UpdateRecipientGroup(Guid recipientGroupId, string name, string description, List<Guid> memberIds);
        
        /// <summary>
        /// Returns a collection of the assessment actions belonging to the recipient group.
        /// </summary>
        IList<AssessmentAction> GetAssessmentActions(Guid recipientGroupId, bool includeDeleted = false);
    }
}
