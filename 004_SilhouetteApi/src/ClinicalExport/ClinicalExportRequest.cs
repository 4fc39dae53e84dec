/*
 * Carries the parameters of a requested clinical export: assessment type and definition version,
 * an optional From/To window, optional unit and patient filters, and the export type.
 */
using NodaTime;
using Silhouette.DataAccess.Export;
using System;
using System.Collections.Generic;

namespace Silhouette.Api.ClinicalExport
{
    public class ClinicalExportRequest
    {
        public Guid AssessmentTypeId { get; set; }

        public int DefinitionVersion { get; set; }

        public OffsetDateTime? From { get; set; }

        public OffsetDateTime? To { get; set; }

        public List<Guid> UnitIds { get; set; }

        public Guid? PatientId { get; set; }

        public ClinicalExportType Type { get; set; }
    }
}
