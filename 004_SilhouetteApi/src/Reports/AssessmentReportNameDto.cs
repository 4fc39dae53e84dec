/*
 * Response shapes for report-name data: a template, the assessment id and UTC date, and macro
 * entries keyed by integer, each holding a macro, variable name, value and code.
 */
using System;
using System.Collections.Generic;

namespace Silhouette.Api.Reports
{
    public class AssessmentReportNameDto
    {
        public Dictionary<int, AssessmentReportNameMacroDataDto> MacroData { get; set; }

        public string Template { get; set; }

        public Guid AssessmentId { get; set; }

        public DateTime AssessmentDateUtc { get; set; }
    }

    public class AssessmentReportNameMacroDataDto
    {
        public string Macro { get; set; }

        public string VariableName { get; set; }

        public string Value { get; set; }

        public string Code { get; set; }
    }
}
