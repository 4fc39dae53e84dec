/*
 * Exposes scanner configuration by reading each value from the machine-wide and organisation-wide
 * settings singletons on every property access, so nothing is cached here. Most properties pass a
 * setting straight through. The cable version list is parsed from a comma-separated string, and
 * the power frequency is derived from the configured flicker frequency. Calibration and live
 * preview are fixed off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galtetec.Scanner;
using Silhouette.Common;
using Silhouette.Connect.Configuration;
using Silhouette.Shared.Settings;

namespace Silhouette.Connect.Star1
{
    public class Star1ScannerSettings : IScannerSettings
    {
        public uint BasePixelClock5MP => MachineSettings.Instance.Scanner2005BasePixelClock;

        public uint DefaultPixelClock3MP => MachineSettings.Instance.Scanner2000PixelClock;

        public bool EnableStar1Cable => MachineSettings.Instance.Star1CableEnabled;

        public IReadOnlyList<uint> SupportedStar1CableVersions
        {
            get
            {
                // Parsed again on each read; a null or empty setting is logged and gives an empty
                // list instead of throwing.
                var setting = MachineSettings.Instance.Star1CableSupportedVersions;

                if (String.IsNullOrEmpty(setting))
                {
                    Log.Error("No supported Star1Cable versions");
                    return Array.Empty<uint>();
                }

                try
                {
                    // Empty pieces are dropped, so "1,,3," gives [1, 3] and ",," gives an empty
                    // list that is logged below but still returned. A non-numeric or negative
                    // piece makes uint.Parse throw, which goes to the catch and discards the whole
                    // list.
                    List<uint> result = setting.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(uint.Parse)
                        .ToList();

                    if (!result.Any())
                    {
                        Log.Error("No supported Star1Cable versions");
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("Invalid Star1Cable versions setting. {0}", ex.Message);
                    return Array.Empty<uint>();
                }
            }
        }

        public uint BaudRate => MachineSettings.Instance.Star1CableBaudRate;

        public int PowerFrequency
        {
            get
            {
                // Only a 100 Hz flicker setting gives 50; 120 Hz and any other value fall to 60.
                switch (OrganisationSettings.Instance.FlickerFrequency)
                {
                    case FlickerFrequency.Hz_100:
                        return 50;
                    case FlickerFrequency.Hz_120:
                    default:
                        return 60;
                }
            }
        }

        public bool CorrectHotPixels => OrganisationSettings.Instance.CorrectHotPixels;

        public bool DummyScannerEnabled => MachineSettings.Instance.DummyScannerEnabled;

        public bool CalibratingScanner => false;

        public bool EnableLivePreview => false;
    }
}
