using System;
using System.Security.Claims;
using System.Web.Http.Filters;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Security.Authorization
{
    /// <summary>
    /// After a successful response, writes a "viewed patient" entry to the view log for the
    /// patient whose id is the action's "id" argument, attributed to the signed-in user.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class RecordPatientAccessInViewLogAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            if (actionExecutedContext.Response?.IsSuccessStatusCode != true)
            {
                return;
            }

            if (!actionExecutedContext.ActionContext.ActionArguments.TryGetValue("id", out object value) || !(value is Guid patientId))
            {
                return;
            }

            var user = (actionExecutedContext.ActionContext.RequestContext.Principal as ClaimsPrincipal).GetAuditLogUser();
            if (user != null)
            {
                ViewLog.Log(patientId, user);
            }
        }
    }
}
