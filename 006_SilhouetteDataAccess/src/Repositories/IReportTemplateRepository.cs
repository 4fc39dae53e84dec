/*
 * Declares create, read, rename and delete operations for report templates, with lookup by id or
 * by name.
 */
using System;
using System.Collections.Generic;

using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public interface IReportTemplateRepository
    {
        IList<ReportTemplate> Get();
        ReportTemplate Get(Guid reportTemplateId);
        ReportTemplate Get(string name);
        ReportTemplate Create(string name);
        ReportTemplate Update(Guid id, string name);
        void Delete(Guid id);
    }
}
