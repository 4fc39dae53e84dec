using System;

namespace Galtetec.Scanner
{
    public interface ISignalRConnectionFactory
    {
        /// <summary>
        /// Makes a connection bound to one scanner, one session id and one SilhouetteCentral
        /// address.
        /// </summary>
        ISignalRConnection Create(Uri silhouetteCentralUri, string sessionId, ISilhouetteScanner scanner);
    }
}
