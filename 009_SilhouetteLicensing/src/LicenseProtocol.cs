/*
 * A SOAP client for a license web service with two operations, GenerateLicense and Echo. Each
 * takes one string and returns the first element of the result array as a string. The constructor
 * sets the endpoint Url and hands the proxy setting to ProxyHelpers. GenerateLicense can be called
 * synchronously, or asynchronously through BeginGenerateLicense followed by EndProcess. Echo
 * offers the same synchronous and Begin/End forms.
 */
using System;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using Silhouette.Common.Util;

namespace Silhouette.Licensing
{
	/// <summary>
	/// The binding name and namespace must match the service's description, or the SOAP messages it
	/// produces will not be recognized by the server.
	/// </summary>
	[WebServiceBinding(Name = "LicenseProtocolSoap", Namespace = "http://galtetec.com/2/")]
	internal class LicenseProtocol :
		SoapHttpClientProtocol
	{
		public LicenseProtocol(string url, string proxyUrl)
		{
			Url = url;

			ProxyHelpers.SetProxy(this, proxyUrl);
		}

        /// <summary>
        /// Document/literal wrapped style sends the string inside an element named after the
        /// operation. The action and namespaces here have to match the server's definitions.
        /// </summary>
        [SoapDocumentMethod("http://galtetec.com/2/GenerateLicense", RequestNamespace = "http://galtetec.com/2/", 
            ResponseNamespace = "http://galtetec.com/2/", Use = System.Web.Services.Description.SoapBindingUse.Literal, 
            ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GenerateLicense(string xmlRequest)
        {
	        // Writes only to configured trace listeners. The request content is not logged.
	        Trace.WriteLine("@@**@@ Generate(string xmlRequest)");

	        var results = Invoke("GenerateLicense", new object[] {xmlRequest});

            return ((string)(results[0]));
        }

		/// <summary>
		/// There is no SOAP attribute on this method. BeginInvoke resolves "GenerateLicense" to the
		/// attributed synchronous method and uses its settings.
		/// </summary>
		public IAsyncResult BeginGenerateLicense(string xmlRequest, AsyncCallback callback, object asyncState)
		{
			Trace.WriteLine("@@**@@ BeginGenerateLicense(string xmlRequest, System.AsyncCallback callback, object asyncState)");

			return BeginInvoke("GenerateLicense", new object[] { xmlRequest }, callback, asyncState);
		}

		/// <summary>
		/// Must receive the IAsyncResult returned by BeginGenerateLicense. EndInvoke rethrows any
		/// SOAP or transport failure raised during the call.
		/// </summary>
		public string EndProcess(IAsyncResult asyncResult)
        {
            var results = EndInvoke(asyncResult);

            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://galtetec.com/2/Echo", RequestNamespace = "http://galtetec.com/2/", 
            ResponseNamespace = "http://galtetec.com/2/", Use = System.Web.Services.Description.SoapBindingUse.Literal, 
            ParameterStyle = SoapParameterStyle.Wrapped)]
        public string Echo(string message)
        {
            var results = Invoke("Echo", new object[] {message});
                        
            return ((string)(results[0]));
        }

        /// <summary>
        /// Uses the same name lookup as BeginGenerateLicense. It must be finished with EndEcho.
        /// </summary>
        public IAsyncResult BeginEcho(string message, AsyncCallback callback, object asyncState)
        {
           return BeginInvoke("Echo", new object[] {message}, callback, asyncState);
        }

        public string EndEcho(IAsyncResult asyncResult)
        {
            var results = EndInvoke(asyncResult);
                       
            return ((string)(results[0]));
        }
        
    }
}
