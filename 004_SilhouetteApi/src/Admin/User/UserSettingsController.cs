/*
 * Web API controller, versioned 4.0 and routed under the user-settings prefix, built on
 * GaltetecApiController. It holds a user settings service and a claims principal provider, both
 * injected through its constructor.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using Microsoft.Web.Http;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Admin.User
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/user-settings")]
    public class UserSettingsController : GaltetecApiController
    {
        private readonly IUserSettingsService configurationService;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;

        public UserSettingsController(IUserSettingsService configurationService
            , IClaimsPrincipalProvider claimsPrincipalProvider)
        {
            // A null dependency fails at construction with ArgumentNullException, so members can
            // use both fields without checking them again.
            this.configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
        }
    }
}
