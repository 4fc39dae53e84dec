/*
 * Assembles a TextTemplateContext that templates read patient, wound, notes and assessment values
 * from. Init must be called first to create the context with its date formats. The Add methods
 * then register a value provider under a fixed key, and Build returns the context and clears it.
 * Static values are captured when each Add method runs. Dynamic paths such as dates and
 * measurements are left to callbacks, which run later against the captured context, series or
 * patient. Measurement macros look up the image-capture attribute type for a series and ask the
 * measurement calculator for summary values. Those values are then converted to the organisation's
 * or the requested units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Common.Util;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Measurements;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Settings;

namespace Silhouette.DataAccess
{
    /// <summary>
    /// One instance holds a single context at a time, so each Init to Build cycle produces one
    /// context.
    /// </summary>
    public sealed class TextTemplateBuilder : ITextTemplateBuilder
    {
        static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(TextTemplateBuilder));
        readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        readonly IMeasurementCalculator measurementCalculator;
        readonly IAssessmentRepository assessmentRepository;
        readonly IPatientNoteRepository patientNoteRepository;

        /// <summary>
        /// Null until Init is called and again after Build; every Add method refuses to run while
        /// it is null.
        /// </summary>
        TextTemplateContext context;

        public TextTemplateBuilder(IAssessmentTypeDataLoader assessmentTypeDataLoader, IMeasurementCalculator measurementCalculator, IAssessmentRepository assessmentRepository, IPatientNoteRepository patientNoteRepository)
        {
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
            this.measurementCalculator = measurementCalculator ?? throw new ArgumentNullException(nameof(measurementCalculator));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.patientNoteRepository = patientNoteRepository ?? throw new ArgumentNullException(nameof(patientNoteRepository));
        }

        public ITextTemplateBuilder Init(string dateFormat = null, string dateTimeFormat = null)
        {
            // Only null arguments fall back to the organisation settings; an empty string is kept
            // as the format.
            context = new TextTemplateContext(dateFormat ?? OrganisationSettings.Instance.DateFormat, dateTimeFormat ?? OrganisationSettings.Instance.DateTimeFormat);
            return this;
        }

        public TextTemplateContext Build()
        {
            // The finally block clears the context even when verification throws, so a second
            // Build without a new Init fails.
            try
            {
                VerifyContextExists();
                return context;
            }
            finally
            {
                Reset();
            }
        }

        public ITextTemplateBuilder AddPatient(Patient patient)
        {
            VerifyContextExists();

            // Both "patientid" and "domainid" expose the same domain id; the unit name is loaded
            // from the database when the patient is added, not when the template is evaluated.
            var valueDictionary = new Dictionary<string, object>
            {
                {"patientid", patient.Row.domainId},
                {"domainid", patient.Row.domainId},
                {"firstname", patient.Row.firstName},
                {"middlename", patient.Row.middleName},
                {"lastname", patient.Row.lastName},
                {"unit", Unit.Load(patient.Row.unitFk).Row.name},
                {"street", patient.Row.addressStreet},
                {"suburb", patient.Row.addressSuburb},
                {"city", patient.Row.addressCity},
                {"state", patient.Row.addressState},
                {"postcode", patient.Row.addressPostcode},
                {"country", patient.Row.addressCountry},
                {"workphone", patient.Row.workPhone},
                {"homephone", patient.Row.homePhone},
                {"mobilephone", patient.Row.mobilePhone}
            };

            // Copies the field into a local so the callback keeps this context after Build resets
            // the field to null.
            var ctx = context;
            context["patient"] = new TextTemplateValueProvider(valueDictionary, (path, parameters) => EvaluateDynamicPatientMacro(ctx, patient, path, parameters));

            return this;
        }

        public ITextTemplateBuilder AddWound(Wound wound)
        {
            VerifyContextExists();

            // A null wound adds nothing, so templates get no "wound" entry for it.
            if (wound != null)
            {
                var woundDictionary = new Dictionary<string, object>
                {
                    {"label", wound.Label},
                    {"anatomicalsite", wound.AbbreviatedText},
                };
                context["wound"] = new TextTemplateValueProvider(woundDictionary);
            }

            return this;
        }

        public ITextTemplateBuilder AddNotes(Series series, Dictionary<string, object> noteValues)
        {
            VerifyContextExists();

            // Captured for the callback, so date parsing still uses this context's formats after
            // Build clears the field.
            var ctx = context;
            // The same dictionary serves as static values and is also read by the callback for
            // format and measurement parameters.
            context["notes"] = new TextTemplateValueProvider(
                noteValues,
                (path, parameters) =>
                    EvaluateDynamicNotesMacro(series, ctx, noteValues, path, parameters));

            return this;
        }

        public ITextTemplateBuilder AddAssessmentNotes(Series series)
        {
            VerifyContextExists();

            var assessmentTypeData = assessmentTypeDataLoader.Get(series.AssessmentTypeVersionId);
            var notes = assessmentRepository.GetWoundAttributesBySeriesId(series.Id);

            var results = new Dictionary<string, object>();
            // Wound notes are added first and patient notes after them. When two notes share a
            // variable name, the first one added is kept.
            AddNoteValues(results, assessmentTypeData, notes);

            // Patient notes
            var patientNotes = patientNoteRepository.GetByPatient(series.PatientId);
            // Each patient note is read with the attribute types of its own assessment type
            // version, not the series' version.
            foreach (var patientNote in patientNotes)
            {
                var patientNoteAssessmentTypeData = assessmentTypeDataLoader.Get(patientNote.AssessmentTypeVersionId);
                var patientAttributes = patientNoteRepository.GetPatientAttributes(patientNote.Id);

                AddNoteValues(results, patientNoteAssessmentTypeData, patientAttributes);
            }

            // The combined wound and patient values become the "notes" provider through AddNotes.
            return AddNotes(series, results);
        }

        /// <summary>
        /// Adds each note whose attribute type is known to the given assessment type data, keyed by
        /// that type's variable name; unknown types are skipped and an existing key is never
        /// overwritten.
        /// </summary>
        static void AddNoteValues(IDictionary<string, object> results, AssessmentTypeData assessmentTypeData, IEnumerable<IAttributeDomainObject> notes)
        {
            foreach (var note in notes)
            {
                if (assessmentTypeData.TryGetAttributeType(note.attributeTypeFk, out var attributeType) &&
                    !results.ContainsKey(attributeType.VariableName))
                {
                    results.Add(attributeType.VariableName, AttributeType.CreateActualValue(attributeType, note.value));
                }
            }
        }

        public ITextTemplateBuilder AddAssessment(Series series)
        {
            VerifyContextExists();

            var ctx = context;
            // No static values are given, so every assessment path goes to the callback, which
            // answers only "date".
            context["assessment"] = new TextTemplateValueProvider(null, (path, parameters) => EvaluateDynamicAssessmentMacro(ctx, series, path, parameters));

            return this;
        }

        object EvaluateDynamicAssessmentMacro(
            TextTemplateContext ctx,
            Series series,
            string path,
            Dictionary<string, string> parameters)
        {
            object result = null;

            if (path == "date")
            {
                // The series creation date is converted to a DateTime with no time-zone kind
                // before formatting with the context's rules and the macro parameters.
                var assessmentDate = series.Row.CreationDate.ToDateTimeUnspecified();
                result = ctx.FormatDateTime(assessmentDate, parameters);
            }

            return result;
        }


        object EvaluateDynamicNotesMacro(
            Series series,
            TextTemplateContext ctx,
            Dictionary<string, object> notes,
            string path,
            Dictionary<string, string> parameters)
        {
            // The date branch runs only when a "format" parameter is given and the path names a
            // stored note; the note value is then treated as a string.
            if (parameters.TryGetValue("format", out var formatString) &&
                notes.TryGetValue(path, out var valueObject))
            {
                var dateString = (string)valueObject;
                if (!string.IsNullOrEmpty(dateString))
                {
                    var dateFormats = new[] { ctx.DateFormat, ctx.DateTimeFormat };
                    // Tries the context's date format first, then its date-time format, and the
                    // first exact parse is reformatted with the requested format; if neither
                    // parses, evaluation falls through to the measurement check.
                    foreach (var dateFormat in dateFormats)
                    {
                        if (DateTime.TryParseExact(dateString, dateFormat, null, System.Globalization.DateTimeStyles.None, out var dateValue))
                        {
                            return dateValue.ToString(formatString);
                        }
                    }
                }
            }

            // The parameter is split on underscores: the first part is the measurement type and
            // the rest, rejoined with underscores, is the unit, so "volume_a_b" gives type
            // "volume" and unit "a_b".
            if (parameters.TryGetValue("measurement", out var measurementParts))
            {
                var parts = measurementParts.Split('_');
                var measurementTypeName = parts[0];
                var unitTypeName = string.Join("_", parts.Skip(1));

                // A trailing underscore with nothing after it, such as "area_", is rejected, while
                // a bare "area" passes with an empty unit name.
                if (parts.Length == 2 && string.IsNullOrEmpty(unitTypeName))
                {
                    Log.ErrorFormat("Invalid measurement type \"{0}_\"", measurementTypeName);
                    throw new InvalidTemplateException("Invalid measurement type \"" + measurementTypeName + "_\"");
                }

                // The note path is used as the variable name of the image-capture attribute to
                // measure.
                return GetMeasurement(series, path, measurementTypeName, unitTypeName);
            }

            return null;
        }

        static object EvaluateDynamicPatientMacro(TextTemplateContext ctx, Patient patient, string path, Dictionary<string, string> parameters)
        {
            object result = null;

            // Only "dateofbirth" is dynamic, and a patient without a birth date yields null.
            if (path == "dateofbirth")
            {
                if (patient.Row.dateOfBirth.HasValue)
                {
                    result = ctx.FormatDateTime(patient.Row.dateOfBirth.Value, parameters);
                }
            }

            return result;
        }

        /// <summary>
        /// Get the specified measurement for the series using the specified image note variable name
        /// </summary>
        string GetMeasurement(Series series, string imageNoteVariableName, string measurementTypeName, string unitTypeName)
        {
            string result = null;

            // Resolves the variable against the series' own assessment type version, and the
            // attribute must be an image-capture type or the template is rejected.
            var assessmentTypeData = assessmentTypeDataLoader.Get(series.AssessmentTypeVersionId);

            assessmentTypeData.TryGetAttributeTypeByVariableName(imageNoteVariableName, out var variableAttributeType);

            if (variableAttributeType == null ||
                variableAttributeType.Row.dataType != (int)DataTypes.AttributeTypeDataType.ImageCapture)
            {
                Log.ErrorFormat("Invalid image note variable name {0}", imageNoteVariableName);
                throw new InvalidTemplateException("Invalid image note variable name \"" + imageNoteVariableName + "\"");
            }

            // When the calculator returns null, the method returns null without checking the
            // measurement type name.
            var measurements = measurementCalculator.GetSummaryMeasurements(series.Id, variableAttributeType.Id);

            if (measurements != null)
            {
                // The type name is parsed case-insensitively, so "area" and "Area" both select
                // Area; an unknown name throws.
                if (Enum.TryParse<Common.Measurements.MeasurementTypes>(measurementTypeName, true, out var measurementType))
                {
                    switch (measurementType)
                    {
                        case Common.Measurements.MeasurementTypes.Area:
                            // Each case passes the stored value, its storage unit, the
                            // organisation's display unit for that quantity and the requested unit
                            // name to the helper.
                            result = MeasurementsHelper.GetMeasurement(
                                measurements.Area,
                                measurementType,
                                DataTypes.MeasurementStorageUnits.Area,
                                OrganisationSettings.Instance.AreaUnits,
                                unitTypeName);
                            break;
                        case Common.Measurements.MeasurementTypes.AreaOfIsland:
                            result = MeasurementsHelper.GetMeasurement(
                                measurements.IslandArea,
                                measurementType,
                                DataTypes.MeasurementStorageUnits.Area,
                                OrganisationSettings.Instance.AreaUnits,
                                unitTypeName);
                            break;
                        case Common.Measurements.MeasurementTypes.Perimeter:
                            result = MeasurementsHelper.GetMeasurement(
                                measurements.Perimeter,
                                measurementType,
                                DataTypes.MeasurementStorageUnits.Perimeter,
                                OrganisationSettings.Instance.LengthUnits,
                                unitTypeName);
                            break;
                        case Common.Measurements.MeasurementTypes.Length:
                            // Length is taken only when there is exactly one axis; with none or
                            // several, null is passed on.
                            double? length = measurements.Axes.Length == 1 ? measurements.Axes[0].Length : (double?) null;

                            result = MeasurementsHelper.GetMeasurement(
                                length,
                                measurementType,
                                DataTypes.MeasurementStorageUnits.Ruler,
                                OrganisationSettings.Instance.LengthUnits,
                                unitTypeName);
                            break;
                        case Common.Measurements.MeasurementTypes.Width:
                            // Width follows the same single-axis rule as length.
                            double? width = measurements.Axes.Length == 1 ? measurements.Axes[0].Width : (double?) null;

                            result = MeasurementsHelper.GetMeasurement(
                                width,
                                measurementType,
                                DataTypes.MeasurementStorageUnits.Ruler,
                                OrganisationSettings.Instance.LengthUnits,
                                unitTypeName);
                            break;
                        case Common.Measurements.MeasurementTypes.AreaOfRuler:
                            // Uses the length of the only ruler when there is exactly one ruler,
                            // otherwise null, and converts it as a length.
                            double? areaOfRuler = measurements.Rulers.Length == 1 ? measurements.Rulers[0].Length : (double?) null;

                            result = MeasurementsHelper.GetMeasurement(
                                areaOfRuler,
                                measurementType,
                                DataTypes.MeasurementStorageUnits.Ruler,
                                OrganisationSettings.Instance.LengthUnits,
                                unitTypeName);
                            break;
                        case Common.Measurements.MeasurementTypes.Depth:
                            result = MeasurementsHelper.GetMeasurement(
                                measurements.MaximumDepth,
                                measurementType,
                                DataTypes.MeasurementStorageUnits.Depth,
                                OrganisationSettings.Instance.DepthUnits,
                                unitTypeName);
                            break;
                        case Common.Measurements.MeasurementTypes.Depth_Average:
                            result = MeasurementsHelper.GetMeasurement(
                                measurements.AverageDepth,
                                measurementType,
                                DataTypes.MeasurementStorageUnits.Depth,
                                OrganisationSettings.Instance.DepthUnits,
                                unitTypeName);
                            break;
                        case Common.Measurements.MeasurementTypes.Volume:
                            result = MeasurementsHelper.GetMeasurement(
                                measurements.Volume,
                                measurementType,
                                DataTypes.MeasurementStorageUnits.Volume,
                                OrganisationSettings.Instance.VolumeUnits,
                                unitTypeName);
                            break;
                        case Common.Measurements.MeasurementTypes.Count:
                            // The count ignores the measurements and units and counts the stored
                            // images instead.
                            result = GetImageCount(series.Id, variableAttributeType);
                            break;
                        default:
                            // Reached for enum members that parse but have no case above.
                            Log.ErrorFormat("Invalid measurement type \"{0}\"", measurementTypeName);
                            throw new InvalidTemplateException("Invalid measurement type \"" + measurementTypeName + "\"");
                    }
                }
                else
                {
                    Log.ErrorFormat("Invalid measurement type \"{0}\"", measurementTypeName);
                    throw new InvalidTemplateException("Invalid measurement type \"" + measurementTypeName + "\"");
                }
            }

            return result;
        }

        string GetImageCount(Guid assessmentId, AttributeType attributeType)
        {
            WoundAttribute_rowdata woundAttribute_RowData = WoundAttribute.SelectBySeriesAndAttributeType(assessmentId, attributeType.Id);
            // A missing row or null value gives null rather than zero.
            if ((woundAttribute_RowData != null) && (woundAttribute_RowData.value != null))
            {
                // Counts comma-separated entries, so "a,b,c" gives 3, and a non-null value with no
                // comma counts as one.
                int numberOfImages = woundAttribute_RowData.value.Count(c => c == ',') + 1;

                return numberOfImages.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            return null;
        }

        void VerifyContextExists()
        {
            // Thrown whenever Init has not been called since the last Build.
            if (context == null)
            {
                throw new InvalidOperationException("Must call Create before adding data");
            }
        }

        void Reset()
        {
            context = null;
        }
    }
}
