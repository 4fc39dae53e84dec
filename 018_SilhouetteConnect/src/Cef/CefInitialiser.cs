/*
 * Starts the embedded Chromium engine once per process, guarded by a lock and a flag. The engine
 * uses a cache folder from DirectoryManager, CefSharp's off-screen rendering performance arguments
 * and media-stream support. When MachineSettings sets a remote debugging port, DevTools is also
 * opened on that port.
 */
using System;
using CefSharp;
using Silhouette.Connect.Configuration;

namespace Silhouette.Connect.Cef
{
    public static class CefInitialiser
    {
        /// <summary>
        /// Guards the flag so that two threads calling at the same time cannot both start the
        /// engine.
        /// </summary>
        private static readonly object LockObject = new object();
        private static bool cefInitialised;

        public static void InitialiseCefIfRequired()
        {
            lock (LockObject)
            {
                if (!cefInitialised)
                {
                    InitialiseCef();
                    // The flag is set only after InitialiseCef returns, so if initialisation
                    // throws, a later call tries again.
                    cefInitialised = true;
                }
            }
        }

        private static void InitialiseCef()
        {
            var directoryManager = new DirectoryManager();
            var settings = new CefSharp.WinForms.CefSettings()
            {
                CachePath = directoryManager.CefCachePath
            };

            var remoteDebugging = false;
            if (MachineSettings.Instance.RemoteDebuggingPort.HasValue)
            {
                settings.RemoteDebuggingPort = MachineSettings.Instance.RemoteDebuggingPort.Value;
                remoteDebugging = true;
            }
            // Applies CefSharp's preset command-line arguments for off-screen rendering
            // performance.
            settings.SetOffScreenRenderingBestPerformanceArgs();
            if (remoteDebugging)
            {
                settings.CefCommandLineArgs.Add("remote-allow-origins", $"http://localhost:{settings.RemoteDebuggingPort}");
            }
            // Turns on Chromium's media stream support, which pages need for camera and microphone
            // access.
            settings.CefCommandLineArgs.Add("enable-media-stream", "1");
            // A false return from Initialize becomes an exception, so a caller never continues
            // with an engine that did not start.
            if (!CefSharp.Cef.Initialize(settings))
                throw new ApplicationException("Unable to initialize Cef");
        }
    }
}
