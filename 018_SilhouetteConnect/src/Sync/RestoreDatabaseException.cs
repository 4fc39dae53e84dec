/*
 * Signals a failed database restore. HasDatabase tells the synchroniser whether the current
 * database survived, and is appended to Message.
 */
using JetBrains.Annotations;

namespace Silhouette.Connect.Sync
{
    [PublicAPI]
    public class RestoreDatabaseException : System.Exception
    {
        public bool HasDatabase { get; }

        public RestoreDatabaseException(bool hasDatabase)
        {
            HasDatabase = hasDatabase;
        }

        public override string Message => base.Message + $", HasDatabase={HasDatabase}";
    }
}
