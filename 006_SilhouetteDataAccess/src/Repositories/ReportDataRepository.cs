/*
 * Copies clinical data into the reporting schema by running stored procedures on the shared
 * Database.Instance. Each call opens its own ReadCommitted DatabaseTransaction and commits it only
 * after the command has finished. When a user is supplied, that user's claims are set on the
 * transaction through the session context helper before any command runs. PopulateDimDate extends
 * the rpt.DimDate calendar forward from its current end. ClonePatients and CatchUp move patients
 * in batches of ClonePatientBatchSize and return the count that the procedure or query reports.
 */
namespace Silhouette.DataAccess.Repositories;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Domain;
using Extensions;
using Framework;
using NodaTime;
using Shared.Security;
using Shared.Settings;

// Performance optimization - we first look for any Patients who have a PatientNote for the Patient Details key assessment that does not yet exist in the
// Reporting database. Patients (and their related records) will only be exported to Reporting if and only if the that condition is met.
public class ReportDataRepository(ISessionContextHelper contextHelper, IClock clock) :
    IReportDataRepository
{
    public const int ClonePatientBatchSize = 10;

    /// <summary>
    /// Number of days before the earliest clinical date at which an empty DimDate starts.
    /// </summary>
    public const int StartDateDayOffset = 365;

    /// <summary>
    /// Number of days after now up to which DimDate is filled.
    /// </summary>
    public const int EndDayDayOffset = 1000;

    /// <summary>
    /// DimDate is left untouched while its last date lies more than this many days after now.
    /// </summary>
    public const int EndDateExtensionCutOffDays = 300;

    private readonly IClock clock = clock ?? throw new ArgumentNullException(nameof(clock));

    private readonly ISessionContextHelper contextHelper = contextHelper ?? throw new ArgumentNullException(nameof(contextHelper));

    public Task UpdatePatientAccess() => ExecuteProcedure("security.sp_updatePatientAccess");

    public async Task PopulateDimDate()
    {
        using var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted);

        var maxDate = Database.Instance.ExecuteScalar<DateTime?>("SELECT MAX(date) FROM rpt.DimDate");

        // An early return leaves the transaction uncommitted, and only the MAX query has run by
        // then.
        if (DimDateTableIsPopulated(maxDate))
        {
            return;
        }

        // The start date depends on the MAX just read, so it must be computed inside this same
        // transaction.
        var startDate = GetStartDate(maxDate);
        var endDate = GetEndDate();

        await ExecutePopulateDimDate(startDate, endDate);

        transaction.Commit();
    }

    public async Task<int> ClonePatients(SilhouetteUserInfo user, WoundLabelFormat woundLabelFormat)
    {
        using var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted);

        // Claims must be set on the transaction before the command executes so the procedure sees
        // the user.
        contextHelper.SetUserClaims(transaction.Transaction, user);

        using var cmd = CreateStoredProcedureCommand("dbo.sp_cloneUpdatedPatients");
        cmd.CommandTimeout = 120;
        cmd.AddParameterWithValue("@woundLabelFormat", DbType.Int16, woundLabelFormat);
        cmd.AddParameterWithValue("@batchSize", DbType.Int32, ClonePatientBatchSize);

        // The procedure's RETURN value is read through this parameter once the command completes,
        // and that value becomes the method's result.
        var returnParameter = cmd.Parameters.Add("@ReturnVal", SqlDbType.Int);
        returnParameter.Direction = ParameterDirection.ReturnValue;

        await Database.Instance.ExecuteNonQueryAsync(cmd);
        transaction.Commit();
        return (int)returnParameter.Value;
    }

    public Task UpdateAssessmentTypes() => ExecuteProcedure("dbo.sp_cloneAssessmentTypeVersion");

    public Task UpdateAttributeTypes() => ExecuteProcedure("dbo.sp_cloneAttributeType");

    public Task UpdateWoundStateTypes() => ExecuteProcedure("dbo.sp_cloneWoundStateType");

    public Task UpdateUnits(SilhouetteUserInfo userInfo) => ExecuteProcedure("dbo.sp_addUpdateUnits", userInfo);

    public Task RemoveDeletedUnits(SilhouetteUserInfo userInfo) => ExecuteProcedure("dbo.sp_removeDeletedUnits", userInfo);

    public int CatchUp(SilhouetteUserInfo userInfo, WoundLabelFormat woundLabelFormat)
    {
        using var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted);

        this.contextHelper.SetUserClaims(transaction.Transaction, userInfo);

        // Picks at most ClonePatientBatchSize patients that have a Patient Details note but are
        // not yet in rpt.Patient.
        var patientIds = GetNonExportedPatientIds();

        // When no patients match, no procedure runs, the transaction still commits, and 0 is
        // returned.
        if (patientIds.Any())
        {
            using var cmd = CreateStoredProcedureCommand("dbo.sp_clonePatients");
            cmd.AddParameterWithValue("@woundLabelFormat", DbType.Int16, woundLabelFormat);
            cmd.Parameters.Add(patientIds.ToIdTableParameter("@patientIds"));

            Database.Instance.ExecuteNonQuery(cmd);
        }

        transaction.Commit();
        return patientIds.Count;
    }

    /// <summary>
    /// The userInfo argument is optional, and claims are set only when it is given, so the
    /// parameterless Update methods run without them.
    /// </summary>
    private async Task ExecuteProcedure(string procedureName, SilhouetteUserInfo userInfo = null)
    {
        using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
        {
            if (userInfo is not null)
            {
                contextHelper.SetUserClaims(transaction.Transaction, userInfo);
            }

            using (var command = CreateStoredProcedureCommand(procedureName))
            {
                // NOTE: Intentionally NOT running this inside a transaction!
                await Database.Instance.ExecuteNonQueryAsync(command);

                transaction.Commit();
            }
        }
    }

    private async Task ExecutePopulateDimDate(DateTime startDate, DateTime endDate)
    {
        using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
        {
            using (var command = CreateStoredProcedureCommand("dbo.sp_populateDimDate"))
            {
                command.AddParameterWithValue("@startDate", DbType.Date, startDate);
                command.AddParameterWithValue("@endDate", DbType.Date, endDate);
                await Database.Instance.ExecuteNonQueryAsync(command);

                transaction.Commit();
            }
        }
    }

    /// <summary>
    /// For example, with now at day 0, a max date of day 301 counts as populated and nothing runs.
    /// A max date of day 300 fails the strict less-than, so the table is filled from day 301 to day
    /// 1000.
    /// </summary>
    private bool DimDateTableIsPopulated(DateTime? maxDate) => maxDate.HasValue && this.clock.GetCurrentInstant().Plus(Duration.FromDays(EndDateExtensionCutOffDays)) < maxDate.Value.ToInstantFromUtc();

    private DateTime GetEndDate() => this.clock.GetCurrentInstant().Plus(Duration.FromDays(EndDayDayOffset)).ToDateTimeUtc().Date;

    /// <summary>
    /// When DimDate is empty, takes the earliest non-null of the three clinical minimums, falling
    /// back to now if all are null, and moves it back 365 days. For example, an earliest date of
    /// day 1000 gives a start of day 635. Otherwise the start is the day after the current max.
    /// </summary>
    private DateTime GetStartDate(DateTime? maxDate) => !maxDate.HasValue
                ? GetMinClinicalDates().Where(dt => dt.HasValue).Select(dt => dt.Value).DefaultIfEmpty(this.clock.GetCurrentInstant().ToDateTimeOffset()).Min().UtcDateTime.Date.Subtract(TimeSpan.FromDays(StartDateDayOffset)).Date
                : maxDate.Value.Date.AddDays(1);

    /// <summary>
    /// Runs lazily, with each query executing as it is enumerated; Min in GetStartDate enumerates
    /// all three.
    /// </summary>
    private static IEnumerable<DateTimeOffset?> GetMinClinicalDates()
    {
        yield return Database.Instance.ExecuteScalar<DateTimeOffset?>("SELECT MIN(date) FROM dbo.Series where isDeleted = 0");
        yield return Database.Instance.ExecuteScalar<DateTimeOffset?>("SELECT MIN(baselineDate) FROM dbo.Wound where isDeleted = 0");
        yield return Database.Instance.ExecuteScalar<DateTimeOffset?>("SELECT MIN(date) FROM dbo.WoundState where isDeleted = 0");
    }

    /// <summary>
    /// Builds a parameterless stored-procedure command, and callers attach any parameters they
    /// need.
    /// </summary>
    private static SqlCommand CreateStoredProcedureCommand(string name) => new()
    {
        CommandText = name,
        CommandType = CommandType.StoredProcedure,
    };

    private static IReadOnlyList<Guid> GetNonExportedPatientIds()
    {
        // Matches non-deleted patients in non-deleted units that have a non-deleted note whose
        // assessment type is the Patient Details type, excluding ids already in rpt.Patient.
        var sql = $"SELECT TOP {ClonePatientBatchSize} p.id FROM dbo.Patient p " +
                  "INNER JOIN dbo.Unit u on u.id = p.unitFk " +
                  "INNER JOIN dbo.PatientNote pn on pn.patientFk = p.id " +
                  "INNER JOIN dbo.AssessmentTypeVersion atv on atv.id = pn.assessmentTypeVersionFk " +
                  $"WHERE p.isDeleted = 0 AND u.isDeleted = 0 AND pn.isDeleted = 0 AND atv.assessmentTypeFk = '{PatientDetailsIds.DetailsAssessmentTypeId}' " +
                  "AND p.id NOT IN ( SELECT r.id FROM rpt.Patient r)";

        using var command = new SqlCommand(sql);
        var table = Database.Instance.ExecuteQuery(command);
        // An empty result returns an empty array rather than allocating a list.
        if (table.Rows.Count < 1)
        {
            return Array.Empty<Guid>();
        }

        var result = new List<Guid>(table.Rows.Count);

        foreach (DataRow row in table.Rows)
        {
            result.Add(row.GetValue<Guid>("id"));
        }

        return result;
    }
}
