namespace Silhouette.Connect.Infrastructure.Factories
{
    using Silhouette.Connect.UI.Views;

    /// <summary>
    /// Windsor typed factory for the login view.
    /// </summary>
    public interface ILoginViewFactory
    {
        LoginView Create();
    }
}
