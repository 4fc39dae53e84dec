/*
 * Lists the startup mode choices: standalone, syncing, or deleting data.
 */
namespace Silhouette.Connect.UI.Views.ApplicationStartup;

public enum ModeSelectionOption
{
    Standalone,
    Syncing,
    DeleteData
}
