/*
 * Checks a downloaded database zip against its expected details, in this order: the file must
 * exist, its length must equal FileSize, and its SHA-256 hash must equal Hash. Each failed check
 * throws SyncException. Size and hash mismatches are also logged with the expected and actual
 * values.
 */
using System;
using System.IO;
using log4net;
using Silhouette.Common;

namespace Silhouette.Connect.Sync
{
    public partial class DownloadedDatabaseVerifier : IDownloadedDatabaseVerifier
    {
        public void Verify(FileInfo databaseZipFile, DownloadDatabaseDetails databaseDetails)
        {
            if (databaseZipFile == null)
                throw new ArgumentNullException(nameof(databaseZipFile));
            if (databaseDetails == null)
                throw new ArgumentNullException(nameof(databaseDetails));

            if (!databaseZipFile.Exists)
                throw new SyncException("Downloaded zip does not exist");
            
            // The cheap size check runs first, so a wrongly sized file is rejected before it is
            // hashed.
            if (databaseZipFile.Length != databaseDetails.FileSize)
            {
                Log.Error(
                    $"Downloaded zip not of the expected size. Expected: {databaseDetails.FileSize}" +
                    $"  Actual: {databaseZipFile.Length}");
                throw new SyncException("Downloaded zip not the expected size");
            }

            var hash = FileUtil.CalculateSHA256HashOfFileContents(databaseZipFile.FullName);
            // string.Equals compares ordinally and case-sensitively. The expected hash text must
            // match FileUtil's output exactly, including letter case.
            if (!string.Equals(databaseDetails.Hash, hash))
            {
                Log.Error($"Downloaded zip SHA256 hash does not match the expected value. Expected: '{databaseDetails.Hash}'  Actual: '{hash}'");
                throw new SyncException("Downloaded zip SHA256 hash incorrect");
            }
        }
    }
}
