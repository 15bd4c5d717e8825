/*
 * Runs the grabber against StubReq, an in-process HTTP site that checks every request as a strict
 * site would, and against a small FTP loop, then judges each run by the written guide.xml and by
 * the stub's Served and Refused lists. Each test builds a GrabberRun from a config folder. Start
 * points every file in that copy at the stub's port, and Edit patches single strings. Run comes
 * last, so all edits must happen before it. Titles returns the programme titles in document order,
 * so the assertions check order as well as content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

namespace BraneRen.Tests
{
    /// <summary>
    /// What a site may ask of the requests (headers, POST, post_back, url_preload, subpage, compression,
    /// cookies, credentials, proxy, ftp), file: pages, the channel list and the set operation with
    /// type=run. The config folders are tests/BraneRen.Tests/requests, channels and local.
    /// </summary>
    public class RequestTests
    {
        /// <summary>
        /// Config folder for most tests here; the channel-list and local tests pass their own
        /// folders to GrabberRun.
        /// </summary>
        private const string Requests = "tests/BraneRen.Tests/requests";

        [Fact]
        public void Requests_PreloadThenPostWithHeadersPerSubpage_Compressed()
        {
            using (StubReq site = new StubReq())
            {
                // gzip, then deflate: the program reads what the Content-Encoding names
                foreach (string encoding in new[] { "gzip", "deflate" })
                {
                    // The stub reads Compression on every request, so switching it between runs
                    // changes both the Accept-Encoding it demands and the encoding it sends back.
                    site.Compression = encoding;
                    using (GrabberRun run = Start(Requests, site).Run())
                    {
                        Assert.True(run.ExitCode == 0, run.Output);
                        Assert.Empty(site.Refused);
                        // Titles come from guide.xml in document order, so this checks that both
                        // parts of the day were grabbed and kept in order.
                        Assert.Equal(new[] { "Early News", "Morning Desk", "Lunch Report", "Evening News", "Late Talk" }, Titles(run));
                        // Only an accepted POST gets its form body appended to the Served entry,
                        // so this proves the pm part was posted with channel, day, part and
                        // account fields.
                        Assert.Contains("POST /guide channel=news&day=0&part=pm&user=viewer", site.Served);
                    }
                }
            }
        }

        [Fact]
        public void Subpages_AnEmptyOneEndsTheChannelDay_LetterPartsPostTheirUrlPart()
        {
            using (StubReq site = new StubReq())
            {
                // the part "off" comes back empty: each channel keeps its morning, the next channel is grabbed
                using (GrabberRun run = Start(Requests, site))
                {
                    Edit(run, "siteini.user/stubreq.ini", "{list|am|pm}", "{list|am|off|pm}");
                    // A second channel with the same site_id but another xmltv_id makes the news
                    // pages be grabbed twice, which gives the repeated pair of titles below.
                    Edit(run, "LorveTro++.config.xml", "</settings>", "<channel update=\"i\" site=\"stubreq\" site_id=\"news\" xmltv_id=\"News2.stubreq\">Stub News 2</channel></settings>");
                    run.Run();
                    Assert.True(run.ExitCode == 0, run.Output);
                    // Two titles per channel: the empty "off" page stops each day before the pm
                    // part is requested.
                    Assert.Equal(new[] { "Early News", "Morning Desk", "Early News", "Morning Desk" }, Titles(run));
                }

                // parts "a" + m, n, ...: the postdata gets the part of the url; the part "an" holds the stop string
                using (GrabberRun run = Start(Requests, site))
                {
                    Edit(run, "siteini.user/stubreq.ini", "{list|am|pm}", "{letter|a|m|No more parts}");
                    run.Run();
                    Assert.True(run.ExitCode == 0, run.Output);
                    Assert.Equal(new[] { "Early News", "Morning Desk" }, Titles(run));
                    // The stub records a POST only when the matching day<day>-<part>.html exists,
                    // so this entry shows the part "an" reached the form body and matched a file.
                    Assert.Contains("POST /guide channel=news&day=0&part=an&user=viewer", site.Served);
                }
            }
        }

        [Fact]
        public void PostBack_WithoutPreload_PostsTheViewStateWithTheIndexHeaders()
        {
            using (StubReq site = new StubReq())
            using (GrabberRun run = Start(Requests, site))
            {
                // the guide's address first gives the form, whose day is posted back
                string ini = "siteini.user/stubreq.ini";
                // The "* " prefix takes the preload line out of use, so the first guide request is
                // the plain GET that returns the form.
                Edit(run, ini, "url_preload", "* url_preload");
                Edit(run, ini, "method=POST|", "method=POST_BACK|");
                Edit(run, ini, "day='urldate'", "day='index_variable_element'");
                // The scrub reads the value of the name="day" input from the form page; Check
                // serves start.html for a GET of /guide.
                Edit(run, ini, "urldate.format", "index_variable_element.scrub {single|name=\"day\" value=\"||\"|\"}\nurldate.format");
                run.Run();
                Assert.True(run.ExitCode == 0, run.Output);
                Assert.Empty(site.Refused);
                // Skip(1) steps over the first served entry; the next two must be the form GET
                // followed immediately by the posted-back day.
                Assert.Equal(new[] { "GET /guide", "POST /guide channel=news&day=0&part=am&user=viewer" }, site.Served.Skip(1).Take(2));
                Assert.Equal(5, Titles(run).Length);
            }
        }

        [Fact]
        public void CookiesAndCredentials_MissingOrExpired()
        {
            using (StubReq site = new StubReq())
            {
                // no credentials for the site: user and password '??', which the site refuses
                using (GrabberRun run = Start(Requests, site))
                {
                    // Removing the credentials element leaves the grabber with '??' as user and
                    // password.
                    Edit(run, "LorveTro++.config.xml", "<credentials user=\"viewer\" password=\"secret7\">stubreq</credentials>", "");
                    run.Run();
                    Assert.True(run.ExitCode == 0, run.Output);
                    Assert.Contains("no credentials with site_id - stubreq - in " + Path.Combine(run.Folder, "LorveTro++.config.xml"), run.Log);
                    // Check appends the decoded Basic account to its refusal, so '??:??' shows the
                    // placeholder pair was actually sent.
                    Assert.Contains("wrong user or password ??:??", site.Refused);
                    Assert.Empty(Titles(run));
                }
                // All three runs share one stub and its Refused list, so it is emptied before the
                // run that asserts it stays empty.
                site.Refused.Clear();

                // an expired cookie is renewed in the cookie file (the old one kept as .old) and sent
                using (GrabberRun run = Start(Requests, site))
                {
                    // Puts a fixed nonzero expiry in front of the session cookie name in place of
                    // 0.
                    Edit(run, "stubreq.cookies.txt", "\t0\tsession", "\t1700000000\tsession");
                    run.Run();
                    Assert.True(run.ExitCode == 0, run.Output);
                    Assert.Contains("Cookie expired for stubreq", run.Log);
                    Assert.Contains("\t1700000000\tsession", run.File_("stubreq.cookies.txt.old"));
                    // Splitting the whole file on tabs and taking index 4 reads the expiry column
                    // of the first cookie line (domain, flag, path, secure, expiry, name, value),
                    // as long as no tab comes earlier in the file.
                    long renewed = long.Parse(run.File_("stubreq.cookies.txt").Split('\t')[4]);
                    Assert.True(renewed > DateTimeOffset.UtcNow.ToUnixTimeSeconds(), renewed.ToString());
                    Assert.Empty(site.Refused);
                    Assert.Equal(5, Titles(run).Length);
                }

                // without its cookie file the channel is not updated
                using (GrabberRun run = Start(Requests, site))
                {
                    // With the cookie file gone, the channel is skipped instead of being requested
                    // without a session.
                    File.Delete(Path.Combine(run.Folder, "stubreq.cookies.txt"));
                    run.Run();
                    Assert.True(run.ExitCode == 0, run.Output);
                    Assert.Contains("loadcookie failed! ... cannot update this channel", run.Log);
                    Assert.Empty(Titles(run));
                }
            }
        }

        [Fact]
        public void Cookies_PreloadCookieJoinsTheCookieFile()
        {
            // PreloadCookie makes the stub set an "opened" cookie on the start page and demand it
            // back on the POST, so five titles mean the grabber sent it together with the file's
            // session cookie.
            using (StubReq site = new StubReq { PreloadCookie = true })
            using (GrabberRun run = Start(Requests, site).Run())
            {
                Assert.True(run.ExitCode == 0, run.Output);
                Assert.Empty(site.Refused);
                Assert.Equal(5, Titles(run).Length);
            }
        }

        [Fact]
        public void Ftp_IndexPageWithTheConfigCredentials()
        {
            // Port 0 lets the OS pick a free port; the server thread is a background thread so it
            // cannot keep the test process alive.
            TcpListener ftp = new TcpListener(IPAddress.Loopback, 0);
            ftp.Start();
            List<string> commands = new List<string>();
            new Thread(() => ServeFtp(ftp, commands)) { IsBackground = true }.Start();
            // No stub is started; the ini's url lines are replaced with the ftp address below.
            using (GrabberRun run = new GrabberRun(Requests, "stubreq"))
            {
                string ini = Path.Combine(run.Folder, "siteini.user", "stubreq.ini");
                // Drops every url_ and subpage line and appends one ftp url_index plus a
                // credentials header that takes user and password from the config.
                File.WriteAllLines(ini, File.ReadAllLines(ini).Where(l => !l.StartsWith("url_") && !l.StartsWith("subpage")).Concat(new[] {
                    "url_index {url|ftp://127.0.0.1:" + ((IPEndPoint)ftp.LocalEndpoint).Port + "/news/day0-am.html}",
                    "url_index.headers {credentials='config_credentials_user','config_credentials_password'}" }));
                run.Run();
                // Stopping the listener makes AcceptTcpClient throw SocketException, which ends
                // ServeFtp.
                ftp.Stop();
                Assert.True(run.ExitCode == 0, run.Output);
                // commands is filled by the server thread; its first two entries are the login,
                // which must carry the config's account.
                Assert.Equal(new[] { "USER viewer", "PASS secret7" }, commands.Take(2));
                Assert.Equal(new[] { "Early News", "Morning Desk" }, Titles(run));
            }
        }

        [Fact]
        public void Proxy_CarriesEveryRequestWithItsCredentials()
        {
            // With ViaProxy the stub is also the proxy, so the proxy address added below is the
            // stub's own port.
            using (StubReq site = new StubReq { ViaProxy = true })
            using (GrabberRun run = Start(Requests, site))
            {
                Edit(run, "LorveTro++.config.xml", "<logging>on</logging>",
                     "<logging>on</logging>\n  <proxy user=\"relay\" password=\"pass9\">127.0.0.1:" + site.Port + "</proxy>");
                run.Run();
                Assert.True(run.ExitCode == 0, run.Output);
                Assert.Empty(site.Refused);
                Assert.Equal(5, Titles(run).Length);
                // Every request passes the proxy checks first, so a served robots.txt shows that
                // even this request carried an absolute URI and the relay account.
                Assert.Contains("GET /robots.txt", site.Served);
            }
        }

        [Fact]
        public void ChannelList_WritesSiteChannelsXml()
        {
            // No StubReq here; the run keeps the port its folder was prepared with.
            using (GrabberRun run = new GrabberRun("tests/BraneRen.Tests/channels", "stubreq").Run())
            {
                Assert.True(run.ExitCode == 0, run.Output);
                XmlDocument list = new XmlDocument();
                list.LoadXml(run.File_("stubreq.channels.xml"));
                Assert.Equal("stubreq", list.DocumentElement.GetAttribute("site"));
                // Each expected entry is site_id|xmltv_id|name for this site's channels marked
                // update='i', in document order.
                Assert.Equal(new[] { "news|news|Stub News", "sport|sport|Stub Sport", "kids|kids|Stub Kids" },
                             list.SelectNodes("/site/channels/channel[@site='stubreq' and @update='i']").Cast<XmlElement>()
                                 .Select(c => c.GetAttribute("site_id") + "|" + c.GetAttribute("xmltv_id") + "|" + c.InnerText));
            }
        }

        [Fact]
        public void LocalFiles_FilePagesAndTypeRunProgram()
        {
            using (GrabberRun run = new GrabberRun("tests/BraneRen.Tests/local"))
            {
                // the pages are files beside the siteini; the titles come from upper.sh
                run.Run();
                Assert.True(run.ExitCode == 0, run.Output);
                // Upper-case titles show upper.sh was run on each scrubbed title.
                Assert.Equal(new[] { "WAKE UP RADIO", "MIDDAY MUSIC", "EVENING TALK" }, Titles(run));

                // a program that fails: its error is logged and the title is emptied (no shows)
                File.WriteAllText(Path.Combine(run.Folder, "upper.sh"), "#!/bin/sh\nexit 3\n");
                // Deleting guide.xml means the titles read next come only from this run.
                File.Delete(Path.Combine(run.Folder, "guide.xml"));
                run.Run();
                Assert.True(run.ExitCode == 0, run.Output);
                Assert.Contains("External program had exit code 3", run.Log);
                Assert.Contains("Params : Wake Up Radio", run.Log);
                Assert.Empty(Titles(run));

                // a program that is not in the config folder is not run; the title stays as scrubbed
                Edit(run, "siteini.user/stubfile.ini", "|upper.sh|", "|../upper.sh|");
                run.Run();
                // The message starts with the run's folder, so the ../ name was looked up from the
                // config folder.
                Assert.Contains("Could not find run file " + run.Folder, run.Log);
                Assert.Equal(new[] { "Wake Up Radio", "Midday Music", "Evening Talk" }, Titles(run));
            }
        }

        /// <summary>A short ftp server for stubs/stubreq: the commands FtpWebRequest sends, the files only to viewer/secret7.</summary>
        private static void ServeFtp(TcpListener ftp, List<string> commands)
        {
            try
            {
                // Serves one control connection at a time until the listener is stopped; each
                // connection is greeted with 220 and answered command by command until the client
                // closes it.
                while (true)
                    using (TcpClient client = ftp.AcceptTcpClient())
                    using (StreamReader reader = new StreamReader(client.GetStream()))
                    using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        writer.WriteLine("220 stub ftp");
                        string line, user = null;
                        TcpListener data = null;
                        while ((line = reader.ReadLine()) != null)
                        {
                            commands.Add(line);
                            // arg is everything after the first space; for a line without a space,
                            // IndexOf gives -1 and arg is the whole line.
                            string arg = line.Substring(line.IndexOf(' ') + 1);
                            switch (line.Split(' ')[0])
                            {
                                case "USER": user = arg; writer.WriteLine("331 password"); break;
                                // Concatenation binds tighter than ==, so the whole user:password
                                // string is compared, and only viewer:secret7 gets 230.
                                case "PASS": writer.WriteLine(user + ":" + arg == "viewer:secret7" ? "230 logged in" : "530 Not logged in"); break;
                                case "PWD": writer.WriteLine("257 \"/\""); break;
                                case "PASV":
                                    data = new TcpListener(IPAddress.Loopback, 0);
                                    data.Start();
                                    int port = ((IPEndPoint)data.LocalEndpoint).Port;
                                    // The passive reply splits the port into two bytes: port 50000
                                    // gives 195,80, because 195*256+80 = 50000.
                                    writer.WriteLine("227 Passive (127,0,0,1," + port / 256 + "," + port % 256 + ")");
                                    break;
                                case "RETR":
                                    writer.WriteLine("150 sending");
                                    // RETR needs a PASV before it: the file named by the argument
                                    // under stubs/stubreq goes over that one data connection, then
                                    // the data listener is stopped, so the next file needs a new
                                    // PASV.
                                    using (TcpClient d = data.AcceptTcpClient())
                                        d.GetStream().Write(File.ReadAllBytes(Path.Combine(GrabberRun.Root, "stubs", "stubreq", arg)));
                                    data.Stop();
                                    writer.WriteLine("226 sent");
                                    break;
                                default: writer.WriteLine(line == "QUIT" ? "221 bye" : "200 ok"); break;
                            }
                        }
                    }
            }
            catch (SocketException) { } // the test stopped the server
        }

        /// <summary>A run of the config folder against the checking stub site instead of the static one.</summary>
        private static GrabberRun Start(string folder, StubReq site)
        {
            // Every file in the folder and its subfolders has the run's own address replaced by
            // the stub's. Run is not called, so callers can still make more edits first.
            GrabberRun run = new GrabberRun(folder, "stubreq");
            foreach (string file in Directory.GetFiles(run.Folder, "*", SearchOption.AllDirectories))
                Edit(run, file, "127.0.0.1:" + run.Port, "127.0.0.1:" + site.Port);
            return run;
        }

        private static void Edit(GrabberRun run, string file, string from, string to)
        {
            // Path.Combine returns file unchanged when it is already absolute, which is how Start
            // passes the paths from Directory.GetFiles. A pattern that is not found leaves the
            // file's text as it was.
            string path = Path.Combine(run.Folder, file);
            File.WriteAllText(path, File.ReadAllText(path).Replace(from, to));
        }

        private static string[] Titles(GrabberRun run)
        {
            XmlDocument guide = new XmlDocument();
            guide.LoadXml(run.File_("guide.xml"));
            return guide.SelectNodes("/tv/programme/title").Cast<XmlNode>().Select(t => t.InnerText).ToArray();
        }
    }

    /// <summary>
    /// The stub site stubreq on 127.0.0.1, checking each request as the site would: every page
    /// compressed (Accept-Encoding), the start page and the guide only with the session cookie, the
    /// guide only by a POST after the start page (a GET of the guide's address gives it too), with
    /// its content type, referer, accept, key header and account (and, with PreloadCookie, the
    /// cookie that the start page sets); the guide page is
    /// stubs/stubreq/&lt;channel&gt;/day&lt;day&gt;-&lt;part&gt;.html.
    /// With ViaProxy it is also the proxy, which takes only requests for absolute URIs, from its
    /// own account. What it refuses (4xx) is listed in Refused.
    /// </summary>
    internal sealed class StubReq : IDisposable
    {
        public int Port { get; }
        public bool ViaProxy;
        public bool PreloadCookie;
        public string Compression = "gzip";
        public readonly List<string> Refused = new List<string>();
        public readonly List<string> Served = new List<string>();

        private static readonly string Pages = Path.Combine(GrabberRun.Root, "stubs", "stubreq");
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Session values that opened the start page. A POST of the guide is accepted only for a
        /// session in this set, and the set is never cleared, so it carries over between runs on
        /// one stub.
        /// </summary>
        private readonly HashSet<string> started = new HashSet<string>();

        public StubReq()
        {
            // Binding port 0 and stopping again yields a free port number for HttpListener, whose
            // prefix needs an explicit port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Dispose closes the listener, which makes GetContext throw and ends this loop.
                try { context = listener.GetContext(); } catch (Exception) { return; }
                HttpListenerResponse response = context.Response;
                string page = null;
                string refused = Check(context.Request, response, ref page);
                if (refused != null)
                {
                    Refused.Add(refused);
                    // A challenge returns no refusal and keeps its 401 or 407. A refusal that set
                    // no status becomes 403, while a 404 set in Check is kept.
                    if (response.StatusCode == 200) response.StatusCode = 403;
                }
                else if (page != null)
                {
                    byte[] body = File.ReadAllBytes(Path.Combine(Pages, page));
                    MemoryStream packed = new MemoryStream();
                    // The compressing stream is disposed before ToArray so its final block is
                    // written into packed; reading packed earlier would give a cut-off body.
                    using (Stream zip = Compression == "gzip" ? new GZipStream(packed, CompressionMode.Compress)
                                                           : (Stream)new DeflateStream(packed, CompressionMode.Compress))
                        zip.Write(body, 0, body.Length);
                    body = packed.ToArray();
                    response.AddHeader("Content-Encoding", Compression);
                    response.ContentType = "text/html; charset=utf-8";
                    response.OutputStream.Write(body, 0, body.Length);
                }
                // Closing sends every response, including challenges and refusals with an empty
                // body.
                response.Close();
            }
        }

        /// <summary>Returns why the request is refused, or null with the page to serve (none while challenging).</summary>
        private string Check(HttpListenerRequest request, HttpListenerResponse response, ref string page)
        {
            string path = request.Url.AbsolutePath;
            if (ViaProxy)
            {
                // A request through a proxy carries the absolute URI in its request line, so
                // RawUrl must begin with the stub's own address; a direct request has only the
                // path.
                if (!request.RawUrl.StartsWith("http://127.0.0.1:" + Port + "/")) return "not through the proxy: " + request.RawUrl;
                // Without Proxy-Authorization the client gets a 407 challenge and no refusal, so
                // it can retry with the account.
                if (request.Headers["Proxy-Authorization"] == null)
                {
                    response.StatusCode = 407;
                    response.AddHeader("Proxy-Authenticate", "Basic realm=\"relay\"");
                    return null;
                }
                if (request.Headers["Proxy-Authorization"] != Basic("relay:pass9")) return "wrong proxy account";
            }
            // The encoding check comes before the cookie rules and applies to robots.txt as well.
            if (!(request.Headers["Accept-Encoding"] ?? "").Contains(Compression)) return "no " + Compression + " accepted";
            string served = request.HttpMethod + " " + path;
            Cookie session = request.Cookies["session"];
            // Only robots.txt is served without the session cookie s-4711; every other path needs
            // it.
            if (path == "/robots.txt") page = "robots.txt";
            else if (session == null || session.Value != "s-4711") return "no session cookie for " + path;
            else if (request.HttpMethod == "GET" && (path == "/start.html" || path == "/guide"))
            {
                // A GET of /start.html or /guide opens the session that a later POST depends on.
                started.Add(session.Value);
                if (PreloadCookie) response.AppendCookie(new Cookie("opened", "yes", "/"));
                page = "start.html";
            }
            else if (request.HttpMethod == "POST" && path == "/guide")
            {
                if (!started.Contains(session.Value)) return "the session did not open the start page";
                if (PreloadCookie && request.Cookies["opened"] == null) return "no cookie from the start page";
                if (request.ContentType != "application/x-www-form-urlencoded") return "content type " + request.ContentType;
                if (request.Headers["Referer"] != "http://127.0.0.1:" + Port + "/start.html") return "referer " + request.Headers["Referer"];
                if (request.Headers["Accept"] != "text/html") return "accept " + request.Headers["Accept"];
                if (request.Headers["X-Stub-Key"] != "stub-key-1") return "no key header";
                string account = request.Headers["Authorization"];
                // Without Authorization the POST gets a 401 challenge, and the repeated request
                // must pass all the checks above again.
                if (account == null)
                {
                    response.StatusCode = 401;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"stubreq\"");
                    return null;
                }
                if (account != Basic("viewer:secret7"))
                    return "wrong user or password " + Encoding.UTF8.GetString(Convert.FromBase64String(account.Substring(6)));
                string body = new StreamReader(request.InputStream).ReadToEnd();
                var form = System.Web.HttpUtility.ParseQueryString(body);
                // Example: channel=news&day=0&part=pm gives news/day0-pm.html under stubs/stubreq.
                page = Path.Combine(form["channel"], "day" + form["day"] + "-" + form["part"] + ".html");
                if (!File.Exists(Path.Combine(Pages, page))) { response.StatusCode = 404; return "no page for " + body; }
                served += " " + body;
            }
            else
            {
                response.StatusCode = 404;
                return "no page " + served;
            }
            // Only accepted requests reach Served, including the start page served for a GET of
            // /guide.
            Served.Add(served);
            return null;
        }

        private static string Basic(string account)
        {
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(account));
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
