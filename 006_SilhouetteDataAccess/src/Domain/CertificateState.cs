/*
 * Stored as a short; InUse is another name for Active, which is 1.
 */
namespace Silhouette.DataAccess.Domain
{
    public enum CertificateState : short
    {
        Pending = 0, 
        Active = 1,
        InUse = Active
    }
}
