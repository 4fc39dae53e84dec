/*
 * Maps a calling client id to the ApplicationRights value used for assessment types. Three client
 * ids share the Silhouette value, and any unlisted id, null included, throws
 * ArgumentOutOfRangeException naming the id.
 */
using static Silhouette.DataAccess.Domain.AssessmentType;
using System;

namespace Silhouette.Api.AssessmentType
{
    public static class AssessmentTypeApplicationRightsHelper
    {
        public static ApplicationRights GetByClientId(string clientId)
        {
            switch (clientId)
            {
                case "silhouette_central":
                case "integration_engine":
                case "silhouette_connect": return ApplicationRights.Silhouette;
                case "silhouette_lite": return ApplicationRights.SilhouetteLite;
                case "silhouette_lite_plus": return ApplicationRights.SilhouetteLitePlus;
                case "silhouette_mobile": return ApplicationRights.Galtetec;
                default: throw new ArgumentOutOfRangeException(nameof(clientId), "Unknown client id '" + clientId + "'");
            }
        }
    }
}
