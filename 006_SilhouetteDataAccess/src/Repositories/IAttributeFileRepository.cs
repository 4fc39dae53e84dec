using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Contains methods for persisting FileAttributeValues and the
    /// associated AttributeFiles.
    /// </summary>
    public interface IAttributeFileRepository
    {
        /// <summary>
        /// Looks up the database entry for one attribute file.
        /// </summary>
        AttributeFile GetById(Guid id);

        void Delete(Guid id);

        /// <summary>
        /// Persist a database entry for an AttributeFile.
        /// </summary>
        /// <param name="fileId">
        /// The encryption key for the file, which will also be the name on disk.
        /// </param>
        /// <param name="fileName">
        /// The original name of the uploaded file, will be returned in the SDK
        /// when downloading a FileAttributeValue.
        /// </param>
        /// <param name="type">
        /// The FileAttributeType for the type of the file.
        /// </param>
        /// <param name="mimeType">
        /// The mime type of the file, to be returned in downloads.
        /// </param>
        /// <returns>The new AttributeFile</returns>
        AttributeFile Create(
            Guid fileId,
            string fileName,
            FileAttributeFileTypes type,
            string mimeType,
            DateTime uploadDate);

        /// <summary>
        /// Returns the collection of AttributeFiles that are not associated with an
        /// attribute and were created sufficiently far in the past.
        /// 
        /// The intended use for this function is to determine the collection of files
        /// that need to be deleted from disk as part of an intermittent housekeeping job.
        /// </summary>
        /// <param name="olderThanOrEqualToDateTimeUtc">
        /// The minimum age (specified in UTC) of an orphaned attribute to be returned.
        /// </param>
        /// <returns>
        /// The collection of AttributeFiles >= olderThanOrEqualToDateTimeUtc.
        /// </returns>
        IReadOnlyList<AttributeFile> GetOrphanedAttributeFiles(DateTime olderThanOrEqualToDateTimeUtc);
    }
}
