/*
 * Reads image capture status in two ways: the status of one capture, turned into an
 * ImageCaptureStatus object, and the status rows in a given state. Both methods create a command
 * without text, set CommandText afterwards, and then add one typed parameter.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using DataAccess.Framework;
    using DataAccess.Server.Domain;
    using NodaTime;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class ImageCaptureStatus_server_dataAccess : ImageCaptureStatus_dataAccess, IImageCaptureStatus_dataAccess
    {
        public ImageCaptureStatus_server_dataAccess(IDataAccess connection, IClock clock = null) : base(connection, clock)
        {
        }

        public ImageCaptureStatus LoadByImageCaptureId(Guid imageCaptureId)
        {
            var sql = GetStandardSelect(false, "imageCaptureFk = @ImageCaptureId");

            using (var cmd = GetCommand())
            {
                cmd.CommandText = sql;
                cmd.AddParameterWithValue("@ImageCaptureId", DbType.Guid, imageCaptureId);
                var raw = doSelectOneQuery(cmd);

                // ImageCaptureStatus.Load turns the raw row into the domain object that callers
                // receive.
                return ImageCaptureStatus.Load(raw);
            }
        }

        public IReadOnlyList<ImageCaptureStatus_rowdata> GetByImageCaptureState(ImageCaptureState state)
        {
            var sql = GetStandardSelect(false, "state = @State");

            using (var cmd = GetCommand())
            {
                cmd.CommandText = sql;
                // The state is sent as a 16-bit integer, so the enum values have to fit in a
                // short.
                cmd.AddParameterWithValue("@State", DbType.Int16, (short)state);
                var raw = doSelectQuery(cmd);

                return raw;
            }
        }
    }
}
