/*
 * Maps a stored attribute and its attribute type into a NoteDto, throwing when either is null. The
 * type's id becomes AttributeTypeId. Its numeric dataType is cast to AttributeTypeDataType so
 * NoteValue.CreateFromDatabase can decode the stored id and value, with the note source passed
 * through.
 */
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using System;

namespace Silhouette.Api.Note
{
    public class NoteService
    {
        public static NoteDto Map(IAttribute note, AttributeType_rowdata attributeType, DataAccess.Domain.AssessmentType.Type noteSource)
        {
            if (note == null)
            {
                throw new ArgumentNullException(nameof(note));
            }

            if (attributeType == null)
            {
                throw new ArgumentNullException(nameof(attributeType));
            }

            return new NoteDto
            {
                AttributeTypeId = attributeType.id,
                Value = NoteValue.CreateFromDatabase((AttributeTypeDataType)attributeType.dataType, note.id, note.value, noteSource)
            };
        }


    }
}
