/*
 * Web API parameter binding that hands the unparsed request body to the action. GET requests get
 * null, string parameters get the body text and byte[] parameters get its bytes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Metadata;

namespace Silhouette.Api.Infrastructure
{
	public class RawHttpRequestBodyParameterBinding : HttpParameterBinding
	{
		public RawHttpRequestBodyParameterBinding(HttpParameterDescriptor descriptor)
			: base(descriptor)
		{
		}

		public override Task ExecuteBindingAsync(ModelMetadataProvider metadataProvider, HttpActionContext actionContext, CancellationToken cancellationToken)
		{
			if (actionContext.Request.Method == System.Net.Http.HttpMethod.Get)
			{
				// GET requests have no content.
				SetValue(actionContext, null);

				// Returns an already completed task, since nothing needs to be read.
				var noBodyTask = new TaskCompletionSource<object>();
				noBodyTask.SetResult(null);
				return noBodyTask.Task;
			}

			if (Descriptor.ParameterType == typeof(string))
			{
				// The continuation stores the read result as the parameter value, so the returned
				// task finishes only after the value is set.
				return actionContext.Request.Content.ReadAsStringAsync().ContinueWith(task => SetValue(actionContext, task.Result));
			}
			else if (Descriptor.ParameterType == typeof(byte[]))
			{
				return actionContext.Request.Content.ReadAsByteArrayAsync().ContinueWith(task => SetValue(actionContext, task.Result));
			}

			// Any other parameter type throws here synchronously instead of returning a faulted
			// task.
			throw new InvalidOperationException("Only string and byte[] are supported for [RawHttpRequestBody] parameters");
		}

		/// <summary>
		/// Tells Web API that this binding consumes the body, which Web API permits for only one
		/// parameter per action.
		/// </summary>
		public override bool WillReadBody
		{
			get { return true; }
		}
	}
}
