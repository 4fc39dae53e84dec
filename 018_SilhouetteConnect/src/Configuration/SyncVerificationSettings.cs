/*
 * Carries one sync URL, copied from the machine settings by FromMachineSettings, for XML storage.
 */
namespace Silhouette.Connect.Configuration
{
    public class SyncVerificationSettings
    {
        public string SyncUrl { get; set; }

        public static SyncVerificationSettings FromMachineSettings(MachineSettings settings)
        {
            return new SyncVerificationSettings { SyncUrl = settings.SyncUrl };
        }
    }
}
