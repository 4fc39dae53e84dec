/*
 * Request body for deleting an assessment, with a reason limited to 256 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Silhouette.Api.Assessment
{
    public class DeleteAssessmentRequest
    {
        [StringLength(256)]
        public string Reason { get; set; }
    }
}
