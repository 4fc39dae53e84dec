using System;
using Silhouette.Common.Util;

namespace Silhouette.M2.Api.Dtos
{
    /// <summary>
    /// DTO class for transfering SDR information
    /// </summary>
    public class SdrDto
    {
        /// <summary>
        /// Built by ISdrService.GetSdr from the upload headers and then passed to Create.
        /// </summary>
        public Guid SdrId { get; set; }

        public Guid? PatientId { get; set; }

        public Guid StaffUserId { get; set; }

        public DateTime CreationDate { get; set; }

        public ImageType ImageType { get; set; }
    }
}
