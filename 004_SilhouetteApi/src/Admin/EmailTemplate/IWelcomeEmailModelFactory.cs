/*
 * Builds welcome email user models, either with default values or filled in from a staff user.
 */
using Silhouette.DataAccess.Domain;
using Silhouette.Email.Template.Models;

namespace Silhouette.Api.Admin.EmailTemplate;

public interface IWelcomeEmailModelFactory
{
    Silhouette.Email.Template.Models.User CreateDefaultModel();
    Silhouette.Email.Template.Models.User CreatePopulatedModel(StaffUser user);
}
