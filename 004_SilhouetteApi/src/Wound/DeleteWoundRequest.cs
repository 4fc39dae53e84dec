using System.ComponentModel.DataAnnotations;

namespace Silhouette.Api.Wound
{
    /// <summary>
    /// Request object used to delete a wound
    /// </summary>
    public class DeleteWoundRequest
    {
        /// <summary>
        /// Gets or sets the reason text
        /// </summary>
        [StringLength(256)]
        public string Reason { get; set; }
    }
}
