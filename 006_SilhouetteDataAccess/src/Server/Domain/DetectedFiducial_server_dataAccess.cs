/*
 * Looks up detected fiducial data by its image capture for the server, on top of the base data
 * access, which receives the connection and an optional clock.
 */
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using System.Data;
using System;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using NodaTime;

namespace Silhouette.DataAccess.Server.Domain
{
    class DetectedFiducial_server_dataAccess : DetectedFiducial_dataAccess, IDetectedFiducial_dataAccess
    {
        public DetectedFiducial_server_dataAccess(IDataAccess connection, IClock clock = null) : base(connection, clock)
        {
        }

        /// <summary>
        /// Returns a single row through doSelectOneQuery, so each image capture is expected to have
        /// at most one detected fiducial row.
        /// </summary>
        public DetectedFiducial_rowdata SelectByImageCaptureId(Guid imageCaptureId)
        {
            string sql = this.GetStandardSelect(false, "ImageCaptureFk = @imageCaptureId" );

            using (IDbCommand command = GetCommand( sql ))
            {
                command.AddParameterWithValue( "@imageCaptureId", DbType.Guid, imageCaptureId );

                return doSelectOneQuery( command );
            }
        }
    }
}
