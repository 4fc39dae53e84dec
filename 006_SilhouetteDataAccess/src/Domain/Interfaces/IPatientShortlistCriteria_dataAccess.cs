/*
 * Adds two single-row criteria lookups to the row base: a default filter taking no arguments, and
 * a per-user filter.
 */
using System;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	public interface IPatientShortlistCriteria_dataAccess : IDataAccessBase<PatientShortlistCriteria_rowdata>
	{
		PatientShortlistCriteria_rowdata GetDefaultFilter();
		PatientShortlistCriteria_rowdata GetUserFilter(Guid userId);
	}
}
