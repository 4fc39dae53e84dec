/*
 * Lists data archives and queues new ones for background processing. QueueDataArchive checks the
 * request in a fixed order and returns an InvalidInput result for the first failed check instead
 * of throwing. Once every check passes it creates the archive record, starts a background job for
 * it and stores the job id the scheduler returns. Both operations build DTOs through Map, which
 * adds AutoMapper output to a user lookup and a unit lookup per archive.
 */
using Silhouette.Common.OperationHandling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Api.DataArchive.Runner;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.DataArchive
{
    public class DataArchiveService : IDataArchiveService
    {
        private readonly AutoMapper.IMapper mapper;
        private readonly IUnitRepository unitRepository;
        private readonly IStaffUserRepository userRepository;
        private readonly IDataArchiveRepository dataArchiveRepository;
        private readonly IDataArchiveTaskScheduler dataArchiveTaskScheduler;
        // Only alpha numeric chars, space, dash, and underscore.
        private readonly Regex dataArchiveNameRegex = new Regex(@"^[a-zA-Z0-9 _\-]*$", RegexOptions.Compiled);

        public DataArchiveService(AutoMapper.IMapper mapper,
            IUnitRepository unitRepository,
            IStaffUserRepository userRepository,
            IDataArchiveRepository dataArchiveRepository,
            IDataArchiveTaskScheduler dataArchiveTaskScheduler)
        {
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            this.unitRepository = unitRepository ?? throw new ArgumentNullException(nameof(unitRepository));
            this.userRepository = userRepository ?? throw new ArgumentNullException(nameof(userRepository));
            this.dataArchiveRepository = dataArchiveRepository ?? throw new ArgumentNullException(nameof(dataArchiveRepository));
            this.dataArchiveTaskScheduler = dataArchiveTaskScheduler ?? throw new ArgumentNullException(nameof(dataArchiveTaskScheduler));
        }

        /// <summary>
        /// Always returns Ok; each archive in the list costs one user query and one unit query.
        /// </summary>
        public IOperationResult<IList<DataArchiveDto>> GetAll()
        {
            var archives = dataArchiveRepository.GetAll();
            var result = Map(archives);
            
            return OperationResult<IList<DataArchiveDto>>.Ok(result);
        }

        public IOperationResult<DataArchiveDto> QueueDataArchive(
            DataArchiveRequest request,
            Guid staffUserId)
        {
            if (request is null)
            {
                return OperationResult<DataArchiveDto>.Error(OperationStatus.InvalidInput,
                    "A data archive request is required.");
            }

            if (staffUserId == Guid.Empty)
            {
                return OperationResult<DataArchiveDto>.Error(OperationStatus.InvalidInput,
                    "A staff user is required.");
            }

            // Names are trimmed before any check and stored trimmed, so "  Q1  " is accepted and
            // saved as "Q1".
            var archiveName = request.ArchiveName?.Trim();
            if (string.IsNullOrWhiteSpace(archiveName))
            {
                return OperationResult<DataArchiveDto>.Error(OperationStatus.InvalidInput,
                    "A data archive name is required.");
            }
            
            // The limit applies after trimming; for example, "ArchiveName1" has 12 characters and
            // is rejected. The instance name below allows 20.
            if (archiveName.Length > 10)
            {
                return OperationResult<DataArchiveDto>.Error(OperationStatus.InvalidInput,
                    "The data archive name cannot exceed 10 characters.");
            }
            
            if (!dataArchiveNameRegex.IsMatch(archiveName))
            {
                return OperationResult<DataArchiveDto>.Error(OperationStatus.InvalidInput,
                    "The data archive name contains invalid characters.");
            }
            
            var instanceName = request.InstanceName?.Trim();
            if (string.IsNullOrWhiteSpace(instanceName))
            {
                return OperationResult<DataArchiveDto>.Error(OperationStatus.InvalidInput,
                    "An instance name is required.");
            }
            
            if (instanceName.Length > 20)
            {
                return OperationResult<DataArchiveDto>.Error(OperationStatus.InvalidInput,
                    "The data archive instance name cannot exceed 20 characters.");
            }
            
            if (!dataArchiveNameRegex.IsMatch(instanceName))
            {
                return OperationResult<DataArchiveDto>.Error(OperationStatus.InvalidInput,
                    "The data archive instance name contains invalid characters.");
            }

            // Validate the unit Ids
            if (request.UnitIds != null && request.UnitIds.Any())
            {
                foreach (var unitId in request.UnitIds)
                {
                    var unit = unitRepository.Get(unitId);
                    if (unit is null)
                    {
                        return OperationResult<DataArchiveDto>.Error(OperationStatus.InvalidInput,
                            $"Unknown Unit Id '{unitId}'");
                    }
                }
            }

            // The record is created before scheduling because the scheduler receives only the
            // archive id.
            var archive = dataArchiveRepository.CreateDataArchive(staffUserId,
                archiveName,
                instanceName,
                request.UnitIds);

            var jobId = dataArchiveTaskScheduler.Start(archive.Id);
            // A null or empty job id leaves the stored job id unchanged.
            if (!string.IsNullOrEmpty(jobId))
            {
                // Store the job Id for later
                dataArchiveRepository.UpdateDataArchiveHangfireJobId(archive.Id, jobId);
            }

            // Mapped from the archive object returned at creation, so the job id stored just above
            // is not reloaded into it.
            var dto = Map(archive);

            return OperationResult<DataArchiveDto>.Ok(dto);
        }

        private List<UnitDto> GetUnitDtos(Guid dataArchiveId)
        {
            var units = unitRepository.GetByDataArchive(dataArchiveId);
            var unitDtos = mapper.Map<List<UnitDto>>(units);

            return unitDtos;
        }

        /// <summary>
        /// The list is pre-sized to the input count, and each archive goes through the
        /// single-archive Map with its own lookups.
        /// </summary>
        private IList<DataArchiveDto> Map(IList<DataAccess.Domain.DataArchive> dataArchives)
        {
            var result = new List<DataArchiveDto>(dataArchives.Count);
            foreach (var archive in dataArchives)
            {
                var dto = Map(archive);
                result.Add(dto);
            }

            return result;
        }
        
        /// <summary>
        /// AutoMapper fills the plain fields first; CreatedBy and Units are then overwritten with
        /// the user and units loaded from their repositories. CreatedBy stays null when no user is
        /// found.
        /// </summary>
        private DataArchiveDto Map(DataAccess.Domain.DataArchive dataArchive)
        {
            var dto = mapper.Map<DataArchiveDto>(dataArchive);

            // Hydrate the creating user and the units
            var user = userRepository.Get(dataArchive.CreatedByUserId, true);
            var units = GetUnitDtos(dataArchive.Id);

            var staffUser = user is null 
                ? null
                : mapper.Map<UserDto>(user);
            
            dto.CreatedBy = staffUser;
            dto.Units = units;

            return dto;
        }
    }
}
