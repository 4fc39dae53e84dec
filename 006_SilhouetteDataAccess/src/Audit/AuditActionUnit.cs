/*
 * Says which organizational unit an audit entry belongs to: no unit, or one reached through a
 * patient, unit or wound id. Instances come only from the None field and the three factory
 * methods, because the constructor is private.
 */
using System;

namespace Silhouette.DataAccess.Audit
{
    public class AuditActionUnit
    {
        public static readonly AuditActionUnit None = new AuditActionUnit(AuditActionUnitType.None);

        private AuditActionUnit(AuditActionUnitType type, Guid? id = null)
        {
            Type = type;

            if (type != AuditActionUnitType.None)
            {
                // Every type other than None needs a real id, so ForPatient(Guid.Empty) throws
                // ArgumentNullException. None keeps Id as Guid.Empty.
                if (!id.HasValue || id == Guid.Empty)
                {
                    throw new ArgumentNullException(nameof(id));
                }

                Id = id.Value;
            }
        }

        public AuditActionUnitType Type { get; }

        public Guid Id { get; }

        public static AuditActionUnit ForPatient(Guid patientId) => new AuditActionUnit(AuditActionUnitType.PatientId, patientId);

        public static AuditActionUnit ForUnit(Guid unitId) => new AuditActionUnit(AuditActionUnitType.UnitId, unitId);

        public static AuditActionUnit ForWound(Guid woundId) => new AuditActionUnit(AuditActionUnitType.WoundId, woundId);
    }
}
