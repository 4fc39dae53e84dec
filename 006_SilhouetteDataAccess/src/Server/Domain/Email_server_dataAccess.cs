/*
 * Runs the server-side SQL queries for email rows: a paged lookup by status, optionally limited to
 * emails due for retry, and a count by status within an optional date window. Both methods build a
 * WHERE fragment as text and hand it to the base class's standard select or count builder. They
 * then attach a typed parameter for each placeholder the fragment contains.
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

    internal class Email_server_dataAccess : Email_dataAccess, IEmail_dataAccess
    {
        public Email_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }

        public IList<Email_rowdata> SelectByEmailStatus(EmailStatus status, int offset, int fetch, DateTime? nextRetryDateTimeUtc = null, bool includeDeleted = false)
        {
            var filter = "status = @status";

            // The retry cut-off is inclusive, so a row whose nextRetryDate equals the given time
            // is returned. The matching parameter is added further down under the same condition,
            // which keeps placeholders and parameters in step.
            if (nextRetryDateTimeUtc.HasValue)
            {
                filter += " AND nextRetryDate <= @nextRetryDateTimeUtc";
            }

            var sql = GetStandardSelect(includeDeleted, filter);

            // OFFSET/FETCH needs an ORDER BY, and sorting by created fixes the page order. For
            // example, offset 20 with fetch 10 yields the 21st to 30th oldest matching rows.
            sql += " ORDER BY created OFFSET @offset ROWS FETCH NEXT @fetch ROWS ONLY";

            using var cmd = GetCommand(sql);
            
            cmd.AddParameterWithValue("@status", DbType.Int32, (int)status);
            cmd.AddParameterWithValue("@offset", DbType.Int32, offset);
            cmd.AddParameterWithValue("@fetch", DbType.Int32, fetch);
            
            if (nextRetryDateTimeUtc.HasValue)
            {
                cmd.AddParameterWithValue("@nextRetryDateTimeUtc", DbType.DateTime, nextRetryDateTimeUtc);
            }

            return doSelectQuery(cmd);
        }
        
        public int CountByEmailStatus(EmailStatus status, DateTime? from, DateTime? to, bool includeDeleted = false)
        {
            // The window applies only when both bounds are given; a single bound is ignored.
            var dateFilter = from.HasValue && to.HasValue;

            var filter = "status = @status";

            if (dateFilter)
            {
                // The column the window tests depends on the status: created for Pending, and
                // lastRetryDate for Failed and Sent. Any other status gets no date condition,
                // although @from and @to are still attached below. Both bounds are inclusive.
                switch (status)
                {
                    case EmailStatus.Pending:
                        filter += " AND created >= @from AND created <= @to";
                        break;

                    case EmailStatus.Failed:
                    case EmailStatus.Sent:
                        filter += " AND lastRetryDate >= @from AND lastRetryDate <= @to";
                        break;
                }
            }

            var sql = GetStandardCount(includeDeleted, filter);

            using var cmd = GetCommand(sql);
            if (dateFilter)
            {
                cmd.AddParameterWithValue("@from", DbType.DateTime, from.Value);
                cmd.AddParameterWithValue("@to", DbType.DateTime, to.Value);
            }

            cmd.AddParameterWithValue("@status", DbType.Int32, (int)status);

            return CountItems(cmd);
        }
    }
}
