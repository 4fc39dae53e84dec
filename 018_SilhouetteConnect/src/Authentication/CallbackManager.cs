namespace Silhouette.Connect.Authentication
{
    using System;
    using System.IO;
    using System.IO.Pipes;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Server-client pair to share a single result back from a system browser via an OS-level named pipe.
    /// </summary>
    public class CallbackManager
    {
        private readonly string name;

        /// <summary>
        /// Initializes an instance of the callback manager.
        /// </summary>
        /// <param name="name">The name.</param>
        public CallbackManager(string name)
        {
            this.name = name ?? throw new ArgumentNullException(nameof(name));
        }

        /// <summary>
        /// Runs the client - this makes the call back to IdentityModel.OidcClient.
        /// </summary>
        /// <param name="args">The result from system browser. This will either be the result, or an error.</param>
        public void RunClient(string args)
        {
            using (var client = new NamedPipeClientStream(".", this.name, PipeDirection.Out))
            {
                // Waits up to 1000 ms for the server end. If no server is listening, the connect
                // fails with an exception.
                client.Connect(1000);
                using (var sw = new StreamWriter(client)
                {
                    AutoFlush = true,
                })
                {
                    // Disposing the writer and the client closes the pipe. That is what completes
                    // the server's ReadToEndAsync.
                    sw.Write(args);
                }
            }
        }

        /// <summary>
        /// Runs the server - this listens on the named pipe for a single response from the system browser.
        /// </summary>
        /// <param name="token">The cancellation token.</param>
        /// <returns>The result from the system browser.</returns>
        public async Task<string> RunServer(CancellationToken token)
        {
            PipeSecurity pipeSecurity = null;
            // At most one server instance per name. The asynchronous option lets
            // WaitForConnectionAsync honour cancellation.
            using (var server = new NamedPipeServerStream(this.name, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, pipeSecurity))
            {
                await server.WaitForConnectionAsync(token).ConfigureAwait(false);

                // Returns everything one client writes before it closes the pipe.
                using (var sr = new StreamReader(server))
                {
                    return await sr.ReadToEndAsync();
                }
            }
        }
    }
}
