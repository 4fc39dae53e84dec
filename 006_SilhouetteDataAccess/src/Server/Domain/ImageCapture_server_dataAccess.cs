/*
 * Takes exclusive row locks on a set of image captures, and finds the series that an image capture
 * belongs to through its wound attribute.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using DataAccess.Framework;
    using DataAccess.Server.Domain;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class ImageCapture_server_dataAccess : ImageCapture_dataAccess, IImageCapture_dataAccess
    {
        public ImageCapture_server_dataAccess(IDataAccess dataAccess) : base(dataAccess)
        {
        }

        /// <summary>
        /// XLOCK locks in SQL Server last until the surrounding transaction ends, so callers run
        /// this inside a transaction and do their work before committing.
        /// </summary>
        public void LockImageCaptureRows(IEnumerable<Guid> imageCaptureIds)
        {
            // A null sequence, like an empty one below, sends no query at all.
            if (imageCaptureIds == null)
            {
                return;
            }

            var imageCaptureIdAsStrings = imageCaptureIds.Select(x => x.ToString()).ToArray();

            if (imageCaptureIdAsStrings.Any())
            {
                // Each id gets its own named parameter. For example, three ids give @id0,@id1,@id2
                // and the text WHERE id IN (@id0,@id1,@id2), so the values never enter the SQL
                // text.
                var parameterNames = imageCaptureIdAsStrings.Select((x, index) => "@id" + index).ToArray();
                var idList = "(" + string.Join(",", parameterNames) + ")";

                var sql = $"SELECT 1 FROM ImageCapture WITH (XLOCK, ROWLOCK) WHERE id IN {idList}";

                using (var cmd = GetCommand(sql))
                {
                    for (var index = 0; index < parameterNames.Length; index++)
                    {
                        // Each string is parsed back to a Guid at the same index as its parameter
                        // name.
                        cmd.AddParameterWithValue(parameterNames[index], DbType.Guid, Guid.Parse(imageCaptureIdAsStrings[index]));
                    }

                    DoQuery(cmd);
                }
            }
        }

        public Guid? GetAssessmentImageBelongsTo(Guid imageCaptureId)
        {
            // An id comes back only when the series, the wound attribute and the image capture are
            // all non-deleted.
            string sql =
                "select s.id from dbo.Series s inner join WoundAttribute wa on wa.seriesFk = s.id and wa.isDeleted = 0 inner join ImageCapture ic on ic.woundAttributeFk = wa.id and ic.isDeleted = 0 where s.isDeleted = 0 and ic.id = @ImageCaptureId";
            using (var cmd = GetCommand(sql))
            {
                cmd.AddParameterWithValue("@ImageCaptureId", DbType.Guid, imageCaptureId);

                // Unboxing to Guid? turns a null scalar into null instead of throwing.
                return (Guid?)DoScalarQuery(cmd);
            }
        }
    }
}
