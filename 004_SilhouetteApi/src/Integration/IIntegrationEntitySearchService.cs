using System.Collections.Generic;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Integration
{
    /// <summary>
    /// Matches integration data to stored patients and encounters.
    /// </summary>
    public interface IIntegrationEntitySearchService
    {
        /// <summary>
        /// Find a collection of patients given a collection of patient identifier notes
        /// </summary>
        /// <param name="notes">The identifiers notes</param>
        /// <param name="identifierAttributeTypes">The list of reference attribute types that are Patient Identifiers</param>
        /// <returns>A list of patients that match the identifiers provided</returns>
        List<DataAccess.Domain.Patient> FindPatientsByIdentifierNotes(IReadOnlyCollection<IntegrationSearchValue> notes,
            IEnumerable<AttributeType> identifierAttributeTypes);
        
        /// <summary>
        /// Finds a collection of encounters from the provided notes.
        /// </summary>
        /// <param name="notes">The identifier notes</param>
        /// <param name="identifierAttributeTypes">The list of reference attribute types that are Patient Identifiers</param>
        /// <returns>An array of filtered Encounters</returns>
        List<Encounter> FindEncountersByIdentifierNotes(IReadOnlyCollection<IntegrationSearchValue> notes,
            IEnumerable<AttributeType> identifierAttributeTypes);

        /// <summary>
        /// Attempts to find the correct patient given
        /// </summary>
        /// <param name="patientIdentifier">The patient identifier to match</param>
        /// <returns>The list of matching patients</returns>
        List<DataAccess.Domain.Patient> FindPatients(IntegrationPatientIdentifier patientIdentifier);

        /// <summary>
        /// The one patient the identifier matches; none or several is an error.
        /// </summary>
        DataAccess.Domain.Patient FindSinglePatient(IntegrationPatientIdentifier patientIdentifier);
        
    }
}
