/*
 * Reads and creates encounters as DTOs, and saves an encounter's notes for a given assessment type
 * version. Saving notes returns no result.
 */
using System;
using Silhouette.Api.Note;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.DataTypes;
using Silhouette.M2.Api.Dtos;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Order
{
    public interface IEncounterService
    {
        IOperationResult<EncounterDto> Get(Guid id);
        IOperationResult<EncounterDto> CreateEncounter(EncounterDto encounter);
        void SaveEncounterNotes(Guid encounterId, NoteDto[] encounterNotes, Guid assessmentTypeVersionId);
    }
}
