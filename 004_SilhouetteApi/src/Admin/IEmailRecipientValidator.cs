/*
 * Checks email recipient group DTOs before creation or update, returning each problem as an
 * operation error in a read-only list.
 */
using System.Collections.Generic;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Admin
{
    public interface IEmailRecipientValidator
    {
        IReadOnlyList<OperationError> CanCreate(EmailRecipientGroupDto dto);
        IReadOnlyList<OperationError> CanUpdate(EmailRecipientGroupDto dto);
    }
}
