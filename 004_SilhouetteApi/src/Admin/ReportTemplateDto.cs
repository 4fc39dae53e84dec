/*
 * Carries a report template's id, name and template bytes.
 */
using System;

namespace Silhouette.Api.Admin
{
    public class ReportTemplateDto
    {
        /// <summary>
        /// Null when creating; must match the route id when updating.
        /// </summary>
        public Guid? Id { get; set; }
        public string Name { get; set; }

        public byte[] Template { get; set; }
    }
}
