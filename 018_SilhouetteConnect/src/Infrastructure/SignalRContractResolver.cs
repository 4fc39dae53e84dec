using System;
using System.Reflection;
using Microsoft.AspNet.SignalR.Infrastructure;
using Newtonsoft.Json.Serialization;

namespace Silhouette.Connect.Infrastructure
{
    /// <summary>
    /// Contract resolver using a different resolver for SignalR.
    /// </summary>
    /// <seealso cref="IContractResolver" />
    public class SignalRContractResolver : IContractResolver
    {
        /// <summary>
        /// Custom specific assembly signal r
        /// </summary>
        private readonly Assembly assembly;
        /// <summary>
        /// Default contract resolver camel case
        /// </summary>
        private readonly IContractResolver camelCaseContractResolver;

        /// <summary>
        /// Default contract resolver
        /// </summary>
        private readonly IContractResolver defaultContractSerializer;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SignalRContractResolver"/> class.
        /// </summary>
        public SignalRContractResolver()
        {
            // Two resolvers are held so each type can be routed to one of them.
            this.defaultContractSerializer = new DefaultContractResolver();
            this.camelCaseContractResolver = new CamelCasePropertyNamesContractResolver();
            // The assembly containing SignalR's Connection type marks SignalR's own protocol
            // types.
            this.assembly = typeof(Connection).Assembly;
        }

        /// <summary>
        /// Resolves the contract for a given type.
        /// </summary>
        /// <param name="type">The type to resolve a contract for.</param>
        /// <returns>
        /// Contract for a given type.
        /// </returns>
        public JsonContract ResolveContract(Type type)
        {
            // SignalR's own types keep their declared names, since clients read protocol fields by
            // those names.
            if (type.Assembly.Equals(this.assembly))
            {
                return this.defaultContractSerializer.ResolveContract(type);
            }
            // Everything else is camel-cased, so a property ProgressPercent is sent as
            // progressPercent.
            return this.camelCaseContractResolver.ResolveContract(type);
        }
    }
}
