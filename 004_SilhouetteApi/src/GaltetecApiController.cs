/*
 * Base Web API controller that turns IOperationResult outcomes into HTTP responses and builds file
 * download responses. Each GenerateActionResult overload handles Success itself and hands other
 * statuses to GetHttpActionResult. That method maps them to 304, 404, 500, 400, 403 or 409 and
 * logs a warning for validation, forbidden and conflict cases; any unlisted status throws. ETag
 * and max-age values flow into the OK and Not Modified results.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using Silhouette.Api.Http;
using Silhouette.Common.OperationHandling;
using log4net;

namespace Silhouette.Api
{
  public abstract class GaltetecApiController : ApiController
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(GaltetecApiController));

    protected IHttpActionResult GenerateActionResult<T>(IOperationResult<T> operation,
      TimeSpan? maxAge = null, string eTag = null)
    {
      // The operation's own ETag wins and the parameter is only a fallback, e.g. operation ETag
      // "a" with parameter "b" gives "a".
      eTag = operation.ETag ?? eTag;

      if (operation.Status == OperationStatus.Success)
      {
        // A success with a null result answers 204 with no ETag or cache headers; otherwise it
        // answers 200 with the result, ETag and max-age.
        return operation.Result == null
          ? StatusCode(HttpStatusCode.NoContent)
          : new OkContentResult<T>(operation.Result, this).WithETag(eTag).WithMaxAge(maxAge);
      }
      
      // The result is passed on as well, so a Conflict can send it as the response body.
      return GetHttpActionResult(operation, operation.Result, maxAge, eTag);
    }
    
    private static string GetErrorMessage(IOperationResult operationResult)
    {
      if (!string.IsNullOrEmpty(operationResult.Message))
      {
        return operationResult.Message;
      }

      // With no message, the first error's message is used; when neither exists, an empty string
      // is returned.
      var firstError = operationResult.Errors.FirstOrDefault();
      if (firstError != null)
      {
        return firstError.Message;
      }

      return string.Empty;
    }

    /// <summary>
    /// A successful operation is answered by the result the caller builds from its data; any
    /// other status is answered as in the overloads above.
    /// </summary>
    protected IHttpActionResult GenerateActionResult<T>(IOperationResult<T> operation,
      Func<T, IHttpActionResult> successResult)
    {
      if (operation.Status == OperationStatus.Success)
      {
        return successResult(operation.Result);
      }

      // The ETag here comes only from the operation, so a NotModified status without one makes
      // NotModified throw.
      return GetHttpActionResult(operation, operation.Result, null, operation.ETag);
    }

    protected IHttpActionResult GenerateActionResult(IOperationResult operation)
    {
      if (operation.Status == OperationStatus.Success)
      {
        return Ok();
      }

      // The type argument is object because this operation carries no result, so a Conflict
      // answers with the error body.
      return GetHttpActionResult<object>(operation);
    }

    /// <summary>
    /// The response message for a failed operation, for actions that return HttpResponseMessage;
    /// the status is chosen as in GenerateActionResult.
    /// </summary>
    protected HttpResponseMessage CreateHttpResponseMessage(IOperationResult operation)
    {
      // Runs the result synchronously with no cancellation and blocks until the response message
      // is built.
      return GetHttpActionResult<object>(operation)
        .ExecuteAsync(System.Threading.CancellationToken.None).GetAwaiter().GetResult();
    }

    private IHttpActionResult GetHttpActionResult<T>(IOperationResult operation, T result = default,
      TimeSpan? maxAge = default, string eTag = null)
    {
      switch (operation.Status)
      {
        case OperationStatus.Success:
          // Every caller must handle Success first, so reaching this case is a programming error.
          throw new InvalidOperationException("Success should have been handled before calling this method.");

        case OperationStatus.NotModified:
          return NotModified(eTag, maxAge);

        case OperationStatus.NotFound:
          return NotFound();

        case OperationStatus.ServerError:
          return InternalServerError();

        case OperationStatus.ValidationError:
          LogWarningIfEnabled(operation);
          return Content(HttpStatusCode.BadRequest, CreateErrorResult(operation));

        case OperationStatus.Forbidden:
          LogWarningIfEnabled(operation);
          // Returns 403 with no body; the message and errors reach only the log.
          return StatusCode(HttpStatusCode.Forbidden);

        case OperationStatus.Conflict:
          LogWarningIfEnabled(operation);
          // A non-null result is sent as the 409 body in place of the error details.
          return result != null
            ? Content(HttpStatusCode.Conflict, result)
            : Content(HttpStatusCode.Conflict, CreateErrorResult(operation));

        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    protected HttpResponseMessage GetResponseWithAttachment(Stream stream, string filename)
    {
      var response = GetResponseWithAttachment(new StreamContent(stream), filename);
      // Reading Length needs a seekable stream; a non-seekable one throws here.
      response.Content.Headers.ContentLength = stream.Length;
      return response;
    }

    protected HttpResponseMessage GetResponseWithInlineFile(Stream stream, string filename)
    {
      string extension = Path.GetExtension(filename);
      string mimeType = "application/octet-stream";

      // Only an exact, case-sensitive ".pdf" gets its own type, so ".PDF" stays
      // application/octet-stream.
      if (extension == ".pdf")
      {
        mimeType = "application/pdf";
      }

      // Unlike the attachment helper, this response uses 202 Accepted and is not created from the
      // current request.
      var result = new HttpResponseMessage(HttpStatusCode.Accepted)
      {
        Content = new StreamContent(stream)
      };

      result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("inline")
      {
        FileName = filename
      };
      
      result.Content.Headers.ContentType = new MediaTypeHeaderValue(mimeType);

      return result;
    }
    
    protected HttpResponseMessage GetResponseWithAttachment(HttpContent content, string filename)
    {
      string extension = Path.GetExtension(filename);
      string mimeType = "application/octet-stream";

      // The match is exact and case-sensitive; any other extension, or none, keeps
      // application/octet-stream.
      switch (extension)
      {
        case ".txt":
          mimeType = "text/plain";
          break;
        case ".csv":
          mimeType = "text/csv";
          break;
        case ".xml":
          mimeType = "application/xml";
          break;
      }

      // Creating the response from the request ties it to the current request; the content passed
      // in then replaces the body.
      var result = Request.CreateResponse(HttpStatusCode.OK);
      result.Content = content;
      result.Content.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
      result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
      {
        FileName = filename
      };
      return result;
    }

    protected void LogWarningIfEnabled(IOperationResult operation)
    {
      if (!Log.IsWarnEnabled || operation == null)
      {
        return;
      }

      // Errors are flattened into "Field: Message" pairs joined by " | ", e.g. two errors give
      // "Name: required | Age: too low".
      var errors = operation.Errors != null
        ? string.Join(" | ", operation.Errors.Select(x => x.Field + ": " + x.Message))
        : string.Empty;

      Log.WarnFormat("{0} for request '{1}'. Message: '{2}', Error(s): '{3}'",
        GetLogHeader(operation.Status), Request.RequestUri, operation.Message, errors);
    }

    /// <summary>
    /// Supplies the leading label of the log line; any status other than these three falls back to
    /// "Warning".
    /// </summary>
    private static string GetLogHeader(OperationStatus operationStatus)
    {
      switch (operationStatus)
      {
        case OperationStatus.Conflict:
          return "Conflict";

        case OperationStatus.ValidationError:
          return "Validation error";

        case OperationStatus.Forbidden:
          return "Forbidden";

        default:
          return "Warning";
      }
    }

    protected IHttpActionResult NotModified(string eTag, TimeSpan? maxAge = null)
    {
      // A Not Modified response must carry an ETag, so a null value is rejected.
      if (eTag == null)
      {
        throw new ArgumentNullException(nameof(eTag));
      }

      return new NotModifiedResult(this).WithETag(eTag).WithMaxAge(maxAge);
    }

    private static ErrorResult CreateErrorResult(IOperationResult result)
    {
      return new ErrorResult { Message = result.Message, Errors = result.Errors };
    }
  }
}
