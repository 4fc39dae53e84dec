namespace Silhouette.Connect.Infrastructure.Factories
{
    using Silhouette.Shared.Settings;

    /// <summary>
    /// Windsor typed factory for the organisation settings.
    /// </summary>
    public interface IOrganisationSettingsFactory
    {
        OrganisationSettings Resolve();
    }
}
