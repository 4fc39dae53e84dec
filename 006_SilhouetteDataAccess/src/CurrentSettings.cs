/*
 * Holds the current user id and the selected unit id; either one may be unset.
 */
using System;
namespace Silhouette.DataAccess
{
    public class CurrentSettings
    {
        public Guid? CurrentUserId { get; set; }

        public Guid? CurrentSelectedUnitId { get; set; }
    }
}
