/*
 * Optional metadata that goes with a template upload; the controller binds it from the query
 * string.
 */
using System;

namespace Silhouette.Api.Admin.EmailTemplate;

public class EmailTemplateUpdateParameters
{
    public Guid? AssessmentTypeId { get; set; }
    public int? DefinitionVersion { get; set; }
    public string DisplayFilename { get; set; }
    public string Subject { get; set; }
}
