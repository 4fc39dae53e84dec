/*
 * Builds the User model that welcome email templates are filled from. CreateDefaultModel returns a
 * model whose text fields are all empty, with no lookups. CreatePopulatedModel copies a staff
 * user's names, user name and email, and adds the central, help and connect download URLs. The
 * help URL comes from the configuration service when that call succeeds; otherwise a fixed default
 * is kept.
 */
using Silhouette.Api.Admin.Configuration;
using Silhouette.DataAccess.Domain;
using Silhouette.Email.Template.Models;
using SilhouetteOrganisation = Silhouette.Email.Template.Models.SilhouetteOrganisation;
using System;

namespace Silhouette.Api.Admin.EmailTemplate;
using User = Silhouette.Email.Template.Models.User;

public class WelcomeEmailModelFactory : IWelcomeEmailModelFactory
{
    private readonly IConfigurationService configurationService;

    public WelcomeEmailModelFactory(IConfigurationService configurationService)
    {
        this.configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
    }

    /// <summary>
    /// Every string is empty rather than null, including the nested organisation's three URLs.
    /// </summary>
    public User CreateDefaultModel()
    {
        var user = new User
        {
            FirstName = string.Empty,
            LastName = string.Empty,
            UserName = string.Empty,
            EmailAddress = string.Empty,
            Silhouette = new SilhouetteOrganisation
            {
                SilhouetteCentralUrl = string.Empty,
                SilhouetteHelpUrl = string.Empty,
                SilhouetteConnectDownloadUrl = string.Empty
            }
        };

        return user;
    }

    public User CreatePopulatedModel(StaffUser staffUser)
    {
        // A null staff user throws instead of producing a partial model.
        if (staffUser == null)
        {
            throw new ArgumentNullException(nameof(staffUser));
        }

        // The root URL also prefixes the connect download URL below, which appends the install
        // path by plain string concatenation.
        var silhouetteCentralUrl = EnvironmentVariable.RootUrl;

        var helpUrl = "https://support.example/manuals/silhouette/4.20.28.0";
        // A failed configuration lookup leaves the default help URL in place and is not reported
        // to the caller.
        var helpUrlResult = this.configurationService.GetHelpUrlConfiguration();
        if (helpUrlResult.Success)
        {
            helpUrl = HelpUrlConfigurationHelper.GetHelpUrl(helpUrlResult.Result);
        }

        // Null first name, last name and email become empty strings, but UserName is copied as is
        // and can stay null.
        var user = new User
        {
            FirstName = staffUser.FirstName ?? string.Empty,
            LastName = staffUser.LastName ?? string.Empty,
            UserName = staffUser.UserName,
            EmailAddress = staffUser.Email ?? string.Empty,
            Silhouette = new SilhouetteOrganisation
            {
                SilhouetteCentralUrl = silhouetteCentralUrl,
                SilhouetteHelpUrl = helpUrl,
                SilhouetteConnectDownloadUrl = silhouetteCentralUrl + Constants.SilhouetteConnectInstallUrl
            }
        };

        return user;
    }
}
