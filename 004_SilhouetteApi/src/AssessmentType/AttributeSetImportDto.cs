using System;
using System.Linq;
using System.Xml.Serialization;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.AssessmentType
{
    /// <summary>
    /// Import/export form of one attribute set: its key and texts, its fields in order and its
    /// group validations.
    /// </summary>
    [XmlRoot("attributeSet")]
    public class AttributeSetImportDto
    {
        [XmlAttribute("attributeSetKey")]
        public Guid AttributeSetKey { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }

        [XmlAttribute("type")]
        public AttributeSetType AttributeSetType { get; set; }

        [XmlAttribute("viewerInfo")]
        public string ViewerInfo { get; set; }

        [XmlAttribute("editorInfo")]
        public string EditorInfo { get; set; }

        [XmlArray("attributeTypes"), XmlArrayItem("attributeType")]
        public AttributeTypeImportDto[] AttributeTypes { get; set; }

        [XmlArray("validations"), XmlArrayItem("attributeSetValidation")]
        public AttributeSetValidationImportDto[] Validations { get; set; }

        /// <summary>
        /// Parameterless constructor required by XmlSerializer.
        /// </summary>
        public AttributeSetImportDto()
        {
        }

        /// <summary>
        /// Builds the export form of a stored set.
        /// </summary>
        public AttributeSetImportDto(DataAccess.Domain.AttributeSet attributeSet, AssessmentTypeData assessmentTypeData)
        {
            AttributeSetKey = attributeSet.AttributeSetKey;
            Name = attributeSet.Name;
            Description = attributeSet.Description;
            AttributeSetType = attributeSet.AttributeSetType;
            ViewerInfo = attributeSet.ViewerInfo;
            EditorInfo = attributeSet.EditorInfo;
            // Fields are written sorted by OrderIndex. On import the array position becomes each
            // field's order, so the order survives a round trip. A null collection exports as an
            // empty array.
            AttributeTypes = (attributeSet.AttributeTypes ?? Array.Empty<DataAccess.Domain.AttributeType>())
                .OrderBy(attributeType => attributeType.OrderIndex)
                .Select(attributeType => new AttributeTypeImportDto(attributeType))
                .ToArray();
            // Validations keep the order the set returns them in. assessmentTypeData is used only
            // by each validation's export form.
            Validations = (attributeSet.Validations ?? Array.Empty<AttributeSetValidation>())
                .Select(validation => new AttributeSetValidationImportDto(validation, assessmentTypeData))
                .ToArray();
        }
    }
}
