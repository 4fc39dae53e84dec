/*
 * Declares data access for report templates; its name lookup returns a ReportTemplate rather than
 * the row type.
 */
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IReportTemplate_dataAccess : IDataAccessBase<ReportTemplate_rowdata>
    {
        ReportTemplate SelectByName(string name);
    }
}
