/*
 * Builds the data behind an assessment report's name and picks file names for exported reports and
 * images. GetReportNameData loads the assessment, patient, optional wound, latest linked order and
 * that order's encounter, then parses the assessment type version's report name template. GetValue
 * dispatches each template part by source to the order, assessment, wound, system or note reader,
 * and each part becomes a numbered macro entry. Note values come from searching several assessment
 * type definitions in a fixed order and reading stored attributes through the report helper. The
 * file name methods build a text template context and choose Guid, patient-name or template naming
 * from organisation settings.
 */
using log4net;
using NodaTime.Extensions;
using NodaTime.Text;
using Silhouette.Api.Note;
using Silhouette.Common;
using Silhouette.Common.OperationHandling;
using Silhouette.Common.Util;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared;
using Silhouette.Shared.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using HtmlAgilityPack;

namespace Silhouette.Api.Reports
{
    using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;

    using Wound = Silhouette.DataAccess.Domain.Wound;

    using Patient = Silhouette.DataAccess.Domain.Patient;

    using Order = Silhouette.DataAccess.Domain.Order;

    public class AssessmentReportNameService : IAssessmentReportNameService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AssessmentReportNameService));

        private readonly IAssessmentRepository assessmentRepository;
        private readonly IPatientRepository patientRepository;
        private readonly IWoundRepository woundRepository;
        private readonly IUnitRepository unitRepository;
        private readonly IAssessmentReportHelper assessmentReportHelper;
        private readonly IOrderRepository orderRepository;
        private readonly IEncounterRepository encounterRepository;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly ITextTemplateBuilder textTemplateBuilder;
        private readonly IPatientDemographicService patientDemographicService;


        /// <summary>
        /// Every dependency is required, and a null argument throws ArgumentNullException at
        /// construction, so the methods below never check these fields.
        /// </summary>
        public AssessmentReportNameService(
            IAssessmentRepository assessmentRepository,
            IPatientRepository patientRepository,
            IWoundRepository woundRepository,
            IUnitRepository unitRepository,
            IAssessmentReportHelper assessmentReportHelper,
            IOrderRepository orderRepository,
            IEncounterRepository encounterRepository,
            IAssessmentTypeDataLoader assessmentTypeDataLoader,
            ITextTemplateBuilder textTemplateBuilder,
            IPatientDemographicService patientDemographicService)
        {
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.woundRepository = woundRepository ?? throw new ArgumentNullException(nameof(woundRepository));
            this.unitRepository = unitRepository ?? throw new ArgumentNullException(nameof(unitRepository));
            this.assessmentReportHelper = assessmentReportHelper ?? throw new ArgumentNullException(nameof(assessmentReportHelper));
            this.orderRepository = orderRepository ?? throw new ArgumentNullException(nameof(orderRepository));
            this.encounterRepository = encounterRepository ?? throw new ArgumentNullException(nameof(encounterRepository));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
            this.textTemplateBuilder = textTemplateBuilder ?? throw new ArgumentNullException(nameof(textTemplateBuilder));
            this.patientDemographicService = patientDemographicService ?? throw new ArgumentNullException(nameof(patientDemographicService));
        }

        /// <summary>
        /// Lookups run in order and stop at the first missing record. An unknown assessment, then
        /// an unknown patient, then an unknown wound each give a NotFound result naming the Id; the
        /// wound is looked up only when the assessment has one. A missing order is not an error.
        /// The encounter is loaded only from the order, so with no order both stay null and the
        /// order and note readers fall back to empty values.
        /// </summary>
        public IOperationResult<AssessmentReportNameDto> GetReportNameData(Guid assessmentId)
        {
            Series assessment = assessmentRepository.Get(assessmentId);
            if (assessment == null)
            {
                return OperationResult<AssessmentReportNameDto>.Error(
                    OperationStatus.NotFound,
                    $"Unknown assessment Id: {assessmentId}");
            }

            var assessmentTypeData = assessmentTypeDataLoader.Get(assessment.AssessmentTypeVersionId);

            Patient patient = patientRepository.Get(assessment.PatientId);
            if (patient == null)
            {
                return OperationResult<AssessmentReportNameDto>.Error(
                    OperationStatus.NotFound,
                    $"Unknown patient Id: {assessment.PatientId}");
            }

            Wound wound = null;
            if (assessment.HasWound)
            {
                wound = woundRepository.Get(assessment.WoundFk);
                if (wound == null)
                {
                    return OperationResult<AssessmentReportNameDto>.Error(
                        OperationStatus.NotFound,
                        $"Unknown wound Id: {assessment.WoundFk}");
                }
            }

            Order order = orderRepository.GetLatestLinkedOrderForAssessment(assessment.Id);
            Encounter encounter = null;
            if (order != null)
            {
                encounter = this.encounterRepository.Get(order.EncounterId);
            }


            // Parts of the parsed template drive the macro entries. Id and UTC date are set on the
            // dto afterwards because GetAssessmentReportNameValues fills only the template and the
            // macros.
            var template = assessmentTypeData.AssessmentTypeVersion.ReportNameTemplate.ParseTemplate();

            var dto = GetAssessmentReportNameValues(template, assessment, patient, wound, order, encounter);
            dto.AssessmentId = assessmentId;
            dto.AssessmentDateUtc = assessment.Date.ToDateTimeUtc();

            return OperationResult<AssessmentReportNameDto>.Ok(dto);
        }

        private AssessmentReportNameDto GetAssessmentReportNameValues(
            TextTemplate template,
            Series assessment,
            Patient patient,
            Wound wound,
            Order order,
            Encounter encounter)
        {
            return new AssessmentReportNameDto
            {
                Template = template.Template,
                MacroData = GetMacroData(template.Parts, assessment, patient, wound, order, encounter),
            };
        }

        /// <summary>
        /// Definitions are listed as the assessment's own type, then active patient note types,
        /// then the order's and the encounter's types when present. GetNotePart takes the first
        /// definition that knows a variable, so this order decides which one wins for a shared
        /// name. Keys are zero-based positions in the parts list: a wound label part followed by a
        /// system date part become entries 0 and 1.
        /// </summary>
        private Dictionary<int, AssessmentReportNameMacroDataDto> GetMacroData(IList<TextTemplatePart> data, Series assessment, Patient patient, Wound wound, Order order, Encounter encounter)
        {
            var assessmentAndPatientAssessmentTypeDefinitions = new List<AssessmentTypeData>();
            assessmentAndPatientAssessmentTypeDefinitions.Add(assessmentTypeDataLoader.Get(assessment.AssessmentTypeVersionId));
            assessmentAndPatientAssessmentTypeDefinitions.AddRange(assessmentTypeDataLoader.GetActivePatientNotes());
            if (order != null)
            {
                assessmentAndPatientAssessmentTypeDefinitions.Add(assessmentTypeDataLoader.Get(order.AssessmentTypeVersionId));
            }
            if (encounter != null)
            {
                assessmentAndPatientAssessmentTypeDefinitions.Add(assessmentTypeDataLoader.Get(encounter.AssessmentTypeVersionId));
            }
            var index = 0;
            var dictionary = new Dictionary<int, AssessmentReportNameMacroDataDto>();
            foreach (var item in data)
            {
                // An empty or null value is swapped for the part's Default, while Code is copied
                // as returned whatever the value.
                var (value, code) = GetValue(item.Type, item.VariableName, assessment, patient, wound, order, encounter, assessmentAndPatientAssessmentTypeDefinitions);
                dictionary.Add(index++, new AssessmentReportNameMacroDataDto
                {
                    Macro = item.Macro,
                    VariableName = item.VariableName,
                    Value = string.IsNullOrEmpty(value) ? item.Default : value,
                    Code = code
                });
            }
            return dictionary;
        }

        /// <summary>
        /// Maps each template part source to its reader. Assessment notes and patient notes share
        /// one lookup because GetNotePart searches every collected definition regardless of source.
        /// Any other source is logged and throws InvalidOperationException, which propagates out of
        /// GetReportNameData.
        /// </summary>
        private (string value, string code) GetValue(
            PartType type,
            string variableName,
            Series assessment,
            Patient patient,
            Wound wound,
            Order order,
            Encounter encounter,
            List<AssessmentTypeData> assessmentAndPatientAssessmentTypeDefinitions)
        {
            switch (type)
            {
                case PartType.Assessment:
                    return GetAssessmentPart(variableName, assessment);
                case PartType.Wound:
                    return GetWoundPart(variableName, wound);
                case PartType.AssessmentNote:
                case PartType.PatientNote:
                    return GetNotePart(variableName, assessment, patient, wound, order, encounter, assessmentAndPatientAssessmentTypeDefinitions);
                case PartType.System:
                    return GetSystemPart(variableName);
                case PartType.Order:
                    return GetOrderPart(variableName, order);
                default:
                    Log.Error($"Invalid source on report name template. Source: {type}");
                    throw new InvalidOperationException($@"Source {type.ToString()} is not valid.");
            }
        }



        /// <summary>
        /// The name is validated against ReportVariables before the null check. An unknown variable
        /// therefore throws even when there is no order, while a known one with no order yields an
        /// empty value that the part's Default then replaces. A name that passes the list but has
        /// no case below also throws.
        /// </summary>
        private (string value, string code) GetOrderPart(string variableName, Order order)
        {
            if (!ReportVariables.GetOrderVariableNames().Contains(variableName))
            {
                Log.Error($"Unknown order variable '{variableName}'");
                throw new InvalidOperationException($@"Unknown order variable '{variableName}'");
            }

            if (order == null)
            {
                return (string.Empty, null);
            }

            switch (variableName)
            {
                case "scheduleddate":
                    // The scheduled date is converted to a UTC DateTime and written with
                    // Constants.UtcDateTimeFormat, not the NodaTime 'G' format used for assessment
                    // and system dates.
                    var dateTime = order.ScheduledDateUtc.ToDateTimeUtc();
                    return (dateTime.ToString(Constants.UtcDateTimeFormat), null);
                case "status":
                    return (order.Status.ToString(), null);
                case "orderid":
                    return (order.OrderId, null);
                case "description":
                    return (order.Description, null);
                case "maxassessments":
                    // A missing maximum gives an empty string, so the part's Default applies.
                    var maximumAssessments = order.MaxAssessments.HasValue ? order.MaxAssessments.Value.ToString() : string.Empty;
                    return (maximumAssessments, null);
                default:
                    Log.Error($"Invalid variable name on report name template. Source=order, variable={variableName}");
                    throw new InvalidOperationException($@"Invalid order variable '{variableName}'");
            }
        }

        /// <summary>
        /// Only 'date' is supported. The assessment date is written with NodaTime's 'G' pattern
        /// under the invariant culture, so the text does not depend on the server's culture.
        /// </summary>
        private (string value, string code) GetAssessmentPart(string variableName, Series assessment)
        {
            if (variableName == "date")
            {
                var date = assessment.Date.ToOffsetDateTime();
                var dateString = date.ToString("G", CultureInfo.InvariantCulture);
                return (dateString, null);
            }

            Log.Error($"Invalid variable name on report name template. Source=assessment, variable={variableName}");
            throw new InvalidOperationException($@"Invalid assessment variable '{variableName}'");
        }

        /// <summary>
        /// The anatomical site returns the abbreviated text as the value and the site code as the
        /// code, while the label carries no code. Any other name logs and throws.
        /// </summary>
        private (string value, string code) GetWoundPart(string variableName, Wound wound)
        {
            switch (variableName)
            {
                case "label":
                    return (wound.Label, null);
                case "anatomicalsite":
                    return (wound.AbbreviatedText, wound.AnatomicalSiteCode);
                default:
                    Log.Error($"Invalid variable name on report name template. Source=wound, variable={variableName}");
                    throw new InvalidOperationException($@"Invalid wound variable '{variableName}'");
            }
        }

        /// <summary>
        /// Uses the server's current local time with its offset, formatted the same way as the
        /// assessment date so both read alike in a name.
        /// </summary>
        private (string value, string code) GetSystemPart(string variableName)
        {
            if (variableName == "date")
            {
                var date = DateTimeOffset.Now.ToOffsetDateTime();
                var dateString = date.ToString("G", CultureInfo.InvariantCulture);
                return (dateString, null);
            }

            Log.Error($"Invalid variable name on report name template. Source=system, variable={variableName}");
            throw new InvalidOperationException($@"Invalid system variable '{variableName}'");
        }

        /// <summary>
        /// The first definition whose attribute types include the variable name wins. Its set is
        /// found with Single, which throws if no set, or more than one, has that id. No match in
        /// any definition logs and throws.
        /// </summary>
        private (string value, string code) GetNotePart(string variableName, Series assessment, Patient patient, Wound wound, Order order, Encounter encounter, List<AssessmentTypeData> assessmentTypeDefinitions)
        {
            AttributeType attributeType = null;
            AttributeSet attributeSet = null;
            foreach (var item in assessmentTypeDefinitions)
            {
                if (item.TryGetAttributeTypeByVariableName(variableName, out attributeType))
                {
                    attributeSet = item.Sets.Single(set => set.Id == attributeType.AttributeSetFk);
                    break;
                }
            }
            if (attributeType == null || attributeSet == null)
            {
                Log.Error($"Invalid variable name on report name template. Source=note, variable={variableName}");
                throw new InvalidOperationException($@"Invalid variable '{variableName}'");
            }
            // Wound state attributes are read per wound and assessment. Whatever the helper leaves
            // in value is returned raw with no conversion or code, whether or not the lookup
            // succeeded.
            if (attributeSet.AttributeSetKey == WoundStateConstants.WoundStateAttributeSetKey)
            {
                assessmentReportHelper.TryGetWoundStateAttribute(wound.Id, assessment.Id, attributeType, out var value);
                return (value, null);
            }
            // Other attributes are tried by source in a fixed order: patient by attribute type
            // key, then the assessment's wound note, order and encounter by attribute type id, the
            // last two only when present. The first hit is converted, and no hit gives an empty
            // value that the part's Default replaces.
            if (assessmentReportHelper.TryGetPatientAttribute(patient.Id, attributeType.AttributeTypeKey, out var patientValue))
            {
                return GetAttributeValue(attributeType, patientValue, AssessmentType.Type.Patient);
            }
            if (assessmentReportHelper.TryGetWoundAttribute(assessment.Id, attributeType.Id, out var woundValue))
            {
                return GetAttributeValue(attributeType, woundValue, AssessmentType.Type.Wound);
            }
            if (order != null && assessmentReportHelper.TryGetOrderAttribute(order.Id, attributeType.Id, out var orderValue))
            {
                return GetAttributeValue(attributeType, orderValue, AssessmentType.Type.Order);
            }
            if (encounter != null && assessmentReportHelper.TryGetEncounterAttribute(encounter.Id, attributeType.Id, out var encounterValue))
            {
                return GetAttributeValue(attributeType, encounterValue, AssessmentType.Type.Encounter);
            }
            return (string.Empty, null);
        }

        /// <summary>
        /// Builds a NoteValue with an empty id because only its typed and raw values are read here.
        /// Dates come out in NodaTime's ISO local date pattern, and a missing date gives null,
        /// which GetMacroData swaps for the Default. Lookups return the stored text plus the Code
        /// of the first lookup with the same text, or null if none matches. Unit values are stored
        /// as Guid text, parsed with Guid.Parse and turned into the unit's name. Other types return
        /// the raw database value.
        /// </summary>
        private (string value, string code) GetAttributeValue(AttributeType attributeType, string value, AssessmentType.Type noteSource)
        {
            // convert the raw database value to something appropriate for this context
            var noteValue = NoteValue.CreateFromDatabase(attributeType.DataType, Guid.Empty, value, noteSource);

            switch (attributeType.DataType)
            {
                case AttributeTypeDataType.Date:
                    return (noteValue.DateValue?.ToString(LocalDatePattern.Iso.PatternText, CultureInfo.InvariantCulture), null);
                case AttributeTypeDataType.Lookup:
                    var lookup = attributeType.Lookups.FirstOrDefault(lkp => lkp.Text == noteValue.DatabaseValue);
                    return (noteValue.DatabaseValue, lookup?.Code);
                case AttributeTypeDataType.Unit:
                    var unit = unitRepository.Get(Guid.Parse(noteValue.DatabaseValue));
                    return (unit.Name, null);
                default:
                    return (noteValue.DatabaseValue, null);
            }
        }

        /// <summary>
        /// With ReportFilenameUsesGuid set, the name part starts with the Guid. Otherwise it starts
        /// with the patient's domainId, spaces changed to underscores and followed by '_', when
        /// present, then the name parts' file name. Summary details are added when Guid naming is
        /// off or the caller forces them; null or empty details are skipped, and each is joined
        /// with '_' unless nothing precedes it. Example: domainId 'AB 12' and detail 'Wound 3' give
        /// 'AB_12_', then the name part, then '_Wound_3'. The name part, extension and caller's
        /// nameTaken check go to FileUtil.CreateUniqueFilePath.
        /// </summary>
        private string GenerateFileName(
            Patient patient,
            Guid uniqueFileId, 
            string fileExtension, 
            string path,
            Func<string, bool> nameTaken,
            bool alwaysIncludeAdditionalSummaryDetailsInFilename, 
            params string[] additionalSummaryDetails)
        {
            var namePartBuilder = new StringBuilder();
            if (OrganisationSettings.Instance.ReportFilenameUsesGuid)
            {
                namePartBuilder.Append(uniqueFileId);
            }
            else
            {
                // Add the domainId (if there is one) to the filename, so it's easy to tell which patient it belongs to.
                if (!string.IsNullOrEmpty(patient.Row.domainId))
                {
                    namePartBuilder.Append(patient.Row.domainId.Replace(' ', '_'));
                    namePartBuilder.Append("_");
                }

                // The name of the patient also goes in the filename, so it's easy to tell which patient it
                // belongs to from just the Export section of 
                var nameParts = patientDemographicService.GetNameParts(patient);
                namePartBuilder.Append(nameParts.FileName());
            }

            // We sometimes also include additional summary details to make it easier for patients to identify
            // which report is which - but we don't include these if exporting with a Guid as the file name
            // because these details can be PHI and the created file can end up being uploaded somewhere.
            if (OrganisationSettings.Instance.ReportFilenameUsesGuid == false | alwaysIncludeAdditionalSummaryDetailsInFilename)
            {
                if (additionalSummaryDetails != null)
                {
                    foreach (var additionalSummaryDetail in additionalSummaryDetails)
                    {
                        if (!string.IsNullOrEmpty(additionalSummaryDetail))
                        {
                            namePartBuilder.Append(namePartBuilder.Length == 0 ? additionalSummaryDetail.Replace(' ', '_') : $"_{additionalSummaryDetail.Replace(' ', '_')}");
                        }
                    }
                }
            }

            var namePart = namePartBuilder.ToString();
            return FileUtil.CreateUniqueFilePath(path, namePart, fileExtension, nameTaken);
        }

        /// <summary>
        /// Guid-style naming is chosen when ReportFilenameUsesGuid is set or no
        /// ReportFilenameFormat is configured, and the other case expands the configured format.
        /// The first overload rechecks ReportFilenameUsesGuid, so a blank format with the setting
        /// off still gets the domainId and patient name form. The name-taken check passed on
        /// reports every candidate as free.
        /// </summary>
        private string GenerateFileName(
            Patient patient, 
            Guid uniqueFileId, 
            TextTemplateContext context, 
            string fileExtension,
            string path,
            bool alwaysIncludeAdditionalSummaryDetailsInFilename,
            params string[] additionalSummaryDetails)
        {
            var useGuid = OrganisationSettings.Instance.ReportFilenameUsesGuid || string.IsNullOrWhiteSpace(OrganisationSettings.Instance.ReportFilenameFormat);
            Func<string, bool> nameTaken = _ => false;
            
            return useGuid
                ? GenerateFileName(patient, uniqueFileId, fileExtension, path, nameTaken, alwaysIncludeAdditionalSummaryDetailsInFilename, additionalSummaryDetails)
                : GenerateFileNameWithTemplate(context, OrganisationSettings.Instance.ReportFilenameFormat, uniqueFileId, fileExtension, path, nameTaken);
        }

        /// <summary>
        /// Drops everything from the last '.' onward: 'Report.pdf' becomes 'Report', 'a.b.c'
        /// becomes 'a.b', and a format without a dot is used whole, since the caller's
        /// fileExtension supplies the extension. The expanded text has spaces changed to
        /// underscores. A blank expansion falls back to the Guid text before it goes with path and
        /// extension to FileUtil.CreateUniqueFilePath.
        /// </summary>
        public static string GenerateFileNameWithTemplate(TextTemplateContext context, string filenameTemplate, Guid uniqueFileId, string fileExtension, string path, Func<string, bool> nameTaken)
        {
            // Removes .ext from format if present
            var includedFileExtensionIndex = filenameTemplate.LastIndexOf('.', filenameTemplate.Length - 1, filenameTemplate.Length);
            var template = includedFileExtensionIndex == -1 ? filenameTemplate : filenameTemplate.Substring(0, includedFileExtensionIndex);
            var fileName = context.ExpandSingleString(template).Replace(' ', '_');
            
            if (string.IsNullOrWhiteSpace(fileName))
            {
                fileName = uniqueFileId.ToString();
            }
            
            return FileUtil.CreateUniqueFilePath(path, fileName, fileExtension, nameTaken);
        }

        /// <summary>
        /// An unknown series throws ArgumentException instead of returning an error result. The
        /// context holds the patient, assessment notes and assessment, plus the wound when one
        /// loads. Summary details are the assessment type name and report date, or, with a wound,
        /// its label, abbreviated site text and date. A fresh Guid is used for Guid naming, no path
        /// is passed and summary details are not forced.
        /// </summary>
        public string GenerateFilenameForExportedWoundAssessmentReport(Guid seriesId, DateTime reportGenerationDate, string fileExtension, string dateTimeFormat)
        {
            var series = Series.Load(seriesId);
            if (series == null)
            {
                throw new ArgumentException("Invalid series id - could not find series within database", nameof(seriesId));
            }

            var wound = Wound.Load(series.WoundFk);
            var assessmentType = AssessmentTypeVersion.Load(series.AssessmentTypeVersionId);
            var patient = Patient.Load(series.Row.patientFk);

            var totalBuilder = textTemplateBuilder.Init(null, null)
                .AddPatient(patient)
                .AddAssessmentNotes(series)
                .AddAssessment(series);

            var additionalDetails = new[] { $"Assessment {assessmentType.Name}", reportGenerationDate.ToString(dateTimeFormat) };
            if (wound != null)
            {
                totalBuilder
                    .AddWound(wound);
                additionalDetails = new[] { $"Wound {wound.Label}", wound.AbbreviatedText, reportGenerationDate.ToString(dateTimeFormat) };
            }

            var context = totalBuilder.Build();

            var namePart = GenerateFileName(patient, Guid.NewGuid(), context, fileExtension, null, false, additionalDetails);

            return namePart;
        }

        /// <summary>
        /// Images not tied to a wound attribute are named from their id and extension alone,
        /// skipping the settings and templates. Otherwise the wound attribute leads to the series,
        /// its optional wound and its patient. With no wound, the first two summary details are
        /// empty strings, which the Guid-or-name overload skips. The image id is the Guid used for
        /// Guid naming.
        /// </summary>
        public string GenerateFilenameForExportedImage(ImageCapture image, string path, string fileExtension, string dateTimeFormat)
        {
            if (!image.Row.woundAttributeFk.HasValue)
            {
                return FileUtil.CreateFileName(image.Id.ToString(), fileExtension);
            }

            var woundAttribute = WoundAttribute.Load(image.Row.woundAttributeFk.Value);

            var series = Series.Load(woundAttribute.Row.seriesFk);
            var wound = series.Row.woundFk.HasValue ? Wound.Load(series.Row.woundFk.Value) : null;
            var patient = Patient.Load(series.Row.patientFk);

            var context = textTemplateBuilder.Init(null, null)
                .AddPatient(patient)
                .AddWound(wound)
                .AddAssessmentNotes(series)
                .AddAssessment(series)
                .Build();

            var additionalDetails = new[] { wound != null ? $"Wound {wound.Label}" : string.Empty, wound?.AbbreviatedText ?? string.Empty, image.Row.date.ToString(dateTimeFormat) };

            var namePart = GenerateFileName(patient, image.Id, context, fileExtension, path, false, additionalDetails);

            return namePart;
        }
    }
}
