/*
 * Manages source lists (lookup types) and their items: listing, creating and renaming types,
 * searching items, and moving a type's items in and out as CSV. An upload runs its steps in a
 * fixed order: header check, record read, caret handling, then per-row validation while building a
 * DataTable. Only a complete table reaches the repository, so one bad row rejects the whole file.
 * Validation failures come back as BadRequest results with a message rather than as exceptions.
 * Names are trimmed and checked for case-insensitive uniqueness before a create or an update.
 * GetColumns reads a table's column names directly over a database connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CsvHelper;
using log4net;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Lookup
{
    public class LookupService : ILookupService
    {
        /// <summary>
        /// A single logger shared by all instances, used for header failures and any upload
        /// exception.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(LookupService));
        private readonly ILookupRepository lookupRepository;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
        /// <summary>
        /// Search strings longer than this are rejected before being split into terms.
        /// </summary>
        private const int MaxSearchStringLength = 100;

        public LookupService(ILookupRepository lookupRepository, IClaimsPrincipalProvider claimsPrincipalProvider)
        {
            this.lookupRepository = lookupRepository ?? throw new ArgumentNullException(nameof(lookupRepository));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
        }

        public IOperationResult<List<LookupTypeDto>> GetLookupTypes()
        {
            // Returned sorted by name, each type mapped to a DTO. Map throws if the repository
            // yields a null entry.
            var result = lookupRepository.GetLookupTypes()
                .OrderBy(type => type.Name)
                .Select(LookupTypeDto.Map)
                .ToList();

            return OperationResult<List<LookupTypeDto>>.Ok(result);
        }

        /// <summary>
        /// Reads the first row and validates it as the header against LookupItemRecordCsv's
        /// expected columns. It must run before GetRecordsAsync, because it consumes that header
        /// row. A header mismatch produces a message naming the expected columns, while any other
        /// read failure produces a generic parse error.
        /// </summary>
        private bool IsHeaderValid(CsvReader csvReader, out string error)
        {
            try
            {
                csvReader.Read();
                csvReader.ReadHeader();
                csvReader.ValidateHeader<LookupItemRecordCsv>();
            }
            catch (HeaderValidationException ex)
            {
                // Alternative names for one header are joined with spaces, and separate headers
                // with commas. For example, missing Code and Description headers give "Header row
                // invalid, expected: Code, Description".
                error = "Header row invalid, expected: " + string.Join(", ", ex.InvalidHeaders.Select(ih => string.Join(" ", ih.Names)));
                Log.Error($"Header invalid in uploaded Source List CSV file, Exception: {ex.Message}");
                return false;
            }
            catch (Exception)
            {
                error = "Error Parsing CSV file.";
                return false;
            }
            error = null;
            return true;
        }

        /// <summary>
        /// Builds rows shaped for the LookupItem table, with a new Guid per row and the target type
        /// as the foreign key. The first record that fails a check stops the loop and returns null
        /// with an error, so a partially filled table is never returned.
        /// </summary>
        private DataTable GetDataTable(Guid lookup_type_id, List<LookupItemRecordCsv> csvRecords, out string error)
        {
            var dataTable = new DataTable("LookupItem");
            dataTable.Columns.Add("id", typeof(Guid));
            dataTable.Columns.Add("code", typeof(string));
            dataTable.Columns.Add("lookupTypeFk", typeof(Guid));
            dataTable.Columns.Add("description", typeof(string));
            dataTable.Columns.Add("searchDetails", typeof(string));

            // The comparison ignores case, so "ABC" and "abc" count as the same code.
            var encounteredCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            for (var recordIndex = 0; recordIndex < csvRecords.Count; recordIndex++)
            {
                // Check for duplicated Codes.
                if (!encounteredCodes.Add(csvRecords[recordIndex].Code))
                {
                    // The duplicate check runs before the empty-field check. Two rows with an
                    // empty Code are therefore reported as a duplicate rather than as empty
                    // fields.
                    error = $"Duplicate Code: '{csvRecords[recordIndex].Code}' not allowed.";
                    return null;
                }
                // Check Codes, Descriptions are filled
                if (string.IsNullOrEmpty(csvRecords[recordIndex].Code) ||
                    (string.IsNullOrEmpty(csvRecords[recordIndex].Description)))
                {
                    error = $"Line {recordIndex + 1} contains empty fields for Code or Description";
                    return null;
                }
                // Sanity check that the lengths of the fields are within limits set in the database
                if (csvRecords[recordIndex].Code.Length > 50)
                {
                    // Lengths are checked only after the row has a non-empty Code and Description.
                    // The limits are 50 for Code, 256 for Description and 512 for SearchPattern,
                    // and the first one exceeded is reported.
                    error = $"Incorrect length of the field. Code (max length: {50}): '{csvRecords[recordIndex].Code}'";
                    return null;
                }
                if (csvRecords[recordIndex].Description.Length > 256)
                {
                    error = $"Incorrect length of the field. Description (max length: {256}): '{csvRecords[recordIndex].Description}'";
                    return null;
                }
                if (csvRecords[recordIndex].SearchPattern.Length > 512)
                {
                    error = $"Incorrect length of the field. Search Pattern (max length: {512}): '{csvRecords[recordIndex].SearchPattern}'";
                    return null;
                }

                // Add record to dataTable
                var row = dataTable.NewRow();
                // Every upload assigns fresh ids, so item ids are not preserved from any earlier
                // upload of the same list.
                row["id"] = Guid.NewGuid();
                row["code"] = csvRecords[recordIndex].Code;
                row["lookupTypeFk"] = lookup_type_id;
                row["description"] = csvRecords[recordIndex].Description;
                row["searchDetails"] = csvRecords[recordIndex].SearchPattern;
                dataTable.Rows.Add(row);
            }

            error = null;
            return dataTable;
        }

        /// <summary>
        /// Each step can end the upload early: header check, reading records, caret screening, row
        /// validation, then the repository write. Any exception along the way, including one from
        /// the repository, is logged and returned as a generic Error status. The using declarations
        /// dispose the reader chain when the method returns.
        /// </summary>
        public async Task<IOperationResult<LookupTypeDto>> UploadCsv(Guid id, byte[] csvContent)
        {
            try
            {
                using var stream = new MemoryStream(csvContent);
                using var streamReader = new StreamReader(stream);
                using var csvReader = new CsvReader(streamReader, LookupItemRecordCsv.CsvConfiguration);

                if (!IsHeaderValid(csvReader, out var headerError))
                {
                    return OperationResult<LookupTypeDto>.Error(OperationStatus.BadRequest, headerError);
                }

                var records = new List<LookupItemRecordCsv>();

                // Reads all rows after the header consumed by IsHeaderValid.
                records.AddRange(await csvReader.GetRecordsAsync<LookupItemRecordCsv>().ToListAsync());

                var caretCheckedRecords = new List<LookupItemRecordCsv>();

                foreach (var record in records)
                {
                    // A record with the disallowed caret form rejects the whole upload. Other
                    // records containing a caret are replaced by their decoded copy, so
                    // GetDataTable checks lengths and duplicates on the decoded values.
                    if (record.ContainsDisallowedExcelCaretChar())
                    {
                        return OperationResult<LookupTypeDto>.Error(OperationStatus.BadRequest,
                            $"Incorrect field contents on Code '{record.Code}': CSV import does not support Code fields with a caret as the first character.");
                    }

                    if (record.ContainsExcelCaret())
                    {
                        caretCheckedRecords.Add(record.ExcelCaretDecode());
                    }
                    else
                    {
                        caretCheckedRecords.Add(record);
                    }
                }

                var dataTable = GetDataTable(id, caretCheckedRecords, out var dataTableError);

                if (dataTable == null)
                {
                    return OperationResult<LookupTypeDto>.Error(OperationStatus.BadRequest, dataTableError);
                }

                // Reached only with a fully validated table. The returned type is mapped back, and
                // Map throws on null, which the catch below turns into an Error result.
                var modifiedLookupTypeDto = lookupRepository.UploadCsv(id, dataTable);
                var result = LookupTypeDto.Map(modifiedLookupTypeDto);

                return OperationResult<LookupTypeDto>.Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"Error uploading CSV file: {ex.Message}");
                return OperationResult<LookupTypeDto>.Error(OperationStatus.Error, "Error uploading CSV file.");
            }
        }

        /// <summary>
        /// Returns NotFound for an unknown list. Otherwise it writes the CSV into the caller's
        /// stream and returns the list's name as the result value.
        /// </summary>
        public async Task<IOperationResult<string>> GetCsv(Guid id, Stream stream)
        {
            var lookup = lookupRepository.GetLookupType(id);
            if (lookup == null)
            {
                return OperationResult<string>.Error(OperationStatus.NotFound, new OperationError("id", $"Source list id: {id} not found."));
            }

            await ConvertToCsv(id, stream);
            return OperationResult<string>.Ok(lookup.Name);
        }

        /// <summary>
        /// The StreamWriter is opened with leaveOpen set to true, so disposing it flushes the data
        /// without closing the caller's stream. Writing the header and then calling NextRecordAsync
        /// ends the header line before the records begin.
        /// </summary>
        private async Task ConvertToCsv(Guid id, Stream stream)
        {
            var lookupItems = lookupRepository.GetLookupItems(id);
            using (var streamWriter = new StreamWriter(stream, Encoding.UTF8, 1024, true))
            using (var csvWriter = new CsvWriter(streamWriter, CultureInfo.InvariantCulture))
            {
                csvWriter.WriteHeader<LookupItemRecordCsv>();
                await csvWriter.NextRecordAsync();
                await csvWriter.WriteRecordsAsync(lookupItems);
            }
            // Rewinds after the using blocks have flushed, so the caller reads the CSV from its
            // first byte. This requires a seekable stream.
            stream.Seek(0, SeekOrigin.Begin);
        }

        public IEnumerable<string> GetColumns(string tableName)
        {
            IEnumerable<string> columns = new List<string>();

            // The connection wrapper is disposed as soon as the column names have been read.
            using (var connectionWrapper = Database.Instance.GetConnection())
            {
                columns = DatabaseUtil.GetColumnNamesForTable(connectionWrapper.Connection, tableName);
            }

            return columns;
        }
        
        public IOperationResult<LookupTypeDto> CreateLookupType(LookupTypeDto lookupTypeDto)
        {
            // A null Name or Description becomes an empty string before trimming. A name that is
            // blank or whitespace-only is then rejected as missing.
            var trimmedName = (lookupTypeDto.Name ?? string.Empty).Trim();
            var trimmedDescription = (lookupTypeDto.Description ?? string.Empty).Trim();

            var validationError = ValidateRequestParams(trimmedName, trimmedDescription);
            if (validationError != null)
            {
                return OperationResult<LookupTypeDto>.Error(OperationStatus.BadRequest, validationError);
            }

            var lookupType = lookupRepository.CreateLookupType(trimmedName, trimmedDescription);

            var result = LookupTypeDto.Map(lookupType);

            return OperationResult<LookupTypeDto>.Ok(result);
        }

        public IOperationResult<LookupTypeDto> UpdateLookupType(LookupTypeDto lookupType)
        {
            // An Id is required. It is also passed to validation so that keeping the list's
            // current name does not count as a clash with itself.
            if (!lookupType.Id.HasValue)
            {
                return OperationResult<LookupTypeDto>.Error(OperationStatus.BadRequest,
                    new OperationError("lookupType", "An Id must be provided to update a source list."));
            }

            var trimmedName = (lookupType.Name ?? string.Empty).Trim();
            var trimmedDescription = (lookupType.Description ?? string.Empty).Trim();

            var validationError = ValidateRequestParams(trimmedName, trimmedDescription, lookupType.Id);
            if (validationError != null)
            {
                return OperationResult<LookupTypeDto>.Error(OperationStatus.BadRequest, validationError);
            }

            var updatedLookupType = lookupRepository.UpdateLookupType(lookupType.Id.Value, trimmedName, trimmedDescription);

            var result = LookupTypeDto.Map(updatedLookupType);

            return OperationResult<LookupTypeDto>.Ok(result);
        }
        
        public IOperationResult<IReadOnlyList<LookupItemDto>> SearchLookupItems(Guid lookupTypeId, string searchString)
        {
            // The length is checked on the raw string, before any splitting or removal of spaces.
            if (!string.IsNullOrEmpty(searchString) && searchString.Length > MaxSearchStringLength)
            {
                return OperationResult<List<LookupItemDto>>.Error(OperationStatus.BadRequest,
                    new OperationError("searchString", $"Search string cannot have more than {MaxSearchStringLength} characters."));
            }

            // Splits on spaces only and drops empty pieces, so "  leg  ulcer " becomes ["leg",
            // "ulcer"]. A null or empty search sends an empty term array to the repository.
            string[] splitValues = searchString?.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();
            var result = lookupRepository.SearchLookupItems(lookupTypeId, splitValues).Select(LookupItemDto.Map).ToList();

            return OperationResult<IReadOnlyList<LookupItemDto>>.Ok(result);
        }

        /// <summary>
        /// Checks run in order and the first failure is returned: name required, name length,
        /// description length, then uniqueness. Uniqueness loads every type and compares names
        /// ignoring case, skipping the type with the given Id. With no Id, any existing match
        /// fails.
        /// </summary>
        private OperationError ValidateRequestParams(string name, string description, Guid? lookupTypeId = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                return new OperationError("name", "The source list name is required.");
            }

            if (name.Length > LookupType.NameMaxLength)
            {
                return new OperationError("name", "The source list name is too long.");
            }

            if (description?.Length > LookupType.DescriptionMaxLength)
            {
                return new OperationError("description", "The source list description is too long.");
            }

            var nameAlreadyExists = lookupRepository.GetLookupTypes()
                .Any(lookupType => lookupType.Name.Equals(name, StringComparison.OrdinalIgnoreCase) &&
                                   (!lookupTypeId.HasValue || lookupType.Id != lookupTypeId));

            if (nameAlreadyExists)
            {
                return new OperationError("name", $"Source list name '{name}' already exists.");
            }

            return null;
        }
    }
    
    /// <summary>
    /// Id is nullable so the same DTO serves a create, which has no Id, and an update, which
    /// requires one.
    /// </summary>
    public class LookupTypeDto
    {
        public Guid? Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
        
        public int? LookupItemCount { get; set; }
        
        public DateTime? LastUpdatedDate { get; set; }

        /// <summary>
        /// Throws on null instead of returning null, so callers always receive a populated DTO.
        /// </summary>
        public static LookupTypeDto Map(LookupType lookupType)
        {
            if (lookupType == null)
            {
                throw new ArgumentNullException(nameof(lookupType));
            }

            return new LookupTypeDto
            {
                Id = lookupType.Id,
                Name = lookupType.Name,
                Description = lookupType.Description,
                LookupItemCount = lookupType.LookupItemCount,
                LastUpdatedDate = lookupType.LastUpdatedDate
            };
        }
    }
}
