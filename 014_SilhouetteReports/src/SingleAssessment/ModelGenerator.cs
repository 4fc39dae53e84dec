namespace Silhouette.Reports.SingleAssessment {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NodaTime;
    using Silhouette.Common;
    using Silhouette.DataAccess;
    using Silhouette.DataAccess.Domain;
    using Silhouette.Reports.ProgressNote;
    using Silhouette.Reports.SingleAssessment.Model;
    using Silhouette.Shared.Settings;
    using static Silhouette.Shared.Util.DateUtils;
    using static Silhouette.Shared.Util.StringUtils;

    /// <summary>
    ///     Provides the service that generates <see cref="ReportModel" />.
    /// </summary>
    public sealed class ModelGenerator : IModelGenerator {
        private readonly IClock clock;

        private readonly ITextTemplateBuilder textTemplateBuilder;
        private readonly IPatientDemographicService patientDemographicService;
        /// <summary>
        ///     Initializes a new instance of the <see cref="ModelGenerator" /> class.
        /// </summary>
        /// <param name="clock">The clock.</param>
        /// <param name="textTemplateBuilder">The text template builder.</param>
        /// <param name="patientDemographicService">The patient demographic service.</param>
        /// <exception cref="System.ArgumentNullException">
        ///     <paramref name="clock" />, <paramref name="textTemplateBuilder" /> or
        ///     <paramref name="patientDemographicService" /> is <c>null</c>.
        /// </exception>
        public ModelGenerator(
            IClock clock,
            ITextTemplateBuilder textTemplateBuilder,
            IPatientDemographicService patientDemographicService) {

            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
            this.textTemplateBuilder = textTemplateBuilder ?? throw new ArgumentNullException(nameof(textTemplateBuilder));
            this.patientDemographicService = patientDemographicService
                ?? throw new ArgumentNullException(nameof(patientDemographicService));
        }

        /// <summary>
        ///     Creates the report model.
        /// </summary>
        /// <param name="patient">The patient.</param>
        /// <param name="wound">The patient wound.</param>
        /// <param name="series">The patient series.</param>
        /// <param name="reportOrder">The report order.</param>
        /// <param name="reportEncounter">The report encounter.</param>
        /// <param name="patientNotes">The patient notes.</param>
        /// <param name="assessmentNotes">The assessment notes.</param>
        /// <param name="woundNotes">The wound notes.</param>
        /// <param name="assessmentTimeZone">The assessment time zone.</param>
        /// <param name="assessmentSignature">The assessment signature.</param>
        /// <param name="reportSettings">The report settings.</param>
        /// <returns>The <see cref="ReportModel" />.</returns>
        public ReportModel CreateReportModel(
            Patient patient,
            Wound wound,
            Series series,
            ReportOrder reportOrder,
            ReportEncounter reportEncounter,
            ReportNoteSet[] patientNotes,
            ReportNoteSet[] assessmentNotes,
            ReportNoteSet[] woundNotes,
            DateTimeZone assessmentTimeZone,
            AssessmentSignature assessmentSignature,
            ReportSettings reportSettings) {

            // Only the time zone is checked here. The remaining arguments are dereferenced further
            // down without their own checks, so a null patient, series or reportSettings fails
            // later and not with an ArgumentNullException.
            if (assessmentTimeZone == null) {
                throw new ArgumentNullException(nameof(assessmentTimeZone));
            }

            // The combined note dictionary feeds the text template. Every variable name must be
            // unique across all three note sets, or the build fails before any mapping happens.
            var samples = CreateNotesDictionary(assessmentNotes, patientNotes, woundNotes);

            var context = textTemplateBuilder.Init()
                .AddPatient(patient)
                .AddWound(wound)
                .AddNotes(series, samples)
                .AddAssessment(series)
                .Build();

            return new ReportModel {
                Report = MapGeneral(series, assessmentTimeZone, reportSettings),
                MeasurementUnits = MapMeasurementUnits(),
                Patient = MapPatient(patient, patientNotes),
                Wound = MapWound(wound, woundNotes),
                Assessment = MapAssessment(series, assessmentNotes, assessmentTimeZone, assessmentSignature),
                DateOfBirthLabel = reportSettings.DateOfBirthLabel,
                Encounter = reportEncounter,
                Order = reportOrder,
                Context = context
            };
        }

        public ReportModel CreateReportModel(
            Patient patient,
            ReportNoteSet[] patientNotes,
            ReportSettings reportSettings,
            DateTimeZone reportTimeZone,
            ProgressNoteRevision progressNote, 
            IReadOnlyList<Series> assessments, 
            Unit unit) {

            if (reportTimeZone == null) {
                throw new ArgumentNullException(nameof(reportTimeZone));
            }

            var samples = CreateNotesDictionary(patientNotes);

            var context = textTemplateBuilder.Init()
                .AddPatient(patient)
                .AddNotes(null, samples)
                .Build();

            return new ReportModel {

                Report = MapGeneral(reportTimeZone, progressNote, assessments, reportSettings),
                Patient = MapPatient(patient, patientNotes),
                Assessment = MapAssessment(patientNotes),
                Context = context,
                DateOfBirthLabel = reportSettings.DateOfBirthLabel,
                Unit = MapUnit(unit)
            };
        }

        /// <summary>
        ///     Creates the notes dictionary.
        /// </summary>
        /// <param name="assessmentNotes">The assessment notes.</param>
        /// <param name="patientNotes">The patient notes.</param>
        /// <param name="woundNotes">The wound notes.</param>
        /// <returns>
        ///     A dictionary of note entries that are not null or empty, <see cref="Dictionary{String,Object}" />.
        /// </returns>
        private static Dictionary<string, object> CreateNotesDictionary(
            ReportNoteSet[] assessmentNotes,
            ReportNoteSet[] patientNotes,
            ReportNoteSet[] woundNotes) {
            var result = new Dictionary<string, object>();

            // patientNotes and assessmentNotes must be non-null because Concat throws on a null
            // source; only woundNotes may be null. Entries are read in the order patient,
            // assessment, wound.
            var notes = patientNotes.Concat(assessmentNotes);

            if (woundNotes != null) {
                notes = notes.Concat(woundNotes);
            }

            foreach (var note in notes) {
                foreach (var noteSample in note.Data) {
                    if (!string.IsNullOrEmpty(noteSample.VariableName)) {
                        // Keys are lowercased and inserted with Add, so two samples whose names
                        // differ only in case (for example "Size" and "size") or repeat across
                        // note sets throw an ArgumentException. Samples with a null or empty name
                        // are skipped.
                        result.Add(noteSample.VariableName.ToLowerInvariant(), noteSample.Value);
                    }
                }
            }
            return result;
        }

        /// <summary>
        ///     Creates the notes dictionary.
        /// </summary>
        /// <param name="patientNotes">The patient notes.</param>
        /// <returns>
        ///     A dictionary of note entries that are not null or empty, <see cref="Dictionary{String,Object}" />.
        /// </returns>
        private static Dictionary<string, object> CreateNotesDictionary(ReportNoteSet[] patientNotes) {
            var result = new Dictionary<string, object>();

            foreach (var note in patientNotes) {
                foreach (var noteSample in note.Data) {
                    if (!string.IsNullOrEmpty(noteSample.VariableName)) {
                        // The same lowercased-key rule applies here: a repeated name in
                        // patientNotes throws. patientNotes must be non-null.
                        result.Add(noteSample.VariableName.ToLowerInvariant(), noteSample.Value);
                    }
                }
            }

            return result;
        }

        /// <summary>
        ///     Maps the assessment.
        /// </summary>
        /// <param name="series">The series.</param>
        /// <param name="assessmentNotes">The assessment notes.</param>
        /// <param name="assessmentTimeZone">The assessment time zone.</param>
        /// <param name="assessmentSignature">The assessment signature.</param>
        /// <returns>The <see cref="ReportAssessment" />.</returns>
        private static ReportAssessment MapAssessment(
            Series series,
            ReportNoteSet[] assessmentNotes,
            DateTimeZone assessmentTimeZone,
            AssessmentSignature assessmentSignature) {
            // CreationDate is converted to an instant and shown as wall-clock time in the
            // assessment zone. SignedDate is read as UTC first. ToDateTimeUnspecified drops the
            // offset, and the zone is reported separately in ReportGeneral.TimeZone.
            return new ReportAssessment {
                Date = series.Row.CreationDate.ToInstant()
                    .InZone(assessmentTimeZone).ToDateTimeUnspecified(),
                Notes = assessmentNotes,
                Signature = assessmentSignature == null ? null : new AssessmentSignatureReport {
                    SignedDate = assessmentSignature.SignedDate.ToInstantFromUtc().InZone(assessmentTimeZone).ToDateTimeUnspecified(),
                    SignedBy = assessmentSignature.NameAndCredentials
                }
            };
        }
        
        /// <summary>
        ///     Maps the assessment.
        /// </summary>
        /// <param name="assessmentNotes">The assessment notes.</param>
        /// <returns>The <see cref="ReportAssessment" />.</returns>
        private static ReportAssessment MapAssessment(ReportNoteSet[] assessmentNotes) {
            // The cover summary has no single assessment, so Date and Signature stay unset and
            // only the patient notes are carried.
            return new ReportAssessment {
                Notes = assessmentNotes
            };
        }

        /// <summary>
        ///     Maps the general.
        /// </summary>
        /// <param name="series">The series.</param>
        /// <param name="assessmentTimeZone">The assessment time zone.</param>
        /// <param name="reportSettings">The report settings.</param>
        /// <returns>The <see cref="ReportGeneral" />.</returns>
        private ReportGeneral MapGeneral(
            Series series,
            DateTimeZone assessmentTimeZone,
            ReportSettings reportSettings) {
            var assessmentType = AssessmentTypeVersion.Load(series.Row.assessmentTypeVersionFk);
            // The title is the assessment type name plus " Report", so a type named "Wound" gives
            // "Wound Report".
            var reportTitle = assessmentType.Row.name + " Report";
            // Names are looked up in en-US regardless of the UI culture. The result is formatted
            // as the generic name followed by the zone id in parentheses.
            var assessmentTimeZoneInfo = TimeZoneNames.TZNames.GetNamesForTimeZone(assessmentTimeZone.Id, "en-US");

            return new ReportGeneral {
                Context = reportSettings.ProgressNoteMode ? "Progress Note" : "Report",
                Title = reportTitle,
                Created = reportSettings.CreationDateTime.ToDateTimeUnspecified(),
                CreatedTimeZoneId = reportSettings.CreationDateTime.Zone.Id,
                TimeZone = assessmentTimeZoneInfo.Generic + " (" + assessmentTimeZone.Id + ")"
            };
        }

        /// <summary>
        ///     Maps the general.
        /// </summary>
        /// <param name="reportTimeZone">The report time zone.</param>
        /// <param name="progressNote">The progress note revision.</param>
        /// <param name="assessments">The assessments.</param>
        /// <param name="reportSettings">The report settings.</param>
        /// <returns>The <see cref="ReportGeneral" />.</returns>
        private ReportGeneral MapGeneral(
            DateTimeZone reportTimeZone,
            ProgressNoteRevision progressNote,
            IReadOnlyList<Series> assessments,
            ReportSettings reportSettings) {
            var assessmentTimeZoneInfo = TimeZoneNames.TZNames.GetNamesForTimeZone(reportTimeZone.Id, "en-US");

            // The first row always stands for the patient notes and is dated at report creation.
            // Assessment rows follow it in the order given.
            var reportNotes = new List<ReportNote> {
                new()
                {
                    Label = "Patient Notes",
                    Value = reportSettings.CreationDateTime,
                    IsAssessment = false
                }
            };
            if (assessments.Count > 0) {
                foreach (var assessment in assessments) {
                    var wound = Wound.Load(assessment.WoundFk);
                    // A missing wound leaves the prefix null, and string concatenation treats null
                    // as empty, so the label starts directly with the report name.
                    var woundPrefix = wound != null ? wound.LabelWithPrefix + ": " : null;
                    var assessmentType = AssessmentTypeVersion.Load(assessment.Row.assessmentTypeVersionFk);
                    reportNotes.Add(new ReportNote {
                        Label = woundPrefix + TruncateWithSuffix(assessmentType.Row.name + " Report", 95, "…"),
                        Value = assessment.Date,
                        IsAssessment = true
                    });
                }
            }

            var reportTitles = new List<ReportNoteSet> {
                new() {Data = reportNotes.ToArray()}
            };

            // A CoverReport is returned through the ReportGeneral return type. Consumers need the
            // derived type to reach ProgressNote and ReportTitles.
            return new CoverReport {
                Context = "Progress Note",
                Title = "Progress Note",
                Created = reportSettings.CreationDateTime.ToDateTimeUnspecified(),
                CreatedTimeZoneId = reportSettings.CreationDateTime.Zone.Id,
                TimeZone = assessmentTimeZoneInfo.Generic + " (" + reportTimeZone.Id + ")",
                ProgressNote = ProgressNoteReportMapper.ToDto(progressNote),
                ReportTitles = reportTitles.ToArray()
            };
        }

        /// <summary>
        ///     Maps the measurement units.
        /// </summary>
        /// <returns>The <see cref="ReportMeasurementUnits" />.</returns>
        private static ReportMeasurementUnits MapMeasurementUnits() {
            var depthUnits = OrganisationSettings.Instance.DepthUnits;
            // Millimetre depth is reported in centimetres. Every other depth unit, and the area,
            // length and volume units, are passed through unchanged from the organisation
            // settings.
            if (depthUnits == MeasurementUnit.mm) {
                depthUnits = MeasurementUnit.cm;
            }

            return new ReportMeasurementUnits {
                AreaUnits = OrganisationSettings.Instance.AreaUnits,
                DepthUnits = depthUnits,
                LengthUnits = OrganisationSettings.Instance.LengthUnits,
                VolumeUnits = OrganisationSettings.Instance.VolumeUnits
            };
        }

        /// <summary>
        ///     Maps the wound.
        /// </summary>
        /// <param name="wound">The wound.</param>
        /// <param name="woundNotes">The wound notes.</param>
        /// <returns>The <see cref="ReportWound" />.</returns>
        private static ReportWound MapWound(Wound wound, ReportNoteSet[] woundNotes) {
            var reportWound = new ReportWound();

            // A null wound gives an empty ReportWound with no label, description or notes, rather
            // than null.
            if (wound == null) {
                return reportWound;
            }

            reportWound.Label = wound.LabelWithPrefix;
            reportWound.Description = wound.AbbreviatedText;
            reportWound.Notes = woundNotes;
            return reportWound;
        }

        /// <summary>
        ///     Maps the patient.
        /// </summary>
        /// <param name="patient">The patient.</param>
        /// <param name="patientNotes">The patient notes.</param>
        /// <returns>The <see cref="ReportPatient" />.</returns>
        private ReportPatient MapPatient(Patient patient, ReportNoteSet[] patientNotes) {
            var nameParts = patientDemographicService.GetNameParts(patient);
            var isDobVisible = patientDemographicService.IsAttributeTypeVisible(patient, PatientAttributeTypes.DateOfBirth);
            var patientIdLabel = patientDemographicService.GetPatientIdLabel(patient);
            return new ReportPatient {
                FirstName = nameParts.FirstName ?? string.Empty,
                LastName = nameParts.LastName ?? string.Empty,
                MiddleName = nameParts.MiddleName ?? string.Empty,
                DateOfBirth = isDobVisible ? patient.Row.dateOfBirth.ToOrganisationDateString() : string.Empty,
                LongName = patientDemographicService.GetName(patient),
                Id = patient.Row.domainId,
                IdLabel = patientIdLabel,
                Notes = patientNotes
            };
        }
        
        /// <summary>
        /// unit must be non-null; its fields are copied without checks.
        /// </summary>
        private ReportUnit MapUnit(Unit unit) {
            return new ReportUnit {
                Name = unit.Name,
                Address = unit.Address,
            };
        }

    }
}
