/*
 * Files a bug report in a FogBugz-style web tracker by driving its HTML pages in order over one
 * connection. It logs in, searches for a case that matches the version, bug type and bug ID, then
 * either submits a new case or edits the one it found. Each step sets the connection's request and
 * fields, sends them, and checks the reply before the next step is built, so every step depends on
 * the page the previous one returned. Each failure point maps to its own SendResult, and the
 * connection is disposed on every path once CreateConnection has returned.
 */
namespace PridaDex {

public class HttpFogBugzSendReport<T> : HttpSendReport<T> where T : HttpConnectionBase {

public HttpFogBugzSendReport() {
}

public HttpFogBugzSendReport(object connectionData) : base(connectionData) {
}

/// <summary>
/// A failed check stops the chain at that step: login gives InvalidLogin, search gives
/// InvalidSearch and the new-case path gives InvalidInsert. An exception inside the inner try gives
/// UnknownError. CreateConnection runs before the try, so an exception it throws is not turned into
/// a result.
/// </summary>
public override SendResult PostBug(string version, string bugType, string bugText, string bugID, string baseUrl, string proxyUrl, string userName, string password, string projectName, string category, string assignTo, string attachedFile, System.Collections.Generic.Dictionary<string, string> customFields, ref HttpResponse response, ExceptionData exceptData) {
// Replaced with an empty dictionary so the base call, the ContainsKey check and AddCustomFields
// never receive null.
if (customFields == null) {
customFields = new System.Collections.Generic.Dictionary<string, string>();
}
base.PostBug(version, bugType, bugText, bugID, baseUrl, proxyUrl, userName, password, projectName, category, assignTo, attachedFile, customFields, ref response, exceptData);
bool sent, bugClosed;
string sBugID, sToken;
SendResult sendResult;
HttpConnectionBase connection = CreateConnection(baseUrl, proxyUrl, exceptData);
try {
try {
connection.SetSendState(SendState.Login, 0);
connection.SetRequest("default.asp", RequestMethod.Post);
connection.AddField("pre", "preLogon");
connection.AddField("sPerson", userName);
connection.AddField("sPassword", password);
connection.AddField("fRememberPassword", "0");
// The trial ID is added only when the key is present and its value is non-empty.
if (customFields.ContainsKey("FogBugzTrialID") && customFields["FogBugzTrialID"] != "") {
connection.AddField("ID", customFields["FogBugzTrialID"]);
}
sent = connection.SendRequest(ref response, false);
if (sent && connection.IsSuccessfulSend("default.asp", "", "incorrect password or username")) {
connection.SetSendState(SendState.Searching, 0);
connection.SetRequest("default.asp", RequestMethod.Get);
connection.AddField("pre", "preSearch");
connection.AddField("pg", "pgList");
connection.AddField("pgBack", "pgSearch");
connection.AddField("search", "1");
connection.AddField("bAlsoSearchClosedBugs", "ON");
connection.AddSearchText("searchFor", version, bugType, bugID);
sent = connection.SendRequest(ref response, false);
if (sent && connection.IsSuccessfulSend("default.asp", "searchFor=", "")) {
// Both checks look for edit-link texts in the search reply. When both pass, a new case is created;
// otherwise the ixBug value parsed from the reply is edited.
if (connection.IsSuccessfulSend("", "", "default.asp?pg=pgeditbug") && connection.IsSuccessfulSend("", "", "default.asp?pgx=EV&amp;ixBug=")) {
connection.SetSendState(SendState.SelectProject, 0);
connection.SetRequest("default.asp", RequestMethod.Get);
connection.AddField("command", "new");
connection.AddField("pg", "pgEditBug");
sent = connection.SendRequest(ref response, false);
if (sent && response.ReplyPage == "default.asp") {
int tokenIndex = 0;
// The action token is read from the new-case page using sActionToken= as the start marker and a
// double quote as the end marker. When it is empty, the submit URL is built without a token.
sToken = WebTools.GetTagValue(response.Html, "sActionToken=", new string[]{"\""}, ref tokenIndex);
if (sToken != "") {
connection.SetRequest("default.asp?pre=preSubmitBug&sActionToken=" + sToken, RequestMethod.BinaryPost);
} else {
connection.SetRequest("default.asp?pre=preSubmitBug", RequestMethod.BinaryPost);
}
connection.AddFieldValue("command");
connection.AddFieldValue("dtTimeStamp");
connection.AddFieldValue("ixBug");
connection.AddFieldValue("ixBugEventLatest");
connection.AddFieldValue("ixPersonLastOwner");
connection.AddFieldValue("ixDiscussTopic");
connection.AddFieldValue("ixScreenshot");
connection.AddFieldValue("sOriginalTitle");
connection.AddBugSummary("sTitle", version, bugType, bugID);
connection.AddField("sEvent", connection.AddOptionalField(customFields, bugText, "EL_ReproduceText"));
connection.AddFieldByListTitle("ixProject", projectName);
// The area is chosen by the title projectName + ": " + category, so project Web with category
// Crash selects the entry titled Web: Crash.
connection.AddFieldByListTitle("ixArea", (projectName + ": " + category));
// An empty assignTo uses AddFieldByDefaultList for the assignee instead of matching a list title.
if (assignTo == ("")) {
connection.AddFieldByDefaultList("ixPersonAssignedTo");
} else {
connection.AddFieldByListTitle("ixPersonAssignedTo", assignTo);
}
connection.AddFieldByDefaultList("ixCategory");
connection.AddFieldByDefaultList("ixFixFor");
connection.AddField("ixPriority", "1");
connection.AddFieldValue("sDueDate");
connection.AddFieldValue("sDueTime");
connection.AddField("hrsCurrEstNew", "");
connection.AddFieldValue("hrsElapsedNew");
connection.AddFieldValue("omitAtt");
connection.AddFieldValue("fIEFileBrowse");
connection.AddField("sVersion", version);
connection.AddFieldValue("sComputer");
connection.AddFieldValue("dblTimeStamp");
connection.AddCustomFields(customFields);
// nFileCount is set to 1 with the file under File1 when attachedFile differs from string.Empty,
// and to 0 with no file otherwise.
if (attachedFile != (string.Empty)) {
connection.Fields.Add("nFileCount", "1");
connection.Files.Add("File1", attachedFile);
} else {
connection.Fields.Add("nFileCount", "0");
}
// The final submit passes true to SendRequest, unlike the earlier steps. It counts as OK only when
// the reply is on default.asp and contains command=resolve.
sent = connection.SendRequest(ref response, true);
if (sent && connection.IsSuccessfulSend("default.asp", "command=resolve", "")) {
sendResult = SendResult.OK;
} else {
sendResult = SendResult.InvalidInsert;
}
} else {
sendResult = SendResult.InvalidInsert;
}
} else {
// Edit path: the bug ID is parsed from the search reply after ixBug=, and the edit page for that
// case is requested.
connection.SetSendState(SendState.Modifying, 0);
WebTools.ParserHtml(response.Html, "<td style=\"white-space: nowrap\">", 5);
sBugID = WebTools.ParserHtml(response.Html, "ixBug=", 1);
connection.SetRequest("default.asp", RequestMethod.Get);
connection.AddField("pg", "pgEditBug");
connection.AddField("command", "edit");
connection.AddField("ixBug", sBugID);
sent = connection.SendRequest(ref response, false);
if (sent && connection.IsSuccessfulSend("default.asp", "name=\"OK\"", "")) {
int tokenIndex = 0;
sToken = WebTools.GetTagValue(response.Html, "sActionToken=", new string[]{"\""}, ref tokenIndex);
if (sToken != "") {
connection.SetRequest("default.asp?pre=preSubmitBug&sActionToken=" + sToken, RequestMethod.BinaryPost);
} else {
connection.SetRequest("default.asp?pre=preSubmitBug", RequestMethod.BinaryPost);
}
// When GetBugCountField("sTitle") returns false, nothing is submitted and the result is OK.
if (connection.GetBugCountField("sTitle")) {
// A link to the release-notes page marks the case as closed. Both sides are lowercased so the
// match ignores case, and a closed case yields BugClosed without any submit.
bugClosed = (response.Html.ToLower().IndexOf("default.asp?pg=pgEditReleaseNotes".ToLower()) != -1);
if (bugClosed) {
sendResult = SendResult.BugClosed;
} else {
connection.AddFieldValue("command");
connection.AddFieldValue("dtTimeStamp");
connection.AddField("ixBug", sBugID);
connection.AddFieldValue("ixBugEventLatest");
connection.AddFieldValue("ixPersonLastOwner");
connection.AddFieldValue("ixDiscussTopic");
connection.AddFieldValue("ixScreenshot");
connection.AddFieldValue("sOriginalTitle");
connection.AddFieldValue("sEvent");
connection.AddFieldByDefaultList("ixProject");
connection.AddFieldByDefaultList("ixArea");
connection.AddFieldByDefaultList("ixPersonAssignedTo");
connection.AddFieldByDefaultList("ixCategory");
connection.AddFieldByDefaultList("ixFixFor");
connection.AddFieldByDefaultList("ixPriority");
connection.AddFieldValue("sDueDate");
connection.AddFieldValue("sDueTime");
connection.AddFieldValue("hrsCurrEstNew");
connection.AddFieldValue("hrsElapsedNew");
connection.AddFieldValue("dblTimeStamp");
connection.AddFieldValue("fIEFileBrowse");
connection.AddFieldValue("hrsCurrEstNew");
connection.AddFieldValue("idSubscriptionState");
connection.AddFieldValue("ixDiscussTopic");
connection.AddFieldValue("ixPersonLastOwner");
connection.AddFieldValue("nFileCount");
connection.AddFieldValue("omitAtt");
connection.AddFieldValue("sComputer");
connection.AddFieldByTextArea("sEvent");
connection.AddFieldValue("sOriginalTitle");
// Only ixBug, sVersion and the custom fields take values from the arguments on this path; bugText
// is not sent when editing.
connection.AddField("sVersion", version);
connection.AddCustomFields(customFields);
sent = connection.SendRequest(ref response, true);
if (sent && connection.IsSuccessfulSend("default.asp", "command=resolve", "")) {
sendResult = SendResult.OK;
} else {
sendResult = SendResult.InvalidModify;
}
}
} else {
sendResult = SendResult.OK;
}
} else {
sendResult = SendResult.InvalidModify;
}
}
} else {
sendResult = SendResult.InvalidSearch;
}
} else {
sendResult = SendResult.InvalidLogin;
}
} catch {
sendResult = SendResult.UnknownError;
}
// Every non-OK result, UnknownError included, calls OpenResponseHtmlPage before the finally block
// disposes the connection.
if (sendResult != SendResult.OK) {
    connection.OpenResponseHtmlPage();
}
} finally {
    if (connection != null) {{
         connection.Dispose();
    }}
}
return sendResult;
}

}

}
