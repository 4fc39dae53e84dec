/*
 * Web API action filter that runs after an action in Connect mode. After a successful response it
 * deletes the clinical export named by the action's Guid id argument. It logs a warning when
 * deletion fails and an error when no Guid id is present.
 */
using System;
using System.Web.Http.Filters;
using log4net;

namespace Silhouette.Api.ClinicalExport
{
    public class ClinicalExportDeleteFileAttribute : ActionFilterAttribute
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ClinicalExportDeleteFileAttribute));

        /// <summary>
        /// Defaults to ApiSettings.IsConnect when the attribute is created; when false the filter
        /// does nothing.
        /// </summary>
        public bool IsConnect { get; set; } = ApiSettings.IsConnect;

        /// <summary>
        /// Static and invoked on every qualifying request, so it must be assigned before any
        /// decorated action runs.
        /// </summary>
        public static Func<IClinicalExportService> GetClinicalExportService { get; set; }

        public override void OnActionExecuted(HttpActionExecutedContext context)
        {
            if (!this.IsConnect)
            {
                return;
            }

            if (!context.Response.IsSuccessStatusCode)
            {
                return;
            }

            if (context.ActionContext.ActionArguments.TryGetValue("id", out var idObject) &&
                idObject is Guid id)
            {
                var result = GetClinicalExportService().DeleteExportedData(id);

                if (!result.Success)
                {
                    Log.Warn($"Unable to delete clinical export {id} after the exported data had been downloaded. {result.GetErrorMessageForException()}");
                }
            }
            else
            {
                Log.Error($"Unable to extract the id from route '{context.Request.RequestUri}' so cannot delete the clinical export file.");
            }

            // The early returns above skip this base call.
            base.OnActionExecuted(context);
        }
    }
}
