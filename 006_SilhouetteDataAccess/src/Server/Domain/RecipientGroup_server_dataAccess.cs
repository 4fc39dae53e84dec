using System.Collections.Generic;
using System.Data;
using System.Linq;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// A processor class to manipulate data held in the 'RecipientGroup' table.
  /// </summary>
  internal class RecipientGroup_server_dataAccess : RecipientGroup_dataAccess, IRecipientGroup_dataAccess
  {
    /// <summary>
    /// A constructor that takes only a processor as a parameter.
    /// </summary>
    /// <param name="connection">The database connection for this processor to use.</param>
    public RecipientGroup_server_dataAccess(IDataAccess connection) : base(connection){}

    /// <summary>
    /// Selects all rows from the table
    /// </summary>
    public IList<RecipientGroup_rowdata> SelectAll(bool includeDeleted)
    {
      // An empty filter passes no WHERE condition beyond the deleted flag.
      string sql = GetStandardSelect(includeDeleted, string.Empty);
      using (var cmd = GetCommand(sql))
      {
        return doSelectQuery(cmd);
      }
    }

    /// <summary>
    /// Gets the count of Recipient Groups
    /// </summary>
    public int CountRecipientGroups(bool includeDeleted)
    {
      // This count uses the same deleted rule as SelectRecipientGroups, so it can serve as the
      // page total.
      string sql = GetStandardCount(includeDeleted, string.Empty);
      using (var cmd = GetCommand(sql))
      {
        // The scalar is cast straight to int, so the count must come back as an int value.
        return (int)DoScalarQuery(cmd);
      }
    }

    /// <summary>
    /// Selects the requested recipient groups - a subset of all the Recipient Groups (Used for pagination)
    /// </summary>
    public List<RecipientGroup_rowdata> SelectRecipientGroups(int offset, int fetch, bool includeDeleted)
    {
      string sql = GetStandardSelect(includeDeleted, string.Empty);
      // SQL Server requires ORDER BY for OFFSET/FETCH; ordering by name keeps pages stable, for
      // example offset 20 and fetch 10 gives rows 21 to 30.
      sql += " ORDER BY name OFFSET @offset ROWS FETCH NEXT @fetch ROWS ONLY";
      using (var cmd = GetCommand(sql))
      {
        cmd.AddParameterWithValue("@offset", DbType.Int32, offset);
        cmd.AddParameterWithValue("@fetch", DbType.Int32, fetch);
        return doSelectQuery(cmd);
      }
    }

    /// <summary>
    /// Selects data held in the 'RecipientGroup' table based on a 'name' value.
    /// </summary>
    /// <param name="name">The name of table entry required.</param>
    /// <returns>An instance of 'RecipientGroup_rowdata'.</returns>
    public RecipientGroup_rowdata Select(string name)
    {
      // Deleted groups are excluded, so a deleted group's name does not match.
      string sql = GetStandardSelect(false, tableNameAlias + ".name = @name");

      using (IDbCommand cmd = GetCommand(sql))
      {
        cmd.AddParameterWithValue("@name", DbType.String, name);

        return doSelectOneQuery(cmd);
      }
    }

    /// <summary>
    /// Returns the live groups linked to an auto email configuration; both the group and the link
    /// must be undeleted.
    /// </summary>
    public IReadOnlyList<RecipientGroup_rowdata> SelectByAutoEmailConfiguration(System.Guid autoEmailConfigurationId)
    {
      string sql = "select " + standardColumns + " from " + tableName + " " + tableNameAlias + " inner join AutoEmailConfigurationRecipientGroup crg on crg.recipientGroupFk = " + tableNameAlias + ".id where crg.autoEmailConfigurationFk = @autoEmailConfigurationId and " + tableNameAlias + ".isDeleted = 0 and crg.isdeleted = 0";

      using (IDbCommand cmd = GetCommand(sql))
      {
        cmd.AddParameterWithValue("@autoEmailConfigurationId", DbType.Guid, autoEmailConfigurationId);
        return doSelectQuery(cmd);
      }
    }
    
    /// <summary>
    /// Select all the RecipientGroups where they are receiving the given assessment action from their scheduled output email action on an assessment.
    /// </summary>
    /// <param name="assessmentActionId">The assessment action that is scheduled to send an output email to the given RecipientGroups.</param>
    /// <param name="includeDeleted">If true, deleted records that include the given assessment action id will be returned in the list.</param>
    /// <returns>A List of the RecipientGroup_rowdata that are recieving the given assessment action via the given scheduled output email action.</returns> 
    public IReadOnlyList<RecipientGroup_rowdata> SelectByAssessmentAction(System.Guid assessmentActionId, bool includeDeleted = false)
    {
      string sql = GetBasicSelect() +
                     @"
                     INNER JOIN dbo.AssessmentActionOutputEmailRecipientGroup g ON " + tableNameAlias + @".id = g.recipientGroupFk
                     INNER JOIN dbo.AssessmentActionOutputEmail e ON g.assessmentActionOutputEmailFk = e.id
                     INNER JOIN dbo.AssessmentAction a ON e.assessmentActionFk = a.id AND a.id = @assessmentActionId
                     WHERE a.id = @assessmentActionId
                           AND ( @includeDeleted = 1 OR ( " + tableNameAlias + @".isDeleted = 0 AND g.isDeleted = 0 AND e.isDeleted = 0 AND a.isDeleted = 0 ) )";

      using (IDbCommand cmd = GetCommand(sql))
      {
        cmd.AddParameterWithValue("@assessmentActionId", DbType.Guid, assessmentActionId);
        cmd.AddParameterWithValue("@includeDeleted", DbType.Boolean, includeDeleted);

        return doSelectQuery(cmd);
      }
    }

    /// <summary>
    /// Select all the RecipientGroups where they are receiving the given AssessmentActionOutputEmail.
    /// </summary>
    /// <param name="outputEmailId">The AssessmentActionOutputEmail.</param>
    /// <param name="includeDeleted">If true, deleted records that include the given outputEmail will be returned in the list.</param>
    /// <returns>A List of the RecipientGroup_rowdata that are recieving the given assessment action via the given scheduled output email action.</returns> 
    public IList<RecipientGroup_rowdata> SelectByAssessmentActionOutputEmail(System.Guid outputEmailId, bool includeDeleted = false)
    {
      string sql = GetBasicSelect() +
                     @"
                     INNER JOIN dbo.AssessmentActionOutputEmailRecipientGroup g ON " + tableNameAlias + @".id = g.recipientGroupFk
                     INNER JOIN dbo.AssessmentActionOutputEmail e ON g.assessmentActionOutputEmailFk = e.id AND e.id = @outputEmailId
                     INNER JOIN dbo.AssessmentAction a ON e.assessmentActionFk = a.id
                     WHERE e.id = @outputEmailId
                           AND ( @includeDeleted = 1 OR ( " + tableNameAlias + @".isDeleted = 0 AND g.isDeleted = 0 AND e.isDeleted = 0 AND a.isDeleted = 0 ) )";

      using (IDbCommand cmd = GetCommand(sql))
      {
        cmd.AddParameterWithValue("@outputEmailId", DbType.Guid, outputEmailId);
        cmd.AddParameterWithValue("@includeDeleted", DbType.Boolean, includeDeleted);

        return doSelectQuery(cmd);
      }
    }

    /// <summary>
    /// Gets a list of the email addresses of the staff users in the recipient group
    /// </summary>
    /// <param name="recipientGroupId">The id of the recipient group</param>
    public IList<string> SelectGroupAddresses(System.Guid recipientGroupId)
    {
      string sql = @"
SELECT  su.email
FROM    dbo.RecipientGroup rg
      INNER JOIN dbo.StaffUserRecipientGroup sg ON rg.id = sg.recipientGroupFk AND sg.isDeleted = 0
      INNER JOIN dbo.StaffUser su ON sg.staffUserFk = su.id AND su.isDeleted = 0 AND ISNULL(su.email, '') <> ''
WHERE   rg.id = @recipientGroupId
      AND rg.isDeleted = 0
      AND sg.isDeleted = 0
      AND su.isDeleted = 0
      AND su.[status] = 1";

      using (var cmd = GetCommand(sql))
      {
        cmd.AddParameterWithValue("@recipientGroupId", DbType.Guid, recipientGroupId);

        // This query runs through Database.Instance instead of the processor's own select helpers.
        var dataTable = Database.Instance.ExecuteQuery(cmd);

        // A group with no qualifying staff returns an empty list; duplicate addresses are kept.
        return dataTable.AsEnumerable().Select(row => row.GetValue<string>("email")).ToList();
      }
    }
  }
}
