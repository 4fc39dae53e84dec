/*
 * Reads 2D mobile image data in two ways: the row for one image capture, and the rows a user never
 * accepted whose server change date is older than a cut-off.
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

    internal class Mobile2DImageData_server_dataAccess : Mobile2DImageData_dataAccess, IMobile2DImageData_dataAccess
    {
        public Mobile2DImageData_server_dataAccess(IDataAccess connection, IClock clock = null) : base(connection, clock)
        {
        }

        public Mobile2DImageData_rowdata SelectByImageCaptureId(Guid imageCaptureId)
        {
            // The top select is passed "1", and no ORDER BY is given, so if several rows share the
            // capture, which one is returned is not fixed.
            var sql = GetBasicTopSelect(false, "imageCaptureFk = @imageCaptureId", "1");

            using (var cmd = GetCommand(sql))
            {
                cmd.AddParameterWithValue("@imageCaptureId", DbType.Guid, imageCaptureId);

                return doSelectOneQuery(cmd);
            }
        }

        public List<Mobile2DImageData_rowdata> SelectNotAcceptedData(DateTime olderThanDateTimeUtc)
        {
            // The cut-off is strict: a row changed exactly at olderThanDateTimeUtc is not
            // returned. The comparison takes the caller's UTC value as it stands.
            var sql = GetStandardSelect(false, "acceptedByUser = 0 AND serverChangeDate < @olderThanDateTime");
            
            using (var cmd = GetCommand(sql))
            {
                cmd.AddParameterWithValue("@olderThanDateTime", DbType.DateTime, olderThanDateTimeUtc);

                return doSelectQuery(cmd);
            }
        }
    }
}
