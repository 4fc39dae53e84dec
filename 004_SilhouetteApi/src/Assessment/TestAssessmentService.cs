/*
 * Checks an assessment in two stages. IAssessmentService.ValidateNotes runs first, and its
 * definition-not-found, field-level validation and other exceptions are each turned into an
 * Invalid result. Only when it passes are the visibility expressions and set validation
 * expressions of the assessment type version evaluated, each against two variable maps built from
 * the notes: one with every attribute's value and one where only required attributes have values.
 * Success means no expression threw; their true or false results are not used.
 */
using Silhouette.Api.Assessment.Dtos;
using Silhouette.Common.Expression;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Shared;

namespace Silhouette.Api.Assessment
{
    /// <summary>
    /// Service for executing tests on incomplete assessments
    /// </summary>
    public class TestAssessmentService : ITestAssessmentService
    {
        private readonly IAssessmentService assessmentService;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;

        public TestAssessmentService(IAssessmentService assessmentService,
            IAssessmentTypeDataLoader assessmentTypeDataLoader)
        {
            this.assessmentService = assessmentService ?? throw new ArgumentNullException(nameof(assessmentService));
            this.assessmentTypeDataLoader =
                assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
        }

        /// <summary>
        /// Checks if the validations in an assessment are valid
        /// </summary>
        /// <param name="assessmentDto">The assessment to validate</param>
        public IOperationResult Validate(AssessmentDto assessmentDto)
        {
            // A null body returns Invalid with no message, before either dependency is used.
            if (assessmentDto == null)
            {
                return OperationResult.Error(OperationStatus.Invalid);
            }

            // Notes must pass ValidateNotes before any expression is evaluated, so note errors are
            // always reported ahead of expression errors.
            try
            {
                assessmentService.ValidateNotes(assessmentDto);
            }
            catch (AssessmentDefinitionNotFound)
            {
                return OperationResult.Error(OperationStatus.Invalid, "Assessment Definition not found");
            }
            catch (ValidationException vex)
            {
                // Note: Some exceptions require special handling

                if (!string.IsNullOrEmpty(vex.Field))
                {
                    // A ValidationException that names a field becomes a single error tied to that
                    // field, carrying its message and Data; without a field only the message is
                    // returned.
                    var errors = new List<OperationError> { new OperationError(vex.Field, vex.Message, vex.Data) };
                    return OperationResult.Error(OperationStatus.Invalid, errors.ToArray());
                }

                // Default handling
                return OperationResult<Series>.Error(OperationStatus.Invalid, vex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception is logged, and the client gets a fixed message pointing to
                // the logs instead of the exception text.
                Log.Error("Error validating assessment", ex);
                return OperationResult<Series>.Error(OperationStatus.Invalid,
                    "Error validating assessment. Check system logs for details.");
            }

            return VerifyExpressions(assessmentDto);
        }

        private IOperationResult VerifyExpressions(AssessmentDto assessmentDto)
        {
            var assessmentTypeData = assessmentTypeDataLoader.Get(assessmentDto.GetAssessmentTypeVersionId());

            // Both maps are keyed by VariableName. With required A=5 and optional B=2,
            // activeValues is {A:5, B:2} and requiredValues is {A:5, B:null}.
            var activeValues = CreateVariableDictionary(assessmentTypeData.AttributeTypes, assessmentDto, false);
            var requiredValues = CreateVariableDictionary(assessmentTypeData.AttributeTypes, assessmentDto, true);

            foreach (var attributeType in assessmentTypeData.AttributeTypes.Where(attributeType =>
                         attributeType.HasVisibilityExpression))
            {
                try
                {
                    // The results are discarded and only a throw counts; evaluating against both
                    // maps catches expressions that fail once optional values are null.
                    Expression.Evaluate<bool>(attributeType.VisibilityExpression, activeValues);
                    Expression.Evaluate<bool>(attributeType.VisibilityExpression, requiredValues);
                }
                catch
                {
                    // The first failing expression ends the check and its text is quoted in the
                    // error; later expressions are not evaluated.
                    return OperationResult.Error(OperationStatus.Invalid,
                        $"Invalid visibility expression: '{attributeType.VisibilityExpression}'");
                }
            }

            // Group validations from every set are checked the same way, only after all visibility
            // expressions have evaluated.
            foreach (var validation in assessmentTypeData.Sets.SelectMany(set => set.Validations))
            {
                try
                {
                    Expression.Evaluate<bool>(validation.ValidationExpression, activeValues);
                    Expression.Evaluate<bool>(validation.ValidationExpression, requiredValues);
                }
                catch
                {
                    return OperationResult.Error(OperationStatus.Invalid,
                        $"Invalid group validation: '{validation.ValidationExpression}'");
                }
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// Every attribute type gets an entry, null when unanswered or skipped, so any variable an
        /// expression names is present; a repeated VariableName keeps the last value.
        /// </summary>
        private Dictionary<string, object> CreateVariableDictionary(
            IReadOnlyCollection<AttributeType> attributeTypes,
            AssessmentDto assessmentDto,
            bool onlyRequired)
        {
            var result = new Dictionary<string, object>();

            foreach (var attributeType in attributeTypes)
            {
                object value = null;

                if (!onlyRequired || attributeType.IsRequired)
                {
                    // With no note for the attribute, CreateActualValue receives a null database
                    // value.
                    var assessmentNote = assessmentDto.Notes.FirstOrDefault(n => n.AttributeTypeId == attributeType.Id);
                    value = AttributeType.CreateActualValue(attributeType, assessmentNote?.Value?.DatabaseValue);
                }

                result[attributeType.VariableName] = value;
            }

            return result;
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(TestAssessmentService));
    }
}
