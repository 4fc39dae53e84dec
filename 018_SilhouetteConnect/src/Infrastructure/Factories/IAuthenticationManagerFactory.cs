namespace Silhouette.Connect.Infrastructure.Factories
{
    using Silhouette.Connect.Authentication;

    /// <summary>
    /// Windsor typed factory for the authentication manager that the handler selector picks.
    /// </summary>
    public interface IAuthenticationManagerFactory
    {
        IAuthenticationManager Create();
    }
}
