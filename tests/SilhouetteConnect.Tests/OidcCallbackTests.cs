using System;
using System.Threading;
using System.Threading.Tasks;
using Silhouette.Connect.Authentication;
using Xunit;

namespace Silhouette.Connect.Tests
{
    /// <summary>
    /// The browser's redirect starts a second process with the redirect address as its one argument; that process
    /// hands the address to the waiting login over the named pipe named by the address's state, and exits.
    /// </summary>
    public class OidcCallbackTests
    {
        [Fact]
        public async Task Callback_argument_is_handed_to_the_login_waiting_on_the_pipe_named_by_its_state()
        {
            var state = "state" + Guid.NewGuid().ToString("N");
            var callback = $"silhouetteconnect://oauthredirect?code=abc123&state={state}&scope=openid";

            // What AuthenticationClient.LoginAsync waits on while the system browser is open.
            using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20)))
            {
                Task<string> waitingLogin = new CallbackManager(state).RunServer(timeout.Token);

                OidcCallbackHandler.ProcessCallback(callback);

                Assert.Equal(callback, await waitingLogin);
            }
        }

        [Fact]
        public void Callback_without_state_or_without_a_waiting_login_is_dropped_without_throwing()
        {
            // No state: nothing names a pipe, so nothing is sent.
            OidcCallbackHandler.ProcessCallback("silhouetteconnect://oauthredirect?code=abc123");

            // A state whose login is no longer waiting: connecting times out and is logged.
            OidcCallbackHandler.ProcessCallback("silhouetteconnect://oauthredirect?code=abc123&state=nobody" + Guid.NewGuid().ToString("N"));

            // Not an address at all.
            OidcCallbackHandler.ProcessCallback("--not-a-url");
        }
    }
}
