/*
 * Server-side data access for image formats. It adds no queries and passes the connection to its
 * base class.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using DataAccess.Server.Domain;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class ImageFormat_server_dataAccess : ImageFormat_dataAccess, IImageFormat_dataAccess
    {
        public ImageFormat_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }
    }
}
