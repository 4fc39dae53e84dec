/*
 * Carries an attribute set together with its attribute definitions and set-level validations. The
 * data annotations require a name and cap the name, description and info text lengths whenever
 * model validation runs on this type.
 */
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

// ReSharper disable InconsistentNaming

namespace Silhouette.Api.AssessmentDefinitions.Dtos
{
    public class AttributeSetDto
    {
        public Guid? Id { get; set; }

        [Required]
        [MaxLength(128)]
        public string Name { get; set; }

        public Guid AttributeSetKey { get; set; }

        [MaxLength(255)]
        public string Description { get; set; }

        [MaxLength(500)]
        public string ViewerInfo { get; set; }

        [MaxLength(500)]
        public string EditorInfo { get; set; }

        /// <summary>
        /// Null rather than empty when the domain set has no attribute types, because
        /// AttributeMapper keeps null collections as null.
        /// </summary>
        public List<AttributeDefinitionDto> AttributeDefinitions { get; set; }
        public List<AttributeSetValidationDto> AttributeSetValidations { get; set; }
        public DateTime? PublishedDate { get; set; }
        public AttributeSetType Type { get; set; }
    }
}
