/*
 * Creates a new SignalRConnection on each call, so every session id and scanner gets its own hub
 * connection.
 */
using System;
using Silhouette.Scanner.uEye;

namespace Galtetec.Scanner
{
    public sealed class SignalRConnectionFactory : ISignalRConnectionFactory
    {
        public ISignalRConnection Create(Uri silhouetteCentralUri, string sessionId, ISilhouetteScanner scanner)
        {
            return new SignalRConnection(silhouetteCentralUri, sessionId, scanner);
        }
    }
}
