/*
 * Handles one dropped file by opening it from local disk and importing it as an assessment type
 * package, without change logging. Success or failure becomes the flag of a FileDropResult with an
 * empty message. Any exception is caught, logged as a warning and reported as a failure, so
 * callers never see it.
 */
using System;
using System.IO;
using log4net;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Framework;

namespace Silhouette.Api.AssessmentType
{
    public class AssessmentTypeImporter : IImporter
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AssessmentTypeImporter));

        private readonly IAssessmentTypeImportExport assessmentTypeImportExport;

        public AssessmentTypeImporter(IAssessmentTypeImportExport assessmentTypeImportExport)
        {
            this.assessmentTypeImportExport = assessmentTypeImportExport ?? throw new ArgumentNullException(nameof(assessmentTypeImportExport));
        }

        public FileDropResult Import(string localFilename, string filenameProvidedByClient)
        {
            try
            {
                // FileMode.Open requires the file to exist. A missing file throws and lands in the
                // catch, like any other import error.
                using var filestream = new FileStream(localFilename, FileMode.Open);
                assessmentTypeImportExport.Import(filestream, logChanges: false);
                return new FileDropResult(string.Empty, true);
            }
            catch (Exception e)
            {
                Log.Warn("Error importing assessment type configuration", e);
                return new FileDropResult(string.Empty, false);
            }
        }
    }
}
