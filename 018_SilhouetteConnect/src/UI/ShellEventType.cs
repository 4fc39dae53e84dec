/*
 * Lists the kinds of shell events, covering scanner presence and triggers, settings changes and
 * assessment data changes.
 */
namespace Silhouette.Connect.UI;

public enum ShellEventType
{
    None,
    ScannerPresent,
    ScannerTriggered,
    SettingsChanged,
    AssessmentDataChanged
}
