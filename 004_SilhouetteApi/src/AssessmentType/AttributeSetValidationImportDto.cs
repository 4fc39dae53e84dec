/*
 * Moves one attribute-set validation rule between its stored form and an XML element, swapping the
 * display attribute's database Id for its AttributeTypeKey. The two export constructors resolve
 * the Id to a key, from either AssessmentTypeData or a list of attribute types, and throw
 * ValidationException when the Id cannot be found. Import reverses this step against the target's
 * attribute types, then saves a new validation and returns it. The nested comparer treats two
 * rules as equal when their expression, message and display key all match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.AssessmentType
{
    [XmlRoot("attributeSetValidation")]
    public class AttributeSetValidationImportDto
    {
        [XmlAttribute("expression")]
        public string ValidationExpression { get; set; }

        [XmlAttribute("errorMessage")]
        public string ValidationErrorMessage { get; set; }

        [XmlAttribute("displayAttributeTypeKey")]
        public Guid DisplayAttributeTypeKey { get; set; }

        /// <summary>
        /// XmlSerializer reads this Specified property and omits the displayAttributeTypeKey
        /// attribute when the key is Guid.Empty, so rules without a display attribute export
        /// without it.
        /// </summary>
        [XmlIgnore]
        public bool DisplayAttributeTypeKeySpecified => DisplayAttributeTypeKey != Guid.Empty;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances when reading XML.
        /// </summary>
        public AttributeSetValidationImportDto()
        {
            
        }

        /// <summary>
        /// Copies only the text fields; each public constructor chains here and then resolves the
        /// display key itself.
        /// </summary>
        private AttributeSetValidationImportDto(AttributeSetValidation data)
        {
            ValidationExpression = data.ValidationExpression;
            ValidationErrorMessage = data.ValidationErrorMessage;
        }

        public AttributeSetValidationImportDto(AttributeSetValidation data, AssessmentTypeData assessmentTypeData)
            : this(data)
        {
            if (data.DisplayAttributeTypeId.HasValue)
            {
                if (!assessmentTypeData.TryGetAttributeType(data.DisplayAttributeTypeId.Value, out var displayType))
                {
                    throw new ValidationException(string.Format("Failed to find display attribute type: {0}",
                        data.DisplayAttributeTypeId.Value));
                }
                DisplayAttributeTypeKey = displayType.AttributeTypeKey;
            }
        }

        public AttributeSetValidationImportDto(AttributeSetValidation data, List<AttributeType> attributeTypes)
            : this(data)
        {
            if (data.DisplayAttributeTypeId.HasValue)
            {
                var displayAttributeType = attributeTypes.Find(at => at.Id == data.DisplayAttributeTypeId.Value);
                if (displayAttributeType == null)
                {
                    throw new ValidationException(string.Format("Failed to find display attribute type: {0}",
                        data.DisplayAttributeTypeId.Value));
                }
                DisplayAttributeTypeKey = displayAttributeType.AttributeTypeKey;
            }
        }

        /// <summary>
        /// evaluationOrder is stored as given, so the caller decides the order in which rules are
        /// evaluated; logChanges is passed straight through to Save.
        /// </summary>
        public AttributeSetValidation Import(Guid attributeSetId, List<AttributeType> attributeTypes,
            int evaluationOrder, bool logChanges)
        {
            var validation = AttributeSetValidation.CreateNew();

            validation.AttributeSetFk = attributeSetId;
            validation.EvaluationOrder = evaluationOrder;

            validation.ValidationErrorMessage = ValidationErrorMessage;
            validation.ValidationExpression = ValidationExpression;

            // SingleOrDefault also throws if more than one attribute type shares the key, so keys
            // must be unique within attributeTypes.
            if (DisplayAttributeTypeKeySpecified)
            {
                var displayAttributeType = attributeTypes.SingleOrDefault(at => at.AttributeTypeKey == DisplayAttributeTypeKey);
                if (displayAttributeType == null)
                {
                    throw new ValidationException(string.Format("Failed to find AttributeSetValidation Display AttributeType for AttributeTypeKey {0}", DisplayAttributeTypeKey));
                }
                validation.Row.displayAttributeTypeFk = displayAttributeType.Id;
            }
            else
            {
                // An absent key always stores null, so an imported rule never points at a display
                // attribute it did not name.
                validation.Row.displayAttributeTypeFk = null;
            }

            validation.Save(logChanges);

            return validation;
        }

        public sealed class AttributeSetValidationImportDtoEqualityComparer : IEqualityComparer<AttributeSetValidationImportDto>
        {
            public bool Equals(AttributeSetValidationImportDto x, AttributeSetValidationImportDto y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (ReferenceEquals(x, null))
                {
                    return false;
                }

                if (ReferenceEquals(y, null))
                {
                    return false;
                }

                // The class is not sealed, so a derived instance never equals a base instance even
                // when their fields are identical.
                if (x.GetType() != y.GetType())
                {
                    return false;
                }

                return x.ValidationExpression == y.ValidationExpression
                    && x.ValidationErrorMessage == y.ValidationErrorMessage
                    && x.DisplayAttributeTypeKey.Equals(y.DisplayAttributeTypeKey);
            }

            /// <summary>
            /// Hashes the same three fields that Equals compares, so equal rules land in the same
            /// bucket; HashCode.Combine accepts null strings.
            /// </summary>
            public int GetHashCode(AttributeSetValidationImportDto obj)
            {
                return HashCode.Combine(obj.ValidationExpression, obj.ValidationErrorMessage,
                    obj.DisplayAttributeTypeKey);
            }
        }
    }
}
