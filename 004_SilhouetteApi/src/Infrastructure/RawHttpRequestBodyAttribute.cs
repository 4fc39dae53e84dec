/*
 * Attribute that, placed on an action parameter or a class, makes Web API bind that parameter
 * through RawHttpRequestBodyParameterBinding.
 */
using System;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace Silhouette.Api.Infrastructure
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class RawHttpRequestBodyAttribute : ParameterBindingAttribute
    {
        public override HttpParameterBinding GetBinding(HttpParameterDescriptor parameter)
        {
            // A null descriptor throws ArgumentException before any binding is created.
            if (parameter == null)
            {
                throw new ArgumentException("Invalid parameter");
            }

            return new RawHttpRequestBodyParameterBinding(parameter);
        }
    }
}
