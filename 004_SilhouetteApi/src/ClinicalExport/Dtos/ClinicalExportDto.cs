/*
 * Carries one clinical export to API clients: the assessment type version it covers, its status
 * and creation time, an optional offset date range, an optional patient given by id and domain id,
 * the units it includes, and an integer Type.
 */
using System;
using System.Collections.Generic;
using NodaTime;
using Silhouette.Api.Admin.Dtos;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Export;

namespace Silhouette.Api.ClinicalExport.Dtos
{
    public class ClinicalExportDto
    {
        public System.Guid Id { get; set; }

        public System.Guid AssessmentTypeId { get; set; }

        public int DefinitionVersion { get; set; }

        public string AssessmentTypeName { get; set; }

        public ClinicalExportStatus Status { get; set; }

        public DateTime Created { get; set; }

        public OffsetDateTime? From { get; set; }

        public OffsetDateTime? To { get; set; }

        public System.Guid? PatientId { get; set; }

        public string PatientDomainId { get; set; }

        public List<UnitDto> Units { get; set; }

        public int Type { get; set; }
    }
}
