using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using NodaTime;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using SilhouetteUserInfo = Silhouette.Shared.Security.SilhouetteUserInfo;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// A processor class to manipulate data held in the 'Patient' table.
  /// </summary>
  internal class Patient_server_dataAccess : Patient_dataAccess, IPatient_dataAccess
  {
    /// <summary>
    /// A constructor that takes only a processor as a parameter.
    /// </summary>
    /// <param name="dataAccess">The data access container for this processor to use.</param> 
    public Patient_server_dataAccess(IDataAccess dataAccess) : base(dataAccess) { }

    /// <summary>
    /// Selects all entries where the preferred name starts with a given prefix, that are visible to the current User.
    /// This can get big, so the row collection returned is limited to the startRow and endRow parameters.
    /// </summary>
    /// <param name="prefix">The name to match against the row.</param>
    /// <param name="startRow">The initial row to select form.</param>
    /// <param name="endRow">The last row which should be selected</param>
    /// <param name="user">The user wanting to view their visible patients.</param>
    /// <param name="applyShortlistFilter">If true, only shortlisted patients will be included in the result set</param>
    /// <param name="unitFilter">If populated, filter results to the given units</param>
    /// <param name="includeDeleted">If true, include deleted patients in the result set</param>
    /// <param name="dob">If populated then the search must be on an exact DOB match</param>
    /// <returns>A list of rows visible to the given user.</returns>
    public List<Patient_rowdata> SelectAllVisibleToUser(string prefix, int startRow, int endRow, SilhouetteUserInfo user, bool applyShortlistFilter = false, Guid[] unitFilter = null, bool includeDeleted = false, 
      LocalDate? dob = null)
    {
      // System clients are checked first, so a system client is never routed to the home or
      // clinical search.
      if (user.IsSystemClient)
      {
        return SearchPatientsAsSystemClient(prefix, startRow, endRow, unitFilter, dob);
      }

      if (!user.IsHomeUser)
      {
        // StaffUserId must have a value for non-system users; .Value throws if it is null.
        return SearchPatientsAsClinicalUser(user.StaffUserId.Value, prefix, startRow, endRow, applyShortlistFilter, unitFilter, includeDeleted, dob);
      }

      // Home users get no shortlist, unit, deleted or date-of-birth filtering; those arguments are
      // dropped here.
      return SearchPatientsAsHomeUser(user.StaffUserId.Value, prefix, startRow, endRow);
    }

    /// <summary>
    /// Selects the ids of all patients that have been accessed since a date by
    /// a specific device
    /// </summary>
    public IReadOnlyList<Guid> SelectPatientsAccessedSinceDate(Guid deviceId, Instant minDate)
    {
      // Only patients linked to the device through DevicePatient are considered; views of other
      // patients are never returned.
      const string sql = @"WITH PatientViewDates AS (
            SELECT  dp.patientFk AS id, MAX(COALESCE(vl.viewedDate, dp.[date])) AS ViewDate
            FROM    dbo.DevicePatient dp
            LEFT OUTER JOIN dbo.ViewLogPatient vlp ON dp.patientFk = vlp.patientFk
                                                      AND vlp.deviceFk = @deviceId
            LEFT OUTER JOIN dbo.ViewLog vl ON vlp.viewLogFk = vl.id
                                              AND vl.viewedDate > dp.[date]
            WHERE   dp.deviceFk = @deviceId
            GROUP BY dp.patientFk
          )
          SELECT  id
          FROM    PatientViewDates
          WHERE   viewDate >= @minDate";

      using (IDbCommand cmd = GetCommand(sql))
      {
        cmd.AddParameterWithValue("@deviceId", DbType.Guid, deviceId);
        // The minimum is sent as a UTC DateTime, so the stored view and link dates are compared as
        // UTC values.
        cmd.AddParameterWithValue("@minDate",DbType.DateTime, minDate.ToDateTimeUtc());

        return doSelectQuery(cmd, reader =>
        {
          var result = new List<Guid>();

          while (reader.Read())
          {
            result.Add(reader.GetGuid(0));
          }

          return result;
        });
      }
    }

    /// <summary>
    /// Gets a list of patients with an assessment of the specified type 
    /// </summary>
    /// <param name="assessmentTypeId">The assessment type Id.</param>
    /// <param name="user">The user who is viewing the patients and assessments.</param>
    /// <param name="applyShortlistFilter">If true, only shortlisted patients will be included in the result set</param>
    /// <returns>The corresponding Patient list.</returns>
    public IReadOnlyList<Guid> SelectPatientIdsWithAssessmentsForAssessmentType(Guid assessmentTypeId, SilhouetteUserInfo user, bool applyShortlistFilter)
    {
      var sqlBuilder = new StringBuilder();
      // The shortlist join is only added when a staff user id exists, so applyShortlistFilter is
      // ignored for users without one.
      sqlBuilder.Append(
                      $@"SELECT DISTINCT p.id
                      FROM Patient p
                      INNER JOIN Series s ON s.patientFk = p.id AND s.isDeleted = 0
                      INNER JOIN AssessmentTypeVersion atv on atv.id = s.assessmentTypeVersionFk and atv.isDeleted = 0
                      {((applyShortlistFilter && user.StaffUserId.HasValue) ? "INNER JOIN dbo.fn_getPatientsOnShortlist(@userId) sl ON p.id = sl.id" : string.Empty)}
                      WHERE atv.assessmentTypeFk = @assessmentTypeId AND p.isDeleted = 0 ");

      // Home users are rejected only after the query text is started; nothing has run against the
      // database yet.
      if (user.IsHomeUser)
      {
        throw new NotSupportedException();
      }

      if (user.IsClinicalUser)
      {
        // Clinical users are limited to patients in units they can clinically see.
        var units = Unit.SelectAllClinicallyVisibleToUser(user);
        if (units.Count > 0)
        {
          // Unit ids are Guids written as quoted literals, for example two units give "'a','b'"
          // inside the IN list.
          string param = string.Join(",", units.Select(unit => $"'{unit.id}'").ToArray());
          sqlBuilder.Append($" AND p.unitFk in ({param})");
        }
        else
        {
          // A clinical user with no visible units sees no patients, so the query is skipped.
          return new List<Guid>();
        }
        
      }

      using (IDbCommand cmd = GetCommand(sqlBuilder.ToString()))
      {
        cmd.AddParameterWithValue("@assessmentTypeId", DbType.Guid, assessmentTypeId);
        if (applyShortlistFilter)
        {
          // This guard matches the join condition above; adding @userId without the join would
          // leave an unused parameter.
          if (user.StaffUserId.HasValue)
          {
            cmd.AddParameterWithValue("@userId", DbType.Guid, user.StaffUserId.Value);
          }
        }

        return doSelectQuery(cmd, reader =>
        {
          var result = new List<Guid>();

          while (reader.Read())
          {
            result.Add(reader.GetGuid(0));
          }

          return result;
        });
      }
    }

    /// <summary>
    /// Finds patients with the given value for a given attribute key
    /// </summary>
    public List<Patient_rowdata> FindPatientsWithValueForAttributeTypeKey(Guid attributeTypeKey, string value, Guid? excludedPatientId)
    {
      string sql;
      // Attributes stored as Patient columns are matched on that column; all others are matched
      // through the notes' PatientAttribute rows.
      if (PatientAttributeTypes.IsPatientTableAttribute(attributeTypeKey))
      {
        string column = PatientAttributeTypes.GetColumnNameForAttributeTypeKey(attributeTypeKey);
        // The column name is placed in brackets rather than passed as a parameter, since SQL
        // parameters cannot name columns.
        sql = $"SELECT p.* from Patient p WHERE p.isDeleted = 0 AND [{column}] = @Value";
      }
      else
      {
        // Deleted patients, notes and attributes are all excluded, so only live values count as
        // duplicates.
        sql = @"SELECT p.* from Patient p INNER JOIN PatientNote pn on pn.patientFk = p.id INNER JOIN PatientAttribute pa on pa.patientNoteFk = pn.id INNER JOIN AttributeType at on at.id = pa.attributeTypeFk WHERE pa.isDeleted = 0 AND pn.isDeleted = 0 AND p.isDeleted = 0 AND at.attributeTypeKey = @AttributeTypeKey AND pa.value = @Value";
      }

      if (excludedPatientId.HasValue)
      {
        // Excluding a patient lets a caller check a value against every patient but the one being
        // edited.
        sql += " AND p.id <> @ExcludedPatientId";
      }

      using (var cmd = GetCommand(sql))
      {
        // @AttributeTypeKey is always added, even when the column query does not use it.
        cmd.AddParameterWithValue("@AttributeTypeKey", DbType.Guid, attributeTypeKey);

        cmd.AddParameterWithValue("@Value", DbType.String, value);

        if (excludedPatientId.HasValue)
        {
          cmd.AddParameterWithValue("@ExcludedPatientId", DbType.Guid, excludedPatientId.Value);
        }

        return doSelectQuery(cmd);
      }
    }

    #region Private helper methods

    private List<Patient_rowdata> SearchPatientsAsSystemClient(string prefix, int startRow, int endRow, Guid[] unitFilter, LocalDate? dob)
    {
      using (var cmd = GetCommand("sp_searchPatientsAsSystemClient"))
      {
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.AddParameterWithValue("@prefix", DbType.String, prefix);
        cmd.AddParameterWithValue("@startRow", DbType.Int32, startRow);
        cmd.AddParameterWithValue("@endRow", DbType.Int32, endRow);
        // A null unitFilter is passed to ToIdTableParameter as it stands; how it behaves on null
        // is defined by that extension.
        cmd.Parameters.Add(unitFilter.ToIdTableParameter("@units"));
        // A null date of birth yields a null parameter; a given date is sent without a time zone
        // as local midnight.
        cmd.AddParameterWithValue("@dateOfBirth", DbType.DateTime, dob?.ToDateTimeUnspecified());

        return doSelectQuery(cmd);
      }
    }

    private List<Patient_rowdata> SearchPatientsAsHomeUser(Guid userId, string prefix, int startRow, int endRow)
    {
      using (var cmd = GetCommand("sp_searchPatientsAsHomeUser"))
      {
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.AddParameterWithValue("@userId", DbType.Guid, userId);
        cmd.AddParameterWithValue("@prefix", DbType.String, prefix);
        cmd.AddParameterWithValue("@startRow", DbType.Int32, startRow);
        cmd.AddParameterWithValue("@endRow", DbType.Int32, endRow);

        return doSelectQuery(cmd);
      }
    }

    private List<Patient_rowdata> SearchPatientsAsClinicalUser(Guid userId, string prefix, int startRow, int endRow, bool applyShortlistFilter, Guid[] unitFilter, bool includeDeleted, LocalDate? dob)
    {
      using (var cmd = GetCommand("sp_searchPatients"))
      {
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.AddParameterWithValue("@userId", DbType.Guid, userId);
        cmd.AddParameterWithValue("@prefix", DbType.String, prefix);
        cmd.AddParameterWithValue("@startRow", DbType.Int32, startRow);
        cmd.AddParameterWithValue("@endRow", DbType.Int32, endRow);
        cmd.AddParameterWithValue("@applyShortListFilter", DbType.Boolean, applyShortlistFilter);
        cmd.AddParameterWithValue("@includeDeleted", DbType.Boolean, includeDeleted);
        cmd.Parameters.Add(unitFilter.ToIdTableParameter("@units"));
        cmd.AddParameterWithValue("@dateOfBirth", DbType.DateTime, dob?.ToDateTimeUnspecified());

        return doSelectQuery(cmd);
      }
    }
    #endregion
  }
}
