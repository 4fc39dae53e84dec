/*
 * Reads fiducial types in two ways: all of them in the base class's general order, and a single
 * type together with a computed flag that tells whether it is in use.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using DataAccess.Framework;
    using DataAccess.Server.Domain;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class FiducialType_server_dataAccess : FiducialType_dataAccess, IFiducialType_dataAccess
    {
        public FiducialType_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }

        public IList<FiducialType_rowdata> SelectAll()
        {
            // The empty filter leaves only the base builder's own conditions. The space keeps the
            // select text and the order-by string apart.
            string sql = GetStandardSelect(false, string.Empty) + " " + GetGeneralOrderByString();

            using (var cmd = GetCommand(sql))
            {
                return doSelectQuery(cmd);
            }
        }

        public FiducialType_rowdata SelectWithAdditionalProperties(Guid id)
        {
            // IsUsed is 1 when the type is the system default, is some staff user's default, or is
            // referenced by an accepted, non-deleted 2D image or surface model image set. The CASE
            // stops at the first true branch, and the result is cast to BIT. For example, a
            // non-default type referenced only by a deleted accepted image gets 0.
            var sql = @"
      SELECT ft.*,
             IsUsed = CAST(
                      CASE WHEN ft.isSystemDefault = 1 THEN 1
                           WHEN EXISTS (SELECT 1 FROM dbo.StaffUserSettings sus WHERE ft.id = sus.defaultFiducialTypeFk) THEN 1   
                           WHEN EXISTS (SELECT 1 FROM dbo.Mobile2DImageData m2d WHERE ft.id = m2d.fiducialTypeFk and m2d.acceptedByUser = 1 and m2d.isDeleted = 0) THEN 1
                           WHEN EXISTS (SELECT 1 FROM dbo.SurfaceModelImageSet smis WHERE ft.id = smis.fiducialTypeFk and smis.acceptedByUser = 1 and smis.isDeleted = 0) THEN 1 
                           ELSE 0
	                  END AS BIT)
      FROM   dbo.FiducialType ft
      WHERE  ft.id = @id AND
             ft.isDeleted = 0";

            using (var cmd = GetCommand(sql))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, id);

                // A soft-deleted type finds no row even when its id exists.
                var results = doSelectOneQuery(cmd);

                return results;
            }
        }
    }
}
