/*
 * Adds a read-only list of patient unit filter rows for one user identifier to the row base.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	public interface IPatientUnitFilter_dataAccess : IDataAccessBase<PatientUnitFilter_rowdata>
	{
        IReadOnlyList<PatientUnitFilter_rowdata> GetByUser(Guid userId);
	}
}
