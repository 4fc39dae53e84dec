/*
 * Helpers that read values from an incoming HttpRequestMessage: query parameters, a header, a
 * cookie, or a GUID id taken from the query or the route. The single-value readers return null
 * instead of throwing when the value is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using log4net;

namespace Silhouette.Api
{
    public static class HttpRequestMessageExtensions 
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(HttpRequestMessageExtensions));

        public static Dictionary<string, string> GetQueryStrings(this HttpRequestMessage request)
        {
            // Keys ignore case. ToDictionary throws ArgumentException if a name appears twice,
            // including names that differ only in case.
            return request.GetQueryNameValuePairs()
                .ToDictionary(kv => kv.Key, kv => kv.Value, StringComparer.OrdinalIgnoreCase);
        }

        public static string GetQueryString(this HttpRequestMessage request, string key)
        {
            var queryStrings = request.GetQueryNameValuePairs();
            if (queryStrings == null)
                return null;

            // Takes the first case-insensitive match. A missing key yields a default pair with a
            // null Value, which returns null just as an empty value does.
            var match = queryStrings.FirstOrDefault(kv => string.Compare(kv.Key, key, StringComparison.OrdinalIgnoreCase) == 0);
            if (string.IsNullOrEmpty(match.Value))
                return null;

            return match.Value;
        }

        /// <summary>
        /// Extracts the member Id from a HttpRequestMessage - from query or route - whatever it can find it in
        /// </summary>
        public static Guid? GetId(this HttpRequestMessage request, string identifierParameterName = "id")
        {
            var strIdValue = String.Empty;

            // Here the key match is case-sensitive, and the query wins over route data.
            // SingleOrDefault throws InvalidOperationException if the name is repeated in the
            // query.
            if (request.GetQueryNameValuePairs().Any(pair => pair.Key == identifierParameterName))
            {
                strIdValue =
                    request.GetQueryNameValuePairs()
                        .SingleOrDefault(pair => pair.Key == identifierParameterName)
                        .Value;
            }
            else if (request.GetRouteData().Values.ContainsKey(identifierParameterName))
            {
                strIdValue = Convert.ToString(request.GetRouteData().Values[identifierParameterName]);
            }

            Guid userId;
            // Missing, unparseable and Guid.Empty values all give null, so callers get either a
            // usable id or nothing.
            if (string.IsNullOrEmpty(strIdValue) || !Guid.TryParse(strIdValue, out userId) || userId == Guid.Empty)
            {
                return null;
            }

            return userId;
        }

        public static string GetHeader(this HttpRequestMessage request, string key)
        {
            IEnumerable<string> keys = null;
            if (!request.Headers.TryGetValues(key, out keys))
                return null;

            // For a repeated header, only the first value is returned.
            return keys.First();
        }

        public static string GetCookie(this HttpRequestMessage request, string cookieName)
        {
            var cookie = request.Headers.GetCookies(cookieName).FirstOrDefault();
            if (cookie != null)
                return cookie[cookieName].Value;
            return default(string);
        }
    }
}
