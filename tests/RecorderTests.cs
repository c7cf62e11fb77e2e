/*
 * Tests for script recording. The program runs with -record on its own thread while the test
 * clicks elements in its live window, then one Enter ends the recording and the recorded script is
 * read from the captured output. The test checks that each click became a lookup by tag and
 * conditions followed by doClick, then replays that script to show it finds the same elements. A
 * second test checks how setLines splits stored command lines.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using mshtml;
using Xunit;

namespace FenvoNex.Tests
{
    public class RecorderTests
    {
        [Fact]
        public void RecordedClicksBecomeAScriptThatFindsTheSameElements()
        {
            string dir = Start.Folder("form.html", "<html><head><title>Drinks</title></head><body><form>"
                + "<input type=\"checkbox\" name=\"tea\"> Tea <input type=\"checkbox\" name=\"milk\"> Milk"
                + "</form><a href=\"next.html\">Next</a></body></html>",
                "next.html", "<html><head><title>Next</title></head><body><p>He said \"hi\"</p></body></html>");
            string page = Path.Combine(dir, "form.html");
            string recorded;
            // Recording runs until Enter, so it needs its own thread, with its output and input
            // held by Running.
            using (Running record = new Running("-record", page))
            {
                MainForm window = null;
                // The first open form only counts once its title carries the page title, which
                // shows the page has loaded.
                Assert.True(StartTests.Wait(() =>
                {
                    window = Application.OpenForms.Count > 0 ? Application.OpenForms[0] as MainForm : null;
                    return window != null && window.Text == "FenvoNex - Drinks";
                }));
                HTMLDocument document = (HTMLDocument)window.axWebBrowser1.Document;
                ((IHTMLElement)document.getElementsByTagName("input").item(1, 1)).click();
                // The pauses give the recorder time to take in each click before the next one.
                Thread.Sleep(1500);
                ((IHTMLElement)document.getElementsByTagName("input").item(0, 0)).click();
                Thread.Sleep(1500);
                ((IHTMLElement)document.getElementsByTagName("a").item(0, 0)).click();
                Assert.True(StartTests.Wait(() => window.Text == "FenvoNex - Next"));
                Thread.Sleep(1500);
                ((IHTMLElement)((HTMLDocument)window.axWebBrowser1.Document).getElementsByTagName("p").item(0, 0)).click();
                // One Give releases the single ReadLine that ends recording; the thread then must
                // finish within 20 seconds.
                record.Enter.Give();
                Assert.True(record.Thread.Join(20000));
                recorded = record.Output.ToString();
            }
            // The objects are numbered on from the recorder's earlier scripts in this process.
            string[] script = recorded.Replace(" \n", "\n").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Only the first object number is read from the output; the other three clicks follow
            // it consecutively.
            int first = int.Parse(System.Text.RegularExpressions.Regex.Match(recorded, "BOobject(\\d+)").Groups[1].Value), second = first + 1, link = first + 2, text = first + 3;
            // Conditions are written as C# verbatim strings with quotes doubled. The paragraph has
            // no attributes, so it is found by _text, and the quotes in its text are doubled once
            // more.
            Assert.Equal(new[] {
                "## browser.goToURL(\"" + page + "\");",
                "## BOobject" + first + " = browser.getBrowserObjectFromTagCond(\"INPUT\",@\"name=\"\"milk\"\",type=\"\"checkbox\"\"\");",
                "## bool" + first + " = BOobject" + first + ".doClick();",
                "## BOobject" + second + " = browser.getBrowserObjectFromTagCond(\"INPUT\",@\"name=\"\"tea\"\",type=\"\"checkbox\"\"\");",
                "## bool" + second + " = BOobject" + second + ".doClick();",
                "## BOobject" + link + " = browser.getBrowserObjectFromTagCond(\"A\",@\"href=\"\"next.html\"\"\");",
                "## bool" + link + " = BOobject" + link + ".doClick();",
                "## BOobject" + text + " = browser.getBrowserObjectFromTagCond(\"P\",@\"_text=\"\"He said \"\"hi\"\"\"\"\");",
                "## bool" + text + " = BOobject" + text + ".doClick();" }, Array.ConvertAll(script, line => line.Trim()));

            // Replay appends a C# line that prints what the found objects hold; both checkboxes
            // were clicked, so their HTML now shows them as checked.
            string replay = Start.Script(dir, recorded + "\nConsole.WriteLine(\"replayed \" + BOobject" + first + ".getHTML() + BOobject" + second + ".getHTML() + BOobject" + text + ".getText());");
            Assert.Contains("replayed <input type=\"checkbox\" name=\"milk\" checked=\"checked\"><input type=\"checkbox\" name=\"tea\" checked=\"checked\">He said \"hi\"", replay);
        }

        [Fact]
        public void SetLinesSplitsALineHoldingSeveralCommands()
        {
            ScriptRecorder recorder = ScriptRecorder.getInstance();
            recorder.setLines(new[] { "## a = browser.Back(); ## b = browser.Forward();", "##c = browser.wait();" });
            // A line holding several commands is split at each "##"; the first piece keeps its
            // trailing space, and "##c" gains a space after the marks.
            Assert.Equal(new[] { "## a = browser.Back(); ", "## b = browser.Forward();", "## c = browser.wait();" }, recorder.getLines());
        }
    }
}
