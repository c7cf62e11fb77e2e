/*
 * Tests for the contact plugin: a script calling its phone and email functions, the registry the
 * loader fills, and calling a function by name through PluginRunner. The registry lives in static
 * members of Plugins, so each test that loads it clears it again in a finally block.
 */
using System.Collections;
using System.IO;
using System.Windows.Forms;
using AxSHDocVw;
using FenvoNex.Plugin.Global;
using Xunit;

namespace FenvoNex.Tests
{
    public class PluginTests
    {
        private const string ContactsPage = "<html><body><ul>"
            + "<li>(555) 123-4567</li><li>Call (555) 111-2222 now</li><li>555-123-4567</li><li>(555) 765-4321</li>"
            + "<li>ann@example.com</li><li>ann@</li><li>mail me at bob@example.org</li><li>bob.jones@test.org</li><li>x@y.z</li>"
            + "</ul></body></html>";

        [Fact]
        public void AScriptCallsBothContactFunctions()
        {
            string dir = Start.Folder("page.html", ContactsPage);
            // Lines starting with "##" are browser commands and the rest are plain C#; the third
            // command drops its result, to show that a call without assignment also runs.
            string output = Start.Script(dir,
                StartTests.GoTo(dir),
                "## phones = browser.getPhoneNumbers();",
                "## mails = browser.getEmails();",
                "## browser.getEmails();",
                "Console.WriteLine(\"phones: \" + String.Join(\"|\", phones));",
                "Console.WriteLine(\"mails: \" + String.Join(\"|\", mails));");
            // The expected text ends in "\n", so each printed line must end there with nothing
            // after the last number.
            Assert.Contains("phones: (555) 123-4567|(555) 765-4321\n", output);
            Assert.Contains("mails: ann@example.com|bob.jones@test.org\n", output);
            // "rror" matches both "Error" and "error" in any message.
            Assert.DoesNotContain("rror", output);
        }

        [Fact]
        public void LoadingFillsTheRegistry()
        {
            Plugins.FindPlugins();
            try
            {
                Assert.Single(Plugins.AvailablePlugins);
                Assert.Equal("Phone explorer", Plugins.HashPluginType["SPBrowser.getEmails"]);
                Assert.Equal("Phone explorer", Plugins.HashPluginType["SPBrowser.getPhoneNumbers"]);
                Assert.Equal("ContactPlugIn.ContactPlugIn", Plugins.AvailablePlugins.Find("Phone explorer").Instance.GetType().FullName);
                Assert.Equal("string[]", Plugins.SPBrowserCommandType["getEmails"]);
                // The command list keeps the plugin's order, and the comment list is aligned with
                // it, so index 1 holds the comment for getEmails.
                Assert.Equal(new object[] { "getPhoneNumbers", "getEmails" }, Plugins.SPBrowserCommandList.ToArray());
                Assert.Equal("string[] getEmails()\nReturn all emails of the current page in a string array. ", Plugins.SPBrowserCommentList[1]);
                Assert.Empty(Plugins.SPBrowserObjectCommandList);
                Queue commands = ScriptCreator.Create().getCommandList("browser");
                Queue comments = ScriptCreator.Create().getCommentList("browser");
                Assert.Contains("getEmails", commands.ToArray());
                Assert.Contains("string[] getPhoneNumbers()\nReturn all phone numbers (US, French, German, Japanese) of the current page in a string array. ", comments.ToArray());
                // The creator's lists pair each command with one comment, so their counts must
                // match.
                Assert.Equal(commands.Count, comments.Count);
                MainForm window = new MainForm();
                window.Show();
                // The window's first control is the TabControl; the plugin's tab comes fourth,
                // after the three built-in tabs, and holds the plugin's MainInterface object
                // itself rather than a copy.
                TabControl.TabPageCollection tabs = ((TabControl)window.Controls[0]).TabPages;
                Assert.Equal(4, tabs.Count);
                Assert.Equal("Phone explorer", tabs[3].Text);
                Assert.Same(Plugins.AvailablePlugins.Find("Phone explorer").Instance.MainInterface, tabs[3].Controls[0]);
                window.Close();
            }
            finally
            {
                Plugins.ClosePlugins();
            }
            // After ClosePlugins both registries are empty, so other tests start without a loaded
            // plugin.
            Assert.Empty(Plugins.AvailablePlugins);
            Assert.Empty(Plugins.HashPluginType);
        }

        [Fact]
        public void PluginRunnerRunsAFunctionByName()
        {
            string dir = Start.Folder("page.html", ContactsPage);
            Plugins.FindPlugins();
            try
            {
                AxWebBrowser browser = Start.Open(Path.Combine(dir, "page.html"));
                // The browser is passed by ref, and the function's string array comes back typed
                // as object.
                object phones = new PluginRunner().executeSPBrowserFunction("getPhoneNumbers", ref browser);
                Assert.Equal(new[] { "(555) 123-4567", "(555) 765-4321" }, phones);
                // An unknown function name gives null rather than an exception.
                Assert.Null(new PluginRunner().executeSPBrowserFunction("noSuchFunction", ref browser));
            }
            finally
            {
                Plugins.ClosePlugins();
            }
        }
    }
}
