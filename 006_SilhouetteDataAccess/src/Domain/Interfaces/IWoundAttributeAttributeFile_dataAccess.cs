/*
 * Declares data access for wound attribute file rows, adding to the base operations a read-only
 * lookup by wound attribute id.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IWoundAttributeAttributeFile_dataAccess : IDataAccessBase<WoundAttributeAttributeFile_rowdata>
    {
        IReadOnlyList<WoundAttributeAttributeFile_rowdata> GetByWoundAttributeId(Guid woundAttributeId);
    }
}
