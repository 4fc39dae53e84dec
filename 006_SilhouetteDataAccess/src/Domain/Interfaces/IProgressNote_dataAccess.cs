/*
 * Declares data access for progress notes, adding to the base operations a check for whether any
 * exist in a unit.
 */
using System;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IProgressNote_dataAccess : IDataAccessBase<ProgressNote_rowdata>
    {
        bool ExistsInUnit(Guid unitId);
    }
}
