/*
 * Wraps AttributeFile's static members so callers create, fetch, delete and list orphaned
 * attribute files through an interface. Create builds the object and saves it before returning it.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public class AttributeFileRepository : IAttributeFileRepository
    {
        public AttributeFile GetById(Guid id)
        {
            return AttributeFile.Load(id);
        }

        public void Delete(Guid id)
        {
            // An unknown id does nothing, because a null from Load skips the delete call.
            AttributeFile file = AttributeFile.Load(id);
            file?.Delete(false);
        }
        
        public AttributeFile Create(Guid fileId, string fileName, DataTypes.FileAttributeFileTypes type, string mimeType, DateTime uploadDate)
        {
            AttributeFile newAttrFile = AttributeFile.CreateNew(fileId, fileName, type, mimeType, uploadDate);
            newAttrFile.Save(true);
            return newAttrFile;
        }

        public IReadOnlyList<AttributeFile> GetOrphanedAttributeFiles(DateTime olderThanOrEqualToDateTimeUtc) =>
            AttributeFile.SelectOrphanedAttributeFiles(olderThanOrEqualToDateTimeUtc);
    }
}
