/*
 * Declares data access for wounds, with lookups by image capture and patient, full and unassigned
 * listings, and a batch query over many patients.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IWound_dataAccess : IDataAccessBase<Wound_rowdata>
    {
        Wound_rowdata SelectByImageCapture(Guid imageCaptureId);

        List<Wound_rowdata> SelectByPatient(Guid patientId);

        List<Wound_rowdata> SelectAll();

        /// <summary>
        /// The result is nullable, so callers must handle a missing index.
        /// </summary>
        Int32? GetCurrentWoundIndex(Guid patientId);

        List<Wound_rowdata> SelectAllUnassigned();

        List<Wound_rowdata> SelectWoundsForPatients(List<Guid> patientIds);
    }
}
