// Stand-in for CefSharp.WinForms.CefSettings (package not served).
namespace CefSharp.WinForms
{
    public class CefSettings : CefSettingsBase
    {
    }
}
