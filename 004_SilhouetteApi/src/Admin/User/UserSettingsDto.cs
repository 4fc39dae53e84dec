/*
 * Carries a user's settings; the only section is mobile imaging, with an optional default fiducial
 * type and two first-use flags.
 */
using System;

namespace Silhouette.Api.Admin.User
{
    public class UserSettingsDto
    {
        public MobileImagingSettingsDto MobileImaging { get; set; } = new MobileImagingSettingsDto();
    }

    public class MobileImagingSettingsDto
    {
        /// <summary>
        /// Null means no default fiducial type; sending null on a full update clears the stored
        /// value.
        /// </summary>
        public Guid? DefaultFiducialTypeId { get; set; }
        
        public bool ShowMobile2DFirstUse { get; set; }
        
        public bool ShowMobile3DFirstUse { get; set; }
    }
}
