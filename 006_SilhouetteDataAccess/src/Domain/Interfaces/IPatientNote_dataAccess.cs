/*
 * Adds two patient note queries to the row base, both keyed by patient.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	public interface IPatientNote_dataAccess : IDataAccessBase<PatientNote_rowdata>
	{
		IReadOnlyList<PatientNote_rowdata> SelectByPatient(Guid patientId);

		/// <summary>
		/// Narrows the result to a single note by also matching an assessment type identifier.
		/// </summary>
		PatientNote_rowdata SelectByPatientAndAssessmentType(Guid patientId, Guid assessmentTypeId);
	}
}
