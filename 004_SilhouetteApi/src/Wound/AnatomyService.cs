/*
 * Serves the anatomy reference list and lets callers set codes on leaf anatomy entries.
 * AnatomyList and UpdateAnatomyCodes read through the injected repository and share MapToDto to
 * build DTOs. GetETag instead reads a static most-recent-update time from the Anatomy type.
 * UpdateAnatomyCodes validates and saves each entry inside one database transaction, commits after
 * the whole input is processed, then re-reads the entries it was asked about.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Silhouette.Api.Wound.Dto;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Wound
{
    /// <summary>
    /// Service for the anatomy.
    /// </summary>
    public class AnatomyService : IAnatomyService
    {
        private readonly IAnatomyRepository anatomyRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnatomyService"/> class.
        /// </summary>
        /// <param name="anatomyRepository">The anatomy repository.</param>
        public AnatomyService(IAnatomyRepository anatomyRepository)
        {
            this.anatomyRepository = anatomyRepository ?? throw new ArgumentNullException(nameof(anatomyRepository));
        }

        /// <summary>
        /// Gets the Anatomy list.
        /// </summary>
        /// <returns>Returns the anatomy.</returns>
        public OperationResult<IReadOnlyList<AnatomyDto>> AnatomyList()
        {
            // Every record the repository returns is mapped in the repository's order, with no
            // filtering by level or parent.
            List<AnatomyDto> result = this.anatomyRepository.GetAll().Select(MapToDto).ToList();
            return OperationResult<IReadOnlyList<AnatomyDto>>.Ok(result);
        }

        /// <summary>
        /// Gets the ETag for Anatomy.
        /// </summary>
        /// <returns>Returns the ETag.</returns>
        public OperationResult<string> GetETag()
        {
            var mostRecentUpdateTime = Anatomy.GetMostRecentUpdateTime();
            if (mostRecentUpdateTime == null)
            {
                return OperationResult<string>.Error(OperationStatus.ResourceNotFound);
            }

            // Formatting with the invariant culture keeps the tag text the same whatever the
            // server's culture settings are.
            return OperationResult<string>.Ok(mostRecentUpdateTime.Value.ToUnixTimeTicks().ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Updates the anatomy codes.
        /// </summary>
        /// <param name="anatomyDtos">The anatomy dtos.</param>
        /// <returns>The updated anatomies.</returns>
        public OperationResult<IReadOnlyList<AnatomyDto>> UpdateAnatomyCodes(List<AnatomyDto> anatomyDtos)
        {
            // A null list is rejected before any transaction opens; an empty list commits a
            // transaction with no changes and returns an empty result.
            if (anatomyDtos == null)
            {
                return OperationResult<IReadOnlyList<AnatomyDto>>.Error(OperationStatus.RequiredDataNotProvided, "A collection of anatomies is required.");
            }

            // Each validation failure below returns from inside this block, so Commit is reached
            // only when every DTO has passed; the using block still disposes the transaction on
            // those early returns.
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                foreach (var anatomyDto in anatomyDtos)
                {
                    var anatomy = this.anatomyRepository.Get(anatomyDto.Id);
                    if (anatomy == null)
                    {
                        return OperationResult<IReadOnlyList<AnatomyDto>>.Error(OperationStatus.ResourceNotFound, $"Unable to find an anatomy record with the Id of '{anatomyDto.Id}'");
                    }

                    // Only leaf entries, those the repository reports as having no children, may
                    // carry a code.
                    if (this.anatomyRepository.HasChildren(anatomyDto.Id))
                    {
                        return OperationResult<IReadOnlyList<AnatomyDto>>.Error(OperationStatus.RequiredDataNotProvided, $"Anatomy '{anatomyDto.Id}' is not a leaf node therefore it cannot have a code set.");
                    }

                    // Blank or whitespace-only input clears the code to null and other input is
                    // trimmed, e.g. '  K12 ' becomes 'K12'; the ordinal comparison then skips the
                    // save when the stored code is already 'K12'.
                    string code = string.IsNullOrWhiteSpace(anatomyDto.Code) ? null : anatomyDto.Code.Trim();
                    if (!string.Equals(anatomy.Code, code))
                    {
                        // The length limit applies to the trimmed value and only when the code
                        // changes, so an unchanged stored code is never re-validated.
                        if (!string.IsNullOrEmpty(code) && code.Length > Anatomy.MaximumCodeLength)
                        {
                            return OperationResult<IReadOnlyList<AnatomyDto>>.Error(
                                OperationStatus.RequiredDataNotProvided,
                                $"The code value for anatomy '{anatomyDto.Id}' has exceeded the maximum length of {Anatomy.MaximumCodeLength} characters.");
                        }

                        anatomy.Code = code;
                        anatomy.Save(true);
                    }
                }

                transaction.Commit();
            }

            // The response follows the repository's order rather than the input order, and an Id
            // sent twice still appears once.
            List<AnatomyDto> result = this.anatomyRepository.GetAll().Where(anatomy => anatomyDtos.Any(dto => dto.Id == anatomy.Id)).Select(MapToDto).ToList();
            return OperationResult<IReadOnlyList<AnatomyDto>>.Ok(result);
        }

        /// <summary>
        /// Renames Abbreviation to Abbrev, DisplayText to Description and SortOrder to Order.
        /// </summary>
        private static AnatomyDto MapToDto(Anatomy anatomy)
        {
            var anatomyDto = new AnatomyDto
            {
                Text = anatomy.Text,
                Abbrev = anatomy.Abbreviation,
                Description = anatomy.DisplayText,
                Level = anatomy.Level,
                Id = anatomy.Id,
                ParentId = anatomy.ParentId,
                Order = anatomy.SortOrder,
                AllowText = anatomy.AllowText,
                Code = anatomy.Code
            };

            return anatomyDto;
        }
    }
}
