/*
 * Converts attribute-set domain objects into the DTOs that the API returns. Map(AttributeSet)
 * copies the set's own fields and passes its attribute types and validations through the other Map
 * overloads as method groups. Map(AttributeType) fills in a default validation message and keeps
 * only source-list lookups from units the current user can clinically see. It also maps lookups
 * and image rules and turns the field width into a size keyword. A null child collection stays
 * null in the DTO rather than becoming empty, because the ?. operator stops the whole Select and
 * ToList chain.
 */
using Silhouette.Api.AssessmentDefinitions.Dtos;
using Silhouette.DataAccess.Domain;
using System.Linq;
using System;

namespace Silhouette.Api.AssessmentDefinitions
{
    public static class AttributeMapper
    {
        /// <summary>
        /// Throws ArgumentNullException for a null set. The child lists are null whenever
        /// AttributeTypes or Validations is null, so callers must handle null as well as empty
        /// lists.
        /// </summary>
        public static AttributeSetDto Map(AttributeSet set)
        {
            if (set == null)
            {
                throw new ArgumentNullException(nameof(set));
            }

            var dto = new AttributeSetDto
            {
                Id = set.Id,
                Name = set.Name,
                AttributeSetKey = set.AttributeSetKey,
                Description = set.Description,
                ViewerInfo = set.ViewerInfo,
                EditorInfo = set.EditorInfo,
                PublishedDate = set.PublishDate,
                Type = set.AttributeSetType,
                AttributeDefinitions = set.AttributeTypes?.Select(Map).ToList(),
                AttributeSetValidations = set.Validations?.Select(Map).ToList()
            };

            return dto;
        }

        /// <summary>
        /// Has no null guard, unlike the set overload, so a null validation fails with
        /// NullReferenceException when its Id is read.
        /// </summary>
        public static AttributeSetValidationDto Map(AttributeSetValidation validation)
        {
            return new AttributeSetValidationDto
            {
                Id = validation.Id,
                DisplayAttributeTypeId = validation.DisplayAttributeTypeId,
                EvaluationOrder = validation.EvaluationOrder,
                ValidationErrorMessage = validation.ValidationErrorMessage,
                ValidationExpression = validation.ValidationExpression
            };
        }

        public static AttributeLookupDto Map(AttributeLookup lookup)
        {
            return new AttributeLookupDto
            {
                Id = lookup.Id,
                Text = lookup.Text,
                Value = lookup.Value,
                OrderIndex = lookup.OrderIndex,
                Code = lookup.Code,
                IsActiveWoundState = lookup.IsActiveWoundState,
                AttributeLookupKey = lookup.AttributeLookupKey,
            };
        }

        /// <summary>
        /// Reads the three min/max pairs straight from the rule's Row, so nullable bounds pass
        /// through unchanged.
        /// </summary>
        public static ImageValidationDto Map(ImageCaptureValidation rule)
        {
            return new ImageValidationDto
            {
                ImageMin = rule.Row.imageMin,
                ImageMax = rule.Row.imageMax,
                OutlineMin = rule.Row.outlineMin,
                OutlineMax = rule.Row.outlineMax,
                RulerMin = rule.Row.rulerMin,
                RulerMax = rule.Row.rulerMax
            };
        }

        /// <summary>
        /// Builds one attribute definition. It runs a unit query for source lists, so mapping a set
        /// with many source-list attributes repeats that query once per attribute.
        /// </summary>
        public static AttributeDefinitionDto Map(AttributeType attType)
        {
            var validationMessage = attType.Row.validationErrorMessage;
            // A default message is only supplied when the row has none. Types other than
            // ImageCapture and DateTime keep the null or empty message as it is.
            if (string.IsNullOrEmpty(validationMessage))
            {
                if (attType.DataType == Silhouette.DataAccess.DataTypes.AttributeTypeDataType.ImageCapture)
                {
                    validationMessage = "Images do not meet validation rule(s)";
                }

                if (attType.DataType == Silhouette.DataAccess.DataTypes.AttributeTypeDataType.DateTime)
                {
                    validationMessage = "Field does not meet validation rule";
                }
            }

            // only return lookups that the user can see - check the Unit
            var lookupFilter = new Func<AttributeLookup, bool>(_ => true);
            // Other data types keep the pass-through filter and return every lookup. For
            // SourceList, the visible unit ids go into a HashSet, so each lookup's UnitId check is
            // a constant-time Contains.
            if (attType.DataType == Silhouette.DataAccess.DataTypes.AttributeTypeDataType.SourceList)
            {
                var userUnitIds = Silhouette.DataAccess.Domain.Unit.SelectAllClinicallyVisibleToCurrentUser().Select(row => row.id).ToHashSet();
                lookupFilter = lookup => userUnitIds.Contains(lookup.UnitId);
            } 

            // Step is sent only when both bounds exist. For example, MinValue 0 with MaxValue null
            // gives a null Step even if the row stores a step.
            return new AttributeDefinitionDto
            {
                Id = attType.Id,
                VariableName = attType.VariableName,
                Name = attType.Name,
                Type = (int)attType.DataType,
                Required = attType.IsRequired,
                Visible = attType.IsVisible,
                MinValue = attType.MinValue,
                MaxValue = attType.MaxValue,
                Step = (attType.MinValue != null && attType.MaxValue != null) ? attType.Row.step : null,
                UnitString = attType.Row.unitString,
                Lookups = attType.Lookups?.Where(lookupFilter)?.Select(Map).ToArray(),
                ImageValidations = attType.ImageCaptureValidations?.Select(Map).ToArray(),
                ValidationRegex = attType.ValidationRegex,
                ValidationMessage = validationMessage,
                Size = GetAttributeSize(attType.FieldWidth),
                Multiline = attType.IsMultiLine,
                WarnIfNotUnique = attType.Row.warnIfNotUnique,
                VisibilityExpression = attType.VisibilityExpression,
                IsIdentifier = attType.IsIdentifier,
                IsPersistent = attType.IsPersistent,
                ImageCaptureSource = (int?)attType.ImageCaptureSource,
                AttributeTypeKey = attType.AttributeTypeKey,
                AcceptedFileTypes = attType.AcceptedFileTypes,
                CalculatedValueExpression = attType.CalculatedValueExpression,
                CalculatedValueDecimalPlaces = attType.CalculatedValueDecimalPlaces,
                IsIdAutoGenerated = attType.IsIdAutoGenerated,
                InfoViewMode = attType.InfoViewMode,
                InfoEditMode = attType.InfoEditMode,
                SourceListId = attType.SourceListId,
                AllowBarcode = attType.AllowBarcode,
            };
        }

        /// <summary>
        /// Default shares the case-0 label, so any width outside 1 to 4, such as -1 or 7, maps to
        /// "large" just like 0.
        /// </summary>
        private static string GetAttributeSize(int fieldWidth)
        {
            switch (fieldWidth)
            {
                default:
                case 0:
                    return "large";
                case 1:
                    return "medium";
                case 2:
                    return "small";
                case 3:
                    return "small-end";
                case 4:
                    return "medium-end";
            }
        }
    }
}
