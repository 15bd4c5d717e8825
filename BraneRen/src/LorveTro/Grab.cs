/*
 * Fetches page text for the grabber from local files, FTP or HTTP(S), or by running an external
 * wget program and reading its output file, and it also posts usage statistics. FetchHtmlPage
 * turns per-site header lines into request settings. It retries with growing timeouts, repeats a
 * redirected fetch, decompresses the body and decodes it with the site's encoder. Cookies are
 * carried between requests through m_cookies and also written to hot_cookies.txt. For a two-URL
 * post-back, the first response is scrubbed through the channel in m_chan to build POST data, and
 * the second URL may be replaced before it is fetched. The wget variants delete old output, start
 * the process, poll until the output file is readable and then read the log for errors.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Web;
using System.Xml;
using System.IO.Compression;

namespace LorveTro
{
    /// <summary>
    /// An instance keeps state across calls: cookies passed from one HTTP request to the next, a
    /// redirection warning, and the channel that the index post-back path scrubs against.
    /// </summary>
    class Grab
    {
        /// <summary>
        /// Set by FetchHtmlPage when two attempts in a row end at the same final address; both
        /// constructors start it empty.
        /// </summary>
        string m_redirectionmessage = "";
        public string RedirectionMessage
        {
            get { return m_redirectionmessage; }
        }
        /// <summary>
        /// Only the channel constructor sets this; FetchHtmlPage dereferences it on the index
        /// post-back path, so a Grab built with the parameterless constructor must never take that
        /// path.
        /// </summary>
        private ChannelToUpdate m_chan;
        /// <summary>
        /// The initializer's empty collection is replaced with null by both constructors, so
        /// cookies start null and are filled later from siteini.Cookies or from response cookies.
        /// </summary>
        private CookieCollection m_cookies = new CookieCollection();

        /// <summary>
        /// Leaves m_chan null, which suits every fetch here except the post-back index path.
        /// </summary>
        public Grab()
        {
            m_cookies = null;
            m_redirectionmessage = "";
        }
        public Grab(ChannelToUpdate chan)
        {
            m_cookies = null;
            m_redirectionmessage = "";
            m_chan = chan;
        }


        ////// send config statistics for monitoring of used channels/extentions/options...
        //////
        public void UploadStatistics(string uploaddata, Utils u, bool log)
        {
            // Posts uploaddata as a UTF-8 form body to a fixed endpoint with a 10-second request
            // timeout.
            string serverUri = "http://statistics.example/wgstatistics-import/uploadStatistics.php";
            string username = "YOUR_STATISTICS_USER";
            string assw = "YOUR_STATISTICS_PASSWORD";

            WebRequest request = null;
            request = WebRequest.Create(serverUri);
            // Default process credentials are used only when user name and password are both
            // empty, because only then is their concatenation empty.
            if (username + assw == "")
                request.Credentials = System.Net.CredentialCache.DefaultCredentials;
            else
                request.Credentials = new NetworkCredential(username, assw);
            ((HttpWebRequest)request).UserAgent = "LorveTro+Plus";

            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            byte[] buffer = Encoding.UTF8.GetBytes(uploaddata);
            request.ContentLength = buffer.Length;
            request.Timeout = 10000;

            // The body is written before the guarded block, so an error while connecting or
            // writing goes to the caller instead of the log.
            Stream requestStream = request.GetRequestStream();
            requestStream.Write(buffer, 0, buffer.Length);
            requestStream.Close();

            WebResponse response = null;
            // Only GetResponse is guarded; on failure the message is logged and response stays
            // null, which skips the result block below.
            try
            {
                response = request.GetResponse();
            }
            catch (Exception e)
            {
                u.Log("\nstatistics upload error: " + e.Message);
            }
            // log the result
            if (log && response != null)
            {
                // Status and body are logged only when log is true; an empty body adds no response
                // line.
                u.Log("\nstatistics upload result: " + ((HttpWebResponse)response).StatusDescription);
                Stream sstream = response.GetResponseStream();
                StreamReader responsereader = new StreamReader(sstream, Encoding.UTF8);
                string resp = responsereader.ReadToEnd();
                if (resp != "")
                    u.Log("statistics upload response: " + resp);
                response.Close();
                responsereader.Close();
            }
            return;
        }



        ////// Set UseUnsafeHeaderParsing to true to allow decoding of invalid HTTP-headers!
        ////// UseUnsafeHeaderParsing, intended to support the unsafe header parsing configuration design for WebRequest and WebResponse while not breaking the app.config compatibility. 
        ////// BOOL = Indicates, whether the means that will be used to resolve whether the application supports unsafe header parsing. 
        ////// The user needs to set this to true, indicating that this application supports unsafe header parsing. It can be set to false as well.
        public static bool SetUseUnsafeHeaderParsing(bool b)
        {
            // Reaches the System.Net configuration internals by reflection. It finds the assembly
            // holding SettingsSection and the internal SettingsSectionInternal type, reads that
            // type's static non-public Section property, then writes its private
            // useUnsafeHeaderParsing field. Each step returns false if its member is absent, and
            // true comes only after the write. The change is process-wide and affects how later
            // HttpWebRequest responses have their headers parsed.
            Assembly RetAssembly = Assembly.GetAssembly(typeof(System.Net.Configuration.SettingsSection));
            if (RetAssembly == null)
                return false;
            Type RetType = RetAssembly.GetType("System.Net.Configuration.SettingsSectionInternal");
            if (RetType == null)
                return false;
            // A static property read through InvokeMember takes a null target and returns the
            // current section instance.
            object RetObject = RetType.InvokeMember("Section", BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.NonPublic, null, null, new Object[] { });
            if (RetObject == null)
                return false;
            FieldInfo RetField = RetType.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
            if (RetField == null)
                return false;
            RetField.SetValue(RetObject, b);
            return true;
        }

        ////// General method to validate a certificate. 
        ////// The return type is a bool and the 4 parameters are respectively  a Sender (here it is the webHttpRequest),  a certificate, a chain certificate and the SslPolicyError (DNSNameMismatch, ...))
        public static bool Validator(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // A certificate is accepted only when the policy check reports no errors; any name
            // mismatch, chain error or missing certificate rejects it. FTP and HTTP attempts
            // install this as the global ServicePointManager callback, so it covers every request
            // in the process afterwards.
            return sslPolicyErrors == SslPolicyErrors.None;
        }




        ///// the actual fetch task begins here
        /////
        public string FetchFile(string path, SiteIni siteini, Config conf)
        {
            // Reads a file URI whole through FileWebRequest and returns its text with
            // StreamReader's default UTF-8 and byte-order-mark detection. "i" is printed as a
            // progress mark; siteini and conf are unused, and errors are not caught here.
            string text = "";
            Uri url = new Uri(path);
            Console.Write("i");
            FileWebRequest fWebRequest = (FileWebRequest)WebRequest.Create(url);
            FileWebResponse fWebResponse = (FileWebResponse)fWebRequest.GetResponse();
            StreamReader sr = new StreamReader(fWebResponse.GetResponseStream());

            text = sr.ReadToEnd();
            sr.Close(); fWebResponse.Close();
            return text;
        }



        public string FetchFtpFile(string url, string target, SiteIni siteini, string type, Config conf, Utils u)
        {
            // Returns the downloaded FTP text, or "" once every attempt has failed; on a 404 the
            // exception message itself is returned as the text.
            string text = "";
            // A non-zero retry count in the site ini overrides the config value, and the same
            // applies to the timeout below.
            int retry = conf.Retry;
            if (siteini.Retry != 0) retry = siteini.Retry;
            // type is written as a one-character progress mark.
            Console.Write(type);
            string ftpuser = "";
            string ftppassword = "";

            // pickup credentials from site.ini url_index.header
            foreach (string str in siteini.UrlIndexHeaders)
            {
                // A header credentials=u1:p1 or credentials=u1,p1 gives user u1 and password p1;
                // credentials=u1 gives user u1 and an empty password. If several credentials lines
                // exist, the last one wins.
                if (str.StartsWith("credentials="))
                {
                    if (str.Split('=')[1] != "")
                    {
                        string headcred = str.Split('=')[1];
                        ftpuser = headcred.Split(new[] { ',', ':' })[0]; //credentials=user,password or credentials=user:password
                        // The password index [1] is read only when a separator exists, so a bare
                        // user name does not index past the end of the split.
                        if (str.Contains(",") || str.Contains(":"))
                        {
                            headcred = str.Split('=')[1];
                            ftppassword = headcred.Split(new[] { ',', ':' })[1]; //credentials=user,password or credentials=user:password
                        }
                    }
                }//if credential
            }//foreach

            int i = 0;
            // Seconds become milliseconds: a TimeOut of 10 gives 10000 ms.
            int timeout = conf.TimeOut * 1000;
            if (siteini.TimeOut != 0) timeout = siteini.TimeOut * 1000;

            // i counts attempts from 1. The loop stops when text is non-empty or i reaches retry;
            // being a do-while, it always makes at least one attempt, even with a retry count of
            // 0.
            do
            {
                i++;
                try
                {
                    // The callback is reassigned globally on every attempt before the request is
                    // created.
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(Validator);
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
                    request.Method = WebRequestMethods.Ftp.DownloadFile;
                    request.Credentials = new NetworkCredential(ftpuser, ftppassword);
                    request.Timeout = timeout;

                    FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                    Stream responseStream = response.GetResponseStream();
                    StreamReader reader = new StreamReader(responseStream);
                    text = reader.ReadToEnd();
                    reader.Close();
                    response.Close();
                }
                catch (WebException webException)
                {
                    // Cases match the exact message text; any other wording takes the default
                    // branch.
                    string retryReason = webException.Message;
                    switch (retryReason)
                    {
                        // On a 404 the message is returned as the text and i jumps to retry, which
                        // ends the loop.
                        case "The remote server returned an error: (404) Not Found.":
                            text = webException.Message;
                            i = retry;
                            break;
                        // A timeout gets no pause, so the next attempt starts at once with the
                        // same timeout.
                        case "The operation has timed out":
                            Console.WriteLine("\nError downloading page: " + webException.Message + " (" + i * timeout / 1000 + "sec)\nRetry " + i + " of " + retry + " times");
                            break;
                        // On a 550 the loop ends with text still "", so the caller gets an empty
                        // string.
                        case "The remote server returned an error: (550) File unavailable (e.g., file not found, no access).":
                            Console.WriteLine("\nError downloading page: File not (yet) available?");
                            i = retry;
                            break;
                        default:
                            // The pause grows with the attempt number: with a 10000 ms timeout,
                            // the third failure waits 30 seconds.
                            Console.WriteLine("\nError downloading page: " + webException.Message + "\nPausing " + i + " of " + retry + " times for " + (i * timeout) / 1000 + " seconds before re-try.");
                            Thread.Sleep(timeout * i);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Errors that are not WebExceptions are logged and retried with no pause.
                    u.Log("\nerror downloading page: " + e.Message + " (" + i * timeout / 1000 + "sec)\nretry " + i + " of " + retry + " times");
                    Console.WriteLine("\nerror downloading page: " + e.Message + " (" + i * timeout / 1000 + "sec)\nretry " + i + " of " + retry + " times");
                }
            } while (text == "" && i < retry);
            return text;
        }

        /// <summary>
        /// Overwrites hot_cookies.txt under Program.ConfigIniLogPath with a comment header, then
        /// one tab-separated line per cookie: domain, discard, path, secure, expiry, name and
        /// value, each followed by a blank line.
        /// </summary>
        private void SaveCookieFile(CookieCollection cc)
        {
            string line = "";
            StringWriter ccContent = new StringWriter();
            ccContent.WriteLine("#  Hot_Cookies, saved for the purpose of an actual LorveTro run");
            ccContent.WriteLine("#  Saved by WG++ " + DateTime.Now.ToShortDateString());
            ccContent.WriteLine("");
            foreach (Cookie curr in cc)
            {
                // Subtracts a fixed tick offset and divides by 10,000,000 ticks per second,
                // truncating to whole seconds. A cookie without an expiry has Expires at
                // DateTime.MinValue (0 ticks), so it gets a negative value.
                long expires = (curr.Expires.Ticks - 621356004000000000) / 10000000;
                line = curr.Domain + "\t" + curr.Discard + "\t" + curr.Path + "\t" + curr.Secure + "\t" + expires + "\t" + curr.Name + "\t" + curr.Value;
                ccContent.WriteLine(line);
                ccContent.WriteLine("");
            }
            System.IO.File.WriteAllText(Program.ConfigIniLogPath + "hot_cookies.txt", ccContent.ToString());
        }

        /// <summary>
        /// Returns the trimmed Location header for 301 (Moved, MovedPermanently) or 302 (Redirect)
        /// responses, and "" for any other status.
        /// </summary>
        private string GetRedirectURL(HttpWebResponse webresponse)
        {
            string redirectUrl = "";
            WebHeaderCollection prop;
            if (webresponse.StatusCode == HttpStatusCode.Moved ||
                webresponse.StatusCode == HttpStatusCode.Redirect ||
                webresponse.StatusCode == HttpStatusCode.MovedPermanently ||
                webresponse.StatusCode == HttpStatusCode.Moved)
            {
                prop = webresponse.Headers;
                redirectUrl = prop["Location"];
                redirectUrl = redirectUrl.Trim();
            }
            return redirectUrl;
        }


        public string FetchHtmlPage(string[] urls, string target, SiteIni siteini, string[] headers, string type, Config conf, Utils u, bool allowed)
        {
            // Fetches each URL in order and returns the decoded text of the last round; an empty
            // URL gives "" for that round. Header lines set the method, credentials, content type
            // and extras, target picks the encoder, and allowed picks the configured user agent
            // over the fixed one. For two URLs with a site post-back, round 0 is a GET whose
            // scrubbed response builds postdata and may rewrite urls[1], and round 1 then POSTs
            // it.
            string text = "";
            string uri;
            // postdata outlives the rounds: round 0's post-back step sets it, and round 1 uses it
            // in place of the header's own postdata value.
            string postdata = "";
            for (int i = 0; i < urls.Length; i++)
            {
                uri = urls[i];
                text = "";
                bool isIndex = false;
                bool isSoap = false;
                if (uri != "")
                {
                    // Cookies supplied by the site replace any carried from earlier requests at
                    // the start of each round.
                    if (siteini.Cookies != null) m_cookies = siteini.Cookies;

                    string method = "GET";
                    string contenttype = "application/x-www-form-urlencoded";
                    string referer = "";
                    string requestdata = "";
                    string accept = "";
                    string expect = "";
                    bool allowautoredirect = true;
                    // Keys are a running counter, so repeated custom header lines are all kept in
                    // input order.
                    Dictionary<int, string> customheaders = new Dictionary<int, string>();
                    bool credential = false;
                    string user = ""; string pass = ""; string domain = "";
                    string pointmgr = "";
                    
                    if (headers != null)
                    {
                        int chc = 0;//custom header counter
                        foreach (string str in headers)
                        {
                            // Up to three parts split on ',' or ':' give user, password and
                            // domain; for example credentials=u1:p1:D1 adds domain D1. credential
                            // becomes true even when only a user is given.
                            if (str.StartsWith("credentials="))
                            {
                                if (str.Split('=')[1] != "")
                                {
                                    string[] logarr = str.Split('=')[1].Split(new[] { ',', ':' });
                                    for (int l = 0; l < logarr.Length; l++) { if (l == 0) user = logarr[l]; if (l == 1) pass = logarr[l]; if (l == 2) domain = logarr[l]; };
                                    credential = true;
                                }
                            }
                            // servicepoint=1 turns off Expect100Continue for the whole process and
                            // servicepoint=2 only for this request's service point; both are
                            // applied in the POST section.
                            if (str.StartsWith("servicepoint"))
                            {
                                pointmgr = str.Split('=')[1];
                            }
                            // method=POST gives a form POST and method=SOAP a POST with an XML
                            // envelope body; any other value leaves GET.
                            if (str.StartsWith("method"))
                                if (str.Split('=')[1] == "POST") method = "POST";
                            if (str.StartsWith("method"))
                                if (str.Split('=')[1] == "SOAP")
                                {
                                    method = "POST";
                                    isSoap = true;
                                }
                            if (str.StartsWith("contenttype")) contenttype = str.Replace("contenttype=", "");
                            if (str.StartsWith("accept")) accept = str.Replace("accept=", "");
                            if (str.StartsWith("expect")) expect = str.Replace("expect=", "");
                            if (str.StartsWith("customheader")) { customheaders.Add(chc, str.Replace("customheader=", "")); chc++; }
                            // Boolean.Parse accepts only true or false, ignoring case; any other
                            // value throws here, outside the retry guard.
                            if (str.StartsWith("allowautoredirect")) allowautoredirect = Boolean.Parse(str.Replace("allowautoredirect=", ""));
                            if (str.StartsWith("referer")) referer = str.Replace("referer=", "");
                            // postdata is used only if method is already POST when this line is
                            // reached, so the method header must come before the postdata header.
                            if (str.StartsWith("postdata") && method == "POST")
                            {
                                if (postdata == "")
                                { requestdata = str.Replace("postdata=", ""); }
                                else
                                { requestdata = postdata.Replace("postdata=", ""); }
                            }
                        }

                        // In a two-URL post-back, round 0 is forced to GET whatever the method
                        // header says, and is marked as index so its response is scrubbed
                        // afterwards.
                        if (urls.Length == 2 && i == 0 && siteini.UrlIndexPostBack)
                        {
                            method = "GET";
                            isIndex = true;
                        }
                    }

                    ///// Encoder, for correction of charset...
                    /////
                    System.Text.Encoding encoder = null;
                    // Index, detail and subdetail use the site's encoders 0 to 2, mdb reuses
                    // detail's, robots is read as UTF-8, and any other target leaves encoder null.
                    switch (target)
                    {
                        case "index":
                            encoder = siteini.Encoder[0];
                            break;
                        case "detail":
                            encoder = siteini.Encoder[1];
                            break;
                        case "subdetail":
                            encoder = siteini.Encoder[2];
                            break;
                        case "mdb":
                            encoder = siteini.Encoder[1]; // set manageddefinitionsbase to be the same as detail = lower !
                            break;
                        case "robots":
                            encoder = System.Text.Encoding.GetEncoding("utf-8");
                            break;
                        default:
                            break;
                    }

                    ////// retry again and again and again...
                    //////
                    int retry = conf.Retry;
                    // Retry and timeout use the same site-over-config override as FetchFtpFile.
                    if (siteini.Retry != 0) retry = siteini.Retry;
                    HttpWebRequest httpWReq = null;
                    // Each URL gets a fresh container; it is swapped below for one holding
                    // m_cookies, so response cookies can be read back from whichever container was
                    // sent.
                    CookieContainer cookieContainer = new CookieContainer(); Stream stream = null;
                    bool redirected = false;
                    // Holds the final address of the previous attempt, so the loop can tell when a
                    // redirect has settled.
                    Uri urlprev = null;
                    // z counts attempts from 1 and also scales the timeout and the pauses.
                    int z = 0; 

                    ////// show retrieval in progress...
                    if (urls.Length == 2 && i == 0 && siteini.UrlIndexPostBack)
                        Console.Write("p");
                    else
                        Console.Write(type);

                    ////// retries here...
                    int timeout = conf.TimeOut * 1000;
                    if (siteini.TimeOut != 0) timeout = siteini.TimeOut * 1000;

                    // One pass is one attempt. The loop goes on while text is empty and attempts
                    // remain, and it also repeats after a redirect even when text was read.
                    // Example: a request to A lands on B, so redirected is true and urlprev is B.
                    // The repeat sends the cookies gathered on the way, lands on B again, matches
                    // urlprev, records the warning and stops.
                    do
                    {
                        z++;
                        redirected = false;
                        try
                        {
                            // Installed globally again on every attempt, just as in FetchFtpFile.
                            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(Validator);
                            
                            httpWReq = (HttpWebRequest)WebRequest.Create(uri);


                            ////// proxy
                            if (conf.Proxy != null)
                            {
                                WebProxy proxy = new WebProxy();
                                if (conf.Proxy != "automatic")
                                {
                                    proxy.Address = new Uri("http://" + conf.Proxy);
                                    if (conf.User != null && conf.Password != null)
                                        proxy.Credentials = new NetworkCredential(conf.User, conf.Password);
                                    httpWReq.Proxy = proxy;
                                }
                                //proxysettings are by default global
                            }


                            ////// credentials, from the headers when given, otherwise the default ones...
                            ////// 
                            if (!credential)
                            { ((HttpWebRequest)httpWReq).UseDefaultCredentials = true; }

                            else if (domain == "")
                            { ((HttpWebRequest)httpWReq).Credentials = new NetworkCredential(user, pass); }

                            else
                            { ((HttpWebRequest)httpWReq).Credentials = new NetworkCredential(user, pass, domain); }

                            // The timeout grows per attempt: with 10000 ms the attempts allow 10,
                            // 20 and 30 seconds. Credentials come from the headers when given,
                            // with the domain form used when a domain was given, and default
                            // credentials otherwise.
                            httpWReq.Timeout = z * timeout; httpWReq.CookieContainer = cookieContainer;

                            // allowed chooses the configured user agent; otherwise a fixed agent
                            // string is sent.
                            if (allowed)
                                httpWReq.UserAgent = conf.UserAgent;
                            else
                                httpWReq.UserAgent = "LorveTro+Plus";

                            // Accept is set to "" when no accept header line was given.
                            httpWReq.Method = method; httpWReq.ContentType = contenttype;
                            httpWReq.Accept = accept;

                            ////// expect 100-continue, evaluated for the service point of the uri
                            if (expect != "")
                            {
                                // From expect=100-continue=false, removing spaces, "100-continue"
                                // and "=" leaves "false", which turns the flag off;
                                // expect=100-continue leaves "", which turns it on, and other
                                // leftovers leave it off. expect is rewritten in place, so only
                                // the first attempt applies it, but the service point setting
                                // carries on to later attempts and requests to that host.
                                bool exp = false;
                                if (expect.Contains("100-continue"))
                                {
                                    expect = expect.Replace(" ", "").Trim().Replace("100-continue", "").Replace("=", "");
                                    if (expect == "true" || expect == "") exp = true;
                                    if (expect == "false") exp = false;
                                    ServicePoint sp = ServicePointManager.FindServicePoint(new Uri(uri));
                                    sp.Expect100Continue = exp;
                                }
                            }

                            // With false, a 3xx response is returned as it is, so the 302 logging
                            // below can see it.
                            httpWReq.AllowAutoRedirect = allowautoredirect;

                            ////// here we eventually put in the gzip flag !!!!
                            if (siteini.Compression == "gzip" || siteini.Compression == "deflate")
                            { httpWReq.Headers["Accept-Encoding"] = "gzip, deflate"; }
                            // Every request asks for no caching; gzip or deflate encoding is
                            // requested only when the site declares compression.
                            httpWReq.Headers["Pragma"] = "no-cache"; httpWReq.Headers["Cache-Control"] = "no-cache";

                            ////// packing custom header...
                            if (customheaders.Count != 0)
                            {
                                foreach (KeyValuePair<int, string> kv in customheaders)
                                {
                                    // customheader=Name=Value is split at '=': the name is the
                                    // part before the first '=' and the value is the part between
                                    // the first and second.
                                    string keystr = kv.Value.Split(new string[] { "=" }, StringSplitOptions.None)[0].Trim();
                                    string valstr = kv.Value.Split(new string[] { "=" }, StringSplitOptions.None)[1].Trim();
                                    bool boolstr = false;
                                    bool isbool = false;
                                    if (valstr == "true" || valstr == "false") isbool = true;
                                    if (valstr == "true") boolstr = true;
                                    if (valstr == "false") boolstr = false;
                                    // A value of exactly true or false goes through Add with
                                    // bool.ToString, so customheader=X1=true sends "X1: True".
                                    // Other values use the indexer, which replaces any earlier
                                    // header of that name.
                                    if (!isbool)
                                    { httpWReq.Headers[keystr] = valstr; }
                                    else
                                    { httpWReq.Headers.Add(keystr + ":" + boolstr); }
                                }
                            }



                            ////// post specific, see if content related SOAP request!!!
                            if (httpWReq.Method == "POST")
                            {
                                // ASCII encoding turns non-ASCII characters in the form data into
                                // '?'.
                                ASCIIEncoding ascii = new ASCIIEncoding();
                                httpWReq.ContentType = contenttype; httpWReq.Referer = referer;
                                if (pointmgr == "1")
                                    System.Net.ServicePointManager.Expect100Continue = false;
                                if (pointmgr == "2")
                                { httpWReq.ServicePoint.Expect100Continue = false; }

                                if (!isSoap)
                                {
                                    // ContentLength is set before the request stream is opened,
                                    // and the byte count matches the ASCII bytes written.
                                    byte[] postBytes = ascii.GetBytes(requestdata);
                                    httpWReq.ContentLength = postBytes.Length;
                                    Stream postStream = httpWReq.GetRequestStream(); postStream.Write(postBytes, 0, postBytes.Length); postStream.Flush(); postStream.Close();
                                }
                                else
                                {
                                    string content = "";
                                    XmlDocument soapEnvelopeXml = new XmlDocument();
                                    // A null resolver keeps LoadXml from fetching external
                                    // resources named in the envelope.
                                    soapEnvelopeXml.XmlResolver = null;
                                    if (requestdata.StartsWith("@"))
                                        {
                                        // A verbatim-style value loses its last character and
                                        // every @" pair, so @"<a/>" becomes <a/>.
                                        content = requestdata.Remove(requestdata.Length -1).Replace("@\"", "");
                                        }
                                    else
                                        { content = requestdata; }
                                    // Invalid XML throws here and is caught by the general
                                    // handler, which logs it and tries again.
                                    soapEnvelopeXml.LoadXml(content); //text
                                    using (Stream stream2 = httpWReq.GetRequestStream())
                                    {
                                        soapEnvelopeXml.Save(stream2);
                                    }
                                }
                            }


                            ////// seek cookies...
                            if (this.m_cookies != null)
                            {
                                // Only a non-empty collection replaces the container, and it also
                                // becomes cookieContainer, so later reads take response cookies
                                // from the container that was sent.
                                if (m_cookies.Count > 0)
                                {
                                    CookieContainer cookieContainer2 = new CookieContainer();
                                    cookieContainer2.Add(m_cookies);
                                    httpWReq.CookieContainer = cookieContainer2;
                                    cookieContainer = cookieContainer2;
                                 }
                            }

                            ////// setting it to true allow decoding of invalid HTTP-headers...
                            SetUseUnsafeHeaderParsing(true);

                            // GetResponse throws a WebException for error statuses, handled below;
                            // a 3xx with auto-redirect off returns normally.
                            HttpWebResponse httpWRes = (HttpWebResponse)httpWReq.GetResponse();
                            stream = httpWRes.GetResponseStream();
                            // Each read waits the base timeout, not the per-attempt scaled one.
                            stream.ReadTimeout = timeout;
                            ////// is it a redirect
                            redirected = httpWReq.RequestUri != httpWReq.Address;
                            if (urlprev == httpWReq.Address)
                            {
                                m_redirectionmessage = "url redirection warning : redirection persists, check url settings!";
                                redirected = false;
                            }
                            urlprev = httpWReq.Address;


                            // Cookies are kept for the next request after a redirect or in any
                            // two-URL fetch, so round 1 sends the session cookies that round 0
                            // received.
                            if (redirected || urls.Length == 2)
                                m_cookies = cookieContainer.GetCookies(httpWReq.RequestUri);


                            ////// save the cookies unless a cookie file is loaded
                            if (siteini.LoadCookie == null) SaveCookieFile(cookieContainer.GetCookies(httpWReq.RequestUri));

                            ////// needed to decompress stream
                            if (httpWRes.ContentEncoding.ToLower().Contains("gzip"))
                            { stream = new GZipStream(stream, CompressionMode.Decompress); }
                            else
                            {
                                // The response's Content-Encoding comes first; unknown non-empty
                                // encodings are read raw.
                                if (httpWRes.ContentEncoding.ToLower().Contains("deflate"))
                                { stream = new DeflateStream(stream, CompressionMode.Decompress); }
                                else
                                {
                                    // When the response declares no encoding, the site's
                                    // compression setting still forces gzip or deflate
                                    // decompression.
                                    if (httpWRes.ContentEncoding == "")
                                    { if (siteini.Compression == "gzip") { stream = new GZipStream(stream, CompressionMode.Decompress); };
                                    if (siteini.Compression == "deflate") { stream = new DeflateStream(stream, CompressionMode.Decompress); }; }
                                }
                            }


                            ////// now get the stream in the correct encoding
                            StreamReader reader = new StreamReader(stream, encoder);
                            // Reads the body with the encoder chosen by target.
                            text = reader.ReadToEnd();
                            stream.Close();

                            int resultcode = (int)httpWRes.StatusCode;
                            // Logging covers only 302; it can be reached mainly when
                            // allowautoredirect=false lets the redirect through unfollowed.
                            if (resultcode == 302)
                            {
                                string redirectUrl = GetRedirectURL(httpWRes);
                                u.Log("WebResponse StatusCode " + resultcode + " detected");
                                if (redirectUrl != "") u.Log("redirect URL : " + redirectUrl); else u.Log("no redirect URL found!");
                            }
                        }
                        catch (WebException webException)
                        {
                            string retryReason = webException.Message;
                            // For robots, any WebException means no robots data: the message
                            // becomes the text and retries stop.
                            if (target == "robots") retryReason = "robots";
                            switch (retryReason)
                            {
                                // A 404's message text becomes the result and ends the retries,
                                // and it goes on to HTML decoding and return like a page.
                                case "The remote server returned an error: (404) Not Found.":
                                    text = webException.Message;
                                    z = retry;
                                    break;
                                // A timeout retries at once; the next attempt's own timeout is
                                // larger because it scales with z.
                                case "The operation has timed out":
                                    Console.WriteLine("\nerror downloading page: " + webException.Message + " (" + z * timeout / 1000 + "sec)\nRetry " + z + " of " + retry + " times");
                                    break;
                                case "robots":
                                    text = webException.Message;
                                    Console.WriteLine("\nno robots data found");
                                    Console.WriteLine("skipped robots check");
                                    u.Log("\nno robots data found");
                                    u.Log("skipped robots check");
                                    z = retry;
                                    break;
                                default:
                                    Console.WriteLine("\nerror downloading page: " + webException.Message + "\npausing " + z + " of " + retry + " times for " + (z * timeout) / 1000 + " seconds before re-try.");
                                    // Pauses timeout × attempt before retrying, for example 20
                                    // seconds on the second failure with a 10000 ms timeout.
                                    Thread.Sleep(timeout * z);
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            // Other errors, such as XML parsing, are logged and retried with no
                            // pause.
                            u.Log("\nerror downloading page: " + e.Message + " (" + z * timeout / 1000 + "sec)\nretry " + z + " of " + retry + " times");
                            Console.WriteLine("\nerror downloading page: " + e.Message + " (" + z * timeout / 1000 + "sec)\nretry " + z + " of " + retry + " times");
                        }
                        // Retries while text is empty and attempts remain, and otherwise leaves
                        // unless a redirect asks for one more pass.
                        if (text == "" && z < retry) continue; if (!redirected) break;
                    } while (true);
                }

                // Decodes HTML entities in whatever text came back, error messages included: &amp;
                // becomes &.
                text = System.Web.HttpUtility.HtmlDecode(text);
                ////// post means eventual uri rebuild...
                ////// does further work with patterns of data!
                if (i == 0)
                {
                    if (isIndex)
                    {
                        // Every '|' is replaced with "!?!?!" before the text goes to the scrubber.
                        text = text.Replace("|", "!?!?!");
                        // After ScrubPostData, the scrubber's UrlIndex is read below as the
                        // candidate second URL.
                        Scrub scrubber = new Scrub(conf, m_chan, false);
                        scrubber.ScrubPostData(text, m_chan.ScrubStrings);

                        // Each postdata line in the channel's url_index headers rebuilds postdata,
                        // so with several such lines the last one wins.
                        for (int j = 0; j <  m_chan.ScrubStrings.UrlIndexHeaders.Length; j++)
                        {
                            string headstr = m_chan.ScrubStrings.UrlIndexHeaders[j];
                            if (headstr.StartsWith("postdata"))
                            {
                                bool dbg = false;
                                try
                                {
                                    // An empty or missing url_index throws here; the empty catch
                                    // keeps that from stopping the post-back.
                                    if (m_chan.ScrubStrings.UrlIndex[0].Contains("debug"))
                                        dbg = true;
                                }//just catch for no index found
                                catch { }
                                // Debug logging is also turned on by any url_index operation
                                // holding "(debug".
                                if (!dbg)
                                    foreach (string opstr in m_chan.ScrubStrings.Operations.Values)
                                    //checks operations for debug due to post processed headerdata's            
                                        if (opstr.StartsWith("url_index") && opstr.Contains("(debug"))
                                        { dbg = true; break; }
                                if (dbg) { u.Log("\nPOST_BACK function; url_index.header postdata:"); u.Log(headstr); u.Log("\nexpanded to :"); }

                                postdata = headstr;
                                // Placeholders are replaced with channel values. For
                                // postdata=day='urldate'&ch='channel', with first url date d1 and
                                // site id s1, the result is postdata=day=d1&ch=s1; the "postdata="
                                // prefix is removed later when round 1 reads it.
                                postdata = postdata.Replace("'urldate'", m_chan.UrlDate[0]);
                                postdata = postdata.Replace("'channel'", m_chan.Site_Id);
                                if (m_chan.ScrubStrings.SubPageList != null)
                                    postdata = postdata.Replace("'subpage'", m_chan.ScrubStrings.SubPageList[0]);
                                postdata = postdata.Replace("'index_variable_element'", m_chan.VariableElement);
                                //for db credentials
                                if (postdata.Contains("'config_credentials"))
                                    postdata = postdata.Replace("'config_credentials_user'", m_chan.User).Replace("'config_credentials_password'", m_chan.Password);

                                // Only the variable-element placeholder is written back into the
                                // channel's header list.
                                m_chan.ScrubStrings.UrlIndexHeaders[j] = headstr.Replace("'index_variable_element'", m_chan.VariableElement);
                                if (dbg) u.Log(postdata);
                                // The caller's array is changed in place, and since post-back
                                // needs exactly two URLs, index 1 exists; the for loop then
                                // fetches the new URL in round 1.
                                if (urls[i + 1] != scrubber.UrlIndex)
                                {
                                    urls[i + 1] = scrubber.UrlIndex; //insert for second round since the array is updated and used below
                                    if (dbg) { u.Log("\nurl_index modified :"); u.Log(scrubber.UrlIndex); }
                                }
                            }
                        }
                    }
                }
            }
            // Returns the last round's text: in a post-back this is the POST response, not the
            // index page.
            return text;
        }//end fetch XML document



        public string FetchHtmlPageWithWget(string url, bool index, SiteIni siteini, string type, Config conf)
        {
            // Builds the arguments for wget.bat in the config path, in this order: quoted URL with
            // '"' written as %22, then output path, proxy, retry count, timeout, and optional
            // --load-cookies file. It then waits for wget.dat and returns its decoded text.
            string text = "";
            if (url != "")
            {
                Console.Write(type);
                Encoding encoder = null;
                if (index)
                {
                    // Index fetches use encoder 0 and all others use encoder 1.
                    encoder = siteini.Encoder[0];
                }
                else
                {
                    encoder = siteini.Encoder[1];
                }
                string retry = "" + conf.Retry;
                if (siteini.Retry != 0) retry = "" + siteini.Retry;

                ////// wget file path
                ////// 
                string resultFile = conf.ConfigIniLogPath + "wget.dat";
                string logFile = conf.ConfigIniLogPath + "wget.log";

                ////// wget retry data
                //    -t  --tries=number              set number of retries to number (0 unlimits)
                //    -T  --timeout=seconds           set read timeout to seconds
                //    -w, --wait=seconds              wait seconds between retrievals

                string timeOut = "" + conf.TimeOut;
                if (siteini.TimeOut != 0) timeOut = "" + siteini.TimeOut;

                ///// proxy settings
                ///// 
                string proxy = conf.Proxy;
                if (proxy == "automatic")
                {
                    //// proxy is determined by IE, fetch it at this point
                    //// when no proxy is found use the "none" option
                    HttpWebRequest uuri = (HttpWebRequest)HttpWebRequest.Create(url);
                    IWebProxy pxy = uuri.Proxy;
                    proxy = pxy.GetProxy(uuri.RequestUri).ToString();
                    proxy = proxy.Replace("http://", "").Replace("/", "");
                    int dummy = 0;
                    try { Int32.TryParse(proxy.Substring(proxy.LastIndexOf(":") + 1, 1), out dummy); }
                    catch { }
                    if (dummy <= 0) proxy = "none";
                }

                string arguments = "\"" + url.Replace("\"", "%22") + "\" " + conf.ConfigIniLogPath + " " + proxy + " " + retry + " " + timeOut;
                //// set cookie load defaults
                string cookName = "none";
                if (siteini.LoadCookie != null)
                {
                    // The cookie file name is taken relative to the config path.
                    cookName = conf.ConfigIniLogPath + siteini.LoadCookie;
                    arguments = "\"" + url.Replace("\"", "%22") + "\" " + conf.ConfigIniLogPath + " " + proxy + " " + retry + " " + timeOut + " --load-cookies " + cookName;
                }
                // Stale output is deleted first, so the poll below waits for fresh results.
                try { System.IO.File.Delete(resultFile); }
                catch { }
                try { System.IO.File.Delete(logFile); }
                catch { }

                /// exe part
                Process process = new Process();
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.FileName = conf.ConfigIniLogPath + "wget.bat";
                process.StartInfo.Arguments = arguments;
                process.Start();

                bool fileAccessed = false;
                string logFileContents = "";
                string errorMesg = "";
                int connectTimedOut = 0;

                fileAccessed = false;
                // Keeps trying to read wget.dat, with no delay and no attempt limit, until a read
                // succeeds.
                do
                {
                    try
                    {
                        text = System.IO.File.ReadAllText(conf.ConfigIniLogPath + "wget.dat", encoder);
                        fileAccessed = true;
                    }
                    catch
                    {
                    }
                } while (fileAccessed == false);
                // Close frees the Process object without ending the program; the output file is
                // deleted once read.
                process.Close(); System.IO.File.Delete(conf.ConfigIniLogPath + "wget.dat");
                
                // wget.log must exist here, since this read is unguarded.
                logFileContents = System.IO.File.ReadAllText(conf.ConfigIniLogPath + "wget.log");
                if (logFileContents.Contains("ERROR"))
                {
                    // The first match wins: an ERROR line first, then a resolve failure, then a
                    // connection timeout.
                    errorMesg = "\nError downloading page: " + logFileContents.Substring(logFileContents.IndexOf("ERROR")).Trim();
                }
                else if (logFileContents.Contains("unable to resolve host address"))
                {
                    errorMesg = "\nError downloading page: " + logFileContents.Substring(logFileContents.IndexOf("unable to resolve host address")).Trim();
                }
                else if (logFileContents.Contains("Connection timed out"))
                {
                    // Reads the retry count from the last "try:" text: for "try: 3)  C", ": " is
                    // at 3, and the length 6 − 3 − 2 = 1 gives "3".
                    string searchStr = logFileContents.Substring(logFileContents.LastIndexOf("try:"), 10);
                    int idx = searchStr.IndexOf(": ");
                    connectTimedOut = int.Parse(searchStr.Substring(idx + 2, searchStr.IndexOf(")") - idx - 2));
                    searchStr = "" + connectTimedOut;
                    errorMesg = "\nConnection timed out, retried " + searchStr + " time(s)";
                }

                string outcome = "";
                // " : succes" is shown when retries happened, and an empty text overrides it with
                // " : failed"; this is printed only alongside an error message.
                if (connectTimedOut > 0 && text != null) outcome = " : succes";
                if (text == "") outcome = " : failed";

                if(errorMesg != "") Console.WriteLine(errorMesg + outcome);
                
                text = HttpUtility.HtmlDecode(text);
            }
            return text;
        }

        public string FetchHtmlPageWithWget(string url, bool index, SiteIni siteini, string type, Config conf, string batch)
        {
            // Runs wget.exe directly, passing the proxy through --execute and setting log and
            // output files; no retry or timeout arguments are given, and batch is unused. text
            // starts null, so an empty URL returns null.
            string text = null;
            if (url != "")
            {
                Console.Write(type);
                Encoding encoder = null;
                if (index)
                {
                    encoder = siteini.Encoder[0];
                }
                else
                {
                    encoder = siteini.Encoder[1];
                }

                ////// wget file path
                ////// 
                string resultFile = conf.ConfigIniLogPath + "wget.dat";
                string logFile = conf.ConfigIniLogPath + "wget.log";

                ///// proxy settings
                ///// 
                string proxy = conf.Proxy;
                // Proxy lookup works the same as in the other overload, except the parse here has
                // no guard of its own.
                if (proxy == "automatic")
                {
                    //// proxy is determined by IE, fetch it at this point
                    //// when no proxy is found use the "none" option
                    HttpWebRequest uuri = (HttpWebRequest)HttpWebRequest.Create(url);
                    IWebProxy pxy = uuri.Proxy;
                    proxy = pxy.GetProxy(uuri.RequestUri).ToString();
                    proxy = proxy.Replace("http://", "").Replace("/", "");
                    int dummy=0;
                    Int32.TryParse(proxy.Substring(proxy.LastIndexOf(":")+1,1), out dummy);
                    if (dummy<=0) proxy = "none";
                }

                // With proxy "none" and URL u1 this gives --execute=http_proxy=none "u1"
                // --output-file=<path>wget.log --output-document=<path>wget.dat.
                string arguments = "--execute=http_proxy=" + proxy + " \"" + url.Replace("\"", "%22") + "\" --output-file=" + conf.ConfigIniLogPath + "wget.log --output-document=" + conf.ConfigIniLogPath + "wget.dat";
                //// set cookie load defaults
                string cookName = "none";
                if (siteini.LoadCookie != null)
                {
                    cookName = conf.ConfigIniLogPath + siteini.LoadCookie;
                    // Adds the site's cookie file, taken relative to the config path.
                    arguments = arguments+" --load-cookies "+cookName;
                }

                // Old output is removed so that only this run's file ends the poll.
                try { System.IO.File.Delete(resultFile); }
                catch { }
                try { System.IO.File.Delete(logFile); }
                catch { }

                /// exe part
                Process process = new Process();
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.FileName = conf.ConfigIniLogPath + "wget.exe";
                process.StartInfo.Arguments = arguments;
                process.Start();

                bool fileAccessed = false;
                string logFileContents = "";
                string errorMesg = "";
                int connectTimedOut = 0;

                fileAccessed = false;
                // Polls without delay or limit until wget.dat can be read with the chosen encoder.
                do
                {
                    try
                    {
                        text = System.IO.File.ReadAllText(conf.ConfigIniLogPath + "wget.dat", encoder);
                        fileAccessed = true;
                    }
                    catch { }
                } while (fileAccessed == false);
                process.Close(); System.IO.File.Delete(conf.ConfigIniLogPath + "wget.dat");
                
                // Error reporting from the log works as in the other overload.
                logFileContents = System.IO.File.ReadAllText(conf.ConfigIniLogPath + "wget.log");
                if (logFileContents.Contains("ERROR"))
                {
                    errorMesg = "\nError downloading page: " + logFileContents.Substring(logFileContents.IndexOf("ERROR")).Trim();
                }
                else if (logFileContents.Contains("unable to resolve host address"))
                {
                    errorMesg = "\nError downloading page: " + logFileContents.Substring(logFileContents.IndexOf("unable to resolve host address")).Trim();
                }
                else if (logFileContents.Contains("Connection timed out"))
                {
                    string searchStr = logFileContents.Substring(logFileContents.LastIndexOf("try:"), 10);
                    int idx = searchStr.IndexOf(": ");
                    connectTimedOut = int.Parse(searchStr.Substring(idx + 2, searchStr.IndexOf(")") - idx - 2));
                    searchStr = "" + connectTimedOut;
                    errorMesg = "\nConnection timed out, retried " + searchStr + " time(s)";
                }

                string outcome = "";
                // With a null text, " : succes" is skipped and " : failed" is not set, so no
                // outcome is added.
                if (connectTimedOut > 0 && text != null) outcome = " : succes";
                if (text == "") outcome = " : failed";

                if(errorMesg != "") Console.WriteLine(errorMesg + outcome);
                
                // HtmlDecode returns null unchanged, so an empty URL still yields null.
                text = HttpUtility.HtmlDecode(text);
            }
            return text;
        }

    } //class
} //namespace
