/*
 * Manages email recipient groups through operation results. Its calls fetch one group by id or a
 * page of groups, create, update and delete a group, export a group to a MemoryStream, and page
 * through a group's members.
 */
using System;
using System.IO;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Admin
{
    public interface IEmailRecipientService
    {
        IOperationResult<EmailRecipientGroupDto> Get(Guid recipientGroupId);

        IOperationResult<PaginatedDatasetResponse<EmailRecipientGroupDto>> Get(int page, int pageSize);

        IOperationResult<EmailRecipientGroupDto> Create(EmailRecipientGroupDto emailRecipientGroupDto);

        IOperationResult<EmailRecipientGroupDto> Update(EmailRecipientGroupDto emailRecipientGroupDto);

        IOperationResult Delete(Guid recipientGroupId);

        IOperationResult<MemoryStream> Export(Guid recipientGroupId);

        /// <summary>
        /// Members of one group are paged separately from groups, with the same page and page-size
        /// pair.
        /// </summary>
        IOperationResult<PaginatedDatasetResponse<EmailRecipientGroupMember>>
            GetGroupMembers(Guid recipientGroupId, int page, int pageSize);
    }
}
