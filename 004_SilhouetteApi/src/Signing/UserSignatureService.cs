using System;
using System.Threading.Tasks;
using log4net;
using Silhouette.Api.Infrastructure;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Signing
{
    /// <summary>
    /// The signing user is the signed-in staff user, who must be a local (not external) user whose
    /// password the token service confirms.
    /// </summary>
    public class UserSignatureService : IUserSignatureService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UserSignatureService));

        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
        private readonly IStaffUserRepository staffUserRepository;
        private readonly ITokenServiceAdaptor tokenServiceAdaptor;

        public UserSignatureService(IClaimsPrincipalProvider claimsPrincipalProvider, IStaffUserRepository staffUserRepository, ITokenServiceAdaptor tokenServiceAdaptor)
        {
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
            this.staffUserRepository = staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));
            this.tokenServiceAdaptor = tokenServiceAdaptor ?? throw new ArgumentNullException(nameof(tokenServiceAdaptor));
        }

        public async Task<SigningUser> GetSigningUser(string password)
        {
            Guid? staffUserId = claimsPrincipalProvider.CurrentClaimsPrincipal.GetStaffUserId();
            StaffUser user = staffUserId.HasValue ? staffUserRepository.Get(staffUserId.Value) : null;
            if (user == null)
            {
                return new SigningUser(SigningUserResult.ErrorValidatingUser);
            }

            if (user.IsExternalUser)
            {
                return new SigningUser(SigningUserResult.ErrorExternalUserCannotSign);
            }

            try
            {
                bool valid = await tokenServiceAdaptor.ValidatePassword(user.Id, password);
                return valid
                    ? new SigningUser(SigningUserResult.Success, user)
                    : new SigningUser(SigningUserResult.InvalidPassword);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Warn("The token service refused the access token.", ex);
                return new SigningUser(SigningUserResult.ErrorValidatingPasswordInvalidApiToken);
            }
            catch (Exception ex)
            {
                Log.Error("Unable to validate the password with the token service.", ex);
                return new SigningUser(SigningUserResult.ErrorValidatingPassword);
            }
        }
    }
}
