using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for encounter rows.
	/// </summary>
	public interface IEncounter_dataAccess : IDataAccessBase<Encounter_rowdata>
	{

		/// <summary>
		/// Selects encounters for the specified patient identifier.
		/// </summary>
		/// <param name="patientId">The patient identifier.</param>
		/// <param name="includeDeleted"><c>true</c>to include deleted records; otherwise, <c>false</c>.</param>
		List<Encounter_rowdata> SelectByPatient(Guid patientId, bool includeDeleted);

		/// <summary>
		/// Selects the encounters by domain identifier.
		/// </summary>
		/// <param name="domainId">The domain identifier.</param>
		/// <param name="includeDeleted"><c>true</c> to include deleted records; <c>false</c> otherwise.</param>
		/// <returns>The encounters.</returns>
		List<Encounter_rowdata> SelectByDomainId(string domainId, bool includeDeleted = false);
	}
}
