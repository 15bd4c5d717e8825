/*
 * Downloads listing pages for a channel from local files, FTP or HTTP(S), and posts usage
 * statistics. FetchHtmlPage handles a chain of one or two URLs, using per-URL header settings from
 * the site ini. It retries with a growing timeout, follows redirects, carries cookies between
 * requests and decompresses the body. In a two-URL post-back chain, the first response is scrubbed
 * to build the POST data and index URL for the second. The post-back step and FetchFtpFile read
 * the ChannelToUpdate passed to the constructor, so they need the one-argument constructor. Error
 * and RedirectionMessage expose the result of the last download.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;
using FENRIREL.Common;

namespace BraneRen
{
    class Grab
    {
        /// <summary>
        /// Set only when a redirect lands on the same address as the previous round, so the loop
        /// stops following it; otherwise stays empty.
        /// </summary>
        private string m_redirectionmessage;

        public string RedirectionMessage
        {
            get { return m_redirectionmessage; }
        }

        private ChannelToUpdate m_chan;

        /// <summary>
        /// Cookies carried from one request to the next in FetchHtmlPage. Both constructors reset
        /// this to null, so the initializer has no effect; null or empty means the request keeps
        /// its own fresh container.
        /// </summary>
        private CookieCollection m_cookies = new CookieCollection();

        /// <summary>
        /// Reset to false at the start of every attempt in FetchHtmlPage, so after a call it
        /// reflects only the last attempt of the last URL.
        /// </summary>
        private bool m_error;

        public bool Error
        {
            get { return m_error; }
        }

        #region Methods
        /// <summary>
        /// Leaves m_chan null, so only FetchFile, UploadStatistics and the static helpers can be
        /// used with this instance.
        /// </summary>
        public Grab()
        {
            m_cookies = null;
            m_redirectionmessage = "";
        }

        public Grab(ChannelToUpdate chan)
        {
            // CTOR
            m_cookies = null;
            m_redirectionmessage = "";
            m_chan = chan;
        }

        /// <summary>
        /// Errors on connect, write or response are logged at Debug level and swallowed, so a
        /// failed upload never reaches the caller. The response body is read and logged only when
        /// log is true.
        /// </summary>
        public void UploadStatistics(string uploaddata, bool log)
        {
            string uri = "http://stats.example/import/uploadStatistics.php";
            string username = "<username>";
            string passwd = "<password>";

            WebRequest wr = (WebRequest)WebRequest.Create(uri);
            // Falls back to the process's default credentials only when both name and password are
            // empty.
            if ((username + passwd) == "")
            {
                wr.Credentials = CredentialCache.DefaultCredentials;
            }
            else
            {
                wr.Credentials = new NetworkCredential(username, passwd);
            }

            ((HttpWebRequest)wr).UserAgent = "LorveTro+Plus";
            wr.Method = "POST";
            wr.ContentType = "application/x-www-form-urlencoded";
            // ContentLength must be set from the encoded byte count, not the string length, before
            // the request stream is opened.
            byte[] byteArray = Encoding.UTF8.GetBytes(uploaddata);
            wr.ContentLength = byteArray.Length;
            wr.Timeout = 5000;

            WebResponse resp = null;
            try
            {
                System.IO.Stream statdataStream = wr.GetRequestStream();
                statdataStream.Write(byteArray, 0, byteArray.Length);
                statdataStream.Close();

                resp = wr.GetResponse();
            }
            catch (Exception e)
            {
                Log.LogLine(Log.Lvl.Debug, "statistics upload error: " + e.Message, true, Log.OutputType.All);
            }

            if (log)
            {
                if (resp != null)
                {
                    Log.LogLine(Log.Lvl.Debug, "statistics upload result: " + ((HttpWebResponse)resp).StatusDescription, true, Log.OutputType.All);
                    StreamReader resultstream = new StreamReader(resp.GetResponseStream(), Encoding.UTF8);
                    string responseFromServer = resultstream.ReadToEnd();

                    if (responseFromServer != "")
                    {
                        Log.LogLine(Log.Lvl.Debug, "statistics upload response: " + responseFromServer, true, Log.OutputType.All);
                    }
                    resp.Close();
                    resultstream.Close();
                }
            }
        }

        /// <summary>
        /// Uses reflection to reach the framework's internal network settings section and switch
        /// its private header-parsing flag. It returns true only when every step is found: the
        /// assembly, the internal type, the static Section instance and the private field. On a
        /// runtime where any of these is missing it returns false and changes nothing.
        /// FetchHtmlPage calls it before every response.
        /// </summary>
        public static bool SetUseUnsafeHeaderParsing(bool b)
        {
            System.Reflection.Assembly aNetAssembly = Type.GetType("System.Net.Configuration.SettingsSection, System")?.Assembly;
            if (aNetAssembly != null)
            {
                Type aSettingsType = aNetAssembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                if (aSettingsType != null)
                {
                    object anInstance = aSettingsType.InvokeMember("Section",
                      System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.NonPublic, null, null, new object[] { });
                    if (anInstance != null)
                    {
                        System.Reflection.FieldInfo aUseUnsafeHeaderParsing = aSettingsType.GetField("useUnsafeHeaderParsing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        if (aUseUnsafeHeaderParsing != null)
                        {
                            aUseUnsafeHeaderParsing.SetValue(anInstance, b);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Certificate callback installed process-wide before FTP and HTTP requests. It accepts a
        /// server certificate only when there are no policy errors at all.
        /// </summary>
        public static bool Validator(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        public string FetchFile(string basefolder, string path, SiteIni siteini, string type)
        {
            string htmlcontent = "";

            // Backslash-style file URIs are rejected with a hint instead of being resolved.
            if (path.StartsWith("file:\\\\"))
            {
                Log.LogLine(Log.Lvl.Error, "Replace: file:\\\\ -> file:// in " + path, true, Log.OutputType.All);
            }
            else
            {
                Uri uri = null;
                bool found = false;

                // try 1 : directly try with the path as given
                if (!found)
                {
                    // uri is valid?
                    if (Uri.TryCreate(path, UriKind.Absolute, out uri))
                    {
                        if (File.Exists(uri.LocalPath)) found = true;
                    }
                }

                // try 2 : combines lorvetro basefolder with path after removal of 'file://'
                if (!found)
                {
                    // Path is replaced by the combined form only when that file exists, so the
                    // later error message shows the form that was tried last.
                    string build = Path.Combine(basefolder, path.Replace("file://", ""));
                    // uri is valid?
                    if (Uri.TryCreate(build, UriKind.Absolute, out uri))
                    {
                        if (File.Exists(uri.LocalPath))
                        {
                            found = true;
                            path = build;
                        }
                    }
                }

                try
                {
                    // Checked again because uri may hold the result of the second TryCreate even
                    // when that file was not found.
                    if (uri != null && File.Exists(uri.LocalPath))
                    {
                        // default encoding as configured
                        Encoding encoding = null;
                        // Local files are always decoded with the index encoding, whatever the
                        // target.
                        encoding = siteini.Encoder[0];

                        Log.LogRaw(Log.Lvl.Info, type, Log.OutputType.Console);
                        FileWebRequest fileReq = (FileWebRequest)WebRequest.Create(uri);
                        using (FileWebResponse fileResp = (FileWebResponse)fileReq.GetResponse())
                        {
                            using (StreamReader reader = new StreamReader(fileResp.GetResponseStream(), encoding))
                            {
                                htmlcontent = reader.ReadToEnd();
                            }
                        }
                    }
                    else
                    {
                        Log.LogLine(Log.Lvl.Error, "file " + path + " doesn't exist", true, Log.OutputType.All);
                    }
                }
                catch (UriFormatException)
                {
                    Log.LogLine(Log.Lvl.Error, "Invalid URI path: " + path, true, Log.OutputType.All);
                }
            }
            return htmlcontent;
        }

        /// <summary>
        /// Downloads a file over FTP and returns its text, or an empty string when every attempt
        /// fails. Credentials come from a "credentials=user,password" or "user:password" entry in
        /// the site's index headers. The config placeholders in that entry are replaced with the
        /// channel's own user and password.
        /// </summary>
        public string FetchFtpFile(string url, string target, SiteIni siteini, string type)
        {
            /*
             * http://msdn.microsoft.com/en-us/library/system.net.ftpwebrequest.aspx
             * 
             * System.Net.FtpWebRequest
             * about System.Net.WebRequestMethods.Ftp
             * http://msdn.microsoft.com/en-us/library/system.net.webrequestmethods.ftp(v=vs.110).aspx
             * */

            string htmlcontent = "";

            // A non-zero site retry count overrides the global one; with either at 0 the do-while
            // still makes one attempt.
            int retries = Program.settings.Retry;
            if (siteini.Retry != 0) retries = siteini.Retry;

            Log.LogRaw(Log.Lvl.Info, type, Log.OutputType.Console);

            // get credentials
            string username = "";
            string pwd = "";
            foreach (string header in siteini.UrlIndexHeaders)
            {
                if (header.StartsWith("credentials="))
                {
                    // For "credentials=bob:secret" the user is "bob" and the password "secret".
                    // Without a ',' or ':' only the user is set and the password stays empty.
                    if (header.Split('=')[1] != "")
                    {
                        username = header.Split('=')[1].Split(new char[] { ',', ':' })[0];
                        if (header.Contains(",") || header.Contains(":")) pwd = header.Split('=')[1].Split(new char[] { ',',':' })[1];
                    }
                }
            }
            // the config's credentials, filled in as for the http pages
            username = username.Replace("'config_credentials_user'", m_chan.User);
            pwd = pwd.Replace("'config_credentials_password'", m_chan.Password);


            int i = 0; // retry loop counter
            // Settings hold seconds; every timeout here is in milliseconds. A site value of 0
            // keeps the global one.
            int timeout = Program.settings.TimeOut * 1000; // timeout in seconds

            if (siteini.TimeOut != 0) timeout = siteini.TimeOut * 1000;

            do
            {
                i++;
                try
                {
                    // Sets the global ServicePointManager callback, so it affects every later TLS
                    // connection in the process.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = Validator;

                    System.Net.FtpWebRequest request = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(url);
                    request.Method = System.Net.WebRequestMethods.Ftp.DownloadFile;
                    request.Credentials = new System.Net.NetworkCredential(username, pwd);
                    request.Timeout = timeout;

                    System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)request.GetResponse();

                    // Reads with StreamReader's default encoding, not the site's configured
                    // encoder.
                    System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream());
                    htmlcontent = reader.ReadToEnd();

                    reader.Close();
                    response.Close();
                }
                catch (System.Net.WebException e)
                {
                    // Cases are matched on the exact exception message text. Any message not
                    // listed falls to the default branch.
                    switch (e.Message)
                    {
                        // The message becomes the content, so the non-empty string ends the loop
                        // and is returned to the caller as the page.
                        case "The remote server returned an error: (404) Not Found.": // http 404
                            htmlcontent = e.Message;
                            i = retries;
                            break;
                        // A timeout retries at once with no pause. The logged seconds are i times
                        // the timeout, e.g. 20 on the second try with a 10 s timeout.
                        case "The operation has timed out":
                            Log.LogLine(Log.Lvl.Warning, "Error downloading page: " + e.Message + " (" + ((i * timeout)/1000) + "sec)", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Warning, "Retry " + i + " of " + retries + " times", true, Log.OutputType.All);
                            // directly retry, no extra pause
                            break; //cont with retry loop
                        // Setting i to retries ends the loop with empty content, so the caller
                        // gets "" for a file that is not there yet.
                        case "The remote server returned an error: (550) File unavailable (e.g., file not found, no access).":  // ftp 550: File unavailable
                            Log.LogLine(Log.Lvl.Warning, "Error downloading page: File not (yet) available?", true, Log.OutputType.All);
                            i = retries;
                            break;
                        default:
                            Log.LogLine(Log.Lvl.Warning, "Error downloading page: " + e.Message, true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Warning, "Pausing " + i + " of " + retries + " times for " + ((i * timeout) / 1000) + " seconds before re-try.", true, Log.OutputType.All);
                            // Pause grows with the attempt number: with a 10 s timeout, the third
                            // failure sleeps 30 s.
                            System.Threading.Thread.Sleep(timeout * i); // ms
                            break; //cont with retry loop
                    }
                }
                catch (Exception e)
                {
                    Log.LogLine(Log.Lvl.Error, "error downloading page: " + e.Message + " (" + ((i*timeout)/1000) + "sec)", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Error, "retry " + i + " of " + retries + " times", true, Log.OutputType.All);
                }
            }
            while (htmlcontent == "" && i < retries); //retry loop

            return htmlcontent;
        }

        /// <summary>
        /// Writes the cookies as tab-separated lines under two comment lines, overwriting
        /// hot_cookies.txt in the config log folder. The expiry is turned into whole seconds by
        /// subtracting a fixed tick offset and dividing by TimeSpan.TicksPerSecond.
        /// </summary>
        private void SaveCookieFile(System.Net.CookieCollection cc)
        {
            string cookiedata = "";
            // Make & save the mythical, but very familiar Netscape hot_cookies file

            System.IO.StringWriter sw = new System.IO.StringWriter();

            sw.WriteLine("#  Hot_Cookies, saved for the purpose of an actual LorveTro run");
            sw.WriteLine("#  Saved by WG++ " + DateTime.Now.ToShortDateString());
            sw.WriteLine();

            foreach (System.Net.Cookie cookie in cc)
            {
                // Netscape hot_cookie format is:
                // Domain \t  IncludeSubDomainForCookie \t  Path \t HTTPSRequired \t Expires \t CookieName \t CookieValue
                long unixtime = (cookie.Expires.Ticks - 621356004000000000) / TimeSpan.TicksPerSecond;
                // Fields follow the order listed above, with Discard and Secure written as
                // "True"/"False".
                cookiedata = cookie.Domain + "\t" + cookie.Discard.ToString() + "\t" + cookie.Path + "\t" + cookie.Secure.ToString() + "\t" + unixtime + "\t" + cookie.Name + "\t" + cookie.Value;
                sw.WriteLine(cookiedata);
            }
            System.IO.File.WriteAllText(Program.ConfigIniLogPath + "hot_cookies.txt", sw.ToString());
        }


        /// <summary>
        /// Returns the trimmed Location header for 301/302 responses, and an empty string for any
        /// other status. Redirect/Found and Moved/MovedPermanently are the same enum values, so the
        /// test covers just those two codes.
        /// </summary>
        private string GetRedirectURL(HttpWebResponse webresponse)
        {
            string urlForNextrequets = "";
            WebHeaderCollection whc = webresponse.Headers;

            if (webresponse.StatusCode == HttpStatusCode.Redirect || webresponse.StatusCode == HttpStatusCode.Found ||
                webresponse.StatusCode == HttpStatusCode.Moved || webresponse.StatusCode == HttpStatusCode.MovedPermanently)
            {
                urlForNextrequets = whc[HttpResponseHeader.Location];
                urlForNextrequets = urlForNextrequets.Trim();
            }

            return urlForNextrequets;
        }

        /// <summary>
        /// Fetches each URL in turn and returns the decoded content of the last one. dict_headers
        /// must hold a key for every index of urls, though its value may be null. Each entry is a
        /// list of "name=value" settings for that URL. An empty URL yields an empty result for that
        /// step. With two URLs and UrlIndexPostBack set, the first is fetched by GET only to
        /// harvest form data and an index URL for the second.
        /// </summary>
        public string FetchHtmlPage(string[] urls, string target, SiteIni siteini, Dictionary<int, string[]> dict_headers, string type, bool allowed)
        {
            System.Net.CookieCollection cookiecollection = new CookieCollection();
            string htmlcontent = "";
            // Survives across loop iterations: it is filled after the first URL of a post-back
            // chain and used as the body of the second.
            string postbackdata = "";

            for (int k = 0; k < urls.Length; k++)
            {
                string url = urls[k];

                htmlcontent = "";

                bool postback = false;
                bool soap = false;

                if (url != "")
                {
                    // Saved site cookies are loaded only for the first URL; later URLs keep
                    // whatever m_cookies the earlier requests left.
                    if (siteini.Cookies != null && k == 0) m_cookies = siteini.Cookies;   // a chain goes on with the cookies of its earlier urls

                    // headers to configure
                    string method = "GET";
                    string contenttype = "application/x-www-form-urlencoded";
                    string postdata = "";
                    string referer = "";
                    string host = "";
                    string accept = "*/*";
                    string expect = "";
                    bool allowautoredirect = true;
                    Dictionary<int, string> customheaders = new Dictionary<int, string>();

                    bool credentials = false;
                    string userN = "";
                    string pwd = "";
                    string dom = "";

                    string servicepoint = "";

                    Encoding postdataencoding = null;

                    int customheaderscounter = 0;

                    string[] theseheaders = dict_headers[k];

                    if (theseheaders != null)
                    {
                        foreach (string header in theseheaders)
                        {
                            // The header name is the text before the first '='; unknown names are
                            // ignored.
                            string htype = header.Split('=')[0].Trim();

                            switch (htype)
                            {
                                case "method":
                                    // Only the exact values POST and SOAP change the method;
                                    // anything else leaves GET.
                                    if (header.Split('=')[1] == "POST")
                                    {
                                        method = "POST";
                                    }
                                    else if (header.Split('=')[1] == "SOAP")
                                    {
                                        method = "SOAP";
                                        soap = true;
                                    }
                                    break;
                                case "contenttype":
                                    contenttype = header.Replace("contenttype=", "");
                                    break;
                                case "accept":
                                    accept = header.Replace("accept=", "");
                                    break;
                                // basic expect = "100-continue" handling
                                case "expect":
                                    expect = header.Replace("expect=", "");
                                    break;
                                case "customheader":
                                    // Custom headers are numbered in arrival order so they are
                                    // sent in the same order.
                                    customheaders.Add(customheaderscounter, header.Replace("customheader=", ""));
                                    customheaderscounter++;
                                    break;
                                case "allowautoredirect":
                                    // bool.Parse throws on anything but "true"/"false" in any
                                    // case, which would escape this method, since the retry loop
                                    // has not started yet.
                                    allowautoredirect = bool.Parse(header.Replace("allowautoredirect=", ""));
                                    break;
                                case "referer":
                                    referer = header.Replace("referer=", "");
                                    break;
                                case "host":
                                    host = header.Replace("host=", "");
                                    break;
                                case "postdata":
                                    // Postdata is taken only if a "method=POST" entry came earlier
                                    // in the list. When post-back data was built from the first
                                    // URL, it replaces the configured body.
                                    if (method == "POST")
                                    {
                                        if (postbackdata == "")
                                        {
                                            postdata = header.Replace("postdata=", "");
                                        }
                                        else
                                        {
                                            postdata = postbackdata.Replace("postdata=", "");
                                        }
                                    }
                                    break;
                                case "credentials":
                                    if (header.Split('=')[1] != "")
                                    {
                                        // "credentials=user:pass:DOMAIN" fills user, password and
                                        // domain in that order; missing parts stay empty and extra
                                        // parts are ignored.
                                        string[] cred = header.Split('=')[1].Split(new char[] { ',', ':' });
                                        for (int z = 0; z < cred.Length; z++)
                                        {
                                            if (z == 0) userN = cred[z];
                                            if (z == 1) pwd = cred[z];
                                            if (z == 2) dom = cred[z];
                                        }
                                        credentials = true;
                                    }
                                    break;
                                // Keeps the text between the first and second '='; "1" and "2" are
                                // acted on later for POST requests.
                                case "servicepoint":
                                    servicepoint = header.Split('=')[1];
                                    break;
                            }
                        }

                        // index_postback setting support
                        // will only be triggered for cases with 2 urls
                        // the first url is retrieved with the default method
                        if (urls.Length == 2)
                        {
                            // Forces the harvesting request to GET whatever the headers said. This
                            // is the only place postback becomes true, so it always means k is 0
                            // of a two-URL chain.
                            if (k == 0 && siteini.UrlIndexPostBack)
                            {
                                method = "GET";
                                postback = true;
                            }
                        }
                    }

                    // set per-url default vars for site-specific encoding choices
                    switch (target)
                    {
                        case "index":
                            // Targets map to the site's three encoders: index uses 0, detail and
                            // mdb use 1, subdetail uses 2; robots uses UTF-8.
                            postdataencoding = siteini.Encoder[0];
                            break;
                        case "detail":
                            postdataencoding = siteini.Encoder[1];
                            break;
                        case "subdetail":
                            postdataencoding = siteini.Encoder[2];
                            break;
                        case "mdb":
                            postdataencoding = siteini.Encoder[1];
                            break;
                        case "robots":
                            postdataencoding = Encoding.GetEncoding("utf-8");
                            break;
                    }


                    //
                    // NEW GENERIC HTTPS retrieval code
                    //
                    int retries = Program.settings.Retry;
                    // Same retry and timeout rules as FetchFtpFile: site values override the
                    // global ones only when non-zero.
                    if (siteini.Retry != 0) retries = siteini.Retry;

                    // Declared outside the loop so the cookie jar and the address from the
                    // previous round survive into a redirect round.
                    HttpWebRequest wr = null;
                    CookieContainer cookie = new CookieContainer();
                    Stream streamResponse = null;

                    bool redirect = false;
                    Uri requestUri = null;

                    int i = 0; // retry loop counter

                    // The console progress mark is "p" for the post-back harvesting request and
                    // the type character otherwise.
                    if (urls.Length == 2)
                        if (k == 0 && siteini.UrlIndexPostBack) Log.LogRaw(Log.Lvl.Info, "p", Log.OutputType.Console);
                        else Log.LogRaw(Log.Lvl.Info, type, Log.OutputType.Console);
                    else
                        Log.LogRaw(Log.Lvl.Info, type, Log.OutputType.Console);

                    int timeout = Program.settings.TimeOut * 1000; // timeout in seconds

                    if (siteini.TimeOut != 0) timeout = siteini.TimeOut * 1000;

                    // Each round is either a retry after a failure or a follow-up after a detected
                    // redirect. Redirect rounds run even after the retry count is reached, because
                    // the condition ORs in redirect.
                    do
                    {
                        i++;
                        // Cleared so that only a failure in this round leaves Error true.
                        m_error = false;

                        // requestUri is the final address of the previous response, so the next
                        // round asks for it directly.
                        if (redirect)
                        {
                            // if a redirect was detected at the end of the previous url request round, load the new url now
                            url = requestUri.ToString();
                        }

                        try
                        {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback = Validator;

                            wr = (HttpWebRequest)WebRequest.Create(url);

                            // use proxy if one is configured; global
                            if (Program.settings.Proxy.Valid)
                            {
                                System.Net.WebProxy proxy = new System.Net.WebProxy();
                                if (Program.settings.Proxy.Proxy != "automatic")
                                {
                                    proxy.Address = new Uri("http://" + Program.settings.Proxy.Proxy);
                                    if (Program.settings.Proxy.User != null && Program.settings.Proxy.Password != null)
                                    {
                                        // The proxy uses specific credentials
                                        proxy.Credentials = new System.Net.NetworkCredential(Program.settings.Proxy.User, Program.settings.Proxy.Password);
                                    }
                                    wr.Proxy = proxy;
                                }
                            }

                            // Without a credentials header the process's default credentials are
                            // sent.
                            if (!credentials)
                            {
                                wr.UseDefaultCredentials = true;
                            }
                            else
                            {
                                if (dom == "")
                                    wr.Credentials = new System.Net.NetworkCredential(userN, pwd);
                                else
                                    wr.Credentials = new System.Net.NetworkCredential(userN, pwd, dom);
                            }

                            // Timeout grows with the attempt: a 10 s setting gives 10 s, then 20
                            // s, then 30 s.
                            wr.Timeout = (i * timeout);

                            // cookies
                            wr.CookieContainer = cookie;

                            // The configured user agent is used only when the caller passes
                            // allowed.
                            if (allowed) wr.UserAgent = Program.settings.UserAgent; // global
                            else wr.UserAgent = "LorveTro+Plus"; // not user-configurable if ini admin not allowed

                            wr.Method = method;

                            wr.ContentType = contenttype;
                            wr.Referer = referer;
                            if (host != "") wr.Host = host;
                            wr.Accept = accept;


                            // THE EXPECT ISSUE FIX
                            if (expect != "")
                            {
                                bool exp = false;
                                // Parses forms such as "100-continue=false": spaces, the token and
                                // '=' are stripped to leave "false". A bare "100-continue" leaves
                                // "", which counts as true. The flag is set on the shared service
                                // point for this URL's host.
                                if (expect.Contains("100-continue"))
                                {
                                    expect = expect.Replace(" ", "").Trim().Replace("100-continue", "").Replace("=", "");
                                    if ((expect == "true") || (expect == "")) exp = true; // also if true
                                    if (expect == "false") exp = false;
                                    System.Net.ServicePointManager.FindServicePoint(new Uri(url)).Expect100Continue = exp;
                                }
                            }

                            wr.AllowAutoRedirect = allowautoredirect;

                            // Compression is requested only when the site says the server
                            // compresses; decoding later keys off the response header or this same
                            // setting.
                            if (siteini.Compression == "gzip" || siteini.Compression == "deflate")
                            {
                                wr.Headers["Accept-Encoding"] = "gzip, deflate";
                            }

                            // Sent on every request so intermediate caches do not return a stale
                            // page.
                            wr.Headers["Pragma"] = "no-cache";
                            wr.Headers["Cache-Control"] = "no-cache";

                            // added headers list
                            if (customheaders.Count != 0)
                            {
                                foreach (KeyValuePair<int, string> header in customheaders)
                                {
                                    // "X-Key=abc" sends header X-Key with value abc. Only the text
                                    // between the first and second '=' is used as the value.
                                    string headertoname = header.Value.Split(new string[] { "=" }, StringSplitOptions.None)[0].Trim();
                                    string headertovalue = header.Value.Split(new string[] { "=" }, StringSplitOptions.None)[1].Trim();
                                    bool headerboolvalue = false;
                                    bool isboolean = false;

                                    // Literal true/false values go through Headers.Add as
                                    // "name:True" or "name:False", with the capitalized form of
                                    // bool.ToString.
                                    if ((headertovalue == "true") || (headertovalue == "false")) isboolean = true;
                                    if (headertovalue == "true") headerboolvalue = true;
                                    else if (headertovalue == "false") headerboolvalue = false;

                                    if (!isboolean)
                                    {
                                        wr.Headers[headertoname] = headertovalue;
                                    }
                                    else
                                    {
                                        wr.Headers.Add(headertoname + ":" + headerboolvalue);
                                    }
                                }
                            }

                            // The body is only written for POST; other methods send no body.
                            if (wr.Method == "POST")
                            {
                                // ASCII encoding turns any non-ASCII character in the post data
                                // into '?'.
                                System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

                                // "1" turns off Expect: 100-continue for every later connection in
                                // the process; "2" only for this request's service point.
                                if (servicepoint == "1") ServicePointManager.Expect100Continue = false; // global
                                if (servicepoint == "2") wr.ServicePoint.Expect100Continue = false; // local

                                if (!soap)
                                {
                                    byte[] sentData = encoding.GetBytes(postdata);
                                    wr.ContentLength = sentData.Length;
                                    Stream sendStream = wr.GetRequestStream();
                                    sendStream.Write(sentData, 0, sentData.Length);
                                    sendStream.Flush();
                                    sendStream.Close();
                                }
                                else
                                {
                                    string xmlfile = "";
                                    XmlDocument xmldoc = new XmlDocument();
                                    xmldoc.XmlResolver = null;
                                    if (postdata.StartsWith("@"))
                                    {
                                        xmlfile = postdata.Remove(postdata.Length - 1).Replace("@\"", "");
                                    }
                                    else
                                    {
                                        xmlfile = postdata;
                                    }
                                    xmldoc.LoadXml(xmlfile);
                                    using (System.IO.Stream requeststream = wr.GetRequestStream())
                                    {
                                        xmldoc.Save(requeststream);
                                    }
                                }
                            }


                            //force wr.CookieContainer to overwrite by m_cookies
                            if (m_cookies != null && m_cookies.Count > 0)
                            {
                                // Replaces the request's jar with cookies from the previous
                                // request or the site. Cookies the container rejects are skipped
                                // one by one so one bad cookie does not block the rest.
                                System.Net.CookieContainer newCookies = new System.Net.CookieContainer();
                                foreach (System.Net.Cookie cookie1 in m_cookies)
                                {
                                    try
                                    {
                                        newCookies.Add(cookie1);
                                    }
                                    catch {}
                                }
                                wr.CookieContainer = newCookies;
                            }


                            // Applied before every response so servers that send headers outside
                            // the strict format can still be read; the returned result is not
                            // checked.
                            SetUseUnsafeHeaderParsing(true);

                            // open here so we can close it easier when redirected is detected.
                            using (HttpWebResponse response = (HttpWebResponse)wr.GetResponse())
                            {
                                // The read timeout matches the base timeout, not the growing
                                // connect timeout.
                                streamResponse = response.GetResponseStream();
                                if (streamResponse.CanTimeout) streamResponse.ReadTimeout = timeout;

                                // Automatic redirect support for RFC 2068 violations
                                redirect = wr.RequestUri != wr.Address;

                                // On a repeated redirect target, the message is set and following
                                // stops, leaving content unread for this round.
                                if (requestUri == wr.Address)
                                {
                                    // url redirection loop; stop redirecting otherwise will repeat endless
                                    m_redirectionmessage = "url redirection warning : redirection persists, check url settings!";
                                    redirect = false;
                                }

                                // Recorded for the next round: it is both the URL to request and
                                // the value the loop test above compares against.
                                requestUri = wr.Address;

                                // save cookies only for redirects or for chains!
                                if (redirect || urls.Length == 2) m_cookies = wr.CookieContainer.GetCookies(wr.RequestUri);

                                // save the 'hot_cookie' if this is the index site and we didn't use saved cookies
                                if (k == 0 && siteini.LoadCookie == null) SaveCookieFile(wr.CookieContainer.GetCookies(wr.RequestUri));


                                // we are only interested in the final url content; not the content of redirects
                                if (!redirect)
                                {
                                    // The response header decides the decoder first. Only when the
                                    // server sends no encoding does the site's own compression
                                    // setting apply.
                                    if (response.ContentEncoding.ToLower().Contains("gzip"))
                                        streamResponse = new GZipStream(streamResponse, CompressionMode.Decompress);

                                    else if (response.ContentEncoding.ToLower().Contains("deflate"))
                                        streamResponse = new DeflateStream(streamResponse, CompressionMode.Decompress);

                                    else if (response.ContentEncoding == "")
                                    {
                                        if (siteini.Compression == "gzip")
                                            streamResponse = new GZipStream(streamResponse, CompressionMode.Decompress);
                                        if (siteini.Compression == "deflate")
                                            streamResponse = new DeflateStream(streamResponse, CompressionMode.Decompress);
                                    }

                                    // The target-specific encoding chosen above decodes the body.
                                    using (StreamReader streamRead = new StreamReader(streamResponse, postdataencoding))
                                    {
                                        htmlcontent = streamRead.ReadToEnd();

                                        streamResponse.Close();
                                    }
                                }

                                // Only logged. With auto-redirect on, a 302 seen here means the
                                // framework did not follow it, and the content above is that
                                // response's body.
                                int statusCode = (int)response.StatusCode;
                                if (statusCode == 302)
                                {
                                    string redirectURL = GetRedirectURL(response);

                                    Log.LogLine(Log.Lvl.Debug, "WebResponse StatusCode " + statusCode + " detected", true, Log.OutputType.All);
                                    if (redirectURL != "")
                                    {
                                        Log.LogLine(Log.Lvl.Debug, "redirect URL : " + redirectURL, true, Log.OutputType.All);
                                    }
                                    else
                                    {
                                        Log.LogLine(Log.Lvl.Debug, "no redirect URL found!", true, Log.OutputType.All);
                                    }
                                }
                            }
                        }
                        catch (WebException webEx)
                        {
                            // For robots.txt every web error is final: the message becomes the
                            // content and the loop ends after one attempt.
                            bool f = false;
                            // all robots.txt failure issues are logged and the robots check is skipped
                            if (target == "robots")
                            {
                                htmlcontent = webEx.Message;
                                Log.LogLine(Log.Lvl.Warning, "no robots data found", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Warning, "skipped robots check", true, Log.OutputType.All);
                                i = retries;
                                f = true;
                            }

                            if (!f)
                            {
                                switch (webEx.Status)
                                {
                                    // Protocol errors, such as 4xx and 5xx replies, end the loop
                                    // with a fixed message as content. The caller sees non-empty
                                    // text, so Error must be checked to tell it apart from a page.
                                    case WebExceptionStatus.ProtocolError:
                                        htmlcontent = "The remote server returned a ProtocolError";
                                        i = retries;
                                        m_error = true;
                                        break;
                                    // Timeouts retry at once with the longer timeout of the next
                                    // attempt.
                                    case WebExceptionStatus.Timeout:
                                        Log.LogLine(Log.Lvl.Warning, "error downloading page: " + webEx.Message + " (" + ((i * timeout) / 1000) + "sec)", true, Log.OutputType.All);
                                        Log.LogLine(Log.Lvl.Warning, "Retry " + i + " of " + retries + " times", true, Log.OutputType.All);
                                        m_error = true;
                                        // directly retry, no extra pause
                                        break; //cont with retry loop
                                    // Other network errors pause i times the timeout before the
                                    // next try, e.g. 20 s on the second failure with a 10 s
                                    // timeout.
                                    default:
                                        Log.LogLine(Log.Lvl.Warning, "error downloading page: " + webEx.Message, true, Log.OutputType.All);
                                        Log.LogLine(Log.Lvl.Warning, "pausing " + i + " of " + retries + " times for " + ((i * timeout) /1000) + " seconds before re-try.", true, Log.OutputType.All);
                                        System.Threading.Thread.Sleep(timeout * i); // ms
                                        m_error = true;
                                        break; //cont with retry loop
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Non-web failures retry at once, without a pause.
                            Log.LogLine(Log.Lvl.Error, "error downloading page: " + e.Message + " (" + ((i*timeout) / 1000) + "sec)", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Error, "retry " + i + " of " + retries + " times", true, Log.OutputType.All);
                            m_error = true;
                        }
                    }
                    while ((htmlcontent == "" && i < retries) || redirect);// retry loop
                }

                // Advanced xml-string entity replacement / ampersand support
                //http://msdn.microsoft.com/en-us/library/system.net.httputility.aspx
                htmlcontent = System.Web.HttpUtility.HtmlDecode(htmlcontent);


                // 'post back' feature
                // if indicated snag response viewstate and eventvalidation replicate the site's search form
                // because it cannot be re-used directly
                if (k == 0 & postback)
                {
                    // Pipes in the page are swapped for a marker before scrubbing, as the scrub
                    // strings use '|' themselves.
                    htmlcontent = htmlcontent.Replace("|", "!??!");
                    Scrub ScrubOps = new Scrub(m_chan, false);
                    // ScrubPostData reads the page into m_chan.ScrubStrings, whose index headers
                    // and index URL are used below.
                    ScrubOps.ScrubPostData(htmlcontent, m_chan.ScrubStrings);
                    for (int headeri = 0; headeri < m_chan.ScrubStrings.UrlIndexHeaders.Length; headeri++)
                    {
                        string fakeheader = m_chan.ScrubStrings.UrlIndexHeaders[headeri];
                        // Each postdata header from the scrub results overwrites postbackdata, so
                        // the last one found wins.
                        if (fakeheader.StartsWith("postdata"))
                        {
                            // Debug output is on when the index URL or any url_index operation
                            // mentions "debug"; the try covers a missing index URL.
                            bool debugrequest = false;
                            try { if (m_chan.ScrubStrings.UrlIndex[0].Contains("debug")) debugrequest = true; }
                            catch { }
                            // debug detection
                            if (!debugrequest)
                                foreach (string value in m_chan.ScrubStrings.Operations.Values)
                                    if (value.StartsWith("url_index") && value.Contains("(debug")) { debugrequest = true; break; }
                            if (debugrequest)
                            {
                                Log.LogLine(Log.Lvl.Debug, "POST_BACK function; url_index.header postdata:", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, fakeheader, true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "expanded to :", true, Log.OutputType.All);
                            }
                            // Placeholders are expanded in turn: date, site id, current subpage,
                            // variable element, every global element by property name, and config
                            // credentials.
                            postbackdata = fakeheader;
                            postbackdata = postbackdata.Replace("'urldate'", m_chan.UrlDate[0]);
                            postbackdata = postbackdata.Replace("'channel'", m_chan.Channel.SiteId);
                            if (m_chan.ScrubStrings.SubPageList != null) postbackdata = postbackdata.Replace("'subpage'", m_chan.ScrubStrings.SubPageList[0]); // current subpage level
                            postbackdata = postbackdata.Replace("'index_variable_element'", m_chan.VariableElement);
                            foreach (System.Reflection.PropertyInfo p in typeof(RW_GlobalElements).GetProperties())
                                postbackdata = postbackdata.Replace("'global_" + p.Name + "'", p.GetValue(m_chan.Globals, null).ToString());
                            if (postbackdata.Contains("'config_credentials")) { postbackdata = postbackdata.Replace("'config_credentials_user'", m_chan.User).Replace("'config_credentials_password'", m_chan.Password); }

                            // The unexpanded header is also stored on the channel for the current
                            // target, with the variable element filled in.
                            switch (target)
                            {
                                case "index":
                                    m_chan.UrlIndexPostData = fakeheader;
                                    m_chan.UrlIndexPostData = m_chan.UrlIndexPostData.Replace("'index_variable_element'", m_chan.VariableElement);
                                    foreach (System.Reflection.PropertyInfo p in typeof(RW_GlobalElements).GetProperties()) m_chan.UrlIndexPostData = m_chan.UrlIndexPostData.Replace("'global_" + p.Name + "'", m_chan.VariableElement);
                                    break;
                                case "detail":
                                    m_chan.UrlShowPostData = fakeheader;
                                    m_chan.UrlShowPostData = m_chan.UrlShowPostData.Replace("'index_variable_element'", m_chan.VariableElement); // same as above
                                    foreach (System.Reflection.PropertyInfo p in typeof(RW_GlobalElements).GetProperties()) m_chan.UrlShowPostData = m_chan.UrlShowPostData.Replace("'global_" + p.Name + "'", m_chan.VariableElement);
                                    break;
                                case "subdetail":
                                    m_chan.UrlSubdetailPostData = fakeheader;
                                    m_chan.UrlSubdetailPostData = m_chan.UrlSubdetailPostData.Replace("'index_variable_element'", m_chan.VariableElement); // same as above
                                    foreach (System.Reflection.PropertyInfo p in typeof(RW_GlobalElements).GetProperties()) m_chan.UrlSubdetailPostData = m_chan.UrlSubdetailPostData.Replace("'global_" + p.Name + "'", m_chan.VariableElement);
                                    break;
                            }
                            if (debugrequest)
                            {
                                string logdata = postbackdata;
                                // The channel password is masked before the expanded data is
                                // logged.
                                if (!string.IsNullOrEmpty(m_chan.Password)) logdata = logdata.Replace(m_chan.Password, "****");
                                Log.LogLine(Log.Lvl.Debug, logdata, true, Log.OutputType.All);
                            }

                            // url_index adaptation
                            if (urls[k + 1] != ScrubOps.UrlIndex)
                            {
                                urls[k + 1] = ScrubOps.UrlIndex;
                                if (debugrequest)
                                {
                                    Log.LogLine(Log.Lvl.Debug, "url_index modified :", true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Debug, ScrubOps.UrlIndex, true, Log.OutputType.All);
                                }
                            }
                        }
                    }
                }
            }

            // With two URLs this is the second page's content, or the first one's when the second
            // URL is empty.
            return htmlcontent;
        }

        #endregion
    }
}
