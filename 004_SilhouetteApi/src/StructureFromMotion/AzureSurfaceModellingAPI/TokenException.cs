/*
 * Wraps any failure while obtaining the service token, putting the inner message after a fixed
 * prefix.
 */
using System;

namespace Silhouette.Api.StructureFromMotion.AzureSurfaceModellingAPI
{
    public class TokenException : Exception
    {
        public TokenException(Exception innerException)
            : base($"Error getting token to call SFM API: {innerException.Message}", innerException)
        {
        }
    }
}
