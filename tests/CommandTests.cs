/*
 * Runs short scripts end to end and checks what they print. Each fact puts pages in a folder from
 * Start.Folder or on a TestServer, passes script lines to Start.Script and searches the returned
 * output. Lines starting with ## are commands on browser or on objects that earlier commands
 * returned; other lines are plain C# that can use those results. Many results are joined with |
 * into one printed line, so one Contains covers a group of commands and fixes their order.
 */
using System;
using System.IO;
using Xunit;

namespace FenvoNex.Tests
{
    /// <summary>
    /// The commands of the script language, group by group, each run from a script.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// Wraps a path as a verbatim literal so a Windows path's backslashes go into the script
        /// undoubled; C:\p becomes @"C:\p".
        /// </summary>
        private static string Q(string path)
        {
            return "@\"" + path + "\"";
        }

        /// <summary>
        /// The expected values, in order: the URL of one.html; Local, since page names are titles;
        /// True for Back, then One; True for Forward, then Local; True for refresh, stop and wait,
        /// with isBusy False. Browser 1 starts with an empty name and loads Two, and switching back
        /// to browser 0 finds Local still there, so each browser keeps its own page.
        /// </summary>
        [Fact]
        public void Navigation()
        {
            using (TestServer server = new TestServer())
            {
                server.Page("one.html", "<html><head><title>One</title></head><body>1</body></html>")
                      .Page("two.html", "<html><head><title>Two</title></head><body>2</body></html>");
                string dir = Start.Folder("local.html", "<html><head><title>Local</title></head><body>L</body></html>");
                string output = Start.Script(dir,
                    "## browser.goToURL(\"" + server.Url("one.html") + "\");",
                    "## u1 = browser.getCurrentURL();",
                    "## browser.goToURL(" + Q(Path.Combine(dir, "local.html")) + ");",
                    "## n2 = browser.getCurrentPageName();",
                    "## back = browser.Back();",
                    "## nb = browser.getCurrentPageName();",
                    "## fwd = browser.Forward();",
                    "## nf = browser.getCurrentPageName();",
                    "## refreshed = browser.RefreshPage();",
                    "## stopped = browser.Stop();",
                    "## busy = browser.isBusy();",
                    "## waited = browser.wait();",
                    "## browser.changeCurrentBrowser(1);",
                    "## blank = browser.getCurrentPageName();",
                    "## browser.goToURL(\"" + server.Url("two.html") + "\");",
                    "## n3 = browser.getCurrentPageName();",
                    "## switched = browser.changeCurrentBrowser(0);",
                    "## n4 = browser.getCurrentPageName();",
                    "Console.WriteLine(\"nav \" + String.Join(\"|\", new object[] { u1, n2, back, nb, fwd, nf, refreshed, stopped, busy, waited, blank, n3, switched, n4 }));");
                Assert.Contains("nav " + server.Url("one.html") + "|Local|True|One|True|Local|True|True|False|True||Two|True|Local\n", output);
            }
        }

        /// <summary>
        /// getHTML returns exactly the body's inner HTML. getTEXT returns its text with the entity
        /// decoded, the comment gone and no separator between paragraphs. getHTMLWithoutComments
        /// removes the comment but keeps the &gt; inside the title attribute. The save commands'
        /// second argument picks writing or appending: saveHTML false then true leaves the body
        /// twice, while saveTEXT true then false leaves the text once. Frame sources come back as
        /// absolute file URIs in document order.
        /// </summary>
        [Fact]
        public void PageContent()
        {
            string body = "<p title=\"a>b\">One</p><!-- hidden note --><p>Two &amp; three</p>";
            string dir = Start.Folder("content.html", "<html><head><title>C</title></head><body>" + body + "</body></html>",
                "frames.html", "<html><frameset><frame src=\"left.html\"><frame src=\"right.html\"></frameset></html>");
            string output = Start.Script(dir,
                "## browser.goToURL(" + Q(Path.Combine(dir, "content.html")) + ");",
                "## html = browser.getHTML();",
                "## text = browser.getTEXT();",
                "## clean = browser.getHTMLWithoutComments();",
                "## h1 = browser.saveHTML(" + Q(Path.Combine(dir, "saved.html")) + ", false);",
                "## h2 = browser.saveHTML(" + Q(Path.Combine(dir, "saved.html")) + ", true);",
                "## t1 = browser.saveTEXT(" + Q(Path.Combine(dir, "saved.txt")) + ", true);",
                "## t2 = browser.saveTEXT(" + Q(Path.Combine(dir, "saved.txt")) + ", false);",
                "## browser.goToURL(" + Q(Path.Combine(dir, "frames.html")) + ");",
                "## frames = browser.getFramesURL();",
                "Console.WriteLine(\"html[\" + html + \"] text[\" + text + \"] clean[\" + clean + \"] \" + h1 + h2 + t1 + t2);",
                "Console.WriteLine(\"frames \" + String.Join(\"|\", frames));");
            Assert.Contains("html[" + body + "] text[OneTwo & three] clean[<p title=\"a>b\">One</p><p>Two &amp; three</p>] TrueTrueTrueTrue", output);
            Assert.Equal(body + body, File.ReadAllText(Path.Combine(dir, "saved.html")));
            Assert.Equal("OneTwo & three", File.ReadAllText(Path.Combine(dir, "saved.txt")));
            Assert.Contains("frames " + new Uri(Path.Combine(dir, "left.html")).AbsoluteUri + "|" + new Uri(Path.Combine(dir, "right.html")).AbsoluteUri + "\n", output);
        }

