// Stand-in for Microsoft.AspNet.WebApi.Versioning (package not served): answers a versioning error
// with its status code and a body {"Error":{"Code":...,"Message":...,"InnerError":{"Message":...}}}.
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Microsoft.Web.Http.Versioning
{
    public class DefaultErrorResponseProvider : IErrorResponseProvider
    {
        public virtual HttpResponseMessage CreateResponse(ErrorResponseContext context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            return context.Request.CreateResponse(context.StatusCode, CreateErrorContent(context));
        }

        protected virtual object CreateErrorContent(ErrorResponseContext context)
        {
            var error = new Dictionary<string, object>
            {
                ["Code"] = context.ErrorCode,
                ["Message"] = context.Message,
            };
            if (!string.IsNullOrEmpty(context.MessageDetail))
            {
                error["InnerError"] = new Dictionary<string, object> { ["Message"] = context.MessageDetail };
            }
            return new Dictionary<string, object> { ["Error"] = error };
        }
    }
}
