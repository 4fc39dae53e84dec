/*
 * Builds the ordered lists of CSV columns used by clinical exports. GetPatientNoteColumns flattens
 * the exported attribute types of the active patient notes. GetColumns loads one assessment type
 * version and returns two lists. The first holds the version's own exported attribute types. The
 * second holds "retired" columns for published attribute types of the same assessment type whose
 * keys the version lacks, kept only when they still have data. CreateExportColumns maps each
 * attribute type to one or more columns by data type, and an image attribute expands into a fixed
 * run of measurement columns. Organisation settings decide header units and whether identifier and
 * wound-state baseline columns appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NodaTime;
using Silhouette.Common;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Measurements;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Settings;

namespace Silhouette.Api.ClinicalExport
{
    using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;

    public class ClinicalExportCsvColumnsHelper : IClinicalExportCsvColumnsHelper
    {
        private readonly IAttributeRepository attributeRepository;

        /// <summary>
        /// Read when headers are built (unit suffixes, optional columns) and again inside the
        /// measurement formatter lambdas, which capture this instance and so see the settings at
        /// conversion time.
        /// </summary>
        private readonly OrganisationSettings organisationSettings;

        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;

        /// <summary>
        /// Used only to ask each retired column whether any data exists for it.
        /// </summary>
        private readonly IClinicalExportDataRepository clinicalExportDataRepository;

        public ClinicalExportCsvColumnsHelper(
            IAttributeRepository attributeRepository,
            OrganisationSettings organisationSettings,
            IAssessmentTypeDataLoader assessmentTypeDataLoader,
            IClinicalExportDataRepository clinicalExportDataRepository)
        {
            this.attributeRepository = attributeRepository ?? throw new ArgumentNullException(nameof(attributeRepository));
            this.organisationSettings = organisationSettings ?? throw new ArgumentNullException(nameof(organisationSettings));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
            this.clinicalExportDataRepository = clinicalExportDataRepository ?? throw new ArgumentNullException(nameof(clinicalExportDataRepository));
        }

        /// <summary>
        /// Every note column is built with the Standard assessment type, so image attributes in
        /// patient notes never get the wound-state baseline columns. ToList runs the lazy
        /// CreateExportColumns iterators once, here.
        /// </summary>
        public IReadOnlyList<IClinicalExportColumn> GetPatientNoteColumns()
        {
            return assessmentTypeDataLoader
                .GetActivePatientNotes()
                .SelectMany(atv => atv.AttributeTypes)
                .Where(attributeType => attributeType.Export)
                .SelectMany(attributeType => CreateExportColumns(attributeType, AssessmentType.Type.Standard))
                .ToList();
        }

        public ExportedColumnsResult GetColumns(Guid assessmentTypeVersionId)
        {
            return this.GetColumnsForAssessmentTypeVersion(assessmentTypeVersionId);
        }

        /// <summary>
        /// An iterator, so nothing runs until the result is enumerated. A patient-table attribute
        /// reads from its mapped patient column; any other attribute reads from a source column
        /// named by the string form of its key. For example, exportName "Wound" with retired set
        /// gives the header "Wound (Retired)", and an image attribute then prefixes every
        /// measurement header with that same text.
        /// </summary>
        public IEnumerable<IClinicalExportColumn> CreateExportColumns(AttributeType attributeType, AssessmentType.Type assessmentType, bool retired = false)
        {
            string columnName = PatientAttributeTypes.IsPatientTableAttribute(attributeType.AttributeTypeKey)
                ? PatientAttributeTypes.GetColumnNameForAttributeTypeKey(attributeType.AttributeTypeKey)
                : attributeType.AttributeTypeKey.ToString();
            string exportColumnName = attributeType.Row.exportName;

            if (retired)
            {
                exportColumnName += " (Retired)";
            }

            // Checked before the data-type switch, so date of birth always becomes a single date
            // column whatever data type its row stores; yield break stops any further columns.
            if (attributeType.AttributeTypeKey == PatientAttributeTypes.DateOfBirth)
            {
                yield return ClinicalExportColumn.Date(columnName, exportColumnName);
                yield break;
            }

            // Values that match none of the cases below fall to the default plain string column.
            switch ((AttributeTypeDataType)attributeType.Row.dataType)
            {
                case AttributeTypeDataType.NoteDate:
                    yield return ClinicalExportColumn.String(columnName, exportColumnName, ClinicalExportColumn.Convert.NoteDate);
                    break;

                case AttributeTypeDataType.NoteSource:
                    yield return ClinicalExportColumn.String(columnName, exportColumnName, ClinicalExportColumn.Convert.NoteSourceList);
                    break;

                case AttributeTypeDataType.NoteBoolean:
                    yield return ClinicalExportColumn.String(columnName, exportColumnName, ClinicalExportColumn.Convert.NoteBoolean);
                    break;

                case AttributeTypeDataType.Image:
                    foreach (var c in this.ImageExportColumns(attributeType, exportColumnName, assessmentType))
                    {
                        yield return c;
                    }

                    break;

                // With identifiers enabled this yields two columns: the attribute's own source
                // column read as a Guid under the header UnitId, then a string column read from
                // the unitName source column under the attribute's export name. Otherwise only the
                // second column appears.
                case AttributeTypeDataType.Number:
                    if (this.organisationSettings.IncludeIdentifiersInCSVExport)
                    {
                        yield return ClinicalExportColumn.Guid(columnName, "UnitId");
                    }

                    yield return ClinicalExportColumn.String("unitName", exportColumnName);
                    break;

                default:
                    yield return ClinicalExportColumn.String(columnName, exportColumnName);
                    break;
            }
        }

        /// <summary>
        /// Always yields the 15 measurement columns below, in this order, which is their CSV order.
        /// A wound-state type with area reduction shown adds 4 more, or 5 when identifiers are
        /// included, giving 15, 19 or 20 columns. Unit suffixes are taken from the settings when
        /// each header is built, so headers and formatted values share the same units.
        /// </summary>
        private IEnumerable<IClinicalExportColumn> ImageExportColumns(AttributeType attributeType, string exportColumnName, AssessmentType.Type assessmentType)
        {
            yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Image Count", ClinicalExportMeasurementFormatter.ImageCount);
            yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Image with Outline Count", ClinicalExportMeasurementFormatter.ImageWithOutlineCount);
            yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Wound Fragment Count", ClinicalExportMeasurementFormatter.FragmentCount);
            yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Area {MeasurementUtilities.MeasurementUnitString(this.organisationSettings.AreaUnits)}", (m) => ClinicalExportMeasurementFormatter.Area(m, this.organisationSettings));
            yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Perimeter {MeasurementUtilities.MeasurementUnitString(this.organisationSettings.LengthUnits)}", (m) => ClinicalExportMeasurementFormatter.Perimeter(m, this.organisationSettings));
            yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Island Count", ClinicalExportMeasurementFormatter.IslandCount);
            yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Island Area {MeasurementUtilities.MeasurementUnitString(this.organisationSettings.AreaUnits)}", (m) => ClinicalExportMeasurementFormatter.IslandArea(m, this.organisationSettings));
            yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Island Perimeter {MeasurementUtilities.MeasurementUnitString(this.organisationSettings.LengthUnits)}", (m) => ClinicalExportMeasurementFormatter.IslandPerimeter(m, this.organisationSettings));
            yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Length {MeasurementUtilities.MeasurementUnitString(this.organisationSettings.LengthUnits)}", (m) => ClinicalExportMeasurementFormatter.Length(m, this.organisationSettings));
            yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Width {MeasurementUtilities.MeasurementUnitString(this.organisationSettings.LengthUnits)}", (m) => ClinicalExportMeasurementFormatter.Width(m, this.organisationSettings));
            yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Max Depth {MeasurementUtilities.MeasurementUnitString(this.organisationSettings.DepthUnits)}", (m) => ClinicalExportMeasurementFormatter.MaxDepth(m, this.organisationSettings));
            yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Mean Depth {MeasurementUtilities.MeasurementUnitString(this.organisationSettings.DepthUnits)}", (m) => ClinicalExportMeasurementFormatter.MeanDepth(m, this.organisationSettings));
            yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Volume {MeasurementUtilities.MeasurementUnitString(this.organisationSettings.VolumeUnits)}", (m) => ClinicalExportMeasurementFormatter.Volume(m, this.organisationSettings));
            yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Ruler Count", ClinicalExportMeasurementFormatter.RulerCount);
            yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Ruler Length {MeasurementUtilities.MeasurementUnitString(this.organisationSettings.LengthUnits)}", (m) => ClinicalExportMeasurementFormatter.RulerLength(m, this.organisationSettings));

            // Baseline and area-reduction columns appear only for wound-state assessments, where
            // GetColumnsForAssessmentTypeVersion has already forced the type to WoundState, and
            // only when the organisation shows area reduction.
            if (assessmentType == AssessmentType.Type.WoundState && this.organisationSettings.ShowAreaReduction)
            {
                // A measurement with no AreaReduction compares as not Baseline, so it still gets a
                // converted false rather than an empty value.
                yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Is Baseline Area Measurement", (m) => ClinicalExportColumn.Convert.Boolean(m.AreaReduction?.Type == AreaReductionType.Baseline));
                // Empty when there is no baseline or no baseline timestamp. Otherwise the
                // DateTimeOffset becomes a NodaTime OffsetDateTime, which keeps its original
                // offset, before conversion.
                yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Baseline Area Measurement Date", (m) => m.Baseline?.AssessmentDateTimeOffset == null ? null : ClinicalExportColumn.Convert.OffsetDateTime(OffsetDateTime.FromDateTimeOffset(m.Baseline.AssessmentDateTimeOffset.Value)));
                yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Baseline Area Timezone", (m) => m.Baseline?.AssessmentTimeZone);
                yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Area Reduction %", (m) => ClinicalExportMeasurementFormatter.AreaReduction(m));

                if (this.organisationSettings.IncludeIdentifiersInCSVExport)
                {
                    // Null when the measurement has no baseline.
                    yield return ClinicalExportColumn.Measurement(attributeType, $"{exportColumnName} - Baseline Area AssessmentId", (m) => m.Baseline?.AssessmentId.ToString());
                }
            }
        }

        /// <summary>
        /// Standard columns come from the version's own attribute types, and copied columns come
        /// from the assessment type's wider published set, less any key the version holds.
        /// </summary>
        private ExportedColumnsResult GetColumnsForAssessmentTypeVersion(Guid assessmentTypeVersionId)
        {
            var assessmentTypeVersion = this.assessmentTypeDataLoader.Get(assessmentTypeVersionId);
            // Looked up by the parent assessment type id, so this set can hold attribute type keys
            // that this version does not contain.
            var allAssessmentTypeAttributes = this.attributeRepository.GetPublishedAttributeTypesByAssessmentType(assessmentTypeVersion.AssessmentTypeVersion.AssessmentTypeId);

            // Copy (where the copies are not exported) and actual exported attributes are included in the above general list
            // Flag these as the existing attribute which overrides their column collision in the resulting list
            var exportedAttributeTypeKeys = assessmentTypeVersion.AttributeTypes.Select(at => at.AttributeTypeKey).ToHashSet();

            // The version's stored type is replaced by WoundState when its assessment type id is
            // the wound-state id, so its image columns get the baseline columns. The same id test
            // is passed to HasData as woundExport below.
            var assessmentTypeType = assessmentTypeVersion.AssessmentTypeVersion.AssessmentTypeType;

            if (assessmentTypeVersion.AssessmentTypeVersion.AssessmentTypeId == WoundStateConstants.WoundStateAssessmentTypeId)
            {
                assessmentTypeType = AssessmentType.Type.WoundState;
            }

            // Standard columns keep the version's attribute order and carry no data check, so they
            // appear even when no values exist.
            var standardColumns = assessmentTypeVersion.AttributeTypes
                .Where(at => at.Row.export)
                .SelectMany(at => this.CreateExportColumns(at, assessmentTypeType))
                .ToList();

            // The key set is built from all of the version's attribute types, exported or not, so
            // a key in the version with export off appears in neither list. The remaining exported
            // keys are de-duplicated by key, keeping the first occurrence. They are then ordered
            // by OrderIndex and marked retired. Last, each column is kept only if HasData finds
            // values, which costs one repository check per column. For example, a key listed twice
            // here and absent from the version yields a single retired set.
            var copiedColumns = allAssessmentTypeAttributes
                .Where(at => at.Export && !exportedAttributeTypeKeys.Contains(at.AttributeTypeKey))
                .Distinct(new AttributeTypeKeyEqualityComparer())
                .OrderBy(at => at.OrderIndex)
                .SelectMany(at => this.CreateExportColumns(at, assessmentTypeType, retired: true))
                .Where(column => column.HasData(this.clinicalExportDataRepository, woundExport: assessmentTypeVersion.AssessmentTypeVersion.AssessmentTypeId == WoundStateConstants.WoundStateAssessmentTypeId))
                .ToList();

            return new ExportedColumnsResult(standardColumns, copiedColumns);
        }

        /// <summary>
        /// Equality and hashing use only AttributeTypeKey, so distinct AttributeType objects
        /// sharing a key count as duplicates for Distinct. Equals accepts nulls, and GetHashCode
        /// expects a non-null argument.
        /// </summary>
        private sealed class AttributeTypeKeyEqualityComparer : IEqualityComparer<AttributeType>
        {
            public bool Equals(AttributeType x, AttributeType y)
            {
                return x?.AttributeTypeKey == y?.AttributeTypeKey;
            }

            public int GetHashCode(AttributeType obj)
            {
                return obj.AttributeTypeKey.GetHashCode();
            }
        }
    }
}