        /// <summary>
        /// findFromText finds Beta gamma, and its source index finds it again.
        /// getBrowserObjectFromBeginHTML matches HTML that starts with the given text, and tag
        /// positions count from 1, so p 3 is Delta. Conditions are comma-separated and must all
        /// hold: _text is exact, while _text_contains and _html_contains search within. class= with
        /// no value picks the classless p, Omega. getBOFromTagCondIdx finds the next class x after
        /// Alpha, getNextSimilarObject on Alpha gives Omega, and an unmet condition gives null.
        /// </summary>
        [Fact]
        public void FindingElements()
        {
            string dir = Start.Folder("find.html", "<html><body><div id=\"list\"><p class=\"x\">Alpha</p><p class=\"y\">Beta gamma</p>"
                + "<p class=\"x\">Delta</p><p>Omega</p></div></body></html>");
            // The escapes leave the script a regular literal searching for <p class="x">D. The
            // command with no target stores its element in browserObject, which the next C# line
            // reads.
            string output = Start.Script(dir,
                "## browser.goToURL(" + Q(Path.Combine(dir, "find.html")) + ");",
                "## beta = browser.findFromText(\"p\", \"Beta\");",
                "## byIndex = browser.getBrowserObjectFromIndex(beta.getSourceIndex());",
                "## begin = browser.getBrowserObjectFromBeginHTML(\"<p class=\\\"x\\\">D\");",
                "## third = browser.getBrowserObjectFromTagPos(\"p\", 3);",
                "## cond = browser.getBrowserObjectFromTagCond(\"p\", \"class=x,_text=Delta\");",
                "## contains = browser.getBrowserObjectFromTagCond(\"p\", \"_text_contains=gam\");",
                "## inner = browser.getBrowserObjectFromTagCond(\"div\", \"_html_contains=Omega\");",
                "## noClass = browser.getBrowserObjectFromTagCond(\"p\", \"class=\");",
                "## alpha = browser.findFromText(\"p\", \"Alpha\");",
                "## after = browser.getBOFromTagCondIdx(\"p\", \"class=x\", alpha.getSourceIndex());",
                "## similar = browser.getNextSimilarObject(alpha);",
                "## none = browser.getBrowserObjectFromTagCond(\"p\", \"class=z\");",
                "## browser.findFromText(\"p\", \"Ome\");",
                "Console.WriteLine(\"unassigned \" + browserObject.getText());",
                "Console.WriteLine(\"found \" + String.Join(\"|\", new object[] { beta.getText(), byIndex.getText(), begin.getText(), third.getText(), cond.getText(),"
                    + " contains.getText(), inner.getAttributeValue(\"id\"), noClass.getText(), after.getText(), similar.getText(), none == null }));");
            Assert.Contains("unassigned Omega\n", output);
            Assert.Contains("found Beta gamma|Beta gamma|Delta|Delta|Delta|Beta gamma|list|Omega|Delta|Omega|True\n", output);
        }

