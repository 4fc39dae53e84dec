using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for SearchDefinitionAttributeType
  /// Implements ISearchDefinitionAttributeType_dataAccess
  /// </summary>
  internal partial class SearchDefinitionAttributeType_server_dataAccess : SearchDefinitionAttributeType_dataAccess, ISearchDefinitionAttributeType_dataAccess
  {
    /// <summary>
    /// The SearchDefinitionAttributeType_server_dataAccess constructor.
    /// </summary>
    /// <param name="connection">The data access layer through which DB operations can be performed on the SearchDefinitionAttributeType entity.</param>
    public SearchDefinitionAttributeType_server_dataAccess(IDataAccess connection) : base(connection)
    {
    }
  }
}
