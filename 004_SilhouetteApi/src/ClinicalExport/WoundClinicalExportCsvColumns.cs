/*
 * Supplies the CSV column set for wound clinical exports. GetColumns builds the list in a fixed
 * order: standard columns first, then patient note columns, then the assessment type version's
 * exported columns, then its retired columns. The last three groups come from the columns helper.
 * Organisation settings supply the wound label format, and a memoized anatomy description is
 * injected alongside them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Export;
using Silhouette.Shared.Settings;

namespace Silhouette.Api.ClinicalExport
{
    using Wound = Silhouette.DataAccess.Domain.Wound;

    public partial class WoundClinicalExportCsvColumns : IClinicalExportCsvColumns
    {
        private readonly OrganisationSettings organisationSettings;
        private readonly IMemoizedAnatomyDescription anatomyDescription;
        private readonly IClinicalExportCsvColumnsHelper columnsHelper;

        public ClinicalExportType ExportType => ClinicalExportType.Wound;

        public WoundClinicalExportCsvColumns(OrganisationSettings organisationSettings, IMemoizedAnatomyDescription anatomyDescription, IClinicalExportCsvColumnsHelper columnsHelper)
        {
            this.organisationSettings = organisationSettings ?? throw new ArgumentNullException(nameof(organisationSettings));
            this.anatomyDescription = anatomyDescription ?? throw new ArgumentNullException(nameof(anatomyDescription));
            this.columnsHelper = columnsHelper ?? throw new ArgumentNullException(nameof(columnsHelper));
        }

        public IReadOnlyList<IClinicalExportColumn> GetColumns(Guid assessmentTypeVersionId)
        {
            var patientNoteColumns = columnsHelper.GetPatientNoteColumns();
            var columns = columnsHelper.GetColumns(assessmentTypeVersionId);

            return GetStandardColumns().Concat(patientNoteColumns)
                .Concat(columns.ExportedColumns).Concat(columns.RetiredColumns)
                .ToList();
        }

        /// <summary>
        /// Wound numbers are turned into labels through the organisation's configured
        /// WoundLabelFormat, so the same number can appear differently from one organisation to
        /// another.
        /// </summary>
        private string FormatWoundLabel(int x) => Wound.GetWoundLabel(x, organisationSettings.WoundLabelFormat);
    }
}
