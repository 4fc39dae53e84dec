/*
 * Outcomes of a server login attempt. Zero is LoginSuccessful, so an unassigned field reads as a
 * successful login. The values run without gaps from 0 to 17, so any cast integer in that range
 * names a member.
 */
namespace Silhouette.DataAccess.DataTypes
{
    public enum ServerLoginResult
    {
        LoginSuccessful = 0,
        LoginUnsuccessful = 1,
        UserCanceled = 2,
        IncorrectLogin = 3,
        DatabaseUnreachable = 4,
        SilhouetteCentralUnlicensed = 5,
        DatabaseCorrupt = 6,
        UnknownError = 7,
        SilhouetteCentralUnreachable = 8,
        ErrorCreatingSDF = 9,
        ErrorMergingSDF = 10,
        UpgradeRequired = 11,
        UpgradeRequiredButNotPossible = 12,
        ApplicationExitRequired = 13,
        InsufficientPrivileges = 14,
        AccountDisabled = 15,
        AccountDoesNotHaveSyncPermissions = 16,
        AccountLocked = 17
    }
}
