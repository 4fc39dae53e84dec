/*
 * An exception for an assessment definition that could not be loaded. It carries whichever
 * identifier the caller had: a composite type-and-version id or a database Guid. Only one of the
 * two identity properties is set, depending on which constructor ran, and the other stays at its
 * default.
 */
#pragma warning disable

namespace Silhouette.DataAccess.AttributeData
{
    using System;
    using Common;
    using DataTypes;
    using Domain;
    using log4net;
    using Repositories;

    public sealed class AssessmentDefinitionNotFound : Exception
    {
        public AssessmentTypeVersionId AssessmentTypeVersionId { get; }
        public Guid? AssessmentTypeVersionGuidId { get; }

        /// <summary>
        /// A DefinitionVersion of -1 marks a missing draft, so the message names only the
        /// AssessmentTypeId; any other version shows the whole id.
        /// </summary>
        public AssessmentDefinitionNotFound(AssessmentTypeVersionId assessmentTypeVersionId)
            : base(assessmentTypeVersionId.DefinitionVersion == -1
                ? $"Failed to load draft definition for AssessmentType {assessmentTypeVersionId.AssessmentTypeId}"
                : $"Failed to load definition for AssessmentTypeVersion {assessmentTypeVersionId}")
        {
            AssessmentTypeVersionId = assessmentTypeVersionId;
        }

        public AssessmentDefinitionNotFound(Guid assessmentTypeVersionId)
            : base($"Failed to load definition for AssessmentTypeVersion {assessmentTypeVersionId}")
        {
            AssessmentTypeVersionGuidId = assessmentTypeVersionId;
        }
    }
}
