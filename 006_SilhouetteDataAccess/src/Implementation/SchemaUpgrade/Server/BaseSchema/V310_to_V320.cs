/*
 * Upgrades the schema from 31.0 to 32.0 through an ordered chain of steps in OnUpgrade that add
 * tables, columns, indexes and rows, and reshape data so assessment types are versioned through
 * AssessmentTypeVersion; many steps first check whether their change is already present. Active
 * attribute sets are cloned as drafts, and sets holding deleted lookups are cloned again as a
 * published, retired version zero onto which matching data is moved. Both clone passes share
 * state: two original-to-new id maps filled by CreateNewId, lazily captured lists of active ids,
 * and a per-table column cache. Steps rely on earlier schema changes.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Dapper;
using log4net;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Framework;
using NodaTime;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
  /*
   * V310 is the released version of Central from which we will update. V320 is the release we are releasing to
   */
  [DatabaseUpgradeItem(OriginalSchemaVersion = "31.0", UpgradedSchemaVersion = "32.0", IsConnect = false)]
  [DatabaseUpgradeItem(OriginalSchemaVersion = "31.0", UpgradedSchemaVersion = "32.0", IsConnect = true)]
  class V310_to_V320 : DatabaseUpgradeItem
  {
    /// <summary>
    /// Same id as the literal used for the wound state assessment type in
    /// CreateWoundStateAssessmentType, AddVersioningToWoundStateTable and
    /// MakeClinicalExportAssessmentTypeVersionColumnRequired; AddTypeToAttributeSet compares link
    /// rows against it to give a set the wound state type.
    /// </summary>
    private static readonly Guid WoundStateAssessmentTypeId = new Guid("ce64fa35-9cc6-4d6a-9a7b-c97761681efc");

    /// <summary>
    /// Written as the assessmentTypeVersionFk of every existing Order row by
    /// AddAssessmentTypeVersionToSystemTable, and matched in AddTypeToAttributeSet to mark the
    /// linked attribute sets as order sets.
    /// </summary>
    private static readonly Guid OrderAssessmentTypeId =
      new Guid(
        "25545C68-50EB-4F49-B0CD-D133660A3EF6");

    /// <summary>
    /// Written as the assessmentTypeVersionFk of every existing Encounter row by
    /// AddAssessmentTypeVersionToSystemTable, and matched in AddTypeToAttributeSet to mark the
    /// linked attribute sets as encounter sets.
    /// </summary>
    private static readonly Guid EncounterAssessmentTypeId =
      new Guid(
        "F69D0BF1-2A9F-4A00-890B-4D5F0AD49A38");

    /// <summary>
    /// Cache for GetAssessmentTypeVersionId, from attribute type id to the single version its
    /// attribute set is linked to, so UpdatePatientAttributeData runs the join query once per
    /// distinct attribute type rather than once per patient attribute.
    /// </summary>
    private readonly Dictionary<Guid, Guid> attributeTypeAssessmentVersionMap = new Dictionary<Guid, Guid>();
    /// <summary>
    /// Maps each original row id to its id in version zero. CreateNewId adds an entry for every row
    /// cloned in the version-zero pass, and AddMissingTablesIdsToVersionZeroMap then maps every
    /// remaining AttributeSet, AttributeType and AttributeLookup id to itself, so GetMappedId
    /// resolves uncloned rows to the rows they already are.
    /// </summary>
    private readonly Dictionary<Guid, Guid> versionZeroIdMap = new Dictionary<Guid, Guid>();

    /// <summary>
    /// Ids of WoundStateDisplay rows that were active when first read. CloneWoundStateDisplay loads
    /// them once, so when the draft pass runs first the later version-zero pass clones the same
    /// original rows and not the draft copies just inserted.
    /// </summary>
    private List<Guid> activeWoundStateDisplayIds;
    /// <summary>
    /// Ids of TimelineSummary rows active when CloneTimelineSummaries first runs; reused by the
    /// later pass for the same reason as the wound state display list, so draft summaries are not
    /// cloned again as version zero.
    /// </summary>
    private List<Guid> activeTimelineSummaryIds;
    /// <summary>
    /// Original-to-draft id map. Only CreateDraftAssessmentVersions creates it, so it stays null
    /// when that step returns early, and it is only read by clones of type Draft.
    /// </summary>
    private Dictionary<Guid, Guid> activeDraftIdMap;
    /// <summary>
    /// Column names per table read from INFORMATION_SCHEMA, filled on first request and never
    /// refreshed, so a column added after a table's first clone is left out of later clone queries
    /// and inserts.
    /// </summary>
    private readonly Dictionary<string, List<string>> tableColumnCache = new Dictionary<string, List<string>>();

    protected override Version OnUpgrade()
    {
      UpdateIdentityServerForCentral();
      AddAxisExtentMethodToOutlineTable();
      CreateCertificateTable();
      // Runs while the old AttributeSetAssessmentType table still exists, since its second query
      // joins it; RenameAttributeSetAssessmentTypeTable copies and drops that table further down.
      MarkDeletedAttributeTypeNotesDeleted();
      FixDefaultAttributeSetValidationExpressions();
      // ReportTemplate must exist before CreateAssessmentTypeVersionTable, whose report template
      // step inserts into it.
      AddReportTemplateTable();
      // Inserts through AssessmentType's name, description and slug columns and the old link
      // table, so it has to precede CreateAssessmentTypeVersionTable, which drops name and
      // description, RenameAttributeSetAssessmentTypeTable, which copies the link it adds, and
      // DropSlugIndexAndColumn.
      CreateWoundStateAssessmentType();
      CreateAssessmentTypeVersionTable();
      AddAssessmentTypeRetiredColumn();
      // Series gains assessmentTypeVersionFk here; AddVersioningToWoundStateTable later copies
      // that column onto wound states attached to a series.
      AddVersioningToSeriesTable();
      RenameAttributeSetAssessmentTypeTable();
      // The attributeTypeKey column added here is read by UpdateWoundGraphTable further down.
      AddVersioningKeyColumns();
      AddVersioningToClinicalExportTable();
      AddVersioningToAttributeSetTable();
      AddAssessmentTypeVersionToSystemTable("Order", OrderAssessmentTypeId);
      AddAssessmentTypeVersionToSystemTable("Encounter", EncounterAssessmentTypeId);
      AddPatientNoteTable();
      AddVersioningToPatientAttributeTable();
      // Needs AttributeSetAssessmentTypeVersion, which RenameAttributeSetAssessmentTypeTable
      // created above.
      AddWoundStateToWoundAssessments();
      AddVersioningToWoundStateTable();
      UpdateAttributeTypeVariableNameIndex();
      CreateTimelineSummaryTable();
      // A new database gets timeline summaries for fixed template ids; an upgraded one gets
      // summaries built from the attribute types it already holds.
      if (IsCreatingNewDatabase)
      {
        CreateTimelineSummaryForAdmissionAssessment();
        CreateTimelineSummaryForDischargeAssessment();
        CreateTimelineSummaryForLowerLimbAssessment();
        CreateTimelineSummaryForVisitAssessment();
        CreateTimelineSummaryForWoundAssessment();
        // The last two templates are only added for this one upgrader type.
        if (UpgradeType == DatabaseUpgraderType.SilhouetteCentral)
        {
          CreateTimelineSummaryForHomeWoundAssessment();
          CreateTimelineSummaryForSilhouetteLiteAssessment();
        }
      }
      else
      {
        CreateTimelineSummariesForAllImageCaptures();
      }
      // Runs after the wound state, order and encounter links exist, because it maps those links
      // to attribute set types.
      AddTypeToAttributeSet();
      AddAssessmentTypeLinkToAttributeSet();
      // Draft copies are made before version zero, so the lazily captured active id lists hold
      // only original rows when the version-zero pass reuses them.
      CreateDraftAssessmentVersions();
      AddPublishDateToAttributeSet();
      // Both publish-date calls use one captured time. The first stamps every version-2 set still
      // lacking a date; the second, one second earlier, can only reach sets inserted in between
      // with a null date, since rows stamped by the first call fail its null test.
      var now = SystemTime.UtcNow();
      SetAttributeSetPublishDate(now);
      CreateVersionZeroForAssessmentsWithDeletedLookups();
      SetAttributeSetPublishDate(now.Subtract(TimeSpan.FromSeconds(1)));
      AddMinMaxVersionsToAssessmentAction();
      TrimVariableNames();
      UpdateWoundGraphTable();

      AddStatusToAssessmentActionTable();
      DropSlugIndexAndColumn();
      UpdateAssessmentTypeOrder();
      RenameScaledImageAndStructureFromMotionImageFormats();
      CreateDevice2DAnd3DImageFormats();
      // Runs after AddVersioningToClinicalExportTable so the nullable column it fills and tightens
      // already exists.
      MakeClinicalExportAssessmentTypeVersionColumnRequired();
      Create3DFileCleanupConfiguration();
      UpdateIdentityServerTo6Dot3ForCentral();
      Update2D3DImageQualityConfiguration();
      Update3DMobileMeasurementsConfigurationSettings();
      AddIndexesToAuditLogAction();
      AddRollbackColumnToAuditLogAction();
      AddJobIdColumnToImageSet();
      // These final clean-ups run after every link and note table has its new shape.
      CleanUpDeletedAttributeSetLinks();
      CleanUpPatientNotesForDeletedAssessmentTypes();

      return GetUpgradedSchemaVersion();
    }

    /// <summary>
    /// Soft-deletes each active PatientNote whose assessment type or version is deleted, and with
    /// it that note's still-active PatientAttribute rows; one pair of updates runs per note id
    /// found.
    /// </summary>
    private void CleanUpPatientNotesForDeletedAssessmentTypes()
    {
      var rows = ExecuteQuery(
        "select pn.id from PatientNote pn " +
        "inner join AssessmentTypeVersion atv on atv.id = pn.assessmentTypeVersionFk " +
        "inner join AssessmentType at on at.id = atv.assessmentTypeFk " +
        "where pn.isdeleted = 0 and (at.isdeleted = 1 or atv.isdeleted = 1)");
      foreach (var row in rows)
      {
        var id = (Guid) row[0];
        Log.InfoFormat("Deleting PatienNote '{0}' as the assessment type is deleted", id);
        ExecuteNonQuery(string.Format("update PatientNote set isDeleted = 1 where id = '{0}'", id));
        ExecuteNonQuery(string.Format("update PatientAttribute set isDeleted = 1 where patientNoteFk = '{0}' and isdeleted = 0", id));
      }
    }

    private void AddJobIdColumnToImageSet()
    {
      // Adds a nullable nvarchar(50) featureMatchingJobId column to SurfaceModelImageSet only when
      // it is missing.
      if (!ColumnExists("SurfaceModelImageSet", "featureMatchingJobId"))
      {
        CreateColumn("SurfaceModelImageSet", "featureMatchingJobId", "nvarchar(50)");
      }
    }

    /// <summary>
    /// Soft-deletes each active link row in AttributeSetAssessmentTypeVersion whose attribute set
    /// is already deleted, issuing one update per link id.
    /// </summary>
    private void CleanUpDeletedAttributeSetLinks()
    {
      var asetsWithADeletedAssessmentType = ExecuteQuery("select asatv.id from AttributeSetAssessmentTypeVersion asatv " + 
                                                         "inner join AttributeSet aset on aset.id = asatv.attributeSetFk " +
                                                         "where asatv.isdeleted = 0 and aset.isDeleted = 1");
      foreach (var row in asetsWithADeletedAssessmentType)
      {
        var id = (Guid) row[0];
        ExecuteNonQuery(string.Format("update AttributeSetAssessmentTypeVersion set isDeleted = 1 where id = '{0}'", id));
      }
    }

    /**
     * Mark existing deleted attribute type notes to be deleted.
     * If an attribute (any type) has a note added and then it is deleted
     * the note record does not get deleted.  For scenarios such as this we need
     * to ensure the local notes are migrated correctly
     */
    private void MarkDeletedAttributeTypeNotesDeleted()
    {
      // First pass: active patient attributes whose attribute type or containing attribute set is
      // deleted are soft-deleted and logged one by one.
      var patientAttributesWithADeletedAttribute = ExecuteQuery("select pa.id from PatientAttribute pa inner join AttributeType at on at.id = pa.attributeTypefk inner join AttributeSet aset on aset.id = at.attributeSetFk where pa.isdeleted = 0 and (at.isdeleted = 1 or aset.isdeleted = 1)");
      foreach (var row in patientAttributesWithADeletedAttribute)
      {
        var id = (Guid)row[0];
        Log.InfoFormat("Deleting PatientAttribute '{0}' as the attributetype/set is deleted", id);
        ExecuteNonQuery(string.Format("update PatientAttribute set isdeleted = 1 where id = '{0}'", id));
      }

      // Second pass: an active patient attribute is soft-deleted when its set is linked only to
      // deleted assessment types. The NOT EXISTS keeps any attribute whose set still has an active
      // link to an active type; for example a set linked to one deleted and one live type is left
      // alone.
      var patientAttributesWithADeletedAssessmentType = ExecuteQuery(
        "select pa.id from PatientAttribute pa " +
        "inner join AttributeType at on at.id = pa.attributeTypefk " +
        "inner join AttributeSet aset on aset.id = at.attributeSetFk " +
        "inner join AttributeSetAssessmentType asat on asat.attributeSetFk = aset.id and asat.isdeleted = 0 " +
        "inner join AssessmentType atype on asat.assessmentTypeFk = atype.id " +
        "where pa.isdeleted = 0 and atype.isdeleted = 1 " +
        "and not exists (select 1 from AttributeSetAssessmentType asat2 " +
        "inner join AssessmentType atype2 on asat2.assessmentTypeFk = atype2.id " +
        "where asat2.attributeSetFk = aset.id and asat2.isdeleted = 0 and atype2.isdeleted = 0)");
      foreach (var row in patientAttributesWithADeletedAssessmentType)
      {
        var id = (Guid)row[0];
        Log.InfoFormat("Deleting PatientAttribute '{0}' as the assessmenttype is deleted", id);
        ExecuteNonQuery(string.Format("update PatientAttribute set isdeleted = 1 where id = '{0}'", id));
      }


      // Third pass applies the first rule to wound attributes; there is no assessment type pass
      // for them.
      var woundAttributesWithADeletedAttribute = ExecuteQuery("select wa.id from WoundAttribute wa inner join AttributeType at on at.id = wa.attributeTypeFk inner join AttributeSet aset on aset.id = at.attributeSetFk where wa.isdeleted = 0 and (at.isdeleted = 1 or aset.isdeleted = 1)");
      foreach (var row in woundAttributesWithADeletedAttribute)
      {
        var id = (Guid)row[0];
        Log.InfoFormat("Deleting WoundAttribute '{0}' as the attributetype/set is deleted", id);
        ExecuteNonQuery(string.Format("update WoundAttribute set isdeleted = 1 where id = '{0}'", id));
      }
    }

    private void AddRollbackColumnToAuditLogAction()
    {
      // Adds AuditLogAction.rolledBack as a non-nullable bit, passing 0 as its default value.
      CreateColumn("AuditLogAction", "rolledBack", "bit", TableColumnNull.NotNullable, "0");
    }

    private void AddIndexesToAuditLogAction()
    {
      // Guarded by name, so a rerun does not try to create the index twice.
      if (IndexExists("IX_AuditLogAction_objectId_actionDate") == false)
      {
        ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_AuditLogAction_objectId_actionDate] ON [dbo].AuditLogAction (objectId, actionDate);");
      }
    }

    /// <summary>
    /// Builds version zero: for attribute sets that own deleted lookups, a published and already
    /// retired copy of the definition in which those lookups are live again, then moves stored data
    /// still using a deleted lookup text onto that copy.
    /// </summary>
    private void CreateVersionZeroForAssessmentsWithDeletedLookups()
    {
      // A new database has no stored data to move.
      if (IsCreatingNewDatabase) { return; }

      //quick check to see if we already have the version zero's - in case there has been an upgrade and then merge down (updated code)
      var alreadyDoneThis = this.ExecuteScalar<int>("select count(*) from AssessmentTypeVersion where definitionVersion = 0");
      if (alreadyDoneThis > 0)
      {
        return;
      }

      // Each row is one deleted lookup whose attribute type and set are still active; the NOT
      // clause leaves out one specific lookup row, matched by both its id and its change time.
      var rows = ExecuteQuery("select aset.id, at.id, al.text from AttributeLookup al " +
                              "inner join AttributeType at on at.id = al.attributeTypeFk and at.isDeleted = 0 " +
                              "inner join AttributeSet aset on aset.id = at.attributeSetFk and aset.isDeleted = 0 " +
                              "where al.isDeleted = 1 " +
                              "and not (al.id = 'F6982FDA-0E30-DC11-AEAD-0017A4363EE8' and al.serverChangeDate = '2012-07-11 10:26:21.600')");

      // Groups deleted lookup texts first by set and then by type. For example rows (S1,T1,'A'),
      // (S1,T1,'B') and (S1,T2,'C') become one set S1 holding types T1 with ['A','B'] and T2 with
      // ['C'].
      var attributeSetsWithDeletedLookups = rows
        .Select(row => new {AttributeSetId = (Guid) row[0], AttributeTypeId = (Guid) row[1], Text = (string) row[2]})
        .GroupBy(data => data.AttributeSetId)
        .Select(group => new VersionZeroAttributeSet(group.Key,
          group.GroupBy(g => g.AttributeTypeId)
            .Select(group2 => new VersionZeroAttributeType(group2.Key, group2.Select(g => g.Text).ToList()))
            .ToList())).ToList();

      //for each attribute set that includes one of these attribute lookups find assessments/orders/encounter
      //group by attributeset, and then create a new attribute set for 'version-zero' and find all assessments/order/encounters
      //that have the lookup

      foreach (var versionZeroAttributeSet in attributeSetsWithDeletedLookups)
      {
        // Finds the assessment types whose active versions link this set through an active link
        // row; a set used by none is not cloned, and its AssessmentTypeIds becomes an empty list.
        var assessmentTypeRows = ExecuteQuery("select atv.assessmentTypeFk from AssessmentTypeVersion atv inner join AttributeSetAssessmentTypeVersion asatv " +
                                              "on asatv.assessmentTypeVersionFk = atv.id and asatv.isDeleted = 0 " + 
                                              "where atv.isDeleted = 0 and asatv.attributeSetFk = @attributeSetId", new Dictionary<string, object>{{"@attributeSetId", versionZeroAttributeSet.AttributeSetId}});

        versionZeroAttributeSet.AssessmentTypeIds = assessmentTypeRows.Select(row => (Guid) row[0]).ToList();
        if (versionZeroAttributeSet.AssessmentTypeIds.Any())
        {
          // Clones the set, its active types, all their lookups with isDeleted cleared, their
          // image capture validations and the set's validations, recording each new id in
          // versionZeroIdMap.
          CloneAttributeSet(versionZeroAttributeSet.AttributeSetId, CloneType.VersionZero);
        }
      }

      // Each assessment type is cloned once even when several of its sets have deleted lookups.
      var assessmentTypesToClone = attributeSetsWithDeletedLookups.SelectMany(vz => vz.AssessmentTypeIds).Distinct().ToList();
      if (assessmentTypesToClone.Any())
      {
        // Only after the set clones: every id not cloned is mapped to itself, so later GetMappedId
        // calls succeed and point uncloned references at the original rows.
        AddMissingTablesIdsToVersionZeroMap("AttributeSet");
        AddMissingTablesIdsToVersionZeroMap("AttributeType");
        AddMissingTablesIdsToVersionZeroMap("AttributeLookup");

        // Versions come first because MigrateToVersionZero looks up the definitionVersion 0 row
        // and CloneTimelineSummaries only copies summaries whose version is already in the map.
        CloneVersionZeroAssessmentTypeVersions(assessmentTypesToClone);
        CloneWoundStateDisplay(CloneType.VersionZero);
        CloneAssessmentData(attributeSetsWithDeletedLookups);
        CloneTimelineSummaries(CloneType.VersionZero);
      }
    }

    /// <summary>
    /// Collects, per kind of record, the ids whose stored value still contains a deleted lookup
    /// text of a version-zero attribute type, removes duplicates, and moves each onto version zero.
    /// Wound state values are checked twice: one tied to a series marks that series, which
    /// MigrateAssessmentToVersionZero moves, while one without a series is moved on its own.
    /// </summary>
    private void CloneAssessmentData(IEnumerable<VersionZeroAttributeSet> versionZeroAttributeSets)
    {
      var attributeTypes =
        versionZeroAttributeSets.SelectMany(set => set.AttributeTypesWithDeletedLookups)
          .ToList();

      var activeAssessmentsToClone = new List<Guid>();
      var activePatientNotesToClone = new List<Guid>();
      var activeEncountersToClone = new List<Guid>();
      var activeOrdersToClone = new List<Guid>();
      var activeWoundStatesToClone = new List<Guid>();

      foreach (var attributeType in attributeTypes)
      {
        // Each query returns an owner id and a stored value; GetDataToClone keeps the id when the
        // value shares a text with the deleted lookups.
        activeAssessmentsToClone.AddRange(GetDataToClone(attributeType, "select seriesFk, value from WoundAttribute where isDeleted = 0 and attributeTypeFk = '{0}'"));
        activePatientNotesToClone.AddRange(GetDataToClone(attributeType, "select patientNoteFk, value from PatientAttribute where isDeleted = 0 and attributeTypeFk = '{0}'"));
        activeEncountersToClone.AddRange(GetDataToClone(attributeType, "select encounterFk, value from EncounterAttribute where isDeleted = 0 and attributeTypeFk = '{0}'"));
        activeOrdersToClone.AddRange(GetDataToClone(attributeType, "select orderFk, value from OrderAttribute where isDeleted = 0 and attributeTypeFk = '{0}'"));
        // Series-less wound states count when either one of their attribute values or the text of
        // their own lookup matches.
        activeWoundStatesToClone.AddRange(GetDataToClone(attributeType, "select wsa.woundStateFk, wsa.value from WoundStateAttribute wsa " +
                                                                        "inner join WoundState ws on wsa.woundStateFk = ws.id " +
                                                                        "where wsa.isDeleted = 0 and ws.isDeleted = 0 and ws.seriesFk is null and attributeTypeFk = '{0}'"));
        activeWoundStatesToClone.AddRange(GetDataToClone(attributeType, "select ws.id, al.text from WoundState ws " +
                                                                        "inner join AttributeLookup al on al.id = ws.attributeLookupFk " +
                                                                        "where ws.isDeleted = 0 and ws.seriesFk is null and al.attributeTypeFk = '{0}'"));
        // Wound states attached to a series mark the series instead, so they are moved together
        // with that assessment.
        activeAssessmentsToClone.AddRange(GetDataToClone(attributeType, "select ws.seriesFk, wsa.value from WoundStateAttribute wsa " +
                                                                        "inner join WoundState ws on wsa.woundStateFk = ws.id " +
                                                                        "where wsa.isDeleted = 0 and ws.isDeleted = 0 and ws.seriesFk is not null and wsa.attributeTypeFk = '{0}'"));
        activeAssessmentsToClone.AddRange(GetDataToClone(attributeType, "select ws.seriesFk, al.text from WoundState ws " +
                                                                        "inner join AttributeLookup al on al.id = ws.attributeLookupFk " +
                                                                        "where ws.isDeleted = 0 and ws.seriesFk is not null and al.attributeTypeFk = '{0}'"));
      }

      // One id can be found through several attribute types or queries; Distinct keeps each
      // migration to a single run.
      activeAssessmentsToClone = activeAssessmentsToClone.Distinct().ToList();
      activePatientNotesToClone = activePatientNotesToClone.Distinct().ToList();
      activeEncountersToClone = activeEncountersToClone.Distinct().ToList();
      activeOrdersToClone = activeOrdersToClone.Distinct().ToList();
      activeWoundStatesToClone = activeWoundStatesToClone.Distinct().ToList();

      foreach (var guid in activeAssessmentsToClone)
      {
        MigrateAssessmentToVersionZero(guid);
      }

      foreach (var patientNoteId in activePatientNotesToClone)
      {
        MigrateToVersionZero(patientNoteId, "PatientNote", "PatientAttribute");
      }

      foreach (var encounter in activeEncountersToClone)
      {
        MigrateToVersionZero(encounter, "Encounter", "EncounterAttribute");
      }

      foreach (var order in activeOrdersToClone)
      {
        MigrateToVersionZero(order, "Order", "OrderAttribute");
      }

      foreach (var woundState in activeWoundStatesToClone)
      {
        MigrateWoundStateToVersionZero(woundState);
      }
    }

    /// <summary>
    /// MigrateToVersionZero won't update the attributeLookup if the wound state is a non-series record
    /// </summary>
    private void MigrateWoundStateToVersionZero(Guid woundStateId)
    {
      // Wound states with a series are left to MigrateAssessmentToVersionZero; only series-less
      // ones are moved here, both their version and their lookup.
      var seriesFk = this.ExecuteScalar<object>(string.Format("select seriesFk from WoundState where id = '{0}'", woundStateId));
      if (seriesFk == null || seriesFk == DBNull.Value)
      {
        MigrateToVersionZero(woundStateId, "WoundState", "WoundStateAttribute");

        // The wound state's own lookup is repointed through versionZeroIdMap, where an uncloned
        // lookup maps to itself. Any row count other than one stops the upgrade with an exception.
        var rows = ExecuteQuery(string.Format("select attributeLookupFk from WoundState where id = '{0}'", woundStateId));
        if (rows.Length == 1)
        {
          var row = rows[0];
          var lookupId = (Guid) row[0];
          var newLookupId = GetMappedId(lookupId, CloneType.VersionZero);
          ExecuteNonQuery(string.Format("update WoundState set attributeLookupFk = '{0}' where id = '{1}'", newLookupId, woundStateId));
        }
        else
        {
          throw new ApplicationException(string.Format("Unable to find expected woundstate row '{0}'", woundStateId));
        }
      }
    }

    private void MakeClinicalExportAssessmentTypeVersionColumnRequired()
    {
      // COLUMNPROPERTY returns 1 while the column allows null, so the fill and ALTER are skipped
      // once it no longer does. Nulls are filled with the same id as WoundStateAssessmentTypeId
      // before the column is altered.
      var isNullable = this.ExecuteScalar<int>($"SELECT COLUMNPROPERTY(OBJECT_ID('dbo.ClinicalExport', 'U'), 'assessmentTypeVersionFk', 'AllowsNull');");
      if (isNullable == 1)
      {
        ExecuteNonQuery("update ClinicalExport set assessmentTypeVersionFk = 'CE64FA35-9CC6-4D6A-9A7B-C97761681EFC' where assessmentTypeVersionFk is null");
        AlterColumn("ClinicalExport", "assessmentTypeVersionFk", "uniqueidentifier", true);
      }
    }

    /// <summary>
    /// Moves one Series row, its wound attributes, its active wound state and that state's
    /// attributes onto version zero.
    /// </summary>
    private void MigrateAssessmentToVersionZero(Guid assessmentId)
    {
      // Read before MigrateToVersionZero overwrites Series.assessmentTypeVersionFk, so the wound
      // state below can be given the version zero of the series' original type.
      var assessmentTypeVersionId = this.ExecuteScalar<Guid>(string.Format("select assessmentTypeVersionFk from Series where id = '{0}'", assessmentId));

      MigrateToVersionZero(assessmentId, "Series", "WoundAttribute");

      //update the wound state we cloned that matches
      var rows = ExecuteQuery(string.Format("select id, attributeLookupFk from WoundState where seriesFk = '{0}' and isDeleted = 0", assessmentId));
      // A series has zero or one active wound state: one is repointed to the mapped lookup and the
      // version zero, none needs nothing, and more stops the upgrade.
      if (rows.Length == 1)
      {
        var row = rows[0];
        var woundStateId = (Guid) row[0];
        var lookupId = (Guid) row[1];
        var newLookupId = GetMappedId(lookupId, CloneType.VersionZero);
        var newAssessmentTypeVersionId = GetVersionZeroAssessmentTypeVersionId(assessmentTypeVersionId);
        ExecuteNonQuery(string.Format("update WoundState set assessmentTypeVersionFk = '{0}', attributeLookupFk = '{1}' where id = '{2}'", newAssessmentTypeVersionId, newLookupId, woundStateId));
      }
      else if (rows.Length > 1)
      {
        throw new ApplicationException(string.Format("Assessment ('{0}') has more than 1 wound state record.", assessmentId));
      }

      //now update any woundstateattribute rows for active wound state that point at a deleted attribute type
      rows = ExecuteQuery(string.Format("select wsa.id, wsa.attributeTypeFk from WoundStateAttribute wsa" +
        " inner join WoundState ws on wsa.woundStateFk = ws.id" +
        " where wsa.isDeleted = 0 and ws.isDeleted = 0 and ws.seriesFk = '{0}'"
        , assessmentId));
      // Rows whose attribute type has a map entry are repointed; identity entries rewrite the same
      // id, and types absent from the map are left as they are.
      foreach (var row in rows)
      {
        var id = (Guid) row[0];
        var typeId = (Guid) row[1];
        Guid replacement;
        if (versionZeroIdMap.TryGetValue(typeId, out replacement))
        {
          ExecuteNonQuery(string.Format("update WoundStateAttribute set attributeTypeFk = '{0}' where id = '{1}'", replacement, id));
        }
      }
    }

    /// <summary>
    /// Finds the definitionVersion 0 row of whichever assessment type owns the given version,
    /// through a subquery on that version's assessmentTypeFk.
    /// </summary>
    private Guid GetVersionZeroAssessmentTypeVersionId(Guid activeAssessmentTypeVersionId)
    {
      return this.ExecuteScalar<Guid>(string.Format("select id from AssessmentTypeVersion where definitionVersion = 0 and assessmentTypeFk = (select assessmentTypeFk from AssessmentTypeVersion where id = '{0}')" , activeAssessmentTypeVersionId));
    }

    /// <summary>
    /// Repoints a parent row (Series, PatientNote, Encounter, Order or WoundState) from its current
    /// version to the version zero of the same assessment type, then repoints its active attribute
    /// rows to the cloned attribute types.
    /// </summary>
    private void MigrateToVersionZero(Guid rowId, string parentTable, string attributeTable)
    {
      var activeAssessmentTypeVersionId = this.ExecuteScalar<Guid>(string.Format("select assessmentTypeVersionFk from [{0}] where id = '{1}'", parentTable, rowId));
      var versionZeroAssessmentTypeVersionId = GetVersionZeroAssessmentTypeVersionId(activeAssessmentTypeVersionId);
      ExecuteNonQuery(string.Format("update [{0}] set assessmentTypeVersionFk = '{1}' where id = '{2}'", parentTable, versionZeroAssessmentTypeVersionId, rowId));

      // The link column is the parent name plus Fk, so PatientNote gives PatientNoteFk. Table
      // names are bracketed because Order is a reserved word in SQL Server.
      var parentFk = parentTable + "Fk";
      var attributeRows = ExecuteQuery(string.Format("select id, attributeTypeFk from {0} where isDeleted = 0 and [{1}] = '{2}'", attributeTable, parentFk, rowId));
      foreach (var attributeRow in attributeRows)
      {
        var attributeRowId = (Guid) attributeRow[0];
        var typeId = (Guid) attributeRow[1];
        Guid replacement;
        if (versionZeroIdMap.TryGetValue(typeId, out replacement))
        {
          ExecuteNonQuery(string.Format("update {0} set attributeTypeFk = '{1}' where id = '{2}'", attributeTable, replacement, attributeRowId));
        }
      }
    }

    /// <summary>
    /// Returns the owner ids of rows whose value, split on ';' with empty parts dropped, shares at
    /// least one text with the type's deleted lookups. For example 'Red;;Blue' splits to
    /// ['Red','Blue'] and matches TextValues ['Blue']; null or empty values are skipped. Intersect
    /// uses plain string equality, so case and spacing must agree.
    /// </summary>
    private IReadOnlyList<Guid> GetDataToClone(VersionZeroAttributeType versionZeroAttributeType, string queryFormat)
    {
      var query = string.Format(queryFormat, versionZeroAttributeType.AttributeTypeId);
      var dataToClone = new List<Guid>();

      var rows = ExecuteQuery(query);

      foreach (var row in rows)
      {
        var id = (Guid) row[0];
        var woundAttributeText = (string) row[1];

        if (string.IsNullOrEmpty(woundAttributeText)) { continue; }

        var woundAssessmentValues = woundAttributeText.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
        var intersectedValues = versionZeroAttributeType.TextValues.Intersect(woundAssessmentValues);
        if (intersectedValues.Any())
        {
          dataToClone.Add(id);
        }
      }

      return dataToClone;
    }

    /// <summary>
    /// Clones, for each assessment type, its definitionVersion 1 row as version zero along with its
    /// link rows.
    /// </summary>
    private void CloneVersionZeroAssessmentTypeVersions(IEnumerable<Guid> assessmentTypesToClone)
    {
      foreach (var assessmentTypeToClone in assessmentTypesToClone)
      {
        CloneAssessmentTypeVersion(assessmentTypeToClone, CloneType.VersionZero);
      }
    }

    /// <summary>
    /// Adds an identity entry for every id in the table, deleted and draft rows included, unless
    /// the id already maps to a version-zero clone; existing entries are never overwritten.
    /// </summary>
    private void AddMissingTablesIdsToVersionZeroMap(string tableName)
    {
      var rows = ExecuteQuery("select id from " + tableName);
      foreach (var row in rows)
      {
        var id = (Guid) row[0];
        if (!versionZeroIdMap.ContainsKey(id))
        {
          versionZeroIdMap[id] = id;
        }
      }
    }

    /// <summary>
    /// One attribute type and the texts of its deleted lookups, as grouped in
    /// CreateVersionZeroForAssessmentsWithDeletedLookups; GetDataToClone matches stored values
    /// against these texts.
    /// </summary>
    class VersionZeroAttributeType
    {
      public VersionZeroAttributeType(Guid attributeTypeId, IReadOnlyList<string> textValues)
      {
        AttributeTypeId = attributeTypeId;
        TextValues = textValues ?? throw new ArgumentNullException("textValues");
      }

      public Guid AttributeTypeId { get; }
      public IReadOnlyList<string> TextValues { get; }
    }

    /// <summary>
    /// One attribute set with deleted lookups, its affected attribute types, and the assessment
    /// types whose active versions use it. AssessmentTypeIds is the only settable member and is
    /// filled after construction.
    /// </summary>
    class VersionZeroAttributeSet
    {
      public VersionZeroAttributeSet(Guid attributeSetId, IReadOnlyList<VersionZeroAttributeType> attributeTypeIdsWithDeletedLookups)
      {
        AttributeSetId = attributeSetId;
        AttributeTypesWithDeletedLookups =
          attributeTypeIdsWithDeletedLookups ?? throw new ArgumentNullException("attributeTypeIdsWithDeletedLookups");
      }

      public Guid AttributeSetId { get; }
      public IReadOnlyList<VersionZeroAttributeType> AttributeTypesWithDeletedLookups { get; }
      public IReadOnlyList<Guid> AssessmentTypeIds { get; set; }
    }

    /// <summary>
    /// Selects the id map, id seed, version type and definition version a clone uses: Draft gives
    /// definitionVersion -1 and versionType 3, VersionZero gives 0 and 1.
    /// </summary>
    private enum CloneType
    {
      Draft = 0,
      VersionZero = 1
    }

    private void FixDefaultAttributeSetValidationExpressions()
    {
      // Both replacements turn an IsNull call given a quoted variable name into one given the bare
      // name; only rows with exactly the old text change.
      UpdateAttributeSetValidation("HasNoValue(current_cigarette_consumption) || IsNull(\'smoking_history\', \'\') == \'Smoker\'",
        "HasNoValue(current_cigarette_consumption) || IsNull(smoking_history, \'\') == \'Smoker\'");
      UpdateAttributeSetValidation("!((IsNull(\'smoking_history\', \'\') == \'Never Smoked\' || IsNull(\'smoking_history\', \'\') == \'Past smoker\') && HasValue(current_cigarette_consumption))",
        "!((IsNull(smoking_history, \'\') == \'Never Smoked\' || IsNull(smoking_history, \'\') == \'Past smoker\') && HasValue(current_cigarette_consumption))");
    }

    /// <summary>
    /// Parameterised exact-text replacement of one validation expression; nothing changes when no
    /// row matches.
    /// </summary>
    private void UpdateAttributeSetValidation(string oldExpression, string newExpression)
    {
      var arguments = new Dictionary<string, object>
      {
        {"@newExpression", newExpression},
        {"@oldExpression", oldExpression}
      };
      ExecuteNonQuery(@"update [AttributeSetValidation] set validationExpression = @newExpression where validationExpression = @oldExpression", arguments);
    }

    private void AddAssessmentTypeRetiredColumn()
    {
      if (!ColumnExists("AssessmentTypeVersion", "retiredDate"))
      {
        CreateColumn("AssessmentTypeVersion", "retiredDate", "datetime", TableColumnNull.Nullable);
      }
    }

    private void RenameScaledImageAndStructureFromMotionImageFormats()
    {
      // Renames the descriptions of the two existing image formats selected by their ImageType
      // values.
      var update2D = string.Format(
        @"UPDATE dbo.ImageFormat SET [description] = '{0}' WHERE format = {1}",
        "SilhouetteCentral 2D",
        (int) ImageType.ScaledImage);
      ExecuteNonQuery(update2D);

      var update3D = string.Format(
        @"UPDATE dbo.ImageFormat SET [description] = '{0}' WHERE format = {1}",
        "SilhouetteCentral 3D",
        (int) ImageType.Central3D);
      ExecuteNonQuery(update3D);
    }

    private void CreateDevice2DAnd3DImageFormats()
    {
      Guid device2DFormatId = new Guid("14cdacf1-3c5c-4763-850f-fc578e52b0ef");
      
      Guid device3DFormatId = new Guid("763ee657-ae03-4974-a119-7c347c934609");
      // Only the 2D id is checked: if it exists both inserts are skipped, otherwise both rows are
      // inserted with tracing allowed and laser detection and bucket display off.
      if (this.ExecuteScalar<int>(
            string.Format(
              "select COUNT(*) from dbo.ImageFormat where id = '{0}'",
              device2DFormatId)) > 0)
      {
        return;
      }

      Dictionary<string, object> arguments2D = new Dictionary<string, object>
                                                 {
                                                   {"id", device2DFormatId},
                                                   {"format", (int) ImageType.Device2D},
                                                   {"description", "Device 2D"}
                                                 };

      var arguments3D = new Dictionary<string, object>
                          {
                            {"id", device3DFormatId},
                            {"format", (int) ImageType.Device3D},
                            {"description", "Device 3D"}
                          };

      var insert = @"INSERT INTO dbo.ImageFormat ( id, [format], allowTracing, hasLaserDetection, showInBucket, [description])
VALUES ( @id, @format, 1, 0, 0, @description )";
      ExecuteNonQuery(insert, arguments2D);
      ExecuteNonQuery(insert, arguments3D);
    }

    private void DropSlugIndexAndColumn()
    {
      if (ColumnExists("AssessmentType", "slug"))
      {
        // The index is dropped first because SQL Server refuses to drop a column an index still
        // uses.
        DropIndex("AssessmentType", "IX_AssessmentType_Slug");
        DropColumn("AssessmentType", "slug");
      }
    }

    private void AddStatusToAssessmentActionTable()
    {
      // Maps enabled 1 to status 1 and enabled 0 to status 2, tightens status to not null, then
      // drops enabled; all of it sits inside the existence check, so a rerun does nothing.
      if (!ColumnExists("AssessmentAction", "status"))
      {
        CreateColumn("AssessmentAction", "status", "smallint", TableColumnNull.Nullable); //sql server doesn't allow enum = 0 to be non null so we need to deal with this (test data anyway)
        ExecuteNonQuery("Update AssessmentAction set status = 1 where enabled = 1");
        ExecuteNonQuery("Update AssessmentAction set status = 2 where enabled = 0");
        AlterColumn("AssessmentAction", "status", "smallint", TableColumnNull.NotNullable);

        DropColumn("AssessmentAction", "enabled");
      }
    }

    private void UpdateAssessmentTypeOrder()
    {
      //must happen after clinical export changed, but before assessmenttype related tables changed schema

      var assessmentTypeOrderList = ExecuteQuery("select id, orderIndex from AssessmentType where type = 1 or type = 2 and isDeleted = 0 order by type, orderIndex");
      // orderIndex is rewritten as one running count 0, 1, 2 in the query's order, touching only
      // rows that differ; stored indexes 0, 2, 5 become 0, 1, 2 and only the last two rows are
      // updated. The count is not reset between types.
      var index = 0;
      foreach (var assessmentTypeRow in assessmentTypeOrderList)
      {
        var id = (Guid) assessmentTypeRow[0];
        var orderIndex = (int) assessmentTypeRow[1];
        if (index != orderIndex)
        {
          var arguments = new Dictionary<string, object> {{"@orderIndex", index}, {"@id", id}};
          ExecuteNonQuery("update AssessmentType set orderIndex = @orderIndex where id = @id", arguments);
        }
        index++;
      }
    }

    private void UpdateWoundGraphTable()
    {
      // Replaces WoundGraph.attributeTypeFk by the referenced type's attributeTypeKey: add, fill
      // through a correlated subquery, make not null, then drop the foreign key before the column
      // it constrains.
      if (!ColumnExists("WoundGraph", "attributeTypeKey"))
      {
        CreateColumn("WoundGraph", "attributeTypeKey", "uniqueidentifier");
        ExecuteNonQuery("UPDATE WoundGraph SET attributeTypeKey = (SELECT attributeTypeKey FROM AttributeType where AttributeType.id = WoundGraph.attributeTypeFk)");
        AlterColumn("WoundGraph", "attributeTypeKey", "uniqueidentifier", TableColumnNull.NotNullable);
        DropConstraint("WoundGraph", "FK_WoundGraph_AttributeType");
        DropColumn("WoundGraph", "attributeTypeFk");
      }
    }

    private void AddAssessmentTypeLinkToAttributeSet()
    {
      // Possibility for column to already exist if
      // we are upgrading from Pre-Production version
      // (where column was originally added to AttributeSet)
      if (ColumnExists("AttributeSet", "patientNoteAssessmentTypeFk"))
      {
        return;
      }

      // Nullable link from an attribute set to its patient note assessment type.
      CreateColumn("AttributeSet", "patientNoteAssessmentTypeFk", "uniqueidentifier");

      // Setup the dependent column's value.
      string findPatientNoteAssessmentTypeFkSql = "select distinct aset.id, at.id from AttributeSet aset " +
                                                            "inner join AttributeSetAssessmentTypeVersion asat on asat.attributeSetFk = aset.id " +
                                                            "inner join AssessmentTypeVersion atv on atv.id = asat.assessmentTypeVersionFk " +
                                                            "inner join AssessmentType at on at.id = atv.assessmentTypeFk where at.type = 0";
      // For each set linked through any version to an assessment type of type 0, stores that
      // type's id; if one set links several such types, whichever row is processed last wins.
      object[][] patientNoteAt = ExecuteQuery(findPatientNoteAssessmentTypeFkSql);

      foreach (object[] patientNoteAtTuple in patientNoteAt)
      {
        Guid assessmentSetId = (Guid)patientNoteAtTuple[0];
        Guid assessmentTypeId = (Guid) patientNoteAtTuple[1];
        ExecuteQuery(String.Format("update AttributeSet set patientNoteAssessmentTypeFk = '{0}' where id = '{1}'", assessmentTypeId, assessmentSetId));
      }

      // Create Indexes and Foreign Keys
      ExecuteNonQuery(@"ALTER TABLE [dbo].[AttributeSet] WITH CHECK ADD CONSTRAINT [FK_AttributeSet_patientNoteAssessmentTypeFk] FOREIGN KEY([patientNoteAssessmentTypeFk]) REFERENCES [dbo].[AssessmentType] ([id])");
      ExecuteNonQuery(@"ALTER TABLE [dbo].[AttributeSet] CHECK CONSTRAINT [FK_AttributeSet_patientNoteAssessmentTypeFk]");
      ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_AttributeSet_patientNoteAssessmentTypeFk] ON [dbo].[AttributeSet]([patientNoteAssessmentTypeFk] ASC)");
    }


    //depends on new assessment types being already created
    private void AddTypeToAttributeSet()
    {
      if (ColumnExists("AttributeSet", "type"))
      {
        return;
      }

      CreateColumn("AttributeSet", "type", "smallint", TableColumnNull.Nullable);

      // One row per link between a set and a version, so a set linked several times is updated
      // once per link.
      string selectSql = "select aset.id, at.type, at.id from AttributeSet aset " +
                         "inner join AttributeSetAssessmentTypeVersion asat on asat.attributeSetFk = aset.id " +
                         "inner join AssessmentTypeVersion atv on atv.id = asat.assessmentTypeVersionFk " +
                         "inner join AssessmentType at on at.id = atv.assessmentTypeFk";
      object[][] assessmentTuples = ExecuteQuery(selectSql);

      foreach (object[] assessmentTuple in assessmentTuples)
      {
        Guid assessmentSetId = (Guid) assessmentTuple[0];
        int assessmentTypeType = (int) assessmentTuple[1];
        Guid assessmentTypeId = (Guid) assessmentTuple[2];
        // The three fixed assessment types decide the set type first, whatever their own type
        // column holds.
        if (assessmentTypeId == WoundStateAssessmentTypeId)
        {
          ExecuteNonQuery(string.Format("update AttributeSet set type = {0} where id = '{1}'", (int)Domain.AttributeSetType.WoundState, assessmentSetId));
          continue;
        }
        if (assessmentTypeId == OrderAssessmentTypeId)
        {
          ExecuteNonQuery(string.Format("update AttributeSet set type = {0} where id = '{1}'", (int)Domain.AttributeSetType.Order, assessmentSetId));
          continue;
        }
        if (assessmentTypeId == EncounterAssessmentTypeId)
        {
          ExecuteNonQuery(string.Format("update AttributeSet set type = {0} where id = '{1}'", (int)Domain.AttributeSetType.Encounter, assessmentSetId));
          continue;
        }

        // Other types whose type value is at most the WoundState enum value pass that value to the
        // set. The set whose key is the fixed shared id is never overwritten here, so it keeps a
        // type from the fixed-type branches.
        if (assessmentTypeType <= (int)Domain.AssessmentType.Type.WoundState)
        {
          //attribute sets with id '31FD9717-B264-A8D5-9B0D-1B31007BAD98' can be linked to multiple assessment types
          //make sure we only update these attribute sets to where an order/encounter is not linked
          ExecuteNonQuery(string.Format("update AttributeSet set type = {0} where id = '{1}' and attributeSetKey <> '31FD9717-B264-A8D5-9B0D-1B31007BAD98'", assessmentTypeType, assessmentSetId));
        }
        else
        {
          //the CODE should be creating new attribute sets for the 3 new types, so there should be no conversion needed for these
          throw new Exception(String.Format("Unable to determine type for AttributeSet '{0}'", assessmentSetId));
        }
      }

      //now they all have a value we can safely alter
      AlterColumn("AttributeSet", "type", "smallint", TableColumnNull.NotNullable);
    }

    private void TrimVariableNames()
    {
      // Strips leading and trailing spaces from every variable name.
      ExecuteNonQuery("UPDATE AttributeType SET variableName = RTRIM(LTRIM(variableName))");
    }

    private void AddMinMaxVersionsToAssessmentAction()
    {
      // Both nullable columns are added together under one existence check on the first.
      if (!ColumnExists("AssessmentAction", "minDefinitionVersion"))
      {
        CreateColumn("AssessmentAction", "minDefinitionVersion", "int");
        CreateColumn("AssessmentAction", "maxDefinitionVersion", "int");
      }
    }

    private void AddPublishDateToAttributeSet()
    {
      if (!ColumnExists("AttributeSet", "publishDate"))
      {
        CreateColumn("AttributeSet", "publishDate", "datetime");
      }
    }

    /// <summary>
    /// Stamps only sets whose versionType is 2 and publishDate is null, so rows stamped by an
    /// earlier call keep their date.
    /// </summary>
    private void SetAttributeSetPublishDate(DateTime date)
    {
      var parameters = new Dictionary<string, object> {{"@date", date}};
      // Draft = 3 ==> Do not publish, do not set the date
      ExecuteNonQuery("UPDATE AttributeSet SET publishDate = @date WHERE publishDate is null and versionType = 2", parameters);
    }

    private void UpdateAttributeTypeVariableNameIndex()
    {
      DropIndex("AttributeType", "IX_AttributeType_VariableName");

      // Recreated without UNIQUE; draft and version-zero clones copy variableName from their
      // source, so the same name appears on several rows.
      ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_AttributeType_VariableName] ON [dbo].[AttributeType]([variableName] ASC)");
    }

    private void AddVersioningToWoundStateTable()
    {
      // Series-less wound states get the same id as WoundStateAssessmentTypeId and the rest take
      // their series' version, which needs AddVersioningToSeriesTable to have run; not null is
      // applied only after both fills.
      if (!ColumnExists("WoundState", "assessmentTypeVersionFk"))
      {
        CreateColumn("WoundState", "assessmentTypeVersionFk", "uniqueidentifier");
        ExecuteNonQuery(@"UPDATE WoundState SET assessmentTypeVersionFk = 'ce64fa35-9cc6-4d6a-9a7b-c97761681efc' WHERE seriesFk is null;");
        ExecuteNonQuery(@"UPDATE WoundState SET assessmentTypeVersionFk = (SELECT assessmentTypeVersionFk FROM Series where Series.id = WoundState.seriesFk) WHERE seriesFk is not null;");
        AlterColumn("WoundState", "assessmentTypeVersionFk", "uniqueidentifier", TableColumnNull.NotNullable);
        ExecuteNonQuery(@"ALTER TABLE [dbo].[WoundState] WITH CHECK ADD CONSTRAINT [FK_WoundState_AssessmentTypeVersion] FOREIGN KEY([assessmentTypeVersionFk]) REFERENCES [dbo].[AssessmentTypeVersion] ([id])");
        ExecuteNonQuery(@"ALTER TABLE [dbo].[WoundState] CHECK CONSTRAINT [FK_WoundState_AssessmentTypeVersion]");

        ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_WoundState_AssessmentTypeVersionFk] ON [dbo].[WoundState]([assessmentTypeVersionFk] ASC)");
      }
    }

    private void CreateWoundStateAssessmentType()
    {
      // Skipped when the wound state assessment type row already exists. The insert fills name,
      // description and slug, which later steps drop.
      var countOfRecordsRow = this.ExecuteScalar<int>("select count(*) from AssessmentType where id = 'ce64fa35-9cc6-4d6a-9a7b-c97761681efc'");
      if (countOfRecordsRow == 0)
      {
        //inserting immediately.  This has to exist before table creation
        var insertAssessmentType =
          @"insert into AssessmentType (id, name, description, type, orderIndex, applicationRights, slug) values('ce64fa35-9cc6-4d6a-9a7b-c97761681efc', 'Wound State', 'Wound State', 3, 0, 0, 'wound-state')";
        ExecuteNonQuery(insertAssessmentType);

        // Links the fixed shared attribute set to the new type through the old link table, which
        // RenameAttributeSetAssessmentTypeTable copies later.
        var insertAttributeSetAssessmentType =
          @"insert into AttributeSetAssessmentType(id, attributeSetFk, assessmentTypeFk, orderIndex) values ('e4aa58cc-8770-47ee-b73b-f329988d786a', '31FD9717-B264-A8D5-9B0D-1B31007BAD98', 'ce64fa35-9cc6-4d6a-9a7b-c97761681efc', 1)";
        ExecuteNonQuery(insertAttributeSetAssessmentType);
      }
    }

    private void AddWoundStateToWoundAssessments()
    {
      // Puts the fixed shared attribute set first in every version of a type-2 assessment type,
      // unless that set is already linked to any version other than the wound state one.
      var countRow =
        this.ExecuteScalar<int>(
          "SELECT Count(*) FROM AttributeSetAssessmentTypeVersion WHERE attributeSetFk = '31FD9717-B264-A8D5-9B0D-1B31007BAD98' and assessmentTypeVersionFk <> 'ce64fa35-9cc6-4d6a-9a7b-c97761681efc'");
      if (countRow == 0)
      {
        //find all wound assessment type versions after the wound state type (so select them all as there is none yet)
        var woundAssessmentTypeVersionsTuples = ExecuteQuery(@"SELECT atv.id FROM AssessmentTypeVersion atv INNER JOIN AssessmentType at on at.id = atv.assessmentTypeFk WHERE at.type = 2");

        //update by adding 1 to them
        foreach (object[] row in woundAssessmentTypeVersionsTuples)
        {
          var assessmentTypeVersionId = (Guid)row[0];

          var dic = new Dictionary<string, object>{{"@AssessmentTypeVersionId", assessmentTypeVersionId}};
          // Existing links shift down one place so the new link can take index 0; indexes 0, 1, 2
          // become 1, 2, 3.
          ExecuteNonQuery("UPDATE AttributeSetAssessmentTypeVersion SET orderIndex = orderIndex + 1 WHERE assessmentTypeVersionFk = @AssessmentTypeVersionId", dic);

          // The link id is seeded from the version id string, giving one link id per version.
          var id = GuidDeterministic.Create(assessmentTypeVersionId.ToString());
          dic["@Id"] = id;
          var query = "INSERT INTO AttributeSetAssessmentTypeVersion (id, attributeSetFk, assessmentTypeVersionFk, orderIndex) " +
                      "VALUES (@Id, '31FD9717-B264-A8D5-9B0D-1B31007BAD98', @AssessmentTypeVersionId, 0)";
          ExecuteNonQuery(query, dic);
        }
      }
    }

    private void AddVersioningToPatientAttributeTable()
    {
      // Moves PatientAttribute from pointing at Patient to pointing at PatientNote: add, fill
      // through UpdatePatientAttributeData, constrain, add a unique filtered index on note and
      // attribute type for undeleted rows, then drop the old key, index and column.
      if (!ColumnExists("PatientAttribute", "PatientNoteFk"))
      {
        CreateColumn("PatientAttribute", "patientNoteFk", "uniqueidentifier");
        UpdatePatientAttributeData();
        ExecuteNonQuery(@"ALTER TABLE [dbo].[PatientAttribute]  WITH CHECK ADD CONSTRAINT [FK_PatientAttribute_PatientNote] FOREIGN KEY([patientNoteFk]) REFERENCES [dbo].[PatientNote] ([id])");
        ExecuteNonQuery(@"ALTER TABLE [dbo].[PatientAttribute] CHECK CONSTRAINT [FK_PatientAttribute_PatientNote]");
        ExecuteNonQuery(@"CREATE UNIQUE NONCLUSTERED INDEX [IX_PatientAttribute_PatientNoteFk_AttributeTypeFk] ON [dbo].[PatientAttribute]([patientNoteFk] ASC, [attributeTypeFk] ASC) WHERE (isDeleted = 0) ON [PRIMARY];");
        DropConstraint("PatientAttribute", "FK_PatientAttribute_Patient");
        DropIndex("PatientAttribute", "IX_PatientAttribute_PatientFk");
        DropColumn("PatientAttribute", "patientFk");
      }
    }

    /// <summary>
    /// Every active patient gets a note for the fixed general version; then each patient attribute,
    /// deleted or not, is given the note for its patient and the version its set links to, creating
    /// that note on first use. Two attributes of one patient whose sets link the same version share
    /// one note.
    /// </summary>
    private void UpdatePatientAttributeData()
    {
      var patientNoteLookup = new Dictionary<PatientNoteKey, Guid>();
      var generalAssessmentTypeVersionId = new Guid("0B482D93-8013-4D78-A521-CBC2D8E8DED7");

      // Create a PatientNote referencing the 'General'
      // Patient Note for each Patient
      var generalPatients = ExecuteQuery("select id from patient where isDeleted = 0");
      foreach (object[] row in generalPatients)
      {
        var patientId = (Guid)row[0];
        var key = new PatientNoteKey(patientId, generalAssessmentTypeVersionId);
        var patientNoteId = InsertPatientNotes(key);
        patientNoteLookup[key] = patientNoteId;
      }

      // Update or create the PatientNote
      // for each patient attribute
      var rows = ExecuteQuery("select id, attributeTypeFk, patientFk from PatientAttribute");

      foreach (var row in rows)
      {
        var patientAttributeId = (Guid) row[0];
        var attributeTypeId = (Guid) row[1];
        var patientId = (Guid) row[2];
        // Throws unless the attribute's set has exactly one active version link.
        var assessmentTypeVersionId = GetAssessmentTypeVersionId(attributeTypeId);
        var key = new PatientNoteKey(patientId, assessmentTypeVersionId);

        Guid patientNoteId;
        if (!patientNoteLookup.TryGetValue(key, out patientNoteId))
        {
          patientNoteId = InsertPatientNotes(key);
          patientNoteLookup[key] = patientNoteId;
        }

        var arguments = new Dictionary<string, object>
        {
          {"@Id", patientAttributeId},
          {"@PatientNoteId", patientNoteId}
        };
        ExecuteNonQuery("UPDATE PatientAttribute SET patientNoteFk = @PatientNoteId WHERE id = @Id", arguments);
      }
    }

    /// <summary>
    /// Dictionary key of patient and version; as a struct its default equality compares both
    /// values.
    /// </summary>
    private struct PatientNoteKey
    {
      public PatientNoteKey(Guid patientId, Guid assessmentTypeVersionId)
      {
        PatientId = patientId;
        AssessmentTypeVersionId = assessmentTypeVersionId;
      }

      public Guid PatientId { get; }
      public Guid AssessmentTypeVersionId { get; }
    }

    /// <summary>
    /// Inserts a note whose id is seeded from 'patientId|versionId' and returns that id to the
    /// caller's lookup.
    /// </summary>
    private Guid InsertPatientNotes(PatientNoteKey key)
    {
      var patientNoteId = GuidDeterministic.Create($"{key.PatientId}|{key.AssessmentTypeVersionId}");
      var dictionary = new Dictionary<string, object>
      {
        {"@Id", patientNoteId},
        {"@PatientId", key.PatientId },
        {"@AssessmentTypeVersionId", key.AssessmentTypeVersionId}
      };
      ExecuteQuery("INSERT INTO PatientNote (id, patientFk, assessmentTypeVersionFk) VALUES (@Id, @PatientId, @AssessmentTypeVersionId)", dictionary);
      return patientNoteId;
    }

    private Guid GetAssessmentTypeVersionId(Guid attributeTypeId)
    {
      Guid value;
      // Memoised per attribute type; a failed lookup throws before anything is cached.
      if (!attributeTypeAssessmentVersionMap.TryGetValue(attributeTypeId, out value))
      {
        var arguments = new Dictionary<string, object>() {{"@id", attributeTypeId}};
        var found = ExecuteQuery(
          @"SELECT AttributeSetAssessmentTypeVersion.assessmentTypeVersionFk FROM AttributeType
                INNER JOIN AttributeSet on AttributeSet.id = AttributeType.attributeSetFk
                INNER JOIN AttributeSetAssessmentTypeVersion on AttributeSetAssessmentTypeVersion.attributeSetFk = AttributeSet.id
                WHERE AttributeSetAssessmentTypeVersion.isDeleted = 0 AND AttributeType.id = @Id",
          arguments);

        if (found.Length != 1)
        {
          throw new ApplicationException(string.Format("Unable to find AssessmentTypeVersion for AttributeTypeId '{0}. Found {1} possible options.", attributeTypeId, found.Length));
        }
        value = (Guid) found[0][0];
        attributeTypeAssessmentVersionMap[attributeTypeId] = value;
      }
      return value;
    }

    private void AddPatientNoteTable()
    {
      // Script runs only when the table is missing.
      if (!TableExists("PatientNote"))
      {
        ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V310_to_V320_PatientNoteTable.sql");
      }
    }

    private void AddVersioningToAttributeSetTable()
    {
      // Marks every existing set with versionType 2 before making it not null;
      // SetAttributeSetPublishDate later selects on that value.
      if (!ColumnExists("AttributeSet", "versionType"))
      {
        CreateColumn("AttributeSet", "versionType", "smallint");
        ExecuteNonQuery("UPDATE AttributeSet SET versionType = 2");
        AlterColumn("AttributeSet", "versionType", "smallint", TableColumnNull.NotNullable);
      }
    }

    private void AddVersioningToClinicalExportTable()
    {
      // Carries each export's assessment type id over as its version id, which the new foreign key
      // accepts only if a version row has that id; the old constraint goes before its column.
      if (ColumnExists("ClinicalExport", "assessmentTypeFk"))
      {
        DropConstraint("ClinicalExport", "FK_ClinicalExport_AssessmentType");
        CreateColumn("ClinicalExport", "assessmentTypeVersionFk", "uniqueidentifier");
        ExecuteNonQuery("UPDATE ClinicalExport SET assessmentTypeVersionFk = assessmentTypeFk");
        ExecuteNonQuery(@"ALTER TABLE [dbo].[ClinicalExport]  WITH CHECK ADD CONSTRAINT [FK_ClinicalExport_AssessmentTypeVersion] FOREIGN KEY([assessmentTypeVersionFk]) REFERENCES [dbo].[AssessmentTypeVersion] ([id])");
        ExecuteNonQuery(@"ALTER TABLE [dbo].[ClinicalExport] CHECK CONSTRAINT [FK_ClinicalExport_AssessmentTypeVersion]");
        DropColumn("ClinicalExport", "assessmentTypeFk");
      }
    }

    private void AddReportTemplateTable()
    {
      if (!TableExists("ReportTemplate"))
      {
        ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V310_to_V320_ReportTemplateTable.sql");
      }
      // Checked apart from the table, so the index is created even when the table already existed.
      if (!IndexExists("IX_ReportTemplate_Name"))
      {
        ExecuteNonQuery(@"CREATE UNIQUE NONCLUSTERED INDEX [IX_ReportTemplate_Name] ON [dbo].[ReportTemplate]([name] ASC) WHERE ([isDeleted]=(0))");
      }
    }

    /// <summary>
    /// Adds a not-null version link to a table whose rows all belong to one fixed assessment type:
    /// every row gets the given id, then a checked foreign key and an index follow. Names are
    /// bracketed because Order is a reserved word.
    /// </summary>
    private void AddAssessmentTypeVersionToSystemTable(string tableName, Guid assessmentTypeVersionId)
    {
      if (ColumnExists(tableName, "assessmentTypeVersionFk"))
      {
        return;
      }

      CreateColumn(tableName, "assessmentTypeVersionFk", "uniqueidentifier");
      ExecuteNonQuery(string.Format("update [{0}] set assessmentTypeVersionFk = '{1}'", tableName, assessmentTypeVersionId));
      AlterColumn(tableName, "assessmentTypeVersionFk", "uniqueidentifier", TableColumnNull.NotNullable);

      ExecuteNonQuery("ALTER TABLE [dbo].[" + tableName + "] ADD CONSTRAINT FK_" + tableName + "_AssessmentTypeVersion FOREIGN KEY(assessmentTypeVersionFk) REFERENCES AssessmentTypeVersion (id);");
      ExecuteNonQuery("ALTER TABLE [dbo].[" + tableName + "] CHECK CONSTRAINT [FK_" + tableName + "_AssessmentTypeVersion]");
      ExecuteNonQuery("CREATE NONCLUSTERED INDEX [IX_" + tableName + "_AssessmentTypeVersionFk] ON [dbo].[" + tableName + "]([assessmentTypeVersionFk] ASC) ON [PRIMARY];");
    }

    private void AddVersioningKeyColumns()
    {
      AddVersionKeyColumn("AttributeSet");
      AddVersionKeyColumn("AttributeType");
      AddVersionKeyColumn("AttributeLookup");
    }

    private void AddVersionKeyColumn(string table)
    {
      // Lowercases the first letter and appends Key, so AttributeLookup gives attributeLookupKey.
      // The column is seeded with each row's own id, made not null and indexed; clones copy it
      // unchanged, so a draft or version-zero row keeps its source's key.
      string col = table[0].ToString().ToLowerInvariant() + table.Substring(1) + "Key";

      if (!ColumnExists(table, col))
      {
        CreateColumn(table, col, "uniqueidentifier");
        ExecuteNonQuery("UPDATE [" + table + "] SET [" + col + "] = id");
        AlterColumn(table, col, "uniqueidentifier", TableColumnNull.NotNullable);
        ExecuteNonQuery("CREATE NONCLUSTERED INDEX [IX_" + table + "_" + col + "] ON [dbo].[" + table + "]([" + col +  "] ASC) ON [PRIMARY];");
      }
    }

    private void CreateAssessmentTypeVersionTable()
    {
      if (!TableExists("AssessmentTypeVersion"))
      {
        ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V310_to_V320_AssessmentTypeVersionTable.sql");
        // Reads AssessmentType.name, so it must run before that column is dropped below.
        SetAssessmentTypeVersionReportTemplate();
        DropColumn("AssessmentType", "name");
        DropColumn("AssessmentType", "description");
        DropColumn("AssessmentType", "reportTemplateName");
      }
    }

    private void RenameAttributeSetAssessmentTypeTable()
    {
      if (!TableExists("AttributeSetAssessmentTypeVersion"))
      {
        // Recreates the link table under the new name keeping each row's id.
        ExecuteNonQuery(@"CREATE TABLE AttributeSetAssessmentTypeVersion(
        id uniqueidentifier NOT NULL,
        attributeSetFk uniqueidentifier NOT NULL,
        assessmentTypeVersionFk uniqueidentifier NOT NULL,
        orderIndex int NOT NULL,
        modSyncState int NOT NULL,
        serverChangeDate datetime NOT NULL,
        isDeleted bit NOT NULL);");

        ExecuteNonQuery(@"ALTER TABLE AttributeSetAssessmentTypeVersion ADD CONSTRAINT PK_AttributeSetAssessmentTypeVersion PRIMARY KEY (id)");
        ExecuteNonQuery(@"ALTER TABLE AttributeSetAssessmentTypeVersion ADD CONSTRAINT DF_AttributeSetAssessmentTypeVersion_id DEFAULT newid() FOR id; ");
        ExecuteNonQuery(@"ALTER TABLE AttributeSetAssessmentTypeVersion ADD CONSTRAINT DF_AttributeSetAssessmentTypeVersion_modSyncState DEFAULT (2) FOR modSyncState;");
        ExecuteNonQuery(@"ALTER TABLE AttributeSetAssessmentTypeVersion ADD CONSTRAINT DF_AttributeSetAssessmentTypeVersion_serverChangeDate DEFAULT getdate() FOR serverChangeDate; ");
        ExecuteNonQuery(@"ALTER TABLE AttributeSetAssessmentTypeVersion ADD CONSTRAINT DF_AttributeSetAssessmentTypeVersion_isDeleted DEFAULT (0) FOR isDeleted;");
        ExecuteNonQuery(@"ALTER TABLE AttributeSetAssessmentTypeVersion ADD CONSTRAINT FK_AttributeSetAssessmentTypeVersion_AssessmentTypeVersion FOREIGN KEY(assessmentTypeVersionFk) REFERENCES AssessmentTypeVersion (id);");
        ExecuteNonQuery(@"ALTER TABLE AttributeSetAssessmentTypeVersion ADD CONSTRAINT FK_AttributeSetAssessmentTypeVersion_AttributeSet FOREIGN KEY(attributeSetFk) REFERENCES AttributeSet (id);");
        ExecuteNonQuery(@"ALTER TABLE [dbo].[AttributeSetAssessmentTypeVersion] CHECK CONSTRAINT [FK_AttributeSetAssessmentTypeVersion_AssessmentTypeVersion]");
        ExecuteNonQuery(@"ALTER TABLE [dbo].[AttributeSetAssessmentTypeVersion] CHECK CONSTRAINT [FK_AttributeSetAssessmentTypeVersion_AttributeSet]");

        // Copies assessmentTypeFk into assessmentTypeVersionFk; the foreign key added above
        // rejects the copy unless every such id exists in AssessmentTypeVersion. The old table is
        // dropped only afterwards.
        ExecuteNonQuery(@"INSERT INTO AttributeSetAssessmentTypeVersion(id, attributeSetFk, assessmentTypeVersionFk, orderIndex, serverChangeDate, isDeleted) SELECT id, attributeSetFk, assessmentTypeFk, orderIndex, serverChangeDate, isDeleted FROM AttributeSetAssessmentType");
        ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_AttributeSetAssessmentTypeVersion_AssessmentTypeVersionFk_AttributeSetFk] ON [dbo].[AttributeSetAssessmentTypeVersion]([assessmentTypeVersionFk] ASC,[attributeSetFk] ASC) WHERE ([isDeleted]=(0))");
        ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_AttributeSetAssessmentTypeVersion_AttributeSetFk] ON [dbo].[AttributeSetAssessmentTypeVersion]([attributeSetFk] ASC) WHERE ([isDeleted]=(0))");
        DropTable("AttributeSetAssessmentType");
      }
    }

    private void SetAssessmentTypeVersionReportTemplate()
    {
      // For each assessment type with a custom template file, creates a ReportTemplate named after
      // the type with an id seeded from the type id, points all that type's versions at it, and
      // renames the file to the new id.
      object[][] assessmentTypes = ExecuteQuery("SELECT id, name from AssessmentType");
      foreach (object[] assessmentTypesTuple in assessmentTypes)
      {
        Guid assessmentTypeId = (Guid) assessmentTypesTuple[0];
        string name = (string)assessmentTypesTuple[1];
        if (!HasCustomReportTemplate(assessmentTypeId))
        {
          continue;
        }

        Guid reportTemplateId = GuidDeterministic.Create(assessmentTypeId.ToString());

        var arguments = new Dictionary<string, object> {{"@AssessmentTypeId", assessmentTypeId}, {"@ReportTemplateId", reportTemplateId}, {"@Name", name}};
        ExecuteNonQuery(@"INSERT INTO ReportTemplate (id, name, creationDate) VALUES (@ReportTemplateId, @Name, GETUTCDATE())", arguments);
        ExecuteNonQuery(@"UPDATE AssessmentTypeVersion SET reportTemplateFk = @ReportTemplateId WHERE assessmentTypeFk = @AssessmentTypeId", arguments);
        RenameCustomReportTemplate(assessmentTypeId, reportTemplateId);
      }
    }

    private bool HasCustomReportTemplate(Guid assessmentTypeId)
    {
      if (string.IsNullOrEmpty(DataRootDirectory))
      {
        Log.Debug("DataRootDirectory was not set.");
        return false;
      }

      // Server looks in ReportTemplates and a client in Reports, as in
      // DataRootDirectory/ReportTemplates/{typeId}.xml; no data root means no custom template.
      string folder = IsServer ? "ReportTemplates" : "Reports";
      string reportPath = Path.Combine(DataRootDirectory, folder, string.Format("{0}.xml", assessmentTypeId));
      return File.Exists(reportPath);
    }

    private void RenameCustomReportTemplate(Guid assessmentTypeId, Guid reportTemplateId)
    {
      if (string.IsNullOrEmpty(DataRootDirectory))
      {
        Log.Error("DataRootDirectory was not set.");
        return;
      }

      string folder = IsServer ? "ReportTemplates" : "Reports";
      string oldPath = Path.Combine(DataRootDirectory, folder, string.Format("{0}.xml", assessmentTypeId));
      if (File.Exists(oldPath))
      {
        string newPath = Path.Combine(DataRootDirectory, folder, string.Format("{0}.xml", reportTemplateId));
        // Moves {typeId}.xml to {templateId}.xml in the same folder; if the target already exists
        // the old file is left where it is.
        if (!File.Exists(newPath))
        {
          File.Move(oldPath, newPath);
        }
      }
    }

    private void AddVersioningToSeriesTable()
    {
      // Copies each series' assessment type id into the version column, which the new foreign key
      // accepts only when a version row has that id, then drops the old link, index and column.
      if (!ColumnExists("Series", "assessmentTypeVersionFk"))
      {
        CreateColumn("Series", "assessmentTypeVersionFk", "uniqueidentifier");
        ExecuteNonQuery("UPDATE Series SET assessmentTypeVersionFk = assessmentTypeFk");
        AlterColumn("Series", "assessmentTypeVersionFk", "uniqueidentifier", TableColumnNull.NotNullable);
        ExecuteNonQuery(@"ALTER TABLE [dbo].[Series]  WITH CHECK ADD CONSTRAINT [FK_Series_AssessmentTypeVersion] FOREIGN KEY([assessmentTypeVersionFk]) REFERENCES [dbo].[AssessmentTypeVersion] ([id])");
        ExecuteNonQuery(@"ALTER TABLE [dbo].[Series] CHECK CONSTRAINT [FK_Series_AssessmentTypeVersion]");
        DropConstraint("Series", "FK_Series_AssessmentType");
        DropIndex("Series", "IX_Series_AssessmentTypeFk");
        DropColumn("Series", "assessmentTypeFk");
        ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_Series_AssessmentTypeVersionFk] ON [dbo].[Series]([assessmentTypeVersionFk] ASC)");
      }
    }

    private void UpdateIdentityServerForCentral()
    {
      //so we can run this from command line tools which don't have a License & your private keys are needed to configure the server
      if (IsServer && !TableExists("IdentityProviders"))
      {
        ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V310_to_V320_TokenServiceUpdates.sql");
      }
    }

    private void UpdateIdentityServerTo6Dot3ForCentral()
    {
      // Server only; each of the four sts.Clients columns is guarded on its own, with 0 or
      // zero-time defaults for the non-nullable ones.
      if (IsServer == false) return;

      if (!ColumnExists("Clients", "InitiateLoginUri", "sts"))
      {
        CreateColumn("Clients", "InitiateLoginUri", "nvarchar(2000)", TableColumnNull.Nullable, tableSchema: "sts");
      }

      if (!ColumnExists("Clients", "RequireDPoP", "sts"))
      {
        CreateColumn("Clients", "RequireDPoP", "bit", TableColumnNull.NotNullable, "0", tableSchema: "sts");
      }

      if (!ColumnExists("Clients", "DPoPValidationMode", "sts"))
      {
        CreateColumn("Clients", "DPoPValidationMode", "int", TableColumnNull.NotNullable, "0", tableSchema: "sts");
      }

      if (!ColumnExists("Clients", "DPoPClockSkew", "sts"))
      {
        CreateColumn("Clients", "DPoPClockSkew", "time", TableColumnNull.NotNullable, "'00:00:00'", tableSchema: "sts");
      }
    }

    private void AddAxisExtentMethodToOutlineTable()
    {
      if (!ColumnExists("Outline", "axisExtentMethod"))
      {
        CreateColumn("Outline", "axisExtentMethod", "smallint");
      }
    }

    private void CreateDraftAssessmentVersions()
    {
      //in case the user re-ran this upgrade, any records with draft should have been converted back so we can safely skip this
      var countOfDraftAttributeSetsRow = this.ExecuteScalar<int>("SELECT COUNT(*) FROM AttributeSet WHERE versionType = 3");
      if (countOfDraftAttributeSetsRow > 0)
      {
        return;
      }

      // Fresh map; draft clones add to it through CreateNewId.
      activeDraftIdMap = new Dictionary<Guid, Guid>();

      // Sets, types and lookups first so wound state displays can map their lookups; versions next
      // so their link rows can map sets; timeline summaries last as they need both version and
      // attribute type mappings.
      CreateDraftAttributeSets();
      CloneWoundStateDisplay(CloneType.Draft);
      CreateDraftAssessmentTypes();
      CloneTimelineSummaries(CloneType.Draft);
    }

    /// <summary>
    /// Copies the active link rows of one version to the new version, mapping each set through the
    /// clone's id map; links to deleted sets are skipped because those sets were never cloned.
    /// </summary>
    private void CloneAttributeSetAssessmentTypeVersionRecords(Guid activeAssessmentTypeVersionId, Guid newAssessmentTypeVersionId, CloneType cloneType)
    {
      var columns = GetColumnsForTable("AttributeSetAssessmentTypeVersion");

      var attributeSetAssessmentRows = ExecuteQuery(
        $"SELECT {ColumnString(columns)} FROM AttributeSetAssessmentTypeVersion WHERE assessmentTypeVersionFk = '{activeAssessmentTypeVersionId}' and isDeleted = 0");
      foreach (var asatRow in attributeSetAssessmentRows)
      {
        var originalId = GetColumnValue<Guid>("id", columns, asatRow);
        var newId = CreateNewId(originalId, cloneType);

        var attributeSetId = GetColumnValue<Guid>("attributeSetFk", columns, asatRow);
        //if the attribute set is deleted, then it won't get cloned in that case don't clone this either
        var countRow = this.ExecuteScalar<int>($"SELECT COUNT(*) FROM dbo.AttributeSet WHERE id = '{attributeSetId}' AND isDeleted = 0");
        if (countRow == 0)
        {
          continue;
        }

        SetColumnValue("id", columns, asatRow, newId);
        SetColumnValue("attributeSetFk", columns, asatRow, GetMappedId(attributeSetId, cloneType));
        SetColumnValue("assessmentTypeVersionFk", columns, asatRow, newAssessmentTypeVersionId);

        InsertRow("AttributeSetAssessmentTypeVersion", columns, asatRow);
      }
    }

    /// <summary>
    /// Copies each captured timeline summary, mapping its attribute type and version. For version
    /// zero only summaries whose version was itself cloned are copied, yet the new id is still
    /// recorded in the map when a row is skipped.
    /// </summary>
    private void CloneTimelineSummaries(CloneType cloneType)
    {
      if (activeTimelineSummaryIds == null)
      {
        activeTimelineSummaryIds = ExecuteQuery("select id from TimelineSummary where isDeleted = 0").Select(row => (Guid)row[0]).ToList();
      }

      var columns = GetColumnsForTable("TimelineSummary");

      foreach (var timelineSummaryId in activeTimelineSummaryIds)
      {
        // Single throws unless exactly one row has that id.
        var row = ExecuteQuery($"SELECT {ColumnString(columns)} FROM TimelineSummary WHERE id = '{timelineSummaryId}'")
          .Single();
        var newId = CreateNewId(timelineSummaryId, cloneType);

        var attributeTypeId = GetColumnValue<Guid>("attributeTypeFk", columns, row);
        var assessmentTypeVersionId = GetColumnValue<Guid>("assessmentTypeVersionFk", columns, row);

        // for version zero we only clone assessment versions defined in the version zero type map
        if ((cloneType != CloneType.VersionZero) || (versionZeroIdMap.ContainsKey(assessmentTypeVersionId)))
        {
          SetColumnValue("id", columns, row, newId);
          SetColumnValue("attributeTypeFk", columns, row, GetMappedId(attributeTypeId, cloneType));
          SetColumnValue("assessmentTypeVersionFk", columns, row, GetMappedId(assessmentTypeVersionId, cloneType));
          InsertRow("TimelineSummary", columns, row);
        }
      }
    }

    private void CreateDraftAssessmentTypes()
    {
      // Clones one draft per active AssessmentTypeVersion row, passing each row's id as the
      // assessment type key.
      object[][] assessmentTypeTuples = ExecuteQuery("SELECT id FROM AssessmentTypeVersion WHERE isDeleted = 0");
      foreach (object[] assessmentTypeTuple in assessmentTypeTuples)
      {
        CloneAssessmentTypeVersion((Guid) assessmentTypeTuple[0], CloneType.Draft);
      }
    }

    /// <summary>
    /// Copies the definitionVersion 1 row of an assessment type. Draft: versionType 3, no publish
    /// date, definitionVersion -1. Version zero: versionType 1, published and retired at the same
    /// moment, definitionVersion 0. Link rows are then cloned onto the new id.
    /// </summary>
    private void CloneAssessmentTypeVersion(Guid assessmentTypeId, CloneType cloneType)
    {
      var columns = GetColumnsForTable("AssessmentTypeVersion");

      var rows = ExecuteQuery($"SELECT {ColumnString(columns)} FROM AssessmentTypeVersion WHERE assessmentTypeFk = '{assessmentTypeId}' and definitionVersion = 1");
      // rows[0] throws when the type has no definitionVersion 1 row.
      var assessmentTypeVersionRow = rows[0];
      var activeAssessmentTypeVersionId = GetColumnValue<Guid>("id", columns, assessmentTypeVersionRow);
      var newAssessmentTypeVersionId = CreateNewId(activeAssessmentTypeVersionId, cloneType);

      var versionType = cloneType == CloneType.Draft ? 3 : 1;
      SetColumnValue("versionType", columns, assessmentTypeVersionRow, versionType);

      // drafts are not published, version zero is published and retired at once
      DateTime? publishDate = cloneType == CloneType.Draft ? (DateTime?) null : SystemTime.UtcNow();
      SetColumnValue("publishDate", columns, assessmentTypeVersionRow, publishDate);
      if (cloneType == CloneType.VersionZero)
      {
        SetColumnValue("retiredDate", columns, assessmentTypeVersionRow, publishDate);
      }

      var definitionVersion = cloneType == CloneType.Draft ? -1 : 0;
      SetColumnValue("definitionVersion", columns, assessmentTypeVersionRow, definitionVersion);
      SetColumnValue("id", columns, assessmentTypeVersionRow, newAssessmentTypeVersionId);

      InsertRow("AssessmentTypeVersion", columns, assessmentTypeVersionRow);
      CloneAttributeSetAssessmentTypeVersionRecords(activeAssessmentTypeVersionId, newAssessmentTypeVersionId, cloneType);
    }

    /// <summary>
    /// Copies active validations onto the new set; an optional display attribute type is mapped, so
    /// the set's attribute types must be cloned before this runs.
    /// </summary>
    private void CloneAttributeSetValidation(Guid activeAttributeSetId, Guid newAttributeSetId, CloneType cloneType)
    {
      var columns = GetColumnsForTable("AttributeSetValidation");

      var attributeSetValidationTuples = ExecuteQuery($@"SELECT {ColumnString(columns)} FROM AttributeSetValidation WHERE isDeleted = 0 and attributeSetFk = '{activeAttributeSetId}'");
      foreach (var row in attributeSetValidationTuples)
      {
        var originalId = GetColumnValue<Guid>("id", columns, row);
        var newId = CreateNewId(originalId, cloneType);

        Guid? newDisplayAttributeTypeId = null;
        var value = GetColumnValue<object>("displayAttributeTypeFk", columns, row);
        if (value != null && value != DBNull.Value)
        {
          newDisplayAttributeTypeId = GetMappedId((Guid)value, cloneType);
        }

        SetColumnValue("id", columns, row, newId);
        SetColumnValue("attributeSetFk", columns, row, newAttributeSetId);
        SetColumnValue("displayAttributeTypeFk", columns, row, newDisplayAttributeTypeId);

        InsertRow("AttributeSetValidation", columns, row);
      }
    }

    /// <summary>
    /// Returns the clone's id from the map for the clone type; a missing id is logged and the
    /// exception rethrown, which stops the upgrade.
    /// </summary>
    private Guid GetMappedId(Guid originalId, CloneType cloneType)
    {
      try
      {
        return cloneType == CloneType.Draft ? activeDraftIdMap[originalId] : versionZeroIdMap[originalId];
      }
      catch (Exception)
      {
        Log.ErrorFormat("Failed to find new record id for the original record id '{0}' for clone type {1}", originalId, cloneType);
        throw;
      }
    }

    /// <summary>
    /// Non-throwing form of GetMappedId; null when the id is unmapped.
    /// </summary>
    private Guid? TryGetMappedId(Guid originalId, CloneType cloneType)
    {
      var dic = cloneType == CloneType.Draft ? activeDraftIdMap : versionZeroIdMap;
      Guid value;
      return dic.TryGetValue(originalId, out value) ? value : (Guid?) null;
    }

    /// <summary>
    /// Clones each captured display whose lookup has a mapped id, logging and skipping unmapped
    /// ones. A lookup mapped to itself was not cloned: for drafts that is an error, for version
    /// zero the display is simply not copied.
    /// </summary>
    private void CloneWoundStateDisplay(CloneType cloneType)
    {
      if (activeWoundStateDisplayIds == null)
      {
        activeWoundStateDisplayIds = ExecuteQuery("select id from WoundStateDisplay where isDeleted = 0").Select(row => (Guid) row[0]).ToList();
      }
      if (!activeWoundStateDisplayIds.Any())
      {
        return;
      }
      // Ids are quoted and joined, as 'a','b', for the IN list; the list cannot be empty because
      // of the check above.
      var idString = string.Join(",", activeWoundStateDisplayIds.Select(id => string.Format("'{0}'", id)));
      var columns = GetColumnsForTable("WoundStateDisplay");
      var rows = ExecuteQuery("SELECT " + ColumnString(columns) + " FROM WoundStateDisplay WHERE id in (" + idString + ")");
      foreach (var row in rows)
      {
        var id = GetColumnValue<Guid>("id", columns, row);
        // CreateNewId runs before the checks below, so the map gains an entry even for a display
        // that is skipped.
        var newId = CreateNewId(id, cloneType);

        var attributeLookupId = GetColumnValue<Guid>("attributeLookupFk", columns, row);

        var mappedId = TryGetMappedId(attributeLookupId, cloneType);
        if (!mappedId.HasValue)
        {
          Log.InfoFormat("Skipping WoundStateDisplay '{0}' as unable to find AttributeLookup '{1}'", id,
            attributeLookupId);
          continue;
        }

        if (mappedId == attributeLookupId)
        {
          //when cloning a draft, we do not want this to happen.  For version zero, it will be fine
          if (cloneType == CloneType.Draft)
          {
            throw new ApplicationException(string.Format("Draft should have created new lookup records for all wound state lookups. Duplicate id '{0}",
              mappedId));
          }
        }
        else
        {
          SetColumnValue("id", columns, row, newId);
          SetColumnValue("attributeLookupFk", columns, row, mappedId.Value);

          InsertRow("WoundStateDisplay", columns, row);
        }
      }
    }

    private void CreateDraftAttributeSets()
    {
      object[][] attirbuteSetTuples = ExecuteQuery("SELECT id FROM AttributeSet WHERE isDeleted = 0");
      foreach (object[] attirbuteSetTuple in attirbuteSetTuples)
      {
        CloneAttributeSet((Guid) attirbuteSetTuple[0], CloneType.Draft);
      }
    }

    /// <summary>
    /// Copies one set row under a new id with versionType DraftNotModified or Published, then its
    /// attribute types with their lookups and image capture validations, then its validations,
    /// which need the types already mapped.
    /// </summary>
    private void CloneAttributeSet(Guid activeAttributeSetId, CloneType cloneType)
    {
      var columns = GetColumnsForTable("AttributeSet");

      var rows = ExecuteQuery(string.Format("SELECT {0} FROM AttributeSet WHERE id = '{1}'", ColumnString(columns), activeAttributeSetId));
      // rows[0] throws when the set id no longer exists.
      var attributeSetRow = rows[0];
      var newAttributeSetId = CreateNewId(activeAttributeSetId, cloneType);
      SetColumnValue("id", columns, attributeSetRow, newAttributeSetId);
      var versionType = cloneType == CloneType.Draft ? (int) Domain.AttributeSetVersionType.DraftNotModified : (int) Domain.AttributeSetVersionType.Published;
      SetColumnValue("versionType", columns, attributeSetRow, versionType);

      InsertRow("AttributeSet", columns, attributeSetRow);
      CloneAttributeTypes(activeAttributeSetId, newAttributeSetId, cloneType);
      CloneAttributeSetValidation(activeAttributeSetId, newAttributeSetId, cloneType);
    }

    /// <summary>
    /// Seeds the id with the original id for drafts and with 'originalId|0' for version zero, so
    /// one row gets different ids in the two passes, and records the pair in the matching map.
    /// Dictionary.Add throws if the same id is cloned twice in one map.
    /// </summary>
    private Guid CreateNewId(Guid originalId, CloneType cloneType)
    {
      var seed = cloneType == CloneType.Draft ? originalId.ToString() : $"{originalId}|0";
      var newId = GuidDeterministic.Create(seed);

      if (cloneType == CloneType.Draft)
      {
        activeDraftIdMap.Add(originalId, newId);
      }
      else
      {
        versionZeroIdMap.Add(originalId, newId);
      }

      return newId;
    }

    /// <summary>
    /// Copies each active attribute type of a set under a new id pointing at the new set, followed
    /// by that type's lookups and image capture validations.
    /// </summary>
    private void CloneAttributeTypes(Guid activeAttributeSetId, Guid draftAttributeSetId, CloneType cloneType)
    {
      var columns = GetColumnsForTable("AttributeType");

      // Get all "Active" AttributeType Entries
      var attributeTypes = ExecuteQuery(string.Format("SELECT {0} FROM AttributeType WHERE attributeSetFk = '{1}' AND isDeleted = 0", ColumnString(columns), activeAttributeSetId));

      foreach (var row in attributeTypes)
      {
        var originalId = GetColumnValue<Guid>("id", columns, row);
        var newId = CreateNewId(originalId, cloneType);

        SetColumnValue("id", columns, row, newId);
        SetColumnValue("attributeSetFk", columns, row, draftAttributeSetId);

        InsertRow("AttributeType", columns, row);

        CloneAttributeLookups(originalId, newId, cloneType);
        CloneImageCaptureValidations(originalId, newId, cloneType);
      }
    }

    /// <summary>
    /// Copies every validation of the type, deleted or not, onto the new type.
    /// </summary>
    private void CloneImageCaptureValidations(Guid activeAttributeTypeId, Guid newAttributeTypeId, CloneType cloneType)
    {
      var columns = GetColumnsForTable("ImageCaptureValidation");

      //should be no deleted...but just in case...grab them all
      var attributeTypes = ExecuteQuery($@"SELECT {ColumnString(columns)} FROM ImageCaptureValidation WHERE attributeTypeFk = '{activeAttributeTypeId}'");

      foreach (var row in attributeTypes)
      {
        var originalId = GetColumnValue<Guid>("id", columns, row);
        var newId = CreateNewId(originalId, cloneType);

        SetColumnValue("id", columns, row, newId);
        SetColumnValue("attributeTypeFk", columns, row, newAttributeTypeId);

        InsertRow("ImageCaptureValidation", columns, row);
      }
    }

    /// <summary>
    /// Draft copies skip deleted lookups; version zero copies all of them and clears isDeleted, so
    /// the deleted choices are live in the version-zero definition that old data moves onto.
    /// </summary>
    private void CloneAttributeLookups(Guid activeAttributeTypeId, Guid newAttributeTypeId, CloneType cloneType)
    {
      var columns = GetColumnsForTable("AttributeLookup");

      var sql = $@"SELECT {ColumnString(columns)} FROM AttributeLookup WHERE attributeTypeFk = '{activeAttributeTypeId}'";
      // when cloning a draft, we don't want to clone an already deleted lookup, but when creating version zero, we do
      if (cloneType == CloneType.Draft) sql += " AND isDeleted = 0";
      var attributeLookups = ExecuteQuery(sql);

      foreach (var row in attributeLookups)
      {
        var originalId = GetColumnValue<Guid>("id", columns, row);
        var newId = CreateNewId(originalId, cloneType);

        SetColumnValue("id", columns, row, newId);
        SetColumnValue("attributeTypeFk", columns, row, newAttributeTypeId);
        SetColumnValue("isDeleted", columns, row, false);

        InsertRow("AttributeLookup", columns, row);
      }
    }

    private void InsertRow(string table, IReadOnlyList<string> columns, object[] values)
    {
      var columnParameterNames = GetColumnParameterNames(columns);
      var dic = new Dictionary<string, object>();
      for (var i = 0; i < columnParameterNames.Count; ++i)
      {
        var arg = columnParameterNames[i];
        var val = values[i];
        dic.Add(arg, val);
      }

      var insertNewAttributeType = $"INSERT INTO {table} (" + ColumnString(columns) + ") VALUES (" + ColumnString(columnParameterNames) + ")";
      ExecuteNonQuery(insertNewAttributeType, dic);
    }

    private static string ColumnString(IEnumerable<string> columns)
    {
      return string.Join(", ", columns);
    }

    private static IReadOnlyList<string> GetColumnParameterNames(IEnumerable<string> columns)
    {
      return columns.Select(column => "@" + column).ToList();
    }

    /// <summary>
    /// FindIndex returns -1 for an unknown name, and the array write then throws.
    /// </summary>
    private static void SetColumnValue(string columnName, List<string> columns, object[] values, object value)
    {
      var index = columns.FindIndex(c => c == columnName);
      values[index] = value;
    }

    /// <summary>
    /// Unboxing cast; a DBNull value only reads cleanly when T is object, which is how nullable
    /// columns are read.
    /// </summary>
    private static T GetColumnValue<T>(string columnName, List<string> columns, object[] values)
    {
      var index = columns.FindIndex(c => c == columnName);
      return (T) values[index];
    }

    /// <summary>
    /// Filters on TABLE_NAME only, in INFORMATION_SCHEMA's row order, and caches the result for
    /// every later clone of that table.
    /// </summary>
    private List<string> GetColumnsForTable(string tableName)
    {
      List<string> columns;
      if (!tableColumnCache.TryGetValue(tableName, out columns))
      {
        var query = "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = N'" + tableName + "'";

        var queryResults = ExecuteQuery(query);

        columns = queryResults.Select(columnRow => (string) columnRow[0]).ToList();

        tableColumnCache[tableName] = columns;
      }
      return columns;
    }

    private void CreateCertificateTable()
    {
      ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V310_to_320_CreateCertificateTable.sql");
    }

    private void CreateTimelineSummaryTable()
    {
      ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V310_to_V320_CreateTimelineSummaryTable.sql");
    }

    /// <summary>
    /// Summary id is seeded from 'versionId|attributeTypeId', giving one summary per pair.
    /// </summary>
    private void InsertTimelineSummary(Guid assessmentTypeVersionFk, Guid attributeTypeFk, string label, int orderIndex)
    {
      var summaryId = GuidDeterministic.Create($"{assessmentTypeVersionFk}|{attributeTypeFk}");
      var dic = new Dictionary<string, object>()
      {
        {"@id",  summaryId},
        {"@assessmentTypeVersionFk", assessmentTypeVersionFk },
        {"@attributeTypeFk", attributeTypeFk },
        {"@label", label }, 
        {"@orderIndex", orderIndex}
      };
      ExecuteNonQuery(@"INSERT INTO TimelineSummary (id, assessmentTypeVersionFk, attributeTypeFk, label, orderIndex)
          VALUES (@id, @assessmentTypeVersionFk, @attributeTypeFk, @label, @orderIndex)", dic);
    }

    private void CreateTimelineSummariesForAllImageCaptures()
    {
      // Skipped when any summary exists. Each matching attribute type of an active set, link and
      // version gets one summary labelled with the type name, with orderIndex counting 1, 2, 3
      // across all rows rather than per version.
      var rowCount = this.ExecuteScalar<int>("select count(*) from TimelineSummary");
      if (rowCount > 0) return;

      // Query for all AttributeTypes that represent Image Captures.
      var imageAttributeTypes = ExecuteQuery(
        @"SELECT asetATV.assessmentTypeVersionFk as assessmentTypeVersionFk,  aType.Id as attributeTypeFk, aType.name as Label FROM AttributeType as aType
          inner join AttributeSet aset on aset.id = aType.attributeSetFk
          inner join AttributeSetAssessmentTypeVersion as asetATV on asetATV.attributeSetFk = aset.id
          inner join AssessmentTypeVersion as atv on atv.id = asetATV.assessmentTypeVersionFk
          WHERE  aType.dataType = 1004 and aType.isDeleted = 0 and asetATV.isDeleted = 0 and atv.isDeleted = 0 and aset.isDeleted = 0");


      int orderIndex = 1;
      foreach (var timelineRow in imageAttributeTypes)
      {
        var assessmentTypeFk = (Guid)timelineRow[0];
        var attributeTypeFk = (Guid)timelineRow[1];
        var label = (string)timelineRow[2];
        InsertTimelineSummary(assessmentTypeFk, attributeTypeFk, label, orderIndex++);
      }
    }


    private void CreateTimelineSummaryForAdmissionAssessment()
    {
      // Template Ids
      var admissionAssessmentTypeVersionFk = new Guid("A4664A75-1E9A-4537-A663-401954F5593D");

      // ID: Expected Discharge  (Actually a Note in Template)
      var expectedDischargeTypeFk = new Guid("76D4C6D5-AECD-4B72-955A-C39D68406BCE");
      // Four summaries for one version, ordered 0 to 3 in the order inserted here.
      InsertTimelineSummary(admissionAssessmentTypeVersionFk, expectedDischargeTypeFk, "Expected Discharge", 0);

      // ID: Palliative Care
      var palliativeCareTypeFk = new Guid("9E68A069-26C0-4FB3-831D-E46709B8A0D7");
      InsertTimelineSummary(admissionAssessmentTypeVersionFk, palliativeCareTypeFk, "Palliative Care", 1);

      // ID: Treating
      var treatingTypeFk = new Guid("9A50B8E7-882E-448F-8B0A-F2AFA0B45C1D");
      InsertTimelineSummary(admissionAssessmentTypeVersionFk, treatingTypeFk, "Treating", 2);

      // ID: Referring
      var referringTypeFk = new Guid("B7B10878-34F4-46AA-9B58-A350C4965255");
      InsertTimelineSummary(admissionAssessmentTypeVersionFk, referringTypeFk, "Referring", 3);
    }

    private void CreateTimelineSummaryForDischargeAssessment()
    {
      // Template Ids
      var dischargeAssessmentTypeVersionFk = new Guid("EA092A91-8E0B-4A46-AFC7-587B55E93B89");    // Discharge Assessment

      // ID: Reasons
      var reasonTypeFk = new Guid("7EB8E976-E0E0-421B-AB46-3183B5D2D93F");
      InsertTimelineSummary(dischargeAssessmentTypeVersionFk, reasonTypeFk, "Reason", 0);
    }

    private void CreateTimelineSummaryForLowerLimbAssessment()
    {
      // Template Ids
      var lowerLimbAssessmentTypeVersionFk = new Guid("60F4AEE2-A973-40E5-BBC6-98F0826B75E5");   // Initial Assessment - Lower Limb

      // ID: Comments
      var commentsTypeFk = new Guid("06000E17-F360-4EF3-92FD-8EF84A30262E");
      InsertTimelineSummary(lowerLimbAssessmentTypeVersionFk, commentsTypeFk, "Comments", 0);
    }

    private void CreateTimelineSummaryForVisitAssessment()
    {
      // Template Ids
      var visitAssessmentTypeVersionFk = new Guid("9E6F123E-9F1A-7E86-4073-63619B089AE8");        // Visit Assessment

      // ID: Impaired sensation (left)
      var impairedSensationLeftTypeFk = new Guid("FA104E14-91E3-4E3E-927A-B5DCEB8CCA0C");
      // Six summaries for one version, ordered 0 to 5 in the order inserted here.
      InsertTimelineSummary(visitAssessmentTypeVersionFk, impairedSensationLeftTypeFk, "Impaired sensation (left)", 0);

      // ID: Impaired sensation (right)
      var impairedSensationRightTypeFk = new Guid("B1511F23-E08E-413B-BB23-D2EDB9D3EC68");
      InsertTimelineSummary(visitAssessmentTypeVersionFk, impairedSensationRightTypeFk, "Impaired sensation (right)", 1);

      // ID: Braden outcome
      var bradenOutcomeTypeFk = new Guid("241C65AE-E413-4E6F-B5FD-8CC9E66E06C7");
      InsertTimelineSummary(visitAssessmentTypeVersionFk, bradenOutcomeTypeFk, "Braden outcome", 2);

      // ID: Nutritional Risk screen
      var nutritionalRiskTypeFk = new Guid("6295E480-1469-40DE-B2DC-1CADAA4DEB88");
      InsertTimelineSummary(visitAssessmentTypeVersionFk, nutritionalRiskTypeFk, "Nutritional Risk screen", 3);

      // ID: PURA outcome
      var pwmOutcomeTypeFk = new Guid("4832F290-05D8-4444-9A09-15F2CA8047CB");
      InsertTimelineSummary(visitAssessmentTypeVersionFk, pwmOutcomeTypeFk, "PURA outcome", 4);

      // ID: BMI outcome
      var bmiOutcomeTypeFk = new Guid("9C81A7EE-1078-4840-901C-5457537FF1F1");
      InsertTimelineSummary(visitAssessmentTypeVersionFk, bmiOutcomeTypeFk, "BMI outcome", 5);
    }

    private void CreateTimelineSummaryForWoundAssessment()
    {
      // Template Ids
      var woundAssessmentTypeVersionFk = new Guid("952A706D-AA8B-ADBD-4E57-EF6BA5B20B65");        // Wound Visit

      // ID: Images
      var imagesTypeFk = new Guid("DB278D84-D117-4D3C-95EF-D32E6AABC623");
      InsertTimelineSummary(woundAssessmentTypeVersionFk, imagesTypeFk, "Wound Images", 0);

      // ID: Comments
      var commentsTypeFk = new Guid("50026690-6429-4250-84BE-8420B2F43ADB");
      InsertTimelineSummary(woundAssessmentTypeVersionFk, commentsTypeFk, "Comments", 1);
    }

    private void CreateTimelineSummaryForHomeWoundAssessment()
    {
      //Template Ids
      var homeWoundAssessmentTypeVersionFk = new Guid("744aad1a-ec24-486e-ab65-e209970fe9f2");       //Central Home Wound Series

      //ID: Images
      var CentralHomeWoundSeriesTypeFk = new Guid("0334B1E5-5A7C-4CAF-A7B9-7874C4E6D266");
      InsertTimelineSummary(homeWoundAssessmentTypeVersionFk, CentralHomeWoundSeriesTypeFk, "Images", 0);
    }

    private void CreateTimelineSummaryForSilhouetteLiteAssessment()
    {
      var liteWoundSeriesAssessmentTypeVersionFk = new Guid("4b049224-b628-48bd-9b0a-898bfcada057");
      var liteWoundSeriesTypeFk = new Guid("30462F58-0300-430B-A746-E42DE18162A0");
      InsertTimelineSummary(liteWoundSeriesAssessmentTypeVersionFk, liteWoundSeriesTypeFk, "Images", 0);
    }

    private void Update2D3DImageQualityConfiguration()
    {
      // Server only; adds each quality setting at 90 when missing, then sets the resize threshold,
      // which changes nothing if that row does not exist.
      if (IsServer == false) return;
      var rowCount = this.ExecuteScalar<int>("SELECT COUNT(*) FROM dbo.[Configuration] WHERE [name]='2d-mobile.jpeg-quality'");
      if (rowCount == 0)
      {
        var argCommand = "INSERT INTO dbo.[configuration]( [name], [value], syncAllowed ) VALUES ('2d-mobile.jpeg-quality', '90', 0 )";
        ExecuteNonQuery(argCommand);
      }

      var rowCountAnother = this.ExecuteScalar<int>("SELECT COUNT(*) FROM dbo.[Configuration] WHERE [name]='3d-mobile.jpeg-quality'");
      if (rowCountAnother == 0)
      {
        var argCommand = "INSERT INTO dbo.[configuration]( [name], [value], syncAllowed ) VALUES ('3d-mobile.jpeg-quality', '90', 0 )";
        ExecuteNonQuery(argCommand);
      }

      ExecuteNonQuery("UPDATE dbo.[configuration] SET value='1500000' where name='3d-mobile.upload-image-resize.client-size-threshold'");
    }



    private void Create3DFileCleanupConfiguration()
    {
      // These settings are only needed on the server and do not need to be synced.
      if (!IsServer)
      {
        return;
      }

      var configs = new[]
      {
        "( '3d-mobile.cleanup.jpeg.enabled', 'true', 0 )",
        "( '3d-mobile.cleanup.jpeg.removal-days', '90', 0 )",
        "( '3d-mobile.cleanup.output.enabled', 'true', 0 )",
        "( '3d-mobile.cleanup.output.removal-days', '7', 0 )"
      };

      // Reset 3d-mobile config to default
      var count = this.ExecuteScalar<int>("SELECT COUNT(*) FROM dbo.[Configuration] WHERE [name] LIKE '3d-mobile.cleanup%'");
      // Four or more matching rows means done; one to three are deleted and all four reinserted,
      // so 2 existing rows give one delete and then 4 inserts.
      if (count >= configs.Length)
      {
        return;
      }

      if (count > 0)
      {
        ExecuteNonQuery("DELETE FROM dbo.[Configuration] WHERE [name] LIKE '3d-mobile.cleanup%'");
      }

      // Builds a single multi-row insert from the four value tuples.
      var query = $"\r\n" +
                  $"INSERT INTO dbo.[configuration] ( [name], [value], syncAllowed ) VALUES\r\n" +
                  $"" + string.Join(",\n", configs);

      ExecuteNonQuery(query);
    }

    private void Update3DMobileMeasurementsConfigurationSettings()
    { 
       // Runs on client and server alike; the new ignore-count row has syncAllowed 1, unlike the
       // server-only settings above.
       ExecuteNonQuery("UPDATE dbo.[configuration] SET value='99.5' where name='3d-mobile.measurement-parameters.max-depth-percentile'");
       ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('3d-mobile.measurement-parameters.max-depth-ignore-count', '2', 1)");
    }
  }
}
