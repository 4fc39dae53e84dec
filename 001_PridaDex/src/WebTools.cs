/*
 * Static web helpers that split URLs into their parts and rebuild them with credentials, post
 * files and form fields as one multipart HTTP request, upload files over FTP, fetch pages, and
 * pull form values out of HTML by plain text scanning. ElaborateUrl peels pieces off the front of
 * the URL string one at a time through SearchWord and SearchPort. The HTTP requests built here
 * share the static proxy set by SetProxyServer and SetProxyAuthenticationData, while
 * FtpUploadFiles reads the passive flag set by SetFtpPassiveMode. The HTML readers all build on
 * GetTagValue, which returns the text between a start marker and an end marker while skipping
 * quoted runs, and on PurgeQuotes, which strips the quotes around the result. Upload failures come
 * back as a status code plus a message in resultMsg rather than as exceptions.
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Net.NetworkInformation;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using PridaDex.Net;

namespace PridaDex
{
    public class WebTools
    {
        public const int MaxBugOccurrences = 9999;
        /// <summary>
        /// Process-wide proxy given to the HTTP requests built in this class; it starts as the
        /// system default proxy until SetProxyServer replaces it.
        /// </summary>
        static private IWebProxy proxy = WebRequest.DefaultWebProxy;

        #region Constants

        /// <summary>
        /// Sent as the User-Agent header on every HTTP request made here.
        /// </summary>
        private const string Sender = "NorteRen";

        #endregion

        /// <summary>
        /// Stored in a static field, so it affects every later FtpUploadFiles call in the process,
        /// not just the next one.
        /// </summary>
        public static void SetFtpPassiveMode(bool passiveMode)
        {
            WebTools.passiveMode = passiveMode;
        }

        /// <summary>
        /// Set the Web proxy server
        /// </summary>
        /// <param name="server">URL of the server</param>
        /// <param name="port">Port use by the server</param>
        public static void SetProxyServer(string server, int port)
        {
            // The old credentials are carried over to the new proxy, so SetProxyServer and
            // SetProxyAuthenticationData can be called in either order.
            ICredentials credentials = proxy.Credentials;
            proxy = new WebProxy(server, port);
            proxy.Credentials = credentials;
        }

        /// <summary>
        /// Set credentials to access the proxy server
        /// </summary>
        /// <param name="userID">User name to connect to the proxy server</param>
        /// <param name="password">Password to connect to the proxy server</param>
        public static void SetProxyAuthenticationData(string userID, string password)
        {
            // Changes the credentials on whichever proxy object is current; a later SetProxyServer
            // copies them onto its new proxy.
            proxy.Credentials = new NetworkCredential(userID, password);
        }

        /// <summary>
        /// Elaborate the URL and return its components
        /// </summary>
        /// <param name="url">URL address inside string</param>
        /// <param name="protocol">Protocol used by the server (ex ftp, ...)</param>
        /// <param name="userID">User name to connect to the ftp, if any</param>
        /// <param name="password">Password to connect to the ftp, if any</param>
        /// <param name="host">Host where the path is located</param>
        /// <param name="path">Path on the FTP server</param>
        /// <param name="port">Port opened for the host</param>
        /// <returns>If the URL is valid or not</returns>
        public static bool ElaborateUrl(string url, ref String protocol, ref string userID, ref string password, ref string host, ref string path, ref int port)
        {
            // On success only the out values this method finds are assigned: userID and password
            // keep the caller's values when the URL has no "@" part, and password also keeps its
            // value when that part has no ":".
            if (url == null)
                return false;

            url = url.Trim();

            if (!url.EndsWith("/"))
                url += "/";

            SearchWord("://", ref url, ref protocol);
            // Without "://" the protocol stays null and defaults to http; an explicit protocol
            // must be non-empty and contain only letters, digits, "+", "-" or ".".
            if (protocol == null)
                protocol = "http"; // Default
            else if (protocol.Length == 0 || Regex.IsMatch(protocol, @"[^0-9a-zA-Z\+\-\.]"))
                return false;

            string authentication = null;
            SearchWord("@", ref url, ref authentication);
            if (authentication != null)
            {
                SearchWord(":", ref authentication, ref userID);
                if (userID == null)
                    userID = authentication;
                else
                    password = authentication;
            }

            // Everything before the first "/" is taken as the host, possibly still carrying
            // ":port", which SearchPort then strips and parses.
            SearchWord("/", ref url, ref host);
            port = SearchPort(ref host);

            // The host may hold only letters, digits, "-" and "."; it may not start with "-" or
            // contain ".-".
            if (host == null || host.Length == 0 || Regex.IsMatch(host, @"[^0-9a-zA-Z\-\.]") || host.StartsWith("-") || Regex.IsMatch(host, @"(\.\-)"))
                return false;

            // The URL is empty here when nothing followed the host's slash, as in "h.example/",
            // which gives the path ""; otherwise only the added trailing slash is dropped.
            path = url == "" ? "" : url.Substring(0, url.Length - 1);

            return true;
        }

        /// <summary>
        /// Add a login to an URL, if port is greater than 0, add the port to the url.
        /// </summary>
        /// <param name="url">URL of th FTP server</param>
        /// <param name="userID">User name used for the login</param>
        /// <param name="password">Password used for the login</param>
        /// <param name="port">Port used or 0 for default port</param>
        public static void AddAuthenticationToUrl(ref string url, string userID, string password, int port)
        {
            // A port of 0 means the URL gets no port.
            if (port < 0)
                throw new ArgumentException("port should be positive value", "port");

            bool protocolSpecified = !(url.IndexOf("://") == -1);
            if (!protocolSpecified)
                url = "http://" + url;

            String protocol, host, path, userIDTemp, passwordTemp;
            protocol = host = path = userIDTemp = passwordTemp = null;
            int portOriginal = 0;

            // Any user, password or port already in the URL is parsed into throwaway locals and
            // replaced by the arguments.
            if (!ElaborateUrl(url, ref protocol, ref userIDTemp, ref passwordTemp, ref host, ref path, ref portOriginal))
                throw new ArgumentException("Invalid URL format", "url");

            url = string.Format(
                "{0}{1}{2}{3}{4}",
               protocolSpecified ? protocol + "://" : "",
                userID == null ? "" : ((password == null) ? userID + "@" : userID + ":" + password + "@"),
                host,
                port == 0 ? "" : ":" + port,
                path == "" ? "" : "/" + path);
        }

        /// <summary>
        /// Test the Internet connection using the Ping service.
        /// </summary>
        /// <returns>True if the connection was successful, false otherwise</returns>
        /// <remarks>This function can take some seconds.</remarks>
        public static bool CheckInternetConnection()
        {
            using (Ping ping = new Ping())
            {
                try
                {
                    // Waits at most one second for a reply from a fixed public host; any exception
                    // thrown by the ping, such as a failed name lookup, is turned into false by
                    // the catch.
                    PingReply reply = ping.Send("google.com", 1000);
                    return (reply.Status == IPStatus.Success);
                }
                catch
                {
                    return false;
                }
            }
        }

        public static HttpStatusCode HttpUploadFiles(string host, string path, string userID, string password, int port, bool useHttps, List<string> localFiles, List<string> remoteFiles, Dictionary<string, string> webFields, InternetProgressFunction progressProc, ref string resultMsg)
        {
            try
            {
                // The whole body, file contents included, is built in memory before the request is
                // made, because the total byte count is needed for ContentLength.
                string boundary = GenerateMultipartBoundary();
                Queue data = GenerateRequestBody(localFiles, remoteFiles, webFields, boundary);

                long length = 0;
                foreach (byte[] b in data)
                    length += b.Length;

                // Progress is reported once, as a connection step with the total body size and
                // zero bytes sent; no further progress calls are made while the body is written.
                if (progressProc != null)
                    progressProc(ConnectionType.Connection, length, 0);

                // With port 0 the URI uses the scheme's default port (80 or 443); the path is then
                // resolved relative to that host.
                Uri uriHost = new Uri(string.Format("http{0}://{1}{2}", useHttps ? "s" : "", host, port == 0 ? "" : ":" + port));
                Uri uri = new Uri(uriHost, path);
                HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
                request.Method = "POST";
                request.UserAgent = Sender;
                request.Proxy = proxy;
                request.ContentLength = length;
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                // Explicit credentials are used only when both user and password are given;
                // otherwise the process's default credentials are sent.
                if (userID != null && password != null)
                    request.Credentials = new NetworkCredential(userID, password);
                else
                    request.Credentials = CredentialCache.DefaultCredentials;

                if (length > 0)
                {
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        foreach (byte[] b in data)
                        {
                            requestStream.Write(b, 0, b.Length);
                        }
                    }
                }

                string redirect = "";

                // GetResponse throws a WebException for error statuses such as 404 or 500, so
                // those reach the catch; this check handles other non-OK success codes like 201.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        resultMsg = response.StatusDescription;
                        return response.StatusCode;
                    }

                    // ResponseUri holds the final address after any redirects the request followed
                    // automatically.
                    redirect = response.ResponseUri.ToString();
                    using (Stream receiveStream = response.GetResponseStream())
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream))
                        {
                            // The response body is saved as result.txt in the temp folder,
                            // overwriting any earlier copy.
                            File.WriteAllText(Path.Combine(Path.GetTempPath(), "result.txt"), readStream.ReadToEnd());
                        }
                    }
                }
                Console.WriteLine(redirect);

                return HttpStatusCode.OK;
            }
            catch (Exception exception)
            {
                resultMsg = exception.Message;
                // Any exception, including HTTP error statuses and missing files, is reported as
                // NotImplemented with the exception's message in resultMsg.
                return HttpStatusCode.NotImplemented;
            }
        }


        private static bool passiveMode = false;

        public static FtpStatusCode FtpUploadFiles(string host, string path, string userID, string password, int port, bool useHttps, List<string> localFiles, List<string> remoteFiles, Dictionary<string, string> webFields, InternetProgressFunction progressProc, ref string resultMsg)
        {
            try
            {
                // Only non-empty local paths that exist count toward the total used for progress.
                long totalSize = 0;
                for (int index = 0; index < localFiles.Count; index++)
                {
                    if (localFiles[index] != "" && File.Exists(localFiles[index]))
                        totalSize += new FileInfo(localFiles[index]).Length;
                }
                if (progressProc != null)
                    progressProc(ConnectionType.Connection, totalSize, 0);

                Uri uriHost = new Uri(string.Format("ftp://{0}{1}", host, port > 0 ? ":" + port : ""));
                Uri uriPath = new Uri(uriHost, path.EndsWith("/") ? path : path + "/");

                long writeSize = 0;
                for (int index = 0; index < localFiles.Count; index++)
                {
                    // remoteFiles is read at the same index as localFiles, and only the file-name
                    // part of the remote entry is used.
                    Uri uri = new Uri(uriPath, Path.GetFileName(remoteFiles[index]));
                    FtpWebRequest request = WebRequest.Create(uri) as FtpWebRequest;
                    request.Method = WebRequestMethods.Ftp.UploadFile;
                    request.UseBinary = true;
                    request.UsePassive = WebTools.passiveMode;
                    if (userID != null && password != null)
                        request.Credentials = new NetworkCredential(userID, password);
                    // ContentLength must match the number of bytes written to the request stream
                    // below.
                    request.ContentLength = new FileInfo(localFiles[index]).Length;

                    // The file is copied in 1 KB chunks so progress can be reported after each
                    // chunk.
                    byte[] buff = new byte[1024];
                    int contentLen;

                    using (Stream requestStream = request.GetRequestStream())
                    {
                        if (progressProc != null)
                            progressProc(ConnectionType.Connected, totalSize, 0);

                        using (Stream fs = new FileStream(localFiles[index], FileMode.Open, FileAccess.Read))
                        {
                            while ((contentLen = fs.Read(buff, 0, 1024)) > 0)
                            {
                                requestStream.Write(buff, 0, contentLen);

                                // writeSize keeps growing across all files, so progress is
                                // measured against the combined totalSize rather than per file.
                                writeSize += contentLen;
                                if (progressProc != null)
                                    progressProc(ConnectionType.Sending, totalSize, writeSize);
                            }
                        }
                    }

                    using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                    {
                        // FTP uploads end with 226 (ClosingData) or 250 (FileActionOK); any other
                        // status stops the loop at once, and files uploaded before that stay on
                        // the server.
                        if (response.StatusCode != FtpStatusCode.ClosingData && response.StatusCode != FtpStatusCode.FileActionOK)
                        {
                            resultMsg = response.StatusDescription;
                            return response.StatusCode;
                        }
                    }
                }

                // CommandOK is returned only after every file was uploaded and answered with an
                // accepted status.
                return FtpStatusCode.CommandOK;
            }
            catch (Exception ex)
            {
                resultMsg = ex.Message;
                return FtpStatusCode.Undefined;
            }
        }

        /// <summary>
        /// Get an HTML page from an URL
        /// </summary>
        /// <param name="url">URL of the HTML page</param>
        /// <param name="html">Output HTML page</param>
        /// <returns>True if the HTML page was download otherwise false</returns>
        public static bool GetHtmlPage(string url, ref string html)
        {
            // Null or blank URLs throw before the try, so they are not folded into the false
            // result.
            if (url == null)
                throw new ArgumentNullException("url");

            if (url.Trim().Length == 0)
                throw new ArgumentException("url should be nonempty string", "url");

            try
            {
                // If the URL is not an HTTP one, the cast yields null and the resulting exception
                // is caught, so the method returns false.
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "GET";
                request.UserAgent = Sender;
                request.Proxy = proxy;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (Stream receiveStream = response.GetResponseStream())
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream))
                        {
                            html = readStream.ReadToEnd();
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static SendResult SendWebTrakerReport<T>(HttpSendReport<T> bugSender, string version, string bugType, string bugText, string bugID, string baseUrl, string proxyUrl, string userName, string password, string projectName, string category, string assignTo, string attachedFile, Dictionary<string, string> customFields, ref HttpResponse response, ExceptionData exceptData) 
            where T : HttpConnectionBase
        {
            // Passes every argument unchanged to bugSender.PostBug and returns its result.
            return bugSender.PostBug(version, bugType, bugText, bugID, baseUrl, proxyUrl, userName, password, projectName, category, assignTo, attachedFile, customFields, ref response, exceptData);
        }

        /// <summary>
        /// End markers for an attribute value inside a tag: a space, "&gt;" or "/&gt;"; quoted
        /// values are skipped whole by GetTagValue, so spaces inside quotes don't end them.
        /// </summary>
        private static readonly string[] htmlDelimiters = new string[]
        {
            " ",
            ">",
            "/>"
        };

        /// <summary>
        /// The boundary is 27 hyphens followed by three random numbers in 0..65534, each written as
        /// four hex digits, for 39 characters such as 27 hyphens then "0a1f03c2ffe0".
        /// </summary>
        private static string GenerateMultipartBoundary()
        {
            return string.Format("{0}{1:x4}{2:x4}{3:x4}",
                new string('-', 27),
                rng.Next(0xFFFF),
                rng.Next(0xFFFF),
                rng.Next(0xFFFF));
        }

        /// <summary>
        /// Returns the body as a queue of byte arrays in send order; callers sum their lengths for
        /// ContentLength and then write them in the same order.
        /// </summary>
        private static Queue GenerateRequestBody(List<string> localFiles, List<string> remoteFiles, Dictionary<string, string> webFields, string boundary)
        {
            ASCIIEncoding ae = new ASCIIEncoding();
            UTF8Encoding enc = new UTF8Encoding();
            Queue requestData = new Queue();

            if (webFields != null)
            {
                foreach (string fieldName in webFields.Keys)
                {
                    // Header lines are ASCII-encoded, so non-ASCII characters in a field name
                    // become "?"; each part is a boundary line, a Content-Disposition header, a
                    // blank line, the value and a CRLF.
                    requestData.Enqueue(ae.GetBytes(string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\";\r\n\r\n", boundary, fieldName)));
                    requestData.Enqueue(enc.GetBytes(webFields[fieldName]));        // We use UTF-8 encoding to solve i18n problems
                    requestData.Enqueue(ae.GetBytes("\r\n"));
                }
            }

            // Files are sent only when there are at least as many remote names as local paths,
            // since each local file takes its filename from remoteFiles at the same index.
            if (localFiles != null && remoteFiles != null && localFiles.Count <= remoteFiles.Count)
            {
                for (int index = 0; index < localFiles.Count; index++)
                {
                    if (localFiles[index] != "" && File.Exists(localFiles[index]))
                    {
                        // The part name uses the list index, so a skipped missing file leaves a
                        // gap in the numbering, for example el_upload_file_0 then
                        // el_upload_file_2.
                        requestData.Enqueue(ae.GetBytes(string.Format("--{0}\r\nContent-Disposition: form-data; name=\"el_upload_file_{1}\"; filename=\"", boundary, index)));
                        requestData.Enqueue(enc.GetBytes(Path.GetFileName(remoteFiles[index])));        // We use UTF-8 encoding to solve i18n problems
                        requestData.Enqueue(ae.GetBytes("\";\r\nContent-Type: application/octet-stream\r\n\r\n"));
                        // The whole file is read into memory here.
                        requestData.Enqueue(File.ReadAllBytes(localFiles[index]));
                        requestData.Enqueue(ae.GetBytes("\r\n"));
                    }
                }
            }

            // The closing delimiter "--boundary--" is always added, so the body is never empty,
            // even with no fields or files.
            requestData.Enqueue(ae.GetBytes(string.Format("--{0}--\r\n", boundary)));

            return requestData;
        }

        // Random generator
        private static readonly Random rng = new Random();

        /// <summary>
        /// Splits at the first match: value gets the text before the word and url keeps the text
        /// after it. When the word is missing, value is null and url is left unchanged.
        /// </summary>
        private static void SearchWord(string word, ref string url, ref string value)
        {
            value = null;
            int index = url.IndexOf(word);
            if (index != -1)
            {
                value = url.Substring(0, index);
                url = url.Substring(index + word.Length);
            }
        }

        private static int SearchPort(ref string url)
        {
            string portText = "";

            if (url != null)
            {
                // Because the pattern has a capturing group, Split keeps the matched ":digits" as
                // its own element: "h.example:8080" gives "h.example", ":8080" and "", so the port
                // text is "8080" with the colon removed.
                string[] parts = Regex.Split(url, @"(:\d+$)");
                if (parts.Length > 1)
                {
                    url = parts[0];
                    portText = parts[1].Substring(1);
                }
            }

            if (portText.Trim() == "")
                return 0;
            else
            {
                try
                {
                    // A port too large for an int makes Parse throw, and the catch returns 0, the
                    // same as no port.
                    return Int32.Parse(portText);
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// True when any end marker starts exactly at the position; a marker that would run past
        /// the end of the string is skipped.
        /// </summary>
        private static bool IsEnd(string s, int position, string[] tagsEnd)
        {
            for (int i = 0; i < tagsEnd.Length; i++)
            {
                if (position + tagsEnd[i].Length <= s.Length)
                {
                    string tag1 = s.Substring(position, tagsEnd[i].Length);
                    if (tagsEnd[i] == tag1)
                        return true;
                }
            }
            return false;
        }

        private static string ConvertSpecialHtmlChars(string html)
        {
            // Turns HTML entities into characters, for example "&amp;" into "&".
            return HttpUtility.HtmlDecode(html);
        }

        /// <summary>
        /// Lowercases the tag text and reports whether "selected" appears outside single- or
        /// double-quoted text; the loop bound keeps each 8-character comparison inside the string.
        /// </summary>
        private static bool FindSelected(string tagIn)
        {
            tagIn = tagIn.ToLower();
            bool inString1 = false;
            bool inString2 = false;
            for (int i = 0; i + 7 < tagIn.Length; i++)
            {
                if (!inString2 && tagIn[i] == '\"')
                    inString1 = !inString1;

                if (!inString1 && tagIn[i] == '\'')
                    inString2 = !inString2;

                if (!inString1 && !inString2 && tagIn.Substring(i, 8) == "selected")
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Searches case-insensitively from index for tagStart and returns the text after it, up to
        /// but not including the first end marker, or "" when tagStart is missing (index is then
        /// left unchanged). On return, index points at the end marker, so calling again in a loop
        /// walks through successive matches.
        /// </summary>
        internal static string GetTagValue(string data, string tagStart, string[] tagsEnd, ref int index)
        {
            string text = "";
            bool inTag = true;
            int index1 = data.IndexOf(tagStart, index, StringComparison.CurrentCultureIgnoreCase);
            if (index1 == -1)
                return text;

            index = index1 + tagStart.Length;
            index1 = index;

            // Inside a tag, a quoted run is jumped over in one step, so end markers inside quotes
            // do not stop the scan; an unclosed quote runs to the end of the data. After ">" the
            // scan is in element content until the next "<".
            while (index < data.Length && !IsEnd(data, index, tagsEnd))
            {
                if (inTag)
                {
                    switch (data[index])
                    {
                        case '\"':
                            if (index < data.Length)
                            {
                                int closingQuote = data.IndexOf('\"', index + 1);
                                index = (closingQuote == -1) ? data.Length - 1 : (closingQuote);
                            }
                            break;
                        case '\'':
                            if (index < data.Length)
                            {
                                int closingQuote = data.IndexOf('\'', index + 1);
                                index = (closingQuote == -1) ? data.Length - 1 : (closingQuote);
                            }
                            break;
                        case '>':
                            inTag = false;
                            break;
                    }
                }
                else if (data[index] == '<')
                    inTag = true;
                index++;
            }
            text = data.Substring(index1, index - index1);

            // Collapses spaces around "=" so that text like name = 'x' turns into name='x', which
            // the "name=" and "value=" searches can match.
            text = Regex.Replace(text, @"\s*=\s*", "=");

            return ConvertSpecialHtmlChars(text);
        }

        /// <summary>
        /// Removes one leading and one trailing quote, each checked on its own, so a mixed pair is
        /// also removed: 'abc" becomes abc, while an unquoted string is returned whole.
        /// </summary>
        internal static string PurgeQuotes(string s)
        {
            int startIndex = s.StartsWith("\'") || s.StartsWith("\"") ? 1 : 0;
            int length = s.Length - (startIndex != 0 ? 1 : 0) - (s.EndsWith("\'") || s.EndsWith("\"") ? 1 : 0);
            return s.Substring(startIndex, length);
        }

        /// <summary>
        /// Walks through the input tags in order and returns the first value whose name equals
        /// fieldName; a matching input with an empty value is passed over and the search continues.
        /// </summary>
        internal static bool GetFieldValue(string html, string fieldName, ref string value)
        {
            value = "";
            int index = 0;
            while (true)
            {
                string tagAll = GetTagValue(html, "<input ", new string[] { ">", "/>" }, ref index);
                if (!(tagAll != ""))
                    break;
                int index1 = 0;
                string tag = PurgeQuotes(GetTagValue(tagAll, "name=", htmlDelimiters, ref index1));
                // The value search starts where the name search ended, so a value attribute is
                // found only when it comes after the name attribute.
                string s = PurgeQuotes(GetTagValue(tagAll, "value=", htmlDelimiters, ref index1));
                if (tag == fieldName && s != "")
                {
                    value = s;
                    return true;
                }
            }

            return false;
        }

        internal static bool GetTextAreaValue(string html, string fieldName, ref string value)
        {
            value = "";
            int index = 0;
            while (true)
            {
                // The text collected for a textarea runs to "</textarea>", so it holds the
                // attributes, then ">", then the content.
                string tagAll = GetTagValue(html, "<textarea ", new string[] { "</textarea>", "/>" }, ref index);
                if (!(tagAll != ""))
                    break;
                int index1 = 0;
                string tag = PurgeQuotes(GetTagValue(tagAll, "name=", htmlDelimiters, ref index1));
                if (tag == fieldName)
                {
                    index1 = tagAll.IndexOf('>');
                    if (index1 > 0)
                    {
                        // The content is everything after the first ">", with leading and trailing
                        // whitespace trimmed.
                        value = tagAll.Substring(index1 + 1).Trim();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true as soon as a select with the given name is found, even when none of its
        /// options is marked selected and value stays "".
        /// </summary>
        internal static bool GetListDefault(string html, string listName, ref string value)
        {
            value = "";
            int index = 0;
            while (true)
            {
                string tagAll = GetTagValue(html, "<select ", new string[] { "/>", "</select>" }, ref index);
                if (!(tagAll != ""))
                    break;
                int index1 = 0;
                string tag = PurgeQuotes(GetTagValue(tagAll, "name=", htmlDelimiters, ref index1));
                if (tag == listName)
                {
                    // Skips past the name attribute's value and the character after it, so the
                    // option scan starts after the name.
                    tagAll = tagAll.Substring(index1 + 1);
                    value = GetOptionsDefault(tagAll);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same walk as GetListDefault, but the option is picked by its displayed text instead of
        /// by the selected marker.
        /// </summary>
        internal static bool GetListValue(string html, string listName, string fieldTitle, ref string value)
        {
            value = "";
            int index = 0;
            while (true)
            {
                string tagAll = GetTagValue(html, "<select ", new string[] { "/>", "</select>" }, ref index);
                if (!(tagAll != ""))
                    break;
                int index1 = 0;
                string tag = PurgeQuotes(GetTagValue(tagAll, "name=", htmlDelimiters, ref index1));
                if (tag == listName)
                {
                    tagAll = tagAll.Substring(index1 + 1);
                    value = GetOptionsValue(tagAll, fieldTitle);
                    return true;
                }
            }
            return false;
        }

        internal static string GetOptionsDefault(string html)
        {
            int index = 0;
            while (true)
            {
                // With "</option>" as the only end marker, the text includes the option's display
                // text, so FindSelected checks that text as well as the attributes.
                string tagAll = GetTagValue(html, "<option ", new string[] { "</option>" }, ref index);
                if (!(tagAll != ""))
                    break;

                if (FindSelected(tagAll))
                {
                    int index1 = 0;
                    return PurgeQuotes(GetTagValue(tagAll, "value=", htmlDelimiters, ref index1));
                }
            }
            return "";
        }

        internal static string GetOptionsValue(string html, string fieldTitle)
        {
            int index = 0;
            while (true)
            {
                string optionTag = GetTagValue(html, "<option ", new string[] { "/>", "</option>" }, ref index);
                if (!(optionTag != ""))
                    break;
                int index1 = 0;
                string optionValue = PurgeQuotes(GetTagValue(optionTag, "value=", htmlDelimiters, ref index1));
                // Text ending in ">" means the option has no display text, as in <option
                // value="x"></option>, so it cannot match fieldTitle.
                if (!optionTag.EndsWith(">"))
                {
                    string data = optionTag.Substring(optionTag.IndexOf('>') + 1);
                    // Removes each "&" together with the non-whitespace run after it, then trims:
                    // "R&D team" becomes "R team", and only then is it compared exactly with
                    // fieldTitle.
                    data = Regex.Replace(data, @"&\S*", "").Trim();
                    if (data == fieldTitle)
                        return optionValue;
                }
            }
            return "";
        }

        /// <summary>
        /// Splits "dir/sub/page.php?id=3" into path "dir/sub/" (with the trailing slash), page
        /// "page.php" and parameters "?id=3" (with the question mark); with no "/" the path stays
        /// "".
        /// </summary>
        internal static void ElaborateWebPage(string webPage, ref string path, ref string page, ref string parameters)
        {
            path = "";
            page = webPage;
            parameters = "";

            int parametersIndex = page.IndexOf('?');
            if (parametersIndex != -1)
            {
                parameters = page.Substring(parametersIndex);
                page = page.Substring(0, parametersIndex);
            }

            int pageIndex = page.LastIndexOf('/');
            if (pageIndex != -1)
            {
                path = page.Substring(0, pageIndex + 1);
                page = page.Substring(pageIndex + 1);
            }
        }

        internal static string UrlEncode(string data)
        {
            // Form-style encoding, so a space becomes "+" and reserved characters become %XX
            // escapes.
            return HttpUtility.UrlEncode(data);
        }

        internal static void PurgeHtmlCode(ref string html)
        {
            // Each control character, including tab, CR and LF, is replaced by one space, so the
            // length and all character positions stay the same.
            html = Regex.Replace(html, @"[\x00-\x1f]", " "); // No 0x20
        }

        internal static void SendToDebug(string s, string title)
        {
            // Writes the text to title.html in the temp folder, overwriting any file already
            // there.
            File.WriteAllText(Path.Combine(Path.GetTempPath(), title + ".html"), s);
        }

        /// <summary>
        /// Both inputs are lowercased, so the matching ignores case and the returned text is
        /// lowercase.
        /// </summary>
        internal static string ParserHtml(string html, string tag, int num)
        {
            tag = tag.ToLower();
            html = html.ToLower();

            int indx = 0;
            int pos = 0;

            // Moves to just after the num-th non-overlapping occurrence of tag; with num at or
            // below zero the loop does not run and the scan starts at the beginning of the text.
            while (indx < num && pos != -1)
            {
                indx++;
                pos = html.IndexOf(tag, pos);

                if (pos == -1)
                    break;

                pos += tag.Length;
            }

            // Returns the text after the match up to the first space, quote, "<", ">", "\" or "&",
            // or "" when there are fewer than num matches; for example "href=" in "<a
            // href=x.php&y>" gives "x.php".
            if (pos > -1)
            {
                html = html.Substring(pos);
                int i = html.IndexOfAny(new char[] { ' ', '\"', '\'', '<', '>', '\\', '&' });

                if (i != -1)
                    return html.Substring(0, i);
                else
                    return html;
            }
            else
                return "";
        }
    }
}
