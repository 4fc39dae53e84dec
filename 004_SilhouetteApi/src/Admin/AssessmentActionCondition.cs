/*
 * Input for condition validation: an expression, its assessment type and an optional definition
 * version.
 */
using System;

namespace Silhouette.Api.Admin
{
    public class AssessmentActionCondition
    {
        public string Condition { get; set; }

        public Guid AssessmentTypeId { get; set; }

        public int? DefinitionVersion { get; set; }
    }
}
