// Stand-in for CefSharp's Cef and CefSettingsBase (package not served): with no Chromium to start, Initialize
// records the settings and succeeds once per process.
using System.Collections.Generic;

namespace CefSharp
{
    public static class Cef
    {
        private static readonly object LockObject = new object();

        private static bool IsInitialized { get; set; }

        private static CefSettingsBase Settings { get; set; }

        public static bool Initialize(CefSettingsBase settings)
        {
            lock (LockObject)
            {
                if (IsInitialized)
                {
                    return false;
                }

                Settings = settings;
                IsInitialized = true;
                return true;
            }
        }
    }

    public abstract class CefSettingsBase
    {
        public string CachePath { get; set; }

        public int RemoteDebuggingPort { get; set; }

        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();

        public void SetOffScreenRenderingBestPerformanceArgs()
        {
            CefCommandLineArgs["disable-gpu"] = "1";
            CefCommandLineArgs["disable-gpu-compositing"] = "1";
            CefCommandLineArgs["enable-begin-frame-scheduling"] = "1";
            CefCommandLineArgs["disable-gpu-vsync"] = "1";
        }
    }
}
