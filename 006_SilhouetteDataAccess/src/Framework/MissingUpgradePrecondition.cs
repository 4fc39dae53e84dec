/*
 * None, plus three preconditions an upgrade can report as missing.
 */
namespace Silhouette.DataAccess.Framework
{
    public enum MissingUpgradePrecondition
    {
        None,
        UnitTimezoneMapping,
        PatientIdentifierMapping,
        SecurityTokenServiceAuthority
    }
}
