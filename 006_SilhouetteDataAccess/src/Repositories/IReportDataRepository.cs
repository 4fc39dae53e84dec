/*
 * Declares report data refresh steps for patient access, dates, assessment, attribute and wound
 * state types, and units, plus patient cloning and a catch-up run.
 */
using System.Threading.Tasks;

using Silhouette.Shared.Security;
using Silhouette.Shared.Settings;

namespace Silhouette.DataAccess.Repositories
{
    public interface IReportDataRepository
    {
        Task UpdatePatientAccess();
        Task PopulateDimDate();
        /// <summary>
        /// The task result is an integer count.
        /// </summary>
        Task<int> ClonePatients(SilhouetteUserInfo user, WoundLabelFormat woundLabelFormat);
        Task UpdateAssessmentTypes();
        Task UpdateAttributeTypes();
        Task UpdateWoundStateTypes();
        Task UpdateUnits(SilhouetteUserInfo userInfo);
        Task RemoveDeletedUnits(SilhouetteUserInfo userInfo);
        /// <summary>
        /// Unlike the other members, this runs synchronously and returns an int directly.
        /// </summary>
        int CatchUp(SilhouetteUserInfo userInfo,  WoundLabelFormat woundLabelFormat);
    }
}
