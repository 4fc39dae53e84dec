/*
 * Checks whether a progress note can be created, given the patient note types and the Series list
 * passed as assessment, returning any errors.
 */
using System.Collections.Generic;
using Silhouette.Api.ProgressNote.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.ProgressNote
{
    public interface IProgressNoteValidator
    {
        IReadOnlyList<OperationError> CanCreate(ProgressNoteDto progressNote, IReadOnlyCollection<DataAccess.Domain.AssessmentType> patientNoteTypes, IReadOnlyList<Series> assessment);
    }
}