        [Fact]
        public void ElementCommands()
        {
            string dir = Start.Folder("elements.html", "<html><body><form><input type=\"text\" name=\"q\" value=\"start\">"
                + "<textarea name=\"t\">old</textarea><select name=\"s\"><option value=\"1\">One</option><option value=\"2\" selected>Two</option>"
                + "<option value=\"3\">Three</option></select></form><table id=\"tab\"><tr><td>A</td><td><b>B</b></td></tr></table>"
                + "<a id=\"next\" href=\"two.html\">Next</a></body></html>",
                "two.html", "<html><head><title>Two</title></head><body>2</body></html>");
            // The input reads start, then hello after doFill and again after setValue, and its
            // getHTML shows the new value attribute. A select's text is its selected option. It is
            // Two at first, then Three after selectIndex(2), so indexes count from 0.
            // setValue("One") picks by option text, and getChildrenList gives the option texts.
            string output = Start.Script(dir,
                "## browser.goToURL(" + Q(Path.Combine(dir, "elements.html")) + ");",
                "## box = browser.getBrowserObjectFromTagCond(\"input\", \"name=q\");",
                "## before = box.getText();",
                "## filled = box.doFill(\"hello\");",
                "## afterFill = box.getText();",
                "## set1 = box.setValue(\"again\");",
                "## afterSet = box.getText();",
                "## boxHtml = box.getHTML();",
                "## area = browser.getBrowserObjectFromTagCond(\"textarea\", \"name=t\");",
                "## set2 = area.setValue(\"typed\");",
                "## areaText = area.getText();",
                "## sel = browser.getBrowserObjectFromTagCond(\"select\", \"name=s\");",
                "## selText = sel.getText();",
                "## picked = sel.selectIndex(2);",
                "## selText2 = sel.getText();",
                "## set3 = sel.setValue(\"One\");",
                "## selText3 = sel.getText();",
                "## options = sel.getChildrenList();",
                "## table = browser.getBrowserObjectFromTagCond(\"table\", \"id=tab\");",
                "## structure = table.getHtmlStructure();",
                "## level = table.getHtmlLevel();",
                "## index1 = table.getHtmlStructIndex(1);",
                "## children = table.getChildren();",
                "## cellB = table.getBrowserObjectFromTagPos(\"td\", 2);",
                "## cellA = table.getBrowserObjectFromTagCond(\"td\", \"_text=A\");",
                "## name = box.getAttributeValue(\"name\");",
                "## where = box.getSourceIndex();",
                "## editable = box.isEditable();",
                "## selectable = sel.isSelectable();",
                "## clickBox = box.shouldWeClick();",
                "## clickTable = table.shouldWeClick();",
                "## extract = box.getExtractString();",
                "## savedH = cellA.saveHTML(" + Q(Path.Combine(dir, "cell.html")) + ", false);",
                "## savedT = cellB.saveTEXT(" + Q(Path.Combine(dir, "cell.txt")) + ", false);",
                "## random = box.setRandomValue();",
                "## randomText = box.getText();",
                "table.setOrangeBackground();",
                "cellA.setRedBorder();",
                "## tableHtml = table.getHTML();",
                "## link = browser.getBrowserObjectFromTagCond(\"a\", \"id=next\");",
                "## clicked = link.doClick();",
                "## page = browser.getCurrentPageName();",
                "Console.WriteLine(\"values \" + String.Join(\"|\", new object[] { before, filled, afterFill, set1, afterSet, boxHtml, set2, areaText,"
                    + " selText, picked, selText2, set3, selText3, String.Join(\",\", (object[])options.ToArray()) }));",
                "Console.WriteLine(\"table \" + String.Join(\"|\", new object[] { structure, level, index1, children.Count, cellB.getText(), cellA.getText(),"
                    + " name, where, editable, selectable, clickBox, clickTable, extract.Count, extract.Peek(), savedH, savedT }));",
                "Console.WriteLine(\"random \" + randomText + \" \" + tableHtml + \" \" + clicked + \" \" + page);");
            Assert.Contains("values start|True|hello|True|again|<input type=\"text\" name=\"q\" value=\"again\">|True|typed|Two|True|Three|True|One|One,Two,Three\n", output);
            // getHtmlStructure keeps only upper-case tags, getHtmlLevel is 3,
            // getHtmlStructIndex(1) cuts the skeleton after the row, and getChildren finds one
            // direct child. The input is editable, has source index 3 and should not be clicked,
            // unlike the table. getExtractString holds three entries; the first is a script line
            // that finds the input again by its attributes, padded with four spaces.
            Assert.Contains("table <TABLE><TR><TD></TD><TD><B></B></TD></TR></TABLE>|3|<TABLE><TR></TR></TABLE>|1|B|A|q|3|True|True|False|True|3|"
                + "browser.getBrowserObjectFromTagCond(\"INPUT\",@\"name=\"\"q\"\",type=\"\"text\"\"\");    |True|True\n", output);
            // saveTEXT wrote only the cell's text, while saveHTML wrote its markup from <td.
            Assert.Equal("B", File.ReadAllText(Path.Combine(dir, "cell.txt")));
            Assert.StartsWith("<td", File.ReadAllText(Path.Combine(dir, "cell.html")));
            // setRandomValue types eight letters from B to Z. setOrangeBackground gives bgcolor
            // FF6600 to the table and the rows and cells inside it, and setRedBorder a red border
            // 5 to the cell. Clicking the link loads Two.
            Assert.Matches("random [B-Z]{8} <table id=\"tab\" bgcolor=\"FF6600\"><tr bgcolor=\"FF6600\"><td border=\"5\" bordercolor=\"red\" bgcolor=\"FF6600\">A</td>.* True Two\n", output);
        }

