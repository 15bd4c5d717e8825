using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace BraneRen.Tests
{
    /// <summary>
    /// Runs the built program as a user does (dotnet BraneRen.dll &lt;folder&gt;) on a temporary copy
    /// of a config folder, with the stub sites served on 127.0.0.1 at a free port.
    /// </summary>
    public sealed class GrabberRun : IDisposable
    {
        /// <summary>
        /// FindRoot walks up the parent folders of the test binary until it finds one holding
        /// BraneRen.slnx.
        /// </summary>
        public static readonly string Root = FindRoot();
        public string Folder { get; }
        public int Port { get; }
        public int ExitCode { get; private set; }
        public string Output { get; private set; }

        private readonly HttpListener listener = new HttpListener();
        private readonly Thread server;
        private readonly string site;

        public GrabberRun(string example = "example", string site = "stubtv")
        {
            this.site = Path.Combine(Root, "stubs", site);
            // A new GUID-named folder for each instance keeps tests from seeing each other's
            // guides, logs or robots files.
            Folder = Path.Combine(Path.GetTempPath(), "braneren-" + Guid.NewGuid().ToString("N"));
            CopyFolder(Path.Combine(Root, example), Folder);
            Port = FreePort();
            // Files that do not contain the stub address are left untouched; every other file has
            // each occurrence replaced.
            foreach (string file in Directory.GetFiles(Folder, "*", SearchOption.AllDirectories))
            {
                string text = File.ReadAllText(file);
                if (text.Contains("127.0.0.1:8642")) File.WriteAllText(file, text.Replace("127.0.0.1:8642", "127.0.0.1:" + Port));
            }
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            // The thread is a background thread, so a serving loop still blocked in GetContext
            // does not keep the test process alive.
            server = new Thread(Serve) { IsBackground = true };
            server.Start();
        }

        /// <summary>Sets the config's mode letters (the run always adds ~ and #: no waits, no upload).</summary>
        public GrabberRun Mode(string letters)
        {
            string config = Path.Combine(Folder, "LorveTro++.config.xml");
            // Whatever letters the config had are replaced. For example, Mode("dvmn") writes
            // <mode>~#dvmn</mode>.
            File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "<mode>[^<]*</mode>", "<mode>~#" + letters + "</mode>"));
            return this;
        }

        /// <summary>Runs the built program, or the copy of it at program.</summary>
        public GrabberRun Run(string folder = null, string program = null)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(program ?? Path.Combine(AppContext.BaseDirectory, "BraneRen.dll"));
            start.ArgumentList.Add(folder ?? Folder);
            using (Process p = Process.Start(start))
            {
                // Stderr is read asynchronously while stdout is read to the end, because reading
                // both pipes one after the other can deadlock when the child fills the unread one.
                var error = p.StandardError.ReadToEndAsync();
                Output = p.StandardOutput.ReadToEnd() + error.Result;
                // After 180000 ms (three minutes) the whole process tree is killed and the
                // captured output goes into the TimeoutException.
                if (!p.WaitForExit(180000)) { p.Kill(true); throw new TimeoutException(Output); }
                ExitCode = p.ExitCode;
            }
            return this;
        }

        public string File_(string name) { return File.ReadAllText(Path.Combine(Folder, name)); }
        public string Log { get { return File_("LorveTro++.log.txt"); } }

        public System.Xml.XmlDocument Xml(string name)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(File_(name));
            return doc;
        }

        /// <summary>Serves the stub site's files, as python3 -m http.server does for the README example.</summary>
        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener; returning here ends the
                // thread.
                try { context = listener.GetContext(); } catch (Exception) { return; }
                // Trimming the leading slash makes Path.Combine append the URL path to the site
                // folder instead of treating it as rooted. For example, /private/x.htm maps to
                // <site>/private/x.htm.
                string path = Path.Combine(site, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
                if (File.Exists(path))
                {
                    byte[] body = File.ReadAllBytes(path);
                    context.Response.ContentType = "text/html; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else context.Response.StatusCode = 404;
                // Closing sends the response, whether it is the file body or the bare 404.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
            // An IOException while deleting is swallowed, so the temporary folder can be left
            // behind.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        private static string FindRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "BraneRen.slnx"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            // Binding to port 0 lets the system choose a free port; the port is read back, and the
            // listener stopped, so HttpListener can bind it.
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Copies the config folder without what an earlier run of the README example wrote there.</summary>
        private static void CopyFolder(string from, string to)
        {
            // The pattern is matched against the end of each full path, so guides, the log,
            // cookies, robots files, the debug page and channel lists are not copied.
            Regex written = new Regex(@"(guide.*\.xml|LorveTro\+\+\.log\.txt|hot_cookies\.txt|\.robots|html\.source\.htm|\.channels\.xml)$");
            Directory.CreateDirectory(to);
            // Each path is mapped into the copy by replacing the source root with the target root.
            foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dir.Replace(from, to));
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                if (!written.IsMatch(file)) File.Copy(file, file.Replace(from, to));
        }
    }
}
