/*
 * Attaches a cookie-managing inspector to a WCF client endpoint so that replies pass through it.
 * Only the client side does any work; the binding, dispatch and validation hooks do nothing.
 */
namespace Silhouette.Common.WebClientExtensions
{
    using System;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;

    /// <summary>
    /// Behaviour used to allow cookie usage over WCF
    /// </summary>
    public class CookieManagerBehaviour : IEndpointBehavior
    {
        private readonly CookieManagerInspector inspector;

        public CookieManagerBehaviour(CookieManagerInspector inspector)
        {
            if (inspector == null)
            {
                throw new ArgumentNullException("inspector");
            }

            this.inspector = inspector;
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // The same inspector instance is added, so every endpoint configured with this
            // behaviour shares its captured cookies.
            clientRuntime.MessageInspectors.Add(this.inspector);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
