using System.Threading.Tasks;

namespace Silhouette.Synchronisation;

/// <summary>
/// Building the first SOAP client of a type generates its serializers, which takes seconds. This builds one on a
/// worker thread at start-up, so the first connection check or sync does not wait for it.
/// </summary>
public static class ServiceViewHack
{
    public static Task Hack()
    {
        return Task.Run(() =>
        {
            using (new ServiceView("http://localhost/ServiceView.asmx", null))
            {
            }
        });
    }
}
