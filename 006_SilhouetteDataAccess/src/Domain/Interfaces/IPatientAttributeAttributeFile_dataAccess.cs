/*
 * Adds a read-only lookup of the rows linking patient attributes to attribute files, filtered by
 * one patient attribute identifier.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	public interface IPatientAttributeAttributeFile_dataAccess : IDataAccessBase<PatientAttributeAttributeFile_rowdata>
	{
		IReadOnlyList<PatientAttributeAttributeFile_rowdata> GetByPatientAttributeId(Guid patientAttributeId);
	}
}
