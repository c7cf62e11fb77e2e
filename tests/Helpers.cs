/*
 * Test helpers that drive the program's entry point as a user would and capture what it prints.
 * Run swaps Console.Out for a buffer around one call to Program.Main. Script and Folder build the
 * temp files that call needs. Running instead keeps the program going on its own thread, with
 * Console.Out and Console.In swapped until Dispose, and feeds Enter presses through WaitingReader.
 * TestServer answers HTTP requests on loopback from a path-to-content table, with one path that
 * needs basic authentication and one that always answers 407.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FenvoNex.Tests
{
    /// <summary>
    /// Runs the program's start as a user would, in this process, and gives what it printed.
    /// </summary>
    public static class Start
    {
        /// <summary>
        /// Output is captured only for this one call, and the buffer is read after the old writer
        /// is back in place; if Main throws, the exception propagates and no text is returned.
        /// </summary>
        public static string Run(out int exitCode, params string[] args)
        {
            StringWriter output = new StringWriter();
            TextWriter oldOut = Console.Out;
            // The synchronized wrapper serializes writes, so threads the program starts can print
            // into the same buffer at once.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                exitCode = Program.Main(args);
            }
            finally
            {
                // Restoring in finally keeps a throwing Main from leaving later tests printing
                // into this buffer.
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        /// <summary>
        /// Runs script (its lines) on the three browsers and gives what it printed.
        /// </summary>
        public static string Script(string dir, params string[] lines)
        {
            int exitCode;
            return Script(out exitCode, dir, lines);
        }

        /// <summary>
        /// Writes the lines to script.txt in dir, replacing any earlier script there, and passes
        /// that file's path as the only argument.
        /// </summary>
        public static string Script(out int exitCode, string dir, params string[] lines)
        {
            string file = Path.Combine(dir, "script.txt");
            File.WriteAllLines(file, lines);
            return Run(out exitCode, file);
        }

        /// <summary>
        /// A browser control showing page.
        /// </summary>
        public static AxSHDocVw.AxWebBrowser Open(string page)
        {
            AxSHDocVw.AxWebBrowser browser = new AxSHDocVw.AxWebBrowser();
            // Navigate2 takes every argument by ref as object, so the page is boxed and one null
            // local fills the flags, target frame, post data and headers slots.
            object url = page, none = null;
            browser.Navigate2(ref url, ref none, ref none, ref none, ref none);
            return browser;
        }

        /// <summary>
        /// A fresh folder holding the given files (name, content).
        /// </summary>
        public static string Folder(params string[] namesAndContents)
        {
            // The "N" format gives a GUID's 32 hex digits without hyphens, so each call makes a
            // new folder under the temp path; nothing here removes it.
            string dir = Path.Combine(Path.GetTempPath(), "fenvonex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Arguments are read in pairs, so with three arguments i=0 writes one file, then 2+1<3
            // fails and the unpaired last name is skipped.
            for (int i = 0; i + 1 < namesAndContents.Length; i += 2)
            {
                File.WriteAllText(Path.Combine(dir, namesAndContents[i]), namesAndContents[i + 1]);
            }
            return dir;
        }
    }

    /// <summary>
    /// The start running on its own thread, its console output read and its Enter given by the
    /// test.
    /// </summary>
    public class Running : IDisposable
    {
        public readonly StringWriter Output = new StringWriter();
        public readonly WaitingReader Enter = new WaitingReader();
        public readonly Thread Thread;
        /// <summary>
        /// Field initializers run before the constructor body, so these capture the console streams
        /// in place before they are swapped.
        /// </summary>
        private readonly TextWriter oldOut = Console.Out;
        private readonly TextReader oldIn = Console.In;

        public Running(params string[] args)
        {
            // Both streams are swapped before the thread starts, so the program's first output and
            // first ReadLine already use the test's writer and reader.
            Console.SetOut(TextWriter.Synchronized(Output));
            Console.SetIn(Enter);
            // Main's exit code is dropped; the test reads Output and joins Thread instead.
            Thread = new Thread(() => Program.Main(args));
            Thread.Start();
        }

        public void Dispose()
        {
            Console.SetOut(oldOut);
            Console.SetIn(oldIn);
        }
    }

    /// <summary>
    /// A console input whose lines come only when the test gives them.
    /// </summary>
    public class WaitingReader : TextReader
    {
        /// <summary>
        /// The count starts at 0, so every ReadLine blocks until a Give; at most 100 unconsumed
        /// Gives can be held, and one more makes Release throw.
        /// </summary>
        private readonly Semaphore lines = new Semaphore(0, 100);

        public void Give()
        {
            lines.Release();
        }

        public override string ReadLine()
        {
            lines.WaitOne();
            // Each given line is empty, standing for a bare press of Enter.
            return "";
        }
    }

    /// <summary>
    /// An HTTP server on 127.0.0.1: pages by path, one path behind basic authentication (user
    /// "user", password "secret"), one answering 407, others 404.
    /// </summary>
    public class TestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> pages = new Dictionary<string, string>();
        public readonly int Port;

        public TestServer()
        {
            // Binding port 0 lets the OS choose a free loopback port; the probe is stopped so
            // HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            // A background thread does not keep the process alive after the tests end.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url(string path)
        {
            return "http://127.0.0.1:" + Port + "/" + path;
        }

        public TestServer Page(string path, string content)
        {
            // The key gets a leading slash so it matches Request.Url.AbsolutePath in Serve; adding
            // a path again replaces its content.
            pages["/" + path] = content;
            return this;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request comes; once Dispose stops the listener it
                    // throws, which ends this loop.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string path = context.Request.Url.AbsolutePath;
                string content;
                // Any Authorization header other than Basic with "user:secret" in base64,
                // including none, gets 401 and a challenge. A matching header falls through to the
                // page table, so private.html must still be added with Page or it answers 404.
                if (path == "/private.html" && context.Request.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:secret")))
                {
                    context.Response.StatusCode = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"test\"");
                    content = "";
                }
                else if (path == "/proxy.html")
                {
                    // This path answers 407 with an empty body even if a page was added under it.
                    context.Response.StatusCode = 407;
                    content = "";
                }
                else if (pages.TryGetValue(path, out content))
                {
                    context.Response.StatusCode = 200;
                }
                else
                {
                    context.Response.StatusCode = 404;
                    content = "missing";
                }
                byte[] body = Encoding.UTF8.GetBytes(content);
                // The length is set before the body is written.
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
