/*
 * Lower-case header keys that SdrService reads when building an SdrDto from an upload's header
 * dictionary.
 */
namespace Silhouette.M2.Api.Services
{
    public class SdrHeader
    {
        public const string CreationDate = "creationdate";
        public const string Filename = "filename";
        public const string StaffUserId = "staffuserid";
        public const string PatientId = "patientid";
        public const string ImageType = "imagetype";
    }
}
