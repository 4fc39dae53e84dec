/*
 * Moves patient identifiers, HL7 values and legacy report file names out of the generic Metadata
 * and ExtendedProperty storage into dedicated tables and columns, then drops that storage. Run
 * orders the steps around that dependency. MigratePatientIdentifiers creates PatientIdentifierType
 * and PatientIdentifier, which MoveHL7AccountNumbers later writes to. Every step that reads
 * ExtendedProperty or Metadata runs before RemoveExtendedProperties drops them. Report renaming
 * changes files on disk as well as rows and finds the reports folder from settings files under the
 * data root. It is skipped when there is no data root or the database is being created new.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml;
using Silhouette.DataAccess.Framework;
using log4net;
using Silhouette.Common.Util;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
	internal class V140_V150_Upgrades
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(V140_V150_Upgrades));
		private readonly DatabaseUpgradeItem ctx;

		public V140_V150_Upgrades(DatabaseUpgradeItem ctx)
		{
			this.ctx = ctx;
		}

		public void Run()
		{
			// relocate reports that don't have a uuid filename to directories structured based on the lowest bytes of the uuid filename to avoid creating too many
			// files one directory and degrading performance
			if (ctx.DataRootDirectory != null && !ctx.IsCreatingNewDatabase)
			{
				RenameLegacyReports();
			}

			MigratePatientIdentifiers();
			MoveHL7IdentifierToSeriesOrderTable();
			MoveHL7AccountNumbers();
			RemoveExtendedProperties();
		}

		private void RenameLegacyReports()
		{
			// flatStructure says whether renamed files stay directly in the reports folder or go
			// into subfolders that DirectoryUtil picks from the file name.
			bool flatStructure;
			var reportsDir = GetReportsDirectory(out flatStructure);

			var sql = "select id, filename from seriesreport";
			// On a server the REPLACE turns each 0 of the pattern into a hex digit class, so the
			// query returns only names that are not shaped like a uuid plus .pdf. Other databases
			// return every row and rely on the TryParse check below.
			if (ctx.IsServer)
			{
				// first sort out any other incorrect reports filenames
				sql += " where filename not like REPLACE('00000000-0000-0000-0000-000000000000.pdf', '0', '[0-9a-fA-F]')";
			}

			object[][] reports = ctx.ExecuteQuery(sql);
			foreach (object[] report in reports)
			{
				var id = (Guid)report[0];
				var fileName = (string)report[1];

				Guid guid;
				var fileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
				// Guid.TryParse is the final test on both paths, so a name that already parses as
				// a uuid is left as it is.
				if (!Guid.TryParse(fileNameWithoutExt, out guid))
				{
					string sourcePath = Path.Combine(reportsDir, fileName);
					// The new name is built from the row's own id, which gives each report a
					// distinct name without any lookup.
					string newName = id.ToString() + ".pdf";

					// A missing file is not an error: the move is skipped but the row is still
					// renamed below.
					if (File.Exists(sourcePath))
					{
						string newPath;
						if (flatStructure)
						{
							newPath = Path.Combine(reportsDir, newName);
						}
						else
						{
							var newDir = DirectoryUtil.GetDirectoryFromFilename(reportsDir, newName);
							newPath = Path.Combine(newDir, newName);
						}
						try
						{
							File.Move(sourcePath, newPath);
						}
						catch
						{
							// The failure is logged with both paths and rethrown, which stops the
							// upgrade before this row's filename is updated, so the row keeps
							// pointing at the file that was not moved.
							Log.ErrorFormat("Failed to move file '{0}' to directory '{1}'", sourcePath, newPath);
							throw;
						}
					}

					ctx.ExecuteQuery("update seriesreport set filename = @filename where id = @id",
							new Dictionary<string, object> { { "@filename", newName }, { "@id", id } });
				}
			}
		}

		/// <summary>
		/// Finds where report files live and whether they are stored flat. Non-server databases
		/// always use Data/Reports under the data root, flat. On a server, MachineSettings.xml
		/// decides. A non-empty ReportsDirectory is mapped through ctx.MapPath and used flat.
		/// Otherwise the folder is Reports under the mapped DataDirectory, or under DataRoot/Data
		/// when that is empty too, and the nested layout is used.
		/// </summary>
		private string GetReportsDirectory(out bool flatStructure)
		{
			flatStructure = true;
			if (ctx.IsServer)
			{
				var path = Path.Combine(ctx.DataRootDirectory, "Settings", "MachineSettings.xml");
				var xDoc = new XmlDocument();
				// Load throws when the settings file cannot be read, and the lookups below expect
				// a MachineSettings root element.
				xDoc.Load(path);
				var machineNode = xDoc.SelectSingleNode("MachineSettings");
				var reportDirNode = machineNode.SelectSingleNode("ReportsDirectory");
				string reportsDir = reportDirNode != null ? reportDirNode.InnerText : null;
				if (string.IsNullOrEmpty(reportsDir))
				{
					flatStructure = false;
					var dataDirNode = machineNode.SelectSingleNode("DataDirectory");
					var dataRoot = dataDirNode != null ? dataDirNode.InnerText : null;

					if (string.IsNullOrEmpty(dataRoot))
					{
						dataRoot = Path.Combine(ctx.DataRootDirectory, "Data");
					}
					else
					{
						dataRoot = ctx.MapPath(dataRoot);
					}
					reportsDir = Path.Combine(dataRoot, "Reports");
				}
				else
				{
					reportsDir = ctx.MapPath(reportsDir);
				}
				return reportsDir;
			}
			return Path.Combine(ctx.DataRootDirectory, "Data", "Reports");
		}

		/// <summary>
		/// Adds a nullable column to SeriesOrder and fills it from each live
		/// HL7_UniversalServiceIdentifier property whose entity is a series order. Orders without
		/// such a property keep NULL.
		/// </summary>
		private void MoveHL7IdentifierToSeriesOrderTable()
		{
			// salvage the HL7_UniversalServiceIdentifier metadata extended properties into a database column
			ctx.ExecuteNonQuery("ALTER TABLE SeriesOrder ADD universalServiceIdentifier nvarchar(256) NULL");
			object[][] extendedProps = ctx.ExecuteQuery(
							@"select so.id, ep.value from ExtendedProperty ep 
                                                inner join metadata m on m.id = ep.metadatafk 
                                                inner join seriesorder so on so.id = ep.entityid
                                                where m.propertyName = 'HL7_UniversalServiceIdentifier' 
                                                         and m.isdeleted = 0 and ep.isdeleted = 0");

			foreach (object[] extProp in extendedProps)
			{
				var soId = (Guid)extProp[0];
				var usi = extProp[1];
				ctx.ExecuteNonQuery("update seriesorder set universalServiceIdentifier = @usi where id = @id", 
						    new Dictionary<string, object>{{"@usi", usi}, {"@id", soId}});
			}
		}

		/// <summary>
		/// Turns live HL7_PatientAccountNumber properties on patients into PatientIdentifier rows
		/// of a fixed account number type. When there are no such properties, the type is not
		/// created at all.
		/// </summary>
		private void MoveHL7AccountNumbers()
		{
			object[][] extendedProps = ctx.ExecuteQuery(
					@"select p.id, ep.value from ExtendedProperty ep 
                                                inner join metadata m on m.id = ep.metadatafk 
                                                inner join patient p on p.id = ep.entityid
                                                where m.entityName = 'Patient' AND m.propertyName = 'HL7_PatientAccountNumber' 
                                                         and m.isdeleted = 0 and ep.isdeleted = 0");

			if (extendedProps.Any())
			{
				// create an HL7 Account Number PatientIdentifier type
				var hl7AccNoId = new Guid("d11b2150-174a-437f-9675-8fb5d99f083e");
				CreateHL7AccountNumberIdentifierType(hl7AccNoId);

				foreach (object[] extProp in extendedProps)
				{
					// add them in the patient identifier table
					if (extProp[1] != DBNull.Value)
					{
						var patientId = (Guid)extProp[0];
						var accNo = (string)extProp[1];
						// The id is derived from "patient id-type id", so a given patient and type
						// always map to the same identifier id. This is the same scheme
						// MigratePatientIdentifiers uses for its rows.
						ctx.ExecuteNonQuery("insert into patientidentifier(id, patientFk, patientIdentifierTypeFk, value) values (@id, @patientId, @patientTypeId, @value)",
							new Dictionary<string, object>
							{
								{"@id", GuidDeterministic.Create(string.Format("{0}-{1}", patientId.ToString(), hl7AccNoId.ToString()))},
								{"@patientId", patientId},
								{"@patientTypeId", hl7AccNoId},
								{"@value", accNo},
							});
					}
				}
			}
		}

		/// <summary>
		/// Inserts the identifier type and appends a number to the name each time the insert throws
		/// a SqlException, for example when the unique name index already holds that name. The
		/// attempts use the base name, then the name with 1, 2 and 3 appended. A fourth failure
		/// raises index to 4 and rethrows the exception.
		/// </summary>
		private void CreateHL7AccountNumberIdentifierType(Guid id)
		{
			var inserted = false;
			var index = 0;
			do
			{
				try
				{
					var name = "HL7 Account Number";
					if (index > 0)
					{
						name += index.ToString();
					}
					ctx.ExecuteNonQuery(
					    "INSERT INTO PatientIdentifierType(id,name,label,validationRegex) VALUES (@id, @name, 'Account Number', '')",
					    new Dictionary<string, object> {{"@id", id}, {"@name", name}});
					inserted = true;
				}
				catch (SqlException)
				{
					index++;
					if (index > 3)
					{
						throw;
					}
				}
			} while (!inserted);
		}

		/// <summary>
		/// Builds the patient identifier schema and fills it from three sources. Per-unit DomainId
		/// metadata becomes one type per unit, with the metadata id reused as the type id and the
		/// name formed as unit name plus label. The Patient.domainId column becomes values of a
		/// fixed Patient ID type. DomainId extended properties become values of their unit's type.
		/// Defaults on the new tables fill modSyncState, serverChangeDate and isDeleted, so the
		/// inserts supply only the id, the name, label and regex, or the value.
		/// </summary>
		private void MigratePatientIdentifiers()
		{
			ctx.ExecuteNonQuery(@"CREATE TABLE PatientIdentifierType(
	      id uniqueidentifier NOT NULL,
	      name nvarchar(128) NOT NULL,
	      label nvarchar(64) NOT NULL,
      	validationRegex nvarchar(2048) NULL,
	      validationMessage nvarchar(512) NULL,
	      modSyncState int NOT NULL,
	      serverChangeDate datetime NOT NULL,
	      isDeleted bit NOT NULL
      )");
			ctx.ExecuteNonQuery("ALTER TABLE PatientIdentifierType ADD CONSTRAINT PK_PatientIdentifierType PRIMARY KEY (id)");
			ctx.ExecuteNonQuery("ALTER TABLE PatientIdentifierType ADD CONSTRAINT DF_PatientIdentifierType_id DEFAULT newid() FOR id");
			ctx.ExecuteNonQuery("ALTER TABLE PatientIdentifierType ADD CONSTRAINT DF_PatientIdentifierType_modSyncState DEFAULT (2) FOR modSyncState");
			ctx.ExecuteNonQuery("ALTER TABLE PatientIdentifierType ADD CONSTRAINT DF_PatientIdentifierType_serverChangeDate DEFAULT getdate() FOR serverChangeDate");
			ctx.ExecuteNonQuery("ALTER TABLE PatientIdentifierType ADD CONSTRAINT DF_PatientIdentifierType_isDeleted DEFAULT (0) FOR isDeleted");
			ctx.ExecuteNonQuery("alter table PatientIdentifierType add constraint IX_PatientIdentifierType_name UNIQUE NONCLUSTERED (name)");

			// Added as nullable because units are linked to a type only further down. It is made
			// NOT NULL once every unit has a type.
			ctx.ExecuteNonQuery("ALTER TABLE Unit ADD patientIdentifierTypeFk UNIQUEIDENTIFIER NULL");
			ctx.ExecuteNonQuery("ALTER TABLE Unit ADD CONSTRAINT FK_Unit_PatientIdentifierType FOREIGN KEY (patientIdentifierTypeFk) REFERENCES PatientIdentifierType(id)");
			
			ctx.ExecuteNonQuery(@"CREATE TABLE PatientIdentifier(
	      id uniqueidentifier NOT NULL,
	      patientFk uniqueidentifier NOT NULL,
	      patientIdentifierTypeFk uniqueidentifier NOT NULL,
	      value nvarchar(128) NOT NULL,
	      modSyncState int NOT NULL,
	      serverChangeDate datetime NOT NULL,
	      isDeleted bit NOT NULL)");
			ctx.ExecuteNonQuery("ALTER TABLE PatientIdentifier ADD CONSTRAINT PK_PatientIdentifier PRIMARY KEY (id)");
			ctx.ExecuteNonQuery("ALTER TABLE PatientIdentifier ADD CONSTRAINT FK_PatientIdentifier_Patient FOREIGN KEY(patientFk) REFERENCES Patient(id)");
			ctx.ExecuteNonQuery("ALTER TABLE PatientIdentifier ADD CONSTRAINT FK_PatientIdentifier_PatientIdentifierType FOREIGN KEY(patientIdentifierTypeFk) REFERENCES PatientIdentifierType(id)");
			ctx.ExecuteNonQuery("ALTER TABLE PatientIdentifier ADD CONSTRAINT DF_PatientIdentifier_id DEFAULT newid() FOR id");
			ctx.ExecuteNonQuery("ALTER TABLE PatientIdentifier ADD CONSTRAINT DF_PatientIdentifier_modSyncState DEFAULT (2) FOR modSyncState");
			ctx.ExecuteNonQuery("ALTER TABLE PatientIdentifier ADD CONSTRAINT DF_PatientIdentifier_serverChangeDate DEFAULT getdate() FOR serverChangeDate");
			ctx.ExecuteNonQuery("ALTER TABLE PatientIdentifier ADD CONSTRAINT DF_PatientIdentifier_isDeleted DEFAULT (0) FOR isDeleted");

			// default the RegEx and validation message based on the "DomainID" attribute
			string patientIdLabel = "Patient ID";
			// Without the settings file the label stays "Patient ID" and the regex stays empty.
			// When the file is present, either value may be overridden, and the one regex is then
			// given to the per-unit types and the Patient ID type alike.
			string domainRegEx = string.Empty;
			if (!string.IsNullOrWhiteSpace(ctx.DataRootDirectory))
			{
				var path = Path.Combine(ctx.DataRootDirectory, "Settings", "OrganisationSettings.xml");
				if (File.Exists(path))
				{
					var xDoc = new XmlDocument();
					xDoc.Load(path);
					var orgNode = xDoc.SelectSingleNode("OrganisationSettings");
					var labelNode = orgNode.SelectSingleNode("DomainIdText");
					patientIdLabel = labelNode == null ? patientIdLabel : labelNode.InnerText;

					labelNode = orgNode.SelectSingleNode("DomainIdMask");
					domainRegEx = labelNode == null ? domainRegEx : labelNode.InnerText;
				}	
			}

			// migrate the patientIdentifier type and values for metadata config
			ctx.ExecuteNonQuery(@"INSERT INTO PatientIdentifierType(id,name,label,validationRegex)
              SELECT Metadata.id, (Unit.name + ' ' + Metadata.label), Metadata.label, @validationRegex
              FROM Metadata 
              INNER JOIN Unit on Metadata.unitFk = Unit.id
              WHERE Metadata.entityName = 'Patient' AND Metadata.propertyName = 'DomainId' AND Metadata.isDeleted = 0 AND Unit.isDeleted = 0;",
			                    new Dictionary<string, object> { { "@validationRegex", domainRegEx } });

			// add the Patient_ID type for the main "Domain Id"
			ctx.ExecuteNonQuery("INSERT INTO PatientIdentifierType(id,name,label,validationRegex) " +
			                    "VALUES ('3FE1E296-2C0F-484D-9EBC-EA45D9B2E09F', 'Patient ID', @label, @validationRegex)",
			                    new Dictionary<string, object> { { "@label", patientIdLabel }, { "@validationRegex", domainRegEx } });

			// add the Patient_ID patient identifier for the consolidated domain ID
			object[][] patientIdentifiers = ctx.ExecuteQuery(@"SELECT id, domainId
                                                          FROM Patient
                                                          WHERE domainId IS NOT NULL");
			// Each non-null Patient.domainId becomes a row of the fixed Patient ID type inserted
			// just above.
			if (patientIdentifiers.Any())
			{
				foreach (var patientIdentifier in patientIdentifiers)
				{
					var patientId = (Guid)patientIdentifier[0];
					var domainId = (string)patientIdentifier[1];
					// Same fixed id as the type row inserted above, so every row in this loop
					// references that type.
					var patientIdTypeId = new Guid("3FE1E296-2C0F-484D-9EBC-EA45D9B2E09F");
					ctx.ExecuteNonQuery("INSERT INTO PatientIdentifier(id, patientFk, patientIdentifierTypeFk, value) values (@id, @patientId, @patientTypeId, @value)",
						new Dictionary<string, object>
						{
							{"@id", GuidDeterministic.Create(string.Format("{0}-{1}", patientId.ToString(), patientIdTypeId.ToString()))},
							{"@patientId", patientId},
							{"@patientTypeId", patientIdTypeId},
							{"@value", domainId},
						});
				}
			}

			// add the DomainId_ARC extended properties to the PatientIdentifier table
			object[][] extendedProps = ctx.ExecuteQuery(@"SELECT patient.id, Metadata.id, ex.value
                                                   FROM patient
                                                   INNER JOIN ExtendedProperty ex ON ex.entityId = patient.id
                                                   INNER JOIN metadata ON Metadata.id = ex.metadataFk
                                                   WHERE Metadata.entityName = 'Patient' AND Metadata.propertyName = 'DomainId' AND 
                                                       Metadata.isDeleted = 0 AND ex.isDeleted = 0 AND Patient.isDeleted = 0;");
			if (extendedProps.Any())
			{
				foreach (object[] extProp in extendedProps)
				{
					var patientId = (Guid)extProp[0];
					// The Metadata id doubles as the type id, which matches the per-unit types
					// created from the same metadata rows.
					var patientIdTypeId = (Guid)extProp[1];
					// Convert.ToString turns a DBNull value into an empty string, so such rows are
					// inserted here and then removed by the empty-value delete below.
					var domainId = Convert.ToString(extProp[2]);
					ctx.ExecuteNonQuery("INSERT INTO PatientIdentifier(id, patientFk, patientIdentifierTypeFk, value) values (@id, @patientId, @patientTypeId, @value)",
						new Dictionary<string, object>
						{
							{"@id", GuidDeterministic.Create(string.Format("{0}-{1}", patientId.ToString(), patientIdTypeId.ToString()))},
							{"@patientId", patientId},
							{"@patientTypeId", patientIdTypeId},
							{"@value", domainId},
						});
				}
			}
			// remove all empty PatientIdentifier values
			ctx.ExecuteNonQuery("DELETE FROM PatientIdentifier WHERE value IS NULL OR value = '';");

			// Metadata rows whose id is also a type id are the per-unit types, so each one links
			// its unit to that type. Units still left without a type then get the fixed Patient ID
			// type, which lets the column become NOT NULL.
			object[][] units = ctx.ExecuteQuery("SELECT id, unitFk FROM Metadata where unitFk IS NOT NULL AND Metadata.isDeleted = 0 AND id IN (SELECT id FROM PatientIdentifierType);");
			foreach (object[] unit in units)
			{
				ctx.ExecuteNonQuery(string.Format("UPDATE Unit SET patientIdentifierTypeFk = '{0}' where id = '{1}'", unit[0], unit[1]));
			}
			ctx.ExecuteNonQuery("UPDATE Unit SET patientIdentifierTypeFk = '3FE1E296-2C0F-484D-9EBC-EA45D9B2E09F' WHERE patientIdentifierTypeFk IS NULL;");

			// The index is dropped before the column it covers, because SQL Server will not drop a
			// column that an index still uses.
			ctx.DropIndex("Patient", "IDX_DomainID");
			ctx.DropColumn("Patient", "DomainID", "dbo");
			ctx.ExecuteNonQuery("ALTER TABLE Unit ALTER COLUMN patientIdentifierTypeFk UNIQUEIDENTIFIER NOT NULL");
			ctx.ExecuteNonQuery(
			    @"CREATE NONCLUSTERED INDEX [IX_PatientIdentifier_PatientIdentifierType_Patient_Deleted_Value] ON [PatientIdentifier]
                                (
                                 [patientIdentifierTypeFk] ASC,
	                               [patientFk] ASC,
	                               [isDeleted] ASC
                                )
                                INCLUDE ([value])
                                WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)");

			ctx.ExecuteNonQuery(
			    @"CREATE NONCLUSTERED INDEX [IX_PatientIdentifier_Patient] ON [PatientIdentifier]
                                (
	                                [patientFk] ASC,
	                                [isDeleted] ASC
                                )");
		}

		/// <summary>
		/// Must run last in Run, since every earlier step reads these tables. ExtendedProperty,
		/// which points at Metadata through metadataFk, is dropped first.
		/// </summary>
		private void RemoveExtendedProperties()
		{
			ctx.DropTable("ExtendedProperty", "dbo");
			ctx.DropTable("Metadata", "dbo");
		}
	}
}
