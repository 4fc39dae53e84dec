/*
 * Flag values for database states; Inaccessible is 62, which is 2+4+8+16+32, so it combines
 * Restoring through Offline.
 */
using System;

namespace Silhouette.DataAccess.Framework
{
    [Flags]
    public enum DatabaseStatus
    {
        Online = 0x1,
        Restoring = 2, 
        RecoveryPending = 0x4,
        Recovering = 8,
        Suspect = 16,
        Offline = 32,
        Inaccessible = 62,
        Shutdown = 128,
        EmergencyMode = 256,
        DoesNotExist = 1024,
        Unknown = 2048
    }
}
