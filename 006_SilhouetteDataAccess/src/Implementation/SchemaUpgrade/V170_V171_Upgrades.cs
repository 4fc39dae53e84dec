/*
 * Gives every AttributeType row a variable name and adds a NetworkConfiguration table. Run drops
 * the index on the name column and makes the column nullable so blank names can become null.
 * GenerateVariableNames then fills those rows from their attribute set and type names, after which
 * the column is made NOT NULL again. The new table is created last, with its key and column
 * defaults.
 */
using Silhouette.DataAccess.Framework;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
  internal class V170_V171_Upgrades
	{
    /// <summary>
    /// Upgrade context that runs all SQL; its IsServer flag decides whether the session settings
    /// are issued.
    /// </summary>
    private readonly DatabaseUpgradeItem ctx;

    public V170_V171_Upgrades(DatabaseUpgradeItem ctx)
    {
      this.ctx = ctx;
    }

    public void Run()
    {
      if (ctx.IsServer)
      {
        ctx.ExecuteNonQuery("SET ANSI_NULLS ON");
        ctx.ExecuteNonQuery("SET QUOTED_IDENTIFIER ON");
      }


      ctx.DropIndex("AttributeType", "IDX_VariableName_NotNull");
      ctx.ExecuteNonQuery("ALTER TABLE AttributeType alter column variableName nvarchar(256)");
      ctx.ExecuteNonQuery("Update AttributeType set variableName = null where RTRIM(variableName) = '';");
      GenerateVariableNames();
      // This succeeds only if every row now has a name, so each blank row must have joined to an
      // AttributeSet in GenerateVariableNames.
      ctx.ExecuteNonQuery("alter table AttributeType alter column variablename nvarchar(256) not null");

      ctx.ExecuteNonQuery(@"
        CREATE TABLE NetworkConfiguration(
          id uniqueidentifier NOT NULL,
          networkDescription nvarchar(255),
          networkType int NOT NULL,
          networkSSID nvarchar(255) NOT NULL,
          networkKey nvarchar(255) NOT NULL,
          modSyncState int NOT NULL,
          serverChangeDate datetime NOT NULL,
          isDeleted bit NOT NULL);");
      ctx.ExecuteNonQuery("ALTER TABLE NetworkConfiguration ADD CONSTRAINT PK_NetworkConfiguration PRIMARY KEY (id)");
      ctx.ExecuteNonQuery("ALTER TABLE NetworkConfiguration ADD CONSTRAINT DF_NetworkConfiguration_id DEFAULT newid() FOR id");
      ctx.ExecuteNonQuery("ALTER TABLE NetworkConfiguration ADD CONSTRAINT DF_NetworkConfiguration_modSyncState DEFAULT (2) FOR modSyncState");
      ctx.ExecuteNonQuery("ALTER TABLE NetworkConfiguration ADD CONSTRAINT DF_NetworkConfiguration_serverChangeDate DEFAULT getdate() FOR serverChangeDate");
      ctx.ExecuteNonQuery("ALTER TABLE NetworkConfiguration ADD CONSTRAINT DF_NetworkConfiguration_isDeleted DEFAULT (0) FOR isDeleted;");
    }

    private void GenerateVariableNames()
    {
      const char separator = '_';
      // Existing names are lowercased so the lowercased candidates are checked against them
      // without regard to case.
      var existingNames = new HashSet<string>(ctx.ExecuteQuery("select variablename FROM AttributeType where rtrim(COALESCE(variablename, '')) != '';").Select(variable => variable[0].ToString().ToLowerInvariant()));
      var queriesToExecute = new List<string>();

      var query = "select B.id, A.name as groupName, B.name as typeName from AttributeSet A join AttributeType B on A.id = B.attributeSetFk where rtrim(COALESCE(variablename, '')) = '';";
      using (DbDataReader dr = ctx.ExecuteDataReader(query))
      {
        while (dr.Read())
        {
          var attributeId = (System.Guid)dr["id"];
          var newVariableName = (string)dr["groupName"] + "_" + (string)dr["typeName"];
          StringBuilder sb = new StringBuilder();
          foreach (char c in newVariableName)
          {
            if (char.IsLetterOrDigit(c) || c == separator)
              sb.Append(c);
            if (c == ' ')
              sb.Append(separator);
          }

          // Splitting on the separator and dropping empty parts collapses runs and trims edge
          // underscores; group "Main Info" and type "Serial No." give "main_info_serial_no".
          newVariableName = string.Join("_", sb.ToString().ToLowerInvariant().Split(new[] { separator }, System.StringSplitOptions.RemoveEmptyEntries));
          int i = 1;
          var check = newVariableName;
          // A taken name gets the first free suffix, such as "main_info_serial_no_1"; adding the
          // chosen name to the set keeps later rows from reusing it.
          while (existingNames.Contains(check))
          {
            check = string.Format("{0}_{1}", newVariableName, i);
            i++;
          }
          existingNames.Add(check);
          queriesToExecute.Add(string.Format("UPDATE AttributeType set variableName = '{0}' WHERE id = '{1}';", check, attributeId));
        }
      }

      // Updates run only after the reader is disposed, so none is issued while it is open.
      foreach (var query2 in queriesToExecute)
        ctx.ExecuteNonQuery(query2);
    }
  }
}
