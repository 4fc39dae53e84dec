/*
 * Data archive as returned to API callers; CreatedBy and Units are filled in after the mapping of
 * the stored archive.
 */
using Silhouette.Api.Admin.Dtos;
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;

namespace Silhouette.Api.DataArchive
{
    public class DataArchiveDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string OutputFilePath { get; set; }

        public DataArchiveStatus Status { get; set; }

        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Left null by DataArchiveService.Map when the creating user cannot be found.
        /// </summary>
        public UserDto CreatedBy { get; set; }

        public List<UnitDto> Units { get; set; }
    }
}
