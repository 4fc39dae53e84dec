/*
 * A read-only view of an assessment's notes with their assessment type and definition version, as
 * accepted by IAssessmentService.ValidateNotes.
 */
using Silhouette.Api.Note;
using System;

namespace Silhouette.Api.Assessment.Dtos;

public interface INoteCollectionDto
{
    NoteDto[] Notes { get; }

    Guid? Id { get; }

    Guid AssessmentTypeId { get; }

    int DefinitionVersion { get; }
}
