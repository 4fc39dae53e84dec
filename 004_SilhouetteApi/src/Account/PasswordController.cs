/*
 * Handles password changes and password-option lookup for staff users. Put loads the staff user
 * named in the request and opens a UserHistoryContext with that user's id and the caller's staff
 * user id. It checks the existing password unless ActiveAccountExpired is set, and rejects a new
 * password that matches any stored history entry. It then resets credentials with the token
 * service before updating the local password through the repository. If the token service reset is
 * not ok, its result is returned and the local password is left as it was. GetOptions forwards the
 * token service's password options.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.Web.Http;
using Newtonsoft.Json.Linq;
using Silhouette.Api.Authorization;
using Silhouette.Api.Infrastructure;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;
using Exception = System.Exception;

namespace Silhouette.Api.Account
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/password")]
    public class PasswordController : GaltetecApiController
    {
        private readonly IAuthorizationService authorizationService;
        private readonly IStaffUserRepository staffUserRepository;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
        private readonly ITokenServiceAdaptor tokenServiceAdaptor;

        public PasswordController(
            IAuthorizationService authorizationService,
            IStaffUserRepository staffUserRepository,
            IClaimsPrincipalProvider claimsPrincipalProvider,
            ITokenServiceAdaptor tokenServiceAdaptor)
        {
            this.authorizationService =
                authorizationService ?? throw new ArgumentNullException(nameof(authorizationService));
            this.staffUserRepository =
                staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));
            this.claimsPrincipalProvider =
                claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
            this.tokenServiceAdaptor =
                tokenServiceAdaptor ?? throw new ArgumentNullException(nameof(tokenServiceAdaptor));
        }

        [HttpPut, Route("")]
        public async Task<IHttpActionResult> Put(PasswordDto password)
        {
            try
            {
                StaffUser staffUser = await staffUserRepository.GetForDtoAsync(password.UserId);

                // The using declaration keeps the context open until Put returns, so the token
                // reset and the repository update both run inside it.
                using var _ = new UserHistoryContext(
                    staffUser.Id,
                    claimsPrincipalProvider.CurrentClaimsPrincipal.GetStaffUserId().Value);

                // With an expired account the old password is not asked for. Otherwise the trimmed
                // ExistingPassword must match the current stored password, or the request fails
                // before any history or reset work.
                if (!staffUser.ActiveAccountExpired && !ValidateExistingPassword(staffUser, password.ExistingPassword))
                {
                    return BadRequest("The existing password is incorrect.");
                }

                // Verify if the password is in history
                foreach (var hp in staffUser.StaffUserPasswordHistoryList)
                {
                    // The trimmed new password is compared with each history entry in turn. The
                    // first match returns BadRequest, and nothing has been written at that point.
                    if (Silhouette.DataAccess.Security.CheckPassword(password.NewPassword.Trim(), hp.Password))
                    {
                        return BadRequest("Cannot re-use one of your most recent 5 passwords.");
                    }
                }

                // The token service is updated first, and the repository update follows only if it
                // succeeded. The `!` and `.Value` assume the user has a PortalCredentialsId.
                var resetResult = await tokenServiceAdaptor.ResetCredentials(
                    staffUser.PortalCredentialsId!.Value,
                    password.NewPassword);

                if (resetResult.IsNotOk)
                {
                    return GenerateActionResult(resetResult);
                }

                // Reached only after the token service reports success, which keeps both stores
                // changed together on this path.
                await staffUserRepository.UpdatePasswordAsync(password.UserId, password.NewPassword);

                return Ok();
            }
            catch (Exception ex)
            {
                // Any exception thrown in the steps above becomes a 500 response carrying that
                // exception.
                return InternalServerError(ex);
            }
        }

        [HttpGet, Route("options")]
        public async Task<IHttpActionResult> GetOptions()
        {
            PasswordOptions data;
            try
            {
                data = await tokenServiceAdaptor.GetPasswordOptions();
            }
            catch (Exception ex)
            {
                // A failure to fetch options is reported as BadData, with the exception message
                // under the key options, not as a 500.
                var err = OperationResult.Error(OperationStatus.BadData,
                    new OperationError("options", ex.Message));
                return GenerateActionResult(err);
            }

            return Ok(data);
        }

        /// <summary>
        /// Validate the existing password.
        /// </summary>
        private static bool ValidateExistingPassword(StaffUser staffUser, string existingPassword)
        {
            // ExistingPassword must be non-null here, since Trim is called on it. A null value
            // throws, and Put turns that into a 500. The stored side is null when the user has no
            // current password record.
            return Silhouette.DataAccess.Security.CheckPassword(
                existingPassword.Trim(),
                staffUser.CurrentStaffUserPassword?.Password);
        }
    }
}
