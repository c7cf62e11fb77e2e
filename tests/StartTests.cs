/*
 * Tests each mode of the program's start as a user runs it: running a script, the messages for bad
 * commands, C# errors and exceptions, stepping with -debug, -check and -build. Page writes a
 * two-paragraph page titled "Team", GoTo gives the script line that opens it, and Wait polls a
 * condition for up to about 20 seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace FenvoNex.Tests
{
    /// <summary>
    /// Each mode of the start, as a user runs it.
    /// </summary>
    public class StartTests
    {
        private static string Page()
        {
            return Start.Folder("page.html", "<html><head><title>Team</title></head><body><p id='a'>Ann</p><p>Bob</p></body></html>");
        }

        internal static string GoTo(string dir)
        {
            // A verbatim string keeps the backslashes of a Windows path from being read as
            // escapes.
            return "## browser.goToURL(@\"" + Path.Combine(dir, "page.html") + "\");";
        }

        [Fact]
        public void RunsAScriptOnALocalPage()
        {
            string dir = Page();
            int exitCode;
            // Plain C# blocks, a blank line and a lone "##" mix with commands, and variables set
            // by commands stay in scope for later C# lines.
            string output = Start.Script(out exitCode, dir,
                GoTo(dir),
                "int points = 1;",
                "if (points > 0) {",
                "    points = points + 1;",
                "}",
                "            ",
                "##          ",
                "## name = browser.getCurrentPageName();",
                "## bob = browser.findFromText(\"p\", \"Bo\");",
                "Console.WriteLine(\"Page \" + name + \" has \" + bob.getText() + \" and \" + points);");
            // findFromText matches part of a paragraph's text, so "Bo" finds Bob.
            Assert.Contains("Page Team has Bob and 2", output);
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void ReportsAnUnknownCommandAsAMacroError()
        {
            string dir = Page();
            string output = Start.Script(dir, GoTo(dir), "## x = browser.noSuchCommand();");
            Assert.Contains("Could not identify the function noSuchCommand", output);
        }

        [Fact]
        public void ReportsACSharpErrorInACommandWithItsLine()
        {
            string dir = Page();
            int exitCode;
            // The empty second line puts the failing command on the script's third line, and a
            // compile error gives exit code 1.
            string output = Start.Script(out exitCode, dir, GoTo(dir), "", "## browser.goToURL(unknownName);");
            Assert.Contains("unknownName' does not exist in the current context in line 3", output);
            Assert.Equal(1, exitCode);
            // dispose on an instance made from null returns false.
            Assert.False(new ScriptInstance(null).dispose());
        }

        [Fact]
        public void ReportsAnExceptionInACommandWithItsLine()
        {
            string dir = Page();
            string output = Start.Script(dir, GoTo(dir),
                "## nobody = browser.findFromText(\"p\", \"Zed\");",
                "## text = nobody.getText();",
                "Console.WriteLine(\"still running\");");
            // The exception is reported with the script line it came from, and the lines after it
            // still run.
            Assert.Contains("Error in line 3: Object reference not set", output);
            Assert.Contains("still running", output);
        }

        [Fact]
        public void DebugShowsEachLineWithTheVariablesAndWaitsForEnter()
        {
            string dir = Page();
            File.WriteAllLines(Path.Combine(dir, "s.txt"), new[] {
                GoTo(dir),
                "int count = 5;",
                "## name = browser.getCurrentPageName();",
                "Console.WriteLine(\"name is \" + name);" });
            using (Running run = new Running("-debug", Path.Combine(dir, "s.txt")))
            {
                // Debug pauses after showing a line; without Enter, no later line is shown.
                Assert.True(Wait(() => run.Output.ToString().Contains("Line 1")));
                Thread.Sleep(1500);
                Assert.DoesNotContain("Line 3", run.Output.ToString());
                run.Enter.Give();
                Assert.True(Wait(() => run.Output.ToString().Contains("name = null;")));
                // Per these checks, the plain C# line runs without a stop, and at the next command
                // the variables are listed with their current values: name is still null because
                // that command has not run yet.
                Assert.Contains("Line 3\n    count = 5;\n    name = null;\n", run.Output.ToString());
                Assert.DoesNotContain("name is", run.Output.ToString());
                run.Enter.Give();
                Assert.True(run.Thread.Join(20000));
                Assert.Contains("name is Team", run.Output.ToString());
            }
        }

        [Fact]
        public void CheckReportsTheErrorLineOfTheScript()
        {
            string dir = Page();
            // The third line assigns the command's result to an int, so -check reports that line's
            // text and number and exits with 1.
            File.WriteAllLines(Path.Combine(dir, "s.txt"), new[] { GoTo(dir), "## name = browser.getCurrentPageName();", "int n = name;" });
            int exitCode;
            string output = Start.Run(out exitCode, "-check", Path.Combine(dir, "s.txt"));
            Assert.Contains("Line Text: int n = name;", output);
            Assert.Contains("Line Number: 3", output);
            Assert.Equal(1, exitCode);
        }

        [Fact]
        public void BuildWritesAProgramThatRunsTheScriptOnItsOwn()
        {
            string dir = Page();
            File.WriteAllLines(Path.Combine(dir, "s.txt"), new[] {
                GoTo(dir),
                "## ann = browser.findFromText(\"p\", \"An\");",
                "Console.WriteLine(\"built found \" + ann.getText());" });
            int exitCode;
            Start.Run(out exitCode, "-build", "BuiltScript", Path.Combine(dir, "s.txt"));
            Assert.Equal(0, exitCode);
            // Where the program writes it: the test host's base folder may lack its final slash.
            string exe = AppDomain.CurrentDomain.BaseDirectory + "BuiltScript.exe";
            File.Delete(AppDomain.CurrentDomain.BaseDirectory + "Other.exe");
            // Given a name with folders in it, the program is still written as Other.exe in the
            // base folder.
            ScriptCreator.Create().createAutomateExe(new strAutomateSource().getReadySource(), "folder\\sub\\Other");
            Assert.True(File.Exists(AppDomain.CurrentDomain.BaseDirectory + "Other.exe"));
            File.WriteAllLines(Path.Combine(dir, "bad.txt"), new[] { GoTo(dir), "int n = unknownName;" });
            Assert.Contains("Error Description: The name `unknownName' does not exist", Start.Run(out exitCode, "-build", "BadScript", Path.Combine(dir, "bad.txt")));
            Assert.Equal(1, exitCode);
            // The built program runs under mono, and MONO_PATH points at the folder of the
            // program's assembly so it can be loaded there.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\"");
            info.EnvironmentVariables["MONO_PATH"] = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process program = Process.Start(info))
            {
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                Assert.Contains("built found Ann", output);
            }
        }

        /// <summary>
        /// Checks every 100 ms, at most 200 times, then returns the last result of the condition.
        /// </summary>
        internal static bool Wait(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }
    }
}
