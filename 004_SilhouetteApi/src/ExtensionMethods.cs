/*
 * Helpers used across the API layer: finding a right by enum name, converting JSON tokens without
 * throwing, flattening an operation result into an error string, chunking lists, mapping operation
 * statuses to HTTP codes, and checking user-supplied HTML against a small allow-list. The HTML
 * check loads the string with HtmlAgilityPack and walks the parsed tree recursively through
 * CheckNode. It returns the first rule broken as a (false, message) pair. The other helpers do not
 * depend on each other, and the class keeps no state apart from the read-only tag list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Api.Security;
using Silhouette.Common.OperationHandling;
using HtmlAgilityPack;

namespace Silhouette.Api
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Element names that CheckNode accepts, compared without regard to case. Any element
        /// outside this list fails validation, while text and comment nodes are not checked against
        /// it.
        /// </summary>
        private static readonly List<string> InformationNotesValidHtmlTags = new()
            { "label", "p", "br", "div", "b", "u", "i", "img", "ul", "ol", "li", "sub", "sup" };

        /// <summary>
        /// Matches the right whose Name equals the enum member's name, ignoring case, so
        /// OrganizationRights.UpdateAnatomy finds a right named "updateanatomy". Returns null for a
        /// null list or when nothing matches, and the first match wins when there are duplicates.
        /// </summary>
        public static RightDto GetRight(this List<RightDto> rights, Enum value)
        {
            if (rights == null)
            {
                return null;
            }

            return rights.FirstOrDefault(right => string.Equals(right.Name, value.ToString(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Any exception from the Newtonsoft conversion is swallowed, and the method then returns
        /// false with outValue set to default(T). Callers therefore cannot tell a wrong target type
        /// apart from other failures.
        /// </summary>
        public static bool TryGetValue<T>(this IEnumerable<JToken> value, out T outValue)
        {
            try
            {
                outValue = value.Value<T>();
                return true;
            }
            catch (Exception)
            {
                outValue = default(T);
                return false;
            }
        }

        /// <summary>
        /// Starts with the result's Message on its own line when it has text, then appends one
        /// formatted entry per error, using "Unknown" or "None" for missing parts. Returns an empty
        /// string when there is neither a message nor any errors.
        /// </summary>
        public static string GetErrorMessageForException(this IOperationResult operationResult)
        {
            var messageStringBuilder = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(operationResult.Message))
            {
                messageStringBuilder.AppendLine(operationResult.Message);
            }

            if (operationResult.Errors != null && operationResult.Errors.Any())
            {
                foreach (var error in operationResult.Errors)
                {
                    messageStringBuilder.AppendFormat("Field: {0}  Message: {1}  Data: {2}",
                        error.Field ?? "Unknown",
                        error.Message ?? "None",
                        error.Data ?? "None");
                }
            }

            return messageStringBuilder.ToString();
        }

        //https://stackoverflow.com/a/41118018
        public static List<List<T>> SplitList<T>(this List<T> source, int chunkSize)
        {
            if (source == null)
            {
                return null;
            }

            // Groups items by index / chunkSize while keeping their order. Five items with
            // chunkSize 2 give group keys 0,0,1,1,2 and the lists [a,b], [c,d], [e]. An empty
            // source gives an empty result, and a chunkSize of 0 makes the division throw
            // DivideByZeroException when ToList runs.
            return source.Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / chunkSize)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }

        /// <summary>
        /// Translates an operation status into the HTTP code a controller returns. Any status
        /// without a case here throws ArgumentOutOfRangeException.
        /// </summary>
        public static HttpStatusCode GetStatusCode(this OperationStatus operationStatus)
        {
            switch (operationStatus)
            {
                case OperationStatus.Ok:
                    return HttpStatusCode.OK;

                case OperationStatus.NotFound:
                    return HttpStatusCode.NotFound;

                case OperationStatus.ValidationError:
                    return HttpStatusCode.BadRequest;

                case OperationStatus.Error:
                    return HttpStatusCode.InternalServerError;

                case OperationStatus.Conflict:
                    return HttpStatusCode.Conflict;

                case OperationStatus.Forbidden:
                    return HttpStatusCode.Forbidden;

                case OperationStatus.NotModified:
                    return HttpStatusCode.NotFound;

                default:
                    throw new ArgumentOutOfRangeException(nameof(operationStatus), operationStatus, null);
            }
        }

        /// <summary>
        /// Checks one node, then its children depth-first, and stops at the first failure. The
        /// document root is not an element, so for it only the recursion runs. For
        /// "&lt;p&gt;&lt;script&gt;&lt;/script&gt;&lt;/p&gt;" the p passes and its script child
        /// returns "HTML element 'script' not supported."
        /// </summary>
        private static (bool IsValid, string Message) CheckNode(HtmlNode node)
        {
            if (node.NodeType == HtmlNodeType.Element && !InformationNotesValidHtmlTags.Any(str => str.Equals(node.Name, StringComparison.OrdinalIgnoreCase)))
            {
                return (false, "HTML element '" + node.Name.ToLowerInvariant() + "' not supported.");
            }

            if (node.NodeType == HtmlNodeType.Element)
            {
                // Any attribute whose name begins with "on" in any case, such as onclick or
                // ONLOAD, is rejected, and the first one found is named in the message.
                var eventAttribute = node.Attributes.FirstOrDefault(attribute => attribute.Name.StartsWith("on", StringComparison.OrdinalIgnoreCase));
                if (eventAttribute != null)
                {
                    return (false, "HTML attribute '" + eventAttribute.Name.ToLowerInvariant() + "' not supported.");
                }
            }

            if (node.NodeType == HtmlNodeType.Element && node.Name.Equals("img", StringComparison.OrdinalIgnoreCase))
            {
                // A missing src becomes an empty string, which then fails the prefix test. The
                // prefix is compared after trimming whitespace and is case-sensitive.
                var src = node.Attributes["src"]?.Value?.Trim() ?? string.Empty;
                if (!src.StartsWith("api/v4/customfile/"))
                {
                    return (false, "'img' element, 'src' attribute should start with 'api/v4/customfile/'");
                }
            }

            foreach (var child in node.ChildNodes)
            {
                var (isValid, message) = CheckNode(child);
                if (!isValid)
                {
                    return (false, message);
                }
            }

            return (true, string.Empty);
        }

        /// <summary>
        /// An empty string parses to a root with no children and is reported valid with an empty
        /// message.
        /// </summary>
        public static (bool isValid, string Message) IsValidHtmlForAttributeDataTypeInformation(this string value)
        {
            //https://stackoverflow.com/a/39267655
            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(value);
            return CheckNode(htmlDoc.DocumentNode);
        }
    }
}
