/*
 * Sends form data to a web server over HTTP or HTTPS, reads back the reply, and reports progress
 * as abstract send states. The constructor splits the target URL and any proxy into host, base
 * path, port and credentials, then probes the site with a GET through Open. A caller then picks
 * the page with SetRequest and fills the field and file dictionaries through the Add methods,
 * several of which read values out of the previous reply's HTML. Next it calls SendRequest, which
 * builds a GET query, a URL-encoded POST or a multipart body, follows redirects and stores the
 * reply in the shared response field. IsSuccessfulSend and GetBugCountField then inspect that
 * stored reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;

using PridaDex.Dialogs.Send;
using PridaDex.Properties;

namespace PridaDex
{
    /// <summary>
    /// Abstract because SetSendState must be supplied by a subclass. The constructor here calls it
    /// through Open before any subclass constructor body has run.
    /// </summary>
    public abstract class HttpConnectionBase : IDisposable
    {
        /// ------------- Private Fields -------------

        /// <summary>
        /// Cookies container
        /// </summary>
        private readonly CookieContainer cookies = new CookieContainer();

        /// <summary>
        /// The directory part of the URL, kept ending in '/' when it is not empty. SetRequest puts
        /// it in front of page names, and a redirect can replace it.
        /// </summary>
        private string basePath;

        private string password;

        private int port;

        private ProxyRecord proxySettings;

        /// <summary>
        /// Reply of the last SendRequest. The field-scraping Add methods, IsSuccessfulSend,
        /// GetBugCountField and OpenResponseHtmlPage all read it, so they need a SendRequest first.
        /// </summary>
        private HttpResponse response;

        private bool useHttps;

        private bool useProxy;

        private string userName;

        /// <summary>
        /// Readonly, but still filled by ref in the constructor, which readonly fields allow.
        /// </summary>
        private readonly string host = "";

        private Dictionary<string, string> fields = new Dictionary<string, string>();

        private Dictionary<string, string> files = new Dictionary<string, string>();

        /// <summary>
        /// Server path plus query for the next request. SetRequest sets it, and SendRequest
        /// rewrites it for GET queries and redirects.
        /// </summary>
        private string path = "";

        /// <summary>
        /// Stays Post unless SetRequest, the property setter or a redirect changes it.
        /// </summary>
        private RequestMethod requestMethod = RequestMethod.Post;

        /// <summary>
        /// Constructor
        /// </summary>        
        /// <returns>None</returns>
        public HttpConnectionBase(string url, string proxy)
        {
            // Private Declarations
            string protocol = "";
            string proxyPath = "";

            // Init property
            WebTools.ElaborateUrl(url, ref protocol, ref userName, ref password, ref host, ref basePath, ref port);
            // Correct base path
            if ((basePath != "") && (!basePath.EndsWith("/")))
            {
                // For example, a URL path of 'bugs' becomes 'bugs/', so SetRequest with
                // 'report.php' yields 'bugs/report.php'.
                basePath += "/";
            }
            useHttps = (protocol.ToLower() == "https");
            // A port of 0 means the URL named none, so the scheme default is used: 443 for https,
            // otherwise 80.
            if (port == 0)
            {
                port = (useHttps) ? 443 : 80;
            }

            // Init proxy
            if ((proxy != "") && (proxy != null) && (proxy[0] != ':'))
            {
                // A null or empty proxy, or one whose first character is ':', leaves the proxy
                // off. Otherwise its parts are written straight into proxySettings, and a missing
                // port becomes 8080.
                WebTools.ElaborateUrl(proxy, ref protocol, ref proxySettings.UserName, ref proxySettings.Password,
                    ref proxySettings.Server, ref proxyPath, ref proxySettings.Port);
                if (proxySettings.Port == 0)
                {
                    proxySettings.Port = 8080;
                }
                useProxy = true;
            }
            else
            {
                useProxy = false;
            }

            // Open connection
            Open();
        }

        /// ------------- Public Properties -------------

        /// <summary>
        /// Port
        /// </summary>
        /// <returns>Port value</returns>
        public int Port
        {
            get
            {
                return port;
            }
            set
            {
                // Zero and negative values are rejected. The constructor writes the field
                // directly, so its defaults bypass this check.
                if (value <= 0)
                {
                    throw new ArgumentException("Value should be positive integer", "value");
                }
                port = value;
            }
        }

        /// <summary>
        /// Path
        /// </summary>
        /// <returns>Path value</returns>
        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                // Whitespace-only paths are rejected as well as empty ones. SendRequest assigns
                // through this setter, so an empty result there throws and is caught as a failed
                // send with ErrorCode -1.
                if (value.Trim().Length == 0)
                {
                    throw new ArgumentException("Value can not be empty string", "value");
                }
                path = value;
            }
        }

        /// <summary>
        /// UseHttps
        /// </summary>
        /// <returns>UseHttps value</returns>
        public bool UseHttps
        {
            get
            {
                return useHttps;
            }
            set
            {
                useHttps = value;
            }
        }

        /// <summary>
        /// UserName
        /// </summary>
        /// <returns>UserName value</returns>
        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
            }
        }

        /// <summary>
        /// Password
        /// </summary>
        /// <returns>Password value</returns>
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }

        /// <summary>
        /// RequestMethod
        /// </summary>
        /// <returns>RequestMethod value</returns>
        public RequestMethod RequestMethod
        {
            get
            {
                return requestMethod;
            }
            set
            {
                // Any integer can be cast to the enum, so the value is checked against the
                // declared members.
                if (!Enum.IsDefined(typeof(RequestMethod), value))
                {
                    throw new ArgumentException("Invalid enumeration value", "value");
                }
                requestMethod = value;
            }
        }

        /// <summary>
        /// Files
        /// </summary>
        /// <returns>Files value</returns>
        public Dictionary<string, string> Files
        {
            get
            {
                return files;
            }
            set
            {
                // Null is accepted and replaces the dictionary. Only the values are checked, since
                // a Dictionary cannot hold a null key.
                if (value != null)
                {
                    // Validate each element
                    if (value.Count > 0)
                    {
                        foreach (string val in value.Values)
                        {
                            if (val == null)
                            {
                                throw new ArgumentNullException("All element should have not null key and value");
                            }
                        }
                    }
                }
                files = value;
            }
        }

        /// <summary>
        /// Fields
        /// </summary>
        /// <returns>Fields value</returns>
        public Dictionary<string, string> Fields
        {
            get
            {
                return fields;
            }
            set
            {
                // No check is made here. SendRequest and GenerateRequestBody skip a null fields
                // dictionary when building the body.
                fields = value;
            }
        }

        public bool UseProxy
        {
            get
            {
                return useProxy;
            }
            set
            {
                useProxy = value;
            }
        }

        public ProxyRecord ProxySettings
        {
            get
            {
                return proxySettings;
            }
            set
            {
                string error = "";
                // The record validates itself and writes the reason into error, which then becomes
                // the exception message.
                if (!value.IsValid(ref error))
                {
                    throw new ArgumentException(error, "value");
                }

                proxySettings = value;
            }
        }

        /// ------------- Public Methods -------------

        public abstract void SetSendState(SendState sendState, int percent);

        /// <summary>
        /// SetRequest
        /// </summary>
        public void SetRequest(string webPage, RequestMethod requestMethod)
        {
            if (webPage == null)
            {
                throw new ArgumentNullException("webPage");
            }
            if (!Enum.IsDefined(typeof(RequestMethod), requestMethod))
            {
                throw new ArgumentException("Invalid enum value", "requestMethod");
            }
            // The page is always joined to the base path. Both dictionaries are emptied, so fields
            // from the previous request are not sent again.
            path = basePath + webPage;

            this.requestMethod = requestMethod;

            fields.Clear();
            files.Clear();
        }


        /// <summary>
        /// AddField
        /// </summary>
        public void AddField(string fieldName, string fieldValue)
        {
            if (fieldName == null)
            {
                throw new ArgumentNullException("fieldName");
            }
            if (fieldValue == null)
            {
                throw new ArgumentNullException("fieldValue");
            }
            // Dictionary.Add throws ArgumentException when the name is already present, so each
            // field can be added only once per request.
            Fields.Add(fieldName, fieldValue);
        }


        /// <summary>
        /// AddFieldValue
        /// </summary>
        public void AddFieldValue(string fieldName)
        {
            // Copies the value of fieldName, as WebTools.GetFieldValue finds it in the last
            // reply's HTML, into the fields. When no match is reported, nothing is added and no
            // error is raised.
            if (fieldName == null)
            {
                throw new ArgumentNullException("fieldName");
            }
            // Init Variable
            string value = "";
            // Get value
            if (WebTools.GetFieldValue(response.Html, fieldName, ref value))
            {
                // Add it to fileds list
                AddField(fieldName, value);
            }
        }


        /// <summary>
        /// AddFieldByTextArea
        /// </summary>
        public void AddFieldByTextArea(string fieldName)
        {
            // Works like AddFieldValue, but the value comes from WebTools.GetTextAreaValue on the
            // last reply.
            if (fieldName == null)
            {
                throw new ArgumentNullException("fieldName");
            }
            // Init Variable
            string value = "";
            // Get value
            if (WebTools.GetTextAreaValue(response.Html, fieldName, ref value))
            {
                // Add it to fileds list
                AddField(fieldName, value);
            }
        }


        /// <summary>
        /// AddFieldByDefaultList
        /// </summary>
        public void AddFieldByDefaultList(string listName)
        {
            // Adds the default value reported by WebTools.GetListDefault, stored under the list's
            // own name.
            if (listName == null)
            {
                throw new ArgumentNullException("listName");
            }
            // Init Variable
            string value = "";
            // Get value
            if (WebTools.GetListDefault(response.Html, listName, ref value))
            {
                // Add it to fileds list
                AddField(listName, value);
            }
        }


        /// <summary>
        /// AddFieldByListTitle
        /// </summary>
        public void AddFieldByListTitle(string listName, string fieldTitle)
        {
            // Looks up the list entry titled fieldTitle and falls back to the list default when
            // there is none. If neither is found, the field is left out. Unlike the other helpers,
            // it calls Fields.Add directly rather than AddField.
            if (listName == null)
            {
                throw new ArgumentNullException("listName");
            }
            if (fieldTitle == null)
            {
                throw new ArgumentNullException("fieldTitle");
            }
            // Init Variable
            string value = "";
            string defaultValue = "";
            // Get value
            if (!WebTools.GetListValue(response.Html, listName, fieldTitle, ref value))
            {
                // Get default value, if specific value is not PRESENT
                if (WebTools.GetListDefault(response.Html, listName, ref defaultValue))
                {
                    // Add it to fileds list
                    Fields.Add(listName, defaultValue);
                }
            }
            else
            {
                // Add it to fileds list
                Fields.Add(listName, value);
            }
        }


        /// <summary>
        /// AddCustomFields
        /// </summary>
        public void AddCustomFields(Dictionary<string, string> customFields)
        {
            // A null dictionary adds nothing.
            if (customFields == null)
            {
                return;
            }

            // Counts the keys added so far, so no more than the maximum are added.
            int added = 0;
            // Max item that could be saved
            // 4 items are already used:
            // UserName
            // UserEmail
            // Password
            // Summary
            int maximum = customFields.Count - 4;

            // Add each item
            foreach (string key in customFields.Keys)
            {
                // maximum is the count minus four, so with 6 custom entries only the first 2 in
                // enumeration order are added. With 4 or fewer entries, maximum is 0 or below and
                // none are added.
                if (added < maximum)
                {
                    // Add field
                    AddField(key, customFields[key]);
                    added++;
                }
                else
                {
                    // Exit loop
                    break;
                }
            }
        }

        /// <summary>
        /// Returns source unchanged when key is absent. Otherwise the entry's value follows a blank
        /// line, a '---' separator and another blank line, so 'text' and 'extra' give
        /// 'text\r\n\r\n---\r\n\r\nextra'.
        /// </summary>
        public string AddOptionalField(Dictionary<string, string> customFields, string source, string key)
        {
            if (!customFields.ContainsKey(key))
                return source;

            return string.Format("{0}\r\n\r\n---\r\n\r\n{1}", source, customFields[key]);
        }


        /// <summary>
        /// IsSuccessfulSend
        /// </summary>
        public bool IsSuccessfulSend(string replyPage, string htmlIncludeCode, string htmlExcludeCode)
        {
            // Each test passes when its argument is empty. The reply page must match exactly, the
            // include text must occur and the exclude text must not, with both texts compared
            // after lower-casing. For example, include 'thank you' with exclude 'error' succeeds
            // on a page containing 'Thank You' and no 'Error' in any case.
            return ((replyPage == "") || (response.ReplyPage == replyPage)) && ((htmlIncludeCode == "") || (response.Html.ToLower().IndexOf(htmlIncludeCode.ToLower()) != -1)) && ((htmlExcludeCode == "") || (response.Html.ToLower().IndexOf(htmlExcludeCode.ToLower()) == -1));
        }


        /// <summary>
        /// SendRequest
        /// </summary>
        public bool SendRequest(ref HttpResponse requestResponse, bool updateStatus)
        {
            // Returns true once a reply has been read. It returns false when an exception occurs,
            // with ErrorCode and ErrorMessage set. In both cases requestResponse is handed to the
            // stored response in the finally block.
            string parameters = "";
            string httpMethod = "";
            string requestContentType = "";
            string requestBody = "";
            string boundary = null;
            Queue bytes = null;
            bool redirected = false;

            try
            {
                requestResponse.Clear();
                // Fills basePath, the reply page and parameters from the current path before the
                // first request is built.
                WebTools.ElaborateWebPage(path, ref basePath, ref requestResponse.ReplyPage, ref parameters);

                do
                {
                    // Build request data
                    switch (RequestMethod)
                    {
                        case RequestMethod.Get:
                            httpMethod = "GET";
                            requestContentType = "";
                            requestBody = "";
                            if (Fields != null)
                            {
                                foreach (string key in Fields.Keys)
                                {
                                    // Each field is appended to parameters, with '?' before the
                                    // first and '&' before the rest. Both name and value are
                                    // URL-encoded.
                                    parameters += (parameters == "") ? "?" : "&";
                                    parameters += WebTools.UrlEncode(key) + "=" + WebTools.UrlEncode(Fields[key]);
                                }
                            }
                            // Any query already on Path is dropped and parameters put in its
                            // place. For example, 'a/b.php?x=1' with parameters '?id=5' becomes
                            // 'a/b.php?id=5'.
                            Path = (Path.Contains("?") ? Path.Substring(0, Path.IndexOf('?')) : Path) + parameters;
                            break;

                        case RequestMethod.Post:
                            httpMethod = "POST";
                            requestBody = "";
                            requestContentType = "application/x-www-form-urlencoded";
                            if (Fields != null)
                            {
                                foreach (string key in Fields.Keys)
                                {
                                    if (requestBody != "")
                                    {
                                        requestBody += "&";
                                    }
                                    // Pairs are joined with '&', and only the value passes through
                                    // UrlEncode.
                                    requestBody += key + "=" + WebTools.UrlEncode(Fields[key]);
                                }
                            }
                            break;

                        case RequestMethod.BinaryPost:
                            httpMethod = "POST";
                            // A fresh boundary is made for each request. GenerateRequestBody puts
                            // the whole body in the bytes queue and returns an empty string, so
                            // requestBody stays empty for this method.
                            boundary = GenerateMultipartBoundary();
                            requestContentType = "multipart/form-data; boundary=" + boundary;
                            requestBody = GenerateRequestBody(Files, Fields, boundary, ref bytes);
                            break;
                    }

                    // Create request
                    Uri siteUri = new Uri(string.Format("http{0}://{1}:{2}", (useHttps) ? "s" : "", host, port));
                    Uri pageUri = new Uri(siteUri, Path);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(pageUri);
                    request.CookieContainer = cookies;
                    request.Method = httpMethod;
                    request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.Reload);
                    // Redirects are followed by the loop below instead, so every hop uses the
                    // shared cookie container and is turned into a GET.
                    request.AllowAutoRedirect = false;
                    request.KeepAlive = true;
                    if (requestContentType != "")
                    {
                        request.ContentType = requestContentType;
                    }
                    if ((userName != null) && (password != null))
                    {
                        request.Credentials = new NetworkCredential(userName, password);
                    }
                    if (UseProxy)
                    {
                        request.Proxy = ProxySettings.GetWebProxy();
                    }

                    WebTools.SendToDebug(requestBody, "RequestBody");

                    // Send request body
                    byte[] bodyBytes = Encoding.ASCII.GetBytes(requestBody);
                    // For a binary post this is the number of queued chunks, not bytes, and it
                    // only decides whether to write. The closing boundary chunk makes it at least
                    // 1.
                    long bodyLength = (RequestMethod == RequestMethod.BinaryPost) ? bytes.Count : bodyBytes.Length;
                    if (bodyLength > 0)
                    {
                        if (RequestMethod == RequestMethod.BinaryPost)
                        {
                            // Chunks are written in queue order, fields before files, with no
                            // progress updates.
                            Stream requestStream = request.GetRequestStream();
                            foreach (byte[] chunk in bytes)
                            {
                                requestStream.Write(chunk, 0, chunk.Length);
                            }
                            requestStream.Close();
                        }
                        else
                        {
                            // Upload progress covers 0 to 50. For example, a 4096-byte body
                            // reports 12, 25, 37 and 50 after each 1024-byte block.
                            request.ContentLength = bodyLength;
                            using (Stream requestStream = request.GetRequestStream())
                            {
                                byte[] buffer = new byte[1024];
                                long sent = 0;
                                int read;
                                using (MemoryStream bodyStream = new MemoryStream(bodyBytes))
                                {
                                    while ((read = bodyStream.Read(buffer, 0, 1024)) > 0)
                                    {
                                        requestStream.Write(buffer, 0, read);
                                        sent += read;
                                        if (updateStatus)
                                        {
                                            SetSendState(SendState.Sending, (int)(50L * sent / bodyLength));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (updateStatus)
                    {
                        // An empty body jumps straight to the halfway mark.
                        SetSendState(SendState.Sending, 50);
                    }

                    // Read response
                    using (HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse())
                    {
                        requestResponse.StatusCode = (int)webResponse.StatusCode;
                        requestResponse.StatusText = webResponse.StatusDescription;
                        requestResponse.Header = Encoding.ASCII.GetString(webResponse.Headers.ToByteArray());
                        long contentLength = webResponse.ContentLength;
                        // A zero Content-Length is raised to 1 so the progress division below
                        // cannot divide by zero. A value of -1 means the server gave no length.
                        if (contentLength == 0)
                        {
                            contentLength = 1;
                        }

                        using (Stream responseStream = webResponse.GetResponseStream())
                        {
                            byte[] buffer = new byte[1024];
                            long received = 0;
                            int read;
                            using (MemoryStream htmlStream = new MemoryStream())
                            {
                                while ((read = responseStream.Read(buffer, 0, 1024)) > 0)
                                {
                                    htmlStream.Write(buffer, 0, read);
                                    received += read;
                                    if (updateStatus && (contentLength != -1))
                                    {
                                        // Download progress covers 50 to 100. With contentLength
                                        // 2000, receiving 1000 bytes gives 50 + 25 = 75.
                                        SetSendState(SendState.Sending, (int)(50L + 50L * received / contentLength));
                                    }
                                }
                                // The body is decoded as UTF-8 whatever charset the reply
                                // declares.
                                requestResponse.Html = Encoding.UTF8.GetString(htmlStream.ToArray());
                            }
                        }

                        // With an unknown length no progress was reported while reading, so 100 is
                        // sent once at the end.
                        if (updateStatus && (contentLength == -1))
                        {
                            SetSendState(SendState.Sending, 100);
                        }

                        // Follow redirection
                        string newBasePath = "";
                        // Only 301, 302, 303 and 307 count as redirects. Any other 3xx reply ends
                        // the loop and is returned as it is.
                        redirected = (webResponse.StatusCode == HttpStatusCode.MovedPermanently) ||
                            (webResponse.StatusCode == HttpStatusCode.Found) ||
                            (webResponse.StatusCode == HttpStatusCode.SeeOther) ||
                            (webResponse.StatusCode == HttpStatusCode.TemporaryRedirect);
                        if (redirected)
                        {
                            // A relative Location is put after the current base path, while an
                            // absolute or root-relative one is used as is; it is then split again
                            // to get the new base and reply page.
                            string location = webResponse.Headers["Location"];
                            // For example, a basePath of 'bugs/' with the Location 'done.php'
                            // gives 'bugs/done.php', while '/done.php' is kept as is.
                            Path = ((location != null) && (location.StartsWith("/") || Uri.IsWellFormedUriString(location, UriKind.Absolute))) ? location : basePath + location;
                            WebTools.ElaborateWebPage(Path, ref newBasePath, ref requestResponse.ReplyPage, ref parameters);
                            if (newBasePath != "")
                            {
                                basePath = newBasePath;
                            }
                            // The next hop is a plain GET with no fields or files, whatever the
                            // original method was.
                            RequestMethod = RequestMethod.Get;
                            Fields.Clear();
                            Files.Clear();
                        }
                    }
                } while (redirected);

                if (updateStatus)
                {
                    SetSendState(SendState.Sent, 0);
                }
                // Runs only after the last hop has been read successfully.
                WebTools.PurgeHtmlCode(ref requestResponse.Html);
            }
            catch (WebException e)
            {
                // HttpWebRequest throws for 4xx and 5xx replies with the status ProtocolError, and
                // the reply's code and text then become the error. Other failures store the
                // WebExceptionStatus number and the exception message.
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse errorResponse = (HttpWebResponse)e.Response;
                    requestResponse.StatusCode = (int)errorResponse.StatusCode;
                    requestResponse.StatusText = errorResponse.StatusDescription;
                    requestResponse.Header = Encoding.UTF8.GetString(errorResponse.Headers.ToByteArray());
                    requestResponse.ErrorCode = (int)errorResponse.StatusCode;
                    requestResponse.ErrorMessage = errorResponse.StatusDescription;
                }
                else
                {
                    requestResponse.ErrorCode = (int)e.Status;
                    requestResponse.ErrorMessage = e.Message;
                }
                return false;
            }
            catch (Exception e)
            {
                // Any other exception, including the Path and RequestMethod setter checks, gives
                // ErrorCode -1.
                requestResponse.ErrorCode = -1;
                requestResponse.ErrorMessage = e.Message;
                return false;
            }
            finally
            {
                // Runs on success and failure alike, so the stored response is updated from
                // requestResponse after every attempt.
                response.Assign(requestResponse);
            }

            WebTools.SendToDebug(response.Html, "ResponseHTML");
            return true;
        }


        /// <summary>
        /// AddSearchText
        /// </summary>
        public void AddSearchText(string fieldName, string version, string exceptionType, string bugID)
        {
            // Produces 'type (id)', for example 'IOException (42)'.
            AddField(fieldName, string.Format("{0} ({1})", exceptionType, bugID));
        }

        /// <summary>
        /// AddBugSummary
        /// </summary>
        public void AddBugSummary(string fieldName, string version, string exceptionType, string bugID)
        {
            // The '- 1' part is the counter that GetBugCountField later increments. For example,
            // version 2.0, 'IOException' and id 42 give '[v2.0 - 1]: IOException (42)'.
            AddField(fieldName, string.Format("[v{0} - 1]: {1} ({2})", version, exceptionType, bugID));
        }

        /// <summary>
        /// GetBugCountField
        /// </summary>
        public bool GetBugCountField(string fieldName)
        {
            // Init Value
            string fieldValue = null;
            // Get old value
            WebTools.GetFieldValue(response.Html, fieldName, ref fieldValue);
            // Search old value progressive (without count)
            int minusPos = fieldValue.IndexOf(" - ");
            // Increments the number between ' - ' and the next ']' in the field's value from the
            // last reply. For example, '[v2.0 - 1]: IOException (42)' gives minusPos 5 and the
            // digits '1', which become '[v2.0 - 0002]: IOException (42)'.
            if (minusPos != -1)
            {
                int startPos = " - ".Length;
                int endPos = fieldValue.IndexOf(']', minusPos);
                // If end delimiter is missing
                if (endPos == -1)
                {
                    endPos = fieldValue.Length + 1;
                }

                // Use screen number
                try
                {
                    // Any parse or substring failure, such as non-digits before the ']', is caught
                    // below and returns false without adding the field.
                    int Count = int.Parse(fieldValue.Substring(minusPos + startPos, endPos - minusPos - startPos));
                    // The counter stops at 9999, the largest value that fits the four digits
                    // CompleteNumber pads to. Reaching it returns false and adds nothing.
                    if (Count < 9999)
                    {
                        // Set proogressive
                        Count += 1;
                        fieldValue = fieldValue.Substring(0, minusPos + startPos) + CompleteNumber(Count) + fieldValue.Substring(endPos);
                    }
                    else
                    {
                        return false;
                    }
                    // Add value
                    AddField(fieldName, fieldValue);

                    return true;
                }
                catch
                {
                    // Forget progresssive
                    return false;
                }
            }
            // The value has no ' - ', so nothing is added.
            return false;
        }

        /// ------------- Virtual Methods -------------

        public virtual void Customize(object data)
        {
        }

        /// ------------- Protected Methods -------------

        /// <summary>
        /// Open
        /// </summary>
        protected virtual void Open()
        {
            // Probes the site root with a GET. Any failure, including an error status, is rethrown
            // as a WebException naming the host, so the constructor fails for a site that cannot
            // be reached.
            SetSendState(SendState.Connecting, 0);
            try
            {
                string webSite = string.Format("http{0}://{1}:{2}", (useHttps) ? "s" : "", host, port);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(webSite);
                // The proxy is taken from proxySettings whenever GetWebProxy returns one,
                // independent of useProxy.
                WebProxy webProxy = proxySettings.GetWebProxy();
                if (webProxy != null)
                {
                    request.Proxy = webProxy;
                }
                request.Method = "GET";
                if ((userName != null) && (password != null))
                {
                    request.Credentials = new NetworkCredential(userName, password);
                }

                // Send Request
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // The reply is only disposed; its status and body are not examined.
                    SetSendState(SendState.Connected, 0);
                }
            }
            catch (Exception e)
            {
                // Connection is faield
                throw new WebException("Can not connect to " + host, e);
            }
        }


        /// <summary>
        /// Close
        /// </summary>
        protected virtual bool Close()
        {
            // Only raises the two closing states. Each request has already disposed its own
            // response.
            SetSendState(SendState.Disconnecting, 0);
            SetSendState(SendState.Disconnected, 0);
            return true;
        }

        /// <summary>
        /// Random
        /// </summary>
        private static readonly Random rng = new Random();

        private string GenerateMultipartBoundary()
        {
            // 27 dashes followed by three random values of four hex digits each. Next(65535)
            // returns 0 to 65534, so each part is always exactly four digits.
            return string.Format("{0}{1:x4}{2:x4}{3:x4}", new string('-', 27), rng.Next(65535), rng.Next(65535), rng.Next(65535));
        }

        private string GenerateRequestBody(Dictionary<string, string> files, Dictionary<string, string> fields, string boundary, ref Queue Bytes)
        {
            // Init variable 
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            UTF8Encoding utfEncoding = new UTF8Encoding();
            // The body goes into the queue as separate byte arrays rather than one string. Header
            // text is ASCII, while names, values and file names are UTF-8.
            Bytes = new Queue();

            // --------------------------------
            // Add fileds values
            // --------------------------------
            if (fields != null)
            {
                foreach (string key in fields.Keys)
                {
                    // Each field part is the boundary line, a Content-Disposition header naming
                    // the field, a blank line, the value and a closing CRLF.
                    Bytes.Enqueue(asciiEncoding.GetBytes(string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\";\r\n\r\n", boundary, key)));
                    Bytes.Enqueue(utfEncoding.GetBytes(fields[key]));
                    Bytes.Enqueue(asciiEncoding.GetBytes("\r\n"));
                }
            }

            // --------------------------------
            // Add each file
            // --------------------------------
            if (files != null)
            {
                foreach (string key in files.Keys)
                {
                    Bytes.Enqueue(asciiEncoding.GetBytes(string.Format("--{0}\r\nContent-Disposition: form-data; name=\"", boundary)));
                    Bytes.Enqueue(utfEncoding.GetBytes(key));
                    Bytes.Enqueue(asciiEncoding.GetBytes("\"; filename=\""));
                    Bytes.Enqueue(utfEncoding.GetBytes(System.IO.Path.GetFileName(files[key])));
                    Bytes.Enqueue(asciiEncoding.GetBytes("\";\r\nContent-Type: application/octet-stream\r\n\r\n"));
                    // The file part header is always written. The content is read only when the
                    // path names an existing file, so a missing file is sent with an empty body.
                    if ((files[key] != null) && (files[key] != "") && File.Exists(files[key]))
                    {
                        Bytes.Enqueue(File.ReadAllBytes(files[key]));
                    }
                    Bytes.Enqueue(asciiEncoding.GetBytes("\r\n"));
                }
            }

            // --------------------------------
            // End boundary
            // --------------------------------
            Bytes.Enqueue(asciiEncoding.GetBytes(string.Format("--{0}--\r\n", boundary)));

            // Return empty string
            // Data are stored in queue
            return "";
        }

        /// ------------- Friend Methods -------------

        /// <summary>
        /// OpenResponseHtmlPage
        /// </summary>
        internal void OpenResponseHtmlPage()
        {
            // Save Page
            string resultPage = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ResultPage.html");
            // Overwrites the same temp file on each call, then opens it with the shell's default
            // handler for .html files.
            File.WriteAllText(resultPage, response.Html);
            // Open page
            Process.Start(resultPage);
        }

        private string CompleteNumber(int number)
        {
            // 9999.ToString().Length is 4, so the format is '{0:d4}' and 7 becomes '0007'. Longer
            // numbers are not cut.
            return string.Format("{0:d" + (9999.ToString().Length) + "}", number);
        }

        public virtual void Dispose()
        {
            // Disposing only raises the closing states through Close. The cookie container and
            // settings are left as they are.
            Close();
        }
    }
}
