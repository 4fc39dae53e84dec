/*
 * Treats a SilhouetteApplication as Connect when it is either the syncing or the standalone
 * Connect value.
 */
namespace Silhouette.Api.Config
{
	public static class SilhouetteApplicationExtensions
	{
		public static bool IsConnect(this SilhouetteApplication silhouetteApplication)
		{
			return silhouetteApplication == SilhouetteApplication.SilhouetteConnectSyncing || silhouetteApplication == SilhouetteApplication.SilhouetteConnectStandalone;
		}
	}
}
