/*
 * Lists every surface model version for clients. SurfaceModelVersionService reads all versions
 * from the repository, maps them with AutoMapper into SurfaceModelVersionDto, and wraps the list
 * in a result that is always successful.
 */
using System.Web.Http;
using Microsoft.Web.Http;
using Silhouette.Api.Security.Authorization;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using System.Collections.Generic;
using System;
using AutoMapper;
using Silhouette.Common.OperationHandling;
using Silhouette.Api.Image;
using Silhouette.Shared.Security;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.StructureFromMotion
{
    /// <summary>
    /// Each version carries its own image count, version number and processing version number
    /// alongside its id and description.
    /// </summary>
    public class SurfaceModelVersionDto
    {
        public Guid Id { get; set; }

        public int ImageCount { get; set; }

        public int VersionNumber { get; set; }

        public int ProcessingVersionNumber { get; set; }

        public string Description { get; set; }
    }

    public class SurfaceModelVersionService : ISurfaceModelVersionService
    {
        private readonly IMapper mapper;
        private readonly ISurfaceModelVersionRepository surfaceModelVersionRepository;

        /// <summary>
        /// The repository parameter is named surfaceModelVersion, and the null check reports that
        /// name.
        /// </summary>
        public SurfaceModelVersionService(IMapper mapper, ISurfaceModelVersionRepository surfaceModelVersion)
        {
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            this.surfaceModelVersionRepository = surfaceModelVersion ?? throw new ArgumentNullException(nameof(surfaceModelVersion));
        }

        /// <summary>
        /// No filter or paging is applied: the whole list is returned in the order the repository
        /// gives.
        /// </summary>
        public IOperationResult<IList<SurfaceModelVersionDto>> GetAll()
        {
            var versions = surfaceModelVersionRepository.GetAll();
            var versionDtos =  mapper.Map<IList<SurfaceModelVersionDto>>(versions);
            return OperationResult<IList<SurfaceModelVersionDto>>.Ok(versionDtos);
        }
    }
}
