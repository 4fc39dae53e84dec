using System;
using System.ComponentModel;
using System.Net;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace Silhouette.Synchronisation;

/// <summary>
/// SOAP client of the sync server's ServiceView web service. Calls carry the access token, when one is set, as a
/// bearer token, and go through the given proxy, when one is given.
/// </summary>
[WebServiceBinding(Name = "ServiceViewSoap", Namespace = ServiceNamespace)]
[DesignerCategory("code")]
public class ServiceView : SoapHttpClientProtocol
{
    public const string ServiceNamespace = "http://tempuri.org/";

    public ServiceView(string url, string proxyUrl)
    {
        Url = url;
        if (!string.IsNullOrEmpty(proxyUrl))
        {
            Proxy = new WebProxy(proxyUrl, true);
        }
    }

    /// <summary>
    /// Sent with each call as a bearer token when set.
    /// </summary>
    public string AccessToken { get; set; }

    /// <summary>
    /// Answers any text when the service is reachable.
    /// </summary>
    [SoapDocumentMethod(ServiceNamespace + "Ping", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
    public string Ping()
    {
        return (string)Invoke("Ping", new object[0])[0];
    }

    /// <summary>
    /// Sends one serialised <see cref="DataTypes.Body"/> and returns the serialised reply.
    /// </summary>
    [SoapDocumentMethod(ServiceNamespace + "Process", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
    public string Process(string xmlIn)
    {
        return (string)Invoke("Process", new object[] { xmlIn })[0];
    }

    public IAsyncResult BeginProcess(string xmlIn, AsyncCallback callback, object asyncState)
    {
        return BeginInvoke("Process", new object[] { xmlIn }, callback, asyncState);
    }

    public string EndProcess(IAsyncResult asyncResult)
    {
        return (string)EndInvoke(asyncResult)[0];
    }

    protected override WebRequest GetWebRequest(Uri uri)
    {
        WebRequest request = base.GetWebRequest(uri);
        if (!string.IsNullOrEmpty(AccessToken))
        {
            request.Headers[HttpRequestHeader.Authorization] = "Bearer " + AccessToken;
        }

        return request;
    }
}
