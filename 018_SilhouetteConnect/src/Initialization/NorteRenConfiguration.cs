/*
 * Creates a NorteRen instance, subscribes three static handlers to its events, activates
 * ExceptionHandler and returns the instance. When an exception report is built, one handler
 * attaches the license, organisation settings and machine settings files if they exist. Another
 * adds the device id and license details as custom fields. The third approves SendEmail actions
 * and pauses logging while the exception is saved to the shared folder. The two data handlers
 * swallow their own exceptions so the report in progress is not disturbed.
 */
using PridaDex;
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Properties;
using Silhouette.License;
using System;
using System.IO;
using System.Linq;

namespace Silhouette.Connect.Initialization
{
    public static partial class NorteRenConfiguration
    {
        public static NorteRen Activate()
        {
            NorteRen norteRen1 = new NorteRen();
            norteRen1.CustomDataRequest += NorteRen1_CustomDataRequest;
            norteRen1.ExceptionActionNotify += NorteRen1_ExceptionActionNotify;
            norteRen1.AttachedFilesRequest += NorteRen1_AttachedFilesRequest;

            ExceptionHandler.Activate();

            return norteRen1;
        }

        private static void NorteRen1_AttachedFilesRequest(Exception error, NorteRenOptions options, StringList attachedFiles)
        {
            try
            {
                // A new DirectoryManager is built for each report. It is created with a null first
                // argument and takes its paths from the machine settings.
                DirectoryManager directoryManager = new DirectoryManager(null, DirectoryManagerMode.MachineSettingsValue);
                if (File.Exists(directoryManager.LicenseFilePath))
                {
                    attachedFiles.Add(directoryManager.LicenseFilePath);
                }

                if (File.Exists(directoryManager.OrganisationSettingsFilePath))
                {
                    // not the best path, but eureka needs to read the files 
                    // so it can't be inside a directory the user might have restricted
                    string organisationSettingsFilePath = Path.Combine(Path.GetTempPath(), "OrganisationalSettings.xml");
                    // The settings file is copied to a fixed temp name, and overwrite replaces the
                    // copy from any earlier report.
                    File.Copy(directoryManager.OrganisationSettingsFilePath, organisationSettingsFilePath, overwrite: true);

                    attachedFiles.Add(organisationSettingsFilePath);
                }

                if (File.Exists(directoryManager.MachineSettingsFilePath))
                {
                    attachedFiles.Add(directoryManager.MachineSettingsFilePath);
                }
            }
            catch (Exception)
            {
                // the exception handler should never cause another exception when
                // handling the first because that would be really gnarly!
            }
        }

        private static void NorteRen1_CustomDataRequest(Exception error, NorteRenOptions options, FieldList dataFields)
        {
            try
            {
                DirectoryManager directoryManager = new DirectoryManager(null, DirectoryManagerMode.MachineSettingsValue);
                // If reading the license throws, the catch below ends the handler, and fields
                // already added stay in the list.
                SilhouetteConnectLicense licence = new SilhouetteConnectLicense(directoryManager.LicenseFilePath);

                dataFields.Add("DeviceId", LicenseHelper.DeviceId);
                dataFields.Add("LicenseIsTrial", licence.IsTrial.ToString());
                dataFields.Add("LicenseState", licence.Validity.ToString());
                dataFields.Add("LicenseCustomer", licence.Customer);
                dataFields.Add("LicenseClientCode", licence.ClientCode);
                dataFields.Add("LicenseFeatures", String.Join(", ", licence.GetRawFeatures().ToArray()));
                dataFields.Add("LicenseCreatedDate", licence.Created.ToShortDateString());
                // A license without an expiry date is reported with the NeverExpiresLabel resource
                // text.
                dataFields.Add("LicenseExpiryDate", licence.Expires.HasValue ? licence.Expires.Value.ToShortDateString() : Resources.NeverExpiresLabel);
            }
            catch (Exception)
            {
                // the exception handler should never cause another exception when
                // handling the first because that would be really gnarly!
            }
        }

        /// <summary>
        /// Actions other than SendEmail leave execute as it was passed in. Logging is stopped
        /// before the shared-folder save and started again after it.
        /// </summary>
        private static void NorteRen1_ExceptionActionNotify(Exception error, NorteRenOptions options, EurekaActionType action, ref bool execute)
        {
            if (action == EurekaActionType.SendEmail)
            {
                execute = true;
            }
            else if (action == EurekaActionType.BeforeSaveExceptionToSharedFolder)
            {
                Log.StopLogging();
            }
            else if (action == EurekaActionType.AfterSaveExceptionToSharedFolder)
            {
                Log.StartLogging();
            }
        }
    }
}
