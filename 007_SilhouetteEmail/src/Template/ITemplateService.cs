/*
 * Declares rendering a template against a model and converting template bytes to text.
 */
using Silhouette.Email.Template.Models;

namespace Silhouette.Email.Template
{
    public interface ITemplateService
    {
        TemplateParseResponse Parse(string template, object model);

        string GetTemplateString(byte[] template);
    }
}
