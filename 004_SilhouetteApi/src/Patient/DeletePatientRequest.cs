/*
 * Request body for deleting a patient; the reason is optional and capped at 256 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Silhouette.Api.Patient
{
    public class DeletePatientRequest
    {
        [StringLength(256)]
        public string Reason { get; set; }
    }
}
