/*
 * Adds a read-only lookup of patient attribute user list rows for one patient attribute identifier
 * to the row base.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IPatientAttributeUserList_dataAccess : IDataAccessBase<PatientAttributeUserList_rowdata>
    {
        IReadOnlyList<PatientAttributeUserList_rowdata> GetByPatientAttributeId(Guid patientAttributeId);
    }
}
