/*
 * Builds an in-memory zip holding two CSV files for a recipient group: one row per supplied staff
 * user, and one row per assessment action the repository returns for the group. Export creates the
 * archive and asks each private builder for a rewound CSV stream, which it copies into its own zip
 * entry. Both builders pass their rows to CreateCsvDocument, which starts the document from a
 * column list and then writes each record in order, so each row's values must follow its column
 * list's order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Silhouette.Common.Export;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Settings;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin;

/// <summary>
/// Produces the zip export of an email recipient group and its members.
/// </summary>
public class EmailRecipientExporter(
    IRecipientGroupRepository recipientGroupRepository,
    IAssessmentRepository assessmentRepository)
    : IEmailRecipientExporter
{
    private readonly IRecipientGroupRepository recipientGroupRepository = recipientGroupRepository ?? throw new ArgumentNullException(nameof(recipientGroupRepository));
    private readonly IAssessmentRepository assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
    /// <summary>
    /// Column definition for the members CSV; its seven entries must stay in the same order as the
    /// values CreateRecipientGroupMembersCsvStream puts in each row.
    /// </summary>
    public static readonly List<ColumnDetails> RecipientGroupMembersColumns =
    [
        new ColumnDetails("Id", ColumnDataType.Guid),
        new ColumnDetails("UserName", ColumnDataType.String),
        new ColumnDetails("Status", ColumnDataType.String),
        new ColumnDetails("Email", ColumnDataType.String),
        new ColumnDetails("FirstName", ColumnDataType.String),
        new ColumnDetails("MiddleName", ColumnDataType.String),
        new ColumnDetails("LastName", ColumnDataType.String)
    ];
    
    /// <summary>
    /// Column definition for the actions CSV; the first four values come from the action and the
    /// last three from its active assessment type version, in this order.
    /// </summary>
    public static readonly List<ColumnDetails> RecipientEmailActionsColumns =
    [
        new ColumnDetails("Id", ColumnDataType.Guid),
        new ColumnDetails("Name", ColumnDataType.String),
        new ColumnDetails("Enabled", ColumnDataType.String),
        new ColumnDetails("Description", ColumnDataType.String),
        new ColumnDetails("AssessmentTypeId", ColumnDataType.Guid),
        new ColumnDetails("AssessmentTypeName", ColumnDataType.String),
        new ColumnDetails("AssessmentType", ColumnDataType.String)
    ];

    public const string RecipientGroupMembersFileName = "RecipientGroupMembers.csv";
    public const string RecipientEmailActionsFileName = "RecipientGroupEmailActions.csv";
    
    /// <inheritdoc />
    public MemoryStream Export(Guid recipientGroupId, IReadOnlyList<StaffUser> allMembers)
    {
        if (recipientGroupId == Guid.Empty)
            throw new ArgumentException("A recipient group Id is required.", nameof(recipientGroupId));

        if (allMembers == null)
        {
            throw new ArgumentNullException(nameof(allMembers));
        }

        var outputStream = new MemoryStream();

        // leaveOpen is true so that disposing the archive, which finishes writing the zip, does
        // not also close the outputStream that is returned.
        using (var zip = new ZipArchive(outputStream, ZipArchiveMode.Create, true))
        {
            var csvMembersEntry = zip.CreateEntry(RecipientGroupMembersFileName);
            
            var csvMembersExportStream = CreateRecipientGroupMembersCsvStream(allMembers);
            
            using (var entryStream = csvMembersEntry.Open())
                csvMembersExportStream.CopyTo(entryStream);

            var csvActionsEntry = zip.CreateEntry(RecipientEmailActionsFileName);
            
            var csvActionsExportStream = CreateAssessmentActionsCsvStream(recipientGroupId);
            
            using (var entryStream = csvActionsEntry.Open())
                csvActionsExportStream.CopyTo(entryStream);
        }

        // The archive is only complete once the using block has ended, so the stream is rewound
        // here for the caller to read from the first byte.
        outputStream.Seek(0, SeekOrigin.Begin);

        return outputStream;
    }

    private MemoryStream CreateAssessmentActionsCsvStream(Guid recipientGroupId)
    {
        var stream = new MemoryStream();

        var rows = new List<List<object>>();

        var actions = recipientGroupRepository.GetAssessmentActions(recipientGroupId, false);

        if (actions != null)
        {
            foreach (var action in actions)
            {
                // The action's Status enum name is what fills the Enabled column.
                var values = new List<object> {
                    action.Id,
                    action.Name,
                    action.Status.ToString(),
                    action.Description
                };

                var assessmentTypeVersion = assessmentRepository.GetActiveAssessmentTypeVersion(action.AssessmentTypeId.Value);

                // Actions whose assessment type has no active version are left out of the CSV
                // entirely rather than written with blank type columns.
                if (assessmentTypeVersion != null)
                {
                    values.Add(assessmentTypeVersion.Id);
                    values.Add(assessmentTypeVersion.Row.name);
                    values.Add(assessmentTypeVersion.AssessmentTypeType.ToString());

                    rows.Add(values);
                }
            }
        }

        CreateCsvDocument(RecipientEmailActionsColumns.ToArray(), rows, stream);

        return stream;
    }

    private MemoryStream CreateRecipientGroupMembersCsvStream(IEnumerable<StaffUser> members)
    {
        var stream = new MemoryStream();

        var rows = new List<List<object>>();

        foreach (var user in members)
        {
            // Row.status is cast to StaffUserStatus and written as its name; a value with no
            // matching enum member would be written as digits.
            var row = new List<object>
            {
                user.Id,
                user.Row.login,
                ((StaffUserStatus)user.Row.status).ToString(),
                user.Row.email,
                user.Row.firstName,
                user.Row.middleName,
                user.Row.lastName
            };

            rows.Add(row);
        }

        CreateCsvDocument(RecipientGroupMembersColumns.ToArray(), rows, stream);
        
        return stream;
    }

    private void CreateCsvDocument(ColumnDetails[] columns, IEnumerable<List<object>> rows, Stream outputStream)
    {
        // Fields are separated by commas, and dates use the organisation-wide formats from
        // OrganisationSettings.Instance.
        using (var dataFile = new CsvDataExportDocument(string.Empty, ',', OrganisationSettings.Instance.DateFormat, OrganisationSettings.Instance.DateTimeFormat))
        {
            dataFile.StartNewDocument(null, null, columns);

            // A null rows sequence yields a document with no records.
            if (rows != null)
            {
                foreach (var row in rows)
                {
                    dataFile.WriteRecord(row.ToArray());
                }
            }

            dataFile.Save(outputStream);
        }

        // Rewinding lets the CopyTo in Export read the whole CSV instead of starting wherever Save
        // left the position.
        outputStream.Position = 0;
    }
}
