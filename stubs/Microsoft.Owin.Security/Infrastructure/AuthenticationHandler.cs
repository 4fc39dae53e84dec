// Stand-in for Microsoft.Owin.Security (package not served): the per-request part of an
// authentication middleware. In Active mode the identity of the ticket that AuthenticateCoreAsync
// returns becomes the request's user (server.User), ahead of identities already signed in.
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Microsoft.Owin.Security.Infrastructure
{
    public abstract class AuthenticationHandler
    {
        private Task<AuthenticationTicket> authenticate;

        protected IOwinContext Context { get; private set; }

        protected IOwinRequest Request => Context.Request;

        protected IOwinResponse Response => Context.Response;

        internal AuthenticationOptions BaseOptions { get; private set; }

        internal async Task BaseInitialize(AuthenticationOptions options, IOwinContext context)
        {
            BaseOptions = options;
            Context = context;
            if (options.AuthenticationMode == AuthenticationMode.Active)
            {
                var ticket = await AuthenticateAsync();
                if (ticket?.Identity != null)
                {
                    AddUserIdentity(ticket.Identity);
                }
            }
        }

        /// <summary>Authenticates once per request; later calls give the same ticket.</summary>
        public Task<AuthenticationTicket> AuthenticateAsync()
        {
            return authenticate ?? (authenticate = AuthenticateCoreAsync());
        }

        protected abstract Task<AuthenticationTicket> AuthenticateCoreAsync();

        /// <summary>True when the handler answered the request itself and the pipeline stops here.</summary>
        public virtual Task<bool> InvokeAsync()
        {
            return Task.FromResult(false);
        }

        internal Task TeardownAsync()
        {
            return ApplyResponseCoreAsync();
        }

        /// <summary>Lets a handler add to the response (sign-in grants, challenges) once the pipeline has run.</summary>
        protected virtual Task ApplyResponseCoreAsync()
        {
            return Task.FromResult(0);
        }

        private void AddUserIdentity(ClaimsIdentity identity)
        {
            var principal = new ClaimsPrincipal(identity);
            if (Request.User is ClaimsPrincipal existing)
            {
                principal.AddIdentities(existing.Identities.Where(i => i.IsAuthenticated));
            }
            Request.User = principal;
        }
    }

    public abstract class AuthenticationHandler<TOptions> : AuthenticationHandler where TOptions : AuthenticationOptions
    {
        protected TOptions Options { get; private set; }

        internal Task Initialize(TOptions options, IOwinContext context)
        {
            Options = options ?? throw new ArgumentNullException(nameof(options));
            return BaseInitialize(options, context);
        }
    }
}
