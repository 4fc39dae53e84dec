namespace Silhouette.Shared
{
    using System;

    /// <summary>
    /// Resolves where the files the server uses are stored on disk.
    /// </summary>
    public interface IDirectoryManager
    {
        string GetSdrPath(string filename);

        /// <summary>
        /// Returns the path of the customer logo.
        /// </summary>
        /// <returns></returns>
        string GetCustomerLogoPath();
        
        /// <summary>
        /// Returns the server location for the customisable files.
        /// </summary>
        /// <param name="filename">The name of the custom file</param>
        /// <returns></returns>
        string GetCustomFilePath(string filename);

        /// <summary>
        /// Returns the server location for the install cabs.
        /// </summary>
        /// <param name="cabName">The name of the cab</param>
        /// <returns></returns>
        string GetCabInstallPath(string cabName);

        /// <summary>
        /// Returns the server location for the given image file name
        /// </summary>
        /// <param name="imageFullName">The name of the image file</param>
        /// <returns></returns>
        string GetImagePath(string imageFullName);

        /// <summary>
        /// Returns the server location for the given email template file name
        /// </summary>
        /// <param name="fileName">The name of the email template file</param>
        /// <returns></returns>
        string GetEmailTemplatePath(string fileName);

        /// <summary>
        /// Returns path to the Support Statement text file (text file containing the intro to the support statement that is then appended with the version numbers to create the support statement report)
        /// </summary>
        string GetSupportStatementTextPath();

        /// <summary>
        /// Returns the server location for the given report template Id
        /// </summary>
        /// <param name="reportTemplateId">The report template Id</param>
        /// <returns></returns>
        string GetAssessmentReportTemplatePath(Guid reportTemplateId);

        /// <summary>
        /// Returns the server location for the custom cover template file
        /// </summary>
        string GetCustomCoverTemplatePath();

        #region Clinical
        
        /// <summary>
        /// The members below return directories for clinical data.
        /// </summary>
        string GetClinicalExportDirectory();

        string GetClinicalImagesDirectory();

        string GetReportTemplateDirectory();

        string GetFileNotesDirectory();
        
        /// <summary>
        /// Returns file path for attribute file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        string GetAttributeFilePath(string fileName);
        
        /// <summary>
        /// Retrieve the complete directory path for an attribute file - e.g "images/clinicalImages/&lt;id&gt;/"
        /// </summary>
        /// <param name="fileName">The name of the attribute file</param>
        /// <returns>Directory path</returns>
        string GetAttributeFileDirectory(string fileName);
        
        string GetProgressNotesDirectory();
        
        /// <summary>
        /// Each revision of a progress note has its own file, keyed by the revision id.
        /// </summary>
        string GetProgressNoteFilePath(Guid revisionId);

        #endregion

        #region FlowSheet

        /// <summary>
        /// The members below return locations for flow sheet outline models, settings and
        /// dashboards.
        /// </summary>
        string GetOutlineModelDirectory();

        string GetSettingsDirectory();
        
        string GetDashboardsDirectory();

        string GetOutlineModelFilePath(string fileName);

        #endregion
    }
}
