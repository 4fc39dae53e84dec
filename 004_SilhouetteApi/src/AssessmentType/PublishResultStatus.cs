/*
 * Publish outcomes. They start at 1, so a zero value matches neither.
 */
namespace Silhouette.Api.AssessmentType;

public enum PublishResultStatus
{
    Success = 1,
    NoChange = 2,
}
