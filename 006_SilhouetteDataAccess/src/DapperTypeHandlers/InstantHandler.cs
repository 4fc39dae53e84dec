/*
 * A Dapper type handler that writes NodaTime Instants as UTC DateTime parameters and reads
 * DateTime or DateTimeOffset column values back as Instants. A single shared Default instance
 * exists because the constructor is private.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Dapper;
using NodaTime;

namespace Silhouette.DataAccess.DapperTypeHandlers
{
    public class InstantHandler : SqlMapper.TypeHandler<Instant>
    {
        public static readonly InstantHandler Default = new InstantHandler();

        private InstantHandler()
        {
        }

        public override void SetValue(IDbDataParameter parameter, Instant value)
        {
            parameter.Value = value.ToDateTimeUtc();

            if (parameter is SqlParameter sqlParameter)
            {
                // SQL Server parameters are typed explicitly as datetime rather than inferred from
                // the value.
                sqlParameter.SqlDbType = SqlDbType.DateTime;
            }
        }

        public override Instant Parse(object value)
        {
            if (value is DateTime utcDateTime)
            {
                // DateTime values from a reader may carry an unspecified kind. Marking them Utc
                // keeps the clock value unchanged and satisfies FromDateTimeUtc, which rejects
                // kinds other than UTC.
                var specifiedUtcDateTime = System.DateTime.SpecifyKind(utcDateTime, System.DateTimeKind.Utc);
                return Instant.FromDateTimeUtc(specifiedUtcDateTime);
            }
            if (value is System.DateTimeOffset offsetDateTime)
            {
                return Instant.FromDateTimeOffset(offsetDateTime);
            }

            throw new DataException("Cannot convert " + value.GetType() + " to NodaTime.Instant");
        }
    }
}
