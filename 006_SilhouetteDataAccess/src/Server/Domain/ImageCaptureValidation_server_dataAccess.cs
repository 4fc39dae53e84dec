/*
 * Server-side data access for image capture validation rows. It declares no queries and forwards
 * the connection to its base class.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class ImageCaptureValidation_server_dataAccess : ImageCaptureValidation_dataAccess, IImageCaptureValidation_dataAccess
    {
        public ImageCaptureValidation_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }
    }
}
