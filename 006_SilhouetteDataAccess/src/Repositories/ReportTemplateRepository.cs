/*
 * Creates, reads, renames and deletes report templates through ReportTemplate's static loaders and
 * its instance Save and Delete. Names are trimmed and checked against a 128-character limit before
 * writing. After each save, the record is reloaded by id so callers receive what was stored.
 */
namespace Silhouette.DataAccess.Repositories;

using System;
using System.Collections.Generic;
using Domain;

public class ReportTemplateRepository : IReportTemplateRepository
{
    private const int NameMaxLength = 128;

    public ReportTemplate Get(Guid reportTemplateId) => ReportTemplate.Load(reportTemplateId);

    /// <summary>
    /// A null, empty or whitespace name throws ArgumentNullException, and a valid name is trimmed
    /// before the lookup.
    /// </summary>
    public ReportTemplate Get(string reportTemplateName)
    {
        if (string.IsNullOrWhiteSpace(reportTemplateName))
        {
            throw new ArgumentNullException(nameof(reportTemplateName));
        }

        return ReportTemplate.SelectByName(reportTemplateName.Trim());
    }

    public IList<ReportTemplate> Get() => ReportTemplate.SelectAll();

    public ReportTemplate Create(string name)
    {
        // A name that is empty after trimming passes the length check unchanged.
        var trimmedName = name.Trim();

        AssertNameIsCorrectLength(trimmedName);

        var reportTemplate = ReportTemplate.CreateNew(trimmedName);
        reportTemplate.Save(true);

        return Get(reportTemplate.Id);
    }

    public ReportTemplate Update(Guid id, string name)
    {
        var trimmedName = name.Trim();

        AssertNameIsCorrectLength(trimmedName);

        var reportTemplate = FindReportTemplate(id);

        reportTemplate.Name = trimmedName;
        reportTemplate.Save(true);

        return Get(reportTemplate.Id);
    }

    public void Delete(Guid id)
    {
        var reportTemplate = FindReportTemplate(id);
        reportTemplate.Delete(false);
    }

    /// <summary>
    /// A null result from Get(Guid) becomes InvalidOperationException, so Update and Delete stop
    /// before changing anything for an unknown id.
    /// </summary>
    private ReportTemplate FindReportTemplate(Guid id) => Get(id) ?? throw new InvalidOperationException($"ReportTemplate record not found for Id {id}");

    /// <summary>
    /// Only length is enforced here: null or empty names return quietly, and a 129-character name
    /// throws.
    /// </summary>
    private static void AssertNameIsCorrectLength(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        if (name.Length > NameMaxLength)
        {
            throw new ArgumentException("The ReportTemplate's name is too long.");
        }
    }
}
