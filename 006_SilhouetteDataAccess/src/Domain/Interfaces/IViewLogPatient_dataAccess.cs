/*
 * Declares data access for rows linking view logs to patients, with lookups from either the view
 * log side or the patient side.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IViewLogPatient_dataAccess : IDataAccessBase<ViewLogPatient_rowdata>
    {
        List<ViewLogPatient_rowdata> SelectByViewLogId(Guid viewLogId);

        List<ViewLogPatient_rowdata> SelectByPatientId(Guid patientId);
    }
}