        [Fact]
        public void Collections()
        {
            string dir = Start.Folder("list.html", "<html><head><title>List</title></head><body><a href=\"one.html\">First</a><a href=\"two.html\">Second</a>"
                + "<a href=\"one.html\">Third</a><p class=\"x\">P1</p><p class=\"y\">P2</p><p class=\"x\">P3</p></body></html>",
                "one.html", "<html><head><title>One</title></head><body>1</body></html>",
                "two.html", "<html><head><title>Two</title></head><body>2</body></html>",
                "empty.html", "<html><head><title>Empty</title></head><body></body></html>");
            // A collection starts before its first element; moveNext returns false past the end
            // and stays false, and an empty collection returns false at once.
            string output = Start.Script(dir,
                "## browser.goToURL(" + Q(Path.Combine(dir, "list.html")) + ");",
                "## links = browser.getCollectionFromTag(\"a\");",
                "while (links.moveNext()) { Console.WriteLine(\"link \" + links.getText() + \" \" + links.getAttributeValue(\"href\")); }",
                "## past = links.moveNext();",
                "## xs = browser.getCollectionFromTagCond(\"p\", \"class=x\");",
                "while (xs.moveNext()) { Console.WriteLine(\"x \" + xs.getText()); }",
                "## none = browser.getCollectionFromTag(\"h1\");",
                "## empty = none.moveNext();",
                "## again = browser.getCollectionFromTag(\"a\");",
                "again.moveNext();",
                "## text = again.getText();",
                "again.doClick();",
                "## page = browser.getCurrentPageName();",
                "Console.WriteLine(\"away \" + page + \" \" + text);",
                "## moved = again.moveNext();",
                "## page = browser.getCurrentPageName();",
                "## text = again.getText();",
                "Console.WriteLine(\"after \" + String.Join(\"|\", new object[] { past, empty, moved, page, text }));",
                "System.IO.File.WriteAllText(" + Q(Path.Combine(dir, "list.html")) + ", \"<html><body><a href=\\\"one.html\\\">Only</a></body></html>\");",
                "## browser.goToURL(" + Q(Path.Combine(dir, "one.html")) + ");",
                "## shrunk = again.moveNext();",
                "## browser.goToURL(" + Q(Path.Combine(dir, "empty.html")) + ");",
                "## titles = browser.getCollectionFromTag(\"title\");",
                "## onEmpty = titles.moveNext();",
                "## browser.changeCurrentBrowser(2);",
                "## browser.goToURL(" + Q(Path.Combine(dir, "empty.html")) + ");",
                "## firstTitles = browser.getCollectionFromTag(\"title\");",
                "## onFirst = firstTitles.moveNext();",
                "Console.WriteLine(\"ended \" + shrunk + onEmpty + onFirst);");
            Assert.Contains("link First one.html\nlink Second two.html\nlink Third one.html\nx P1\nx P3\n", output);
            // After doClick left for One, moveNext returns to List, the collection's page, and
            // steps to Second.
            Assert.Contains("away One First\nafter False|False|True|List|Second\n", output);
            // With list.html cut to one link, moving past Second returns false. A title
            // collection's first moveNext is false in browser 0 and in browser 2 alike.
            Assert.Contains("ended FalseFalseFalse\n", output);
            // None of these steps may report a script error.
            Assert.DoesNotContain("Error in line", output);
        }

