/*
 * Holds the user's startup mode choice and, for Syncing only, the sync and proxy URLs.
 */
using System;

namespace Silhouette.Connect.UI.Views.ApplicationStartup
{
    public class ModeSelectionResult
    {
        public ModeSelectionOption SelectedOption { get; }
        public string SyncUrl { get; }
        public string ProxyUrl { get; }

        public ModeSelectionResult(ModeSelectionOption selectedOption, string syncUrl = null, string proxyUrl = null)
        {
            SelectedOption = selectedOption;

            // For any other option both URLs stay null whatever is passed; for Syncing a null
            // syncUrl throws, while proxyUrl may be null.
            if (SelectedOption == ModeSelectionOption.Syncing)
            {
                SyncUrl = syncUrl ?? throw new ArgumentNullException(nameof(syncUrl));
                ProxyUrl = proxyUrl;
            }
        }
    }
}
