namespace Silhouette.Connect.Services
{
    /// <summary>
    /// Builds the about and help page shown in the embedded browser.
    /// </summary>
    public interface IAboutAndHelpService
    {
        string GetHtml();
    }
}
