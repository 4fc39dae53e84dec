/*
 * Renders a Razor template against a model object and checks the resulting HTML. Parse compiles
 * and runs the template with a new RazorEngine service, then parses the output with
 * HtmlAgilityPack. It reports either the valid HTML or an error message in a
 * TemplateParseResponse, so template errors come back as data instead of being thrown.
 * GetTemplateString turns stored template bytes into the text that Parse expects.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using HtmlAgilityPack;
using log4net;
using RazorEngine;
using RazorEngine.Templating;
using Silhouette.Email.Template.Models;

namespace Silhouette.Email.Template
{
    /// <inheritdoc />
    public class TemplateService : ITemplateService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TemplateService));

        /// <inheritdoc />
        public TemplateParseResponse Parse(string template, object model)
        {
            if (string.IsNullOrEmpty(template))
            {
                // Blank template or null model throw before the try block, so only problems in the
                // template itself are turned into a ParseError.
                throw new ArgumentNullException(nameof(template));
            }

            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            var response = new TemplateParseResponse();

            try
            {
                string parsedHtml;
                using (var service = RazorEngineService.Create())
                {
                    // The model's runtime type is passed as the model type, so the template sees
                    // the concrete class's members. Each call builds and disposes its own service,
                    // so no compiled template is kept between calls.
                    parsedHtml = service.RunCompile(template, string.Empty, model.GetType(), model);
                }

                if (IsHtmlValid(parsedHtml, out var parseError))
                {
                    response.IsValid = true;
                    response.ParsedHtml = parsedHtml;
                }
                else
                {
                    response.IsValid = false;
                    response.ParseError = parseError;
                }

                return response;
            }
            catch (Exception ex)
            {
                // Compile and render errors end up here. Only the exception message reaches the
                // caller, while the full exception goes to the debug log.
                Log.Debug("Razor Template Error", ex);
                response.IsValid = false;
                response.ParseError = ex.Message;
                return response;
            }
        }

        /// <inheritdoc />
        public string GetTemplateString(byte[] template)
        {
            // StreamReader decodes the bytes as UTF-8 unless a byte order mark names another
            // encoding.
            using (var memoryStream = new MemoryStream(template))
            using (var reader = new StreamReader(memoryStream))
            {
                return reader.ReadToEnd();
            }
        }

        private static bool IsHtmlValid(string html, out string errorMessage)
        {
            errorMessage = string.Empty;

            // Empty or whitespace output counts as valid, with an empty error message.
            if (string.IsNullOrWhiteSpace(html))
            {
                return true;
            }

            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(html);

            if (!htmlDoc.ParseErrors.Any())
            {
                return true;
            }

            // Each parse error reason goes on its own line of the returned message.
            var sb = new StringBuilder();
            foreach (var error in htmlDoc.ParseErrors)
            {
                sb.AppendLine(error.Reason);
            }

            errorMessage = sb.ToString();
            return false;
        }
    }
}
