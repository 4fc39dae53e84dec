/*
 * Generated id with a series id attached. The base values are copied from an existing dto, so a
 * null dto throws NullReferenceException.
 */
using System;

namespace Silhouette.Api.IdGeneration
{
    public class GeneratedIdAssessmentNoteInfo : GeneratedIdDto
    {
        public Guid SeriesId { get; }

        public GeneratedIdAssessmentNoteInfo(
            GeneratedIdDto generatedIdDto,
            Guid seriesId)
            : base(generatedIdDto.AttributeTypeId, generatedIdDto.GeneratedId)
        {
            this.SeriesId = seriesId;
        }
    }
}
