using System;

namespace Silhouette.DataAccess.Measurements
{
    /// <summary>
    /// Provides an API for retrieving ImageBaselines for patients and wounds.
    /// </summary>
    public interface IImageBaselineDataAccess
    {
        /// <summary>
        /// Gets all the ImageBaselines of a patient (from all ImageSets in all the
        /// Wounds of the patient).
        /// </summary>
        /// <param name="patientId"></param>
        /// <returns></returns>
        ImageBaseline[] GetPatientImageBaselines(Guid patientId);

        /// <summary>
        /// Gets all the ImageBaselines of a wound (from all ImageSets in the wound).
        /// </summary>
        /// <param name="woundId"></param>
        /// <returns></returns>
        ImageBaseline[] GetWoundImageBaselines(Guid woundId);
    }
}