        [Fact]
        public void Forms()
        {
            using (TestServer server = new TestServer())
            {
                server.Page("form.html", "<html><body><form method=\"post\" action=\"done.html\"><input type=\"text\" name=\"who\">"
                    + "<select name=\"s\"><option>a</option><option>b</option></select><input type=\"submit\" name=\"go\" value=\"Send\"></form></body></html>")
                      .Page("done.html", "<html><head><title>Done</title></head><body>ok</body></html>");
                // fillCurrentForm types eight letters from B to Z in the text input and picks an
                // option; clicking submit posts the form and loads Done.
                string output = Start.Script(Start.Folder(),
                    "## browser.goToURL(\"" + server.Url("form.html") + "\");",
                    "## filled = browser.fillCurrentForm();",
                    "## who = browser.getBrowserObjectFromTagCond(\"input\", \"name=who\");",
                    "## whoText = who.getText();",
                    "## go = browser.getBrowserObjectFromTagCond(\"input\", \"name=go\");",
                    "## sent = go.doClick();",
                    "## page = browser.getCurrentPageName();",
                    "Console.WriteLine(\"form \" + filled + \" \" + whoText + \" \" + sent + \" \" + page);");
                Assert.Matches("form True [B-Z]{8} True Done\n", output);
                // The random value starts right after the ten characters of "form True " and is
                // eight long.
                string who = output.Substring(output.IndexOf("form True ") + 10, 8);
                // The posted block is a dashed header, an empty line, then one name=value line per
                // field in form order; only the select's choice is left open.
                Assert.Matches(System.Text.RegularExpressions.Regex.Escape("Posted data: ---------------------------------------------- \n\nwho=" + who + "\ns=") + "[ab]\ngo=Send\n", output);
            }
        }

        [Fact]
        public void Network()
        {
            using (TestServer server = new TestServer())
            {
                server.Page("index.html", "<html><body><a href=\"a.html\">A</a><a href=\"missing.html\">M</a><a href=\"proxy.html\">P</a>"
                    + "<a href=\"http://localhost:" + server.Port + "/ext.html\">E</a><img src=\"pic.png\"><a href=\"doc.pdf\">D</a></body></html>")
                      .Page("a.html", "<html><body>A page</body></html>").Page("pic.png", "PNGDATA").Page("doc.pdf", "PDFDATA")
                      .Page("private.html", "<html><body>Private page</body></html>");
                string dir = Start.Folder();
                // downloadFile copies one URL to a file, and the bulk commands save the page's
                // image and linked file into the folder. The script sorts the crawl lists before
                // printing, so the expected text lists them alphabetically.
                string output = Start.Script(dir,
                    "## browser.goToURL(\"" + server.Url("index.html") + "\");",
                    "## got = browser.downloadFile(\"" + server.Url("a.html") + "\", " + Q(Path.Combine(dir, "copy.html")) + ");",
                    "## images = browser.DownloadAllImages(" + Q(dir) + ");",
                    "## files = browser.DownloadAllFiles(" + Q(dir) + ");",
                    "## all = browser.crawlCurrentURL(10);",
                    "## broken = browser.brokenLinksCurrentURL(10);",
                    "## external = browser.externalLinksCurrentURL(10);",
                    "## proxy = browser.defineProxy(\"" + server.Url("") + "\", \"u\", \"p\");",
                    "## denied = browser.authenticate(\"" + server.Url("private.html") + "\", \"user\", \"wrong\");",
                    "## allowed = browser.authenticate(\"" + server.Url("private.html") + "\", \"user\", \"secret\");",
                    "## text = browser.getTEXT();",
                    "Array.Sort(all); Array.Sort(broken);",
                    "Console.WriteLine(\"net \" + got + images + files + proxy + \" \" + denied + \" \" + text);",
                    "Console.WriteLine(\"all \" + String.Join(\"|\", all));",
                    "Console.WriteLine(\"broken \" + String.Join(\"|\", broken));",
                    "Console.WriteLine(\"external \" + String.Join(\"|\", external));");
                // A wrong password yields the text Error while authenticating. rather than
                // throwing, and the right one leaves the private page loaded for getTEXT.
                Assert.Contains("net TrueTrueTrueTrue Error while authenticating. Private page\n", output);
                Assert.Equal("<html><body>A page</body></html>", File.ReadAllText(Path.Combine(dir, "copy.html")));
                Assert.Equal("PNGDATA", File.ReadAllText(Path.Combine(dir, "pic.png")));
                Assert.Equal("PDFDATA", File.ReadAllText(Path.Combine(dir, "doc.pdf")));
                string ext = "http://localhost:" + server.Port + "/ext.html";
                // The crawl lists index.html itself, the image, the file, the missing page and the
                // localhost link; only that link counts as external.
                Assert.Contains("all " + server.Url("a.html") + "|" + server.Url("doc.pdf") + "|" + server.Url("index.html") + "|"
                    + server.Url("missing.html") + "|" + server.Url("pic.png") + "|" + server.Url("proxy.html") + "|" + ext + "\n", output);
                Assert.Contains("external " + ext + "\n", output);
                // These checks read only the broken line up to its newline: missing.html must be
                // in it, a.html and proxy.html must not.
                string broken = output.Substring(output.IndexOf("broken "));
                Assert.Contains(server.Url("missing.html"), broken.Substring(0, broken.IndexOf('\n')));
                Assert.DoesNotContain("proxy.html", broken.Substring(0, broken.IndexOf('\n')));
                Assert.DoesNotContain("a.html", broken.Substring(0, broken.IndexOf('\n')));
            }
        }

