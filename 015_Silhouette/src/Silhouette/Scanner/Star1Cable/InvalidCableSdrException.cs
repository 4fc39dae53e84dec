/*
 * An exception type that adds only a message-taking constructor to Exception.
 */
namespace Silhouette.Scanner.Star1Cable
{
    using System;

    public sealed class InvalidCableSdrException : Exception
    {
        public InvalidCableSdrException(string message)
            : base(message)
        {
        }
    }
}
