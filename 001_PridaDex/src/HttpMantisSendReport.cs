/*
 * Files a bug report in a Mantis-style web tracker through its PHP pages over one connection. It
 * logs in, selects the project by name, searches for a matching issue, then either reports a new
 * issue or updates the one it found. Each request is checked against the expected reply page and a
 * marker in the HTML before the next request is built, and each failing check maps to a
 * SendResult. Issues whose status marks them closed are left untouched.
 */
namespace PridaDex {

public class HttpMantisSendReport<T> : HttpSendReport<T> where T : HttpConnectionBase {

public HttpMantisSendReport() {
}

public HttpMantisSendReport(object connectionData) : base(connectionData) {
}

/// <summary>
/// Failures give InvalidLogin at login, InvalidSelection at project selection and InvalidSearch at
/// search, while the report and update paths give InvalidInsert and InvalidModify. An exception
/// after CreateConnection becomes UnknownError, but one thrown by CreateConnection itself
/// propagates.
/// </summary>
public override SendResult PostBug(string version, string bugType, string bugText, string bugID, string baseUrl, string proxyUrl, string userName, string password, string projectName, string category, string assignTo, string attachedFile, System.Collections.Generic.Dictionary<string, string> customFields, ref HttpResponse response, ExceptionData exceptData) {
// Replaced with an empty dictionary so the ContainsKey checks and AddCustomFields never see null.
if (customFields == null) {
customFields = new System.Collections.Generic.Dictionary<string, string>();
}
base.PostBug(version, bugType, bugText, bugID, baseUrl, proxyUrl, userName, password, projectName, category, assignTo, attachedFile, customFields, ref response, exceptData);
bool sent, bugClosed;
string sBugID;
string statusID = null;
SendResult sendResult;
HttpConnectionBase connection = CreateConnection(baseUrl, proxyUrl, exceptData);
try {
try {
connection.SetSendState(SendState.Login, 0);
connection.SetRequest("login.php", RequestMethod.Post);
connection.AddField("return", "login_select_proj_page.php");
connection.AddField("username", userName);
connection.AddField("password", password);
sent = connection.SendRequest(ref response, false);
if (sent && connection.IsSuccessfulSend("login_select_proj_page.php", "name=\"project_id\"", "")) {
connection.SetSendState(SendState.SelectProject, 0);
connection.SetRequest("set_project.php", RequestMethod.Post);
connection.AddFieldByListTitle("project_id", projectName);
sent = connection.SendRequest(ref response, false);
if (sent) {
// Selection is accepted when the project name appears before </option>, whether it follows > or a
// space.
if (connection.IsSuccessfulSend("my_view_page.php", ">" + projectName + "</option>", "") || connection.IsSuccessfulSend("my_view_page.php", " " + projectName + "</option>", "")) {
connection.SetSendState(SendState.Searching, 0);
connection.SetRequest("view_all_set.php?f=3", RequestMethod.Post);
connection.AddField("type", "1");
connection.AddField("page_number", "1");
connection.AddField("view_type", "simple");
connection.AddSearchText("search", version, bugType, bugID);
sent = connection.SendRequest(ref response, false);
if (sent) {
if (connection.IsSuccessfulSend("view_all_bug_page.php", "name=\"reset_query_button\"", "") || connection.IsSuccessfulSend("view_all_bug_page.php", "name=\"source_query_id\"", "")) {
// When both edit-link checks pass, a new issue is reported; otherwise the issue ID is parsed from
// the list.
if (connection.IsSuccessfulSend("", "", "bug_update_page.php?bug_id=") && connection.IsSuccessfulSend("", "", "bug_update_advanced_page.php?bug_id=")) {
connection.SetRequest("bug_report_advanced_page.php", RequestMethod.Get);
sent = connection.SendRequest(ref response, false);
if (sent && connection.IsSuccessfulSend("bug_report_advanced_page.php", "name=\"file\" type=\"file\"", "")) {
connection.SetRequest("bug_report.php", RequestMethod.BinaryPost);
connection.AddFieldValue("bug_report_token");
connection.AddFieldValue("m_id");
connection.AddFieldValue("project_id");
connection.AddFieldByListTitle("handler_id", assignTo);
connection.AddFieldByListTitle("category", category);
// reproducibility and view_state are fixed to 10, while severity and priority use
// AddFieldByDefaultList.
connection.AddField("reproducibility", "10");
connection.AddFieldByDefaultList("severity");
connection.AddFieldByDefaultList("priority");
connection.AddFieldValue("platform");
// OS, OS build and steps to reproduce are sent only when their EL_ keys exist in customFields.
if (customFields.ContainsKey("EL_OSType")) {
connection.AddField("os", customFields["EL_OSType"]);
}
if (customFields.ContainsKey("EL_OSBuild")) {
connection.AddField("os_build", customFields["EL_OSBuild"]);
}
connection.AddField("build", version);
connection.AddBugSummary("summary", version, bugType, bugID);
connection.AddField("description", bugText);
if (customFields.ContainsKey("EL_ReproduceText")) {
connection.AddField("steps_to_reproduce", customFields["EL_ReproduceText"]);
}
connection.AddField("additional_info", "");
connection.AddField("view_state", "10");
connection.AddFieldValue("report_stay");
connection.AddCustomFields(customFields);
// The file is added whenever attachedFile is not null.
if (attachedFile != null) {
connection.Files.Add("file", attachedFile);
}
sent = connection.SendRequest(ref response, true);
// A new report counts as OK only when the reply on bug_report.php links to view.php?id=.
if (sent && connection.IsSuccessfulSend("bug_report.php", "href=\"view.php?id=", "")) {
sendResult = SendResult.OK;
} else {
sendResult = SendResult.InvalidInsert;
}
} else {
sendResult = SendResult.InvalidInsert;
}
} else {
connection.SetSendState(SendState.Modifying, 0);
WebTools.ParserHtml(response.Html, "<td class=\"center\"><u><a title=\"open\">", 1);
sBugID = WebTools.ParserHtml(response.Html, "bug_update_page.php?bug_id=", 1);
// If the simple update link yields no ID, the advanced update link is tried.
if (sBugID == "") {
sBugID = WebTools.ParserHtml(response.Html, "bug_update_advanced_page.php?bug_id=", 1);
}
connection.SetRequest("bug_update_page.php", RequestMethod.Get);
connection.AddField("bug_id", sBugID);
sent = connection.SendRequest(ref response, false);
if (sent) {
// The update form is accepted on either the simple or the advanced update page, as long as the
// page has a severity field.
if (connection.IsSuccessfulSend("bug_update_page.php", "name=\"severity\"", "") || connection.IsSuccessfulSend("bug_update_advanced_page.php", "name=\"severity\"", "")) {
connection.SetRequest("bug_update.php", RequestMethod.Post);
// When GetBugCountField("summary") returns false, no update is sent and the result is OK.
if (connection.GetBugCountField("summary")) {
WebTools.GetListDefault(response.Html, "status", ref statusID);
// The status list's selected value is read into statusID; values 80 and 90 are treated as a
// closed bug and no update is sent.
bugClosed = statusID == "80" || statusID == "90";
if (bugClosed) {
sendResult = SendResult.BugClosed;
} else {
connection.AddFieldValue("bug_update_token");
connection.AddField("bug_id", sBugID);
connection.AddFieldValue("update_mode");
connection.AddFieldByDefaultList("category");
connection.AddFieldByDefaultList("severity");
connection.AddFieldByDefaultList("reproducibility");
connection.AddFieldByDefaultList("reporter_id");
connection.AddFieldByDefaultList("view_state");
connection.AddFieldByDefaultList("handler_id");
connection.AddFieldByDefaultList("priority");
connection.AddFieldByDefaultList("resolution");
connection.AddFieldByTextArea("description");
connection.AddFieldByTextArea("additional_information");
connection.AddFieldByTextArea("bugnote_text");
// Only bug_id, build and the custom fields take values from the arguments here. The other fields
// are filled by AddFieldValue, AddFieldByDefaultList and AddFieldByTextArea, and bugText is not
// sent.
connection.AddField("build", version);
connection.AddCustomFields(customFields);
sent = connection.SendRequest(ref response, true);
// && binds tighter than ||, so a reply on view.php with a bug link counts as OK even when sent is
// false.
if (sent && connection.IsSuccessfulSend("bug_update.php", "href=\"view.php?id=", "") || connection.IsSuccessfulSend("view.php", "href=\"view.php?id=", "")) {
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
} else {
sendResult = SendResult.InvalidModify;
}
}
} else {
sendResult = SendResult.InvalidSearch;
}
} else {
sendResult = SendResult.InvalidSearch;
}
} else {
sendResult = SendResult.InvalidSelection;
}
} else {
sendResult = SendResult.InvalidSelection;
}
} else {
sendResult = SendResult.InvalidLogin;
}
} catch {
sendResult = SendResult.UnknownError;
}
// Any non-OK result calls OpenResponseHtmlPage before the finally block disposes the connection.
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
