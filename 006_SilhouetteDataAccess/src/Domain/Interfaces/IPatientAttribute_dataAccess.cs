using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for patient attribute rows.
	/// </summary>
	public interface IPatientAttribute_dataAccess : IDataAccessBase<PatientAttribute_rowdata>
	{

		/// <summary>
		/// Selects the patient attributes for the patient.
		/// </summary>
		/// <param name="patientId">The patient id.</param>
		/// <returns>The patient attributes found.</returns>
		List<PatientAttribute_rowdata> SelectByPatient(Guid patientId);

		/// <summary>
		/// Gets the patient attributes for the patient and assessment type version id.
		/// </summary>
		/// <param name="patientId">The patient id.</param>
		/// <param name="assessmentTypeVersionId">The assessment type version id.</param>
		/// <returns>The patient attributes found.</returns>
		List<PatientAttribute_rowdata> GetPatientAttributes(Guid patientId, Guid assessmentTypeVersionId);

		/// <summary>
		/// Selects the patient attributes for the patient note.
		/// </summary>
		/// <param name="patientNoteId">The patient note id.</param>
		/// <returns>The patient attributes found.</returns>
		List<PatientAttribute_rowdata> SelectByPatientNote(Guid patientNoteId);
	}
}
