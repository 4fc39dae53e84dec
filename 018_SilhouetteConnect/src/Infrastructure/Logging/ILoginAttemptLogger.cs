namespace Silhouette.Connect.Infrastructure.Logging
{
    /// <summary>
    /// Records login attempts in the database, holding them back while the database is not ready.
    /// </summary>
    public interface ILoginAttemptLogger
    {
        void LogAttempt(LoginAttemptLogParameters parameters);

        /// <summary>
        /// Writes the attempts held back while the database was not ready.
        /// </summary>
        void CatchUp();
    }
}
