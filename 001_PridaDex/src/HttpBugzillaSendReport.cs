/*
 * Files a crash report as a bug through a bug tracker's web forms, or updates the existing bug
 * whose text matches the report's bugID. PostBug drives one connection through a fixed chain of
 * requests: log in, search the product's bugs for bugID, then either post a new bug and attach a
 * file, or open the found bug and resubmit its edit form. Several steps read values from
 * response.Html as left by the request before, so the requests must stay in this order. Any failed
 * step stops the chain with its own SendResult value.
 */
using System;
using System.Collections.Generic;

namespace PridaDex
{
    /// <summary>
    /// T selects the connection class that the inherited CreateConnection builds, and the base
    /// PostBug supplies the argument checks.
    /// </summary>
    public class HttpBugzillaSendReport<T> : HttpSendReport<T> where T : HttpConnectionBase
    {
        public HttpBugzillaSendReport()
        {
        }

        /// <summary>
        /// connectionData is handed to Customize on every connection this sender creates.
        /// </summary>
        public HttpBugzillaSendReport(object connectionData)
            : base(connectionData)
        {
        }

        public override SendResult PostBug(string version, string bugType, string bugText, string bugID, string baseUrl,
            string proxyUrl, string userName, string password, string projectName, string category, string assignTo,
            string attachedFile, Dictionary<string, string> customFields, ref HttpResponse response, ExceptionData exceptData)
        {
            // Replaced with an empty dictionary because the base checks do not cover it, and
            // AddOptionalField and AddCustomFields below both receive it.
            if (customFields == null)
                customFields = new Dictionary<string, string>();

            // Called only for its null checks. It throws ArgumentNullException for a null version,
            // bugType, bugText, bugID, baseUrl, userName, password, projectName, category or
            // assignTo, and its OK result is discarded; proxyUrl and attachedFile are not checked.
            base.PostBug(version, bugType, bugText, bugID, baseUrl, proxyUrl, userName, password, projectName, category,
                         assignTo, attachedFile, customFields, ref response, exceptData);

            SendResult result;

            // The connection is disposed when the chain ends, after the failure page below has
            // been opened.
            using (HttpConnectionBase connection = CreateConnection(baseUrl, proxyUrl, exceptData))
            {
                try
                {
                    // The login posts the project and credentials to enter_bug.cgi. It counts as
                    // done only when the send succeeds and IsSuccessfulSend accepts the response
                    // for enter_bug.cgi with the relogin.cgi marker; otherwise the result is
                    // InvalidLogin.
                    connection.SetSendState(SendState.Login, 0);
                    connection.SetRequest("enter_bug.cgi", RequestMethod.Post);
                    connection.AddField("project", projectName);
                    connection.AddField("Bugzilla_login", userName);
                    connection.AddField("Bugzilla_password", password);

                    bool success = connection.SendRequest(ref response, false);
                    if (success && connection.IsSuccessfulSend("enter_bug.cgi", "relogin.cgi", ""))
                    {
                        // The search covers every bug status of the product, ordered by relevance,
                        // with bugID as the content text. A bug already filed for the same report
                        // can then be found, and the results page must link query.cgi or the
                        // result is InvalidSearch.
                        connection.SetSendState(SendState.Searching, 0);
                        connection.SetRequest("buglist.cgi", RequestMethod.Get);
                        connection.AddField("query_format", "specific");
                        connection.AddField("order", "relevance desc");
                        connection.AddField("bug_status", "__all__");
                        connection.AddField("product", projectName);
                        connection.AddSearchText("content", "", "", bugID);
                        
                        success = connection.SendRequest(ref response, false);
                        if (success && connection.IsSuccessfulSend("buglist.cgi", "href=\"query.cgi?", ""))
                        {
                            // This chooses between the two phases. When this check on the search
                            // page passes, a new bug is filed; otherwise the id of a bug listed in
                            // the results is used to update that bug.
                            if (connection.IsSuccessfulSend("", "", "show_bug.cgi?id="))
                            {
                                /*** INSERT PHASE ***/
                                connection.SetSendState(SendState.SelectProject, 0);
                                // Fetching the entry form for the product gives the page whose
                                // options and defaults fill the post below. It must contain a form
                                // posting to post_bug.cgi, or the result is InvalidSelection.
                                connection.SetRequest("enter_bug.cgi", RequestMethod.Get);
                                connection.AddField("product", projectName);

                                success = connection.SendRequest(ref response, false);
                                if (success && connection.IsSuccessfulSend("enter_bug.cgi", "action=\"post_bug.cgi\"", ""))
                                {
                                    // The post is built from the form just fetched, in order:
                                    // product and version, component and the detail lists, then
                                    // assignment and text fields, the hidden form_name and status,
                                    // and the custom fields last.
                                    connection.SetRequest("post_bug.cgi", RequestMethod.Post);
                                    //Product
                                    connection.AddFieldValue("product");
                                    // version is sent as given only when the page offers an option
                                    // with exactly that value; for example, version 2.1 needs
                                    // <option value="2.1"> in the HTML. Otherwise the form's
                                    // default is used.
                                    if (response.Html.IndexOf("<option value=\"" + version + "\">") != -1)
                                        connection.AddField("version", version);
                                    else
                                        connection.AddFieldByDefaultList("version");
                                    //Component
                                    connection.AddFieldByDefaultList("component");
                                    // If no component default was found, the value from the page's
                                    // components[0] script entry is used, so the post still
                                    // carries a component.
                                    if (connection.Fields["component"] == "")
                                    {
                                        int cur = 0;
                                        connection.Fields["component"] = WebTools.GetTagValue(response.Html, "components[0] = \"", new string[] { "\"" }, ref cur);
                                    }
                                    //Details
                                    connection.AddFieldByDefaultList("rep_platform");
                                    connection.AddFieldByDefaultList("op_sys");
                                    connection.AddFieldByDefaultList("priority");
                                    connection.AddFieldByDefaultList("bug_severity");
                                    connection.AddFieldByDefaultList("target_milestone");
                                    //Assignment
                                    connection.AddFieldValue("bug_status");
                                    // assigned_to falls back to the login user when assignTo is
                                    // empty.
                                    if (!string.IsNullOrEmpty(assignTo))
                                        connection.AddField("assigned_to", assignTo);
                                    else
                                        connection.AddField("assigned_to", userName);
                                    connection.AddFieldValue("qa_contact");
                                    connection.AddFieldValue("cc");
                                    connection.AddFieldValue("estimated_time");
                                    connection.AddFieldValue("deadline");
                                    connection.AddFieldValue("bug_file_loc");
                                    connection.AddBugSummary("short_desc", version, bugType, bugID);
                                    // The comment body is whatever AddOptionalField returns for
                                    // bugText, customFields and the EL_ReproduceText key.
                                    connection.AddField("comment", connection.AddOptionalField(customFields, bugText, "EL_ReproduceText"));
                                    connection.AddFieldValue("keywords");
                                    connection.AddFieldValue("dependson");
                                    connection.AddFieldValue("blocked");

                                    //Hidden
                                    connection.AddField("form_name", "enter_bug");
                                    connection.AddFieldByDefaultList("bug_status");

                                    connection.AddCustomFields(customFields);

                                    success = connection.SendRequest(ref response, false);
                                    // The insert counts as done only when the response links
                                    // show_bug.cgi?id=. A failure here gives InvalidInsert, and no
                                    // attachment is tried.
                                    if (success && connection.IsSuccessfulSend("post_bug.cgi", "show_bug.cgi?id=", ""))
                                    {
                                        //ATTACHE FILE
                                        connection.SetRequest("attachment.cgi", RequestMethod.BinaryPost);
                                        // bugID is overwritten with the id parsed from the new
                                        // bug's page, so the attachment goes to the bug just
                                        // created rather than to the report's ID text.
                                        WebTools.GetFieldValue(response.Html, "id", ref bugID);
                                        connection.AddField("bugid", bugID);
                                        connection.AddField("action", "insert");
                                        connection.AddField("description", "FILE");
                                        // The attachment is declared as list-selected
                                        // application/octet-stream, with four flag fields set to X
                                        // and an empty comment.
                                        connection.AddField("contenttypemethod", "list");
                                        connection.AddField("contenttypeselection", "application/octet-stream");
                                        connection.AddField("contenttypeentry", "");
                                        connection.AddField("flag_type-1", "X");
                                        connection.AddField("flag_type-2", "X");
                                        connection.AddField("flag_type-3", "X");
                                        connection.AddField("flag_type-4", "X");
                                        connection.AddField("comment", "");

                                        // The data part is added only for a non-empty path. The
                                        // attachment request is sent either way.
                                        if (attachedFile != "")
                                            connection.Files.Add("data", attachedFile);

                                        success = connection.SendRequest(ref response, true);
                                        // A failed upload yields InvalidInsert even though
                                        // post_bug.cgi has already created the bug.
                                        if (success && connection.IsSuccessfulSend("attachment.cgi", "attachment.cgi", ""))
                                            result = SendResult.OK;
                                        else
                                            result = SendResult.InvalidInsert;
                                    }
                                    else
                                        result = SendResult.InvalidInsert;
                                }
                                else
                                    result = SendResult.InvalidSelection;
                            }
                            else
                            {
                                /*** MODIFY PHASE ***/
                                connection.SetSendState(SendState.Modifying, 0);
                                WebTools.ParserHtml(response.Html, "<td style=\"white-space: nowrap\">", 5);
                                // The bug id is taken from the text that follows show_bug.cgi?id=
                                // in the search results HTML.
                                string id = WebTools.ParserHtml(response.Html, "show_bug.cgi?id=", 1);

                                connection.SetRequest("show_bug.cgi", RequestMethod.Get);
                                connection.AddField("id", id);
                                
                                success = connection.SendRequest(ref response, false);
                                if (success)
                                {
                                    // The edit page is accepted when any one of three markers is
                                    // found: the form_name field, a hidden component input or a
                                    // component select. If none matches, the result is
                                    // InvalidModify.
                                    if (connection.IsSuccessfulSend("show_bug.cgi", "name=\"form_name\"", "")
                                       || connection.IsSuccessfulSend("show_bug.cgi", "type=\"hidden\" id=\"component\"", "")
                                       || connection.IsSuccessfulSend("show_bug.cgi", "select id=\"component\" name=\"component\"", ""))
                                    {
                                        connection.SetRequest("process_bug.cgi", RequestMethod.Post);

                                        // When GetBugCountField for short_desc returns false,
                                        // nothing is posted and the result is still OK.
                                        if (connection.GetBugCountField("short_desc"))
                                        {
                                            // bug_status is read only to learn the current status,
                                            // then removed so it is not posted with the edit.
                                            connection.AddFieldByDefaultList("bug_status");
                                            bool isReopened = connection.Fields.ContainsKey("bug_status") && string.Equals(connection.Fields["bug_status"], "reopened", StringComparison.OrdinalIgnoreCase);
                                            connection.Fields.Remove("bug_status");
                                            // The bug counts as closed when the page offers a
                                            // reopen value, or offers a reopened value while the
                                            // status is not already reopened. For example, status
                                            // RESOLVED with value="reopened" in the page gives
                                            // BugClosed, while status REOPENED with the same
                                            // option does not. The HTML is lowercased, so case
                                            // does not matter.
                                            bool isClosed = response.Html.ToLower().IndexOf("value=\"reopen\"") != -1 || (!isReopened && response.Html.ToLower().IndexOf("value=\"reopened\"") != -1);
                                            if (isClosed)
                                            {
                                                // A closed bug is reported as BugClosed and left
                                                // untouched.
                                                result = SendResult.BugClosed;
                                            }
                                            else
                                            {
                                                /*** START TEMPLATE ***/
                                                connection.AddFieldValue("delta_ts");
                                                connection.AddFieldValue("longdesclength");
                                                connection.AddFieldValue("id");
                                                connection.AddFieldValue("alias");
                                                connection.AddFieldValue("bug_file_loc");
                                                // bug_file_loc is forced to exist, and it is empty
                                                // if the page gave no value.
                                                if (!connection.Fields.ContainsKey("bug_file_loc"))
                                                    connection.Fields.Add("bug_file_loc", "");
                                                connection.AddFieldByDefaultList("product");
                                                connection.AddFieldByDefaultList("component");
                                                if (!connection.Fields.ContainsKey("component"))
                                                    connection.AddFieldValue("component");
                                                connection.AddFieldByDefaultList("rep_platform");
                                                connection.AddFieldByDefaultList("op_sys");
                                                // This uses the same exact-option rule for version
                                                // as the insert phase.
                                                if (response.Html.IndexOf("<option value=\"" + version + "\">") != -1)
                                                    connection.AddField("version", version);
                                                else
                                                {
                                                    connection.AddFieldByDefaultList("version");
                                                    if (!connection.Fields.ContainsKey("version"))
                                                        connection.AddFieldValue("version");
                                                }
                                                connection.AddFieldByDefaultList("priority");
                                                connection.AddFieldByDefaultList("bug_severity");
                                                connection.AddFieldByDefaultList("target_milestone");
                                                if (!connection.Fields.ContainsKey("target_milestone"))
                                                    connection.AddFieldValue("target_milestone");
                                                connection.AddFieldValue("newcc");
                                                connection.AddFieldValue("cc");
                                                connection.AddFieldValue("qa_contact");
                                                connection.AddFieldValue("bug_file_loc");
                                                connection.AddFieldValue("status_whiteboard");
                                                connection.AddFieldValue("keywords");
                                                connection.AddField("flag_type-6", "X");
                                                connection.AddFieldValue("requestee_type-6");
                                                connection.AddFieldValue("dependson");
                                                connection.AddFieldValue("blocked");
                                                connection.AddFieldByTextArea("comment");
                                                connection.AddField("knob", "none");
                                                connection.AddFieldByDefaultList("resolution");
                                                connection.AddFieldValue("dup_id");
                                                connection.AddFieldValue("assigned_to");
                                                connection.AddFieldValue("form_name");
                                                /*** END TEMPLATE ***/

                                                connection.AddCustomFields(customFields);

                                                // The edit counts as done only when the response
                                                // links show_bug.cgi?id=; otherwise the result is
                                                // InvalidModify.
                                                success = connection.SendRequest(ref response, true);
                                                if (success && connection.IsSuccessfulSend("process_bug.cgi", "show_bug.cgi?id=", ""))
                                                    result = SendResult.OK;
                                                else
                                                    result = SendResult.InvalidModify;
                                            }
                                        }
                                        else
                                            result = SendResult.OK;
                                    }
                                    else
                                        result = SendResult.InvalidModify;
                                }
                                else
                                    result = SendResult.InvalidModify;
                            }
                        }
                        else
                            result = SendResult.InvalidSearch;
                    }
                    else
                        result = SendResult.InvalidLogin;
                }
                catch
                {
                    // Any exception from a step becomes UnknownError instead of propagating to the
                    // caller.
                    result = SendResult.UnknownError;
                }

                // For any result other than OK, OpenResponseHtmlPage is called while the
                // connection is still alive inside the using block.
                if (result != SendResult.OK)
                    connection.OpenResponseHtmlPage();
            }

            return result;
        }
    }
}
