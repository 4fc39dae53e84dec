/*
 * Pairs an attribute type id with a generated id string. The parameterless constructor leaves them
 * as Guid.Empty and null.
 */
using System;

namespace Silhouette.Api.IdGeneration
{
    public class GeneratedIdDto
    {
        public GeneratedIdDto()
        {
            this.AttributeTypeId = Guid.Empty;
            this.GeneratedId = null;
        }

        public GeneratedIdDto(Guid attributeTypeId, string generatedId)
        {
            this.AttributeTypeId = attributeTypeId;
            this.GeneratedId = generatedId;
        }

        public Guid AttributeTypeId { get; set; }

        public string GeneratedId { get; set; }
    }
}
