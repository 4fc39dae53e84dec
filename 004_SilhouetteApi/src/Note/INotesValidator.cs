/*
 * Checks notes against attribute sets, with an optional anatomy id, and returns void.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Note
{
    public interface INotesValidator
    {
        void Validate(IReadOnlyCollection<NoteDto> notes, IReadOnlyCollection<AttributeSet> attributeSets, Guid? anatomyId = null);
    }
}
