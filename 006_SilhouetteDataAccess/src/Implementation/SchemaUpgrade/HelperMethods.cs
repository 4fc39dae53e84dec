/*
 * Static helpers for schema upgrades: a GUID built from a string key by GuidDeterministic.Create,
 * conversion of a local time to UTC, and reading values from an organisation settings XmlDocument
 * by XPath.
 */
using System;
using System.Security.Cryptography;
using System.Xml;
using log4net;
using Silhouette.Common.Util;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
    public static class HelperMethods
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(HelperMethods));

        public static Guid GeneratePseudoGuid(string key)
        {
            return GuidDeterministic.Create(key);
        }

        /// <summary>
        /// TimeZoneInfo.ConvertTimeToUtc throws ArgumentException when localDate's Kind doesn't
        /// match the zone (e.g. Kind Local with a non-local zone) or when the time falls in a gap
        /// skipped by a daylight-saving change.
        /// </summary>
        public static DateTime ConvertDateToUtc(DateTime localDate, TimeZoneInfo localTimezoneInfo)
        {
            if (localTimezoneInfo == null)
            {
                throw new ArgumentNullException(@"localTimezoneInfo");
            }

            var newUtcTime = TimeZoneInfo.ConvertTimeToUtc(localDate, localTimezoneInfo);
            return newUtcTime;
        }


        public static TimeZoneInfo GetTimeZoneInfoFromOrgSettingsXml(XmlDocument orgSettings)
        {
            // A null document gives null, but a document without the element throws.
            if (orgSettings == null) return null;

            // The "//" path matches the first DefaultTimeZoneId element at any depth.
            var myNode = orgSettings.SelectSingleNode("//DefaultTimeZoneId");
            var ixId = myNode?.InnerText;

            if (ixId == null)
            {
                throw new ApplicationException("DefaultTimeZoneId not present in OrganisationSettings file");
            }

            // An id unknown to the system throws TimeZoneNotFoundException.
            return TimeZoneInfo.FindSystemTimeZoneById(ixId);

        }

        /// <summary>
        /// xmlNode is an XPath expression; the result is the InnerText of the first match, or null
        /// for a null document, an empty path or no match.
        /// </summary>
        public static string GetValueFromOrgSettingsXml(XmlDocument orgSettings, string xmlNode)
        {
            if (orgSettings == null || String.IsNullOrEmpty(xmlNode)) return null;

            var myNode = orgSettings.SelectSingleNode(xmlNode);
            var ixValue = myNode?.InnerText;

            return ixValue;

        }
    }
}
