/*
 * Builds HTTP header values for ETags and Cache-Control, checking the inputs and wrapping entity
 * tags in quote characters.
 */
using System;
using System.Net.Http.Headers;

namespace Silhouette.Api.Http
{
    public static class HeaderFactory
    {
        /// <summary>
        /// 3.15360E+7 seconds is 31,536,000 seconds, which is 365 days, the largest max-age
        /// accepted.
        /// </summary>
        public static readonly TimeSpan MaxMaxAge = TimeSpan.FromSeconds(3.15360E+7);

        public static EntityTagHeaderValue CreateETagHeader(string? eTag, bool weak = false)
        {
            // Empty strings are rejected too, still as ArgumentNullException.
            if (string.IsNullOrEmpty(eTag)) throw new ArgumentNullException(nameof(eTag));
            return new EntityTagHeaderValue(CreateQuotedString(eTag), weak);
        }

        public static CacheControlHeaderValue CreateNoCacheCacheControlHeader()
        {
            return new CacheControlHeaderValue{NoCache = true};
        }

        public static CacheControlHeaderValue CreateMaxAgeCacheControlHeader(TimeSpan maxAge)
        {
            if (maxAge.TotalSeconds < 0) throw new ArgumentOutOfRangeException("maxAge", "Max age cannot be less than 0");
            // Both bounds are inclusive, so zero and exactly 365 days are allowed.
            if (maxAge > MaxMaxAge) throw new ArgumentOutOfRangeException("maxAge", $"Max age cannot be greater than {MaxMaxAge}");

            return new CacheControlHeaderValue{ MaxAge = maxAge };
        }

        public static string? CreateQuotedString(string? input)
        {
            if (input == null) throw new ArgumentNullException(nameof(input));
            // For example, abc becomes abc with a quote character added at each end, and quotes
            // already in the input are left as they are.
            return "\"" + input + "\"";
        }
    }
}
