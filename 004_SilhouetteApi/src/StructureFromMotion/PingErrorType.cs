/*
 * Categories a ping error can fall into; None is first, so it is the default value.
 */
namespace Silhouette.Api.StructureFromMotion
{
    public enum PingErrorType
    {
        None,
        Connection,
        Authentication,
        Credentials
    }
}
