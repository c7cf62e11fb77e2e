/*
 * Checks the public calls that FenvoNex's windows make, one xUnit fact per component. UIControler
 * sends debugger and runner calls out to registered windows and keeps error queues, a lock,
 * variable descriptions and the licence. ScriptCreator and ScriptCompiler learn variables from
 * script lines and build a library. ScriptRecorder turns recorded actions into script lines.
 * HtmlElement, stringCommands, SourceParser and SourceHandler parse text. Components come from
 * Create or getInstance, and several facts call Clear first so that only what they add is counted.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using AxSHDocVw;
using FenvoNex.Compiler;
using FenvoNex.HTMLParser;
using FenvoNex.Plugin.Global;
using mshtml;
using Xunit;

namespace FenvoNex.Tests
{
    /// <summary>
    /// The public calls that the windows make.
    /// </summary>
    public class CallTests
    {
        /// <summary>
        /// Fake window that is both debugger and runner; each notification is stored in Calls as a
        /// short string, in arrival order. popUps fixes both answers: hasRegisterPopUps returns it,
        /// and getFormLocation gives {1} for true and {0} for false, so a fact can tell which
        /// window answered.
        /// </summary>
        private class Window : IScriptDebugger, IScriptRunner
        {
            public readonly ArrayList Calls = new ArrayList();
            private readonly bool popUps;

            public Window(bool popUps)
            {
                this.popUps = popUps;
            }

            public void setScriptLine(int linePos) { Calls.Add("line " + linePos); }
            public void setScriptLineError(int linePos, string strException) { Calls.Add("error " + linePos + " " + strException); }
            public void setBrowserPostedData(string strNewData) { Calls.Add("posted " + strNewData); }
            public bool hasRegisterPopUps(string strBrowserDesc) { return popUps; }
            public void setEndScript() { Calls.Add("end"); }
            public void addPopUp(DWebBrowserEvents2_NewWindow2Event e) { Calls.Add("popup"); }
            public void forceBrowserChange(int browserNumber) { Calls.Add("browser " + browserNumber); }
            public void NavigComplete() { Calls.Add("navigated"); }
            public int[] getFormLocation() { return new[] { popUps ? 1 : 0 }; }
        }

        /// <summary>
        /// Both windows must get all four notifications in the order sent, so the controller sends
        /// each call to every window. Queries answer once: true and {1} are the answers of last,
        /// whose popUps is true, not of first.
        /// </summary>
        [Fact]
        public void UIControlerBroadcastsToEveryWindowAndAnswersFromTheLast()
        {
            UIControler controler = UIControler.Create();
            Window first = new Window(false), last = new Window(true);
            controler.registerDebugger(first);
            controler.registerRunner(first);
            controler.registerDebugger(last);
            controler.registerRunner(last);
            controler.setDebugRunning();
            controler.setScriptLineError(4, "boom");
            controler.setScriptLine(2);
            controler.forceBrowserChange(1);
            controler.setEndScript();
            controler.stopDebugRunning();
            foreach (Window window in new[] { first, last })
            {
                Assert.Equal(new object[] { "error 4 boom", "line 2", "browser 1", "end" }, window.Calls.ToArray());
            }
            Assert.True(controler.hasRegisterPopUps("any"));
            Assert.Equal(new[] { 1 }, controler.getFormLocation());
        }

        /// <summary>
        /// Each message is queued with a trailing newline, so two script errors read "bad C#\nworse
        /// C#\n" while the macro queue holds its one message; the second Clear must bring both back
        /// to "".
        /// </summary>
        [Fact]
        public void UIControlerQueuesErrorsUntilCleared()
        {
            UIControler controler = UIControler.Create();
            controler.Clear();
            controler.setMacroErrors("bad macro");
            controler.setScriptErrors("bad C#");
            controler.setScriptErrors("worse C#");
            Assert.Equal("bad macro\n", controler.getMacroErrs());
            Assert.Equal("bad C#\nworse C#\n", controler.getScriptErrs());
            controler.Clear();
            Assert.Equal("", controler.getMacroErrs());
            Assert.Equal("", controler.getScriptErrs());
        }

        /// <summary>
        /// Outside a debug run a reported line locks until unLock. Inside a run the lock is checked
        /// only after stopDebugRunning, so the fact holds whether the line never locked or the stop
        /// released it.
        /// </summary>
        [Fact]
        public void AReportedLineLocksUntilUnlockedOutsideADebugRun()
        {
            UIControler controler = UIControler.Create();
            controler.setScriptLine(1);
            Assert.True(controler.getIsLocked());
            controler.unLock();
            Assert.False(controler.getIsLocked());
            controler.setDebugRunning();
            controler.setScriptLine(2);
            controler.stopDebugRunning();
            Assert.False(controler.getIsLocked());
        }

        /// <summary>
        /// A real page is loaded so o wraps a live paragraph. Descriptions read name = value;, with
        /// null spelled out and a browser object shown as its element's outer HTML; an unknown name
        /// gives "". The fact calls arrangeVariables between setting and reading.
        /// </summary>
        [Fact]
        public void VariablesAreDescribedByValueNullOrHtml()
        {
            string dir = Start.Folder("page.html", "<html><body><p id=\"a\">Ann</p></body></html>");
            AxWebBrowser browser = Start.Open(Path.Combine(dir, "page.html"));
            IHTMLElement paragraph = (IHTMLElement)((HTMLDocument)browser.Document).getElementsByTagName("p").item(0, 0);
            Hashtable variables = new Hashtable();
            variables.Add("x", 5);
            variables.Add("nothing", null);
            variables.Add("o", new SPBrowserObject(paragraph));
            UIControler controler = UIControler.Create();
            controler.setDebugVariables(variables);
            controler.arrangeVariables();
            Assert.Equal("x = 5;", controler.getVarDescription("x"));
            Assert.Equal("nothing = null;", controler.getVarDescription("nothing"));
            Assert.Equal("o = <p id=\"a\">Ann</p>;", controler.getVarDescription("o"));
            Assert.Equal("", controler.getVarDescription("unknown"));
        }

        /// <summary>
        /// A fresh controller reports the editor licence, and validateString refuses all three
        /// probes, of lengths 3, 26 and 17.
        /// </summary>
        [Fact]
        public void TheLicenceDefaultsToEditorAndShortOrUnequalReferencesAreRefused()
        {
            UIControler controler = UIControler.Create();
            Assert.Equal("editor", controler.getLicence());
            Assert.False(controler.validateString("abc"));
            Assert.False(controler.validateString("abcdefghijklmnopqrstuvwxyz"));
            Assert.False(controler.validateString(new string('a', 17)));
        }

        /// <summary>
        /// The ## lines declare o from findFromText and c from getCollectionFromTag, and the lists
        /// are then asked for by those names, with "Browser" for the browser's own commands. That
        /// list leaves out isBusyPrivate and executeSPBrowserFunction and is already in Array.Sort
        /// order. Each comment is the signature, a newline, then the description. An unknown name
        /// gives an empty queue.
        /// </summary>
        [Fact]
        public void CommandAndCommentListsFollowTheVariableType()
        {
            ScriptCreator creator = ScriptCreator.Create();
            creator.Clear();
            string errors = "";
            creator.setVariables(new Queue(new[] { "## o = browser.findFromText(\"p\", \"a\");", "## c = browser.getCollectionFromTag(\"a\");" }), ref errors);
            Queue browserCommands = creator.getCommandList("Browser");
            Assert.Contains("goToURL", browserCommands.ToArray());
            Assert.DoesNotContain("isBusyPrivate", browserCommands.ToArray());
            Assert.DoesNotContain("executeSPBrowserFunction", browserCommands.ToArray());
            object[] sorted = browserCommands.ToArray();
            Array.Sort(sorted);
            Assert.Equal(sorted, browserCommands.ToArray());
            Assert.Contains("doFill", creator.getCommandList("o").ToArray());
            Assert.Contains("bool doFill(string strFillValue)\nFill text forms with a specific string value.", creator.getCommentList("o").ToArray());
            Assert.Contains("moveNext", creator.getCommandList("c").ToArray());
            Assert.Contains("bool moveNext()\nGo to the next element in the collection. If the browser is on another page, goes back to the page containing the element.",
                creator.getCommentList("c").ToArray());
            Assert.Empty(creator.getCommandList("unknown"));
        }

        /// <summary>
        /// The library is looked for in the current directory, named ZENMERA plus the given name,
        /// so the fact moves into a fresh folder; the current directory belongs to the whole
        /// process, hence the restore in finally.
        /// </summary>
        [Fact]
        public void CreateAutomateDLLWritesItsLibrary()
        {
            string dir = Start.Folder();
            string oldDir = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            try
            {
                ScriptCreator creator = ScriptCreator.Create();
                creator.Clear();
                ScriptCompiler.Create().Clear();
                string errors = "";
                string[] script = { "int count = 5;", "## browser.goToURL(\"page.html\");", "Console.WriteLine(count);" };
                // The same lines are read twice, yet errors must still be empty after compiling
                // and building.
                creator.setVariables(new Queue(script), ref errors);
                creator.setVariables(new Queue(script), ref errors);
                creator.compileMacros();
                creator.createAutomateDLL("Library", ref errors);
                Assert.Equal("", errors);
                Assert.True(File.Exists(Path.Combine(dir, "ZENMERALibrary.dll")));
            }
            finally
            {
                Directory.SetCurrentDirectory(oldDir);
            }
        }

        /// <summary>
        /// Each add call appends one line starting "## " and ending " \n". addBO names its result
        /// BOobject plus a number, and the setValue, setRandomValue and doClick lines act on that
        /// object and assign to bool with the same number, which is read back from the line since
        /// it is not fixed.
        /// </summary>
        [Fact]
        public void ScriptRecorderWritesEachActionAsALine()
        {
            ScriptRecorder recorder = ScriptRecorder.getInstance();
            recorder.Clear();
            recorder.addGoToURL("page.html");
            recorder.addBO("browser.findFromText(\"p\", \"a\");");
            // The value comes out as a C# literal: say "hi" \o/ becomes "say \"hi\" \\o/".
            recorder.addSetValue("say \"hi\" \\o/");
            recorder.addRandomValue();
            recorder.addDoClick();
            recorder.addChangeBrowser(2);
            recorder.addGoBack();
            recorder.addGoForward();
            recorder.addFillForm();
            recorder.addPrintPage();
            recorder.disableCommercialPopUps();
            recorder.enableCommercialPopUps();
            string script = recorder.strGetScript();
            string[] lines = recorder.getLines();
            Assert.Equal(12, lines.Length);
            Assert.StartsWith("## browser.goToURL(\"page.html\");", lines[0]);
            Assert.Matches("^## BOobject(\\d+) = browser.findFromText\\(\"p\", \"a\"\\); \n$", lines[1]);
            string index = System.Text.RegularExpressions.Regex.Match(lines[1], "BOobject(\\d+)").Groups[1].Value;
            Assert.Equal("## bool" + index + " = BOobject" + index + ".setValue(\"say \\\"hi\\\" \\\\o/\"); \n", lines[2]);
            Assert.Equal("## bool" + index + " = BOobject" + index + ".setRandomValue(); \n", lines[3]);
            Assert.Equal("## bool" + index + " = BOobject" + index + ".doClick(); \n", lines[4]);
            Assert.Equal("## browser.changeCurrentBrowser(2); \n", lines[5]);
            Assert.StartsWith("## browser.Back();", lines[6]);
            Assert.StartsWith("## browser.Forward();", lines[7]);
            Assert.StartsWith("## browser.fillCurrentForm();", lines[8]);
            Assert.StartsWith("## browser.printCurrentPage();", lines[9]);
            Assert.StartsWith("## browser.KillCommercialPopUps(true);", lines[10]);
            Assert.StartsWith("## browser.KillCommercialPopUps(false);", lines[11]);
            // The script is each line followed by " \n"; as each line already ends in " \n",
            // consecutive lines are parted by " \n \n".
            Assert.Equal(string.Join(" \n", lines) + " \n", script);
            // getLines still gave the twelve lines after the first strGetScript, but a second
            // strGetScript returns "", and Clear empties the lines too.
            Assert.Equal("", recorder.strGetScript());
            recorder.addGoBack();
            recorder.Clear();
            Assert.Empty(recorder.getLines());
        }

        /// <summary>
        /// ToString prints only the start tag with attributes in insertion order: a null value
        /// prints the bare name, an empty one prints title="". Lookup ignores case. A missing name
        /// gives -1 from IndexOf but throws from FindByName.
        /// </summary>
        [Fact]
        public void HtmlParserElementsPrintAsTheirCommentsSay()
        {
            HtmlElement link = new HtmlElement("a");
            link.Attributes.Add(new HtmlAttribute("href", "x.html"));
            link.Attributes.Add(new HtmlAttribute("checked", null));
            link.Attributes.Add(new HtmlAttribute("title", ""));
            link.Nodes.Add(new HtmlText("Go"));
            Assert.Equal("<a href=\"x.html\" checked title=\"\">", link.ToString());
            Assert.Equal("Go", link.Nodes[0].ToString());
            Assert.Equal("x.html", link.Attributes["HREF"].Value);
            Assert.Equal(1, link.Attributes.IndexOf("Checked"));
            Assert.Equal(-1, link.Attributes.IndexOf("id"));
            Assert.Throws<ArgumentOutOfRangeException>(() => link.Attributes.FindByName("id"));
        }

        /// <summary>
        /// cleanString drops tab, CR, LF and NUL, and TrimSpaces removes inner spaces too. IsQuoted
        /// needs only the opening quote, and on false hands the text back unchanged. An empty
        /// string counts as one line, and getLine counts from 1, giving "" for 0 or past the end.
        /// </summary>
        [Fact]
        public void StringCommandsCleanSplitAndReadLines()
        {
            Assert.Equal("abc", stringCommands.cleanString("a\tb\r\nc\0"));
            Assert.Equal("abc", stringCommands.TrimSpaces(" a b c "));
            string unquoted;
            Assert.True(stringCommands.IsQuoted("\"abc\"", out unquoted));
            Assert.Equal("abc", unquoted);
            Assert.True(stringCommands.IsQuoted("\"abc", out unquoted));
            Assert.Equal("abc", unquoted);
            Assert.False(stringCommands.IsQuoted("abc", out unquoted));
            Assert.Equal("abc", unquoted);
            Assert.Equal(1, stringCommands.countLines(""));
            Assert.Equal(3, stringCommands.countLines("a\nb\nc"));
            Assert.Equal("b", stringCommands.getLine("a\nb\nc", 2));
            Assert.Equal("", stringCommands.getLine("a\nb\nc", 0));
            Assert.Equal("", stringCommands.getLine("a\nb\nc", 4));
        }

        /// <summary>
        /// UTF8Encoding(true) writes a byte order mark, UTF8Encoding(false) none, and
        /// Encoding.Unicode the UTF-16 little-endian mark; a file without a mark gives
        /// Encoding.Default.
        /// </summary>
        [Fact]
        public void FileEncodingComesFromTheByteOrderMark()
        {
            string dir = Start.Folder();
            File.WriteAllText(Path.Combine(dir, "utf8.txt"), "x", new UTF8Encoding(true));
            File.WriteAllText(Path.Combine(dir, "unicode.txt"), "x", Encoding.Unicode);
            File.WriteAllText(Path.Combine(dir, "plain.txt"), "x", new UTF8Encoding(false));
            Assert.Equal(Encoding.UTF8, stringCommands.GetFileEncoding(Path.Combine(dir, "utf8.txt")));
            Assert.Equal(Encoding.Unicode, stringCommands.GetFileEncoding(Path.Combine(dir, "unicode.txt")));
            Assert.Equal(Encoding.Default, stringCommands.GetFileEncoding(Path.Combine(dir, "plain.txt")));
        }

        /// <summary>
        /// Type and name come from a bare declaration or one with an initializer. A call with a
        /// spaced argument is no declaration, and NoSuchType is refused despite declaration form.
        /// </summary>
        [Fact]
        public void VariableDeclarationsAreTakenWithTheirTypeAndName()
        {
            string type, name;
            Assert.True(stringCommands.isCommand_VariableDeclaration("SPBrowserObject o;", out type, out name));
            Assert.Equal("SPBrowserObject", type);
            Assert.Equal("o", name);
            Assert.True(stringCommands.isCommand_VariableDeclaration("Hashtable table = new Hashtable();", out type, out name));
            Assert.Equal("table", name);
            Assert.True(stringCommands.isCommand_VariableDeclaration("int count = 5;", out type, out name));
            Assert.Equal("count", name);
            Assert.False(stringCommands.isCommand_VariableDeclaration("Console.WriteLine(\"a b\");", out type, out name));
            Assert.False(stringCommands.isCommand_VariableDeclaration("NoSuchType x;", out type, out name));
            Assert.Equal("System.Collections.Hashtable", CSharpAutoComplete.Create().getFullPathType("Hashtable"));
        }

        /// <summary>
        /// varValues is cleared, then each queued name is added with the variable itself as value,
        /// the Add calls run together with no separator.
        /// </summary>
        [Fact]
        public void VarHashtableAddsEachDeclaredVariable()
        {
            Assert.Equal("varValues.Clear(); \nvarValues.Add(\"x\",x);varValues.Add(\"y\",y);",
                strScriptGenerator.getVarHashtable(new Queue(new[] { "x", "y" }), new Hashtable()));
        }

        /// <summary>
        /// Slot 0 names the form: BROWSER.F() puts the call in slot 1 and method in 4;
        /// OA=BROWSER.F() puts target in 1 and call in 2; OA=OB.F() puts target, object and call in
        /// 1 to 3. Macro lines give MACRO CMD with subcommand and argument in 1 and 2, include
        /// becoming a using line with two spaces. Plain C# has null in slot 0 and itself in 5.
        /// </summary>
        [Fact]
        public void CommandPatternsAreRecognised()
        {
            string[] call = SourceParser.getCommandPattern("## browser.goToURL(\"a\");");
            Assert.Equal(new[] { "BROWSER.F()", "goToURL(\"a\");", null, null, "goToURL" }, new[] { call[0], call[1], call[2], call[3], call[4] });
            string[] assign = SourceParser.getCommandPattern("## t = browser.getHTML();");
            Assert.Equal(new[] { "OA=BROWSER.F()", "t", "getHTML();", "getHTML" }, new[] { assign[0], assign[1], assign[2], assign[4] });
            string[] onObject = SourceParser.getCommandPattern("## x = o.getText();");
            Assert.Equal(new[] { "OA=OB.F()", "x", "o", "getText();", "getText" }, new[] { onObject[0], onObject[1], onObject[2], onObject[3], onObject[4] });
            string[] interval = SourceParser.getCommandPattern("## macro interval 500");
            Assert.Equal(new[] { "MACRO CMD", "MACRO INTERVAL", "500" }, new[] { interval[0], interval[1], interval[2] });
            string[] include = SourceParser.getCommandPattern("## macro include System.IO;");
            Assert.Equal(new[] { "MACRO CMD", "MACRO USING PACKAGE", "using  System.IO;" }, new[] { include[0], include[1], include[2] });
            string[] plain = SourceParser.getCommandPattern("int x = 1;");
            Assert.Equal(new[] { null, "int x = 1;" }, new[] { plain[0], plain[5] });
            // Empty lines pass, as does ## after spaces without a following space; any other line,
            // and bare ##, fail.
            Assert.True(SourceParser.isScriptConform(new[] { "## a();", "", "   ##b" }));
            Assert.False(SourceParser.isScriptConform(new[] { "## a();", "// comment" }));
            Assert.False(SourceParser.isScriptConform(new[] { "##" }));
        }

        [Fact]
        public void SourceHandlerDropsCommentsAndPreparesTheFirstPass()
        {
            Assert.Equal(new[] { "a", "", "b  c", "" }, SourceHandler.deleteComments(new[] { "a", "  // note", "b /* x", "y */ c" }));
            // Plugins are closed in finally so a failed assertion leaves none loaded. In the
            // result the getHTML line loses its ## and keeps a leading space, ## of the macro line
            // becomes //, both getEmails lines are commented out whole, and plain C# passes
            // unchanged.
            Plugins.FindPlugins();
            try
            {
                Assert.Equal(" t = browser.getHTML();\n//  macro interval 5\n// ## m = browser.getEmails();\n// ## browser.getEmails();\nint x;\n",
                    SourceHandler.prepareSourceFirstPassCompilation(new[] { "## t = browser.getHTML();", "## macro interval 5", "## m = browser.getEmails();", "## browser.getEmails();", "int x;" }));
            }
            finally
            {
                Plugins.ClosePlugins();
            }
        }
    }
}
