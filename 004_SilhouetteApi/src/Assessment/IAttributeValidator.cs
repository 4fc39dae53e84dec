/*
 * Checks one note value against its attribute type and returns no result.
 */
using Silhouette.Api.Note;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Assessment;

public interface IAttributeValidator
{
    void ValidateAttribute(NoteValue noteValue, AttributeType attributeType);
}
