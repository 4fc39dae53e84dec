/*
 * Validates two kinds of admin input against assessment definitions: action condition expressions
 * and report name templates. ValidateCondition hands the expression to
 * ExpressionUtility.ParserVerifyExpression with a callback that accepts a variable if any
 * candidate definition defines it. The candidates are the chosen assessment definition, the active
 * order and encounter definitions, and each active patient note. ValidateReportNameTemplate first
 * requires the exact definition version to exist. It then parses the template, rejects
 * file-name-invalid characters, and checks each part's variable against a name list chosen by the
 * part's type. All data comes through the injected loader, the only state the service holds, and
 * failures return BadRequest OperationResults.
 */
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using Silhouette.Common;
using Silhouette.Common.Util;

namespace Silhouette.Api.Admin
{
    using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;

    public class AssessmentActionConditionService : IAssessmentActionConditionService
    {
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private static readonly ILog Log = LogManager.GetLogger(typeof(AssessmentActionConditionService));

        public AssessmentActionConditionService(IAssessmentTypeDataLoader assessmentTypeDataLoader)
        {
            this.assessmentTypeDataLoader = assessmentTypeDataLoader;
        }

        public IOperationResult ValidateCondition(AssessmentActionCondition dto)
        {
            // A null dto gives a BadRequest error keyed "dto".
            if (dto == null)
            {
                return OperationResult.Error(OperationStatus.BadRequest, new OperationError("dto", "An assessment email action condition is required."));
            }

            // An empty or whitespace condition is accepted as valid because there is nothing to
            // check.
            if (string.IsNullOrWhiteSpace(dto.Condition))
            {
                return OperationResult.Ok();
            }

            // The callback decides whether a variable name is known. Each invocation re-runs
            // VariableExists, so the loader lookups are repeated for every call.
            var conditionValid = ExpressionUtility.ParserVerifyExpression(
                dto.Condition,
                variable => VariableExists(variable, dto.AssessmentTypeId, dto.DefinitionVersion),
                out var verificationMessage
            );
            // The parser's message goes only to the debug log. The caller receives only the
            // generic "The condition is invalid." error on the Condition field.
            if (!conditionValid)
            {
                Log.DebugFormat(
                    "An error occurred when validating condition '{0}' for assessment type {1}. Error: {2}",
                    dto.Condition,
                    dto.AssessmentTypeId,
                    verificationMessage
                );
            }

            if (!conditionValid)
            {
                return OperationResult.Error(OperationStatus.BadRequest, new OperationError(nameof(AssessmentActionCondition.Condition), "The condition is invalid."));
            }

            return OperationResult.Ok();
        }

