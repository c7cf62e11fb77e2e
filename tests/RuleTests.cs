/*
 * Tests the rules that commands build on: splitting a condition list, parsing one name=value
 * condition, finding an element by tag and conditions, and refusing file names that leave the
 * folder.
 */
using System.IO;
using System.Reflection;
using AxSHDocVw;
using Xunit;

namespace FenvoNex.Tests
{
    /// <summary>
    /// The rules that the commands rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void ConditionListsSplitOnCommasOutsideQuotesAndCompareEachCondition()
        {
            // Commas inside double quotes do not split, and each piece keeps its quotes and
            // leading space.
            Assert.Equal(new[] { "id=a", "title=\"x,y\"", " _text=z" }, stringCommands.splitQuote("id=a,title=\"x,y\", _text=z"));
            string name, value;
            // Name and value are trimmed and the value loses its quotes; without "=" the result is
            // false and the name is empty.
            Assert.True(stringCommands.simpleParseEqual(" title = \"x,y\" ", out name, out value));
            Assert.Equal("title", name);
            Assert.Equal("x,y", value);
            Assert.False(stringCommands.simpleParseEqual("no equal sign", out name, out value));
            Assert.Equal("", name);

            string dir = Start.Folder("page.html", "<html><body><p title=\"x,y\">Alpha one</p><p class=\"c\">Beta <b>two</b></p><p>Gamma</p></body></html>");
            AxWebBrowser browser = new AxWebBrowser();
            SPBrowserRecorder recorder = new SPBrowserRecorder(browser);
            recorder.goToURL(Path.Combine(dir, "page.html"));
            Assert.Equal("Alpha one", recorder.getBrowserObjectFromTagCond("p", "title=\"x,y\"").getText());
            // _text needs the whole text, _text_contains a substring of it, and _html_contains a
            // substring of the inner HTML. The text of a paragraph with a bold part joins into
            // "Beta two".
            Assert.Equal("Gamma", recorder.getBrowserObjectFromTagCond("p", "_text=Gamma").getText());
            Assert.Equal("Beta two", recorder.getBrowserObjectFromTagCond("p", "_text_contains=a tw").getText());
            Assert.Equal("Beta two", recorder.getBrowserObjectFromTagCond("p", "_html_contains=<b>").getText());
            // An empty value matches an element lacking that attribute, and all conditions must
            // hold, so the first paragraph (title) and the third (no class) fail here, and
            // "title=,class=" picks the third.
            Assert.Equal("Beta two", recorder.getBrowserObjectFromTagCond("p", "title=,class=c").getText());
            Assert.Equal("Gamma", recorder.getBrowserObjectFromTagCond("p", "title=,class=").getText());
            // When no element meets every condition, the result is null.
            Assert.Null(recorder.getBrowserObjectFromTagCond("p", "_text=Gamma,class=c"));
        }

        [Fact]
        public void FileNamesThatLeaveTheFolderAreRefused()
        {
            // The check is private and static, so it is fetched by reflection.
            MethodInfo isPlainFileName = typeof(SPBrowser).GetMethod("isPlainFileName", BindingFlags.NonPublic | BindingFlags.Static);
            foreach (string name in new[] { "", ".", "..", "a/b.pdf", "/etc/passwd", null })
            {
                Assert.False((bool)isPlainFileName.Invoke(null, new object[] { name }), name);
            }
            Assert.True((bool)isPlainFileName.Invoke(null, new object[] { "report.pdf" }));
        }
    }
}
