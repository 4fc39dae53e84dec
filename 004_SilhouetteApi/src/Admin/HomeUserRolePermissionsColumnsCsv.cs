/*
 * Flattens a home user role's permissions into one CsvHelper record with three columns.
 * SetProperties sets the report and wound columns to "Yes" or "No" by checking CreateReport in
 * AssessmentRights and CreateWound in WoundRights with HasFlag. It joins the assessment type names
 * into one pipe-separated cell, for example "A|B", and an empty list gives an empty cell.
 */
using CsvHelper.Configuration.Attributes;
using System.Collections.Generic;

using static Silhouette.DataAccess.Domain.AssessmentRights;
using static Silhouette.DataAccess.Domain.WoundRights;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin
{
    public class HomeUserRolePermissionsColumnsCsv
    {
        /*
         * Productivity
         */

        [Name("Can Create Assessment")]
        public string CanCreateAssessmentTypes { get; set; }

        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Create Report")]
        public bool CanCreateReport { get; set; }
        
        [BooleanTrueValues("Yes")]
        [BooleanFalseValues("No")]
        [Name("Can Create Wound")]
        public bool CanCreateWound { get; set; }

        public void SetProperties(IUserPermissions permissions,
            IEnumerable<string> assessmentNames)
        {
            /*
             * Productivity
             */
            CanCreateReport = permissions.AssessmentRights.HasFlag(CreateReport);
            CanCreateWound = permissions.WoundRights.HasFlag(CreateWound);
            CanCreateAssessmentTypes = string.Join("|", assessmentNames);
        }
    }
}
