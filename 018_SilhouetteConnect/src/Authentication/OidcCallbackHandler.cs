/*
 * Forwards a raw redirect from the system browser to the waiting login. The response is parsed,
 * its state value names the pipe that AuthenticationClient.LoginAsync listens on, and the whole
 * unparsed string is written to that pipe. Parsing and sending failures, and a response with no
 * state, are logged and swallowed rather than thrown.
 */
namespace Silhouette.Connect.Authentication
{
    using System;
    using IdentityModel.Client;
    using log4net;

    public static partial class OidcCallbackHandler
    {
        public static void ProcessCallback(string args)
        {
            try
            {
                Log.Info("Processing OIDC callback");
                var response = new AuthorizeResponse(args);

                if (!string.IsNullOrWhiteSpace(response.State))
                {
                    try
                    {
                        var callbackManager = new CallbackManager(response.State);
                        callbackManager.RunClient(args);
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Error sending OIDC callback to Connect", exception);
                    }
                }
                else
                {
                    Log.Error("No state in response.");
                }
            }
            catch (Exception exception)
            {
                Log.Error("Error parsing OIDC response", exception);
            }
        }
    }
}
