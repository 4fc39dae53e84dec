/*
 * Exports one email recipient group as a MemoryStream, using a member list that the caller
 * supplies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Admin;

public interface IEmailRecipientExporter
{
    MemoryStream Export(Guid recipientGroupId, IReadOnlyList<StaffUser> allMembers);
}
