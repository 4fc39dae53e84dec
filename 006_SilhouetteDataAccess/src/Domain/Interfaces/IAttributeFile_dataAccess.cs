using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Data-access contract for attribute file rows, which may hang off an assessment, a patient
    /// attribute or a wound attribute.
    /// </summary>
    public interface IAttributeFile_dataAccess : IDataAccessBase<AttributeFile_rowdata>
    {
        /// <summary>
        /// The parameter is named noteId but the value is matched as a patient attribute
        /// identifier.
        /// </summary>
        IReadOnlyList<AttributeFile_rowdata> GetByPatientAttributeId(Guid noteId);

        /// <summary>
        /// The parameter is named noteId but the value is matched as a wound attribute identifier.
        /// </summary>
        IReadOnlyList<AttributeFile_rowdata> GetByWoundAttributeId(Guid noteId);

        /// <summary>
        /// Selects <see cref="AttributeFile_rowdata"/> instances Where <see cref="AttributeFile_rowdata.AssessmentFk"/>,
        /// <see cref="AttributeFile_rowdata.PatientAttributeFk"/> and <see cref="AttributeFile_rowdata.WoundAttributeFk"/>
        /// are all <c>null</c> and <see cref="AttributeFile_rowdata.CreatedDateTimeUtc"/> is less than or equal to <paramref name="olderThanOrEqualToDateTimeUtc"/>.
        /// </summary>
        /// <param name="olderThanOrEqualToDateTimeUtc">The rolling UTC date/time threshold.</param>
        /// <returns>A collection of records.</returns>
        IReadOnlyList<AttributeFile_rowdata> SelectOrphanedAttributeFiles(DateTime olderThanOrEqualToDateTimeUtc);
    }
}
