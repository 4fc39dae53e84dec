using System;
using System.Linq;
using System.Web;
using Xunit;

namespace PridaDex.Tests
{
    /// <summary>
    /// The three bug-tracker senders, each filing a new bug on a local web server that answers
    /// with the pages the sender reads.
    /// </summary>
    public class TrackerTests : ReportTest
    {
        /// <summary>
        /// Settings shared by all three senders. The fake pages offer "Silhouette" and "Crashes"
        /// among their options, so these values decide which option values the FogBugz and Mantis
        /// senders must post.
        /// </summary>
        public TrackerTests()
        {
            Options.ExceptionDialogType = ExceptionDialogType.edtNone;
            Options.TrakerUserID = "reporter";
            Options.TrakerPassword = "secret";
            Options.TrakerProject = "Silhouette";
            Options.TrakerCategory = "Crashes";
        }

        /// <summary>
        /// WebURL is the fake server's root plus a folder, so every page the sender requests
        /// carries the folder and the fakes match pages by their ending.
        /// </summary>
        private void SendTo(WebSendMode mode, HttpFake web, string folder)
        {
            Options.WebSendMode = mode;
            Options.WebURL = web.Url + folder;
        }

        /// <summary>
        /// Single throws unless exactly one request matches, so a post sent twice or never sent
        /// fails the test.
        /// </summary>
        private static HttpFake.Request Single(HttpFake web, string page, string method)
        {
            return web.Requests.Single(r => r.Page.EndsWith(page) && r.Method == method);
        }

        [Fact]
        public void Bugzilla_files_a_new_bug_with_the_zip_attached()
        {
            using (var web = new HttpFake(r =>
            {
                string html = "<html></html>";
                // The POST to enter_bug.cgi, the login the first assertion checks, must be tested
                // before the GET of the same page, which answers with the new-bug form.
                if (r.Page.EndsWith("enter_bug.cgi") && r.Method == "POST")
                    html = "<a href=\"relogin.cgi\">Log out</a>";
                else if (r.Page.EndsWith("buglist.cgi"))
                    html = "Zarro Boogs found. <a href=\"query.cgi?format=advanced\">Edit search</a>";
                else if (r.Page.EndsWith("enter_bug.cgi"))
                    html = "<form action=\"post_bug.cgi\"><input type=\"hidden\" name=\"product\" value=\"Silhouette\">"
                        + "<select name=\"version\"><option value=\"unspecified\" selected>unspecified</option></select>"
                        + "<select name=\"component\"><option value=\"General\" selected>General</option></select>"
                        + "<input type=\"hidden\" name=\"bug_status\" value=\"NEW\"></form>";
                else if (r.Page.EndsWith("post_bug.cgi"))
                    html = "Bug <a href=\"show_bug.cgi?id=42\">42</a> has been added.<input type=\"hidden\" name=\"id\" value=\"42\">";
                else if (r.Page.EndsWith("attachment.cgi"))
                    html = "<a href=\"attachment.cgi?id=7\">Attachment 7</a> added";
                return new HttpFake.Reply { Html = html };
            }))
            {
                SendTo(WebSendMode.wsmBugZilla, web, "bugzilla/");

                Report("tray empty");

                Assert.Contains("Bugzilla_login=reporter", Single(web, "enter_bug.cgi", "POST").Body);
                // The bug is posted form-urlencoded; it is decoded so that text with spaces and
                // brackets can be matched.
                string bug = HttpUtility.UrlDecode(Single(web, "post_bug.cgi", "POST").Body);
                Assert.Contains("component=General", bug);
                // Only the opening of the summary is checked.
                Assert.Contains("short_desc=[v", bug);
                Assert.Contains("System.InvalidOperationException", bug);
                Assert.Contains("comment=tray empty", bug);
                var attachment = Single(web, "attachment.cgi", "POST");
                // A multipart field: the name, a blank line (CRLF CRLF), then the value.
                Assert.Contains("name=\"bugid\";\r\n\r\n42", attachment.Body);
                Assert.Contains("filename=\"ErrorReport.zip\"", attachment.Body);
            }
        }

        [Fact]
        public void Bugzilla_adds_the_report_to_a_reopened_bug()
        {
            using (var web = new HttpFake(r =>
            {
                string html = "<html></html>";
                if (r.Page.EndsWith("enter_bug.cgi") && r.Method == "POST")
                    html = "<a href=\"relogin.cgi\">Log out</a>";
                else if (r.Page.EndsWith("buglist.cgi"))
                    html = "<a href=\"show_bug.cgi?id=42\">42</a> <a href=\"query.cgi?format=advanced\">Edit search</a>";
                else if (r.Page.EndsWith("show_bug.cgi"))
                    html = "<form action=\"process_bug.cgi\"><input type=\"hidden\" name=\"form_name\" value=\"process_bug\">"
                        + "<input name=\"short_desc\" value=\"[v1 - 0001] tray empty\">"
                        + "<select name=\"bug_status\"><option value=\"REOPENED\" selected>REOPENED</option><option value=\"RESOLVED\">RESOLVED</option></select></form>";
                else if (r.Page.EndsWith("process_bug.cgi"))
                    html = "Changes submitted for <a href=\"show_bug.cgi?id=42\">bug 42</a>";
                return new HttpFake.Reply { Html = html };
            }))
            {
                SendTo(WebSendMode.wsmBugZilla, web, "bugzilla/");

                Report("tray empty again");

                string change = HttpUtility.UrlDecode(Single(web, "process_bug.cgi", "POST").Body);
                // The summary "[v1 - 0001] tray empty" comes back as "[v1 - 0002] tray empty": the
                // number in the brackets is raised by one for the repeat.
                Assert.Contains("short_desc=[v1 - 0002] tray empty", change);
            }
        }

