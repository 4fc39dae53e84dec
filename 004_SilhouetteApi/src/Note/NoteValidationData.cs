/*
 * Pairs each attribute type of an attribute set with the note supplied for it, so validators walk
 * the set's types rather than the submitted notes. A note whose type is not in the set is dropped,
 * and a type with no note gets a null Note.
 */
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Api.Note
{
    public sealed class NoteValidationData
    {
        /// <summary>
        /// Gets the validation data.
        /// </summary>
        /// <param name="notes">The notes.</param>
        /// <param name="attributeSet">The attribute set.</param>
        /// <returns>IReadOnlyList&lt;NoteValidationData&gt;.</returns>
        public static IReadOnlyList<NoteValidationData> GetValidationData(
            IReadOnlyCollection<NoteDto> notes,
            AttributeSet attributeSet)
        {
            if (notes == null)
            {
                throw new ArgumentNullException(nameof(notes));
            }

            if (attributeSet == null)
            {
                throw new ArgumentNullException(nameof(attributeSet));
            }

            // ToDictionary throws on a repeated AttributeTypeId. NotesValidator.Validate rejects
            // duplicates before calling this.
            var notesByType = notes.ToDictionary(note => note.AttributeTypeId, note => note);

            var data = attributeSet.AttributeTypes.Select(type =>
            {
                // When no note was supplied for the type, TryGetValue leaves note null, which the
                // constructor accepts; only attributeType is required.
                notesByType.TryGetValue(type.Id, out var note);
                return new NoteValidationData(type, note);
            }).ToArray();

            return data;
        }

        public NoteValidationData(AttributeType attributeType, NoteDto note)
        {
            AttributeType = attributeType ?? throw new ArgumentNullException(nameof(attributeType));
            Note = note;
        }

        public AttributeType AttributeType { get; private set; }

        public NoteDto Note { get; private set; }
    }

}
