/*
 * Wraps one attribute-type database row as an editable domain object. Property accessors convert
 * between the row's raw columns (ints, shorts, bit masks, nullable numbers) and typed values.
 * Static helpers query Database.Instance.AttributeType and turn each returned row into an object
 * through Load. Load snapshots the row into originalRow, while CreateNew marks the object new and
 * keeps no snapshot. Save and Delete compare the live row with that snapshot in
 * PopulateAuditItems, write field-level audit entries, and only then call the data layer.
 * CreateActualValue turns stored text into a typed value by data type, and other helpers check
 * whether the variable name is referenced by visibility or validation expressions in the same
 * attribute set.
 */
using NodaTime;
using Silhouette.AuditLog;
using Silhouette.Common.Expression;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using Silhouette.Common.Util;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// The constructor is private, so instances come only from CreateNew or the Load overloads. The
    /// query helpers below all end in Load, so every non-null object they return starts with a
    /// snapshot of its row and IsNew false.
    /// </summary>
    public class AttributeType : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Live row that every mapped property reads and writes directly. Edits stay in memory
        /// until Save sends this row to the data layer.
        /// </summary>
        private AttributeType_rowdata row;

        /// <summary>
        /// Baseline copy taken by the Row setter for loaded objects and again after each Save.
        /// PopulateAuditItems diffs against it and IsDirty compares with it. Null means the object
        /// has not been persisted through this instance, which routes auditing into the insert
        /// branch.
        /// </summary>
        private AttributeType_rowdata originalRow;

        public AttributeTypeDataType DataType
        {
            // The stored int is cast straight to the enum without a range check, so an int with no
            // matching member comes back as an unnamed enum value rather than an error.
            get => (AttributeTypeDataType)Row.dataType;
            set => Row.dataType = (int)value;
        }

        public string Name
        {
            get => Row.name;
            set => Row.name = value;
        }

        public string VariableName
        {
            get => Row.variableName;
            // Trimmed on write so surrounding spaces never reach the row. Null stays null because
            // of the null-conditional call.
            set => Row.variableName = value?.Trim();
        }

        public Guid AttributeSetFk
        {
            get => Row.attributeSetFk;
            set => Row.attributeSetFk = value;
        }

        public string VisibilityExpression
        {
            get => Row.visibilityExpression;
            set => Row.visibilityExpression = value;
        }

        public bool HasVisibilityExpression
        {
            // Only null or empty counts as having no expression; a whitespace-only string still
            // reports true.
            get => !string.IsNullOrEmpty(VisibilityExpression);
        }

        public bool IsMultiLine
        {
            get => Row.isMultiLine;
            set => Row.isMultiLine = value;
        }

        public bool IsPersistent
        {
            get => Row.isPersistent;
            set => Row.isPersistent = value;
        }

        public bool IsRequired
        {
            get => Row.isRequired;
            set => Row.isRequired = value;
        }

        public bool IsVisible
        {
            get => Row.isVisible;
            set => Row.isVisible = value;
        }

        public decimal? MinValue
        {
            get => Row.minValue;
            set => Row.minValue = value;
        }

        public decimal? MaxValue
        {
            get => Row.maxValue;
            set => Row.maxValue = value;
        }

        /// <summary>
        /// Not stored in the row. It stays null until a caller or SetAttributeTypeChildCollections
        /// assigns it, and GetLookups falls back to a database query only while it is null.
        /// </summary>
        public IReadOnlyList<AttributeLookup> Lookups { get; set; }

        /// <summary>
        /// Also kept outside the row; SetAttributeTypeChildCollections fills it only for
        /// ImageCapture types.
        /// </summary>
        public IReadOnlyList<ImageCaptureValidation> ImageCaptureValidations { get; set; }

        public ImageCaptureSource? ImageCaptureSource
        {
            // The column holds a nullable short. The property pattern maps a null column to null
            // and otherwise casts the number to the enum; the setter does the reverse.
            get => Row.imageCaptureSource is { } source
                ? (ImageCaptureSource)source
                : null;
            set => Row.imageCaptureSource = value is { } source
                ? (short)source
                : null;
        }

        public bool IsIdentifier
        {
            get => Row.identifier;
            set => Row.identifier = value;
        }

        public Guid AttributeTypeKey
        {
            get => Row.attributeTypeKey;
            set => Row.attributeTypeKey = value;
        }

        public decimal? Step
        {
            get => Row.step;
            set => Row.step = value;
        }

        public string ValidationRegex
        {
            get => Row.validationRegex;
            set => Row.validationRegex = value;
        }

        public string ValidationErrorMessage
        {
            get => Row.validationErrorMessage;
            set => Row.validationErrorMessage = value;
        }

        public int FieldWidth
        {
            get => Row.fieldWidth;
            set => Row.fieldWidth = value;
        }

        public bool WarnIfNotUnique
        {
            get => Row.warnIfNotUnique;
            set => Row.warnIfNotUnique = value;
        }

        public string UnitString
        {
            get => Row.unitString;
            set => Row.unitString = value;
        }

        public bool Export
        {
            get => Row.export;
            set => Row.export = value;
        }

        public string ExportName
        {
            get => Row.exportName;
            set => Row.exportName = value;
        }

        public int OrderIndex
        {
            get => Row.orderIndex;
            set => Row.orderIndex = value;
        }

        public FileAttributeFileTypes[] AcceptedFileTypes
        {
            get
            {
                // The column is a bit mask of FileAttributeFileTypes values, and null and 0 both
                // mean no types. Each enum member whose bits overlap the mask is returned, so with
                // members worth 1, 2 and 4 a stored 5 yields the first and third. A member worth 0
                // can never be returned, because the mask ANDed with 0 is always 0.
                var acceptedFileTypesValue = Row.acceptedFileTypes.GetValueOrDefault();
                if (acceptedFileTypesValue == 0)
                    return Array.Empty<FileAttributeFileTypes>();

                return Enum.GetValues(typeof(FileAttributeFileTypes))
                    .OfType<FileAttributeFileTypes>()
                    .Where(x => (acceptedFileTypesValue & (int)x) != 0)
                    .ToArray();
            }
            // Writing ORs the members into one int, so order and duplicates make no difference:
            // the first and third of members worth 1, 2 and 4 store 5. When IsNullOrEmpty holds
            // for the array, the column is set to null rather than 0.
            set => Row.acceptedFileTypes = value.IsNullOrEmpty()
                ? null
                : value.Aggregate(0, (agg, val) => agg | (int)val);
        }

        public string CalculatedValueExpression
        {
            get => Row.calculatedValueExpression;
            set => Row.calculatedValueExpression = value;
        }

        public int? CalculatedValueDecimalPlaces
        {
            get => Row.calculatedValueDecimalPlaces;
            // The column is a short. In an unchecked context the explicit cast keeps only the low
            // 16 bits, so 70000 would be stored as 4464. Null passes through as null.
            set => Row.calculatedValueDecimalPlaces = value is null
                ? null
                : (short)value;
        }

        public bool IsIdAutoGenerated
        {
            get => Row.isIdAutoGenerated;
            set => Row.isIdAutoGenerated = value;
        }

        public bool AllowBarcode
        {
            get => Row.allowBarcode;
            set => Row.allowBarcode = value;
        }

        public string IdPrefix
        {
            get => Row.idPrefix;
            set => Row.idPrefix = value;
        }

        public int? IdDigits
        {
            get => Row.idDigits;
            // Same nullable int-to-short narrowing as CalculatedValueDecimalPlaces.
            set => Row.idDigits = value is null
                ? null
                : (short)value;
        }

        public string InfoViewMode
        {
            get => Row.infoViewMode;
            set => Row.infoViewMode = value;
        }

        public string InfoEditMode
        {
            get => Row.infoEditMode;
            set => Row.infoEditMode = value;
        }

        public Guid? SourceListId
        {
            // Backed by the lookupTypeFk column, which is also the property name this value is
            // logged under in the audit entries.
            get => Row.lookupTypeFk;
            set => Row.lookupTypeFk = value;
        }

        /// <summary>
        /// Forces callers through CreateNew (new, no snapshot) or Load (existing, snapshotted),
        /// which keep IsNew and originalRow consistent with each other.
        /// </summary>
        private AttributeType()
        {
        }

        /// Returns a row for the given attribute type
        public AttributeType_rowdata GetAttributeType(Guid attributeTypeId)
        {
            // Reads purely by the argument. Nothing from this instance's own row is used, and the
            // raw row is returned without wrapping.
            return ((IDataAccessBase<AttributeType_rowdata>)Database.Instance.AttributeType).select(attributeTypeId);
        }

        /// Returns a list for the given attributeSetId
        public static List<AttributeType> GetAttributeTypes(Guid attributeSetId, bool showVisibleOnly)
        {
            // Always asks the data layer for active rows only (activeOnly true) and passes
            // showVisibleOnly through. Each row is wrapped by Load.
            return Database.Instance.AttributeType.GetAttributeTypes(attributeSetId, true, showVisibleOnly)
                .Select(Load)
                .ToList();
        }

        /// Returns the ids of all attribute types of the given data type
        public static HashSet<Guid> GetAttributeTypesOfType(AttributeTypeDataType type)
        {
            // Reads every attribute-type row through the untyped select() and filters by data type
            // in memory. The resulting set spans all attribute sets, and its cost grows with the
            // whole table.
            return new HashSet<Guid>(((IDataAccessBase<AttributeType_rowdata>)Database.Instance.AttributeType).select()
                .Where(a => a.dataType == (int)type)
                .Select(a => a.id));
        }

        public static bool HasValue(Guid attributeTypeId)
        {
            return Database.Instance.AttributeType.HasValue(attributeTypeId);
        }


        /// Returns a list of the attribute types of the given attribute set.
        public static List<AttributeType> GetAttributeTypes(Guid attributeSetId, bool activeOnly, bool showVisibleOnly)
        {
            List<AttributeType> result = new List<AttributeType>();
            List<AttributeType_rowdata> rows = Database.Instance.AttributeType.GetAttributeTypes(attributeSetId, activeOnly, showVisibleOnly);
            // A null list from the data layer yields an empty list, so callers can iterate without
            // a null check. Unlike the two-argument overload, activeOnly is chosen by the caller
            // here.
            if (rows != null)
            {
                foreach (AttributeType_rowdata row in rows)
                {
                    result.Add(Load(row));
                }
            }
            return result;
        }

        public static AttributeType CreateNew(Guid attributeSetId)
        {
            AttributeType attributeType = new AttributeType();
            // Defaults for a fresh type: Integer data type, visible, not required, orderIndex
            // fixed at 1 (ReturnNextOrderIndex is a separate call), and a newly generated
            // attributeTypeKey. ProposedReplacementVariableNameIsUnique and CanRemove later
            // identify the type by that key.
            AttributeType_rowdata insertRow = new AttributeType_rowdata
            {
                name = "New Type",
                dataType = (int)AttributeTypeDataType.Integer,
                minValue = null,
                maxValue = null,
                attributeSetFk = attributeSetId,
                orderIndex = 1,
                step = null,
                unitString = null,
                validationErrorMessage = null,
                isRequired = false,
                isVisible = true,
                attributeTypeKey = Guid.NewGuid()
            };
            // IsNew must be set before Row. The Row setter skips the snapshot only for new
            // objects, which leaves originalRow null so that Save inserts the row and audits every
            // field as an insert.
            attributeType.IsNew = true;
            attributeType.Row = insertRow;
            return attributeType;
        }

        public static AttributeType Load(Guid attributeTypeId, bool returnDeletedAttributeType)
        {
            // returnDeletedAttributeType is forwarded to the data layer. A missing row comes back
            // null, and Load passes that null on.
            AttributeType_rowdata attributeTypeRow = ((IDataAccessBase<AttributeType_rowdata>)Database.Instance.AttributeType).select(attributeTypeId, returnDeletedAttributeType);
            return Load(attributeTypeRow);
        }

        public static string GetGeneratedId(Guid attributeTypeId, bool checkUnique)
        {
            return Database.Instance.AttributeType.GetGeneratedId(attributeTypeId, checkUnique);
        }

        public static List<AttributeType> SelectAttributeTypes(Guid attributeSetId)
        {
            // With two arguments this binds to GetAttributeTypes(Guid, bool). The result is
            // therefore the active types of the set with visibility left unfiltered (activeOnly
            // true, showVisibleOnly false).
            return GetAttributeTypes(attributeSetId, false);
        }

        public static AttributeType[] SelectAttributeTypes()
        {
            // SelectAll returns rows from every attribute set, and each one is wrapped by Load.
            return Database.Instance.AttributeType
                .SelectAll()
                .Select(Load)
                .ToArray();
        }

        public bool ProposedReplacementVariableNameIsUnique(string proposedVariableName)
        {
            // Null, empty or whitespace names are never unique. A non-blank name is checked
            // exactly as given, without the trim that the VariableName setter applies.
            if (string.IsNullOrWhiteSpace(proposedVariableName))
            {
                return false;
            }

            // This type's own AttributeTypeKey is passed as the excluded key for the existence
            // check.
            var exists = VariableNameExists(proposedVariableName, AttributeTypeKey);

            return !exists;
        }

        /// <summary>
        /// Checks the visibility expressions of the other attribute types in the same attribute set for a reference to this variable.
        /// </summary>
        /// <param name="attributeTypesToIgnore">Ids of the attribute types to ignore during validation.</param>
        /// <returns>true if in use.</returns>
        public bool IsInUseByVisibilityExpression(IReadOnlyList<Guid> attributeTypesToIgnore = null)
        {
            // A null ignore list becomes an empty array, so the Contains check below needs no null
            // test.
            attributeTypesToIgnore = attributeTypesToIgnore ?? Array.Empty<Guid>();

            // Candidates come from SelectAttributeTypes, so they are the active types of the same
            // set, hidden ones included. This type (matched by Id), types without an expression
            // and ignored ids are skipped.
            var attributesWithExpression = SelectAttributeTypes(AttributeSetFk)
                .Where(attr => attr.HasVisibilityExpression &&
                               attr.Id != Id &&
                               !attributeTypesToIgnore.Contains(attr.Id))
                .Select(attr => attr.VisibilityExpression);
            foreach (string expression in attributesWithExpression)
            {
                // Stops at the first expression that references VariableName. An empty candidate
                // list returns false.
                if (Expression.ContainsReferenceToVariable(expression, VariableName))
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsUsedAsAttributeSetValidationDisplayAttribute()
        {
            // Compares this Id with each validation's DisplayAttributeTypeId in the same attribute
            // set. Returns true on the first match, and false for a set with no validations.
            foreach (AttributeSetValidation attributeSetValidation in AttributeSetValidation.SelectByAttributeSet(AttributeSetFk))
            {
                if (Id == attributeSetValidation.DisplayAttributeTypeId)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsInUseByAttributeSetValidation()
        {
            foreach (AttributeSetValidation attributeSetValidation in AttributeSetValidation.SelectByAttributeSet(AttributeSetFk))
            {
                // A null or empty VariableName never matches, so such a type reports false even
                // when validations exist. Otherwise the first validation expression that
                // references the name returns true.
                if (!string.IsNullOrEmpty(VariableName) &&
                    Expression.ContainsReferenceToVariable(
                        attributeSetValidation.ValidationExpression,
                        VariableName))
                {
                    return true;
                }
            }

            return false;
        }

        public bool CanBeUsedAsIntegrationIdentifier()
        {
            // Only single-select lists and single-line text qualify; multi-line text and every
            // other data type return false.
            return DataType == AttributeTypeDataType.SingleSelectList ||
                   (DataType == AttributeTypeDataType.Text && !IsMultiLine);
        }

        /// <summary>
        /// For a given attribute set, returns the next orderIndex to use.
        /// This is determined by finding the attribute type with the largest orderIndex and adding + 1. 
        /// It defaults to 0.
        /// This method should be used when inserting a new attribute type only.
        /// </summary>
        public static int ReturnNextOrderIndex(Guid attributeSetFk)
        {
            // Starts at 0 and keeps the largest orderIndex + 1 among rows of the given set, read
            // from the whole table and filtered in memory. Indexes 0, 3 and 1 give 4. A set with
            // no rows gives 0, and because of the 0 start, a set whose indexes are all negative
            // also gives 0.
            int maxOrderIndex = 0;

            List<AttributeType_rowdata> list = ((IDataAccessBase<AttributeType_rowdata>)Database.Instance.AttributeType).select();
            if (list != null)
            {
                foreach (AttributeType_rowdata a in list)
                {
                    if (a.attributeSetFk.Equals(attributeSetFk))
                    {
                        maxOrderIndex = Math.Max(maxOrderIndex, a.orderIndex + 1);
                    }
                }
            }

            return maxOrderIndex;
        }

        public static List<AttributeType> SelectByAssessmentTypeVersion(Guid assessmentTypeVersion, AttributeTypeDataType? dataType = null)
        {
            return Database.Instance.AttributeType
                    .SelectByAssessmentTypeVersion(assessmentTypeVersion, dataType)
                    .Select(Load)
                    .ToList();
        }

        public static object CreateActualValue(AttributeType_rowdata attributeType, string rawValue)
        {
            // Wraps the row with Load and defers to the typed overload. The wrapper has no
            // preloaded Lookups, so select-list values are looked up in the database.
            return CreateActualValue(Load(attributeType), rawValue);
        }

        public static object CreateActualValue(AttributeType attributeType, string rawValue)
        {
            // Null, empty or whitespace-only input yields null for every data type before the
            // switch. Otherwise the value is converted by data type, and parse failures in the
            // Integer, Decimal and Boolean cases throw.
            if (string.IsNullOrWhiteSpace(rawValue))
            {
                return null;
            }

            switch (attributeType.DataType)
            {
                case AttributeTypeDataType.Integer:
                    {
                        // Integers are parsed as a double with the current culture and then
                        // checked for a fraction: "3.0" gives 3, while "3.5" throws
                        // FormatException. This also accepts input such as "3e2", which parses to
                        // 300.
                        var intValueDouble = double.Parse(rawValue);
                        if (Math.Floor(intValueDouble) != intValueDouble)
                            throw new FormatException("Integer must not contain decimal places");

                        return (int)intValueDouble;
                    }

                case AttributeTypeDataType.Decimal:
                    // Decimal values are parsed with the current culture and come back as a
                    // double, not a decimal.
                    return double.Parse(rawValue);
                case AttributeTypeDataType.Boolean:
                    // bool.Parse accepts "True" or "False" in any letter case with surrounding
                    // white space. Anything else, such as "1", throws FormatException.
                    return bool.Parse(rawValue);
                case AttributeTypeDataType.Date:
                    // Dates must match yyyy/MM/dd HH:mm:ss exactly, with a 24-hour clock and the
                    // invariant culture. Any other shape returns null instead of throwing.
                    return DateTime.TryParseExact(
                        rawValue,
                        "yyyy/MM/dd HH:mm:ss",
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.None,
                        out DateTime result)
                        ? result
                        : (DateTime?)null;
                case AttributeTypeDataType.Text:
                    return rawValue;
                case AttributeTypeDataType.SingleSelectList:
                    {
                        // Uses the preloaded lookup list when present, otherwise reads the lookups
                        // from the database.
                        var lookups = GetLookups(attributeType);
                        if (lookups.Any())
                        {
                            // The raw value is matched against lookup Text, ignoring case. Single
                            // throws InvalidOperationException when no lookup or more than one
                            // lookup matches. The lookup's Value is returned, or its Text when
                            // Value is empty; with no lookups at all the result is null.
                            var selectedItem = lookups.Single(x => string.Equals(x.Text, rawValue, StringComparison.OrdinalIgnoreCase));
                            return string.IsNullOrEmpty(selectedItem.Value)
                                ? selectedItem.Text
                                : selectedItem.Value;
                        }

                        return null;
                    }
                case AttributeTypeDataType.MultiSelectList:
                    {
                        var lookups = GetLookups(attributeType);
                        if (lookups.Any())
                        {
                            // The raw value is split on ';' without trimming, so "A; B" yields the
                            // parts "A" and " B", and " B" does not match a lookup "B". Output
                            // follows lookup order rather than input order, drops unmatched parts
                            // and is joined back with ';'. When nothing matches, the result is an
                            // empty string, not null.
                            var selectedItems = rawValue.Split(';');
                            var matchingItems = lookups
                                .Where(a => selectedItems.Contains(a.Text, StringComparer.OrdinalIgnoreCase))
                                .Select(a => string.IsNullOrEmpty(a.Value)
                                    ? a.Text
                                    : a.Value)
                                .ToArray();
                            return string.Join(";", matchingItems);
                        }

                        return null;
                    }
                case AttributeTypeDataType.SourceList:
                    // Source-list values are read from their stored form by LookupNoteValue and
                    // converted to the value used in expressions.
                    var lookupValue = LookupNoteValue.FromDatabaseValue(rawValue);
                    return lookupValue.GetExpressionValue();
                default:
                    // Every other data type, such as Unit or ImageCapture, returns the raw text
                    // unchanged.
                    return rawValue;
            }
        }

        private static IReadOnlyList<AttributeLookup> GetLookups(AttributeType attributeType)
        {
            // A non-null Lookups wins even when empty, in which case the select-list cases see no
            // lookups and return null. Only a null Lookups triggers the database read, and that
            // result is not stored back on the object.
            return attributeType.Lookups ?? AttributeLookup.GetAttributeLookups(attributeType.Id, true);
        }

        public static List<AttributeType> GetPersistentAttributeTypes(Guid assessmentTypeVersionId)
        {
            return Database.Instance.AttributeType.GetPersistentAttributeTypes(assessmentTypeVersionId)
                .Select(row => Load(row))
                .ToList();
        }

        public static bool VariableNameExists(string variableName, Guid? excludedAttributeTypeKey = null)
        {
            return Database.Instance.AttributeType.VariableNameExists(variableName, excludedAttributeTypeKey);
        }

        public static List<AttributeType> GetAttributeTypesByIds(IReadOnlyCollection<Guid> attributeTypeIds)
        {
            var data = Database.Instance.AttributeType.GetAttributeTypesByIds(attributeTypeIds);
            return data.Select(Load).ToList();
        }
        
        public static void SetAttributeTypeChildCollections(
            IEnumerable<AttributeType> types,
            IReadOnlyCollection<AttributeLookup> lookups,
            IReadOnlyCollection<ImageCaptureValidation> imageValidations,
            Func<IReadOnlyList<Unit_rowdata>> getUnits)
        {
            // All four arguments are required, and a null throws ArgumentNullException before any
            // type is touched. Types that are neither ImageCapture, a select list nor Unit keep
            // whatever Lookups and ImageCaptureValidations they already had.
            if (types is null)
            {
                throw new ArgumentNullException(nameof(types));
            }

            if (lookups is null)
            {
                throw new ArgumentNullException(nameof(lookups));
            }

            if (imageValidations is null)
            {
                throw new ArgumentNullException(nameof(imageValidations));
            }

            if (getUnits is null)
            {
                throw new ArgumentNullException(nameof(getUnits));
            }

            foreach (var type in types)
            {
                // Each type gets only the validations whose attributeTypeFk equals its Id, as an
                // array. When nothing matches, it gets an empty array, not null.
                if (type.DataType == AttributeTypeDataType.ImageCapture)
                {
                    type.ImageCaptureValidations = imageValidations
                        .Where(validation => validation.Row.attributeTypeFk == type.Id)
                        .ToArray();
                }
                else if (type.DataType.IsSelectList())
                {
                    // Select-list types receive their own lookups sorted by OrderIndex. The filter
                    // scans the whole lookups collection once per type.
                    type.Lookups = lookups
                        .Where(lookup => lookup.Row.attributeTypeFk == type.Id)
                        .OrderBy(lookup => lookup.OrderIndex)
                        .ToArray();
                }

                else if (type.DataType == AttributeTypeDataType.Unit)
                {
                    // The callback runs once per Unit-type object, not once per call. Its units
                    // become synthetic lookups, one per unit, in the callback's order.
                    var units = getUnits();
                    var unitLookups = new List<AttributeLookup>();
                    for (var i = 0; i < units.Count; i++)
                    {
                        var unit = units[i];
                        var lookup = AttributeLookup.CreateNew(type.Id, true);
                        // The lookup id is created by GuidDeterministic.Create from the unit id
                        // and the type Id joined with '|'. Text is the unit name, Value the unit
                        // id as a string, and OrderIndex the unit's position, so the first unit
                        // gets 0.
                        lookup.Row.id = GuidDeterministic.Create($"{unit.id}|{type.Id}");
                        lookup.Row.text = unit.name;
                        lookup.Row.value = unit.id.ToString();
                        lookup.Row.orderIndex = i;
                        lookup.UnitId = unit.id;
                        unitLookups.Add(lookup);
                    }

                    type.Lookups = unitLookups;
                }
            }
        }

        /// <summary>
        /// Whether a type appears in output depends on its data type alone. The static form lets
        /// the check be passed as a method group.
        /// </summary>
        public bool IncludeInOutput() => DataType.IncludeInOutput();

        public static bool IncludeInOutput(AttributeType attributeType) => attributeType.IncludeInOutput();


        public bool CanRemove()
        {
            // Types whose attributeTypeKey is a patient-table or system attribute key cannot be
            // removed; any other type returns true. The check uses the key, not Id.
            if (PatientAttributeTypes.IsPatientTableAttribute(Row.attributeTypeKey))
            {
                return false;
            }

            if (SystemAttributeTypes.IsSystemAttributeType(Row.attributeTypeKey))
            {
                return false;
            }

            return true;
        }

        public static IReadOnlyList<AttributeType> GetBySearchDefinitionType(SearchDefinitionType searchDefinitionType)
        {
            return Database.Instance.AttributeType
                .GetBySearchDefinitionType(searchDefinitionType)
                .Select(Load)
                .ToList();
        }

        public static IReadOnlyList<AttributeType> GetPublishedByAssessmentType(Guid assessmentTypeId)
        {
            return Database.Instance.AttributeType
                .GetPublishedByAssessmentType(assessmentTypeId)
                .Select(Load)
                .ToList();
        }

        #region Replace AuditType Classes

        /// <summary>
        /// The row's primary id, which is distinct from AttributeTypeKey. Lookup and validation
        /// filtering and the audit object id all use it.
        /// </summary>
        public Guid Id => Row.id;

        public LoggingType LoggingType => LoggingType.AttributeType;

        public AttributeType_rowdata Row
        {
            get => row;
            internal set
            {
                row = value;
                // Assigning a row to a loaded object snapshots it with Clone(false) as the audit
                // baseline. For a new object or a null row the baseline is cleared, so the next
                // audit runs the insert branch, or records nothing when both rows are null.
                if (value != null && !IsNew)
                {
                    originalRow = value.Clone(false);
                }
                else
                {
                    originalRow = null;
                }
            }
        }

        /// <summary>
        /// The row's serverChangeDate converted to ticks since the Unix epoch, so Version changes
        /// whenever that timestamp changes.
        /// </summary>
        public long Version => Row.serverChangeDate.ToUnixTimeTicks();

        public bool IsNew { get; protected set; }

        /// <summary>
        /// New objects always count as dirty. Otherwise the live row is compared with the snapshot
        /// using the row type's Equals.
        /// </summary>
        public bool IsDirty => IsNew || !row.Equals(originalRow);

        /// <summary>
        /// Reused buffer. PopulateAuditItems clears and refills it on each Save or Delete, and it
        /// is handed to AuditLog.LogChanges only when non-empty.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        public static bool IsUndefinedId(Guid id)
        {
            // Guid.Empty is the only undefined id.
            return id.Equals(Guid.Empty);
        }

        public static AttributeType Load(Guid id)
        {
            // Loads without the deleted flag, unlike Load(Guid, bool). A missing row gives null.
            return Load(((IDataAccessBase<AttributeType_rowdata>)Database.Instance.AttributeType).select(id));
        }

        public static AttributeType Load(AttributeType_rowdata row)
        {
            // A null row returns null rather than an empty object, so callers of the single-row
            // loaders must handle null.
            if (row == null)
            {
                return null;
            }

            var dbObj = new AttributeType();
            // IsNew is still false at this point, so the Row setter snapshots the row and later
            // saves are audited as updates.
            dbObj.Row = row;
            return dbObj;
        }

        public void Save(bool logChanges)
        {
            // Audit entries are built and logged before the database call, so a failing insert or
            // update still leaves its entries in the audit log. For a new object the insert branch
            // records every field.
            if (logChanges)
            {
                PopulateAuditItems(false);
                if (auditItems.Count > 0)
                    AuditLog.LogChanges(auditItems);
            }

            if (IsNew)
            {
                try
                {
                    Database.Instance.AttributeType.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }

                // IsNew turns false only after insert returns. If insert throws, the object stays
                // new and a later Save attempts the insert again.
                IsNew = false;
            }
            else
            {
                Database.Instance.AttributeType.update(Row);
            }

            // Refreshing the snapshot makes the saved state the new baseline. The next update then
            // logs only fields changed after this save, and IsDirty compares against it.
            originalRow = row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            // Always logs changes.
            Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // A soft delete marks the in-memory row as deleted only when logging, so for a
                // loaded object the update branch records isDeleted going from False to True. A
                // hard delete instead records every original value as removed. In both cases the
                // data layer delete runs afterwards, logged or not, and the snapshot is not
                // refreshed.
                if (!hardDelete)
                {
                    row.isDeleted = true;
                }

                PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0)
                    AuditLog.LogChanges(auditItems);
            }

            ((IDataAccessBase<AttributeType_rowdata>)Database.Instance.AttributeType).delete(Row.id, hardDelete);
        }

        private void PopulateAuditItems(bool hardDelete)
        {
            // The user comes from the current AuditContext when there is one, otherwise from
            // ClaimsPrincipal.Current. It is resolved before the null-row check.
            var auditLogUser = AuditContext.Current?.User ?? ClaimsPrincipal.Current!.GetAuditLogUser();
            auditItems.Clear();

            // With neither a live row nor a baseline there is nothing to describe, so the buffer
            // stays empty and Save or Delete logs nothing.
            if (Row == null && originalRow == null)
            {
                return;
            }

            // Optional action id, attached to every item when an AuditContext with an AuditAction
            // is active.
            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var objectType = AuditLog.GetLoggingType(LoggingType);
            // The object id falls back to the baseline's id when the live row is gone.
            var objectId = Row != null ? Row.id : originalRow.id;

            // No baseline means insert, a missing live row or a hard delete means delete, and
            // anything else is an update. The three branches list the same 36 fields in the same
            // order, so a new column needs an entry in each branch to be audited.
            if (originalRow == null)
            {
                //  insert 
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "id", AuditLogControlIds.AttributeType.Id, null, Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "name", AuditLogControlIds.AttributeType.Name, null, Row.name, true, auditLogActionId);
                // dataType and the other enum-backed columns are logged as their stored numbers,
                // not enum names, because the raw row values are passed.
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "dataType", AuditLogControlIds.AttributeType.DataType, null, Row.dataType, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "minValue", AuditLogControlIds.AttributeType.MinValue, null, Row.minValue, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "maxValue", AuditLogControlIds.AttributeType.MaxValue, null, Row.maxValue, true, auditLogActionId);
                // Guid columns such as attributeSetFk bind to the Guid? overload of
                // AddAuditItemIfRequired, which also hands the new Guid to the log item.
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "attributeSetFk", AuditLogControlIds.AttributeType.AttributeSetFk, null, Row.attributeSetFk, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "orderIndex", AuditLogControlIds.AttributeType.OrderIndex, null, Row.orderIndex, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "step", AuditLogControlIds.AttributeType.Step, null, Row.step, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "unitString", AuditLogControlIds.AttributeType.UnitString, null, Row.unitString, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isRequired", AuditLogControlIds.AttributeType.IsRequired, null, Row.isRequired, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isVisible", AuditLogControlIds.AttributeType.IsVisible, null, Row.isVisible, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isDeleted", AuditLogControlIds.AttributeType.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "modSyncState", AuditLogControlIds.AttributeType.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "variableName", AuditLogControlIds.AttributeType.VariableName, null, Row.variableName, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "validationErrorMessage", AuditLogControlIds.AttributeType.ValidationErrorMessage, null, Row.validationErrorMessage, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isMultiLine", AuditLogControlIds.AttributeType.IsMultiLine, null, Row.isMultiLine, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "fieldWidth", AuditLogControlIds.AttributeType.FieldWidth, null, Row.fieldWidth, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "validationRegex", AuditLogControlIds.AttributeType.ValidationRegex, null, Row.validationRegex, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "warnIfNotUnique", AuditLogControlIds.AttributeType.WarnIfNotUnique, null, Row.warnIfNotUnique, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "export", AuditLogControlIds.AttributeType.Export, null, Row.export, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "exportName", AuditLogControlIds.AttributeType.ExportName, null, Row.exportName, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "visibilityExpression", AuditLogControlIds.AttributeType.VisibilityExpression, null, Row.visibilityExpression, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "identifier", AuditLogControlIds.AttributeType.Identifier, null, Row.identifier, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isPersistent", AuditLogControlIds.AttributeType.IsPersistent, null, Row.isPersistent, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "imageCaptureSource", AuditLogControlIds.AttributeType.ImageCaptureSource, null, Row.imageCaptureSource, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "attributeTypeKey", AuditLogControlIds.AttributeType.AttributeTypeKey, null, Row.attributeTypeKey, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "acceptedFileTypes", AuditLogControlIds.AttributeType.AcceptedFileTypes, null, Row.acceptedFileTypes, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "calculatedValueExpression", AuditLogControlIds.AttributeType.CalculatedValueExpression, null, Row.calculatedValueExpression, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "calculatedValueDecimalPlaces", AuditLogControlIds.AttributeType.CalculatedValueDecimalPlaces, null, Row.calculatedValueDecimalPlaces, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isIdAutoGenerated", AuditLogControlIds.AttributeType.IsIdAutoGenerated, null, Row.isIdAutoGenerated, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "idPrefix", AuditLogControlIds.AttributeType.IdPrefix, null, Row.idPrefix, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "idDigits", AuditLogControlIds.AttributeType.IdDigits, null, Row.idDigits, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "infoEditMode", AuditLogControlIds.AttributeType.InfoEditMode, null, Row.infoEditMode, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "infoViewMode", AuditLogControlIds.AttributeType.InfoViewMode, null, Row.infoViewMode, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "lookupTypeFk", AuditLogControlIds.AttributeType.LookupTypeFk, null, Row.lookupTypeFk, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "allowBarcode", AuditLogControlIds.AttributeType.AllowBarcode, null, Row.allowBarcode, true, auditLogActionId);
            }
            else if (Row == null || hardDelete)
            {
                //  delete 
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "id", AuditLogControlIds.AttributeType.Id, originalRow.id, null, true, auditLogActionId);
                // In the delete branch every original value is logged against an empty new value
                // with logAll true, so fields that were null or empty appear as well.
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "name", AuditLogControlIds.AttributeType.Name, originalRow.name, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "dataType", AuditLogControlIds.AttributeType.DataType, originalRow.dataType, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "minValue", AuditLogControlIds.AttributeType.MinValue, originalRow.minValue, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "maxValue", AuditLogControlIds.AttributeType.MaxValue, originalRow.maxValue, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "attributeSetFk", AuditLogControlIds.AttributeType.AttributeSetFk, originalRow.attributeSetFk, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "orderIndex", AuditLogControlIds.AttributeType.OrderIndex, originalRow.orderIndex, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "step", AuditLogControlIds.AttributeType.Step, originalRow.step, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "unitString", AuditLogControlIds.AttributeType.UnitString, originalRow.unitString, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isRequired", AuditLogControlIds.AttributeType.IsRequired, originalRow.isRequired, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isVisible", AuditLogControlIds.AttributeType.IsVisible, originalRow.isVisible, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isDeleted", AuditLogControlIds.AttributeType.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "modSyncState", AuditLogControlIds.AttributeType.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "variableName", AuditLogControlIds.AttributeType.VariableName, originalRow.variableName, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "validationErrorMessage", AuditLogControlIds.AttributeType.ValidationErrorMessage, originalRow.validationErrorMessage, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isMultiLine", AuditLogControlIds.AttributeType.IsMultiLine, originalRow.isMultiLine, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "fieldWidth", AuditLogControlIds.AttributeType.FieldWidth, originalRow.fieldWidth, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "validationRegex", AuditLogControlIds.AttributeType.ValidationRegex, originalRow.validationRegex, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "warnIfNotUnique", AuditLogControlIds.AttributeType.WarnIfNotUnique, originalRow.warnIfNotUnique, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "export", AuditLogControlIds.AttributeType.Export, originalRow.export, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "exportName", AuditLogControlIds.AttributeType.ExportName, originalRow.exportName, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "visibilityExpression", AuditLogControlIds.AttributeType.VisibilityExpression, originalRow.visibilityExpression, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "identifier", AuditLogControlIds.AttributeType.Identifier, originalRow.identifier, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isPersistent", AuditLogControlIds.AttributeType.IsPersistent, originalRow.isPersistent, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "imageCaptureSource", AuditLogControlIds.AttributeType.ImageCaptureSource, originalRow.imageCaptureSource, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "attributeTypeKey", AuditLogControlIds.AttributeType.AttributeTypeKey, originalRow.attributeTypeKey, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "acceptedFileTypes", AuditLogControlIds.AttributeType.AcceptedFileTypes, originalRow.acceptedFileTypes, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "calculatedValueExpression", AuditLogControlIds.AttributeType.CalculatedValueExpression, originalRow.calculatedValueExpression, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "calculatedValueDecimalPlaces", AuditLogControlIds.AttributeType.CalculatedValueDecimalPlaces, originalRow.calculatedValueDecimalPlaces, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isIdAutoGenerated", AuditLogControlIds.AttributeType.IsIdAutoGenerated, originalRow.isIdAutoGenerated, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "idPrefix", AuditLogControlIds.AttributeType.IdPrefix, originalRow.idPrefix, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "idDigits", AuditLogControlIds.AttributeType.IdDigits, originalRow.idDigits, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "infoEditMode", AuditLogControlIds.AttributeType.InfoEditMode, originalRow.infoEditMode, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "infoViewMode", AuditLogControlIds.AttributeType.InfoViewMode, originalRow.infoViewMode, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "lookupTypeFk", AuditLogControlIds.AttributeType.LookupTypeFk, originalRow.lookupTypeFk, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "allowBarcode", AuditLogControlIds.AttributeType.AllowBarcode, originalRow.allowBarcode, null, true, auditLogActionId);
            }
            else
            {
                //  update 
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "id", AuditLogControlIds.AttributeType.Id, originalRow.id, Row.id, false, auditLogActionId);
                // In the update branch logAll is false, so only fields whose invariant-culture
                // text differs between baseline and live row are logged. Editing nothing yields no
                // items and no LogChanges call.
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "name", AuditLogControlIds.AttributeType.Name, originalRow.name, Row.name, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "dataType", AuditLogControlIds.AttributeType.DataType, originalRow.dataType, Row.dataType, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "minValue", AuditLogControlIds.AttributeType.MinValue, originalRow.minValue, Row.minValue, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "maxValue", AuditLogControlIds.AttributeType.MaxValue, originalRow.maxValue, Row.maxValue, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "attributeSetFk", AuditLogControlIds.AttributeType.AttributeSetFk, originalRow.attributeSetFk, Row.attributeSetFk, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "orderIndex", AuditLogControlIds.AttributeType.OrderIndex, originalRow.orderIndex, Row.orderIndex, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "step", AuditLogControlIds.AttributeType.Step, originalRow.step, Row.step, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "unitString", AuditLogControlIds.AttributeType.UnitString, originalRow.unitString, Row.unitString, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isRequired", AuditLogControlIds.AttributeType.IsRequired, originalRow.isRequired, Row.isRequired, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isVisible", AuditLogControlIds.AttributeType.IsVisible, originalRow.isVisible, Row.isVisible, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isDeleted", AuditLogControlIds.AttributeType.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "modSyncState", AuditLogControlIds.AttributeType.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "variableName", AuditLogControlIds.AttributeType.VariableName, originalRow.variableName, Row.variableName, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "validationErrorMessage", AuditLogControlIds.AttributeType.ValidationErrorMessage, originalRow.validationErrorMessage, Row.validationErrorMessage, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isMultiLine", AuditLogControlIds.AttributeType.IsMultiLine, originalRow.isMultiLine, Row.isMultiLine, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "fieldWidth", AuditLogControlIds.AttributeType.FieldWidth, originalRow.fieldWidth, Row.fieldWidth, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "validationRegex", AuditLogControlIds.AttributeType.ValidationRegex, originalRow.validationRegex, Row.validationRegex, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "warnIfNotUnique", AuditLogControlIds.AttributeType.WarnIfNotUnique, originalRow.warnIfNotUnique, Row.warnIfNotUnique, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "export", AuditLogControlIds.AttributeType.Export, originalRow.export, Row.export, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "exportName", AuditLogControlIds.AttributeType.ExportName, originalRow.exportName, Row.exportName, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "visibilityExpression", AuditLogControlIds.AttributeType.VisibilityExpression, originalRow.visibilityExpression, Row.visibilityExpression, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "identifier", AuditLogControlIds.AttributeType.Identifier, originalRow.identifier, Row.identifier, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isPersistent", AuditLogControlIds.AttributeType.IsPersistent, originalRow.isPersistent, Row.isPersistent, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "imageCaptureSource", AuditLogControlIds.AttributeType.ImageCaptureSource, originalRow.imageCaptureSource, Row.imageCaptureSource, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "attributeTypeKey", AuditLogControlIds.AttributeType.AttributeTypeKey, originalRow.attributeTypeKey, Row.attributeTypeKey, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "acceptedFileTypes", AuditLogControlIds.AttributeType.AcceptedFileTypes, originalRow.acceptedFileTypes, Row.acceptedFileTypes, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "calculatedValueExpression", AuditLogControlIds.AttributeType.CalculatedValueExpression, originalRow.calculatedValueExpression, Row.calculatedValueExpression, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "calculatedValueDecimalPlaces", AuditLogControlIds.AttributeType.CalculatedValueDecimalPlaces, originalRow.calculatedValueDecimalPlaces, Row.calculatedValueDecimalPlaces, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "isIdAutoGenerated", AuditLogControlIds.AttributeType.IsIdAutoGenerated, originalRow.isIdAutoGenerated, Row.isIdAutoGenerated, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "idPrefix", AuditLogControlIds.AttributeType.IdPrefix, originalRow.idPrefix, Row.idPrefix, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "idDigits", AuditLogControlIds.AttributeType.IdDigits, originalRow.idDigits, Row.idDigits, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "infoEditMode", AuditLogControlIds.AttributeType.InfoEditMode, originalRow.infoEditMode, Row.infoEditMode, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "infoViewMode", AuditLogControlIds.AttributeType.InfoViewMode, originalRow.infoViewMode, Row.infoViewMode, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "lookupTypeFk", AuditLogControlIds.AttributeType.LookupTypeFk, originalRow.lookupTypeFk, Row.lookupTypeFk, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, objectType, "allowBarcode", AuditLogControlIds.AttributeType.AllowBarcode, originalRow.allowBarcode, Row.allowBarcode, false, auditLogActionId);
            }
        }

        /// <summary>
        /// Values are compared and stored as invariant-culture strings, with null turned into an
        /// empty string. So a change from null to "" logs nothing, while decimals 1.5 and 1.50
        /// differ as text. With logAll, every field is logged whether or not it changed.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldString = oldValue != null
                ? Convert.ToString(oldValue, CultureInfo.InvariantCulture)
                : string.Empty;
            string newString = newValue != null
                ? Convert.ToString(newValue, CultureInfo.InvariantCulture)
                : string.Empty;

            if (logAll || oldString != newString)
            {
                // Each item gets its own timestamp from the NodaTime system clock at the moment it
                // is built. This overload passes no Guid value to the item.
                AuditLog.LogItems auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldString, newString, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                auditItems.Add(auditItem);
            }
        }

        /// <summary>
        /// Formats with the default Guid format and passes the new Guid through to the log item.
        /// That value is null when the new value is absent, as in the delete branch.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string newString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (logAll || oldString != newString)
            {
                AuditLog.LogItems auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldString, newString, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                auditItems.Add(auditItem);
            }
        }

        #endregion /Audit
    }
}
