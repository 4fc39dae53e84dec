/*
 * The kinds of email; Assessment is zero, the default.
 */
namespace Silhouette.DataAccess.Domain
{
    public enum EmailType
    {
        Assessment = 0,
        Welcome = 1,
        PasswordReset = 2,
        SurfaceModelingServiceCertificateExpiryReminder = 3
    }
}
