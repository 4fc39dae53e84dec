/*
 * Fixed file extensions, a date format for archive names, and well-known Guid keys for assessment
 * types, attribute sets, attribute types, email template files and a role.
 */
using System;

namespace Silhouette.DataAccess
{
    public class DataAccessConstants
    {
        public const string ClientDatabaseDataFileExtension = ".mdf";
        public const string ClientDatabaseLogFileExtension = ".ldf";
        public const string ClientDatabaseBackupExtension = ".bak";
        public const string ZipFileExtension = ".zip";
        public const string EmailTemplateFileExtension = ".cshtml";
        /// <summary>
        /// T is not a custom format specifier, so it is copied as is. Hours, minutes and seconds
        /// run together with no colons, which keeps the text valid in Windows file names.
        /// </summary>
        public const string DataArchiveDateTimeFormat = "yyyy-MM-ddTHHmmss";
        /// <summary>
        /// Unlike the extension constants, this is a full file name ending in the template
        /// extension above.
        /// </summary>
        public const string DefaultEmailTemplateDisplayName = "DefaultTemplate.cshtml";

        /// <summary>
        /// These are static readonly rather than const because C# does not allow const Guid values;
        /// each string is parsed once.
        /// </summary>
        public static readonly Guid SilhouetteLiteAssessmentTypeId = new Guid("4B049224-B628-48BD-9B0A-898BFCADA057");
        public static readonly Guid EncounterAssessmentTypeId = new Guid("F69D0BF1-2A9F-4A00-890B-4D5F0AD49A38");
        public static readonly Guid OrderAssessmentTypeId = new Guid("25545C68-50EB-4F49-B0CD-D133660A3EF6");

        public static readonly Guid EncounterAttributeSetKey = new Guid("CA221C51-DF36-443B-8B6A-7094051CBB9E");
        public static readonly Guid OrderAttributeSetKey = new Guid("E027BF60-8E66-4380-8662-887DDAB856AC");
        public static readonly Guid MessageAttributeSetKey = new Guid("B7DFC4C2-BF33-A0C5-B879-22F6051526DE");

        public static readonly Guid EncounterDomainIdAttributeTypeKey = new Guid("45CF35AD-FEE5-4B95-8EF3-7CEC1994C837");
        public static readonly Guid EncounterFacilityAttributeTypeKey = new Guid("CB0F53CF-27E0-407E-94A5-0CC6FA9EE32D");

        public static readonly Guid EmailTemplateFileHomeUser = new Guid("D1DD726C-F17E-490D-8E06-66AB17B84A3A");
        public static readonly Guid EmailTemplateFileClinicalUser = new Guid("16AA1CC1-9111-4DEB-8515-270E6FE3B2F7");
        /// <summary>
        /// The Guid string constructor ignores letter case, so these lower-case strings parse the
        /// same way as the upper-case ones.
        /// </summary>
        public static readonly Guid EmailTemplateFilePasswordReset = new Guid("68068ab8-4b1a-4b02-85dd-e8dfeef0f731");
        public static readonly Guid EmailTemplateFileCertificateExpiring = new Guid("70d7c8f0-54d0-4064-aa43-fc3d699c86a6");
        public static readonly Guid EmailTemplateFileCertificateExpired = new Guid("40b029bc-66d6-4c01-aecc-348839bbeeb2");

        public static readonly Guid StandaloneAdminRoleId = new Guid("fbb286b8-1c90-4a4a-b839-631a41549b77");

        public static readonly Guid MessageAssessmentTypeId = new Guid("3036F821-9A58-A590-BB7A-22F60513AF22");

        /// <summary>
        /// Attribute type keys for message attributes, grouped in their own nested class.
        /// </summary>
        public class MessageAttributeTypeKey
        {
            public static readonly Guid MessageId = new Guid("92697EF6-E2DF-AA4B-8CCF-22F6051BADC7");
            public static readonly Guid Summary = new Guid("D76A2FC2-28C4-A3F5-B28C-22F6051EC987");
            public static readonly Guid CreationDate = new Guid("4E743551-ABB3-AF23-910A-22F6051D1BAE");
            public static readonly Guid Status = new Guid("3F8216CA-23B5-A110-9993-22F60524C2C4");
        }
    }
}
