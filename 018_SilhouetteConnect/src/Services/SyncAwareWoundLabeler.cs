using Silhouette.Api.Config;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Connect.Services
{
    /// <summary>
    /// Ensures that a sequential wound number is never assigned if sync is enabled. This is because Server will generate these upon check outs and
    /// we need to avoid a clash between something assigned here and something on Server
    /// </summary>
    public class SyncAwareWoundLabeler : SequentialWoundLabeler
    {
        private readonly IConnectSettings connectSettings;

        public SyncAwareWoundLabeler(IConnectSettings connectSettings) : base()
        {
            this.connectSettings = connectSettings;
        }

        /// <summary>
        /// Returns null while sync is enabled so no sequential wound number is assigned locally.
        /// </summary>
        public override int? GenerateLabelForWound(Wound wound)
        {
            if (connectSettings.SyncEnabled)
            {
                return null;
            }

            return base.GenerateLabelForWound(wound);
        }
    }
}
