/*
 * Converts a domain Encounter into an EncounterDto.
 */
using Silhouette.DataAccess.Domain;
using Silhouette.M2.Api.Dtos;

namespace Silhouette.Api.Order
{
    public interface IEncounterMapper
    {
        EncounterDto ToDto(Encounter encounter);
    }
}
