/*
 * A versioned account API controller that takes a mapper, a user service and a claims principal
 * provider through its constructor and keeps them in read-only fields. It declares no action
 * methods of its own.
 */
using System;
using System.Web.Http;
using AutoMapper;
using Microsoft.Web.Http;
using Silhouette.Api.Admin.User;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Account
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/account")]
    public class AccountController : GaltetecApiController
    {
        private readonly IMapper mapper;
        private readonly IUserService userService;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;

        public AccountController(
            IMapper mapper,
            IUserService userService,
            IClaimsPrincipalProvider claimsPrincipalProvider)
        {
            // Each dependency is null-checked as the controller is built. A missing registration
            // therefore fails at construction rather than on first use.
            this.userService =
                userService ?? throw new ArgumentNullException(nameof(userService));
            this.claimsPrincipalProvider =
                claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }
    }
}
