/*
 * Response shapes for assessment metadata: identity, type version, and who made the latest create
 * and update, and when.
 */
using System;
using NodaTime;

namespace Silhouette.Api.Assessment;

public sealed class AssessmentMetadataDto
{
    public Guid Id { get; set; }
    public Guid AssessmentTypeId { get; set; }
    public int DefinitionVersion { get; set; }
    /// <summary>
    /// Null when no audit entry exists for that action.
    /// </summary>
    public AssessmentChangeDto Created { get; set; }
    public AssessmentChangeDto Updated { get; set; }
}

public sealed class AssessmentChangeDto
{
    public OffsetDateTime Date { get; set; }
    public string ChangedBy { get; set; }
}
