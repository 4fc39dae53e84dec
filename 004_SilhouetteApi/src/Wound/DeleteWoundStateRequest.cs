using System.ComponentModel.DataAnnotations;

namespace Silhouette.Api.Wound
{
    /// <summary>
    /// Request object used to Archive/Split a wound or wound state.
    /// </summary>
    public class DeleteWoundStateRequest
    {
        /// <summary>
        /// Gets or sets the reason text.
        /// </summary>
        [StringLength(256)]
        public string Reason { get; set; }
    }
}
