/*
 * Trigger flags that combine. ProgressNoteSigned jumps to 16384, leaving bits 256 to 8192 unused,
 * and None is zero.
 */
using System;

namespace Silhouette.DataAccess.Domain
{
    [Flags]
    public enum AssessmentActionTriggerType
    {
        None = 0,
        AssessmentCreated = 1,
        AssessmentUpdated = 2,
        AssessmentDeleted = 4,
        AssessmentSigned = 8,
        PatientCreated = 16,
        PatientUpdated = 32,
        PatientDeleted = 64,
        PatientMerged = 128,
        ProgressNoteSigned = 16384
    }
}
