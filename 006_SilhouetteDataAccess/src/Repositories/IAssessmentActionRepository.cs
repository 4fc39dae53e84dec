/*
 * Persists assessment actions and their email outputs. An action ties name, status, output and
 * trigger types and a condition string to all units or listed unit ids, optionally one assessment
 * type and a definition-version range; email outputs attach to an action with template, subject,
 * report flag and recipient groups. Several reads take includeDeleted, which defaults to false.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public interface IAssessmentActionRepository
    {
        /// <summary>
        /// The id is nullable, so a caller may supply one or leave it unset; both version bounds
        /// may also be null.
        /// </summary>
        AssessmentAction Create(
            Guid? id,
            string name,
            string description,
            AssessmentActionStatus status,
            AssessmentActionOutputType actionType,
            AssessmentActionTriggerType triggerType,
            string condition,
            bool allUnits,
            Guid? assessmentTypeId,
            IReadOnlyList<Guid> unitIds,
            int? minDefinitionVersion,
            int? maxDefinitionVersion);

        /// <summary>
        /// Mirrors Create but requires the id; undelete defaults to false.
        /// </summary>
        AssessmentAction Update(
            Guid id,
            string name,
            string description,
            AssessmentActionStatus status,
            AssessmentActionOutputType actionType,
            AssessmentActionTriggerType triggerType,
            string condition,
            bool allUnits,
            Guid? assessmentTypeId,
            IReadOnlyList<Guid> unitIds,
            int? minDefinitionVersion,
            int? maxDefinitionVersion, bool undelete = false);

        AssessmentActionOutputEmail CreateOutputEmail(
            Guid assessmentActionId,
            bool attachReport,
            Guid emailTemplateId,
            string subject,
            IReadOnlyList<Guid> recipientGroupIds);

        AssessmentActionOutputEmail UpdateOutputEmail(
            Guid outputEmailId,
            bool outputEmailAttachReport,
            Guid emailTemplateId,
            string subject,
            IReadOnlyList<Guid> recipientGroups, bool undelete = false);

        AssessmentAction Get(Guid id, bool includeDeleted = false);

        IList<AssessmentAction> GetByAssessmentType(Guid assessmentTypeId, bool includeDeleted = false);

        IList<Unit> GetUnitsForAssessmentAction(Guid assessmentActionId);

        IList<AssessmentActionUnit> GetByUnit(Guid unitId);

        /// <summary>
        /// Pages with offset and fetch, and unlike the by-action overload has no includeDeleted
        /// flag.
        /// </summary>
        IList<AssessmentActionOutputEmail> GetAssessmentActionOutputEmailsByAssessmentType(Guid assessmentTypeId, int offset, int fetch);

        IList<AssessmentActionOutputEmail> GetAssessmentActionOutputEmailsByAssessmentAction(Guid assessmentActionId, bool includeDeleted = false);

        IList<RecipientGroup> GetRecipientGroupsForAssessmentActionOutputEmail(Guid outputEmailId);

        void Delete(Guid id);

        void DeleteAssessmentActionOutputEmailByAssessmentAction(Guid assessmentActionId, bool logChanges = true);
    }
}