        [Fact]
        public void FogBugz_files_a_new_case_in_the_project_and_area()
        {
            using (var web = new HttpFake(r =>
            {
                string html = "<html></html>";
                // FogBugz is told apart by its pre and command parameters, in the body for logon
                // and in the query for the rest, not by page name.
                if (r.Body.Contains("pre=preLogon"))
                    html = "Welcome";
                else if (r.Query.Contains("pre=preSearch"))
                    html = "<form action=\"default.asp?searchFor=x\">No cases</form>";
                else if (r.Query.Contains("command=new"))
                    html = "<form action=\"default.asp?pre=preSubmitBug&sActionToken=tok42\">"
                        + "<select name=\"ixProject\"><option value=\"1\" selected>Inbox</option><option value=\"3\">Silhouette</option></select>"
                        + "<select name=\"ixArea\"><option value=\"9\">Silhouette: Crashes</option></select>"
                        + "<select name=\"ixCategory\"><option value=\"1\" selected>Bug</option></select></form>";
                else if (r.Query.Contains("pre=preSubmitBug"))
                    html = "<a href=\"default.asp?command=resolve&ixBug=5\">Resolve</a>";
                return new HttpFake.Reply { Html = html };
            }))
            {
                SendTo(WebSendMode.wsmFogBugz, web, "fogbugz/");

                Report("label printer offline");

                var submit = web.Requests.Single(r => r.Query.Contains("pre=preSubmitBug"));
                Assert.Contains("sActionToken=tok42", submit.Query);
                // 3 and 9 are chosen by option text, not taken from the selected option.
                Assert.Contains("name=\"ixProject\";\r\n\r\n3", submit.Body);
                Assert.Contains("name=\"ixArea\";\r\n\r\n9", submit.Body);
                Assert.Contains("name=\"sEvent\";\r\n\r\nlabel printer offline", submit.Body);
                Assert.Contains("filename=\"ErrorReport.zip\"", submit.Body);
            }
        }

        [Fact]
        public void Mantis_follows_its_redirects_and_reports_a_new_issue()
        {
            using (var web = new HttpFake(r =>
            {
                // Each 302 carries a relative Location that the sender must follow; the page it
                // names answers with the next HTML.
                if (r.Page.EndsWith("login.php"))
                    return new HttpFake.Reply { Status = 302, Location = "login_select_proj_page.php" };
                if (r.Page.EndsWith("set_project.php"))
                    return new HttpFake.Reply { Status = 302, Location = "my_view_page.php" };
                if (r.Page.EndsWith("view_all_set.php"))
                    return new HttpFake.Reply { Status = 302, Location = "view_all_bug_page.php" };
                string html = "<html></html>";
                if (r.Page.EndsWith("login_select_proj_page.php"))
                    html = "<select name=\"project_id\"><option value=\"4\">Silhouette</option></select>";
                else if (r.Page.EndsWith("my_view_page.php"))
                    html = "<select name=\"project_id\"><option value=\"4\" selected>Silhouette</option></select>";
                else if (r.Page.EndsWith("view_all_bug_page.php"))
                    html = "<input type=\"submit\" name=\"reset_query_button\" value=\"Reset\">";
                else if (r.Page.EndsWith("bug_report_advanced_page.php"))
                    html = "<input type=\"hidden\" name=\"bug_report_token\" value=\"tok9\"/><input type=\"hidden\" name=\"project_id\" value=\"4\"/>"
                        + "<select name=\"category\"><option value=\"1\">General</option><option value=\"2\">Crashes</option></select>"
                        + "<input name=\"file\" type=\"file\" />";
                else if (r.Page.EndsWith("bug_report.php"))
                    html = "<a href=\"view.php?id=12\">View Submitted Issue</a>";
                return new HttpFake.Reply { Html = html };
            }))
            {
                SendTo(WebSendMode.wsmMantis, web, "mantis/");

                Report("conveyor stalled");

                Assert.Contains("project_id=4", Single(web, "set_project.php", "POST").Body);
                var report = Single(web, "bug_report.php", "POST");
                Assert.Contains("name=\"bug_report_token\";\r\n\r\ntok9", report.Body);
                Assert.Contains("name=\"category\";\r\n\r\n2", report.Body);
                Assert.Contains("name=\"description\";\r\n\r\nconveyor stalled", report.Body);
                Assert.Contains("filename=\"ErrorReport.zip\"", report.Body);
            }
        }
    }
}
