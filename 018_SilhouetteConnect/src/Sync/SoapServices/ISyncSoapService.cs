/*
 * Declares two cancellable SOAP calls that share connection details: a login that sends a
 * ContactMessage, and a general Process call that sends an Inner message.
 */
using System.Threading;
using System.Threading.Tasks;
using Silhouette.Synchronisation.DataTypes;

namespace Silhouette.Connect.Sync.SoapServices;

public interface ISyncSoapService
{
    Task<SyncLoginResult> Login(SyncConnectionDetails syncConnectionDetails, ContactMessage message, 
        CancellationToken cancellationToken);

    Task<SyncSoapServiceResult> Process(SyncConnectionDetails syncConnectionDetails, Inner message, 
        CancellationToken cancellationToken);
}
