/*
 * Sets the user's claims using a database transaction and the user info.
 */
using System.Data;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess
{
    public interface ISessionContextHelper
    {
        void SetUserClaims(IDbTransaction connection, SilhouetteUserInfo userInfo);
    }
}
