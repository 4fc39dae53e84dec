/*
 * The results of a publish call; Published is another name for Success, with the same value.
 */
namespace Silhouette.DataAccess.AttributeData
{
    public enum AssessmentTypeVersionPublishResult
    {
        Success,
        NotFound,
        NoChange,
        Published = Success
    }
}
