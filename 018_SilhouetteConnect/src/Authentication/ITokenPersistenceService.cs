namespace Silhouette.Connect.Authentication
{
    /// <summary>
    /// Keeps the tokens of the last online login between runs.
    /// </summary>
    public interface ITokenPersistenceService
    {
        void PersistTokens(PersistedTokens tokens);

        /// <summary>
        /// Returns null when nothing is stored.
        /// </summary>
        PersistedTokens ReadPersistedTokens();

        void ClearPersistedTokens();
    }
}