        public IOperationResult ValidateReportNameTemplate(AssessmentTypeReportNameTemplateDto dto)
        {
            if (dto == null)
            {
                return OperationResult.Error(OperationStatus.BadRequest, new OperationError("dto", "An assessment action is required."));
            }

            // Report templates are checked against one specific definition version. Conditions, by
            // contrast, may fall back to the active or draft definition.
            var assessmentTypeVersionId = new AssessmentTypeVersionId(dto.AssessmentTypeId, dto.DefinitionVersion);

            // Only the existence flag is used here. GetNotesSource loads the definition again with
            // Get.
            var (exists, _) = assessmentTypeDataLoader.TryGet(assessmentTypeVersionId);
            if (!exists)
            {
                return OperationResult.Error(OperationStatus.BadRequest, new OperationError("dto", "Assessment definition not found."));
            }

            // ValidateTemplate returns an error message, or string.Empty when the template is
            // valid, so an empty result means success.
            var reportNameError = ValidateTemplate(dto.ReportNameTemplate, assessmentTypeVersionId);
            if (!string.IsNullOrWhiteSpace(reportNameError))
            {
                return OperationResult.Error(OperationStatus.BadRequest, new OperationError(nameof(AssessmentTypeReportNameTemplateDto.ReportNameTemplate), reportNameError));
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// Checks run in a fixed order: empty text, parse, file-name characters, then variables.
        /// The first failure's message is returned. Parse exceptions are caught and their message
        /// is appended to "Cannot parse template. ".
        /// </summary>
        private string ValidateTemplate(string reportNameTemplate, AssessmentTypeVersionId assessmentTypeVersionId)
        {
            if (string.IsNullOrEmpty(reportNameTemplate))
            {
                return "Template cannot be an empty string.";
            }

            TextTemplate template;
            try
            {
                template = TextTemplateStringExpansion.ParseTemplate(reportNameTemplate);
            }
            catch (Exception e)
            {
                return "Cannot parse template. " + e.Message;
            }

            // Template text containing any character from Path.GetInvalidFileNameChars, such as
            // '/', is rejected. For example, "Report/Week" fails here.
            if (template.Template.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return "The file name contains invalid characters.";
            }

            var notesSources = GetNotesSource(assessmentTypeVersionId);
            // Parts whose type string is not a key of the source map are not checked at all. For a
            // known type, the variable must be in that source's list; for example, a wound part on
            // a non-wound definition fails because its wound list is empty.
            foreach (var templatePart in template.Parts)
            {
                var PartType = TextTemplateStringExpansion.PartTypeToString(templatePart.Type);
                if (notesSources.ContainsKey(PartType))
                {
                    var notesSource = notesSources[PartType];
                    if (!notesSource.Contains(templatePart.VariableName))
                    {
                        return "The file contains an invalid variable";
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns true on the first candidate that defines the variable. Null candidates are
        /// skipped, such as a missing active order or encounter definition, or a type with neither
        /// an active nor a draft definition.
        /// </summary>
        private bool VariableExists(string variable, Guid assessmentTypeId, int? definitionVersion)
        {
            var definitionsToValidateCondition = GetDefinitionsToValidateConditionWith(assessmentTypeId, definitionVersion);
            foreach (var assessmentTypeData in definitionsToValidateCondition)
            {
                if (assessmentTypeData == null)
                {
                    continue;
                }

                var variableExists = assessmentTypeData.TryGetAttributeTypeByVariableName(variable, out var _);
                if (variableExists)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Yields lazily in this order: target definition, active order definition, active
        /// encounter definition, then each active patient note. Because VariableExists stops at the
        /// first match, later loader calls happen only when earlier candidates miss.
        /// </summary>
        private IEnumerable<AssessmentTypeData> GetDefinitionsToValidateConditionWith(Guid assessmentTypeId, int? definitionVersion)
        {
            var definitionToCheck = GetAssessmentDefinitionToValidateConditionWith(assessmentTypeId, definitionVersion);
            yield return definitionToCheck;
            yield return assessmentTypeDataLoader.GetActiveOrNull(DataAccessConstants.OrderAssessmentTypeId);
            yield return assessmentTypeDataLoader.GetActiveOrNull(DataAccessConstants.EncounterAssessmentTypeId);
            var patientNotes = assessmentTypeDataLoader.GetActivePatientNotes();
            foreach (var patientNote in patientNotes)
            {
                yield return patientNote;
            }
        }

        /// <summary>
        /// With a version, the exact version is loaded. Without one, the active definition is
        /// preferred and the draft is the fallback, and the result can be null if neither exists.
        /// </summary>
        private AssessmentTypeData GetAssessmentDefinitionToValidateConditionWith(Guid assessmentTypeId, int? definitionVersion)
        {
            return definitionVersion.HasValue
                ? assessmentTypeDataLoader.Get(new AssessmentTypeVersionId(assessmentTypeId, definitionVersion.Value))
                : (assessmentTypeDataLoader.GetActiveOrNull(assessmentTypeId)
                ?? assessmentTypeDataLoader.GetDraft(assessmentTypeId));
        }

        /// <summary>
        /// Maps a template part type to its allowed variable names. If the definition is not found,
        /// "notes" and "wound" get empty lists, so any variable of those types is rejected. Wound
        /// variables are allowed only when the definition's type is Wound.
        /// </summary>
        private Dictionary<string, IReadOnlyList<string>> GetNotesSource(AssessmentTypeVersionId assessmentTypeVersionId)
        {
            var assessmentDefinition = assessmentTypeDataLoader.Get(assessmentTypeVersionId);

            IReadOnlyList<string> woundVariables = null;
            IReadOnlyList<string> notesVariables = null;
            if (assessmentDefinition != null)
            {
                var resultIsWound = assessmentDefinition.AssessmentTypeVersion.AssessmentTypeType == AssessmentType.Type.Wound;
                notesVariables = GetNoteVariableNames(assessmentDefinition);
                woundVariables = resultIsWound ? ReportVariables.GetWoundVariableNames() : new List<string>();
            }

            // These keys are compared with the TextTemplateStringExpansion.PartTypeToString
            // results in ValidateTemplate.
            var notesSource = new Dictionary<string, IReadOnlyList<string>>()
            {
                { "patient", GetPatientNotesVariablesNames()},
                { "notes", notesVariables ?? Array.Empty<string>() },
                { "assessment", ReportVariables.GetAssessmentVariableNames() },
                { "wound", woundVariables ?? Array.Empty<string>() },
                { "system", ReportVariables.GetSystemVariableNames() },
                { "order", ReportVariables.GetOrderVariableNames()  },
            };

            return notesSource;
        }

        /// <summary>
        /// The "notes" source is the concatenation of the definition's own variables, all active
        /// patient-note variables, and those of the active order and encounter definitions.
        /// Duplicates are kept, which does not affect the Contains check.
        /// </summary>
        private IReadOnlyList<string> GetNoteVariableNames(AssessmentTypeData assessmentDefinition)
        {
            var noteVariables = new List<string>();

            noteVariables.AddRange(assessmentDefinition.GetVariableNames());
            noteVariables.AddRange(GetPatientNotesVariablesNames());
            noteVariables.AddRange(GetActiveNotesVariableNames(DataAccessConstants.OrderAssessmentTypeId));
            noteVariables.AddRange(GetActiveNotesVariableNames(DataAccessConstants.EncounterAssessmentTypeId));
            return noteVariables;
        }

        /// <summary>
        /// Concatenates the variable names of every active patient note; the list is empty when
        /// there are none.
        /// </summary>
        private List<string> GetPatientNotesVariablesNames()
        {
            var noteVariables = new List<string>();
            var notes = assessmentTypeDataLoader.GetActivePatientNotes();
            foreach (var note in notes)
            {
                noteVariables.AddRange(note.GetVariableNames());
            }

            return noteVariables;
        }

        /// <summary>
        /// A missing active definition yields an empty sequence rather than null, so AddRange in
        /// GetNoteVariableNames is safe to call.
        /// </summary>
        private IEnumerable<string> GetActiveNotesVariableNames(Guid assessmentTypeId)
        {
            var assessmentType = assessmentTypeDataLoader.GetActiveOrNull(assessmentTypeId);
            return assessmentType == null
                ? Array.Empty<string>()
                : assessmentType.GetVariableNames();
        }
    }
}
