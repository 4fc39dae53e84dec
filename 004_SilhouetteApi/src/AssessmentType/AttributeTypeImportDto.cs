using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Silhouette.DataAccess;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.AssessmentType
{
    /// <summary>
    /// Import/export shape of one assessment field. Properties named "XSpecified" follow the
    /// XmlSerializer pattern: on export they decide whether attribute X is written, and on import
    /// they are set when X was present. This keeps a missing limit apart from a real zero.
    /// </summary>
    [XmlRoot("attributeType")]
    public partial class AttributeTypeImportDto
    {
        /// <summary>
        ///     The unique Id for the Attribute Type (UUID).
        /// </summary>
        [XmlAttribute("attributeTypeKey")]
        public Guid AttributeTypeKey { get; set; }

        /// <summary>
        ///     The Attribute Type name
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        ///     This AttributeType's data type.
        /// </summary>
        [XmlAttribute("type")]
        public AttributeTypeDataType DataType { get; set; }

        /// <summary>
        ///     The minimum value for numeric types.
        /// </summary>
        [XmlAttribute("minValue")]
        public decimal MinValue { get; set; }

        /// <summary>
        ///     Indicates if a min value is specified
        /// </summary>
        [XmlIgnore]
        public bool MinValueSpecified { get; set; }

        /// <summary>
        ///     The maximum value for numeric types.
        /// </summary>
        [XmlAttribute("maxValue")]
        public decimal MaxValue { get; set; }

        /// <summary>
        ///     Indicates if a max value is specified
        /// </summary>
        [XmlIgnore]
        public bool MaxValueSpecified { get; set; }

        /// <summary>
        ///     Whether or not the string and barcode fields should use a multiline text editor.
        /// </summary>
        [XmlAttribute("isMultiline")]
        [DefaultValue(false)]
        public bool IsMultiLine { get; set; }

        /// <summary>
        ///     Whether to allow barcode text entry for this text type.
        /// </summary>
        [XmlAttribute("allowBarcode")]
        [DefaultValue(false)]
        public bool AllowBarcode { get; set; }

        /// <summary>
        ///     The numeric field step increment.
        /// </summary>
        [XmlAttribute("step")]
        public decimal Step { get; set; }

        /// <summary>
        ///     Indicates if a step increment is specified.
        /// </summary>
        [XmlIgnore]
        public bool StepSpecified { get; set; }

        /// <summary>
        ///     Indicates if this AttributeType is required (i.e. may not have no value or zero elements).
        /// </summary>
        [XmlAttribute("isRequired")]
        [DefaultValue(false)]
        public bool IsRequired { get; set; }

        /// <summary>
        ///     Indicates if this AttributeType is persistent.
        /// </summary>
        [XmlAttribute("isPersistent")]
        [DefaultValue(false)]
        public bool IsPersistent { get; set; }

        /// <summary>
        ///     Pattern used to validate input, e.g. replace spaces with comma
        /// </summary>
        [XmlAttribute("validationRegex")]
        public string ValidationRegex { get; set; }

        /// <summary>
        ///     Text to display when input validation fails
        /// </summary>
        [XmlAttribute("validationErrorMessage")]
        public string ValidationErrorMessage { get; set; }

        /// <summary>
        ///     The units of measurement associated with this attribute.
        /// </summary>
        [XmlAttribute("units")]
        [DefaultValue("")]
        public string UnitString { get; set; }

        /// <summary>
        ///     The variable name associated with this attribute.
        /// </summary>
        [XmlAttribute("variableName")]
        [DefaultValue("")]
        public string VariableName { get; set; }

        /// <summary>
        ///     Gets or sets the field width for this attribute in the table.
        /// </summary>
        /// <value>The Fields Width.</value>
        [XmlAttribute("fieldWidth")]
        public int FieldWidth { get; set; }

        /// <summary>
        /// Choices for select-list types. On export these are written only when the type is a
        /// select list and has at least one lookup.
        /// </summary>
        [XmlElement("lookup")]
        public AttributeLookupImportDto[] AttributeLookups { get; set; }
        
        /// <summary>
        ///     Whether to show a warning when the user enters a non-unique value.
        /// </summary>
        [XmlAttribute("warnIfNotUnique")]
        [DefaultValue(false)]
        public bool WarnIfNotUnique { get; set; }

        /// <summary>
        /// Get-only, so it only controls export. An empty array writes no lookup elements, the same
        /// as null.
        /// </summary>
        [XmlIgnore]
        public bool AttributeLookupsSpecified => AttributeLookups is { Length: > 0 };

        /// <summary>
        /// Gets or sets the image capture validations for this <see cref="AttributeTypeImportDto"/>.
        /// </summary>
        [XmlElement("imageValidation")]
        public ImageCaptureValidationImportDto[] Validations { get; set; }

        /// <summary>
        ///     Indicates whether any image capture validations are specified for this attribute type.
        /// </summary>
        [XmlIgnore]
        public bool ValidationsSpecified => Validations is { Length: > 0 };
        
        /// <summary>
        ///     An array of <see cref="FileAttributeFileTypes"/> for this dto.
        /// </summary>
        [XmlElement("acceptedFileType")]
        public FileAttributeFileTypes[] AcceptedFileTypes { get; set; }
        
        /// <summary>
        ///     Indicates whether any accepted file types are specified for this attribute type.
        /// </summary>
        [XmlIgnore]
        public bool FileAttributeFileTypesSpecified => AcceptedFileTypes is { Length: > 0 };
        
        /// <summary>
        ///     Indicates if this attribute type should be included in export reports.
        /// </summary>
        [XmlAttribute("export")]
        [DefaultValue(false)]
        public bool Export { get; set; }

        /// <summary>
        ///     The custom export name for this attribute type in export reports.
        /// </summary>
        [XmlAttribute("exportName")]
        public string ExportName { get; set; }

        /// <summary>
        ///     For internal use only:
        ///     Indicates which attribute information to use when attribute is in view mode. A LeftRight option shows the value
        ///     from the matching  part on the left and the value from the matching  part on the right at the same time.
        ///     Values: Option1, Option2, LeftRight
        /// </summary>
        [XmlElement("informationViewMode")]
        public string InfoViewMode { get; set; }

        /// <summary>
        ///     For internal use only:
        ///     Indicates the visual style when the user edits this attribute
        ///     Values: Option1, Option2, LeftRight
        /// </summary>
        [XmlElement("informationEditMode")]
        public string InfoEditMode { get; set; }

        /// <summary>
        /// Whether a new identifier should be auto-generated.
        /// Only makes sense if <see cref="IsIdentifier"/>.
        /// </summary>
        [XmlAttribute("isIdAutoGenerated")]
        [DefaultValue(false)]
        public bool IsIdAutoGenerated { get; set; }

        /// <summary>
        /// The prefix for an auto-generated identifier.
        /// Only relevant when <see cref="IsIdentifier"/> and <see cref="IsIdAutoGenerated"/>.
        /// </summary>
        [XmlAttribute("idPrefix")]
        public string IdPrefix { get; set; }

        [XmlIgnore]
        public bool IdDigitsSpecified { get; set; }

        /// <summary>
        ///     The idDigits for an auto-generated identifier.
        /// </summary>
        [XmlAttribute("idDigits")]
        public int IdDigits { get; set; }
        
        /// <summary>
        /// XmlSerializer ShouldSerialize pattern: imageCaptureSource is written only for
        /// ImageCapture types, even when ImageCaptureSourceSpecified is true.
        /// </summary>
        public bool ShouldSerializeImageCaptureSource()
        {
            return DataType == AttributeTypeDataType.ImageCapture;
        }
        
        /// <summary>
        ///     Indicates if <see cref="ImageCaptureSource" /> is specified
        /// </summary>
        [XmlIgnore]
        public bool ImageCaptureSourceSpecified { get; set; }

        /// <summary>
        /// For image capture attribute type, this is the source of the image capture.
        /// </summary>
        [XmlAttribute("imageCaptureSource")]
        public ImageCaptureSource ImageCaptureSource { get; set; }
        
        /// <summary>
        ///     The expression used to determine visibility
        /// </summary>
        [XmlAttribute("visibilityExpression")]
        public string VisibilityExpression { get; set; }

        /// <summary>
        ///     Indicates if this is an Identifier attribute type for the set.
        /// </summary>
        [XmlAttribute("identifier")]
        [DefaultValue(false)]
        public bool IsIdentifier { get; set; }

        /// <summary>
        /// An empty string equals the default, so it is not written to the XML.
        /// </summary>
        [XmlAttribute("calculatedValueExpression")]
        [DefaultValue("")]
        public string CalculatedValueExpression { get; set; }

        /// <summary>
        ///     The desired decimal places for attribute with calculated value. Number between [0 and infinity)
        /// </summary>
        [XmlAttribute("calculatedValueDecimalPlaces")]
        public int CalculatedValueDecimalPlaces { get; set; }

        /// <summary>
        ///     CalculatedValueDecimalPlaces is specified if not NULL
        /// </summary>
        [XmlIgnore]
        public bool CalculatedValueDecimalPlacesSpecified { get; set; }

        /// <summary>
        ///     Gets or sets the lookup type name. The lookup will use the items and order from this lookup type (based on the name)
        /// </summary>
        [XmlAttribute("lookupTypeName")]
        public string LookupTypeName { get; set; }
        
        /// <summary>
        /// The initializer and DefaultValue(true) must agree. A missing isVisible attribute then
        /// reads as visible, and a visible type writes no attribute.
        /// </summary>
        [XmlAttribute("isVisible")]
        [DefaultValue(true)]
        public bool IsVisible { get; set; } = true;
        
        /// <summary>
        /// Required by XmlSerializer for import.
        /// </summary>
        public AttributeTypeImportDto()
        {
        }

        /// <summary>
        /// Builds the export form from a stored attribute type. Nullable numbers become a value
        /// plus a Specified flag, so a stored null is exported as absent rather than as 0.
        /// </summary>
        public AttributeTypeImportDto(DataAccess.Domain.AttributeType attributeType)
        {
            AttributeTypeKey = attributeType.AttributeTypeKey;
            Name = attributeType.Name;
            DataType = attributeType.DataType;
            // For example, a null MinValue gives MinValue 0 with MinValueSpecified false, so no
            // minValue attribute is written.
            MinValue = attributeType.MinValue ?? 0;
            MinValueSpecified = attributeType.MinValue.HasValue;
            MaxValue = attributeType.MaxValue ?? 0;
            MaxValueSpecified = attributeType.MaxValue.HasValue;
            IsMultiLine = attributeType.IsMultiLine;
            AllowBarcode = attributeType.AllowBarcode;
            Step = attributeType.Step ?? 0;
            StepSpecified = attributeType.Step.HasValue;
            UnitString = attributeType.UnitString;
            ValidationRegex = attributeType.ValidationRegex;
            ValidationErrorMessage = attributeType.ValidationErrorMessage;
            IsRequired = attributeType.IsRequired;
            IsVisible = attributeType.IsVisible;
            IsPersistent = attributeType.IsPersistent;
            VariableName = attributeType.VariableName;
            FieldWidth = attributeType.FieldWidth;
            
            // Only lookups of the wound-state type carry their active flag into the export.
            var isWoundStateAttributeType = attributeType.AttributeTypeKey == WoundStateConstants.WoundStateAttributeTypeKey;
            
            // Lookups are exported only for select-list data types. Any stored lookups on other
            // types are dropped.
            if (attributeType.DataType.IsSelectList())
            {
                AttributeLookups = attributeType.Lookups?
                    .Select(attributeLookup => new AttributeLookupImportDto(attributeLookup, isWoundStateLookup: isWoundStateAttributeType))
                    .ToArray();
            }

            Validations = attributeType.ImageCaptureValidations?
                .Select(imageCaptureValidation => new ImageCaptureValidationImportDto(imageCaptureValidation))
                .ToArray();
            
            WarnIfNotUnique = attributeType.WarnIfNotUnique;

            Export = attributeType.Export;
            ExportName = attributeType.ExportName;

            // GetValueOrDefault plus the flag keeps a null source from exporting as the enum's
            // default member.
            ImageCaptureSource = attributeType.ImageCaptureSource.GetValueOrDefault();
            ImageCaptureSourceSpecified = attributeType.ImageCaptureSource.HasValue;
            VisibilityExpression = attributeType.VisibilityExpression;
            AcceptedFileTypes = attributeType.AcceptedFileTypes; 

            IsIdentifier = attributeType.IsIdentifier;
            CalculatedValueExpression = attributeType.CalculatedValueExpression;
            CalculatedValueDecimalPlaces = attributeType.CalculatedValueDecimalPlaces ?? 0;
            CalculatedValueDecimalPlacesSpecified = attributeType.CalculatedValueDecimalPlaces.HasValue;
            InfoEditMode = attributeType.InfoEditMode;
            InfoViewMode = attributeType.InfoViewMode;

            IsIdAutoGenerated = attributeType.IsIdAutoGenerated;
            if (IsIdAutoGenerated && attributeType.DataType == AttributeTypeDataType.Text)
            {
                IdPrefix = attributeType.IdPrefix;
                IdDigits = attributeType.IdDigits ?? 0;
                IdDigitsSpecified = attributeType.IdDigits.HasValue;
            }

            // When exporting a lookup rec, include the name of the lookup type list it points to.
            if (attributeType.DataType == AttributeTypeDataType.LookupRecommendation)
            {
                // Assert Lookup Recs always have source lists.
                if (!attributeType.SourceListId.HasValue)
                {
                    // Export fails rather than writing a recommendation that has no list to
                    // resolve on import.
                    throw new InvalidOperationException($@"Lookup attribute {attributeType.Id} does not have valid data source");
                }

                // The list is exported by name, not Id, and import resolves it through
                // LookupTypeName.
                var lookupType = DataAccess.Domain.LookupType.Load(attributeType.SourceListId.Value);
                if (lookupType == null)
                {
                    // A source Id that no longer loads is treated the same as a missing one.
                    throw new InvalidOperationException($@"Lookup attribute {attributeType.Id} does not have valid data source");
                }

                LookupTypeName = lookupType.Name;
            }
        }

        /// <summary>
        /// Prefix length is limited to 1–10 characters. The digit count is limited to 0–10.
        /// </summary>
        private const int MinAutoGeneratedLength = 1;
        private const int MaxAutoGeneratedLength = 10;

        private void ValidateAutoGeneratedId()
        {
            if (string.IsNullOrEmpty(IdPrefix))
            {
                throw new ValidationException($"Auto-generated Id must have a prefix.");
            }

            // For example, "WND" passes, and an 11-character prefix fails.
            if (IdPrefix.Length is < MinAutoGeneratedLength or > MaxAutoGeneratedLength)
            {
                throw new ValidationException(
                    $"Auto-generated IdPrefix must have between {MinAutoGeneratedLength} and {MaxAutoGeneratedLength} characters.");
            }

            // Zero digits is allowed; negative values and values above 10 fail.
            if (IdDigits is < 0 or > MaxAutoGeneratedLength)
            {
                throw new ValidationException(
                    $"Auto-generated IdDigits must have between 0 and {MaxAutoGeneratedLength}.");
            }
        }

        /// <summary>
        /// Validates we have a valid attribute type to assign to the <see cref="DataAccess.Domain.AttributeSet"/>.
        /// </summary>
        /// <param name="attributeSet">The <see cref="DataAccess.Domain.AttributeSet"/> we are assigning our <see cref="AttributeTypeImportDto"/> to.</param>
        /// <exception cref="ValidationException">When <see cref="DataType"/> is not assignable to <see cref="DataAccess.Domain.AttributeSetType"/> of <see cref="DataAccess.Domain.AttributeSet"/>.</exception>
        private void VerifyTypeIsAssignableToSet(DataAccess.Domain.AttributeSet attributeSet)
        {
            // Note and ImageNote may only go into Assessment, Secondary or StaticAssessment sets.
            // Other data types are not restricted here.
            if (DataType == AttributeTypeDataType.Note || DataType == AttributeTypeDataType.ImageNote)
            {
                if (!new[] { AttributeSetType.Assessment, AttributeSetType.Secondary, AttributeSetType.StaticAssessment }.Contains(attributeSet.AttributeSetType))
                {
                    throw new ValidationException($"{DataType} note cannot be assigned to a set of type {attributeSet.AttributeSetType}");
                }
            }
            else if (DataType == AttributeTypeDataType.ImageCapture)
            {
                // ImageCapture is narrower: it is allowed only in Assessment and Secondary sets.
                if (!new[] { AttributeSetType.Assessment, AttributeSetType.Secondary }.Contains(attributeSet.AttributeSetType))
                {
                    throw new ValidationException($"{DataType} note cannot be assigned to a set of type {attributeSet.AttributeSetType}");
                }
            }
        }

        /// <summary>
        /// Returns true when the imported image validations differ from the stored ones. Order does
        /// not matter.
        /// </summary>
        private bool AreImageValidationsModified(List<ImageCaptureValidation> existingValidations)
        {
            // A null or empty import counts as modified only if validations are stored.
            if (Validations == null || !Validations.Any())
            {
                return existingValidations.Any();
            }

            // A count difference decides the result without building sets.
            if (Validations.Length != existingValidations.Count)
            {
                return true;
            }

            // Stored validations are converted to DTOs so both sides are compared with the same
            // equality comparer.
            var existingAsDto = existingValidations.Select(validation
                => new ImageCaptureValidationImportDto(validation));

            var existingValidationsSet = new HashSet<ImageCaptureValidationImportDto>(existingAsDto,
                new ImageCaptureValidationImportDto.ImageCaptureValidationImportDtoEqualityComparer());
            var dtoValidationsSet = new HashSet<ImageCaptureValidationImportDto>(Validations,
                new ImageCaptureValidationImportDto.ImageCaptureValidationImportDtoEqualityComparer());

            // Set comparison ignores order, and duplicate entries collapse.
            return !existingValidationsSet.SetEquals(dtoValidationsSet);
        }
    }
    
    /// <summary>
    /// One select-list choice. On import it is matched to a stored lookup by AttributeLookupKey.
    /// </summary>
    [XmlRoot("attributeLookup")]
    public class AttributeLookupImportDto
    {
        [XmlAttribute("attributeLookupKey")]
        public Guid AttributeLookupKey { get; set; }

        [XmlAttribute("text")]
        public string Text { get; set; }

        [XmlAttribute("value")]
        [DefaultValue("")]
        public string Value { get; set; }

        [XmlAttribute("code")]
        public string Code { get; set; }
        
        /// <summary>
        /// Exported as true only for lookups of the wound-state attribute type.
        /// </summary>
        [XmlAttribute("activeWoundState")]
        [DefaultValue(false)]
        public bool IsActiveWoundState { get; set; }

        /// <summary>
        /// Required by XmlSerializer for import.
        /// </summary>
        public AttributeLookupImportDto()
        {
        }

        public AttributeLookupImportDto(DataAccess.Domain.AttributeLookup data, bool isWoundStateLookup)
        {
            Text = data.Text;
            Value = data.Value;
            Code = data.Code;
            AttributeLookupKey = data.AttributeLookupKey;
            // Forced false outside the wound-state type, so other lists never export the flag.
            IsActiveWoundState = isWoundStateLookup && data.IsActiveWoundState;
        }

        /// <summary>
        /// Imports a lookup from Xml.
        /// </summary>
        /// <param name="attributeTypeId">The Id of the attributetype to add/update the lookup to.</param>
        /// <param name="existingLookups">The Ids of lookups already associated with this attribute type - if this dto matches one of these it will be a lookup update and not a new lookup.</param>
        /// <param name="orderIndex">The order index of this lookup.</param>
        /// <param name="isWoundStateAttributeType">Whether or not this lookup is imported to the wound state attribute type.</param>
        /// <param name="logChanges">Whether or not to log any changes made to this lookup.</param>
        /// <returns>The loaded/created lookup.</returns>
        /// <exception cref="ApplicationException"></exception>
        public (DataAccess.Domain.AttributeLookup, bool) Import(
            Guid attributeTypeId,
            IReadOnlyList<DataAccess.Domain.AttributeLookup> existingLookups,
            int orderIndex,
            bool isWoundStateAttributeType,
            bool logChanges)
        {
            // A key that matches an existing lookup updates it; any other key creates a new lookup
            // for this attribute type.
            var lookup = existingLookups.FirstOrDefault(lookup => lookup.AttributeLookupKey == AttributeLookupKey) ??
                         DataAccess.Domain.AttributeLookup.CreateNew(attributeTypeId);

            // Validation runs before any field is assigned, so a failing input leaves the loaded
            // lookup unchanged.
            if (string.IsNullOrEmpty(Text))
            {
                throw new ApplicationException(
                    $"A text value is required for attribute lookup AttributeLookupKey: '{AttributeLookupKey}'");
            }

            // Semicolons are rejected in Text and Value. A null Value skips its check.
            if (Text.Contains(";"))
            {
                throw new ValidationException("Text", "Text field can not contain semicolon (;).", Text);
            }

            if (Value?.Contains(";") == true)
            {
                throw new ValidationException("Value", "Value field can not contain semicolon (;).", Value);
            }

            lookup.AttributeLookupKey = AttributeLookupKey;
            lookup.AttributeTypeFk = attributeTypeId;
            // Values are stored trimmed. A Value or Code that is blank or whitespace is stored as
            // null.
            lookup.Text = Text.Trim();
            lookup.Value = string.IsNullOrWhiteSpace(Value) ? null : Value.Trim();
            lookup.Code = string.IsNullOrWhiteSpace(Code) ? null : Code.Trim();
            // The order comes from the caller's position for this lookup, not from the XML.
            lookup.OrderIndex = orderIndex;
            lookup.IsActiveWoundState = IsActiveWoundState;
            
            // The lookup is saved only when an assigned value changed, so re-importing identical
            // data writes nothing.
            var dirtyStateChanged = lookup.IsDirty;
            if (dirtyStateChanged)
            {
                lookup.Save(logChanges);
            }

            // Only update  WoundStateDisplay if lookup is a Wound State lookup
            if (isWoundStateAttributeType)
            {
                // The lookup has already been saved; the display record is looked up by its Id.
                dirtyStateChanged = UpdateWoundStateDisplayRecord(logChanges, lookup);
            }

            return (lookup, dirtyStateChanged);
        }

        /// <summary>
        /// Keeps the display record's active flag in line with the lookup. Returns whether that
        /// record was created or changed.
        /// </summary>
        private static bool UpdateWoundStateDisplayRecord(bool logChanges, DataAccess.Domain.AttributeLookup attributeLookup)
        {
            bool dirtyStateChanged;
            
            var woundStateDisplayItem = DataAccess.Domain.WoundStateDisplay
                .SelectByAttributeLookup(attributeLookup.Id, false);
            
            if (woundStateDisplayItem == null)
            {
                // A newly created display record always counts as a change.
                dirtyStateChanged = true;
                
                woundStateDisplayItem = DataAccess.Domain.WoundStateDisplay
                    .CreateNew(attributeLookup.Id, attributeLookup.IsActiveWoundState);
                
                woundStateDisplayItem.Save(logChanges);
            }
            else
            {
                woundStateDisplayItem.IsActive = attributeLookup.IsActiveWoundState;

                // The record is saved only when IsActive actually changed.
                dirtyStateChanged = woundStateDisplayItem.IsDirty;
                if (dirtyStateChanged)
                {
                    woundStateDisplayItem.Save(logChanges);
                }
            }

            return dirtyStateChanged;
        }
    }
}
