/*
 * Adds a query listing one staff user's password history rows, keyed by the staff user foreign
 * key, to the row base.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IPasswordHistory_dataAccess : IDataAccessBase<PasswordHistory_rowdata>
    {
        List<PasswordHistory_rowdata> SelectByUser(Guid staffUserFk);
    }
}
