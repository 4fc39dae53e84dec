using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Callers must handle a null result, because that is how running out of labels is reported.
    /// </summary>
    public interface IWoundLabeler
    {
        /// <summary>
        /// Generates a numeric label for the wound based on the patient's existing wounds.
        /// </summary>
        /// <returns>
        /// The label for the wound, or null if the maximum number of wounds has been exceeded.
        /// </returns>
        int? GenerateLabelForWound(Wound wound);
    }
}
