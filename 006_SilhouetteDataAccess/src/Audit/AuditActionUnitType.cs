/*
 * The kinds of unit an audit action can be tied to; None is zero, the default.
 */
namespace Silhouette.DataAccess.Audit
{
    public enum AuditActionUnitType 
    {
        None = 0,
        UnitId = 1,
        PatientId = 2,
        WoundId = 3
    }
}
