/*
 * Holds the outcome of one HTTP exchange, plus the proxy settings used to reach a server.
 */
namespace PridaDex {

public struct HttpResponse {
public int ErrorCode;
public string ErrorMessage;
public string Header;
public string Html;
public string ReplyPage;
public int StatusCode;
public string StatusText;
public void Assign(HttpResponse source) {
StatusCode = source.StatusCode;
StatusText = source.StatusText;
Header = source.Header;
Html = source.Html;
ReplyPage = source.ReplyPage;
ErrorCode = source.ErrorCode;
ErrorMessage = source.ErrorMessage;
}
/// <summary>
/// Resets the strings to empty rather than null, and the codes to 0.
/// </summary>
public void Clear() {
StatusCode = 0;
StatusText = "";
Header = "";
Html = "";
ReplyPage = "";
ErrorCode = 0;
ErrorMessage = "";
}
}

public struct ProxyRecord {
public string Password;
public int Port;
public string Server;
public string UserName;
/// <summary>
/// Returns false with a message for a null or blank server or a negative port. Port 0 passes, and
/// error is null on success.
/// </summary>
public bool IsValid(ref string error) {
error = null;
if (Server == null || Server.Trim().Length == 0) {
error = "Invalid proxy server";
return false;
}
if (Port < 0) {
error = "Invalid proxy port";
return false;
}
return true;
}
/// <summary>
/// Returns null when Server is null. Credentials are attached only when both UserName and Password
/// are non-null.
/// </summary>
public System.Net.WebProxy GetWebProxy() {
if (Server == null) {
return null;
}
System.Net.WebProxy proxy = new System.Net.WebProxy(Server, Port);
if (UserName != null && Password != null) {
proxy.Credentials = new System.Net.NetworkCredential(UserName, Password);
}
return proxy;
}
}

}
