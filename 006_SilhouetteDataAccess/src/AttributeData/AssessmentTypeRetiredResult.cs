/*
 * The results of a retire call; NoActiveDefinition shares the value of NoActiveVersion.
 */
namespace Silhouette.DataAccess.AttributeData
{
    public enum AssessmentTypeRetiredResult
    {
        Success,
        NotFound,
        NoActiveVersion,
        NoActiveDefinition = NoActiveVersion
    }
}