        [Fact]
        public void DataLinesAndPopUps()
        {
            string dir = Start.Folder("pop.html", "<html><head><title>Pop</title></head><body><a id=\"pop\" href=\"target.html\" target=\"_blank\">Pop</a></body></html>",
                "target.html", "<html><head><title>Target</title></head><body>T</body></html>",
                "data.txt", "alpha,1\nbeta,2\n");
            // The script goes into s.txt and runs through Start.Run with data.txt, which
            // getDataLine reads.
            File.WriteAllLines(Path.Combine(dir, "s.txt"), new[] {
                "## browser.goToURL(" + Q(Path.Combine(dir, "pop.html")) + ");",
                "## first = browser.getDataLine(1);",
                "## past = browser.getDataLine(2);",
                "## link = browser.getBrowserObjectFromTagCond(\"a\", \"id=pop\");",
                "## allow = browser.KillCommercialPopUps(false);",
                "## c1 = link.doClick();",
                "## here1 = browser.getCurrentPageName();",
                "## to1 = browser.changeCurrentBrowser(1);",
                "## there = browser.getCurrentPageName();",
                "## to0 = browser.changeCurrentBrowser(0);",
                "## kill = browser.KillCommercialPopUps(true);",
                "## c2 = link.doClick();",
                "## here2 = browser.getCurrentPageName();",
                "## reset = browser.KillCommercialPopUps(false);",
                "Console.WriteLine(\"data \" + first[0] + first[1] + \" \" + (past == null) + \" \" + here1 + \" \" + there + \" \" + here2);" });
            int exitCode;
            string output = Start.Run(out exitCode, Path.Combine(dir, "s.txt"), Path.Combine(dir, "data.txt"));
            // getDataLine(1) returns the second line split at its comma, so lines count from 0,
            // and getDataLine(2) is null past the end. With commercial pop-ups allowed, the _blank
            // link opens Target in browser 1 while browser 0 stays on Pop; with them killed, the
            // same click loads Target in the current browser.
            Assert.Contains("data beta2 True Pop Target Target\n", output);
        }

        [Fact]
        public void WindowsOnlyCommandsEndAsTheirCodeHandlesIt()
        {
            string dir = Start.Folder("page.html", "<html><body>x</body></html>");
            string output = Start.Script(dir,
                StartTests.GoTo(dir),
                "## killed = browser.KillPopUp(\"Some title\");",
                "## sent = browser.SendKeyToWindow(\"Some title\", \"{ENTER}\");",
                "## printed = browser.printCurrentPage();",
                "## copied = browser.ScreenCopy(" + Q(Path.Combine(dir, "shot.jpg")) + ");",
                "## part = browser.ScreenCopyOffset(" + Q(Path.Combine(dir, "part.jpg")) + ", 0, 0, 10, 10);",
                "Thread.Sleep(2500);",
                "Console.WriteLine(\"windows \" + killed + sent + printed + copied + part);");
            Assert.Contains("windows TrueTrueFalseFalseFalse\n", output);
            Assert.Contains("Error in line 5: ", output);
            Assert.Contains("Error in line 6: ", output);
        }
    }
}
