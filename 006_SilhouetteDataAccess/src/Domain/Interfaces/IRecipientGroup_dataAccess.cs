/*
 * Declares data access for recipient groups, with full listing, counting, paging, lookup by name
 * or by linked configuration, and retrieval of a group's addresses.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IRecipientGroup_dataAccess : IDataAccessBase<RecipientGroup_rowdata>
    {
        IList<RecipientGroup_rowdata> SelectAll(bool includeDeleted);

        /// <summary>
        /// CountRecipientGroups and SelectRecipientGroups take the same includeDeleted flag, so a
        /// caller paging with offset and fetch should pass one value to both for the count to match
        /// the pages.
        /// </summary>
        int CountRecipientGroups(bool includeDeleted);

        List<RecipientGroup_rowdata> SelectRecipientGroups(int offset, int fetch, bool includeDeleted);

        RecipientGroup_rowdata Select(String name);

        IReadOnlyList<RecipientGroup_rowdata> SelectByAutoEmailConfiguration(Guid autoEmailConfigurationId);

        IReadOnlyList<RecipientGroup_rowdata> SelectByAssessmentAction(Guid assessmentActionId, bool includeDeleted = false);

        IList<RecipientGroup_rowdata> SelectByAssessmentActionOutputEmail(Guid outputEmailId, bool includeDeleted = false);

        /// <summary>
        /// Gets all addresses (both user and external addresses) for a recipient group
        /// </summary>
        IList<String> SelectGroupAddresses(Guid recipientGroupId);
    }
}
