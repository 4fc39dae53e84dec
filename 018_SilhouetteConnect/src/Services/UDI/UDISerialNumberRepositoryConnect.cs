/*
 * Reads the Connect serial number read-only from a value under HKEY_LOCAL_MACHINE, and reports any
 * absence or failure as UDISerialMissingException; creating a serial is not supported here.
 */
using System;
using Microsoft.Win32;
using Silhouette.Shared.UDI;

namespace Silhouette.Connect.Services.UDI
{
    public sealed class UDISerialNumberRepositoryConnect : IUDISerialNumberRepository
    {
        public string GetSerialNumber()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"Software\GALTETEC Medical\SilhouetteConnect", false))
                {
                    // A missing key yields null through key?, and a non-string value yields null
                    // through as; both count as empty.
                    var serial = key?.GetValue("SerialNumber") as string;
                    if (string.IsNullOrEmpty(serial))
                    {
                        throw new UDISerialMissingException();
                    }
                    return serial;
                }
            }
            catch (Exception e)
            {
                // Every failure, including the missing-serial exception thrown just above, is
                // wrapped again in UDISerialMissingException, so callers only see that one type.
                throw new UDISerialMissingException(e);
            }
        }

        public string CreateSerialNumberIfNotSet()
        {
            throw new NotSupportedException("SilhouetteConnect serial is created by the installer.");
        }
    }
}
