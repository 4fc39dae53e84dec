/*
 * Declares data access for security stamp rows, adding to the base operations a lookup of all
 * stamps for one user id.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface ISecurityStamp_dataAccess : IDataAccessBase<SecurityStamp_rowdata>
    {
        List<SecurityStamp_rowdata> SelectByUserId(Guid userId);
    }
}
