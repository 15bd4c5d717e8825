/*
 * Reads LorveTro++.config.xml from the given path and stops the process when a step cannot
 * complete. It restarts LorveTro++.log.txt, then loads time-zone data, trying a single file next
 * to the executable, then a tzdata folder, then an embedded resource. It reads the global settings
 * (output file, mode, post-processing, proxy, credentials, user-agent, update, logging, timespan,
 * retry, skip) into read-only properties. It then loads the channel elements into a DataTable,
 * normalises each row's update value, resolves same_as rows against earlier rows, picks one site
 * ini per site (the highest revision when several are found below Path) and reports duplicate
 * xmltv_id values. Pass tells callers whether setup succeeded; many failures instead call
 * Environment.Exit(1) after wu.Wait(5). ChannelToUpdate later reads Channels rows by index
 * together with Sites and Credentials.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using System.Data;

namespace LorveTro // WG++ reads from the config.xml file the needful
{

    internal class Config
    {

        private TimeZones m_tz;
        private string m_nameversionauthor, m_configinilogpath, m_xmltvfile, m_mode;
        private string[] m_postprocess;
        private string m_proxy, m_user, m_password;
        /// <summary>
        /// Keyed by the inner text of each credentials element; the value is [user, password], and
        /// either slot is null when its attribute is missing.
        /// </summary>
        private Dictionary<string, string[]> m_credentials;
        // <update> overrides the update mode configured per channel
        // <logging> switches logging on or off
        // <timespan> number of days, optionally followed by the time to start from (one show only)
        // <retry> number of retries, with time-out and delay attributes
        // <skip> hours and minutes to skip, or noskip
        // <user-agent> set the user-agent for page requests
        private string m_update, m_useragent;
        /// <summary>
        /// False unless the logging element reads "on" in any letter case; the outer catch forces
        /// it to true.
        /// </summary>
        private bool m_logging;
        /// <summary>
        /// m_retry defaults to 6 and m_timeout to 10; the three delays stay 0 when their attributes
        /// are absent or not integers.
        /// </summary>
        private int m_days, m_retry, m_timeout, m_chandelay, m_indexdelay, m_showdelay;
        /// <summary>
        /// Default to 12 hours and 0 minutes when the skip element is absent or does not have
        /// exactly two parts.
        /// </summary>
        private TimeSpan m_hourskip, m_minuteskip;
        private bool m_noskip;
        /// <summary>
        /// Set only together with m_oneshowonly, from a second timespan value that parses as a
        /// date/time.
        /// </summary>
        private DateTime m_timeoneshowonly;
        /// <summary>
        /// The DataSet's "channel" table; after the constructor each non-null update value is one
        /// of incremental, light, smart, full or none.
        /// </summary>
        private DataTable m_channels;
        /// <summary>
        /// Counts only rows whose update value is one of the four valid modes.
        /// </summary>
        private int m_chans2update;
        private bool m_oneshowonly = false;
        private bool m_pass;
        /// <summary>
        /// Keyed by site name, or by "empty" for rows whose site ini could not be found.
        /// </summary>
        private Dictionary<string, SiteIni> m_sites;
        /// <summary>
        /// Assigned only in the outer catch, just before Environment.Exit.
        /// </summary>
        private Exception m_exception;

        public TimeZones TZ { get { return m_tz; } }
        public string NameVersionAuthor { get { return m_nameversionauthor; } }
        public string ConfigIniLogPath { get { return m_configinilogpath; } }
        public string XmltvFile { get { return m_xmltvfile; } }
        public string Mode { get { return m_mode; } }
        public string[] PostProcess { get { return m_postprocess; } }
        public string Proxy { get { return m_proxy; } }
        public string User { get { return m_user; } }
        public string Password { get { return m_password; } }
        public Dictionary<string, string[]> Credentials { get { return m_credentials; } }
        public string Update { get { return m_update; } }
        public string UserAgent { get { return m_useragent; } }
        public bool Logging { get { return m_logging; } }
        public int Days { get { return m_days; } }
        public DateTime TimeOneShowOnly { get { return m_timeoneshowonly; } }
        public int Retry { get { return m_retry; } }
        public int TimeOut { get { return m_timeout; } }
        public int ChanDelay { get { return m_chandelay; } }
        public int IndexDelay { get { return m_indexdelay; } }
        public int ShowDelay { get { return m_showdelay; } }
  
        public TimeSpan HourSkip { get { return m_hourskip; } }
        public TimeSpan MinuteSkip { get { return m_minuteskip; } }
        public bool NoSkip { get { return m_noskip; } }
        public DataTable Channels { get { return m_channels; } }
        public int Chans2Update { get { return m_chans2update; } }
        public bool OneShowOnly { get { return m_oneshowonly; } }
        /// <summary>
        /// The only setter; the constructor clears it on load, time-zone, ini-listing and
        /// duplicate-channel failures.
        /// </summary>
        public bool Pass { get { return m_pass; } set { m_pass = value; } }
        public Dictionary<string, SiteIni> Sites { get { return m_sites; } }
        public Exception Exception { get { return m_exception; } }

        /// <summary>
        /// Leaves every field at its default; all settings are filled only by the constructor
        /// below.
        /// </summary>
        public Config()
        {
        }

        public Config(string Path, string NameVersion, string Author, DateTime JobStart)
        {
            m_pass = true;
            m_configinilogpath = Path;

            string sConfigFile = Path + "LorveTro++.config.xml";
            string sLogFile = Path + "LorveTro++.log.txt";
            // dirName and exepath hold the same directory: time-zone data is looked for beside the
            // executable, while the config, log, Wget and ini files are looked for under Path.
            string dirName = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            string tzd = dirName + System.IO.Path.DirectorySeparatorChar.ToString() + "tzdata";
            string exepath = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            string timezonesdatatxt = exepath + System.IO.Path.DirectorySeparatorChar.ToString() + "timezonesdata.txt";

            // File.Delete raises no error when the file does not exist, so each run starts a fresh
            // log.
            File.Delete(sLogFile);
            m_nameversionauthor = NameVersion + " -- " + Author;
            string n = "";
            // Builds a dash underline as long as the name/version/author line.
            while (n.Length < m_nameversionauthor.Length) { n = n + "-"; }
            Utils wu = new Utils(sLogFile);

            wu.Log(NameVersionAuthor);
            wu.Log(n);
            wu.Log("job started at " + JobStart.ToString() + "\n");

            wu.Log("\nreading config file: " + sConfigFile);
            try
            {
                if (File.Exists(sConfigFile))
                {
                    // -----------   load the config file and just read lots of settings ...
                    XmlDocument config = new XmlDocument();
                    // With no resolver, DTDs and external entities referenced by the file are not
                    // fetched.
                    config.XmlResolver = null;
                    try
                    {
                        config.Load(sConfigFile);
                    }
                    catch (Exception ex)
                    {
                        wu.Log("corrupt config file - " + sConfigFile);
                        wu.Log("\n" + ex.Message);
                        Console.WriteLine("\ncorrupt config file - " + sConfigFile + "\n");
                        wu.Log("execution stopped");
                        m_pass = false;
                        // The rethrow reaches the outer catch, which ends the process.
                        throw;
                    }
                    XmlNode settings = config.SelectSingleNode("//settings");
                    // A config file without a settings element ends the process right here, before
                    // any time-zone data is read.
                    if (settings == null)
                    {
                        wu.Log("\nconfig file " + sConfigFile + " doesn't contain the program settings");
                        wu.Log("check file content");
                        Console.WriteLine("\nconfig file " + sConfigFile + " doesn't contain the program settings");
                        Console.WriteLine("execution stopped");
                        wu.Wait(5);
                        Environment.Exit(1);
                    }
                }
                else
                {
                    wu.Log("config file " + sConfigFile + " doesn't exist");
                    Console.WriteLine("\nconfig file - " + sConfigFile + " doesn't exist\n");
                    wu.Log("execution stopped");
                    // With Pass false, time-zone loading is skipped, haveTz stays false and the
                    // else branch below exits the process.
                    m_pass = false;
                }

                bool haveTz = false;
                if (m_pass)
                {
                    wu.Log("loading timezone data");
                    // Source order: timezonesdata.txt first; the tzdata folder is tried only when
                    // the file is absent, since a failed file load rethrows.
                    if (File.Exists(timezonesdatatxt))
                    {
                        try
                        {
                            wu.Log("single file: " + timezonesdatatxt);
                            m_tz = new TimeZones(timezonesdatatxt, "file", ConfigIniLogPath + "LorveTro++.log.txt");
                            haveTz = true;
                        }
                        catch (Exception ex)
                        {
                            wu.Log("error while loading TimeZones database from " + timezonesdatatxt);
                            wu.Log(ex.Message);
                            wu.Log(ex.StackTrace);
                            m_pass = false;
                            throw;
                        }
                    }
                    if (Directory.Exists(tzd) & !haveTz)
                    {
                        try
                        {
                            wu.Log("timezone folder: " + tzd);
                            m_tz = new TimeZones(tzd, "folder", ConfigIniLogPath + "LorveTro++.log.txt");
                            haveTz = true;
                        }
                        catch (Exception ex)
                        {
                            wu.Log("error while loading TimeZones database from " + tzd);
                            wu.Log(ex.Message);
                            wu.Log(ex.StackTrace);
                            m_pass = false;
                            throw;
                        }
                    }
                    if (!haveTz)
                    {
                        var MyAssembly = Assembly.GetExecutingAssembly(); 
                        string[] ResourceList = MyAssembly.GetManifestResourceNames();
                        // Tried only when the assembly has at least one manifest resource; the
                        // resource name passed is fixed.
                        if (ResourceList.Length > 0) {
                            try
                            {
                                m_tz = new TimeZones("LorveTro_Plus.TimezonesData.txt", "resource", ConfigIniLogPath + "LorveTro++.log.txt");
                                haveTz = true;
                            }
                            catch (Exception ex)
                            {
                                wu.Log("error while loading embedded TimeZones database from " + ResourceList[0]);
                                wu.Log(ex.Message);
                                wu.Log(ex.StackTrace);
                                m_pass = false;
                                throw;
                            }
                        }
                    }
                }
                // Reached with haveTz false either when Pass was already false or when none of the
                // three sources exists.
                if (!haveTz)
                {
                    m_pass = false;
                    Console.WriteLine("Load timezone data error!");
                    Console.WriteLine("see logfile for details");
                    wu.Log("load timezone data error!");
                    wu.Log("consult the documentation");
                    wu.Log("execution stopped");
                }

                if (m_pass)
                {
                    // read the main config file settings
                    XmlDocument config = new XmlDocument();
                    config.XmlResolver = null;
                    // The file is parsed a second time; this parse and every read below rely on
                    // the outer catch for failures.
                    config.Load(sConfigFile);

                    // xmltv file name and local mode (Realtime or Normal)
                    XmlNode xn = config.SelectSingleNode("//filename");
                    if (xn != null)
                    {
                        // expand any environment variables in the xmltv-filename
                        m_xmltvfile = System.Environment.ExpandEnvironmentVariables(xn.InnerXml);
                    }
                    // A missing or empty filename element ends the process.
                    if (xn == null || m_xmltvfile == "")
                    {
                        wu.Log("no xlmtv file name specification found in " + sConfigFile + "!!");
                        wu.Log("execution stopped");
                        Console.WriteLine("no xlmtv file name specification found in " + sConfigFile + "!!");
                        wu.Wait(5);
                        Environment.Exit(1);
                    }
                    xn = config.SelectSingleNode("//mode");
                    if (xn != null) { m_mode = xn.InnerXml; } else { m_mode = ""; }
                    // Every 'w' is removed from the mode unless both Wget files exist under Path.
                    if (m_mode.Contains("w"))
                    {
                        if (!File.Exists(Path + @"Wget.exe") || !File.Exists(Path + @"Wget.bat"))
                        {
                            // if mode contains "w" then both Wget.exe and Wget.bat must be present
                            m_mode = m_mode.Replace("w", ""); // remove the w-char from the mode, because Wget.exe or Wget.bat is missing
                        }
                    }

                    // post-process specifications
                    XmlNodeList xList = config.SelectNodes("//postprocess");
                    if (xList != null)
                    {
                        string s1 = "false", s2 = "false", s3 = " |debug";
                        // With no postprocess elements the array holds one null entry.
                        if (xList.Count > 0) { m_postprocess = new string[xList.Count]; } else { m_postprocess = new string[1]; }
                        for (int i = 0; i < xList.Count; i++)
                        {
                            XmlAttribute attr = xList[i].Attributes["run"];
                            if (attr != null)
                            {
                                s1 = attr.InnerText.ToLower();
                                // Any value containing "y", "on" or "true" counts as true, so
                                // "yes" and "on" enable it and "no" disables it; a missing
                                // attribute means true.
                                if (s1.Contains("y") || s1.Contains("on") || s1.Contains("true")) { s1 = "true"; } else { s1 = "false"; }
                            }
                            else
                            { s1 = "true"; }

                            // grab: attribute value equal to 'yes|y|on|true' enables the post-processing 
                            attr = xList[i].Attributes["grab"];
                            if (attr != null)
                            {
                                s2 = attr.InnerText.ToLower();
                                if (s2.Contains("y") || s2.Contains("on") || s2.Contains("true"))
                                { s2 = "true"; } else { s2 = "false"; }
                            }
                            else
                            { s2 = "true"; }

                            // debug: if the attribute has any value the debug option will be enabled
                            attr = xList[i].Attributes["debug"];
                            if (attr != null)
                            {
                                s3 = attr.InnerText.ToLower();
                                // Any non-empty debug value adds " |debug"; an empty value or a
                                // missing attribute adds nothing.
                                if (s3 != "") { s3 = " |debug"; }
                            }
                            else
                            { s3 = ""; }
                            // valid AND run-value AND grab-value AND Debug
                            m_postprocess[i] = xList[i].InnerXml + " |run=" + s1 + " |grab=" + s2 + s3;
                        }
                    }

                    // proxy specifications
                    xn = config.SelectSingleNode("//proxy");
                    if (xn != null)
                    {
                        // The user and password attributes are read independently of the proxy
                        // address.
                        XmlAttribute attr = xn.Attributes["user"];
                        if (attr != null) { m_user = attr.InnerText; }
                        attr = xn.Attributes["password"];
                        if (attr != null) { m_password = attr.InnerText; }
                        if (xn.InnerXml != null)
                        {
                            // automatic detection of proxy server leads to m_proxy = "automatic"
                            m_proxy = xn.InnerXml;
                            if (m_proxy == "")
                            {
                                //automatic detection of proxy server
                                m_proxy = "automatic";
                            }
                            else
                            {
                                if (m_proxy != "automatic")
                                {
                                    if (!m_proxy.Contains(":") || !m_proxy.Contains("."))
                                    {
                                        wu.Log("WARNING : invalid or incomplete proxy specification!");
                                        wu.Log("proxy " + m_proxy + " ignored!");
                                        m_proxy = null;
                                    }
                                }
                            }
                        }
                    }

                    string s10 = "";
                    xList = config.SelectNodes("//credentials");
                    if (xList != null)
                    {
                        m_credentials = new Dictionary<string, string[]>();
                        foreach (XmlNode xnl in xList)
                        {
                            string[] cll = new string[2];
                            XmlAttribute attr = xnl.Attributes["user"];
                            if (attr != null) { cll[0] = attr.InnerText; }
                            attr = xnl.Attributes["password"];
                            if (attr != null) { cll[1] = attr.InnerText; }
                            s10 = xnl.InnerXml;
                            // Elements with empty inner text are skipped; a repeated site name
                            // makes Dictionary.Add throw, which ends the process through the outer
                            // catch.
                            if (s10 != "") { m_credentials.Add(s10, cll); }
                        }
                    }

                    // User-Agent from the config.xml file
                    xn = config.SelectSingleNode("//user-agent");
                    if (xn != null)
                    {
                        m_useragent = xn.InnerXml;
                        // The literal "random" is replaced by a generated string; the Trim drops a
                        // trailing space RandomWord may produce.
                        if (m_useragent == "random") { m_useragent = RandomWord(12, 24).Trim(); } ;
                    }

                    //update
                    xn = config.SelectSingleNode("//update");
                    if (xn != null)
                    {
                        //incremental, light, smart, full, none - - - force means full --- 
                        m_update = xn.InnerXml.ToLower();
                        // Single-letter shortcuts and "force" map to the full names.
                        switch (m_update)
                        {
                            case "i": m_update = "incremental"; break;
                            case "l": m_update = "light"; break;
                            case "s": m_update = "smart"; break;
                            case "f": m_update = "full"; break;
                            case "force": m_update = "full"; break;
                        }
                        // Any other value, "none" included, becomes "", meaning no global
                        // override; ChannelToUpdate then keeps each row's own mode.
                        if (m_update != "incremental" && m_update != "light" && m_update != "smart" && m_update != "full") { m_update = ""; }
                    }

                    //logging
                    xn = config.SelectSingleNode("//logging");
                    if (xn != null)
                    {
                        string sLog = xn.InnerXml.ToLower();
                        if (sLog == "on") { m_logging = true; } else { m_logging = false; }
                    }

                    //  timespan
                    char[] delimiterChars = { ',', ' ' };
                    // the first value is the number of days
                    string[] timespan;
                    xn = config.SelectSingleNode("//timespan");
                    int i24;
                    DateTime istart;
                    if (xn != null)
                    {
                        // Splits on commas and spaces, so "3 12:00" gives two parts, while "3,
                        // 12:00" gives three (with an empty middle) and its time part is ignored.
                        timespan = xn.InnerXml.Split(delimiterChars);

                        // A non-integer day count is logged and treated as 0.
                        if (Int32.TryParse(timespan[0], out i24)) { m_days = i24; } else { wu.Log("WARNING : irregular timespan value - " + timespan[0] + " - replaced by - 0 - !"); m_days = 0; }
                        if (m_days < 0) { m_days = 0; }
                        // Clamped to the range 0 to 31.
                        if (m_days > 31) { m_days = 31; }
                        // a second value contains the date/time to start from (one show only)
                        if (timespan.Length == 2)
                        {
                            // A time-only value such as "12:00" parses to today at 12:00 and
                            // switches on one-show-only mode.
                            if (DateTime.TryParse(timespan[1], out istart)) { m_timeoneshowonly = istart; m_oneshowonly = true; } else { wu.Log("WARNING : irregular timespan value - " + timespan[1] + " - ignored!"); }
                        }
                    }

                    // retry, timeout and delay configuration
                    int iretry;
                    m_retry = 6;
                    m_timeout = 10;
                    xn = config.SelectSingleNode("//retry");
                    if (xn != null)
                    {
                        XmlAttribute attr = xn.Attributes["time-out"];
                        // A failed TryParse sets the out value to 0, so the default is restored
                        // explicitly.
                        if (attr != null) { if (!Int32.TryParse(attr.InnerText, out m_timeout)) { m_timeout = 10; } }
                        attr = xn.Attributes["channel-delay"];
                        if (attr != null) { if (!Int32.TryParse(attr.InnerText, out m_chandelay)) { m_chandelay = 0; } }
                        attr = xn.Attributes["index-delay"];
                        if (attr != null) { if (!Int32.TryParse(attr.InnerText, out m_indexdelay)) { m_indexdelay = 0; } }
                        attr = xn.Attributes["show-delay"];
                        if (attr != null) { if (!Int32.TryParse(attr.InnerText, out m_showdelay)) { m_showdelay = 0; } }
                        // A non-integer inner text gives 6 retries.
                        if (!Int32.TryParse(xn.InnerXml, out iretry)) { iretry = 6; }
                        m_retry = iretry;
                    }

                    //skip-parameter
                    xn = config.SelectSingleNode("//skip");
                    if (xn != null)
                    {
                        string[] skipmode = xn.InnerXml.Split(new char[] { ',' });
                        // Anything but exactly two comma-separated parts gives the defaults;
                        // noskip is set only when the whole value is "noskip", so "5" gives 12h/0m
                        // with skipping still on.
                        if (skipmode.Length != 2)
                        {
                            m_hourskip = TimeSpan.FromHours(12);
                            m_minuteskip = TimeSpan.FromMinutes(0);
                            if (skipmode[0] == "noskip") { m_noskip = true; }
                        }
                        else
                        {
                            // E.g. "2,30" gives a 2-hour and 30-minute skip; an unparsable part
                            // falls back to its default.
                            if (Int32.TryParse(skipmode[0], out iretry)) { m_hourskip = TimeSpan.FromHours(iretry); } else { m_hourskip = TimeSpan.FromHours(12); }
                            if (Int32.TryParse(skipmode[1], out iretry)) { m_minuteskip = TimeSpan.FromMinutes(iretry); } else { m_minuteskip = TimeSpan.FromMinutes(0); }
                        }
                    }
                    else
                    {
                        // Without a skip element, skipping is off.
                        m_noskip = true;
                        m_hourskip = TimeSpan.FromHours(12);
                        m_minuteskip = TimeSpan.FromMinutes(0);
                    }

                    // read the contents of the <channels> element in the config.xml file
                    DataSet ds = new DataSet();
                    // The DataSet infers its columns from the attributes present, so optional
                    // attributes such as period or same_as may be missing columns; this is why
                    // ChannelToUpdate wraps those reads in try/catch.
                    ds.ReadXml(sConfigFile);
                    m_channels = ds.Tables["channel"];
                    ds.Dispose();
                    m_chans2update = 0; // count the channels to update; at the end of configuration set-up, m_chans2update will have the actual count
                    m_sites = new Dictionary<string, SiteIni>(); // generate a dictionary with all site_id`s that need to be updated
                    // Not reset per row: if a row's site cannot be read, the previous row's site
                    // is used.
                    string s2update = "empty"; // site_id of the site that has to be updated (to look if site_id of current channel differs)
                    int rowIndex = 0;
                    string xml1 = "";
                    List<string> inis = null;
                    foreach (DataRow dr in m_channels.Rows)
                    {
                        // update - all sites which are set to update get collected in the dictionary m_sites (not duplicated)
                        if (!DBNull.Value.Equals(dr["update"]))
                        {
                            if ((string)dr["update"] == "i") { dr["update"] = "incremental"; }
                            if ((string)dr["update"] == "l") { dr["update"] = "light"; }
                            if ((string)dr["update"] == "s") { dr["update"] = "smart"; }
                            if ((string)dr["update"] == "f" || (string)dr["update"] == "force") { dr["update"] = "full"; }
                            // After normalisation the value is one of the four modes, counted in
                            // m_chans2update, or "none".
                            if ((string)dr["update"] != "incremental" && (string)dr["update"] != "light" && (string)dr["update"] != "smart" && (string)dr["update"] != "full")
                            {
                                dr["update"] = "none";
                            }
                            else
                            {
                                m_chans2update += 1;
                            }
                            try
                            {
                                s2update = (string)dr["site"];
                            }
                            catch
                            {
                            }
                            string sPath = Path + "empty.ini";
                            // After normalisation the value is never empty, so a site ini is
                            // resolved for every row with an update value, "none" included.
                            if ((string)dr["update"] != "")
                            {
                                // A site ini directly under Path wins over any copy in
                                // subdirectories.
                                if (File.Exists(Path + s2update + ".ini"))
                                {
                                    sPath = Path + s2update + ".ini";
                                }
                                else
                                {
                                    // The ini file list is built once, on the first site that
                                    // needs it, and reused for later rows.
                                    if (inis == null)
                                    {
                                        inis = new List<string>(); // collect all *.ini filenames below 'Path'
                                        try { wu.GetAllFiles(inis, Path, "*.ini", 3); }
                                        catch (Exception ex)
                                        {
                                            wu.Log(ex.Message);
                                            // If listing ini files fails, the constructor returns
                                            // early with Pass set to false and the channel setup
                                            // left unfinished.
                                            m_pass = false;
                                            return;
                                        }
                                    }
                                    // all available site.ini files in all sub-directories - get the file with the highest revision
                                    Dictionary<int, string> iniR = new Dictionary<int, string>();
                                    Scrub scb = new Scrub();
                                    char directorychar = System.IO.Path.DirectorySeparatorChar;
                                    string dirchar = directorychar.ToString();
                                    // Scrub.Select returns a '|'-separated string; empty entries
                                    // are dropped.
                                    string[] iniFiles = scb.Select(inis.ToArray(), dirchar + s2update + ".ini =/").Split(new string[]{ "|" }, StringSplitOptions.RemoveEmptyEntries);
                                    foreach (string iniFile in iniFiles)
                                    {
                                        if (iniFile.EndsWith(s2update + ".ini"))
                                        {
                                            // retrieve revision number
                                            // match only in the header lines of the ini file, up to the first empty line
                                            string fStr = File.ReadAllText(iniFile);
                                            StringReader iniReader = new StringReader(fStr);
                                            string aLine = "";
                                            // Only header lines are scanned: reading stops at the
                                            // first empty line or at the end of the file.
                                            while ((aLine = iniReader.ReadLine()) != "")
                                            {
                                                if (aLine == null)
                                                {
                                                    break;
                                                }
                                                if (aLine.StartsWith("*"))
                                                {
                                                    if (aLine.StartsWith("* @Revision") || aLine.StartsWith("*@Revision"))
                                                    {
                                                        // E.g. "* @Revision 7 - note" splits at '-' to "*
                                                        // @Revision 7 ", which reduces to 7; a non-numeric
                                                        // revision makes Int32.Parse throw and ends the
                                                        // process.
                                                        int rev = Int32.Parse(aLine.Split(new char[] { '-' })[0].Replace("* @Revision", "").Replace("*@Revision","").Trim());
                                                        // On a repeated revision number, the file seen first
                                                        // is kept.
                                                        if (iniR.ContainsKey(rev)) { break; } // shouldn't happen!!!
                                                        iniR.Add(rev, iniFile);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // get the file with the highest revision number
                                    if (iniR.Count > 0)
                                    {
                                        // E.g. revisions 3 and 7 found: sPath becomes the
                                        // revision-7 file.
                                        int hR = -1;
                                        foreach (KeyValuePair<int, string> revF in iniR)
                                        {
                                            if (revF.Key > hR) { sPath = revF.Value; hR = revF.Key; }
                                        }
                                    }
                                    else
                                    {
                                        if ((string)dr["update"] != "none")
                                        {
                                            wu.Log(s2update + ".ini  doesn't exist !!");
                                            wu.Log("empty.ini assumed, will yield no results!");
                                            Console.WriteLine(s2update + ".ini  doesn't exist !!" + "\n");
                                        }
                                        // With no ini found, the row is registered under "empty"
                                        // and sPath stays Path + "empty.ini".
                                        s2update = "empty";
                                    }
                                }
                                // One SiteIni and one summary entry are created per key; later
                                // rows with the same site reuse them.
                                if (!m_sites.ContainsKey(s2update))
                                {
                                    Program.summaries.SiteIniSummaries.Add(s2update, new SiteIniSummary());
                                    SiteIni iniact = new SiteIni(sPath, wu);
                                    if (iniact.Status != null)
                                    {
                                        wu.Log(iniact.Status + "\n");
                                    }
                                    m_sites.Add(s2update, iniact);
                                    Program.summaries.SiteIniSummaries[s2update].Version = iniact.IniVersion;
                                }
                                // ChannelsMax counts, per site key, the rows that will actually be
                                // updated.
                                if (dr["update"].ToString() != "none") { Program.summaries.SiteIniSummaries[s2update].ChannelsMax += 1; }
                                // Commits the normalised update value and the changes made for
                                // this row.
                                m_channels.AcceptChanges();
                            }
                        }
                        else
                        {
                            //same_as
                            if (m_channels.Columns.Contains("same_as") && !DBNull.Value.Equals(dr["same_as"]))
                            {
                                try
                                {
                                    if (dr["same_as"] != null)
                                    {
                                        string s1 = (string)dr["same_as"];
                                        // Searches the rows above, nearest first, down to row 0,
                                        // for the xmltv_id named in same_as.
                                        int i = rowIndex;
                                        bool b;
                                        do
                                        {
                                            i -= 1;
                                            b = (s1 == (string)m_channels.Rows[i]["xmltv_id"]);
                                        } while (i > 0 && !b) ;
                                        if (b)
                                        {
                                            // The same_as row inherits update and site from the
                                            // referenced row, so it shares that row's site entry.
                                            dr["update"] = m_channels.Rows[i]["update"];
                                            dr["site"] = m_channels.Rows[i]["site"];
                                        }
                                        else
                                        {
                                            // An unmatched same_as is cleared to DBNull;
                                            // ChannelToUpdate then falls into its catch and sets
                                            // same_as and offset to "".
                                            dr["same_as"] = DBNull.Value;
                                        }
                                        m_channels.AcceptChanges();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    wu.Log(ex.Message);
                                    throw;
                                }
                            }
                        }
                        xml1 = (string)dr["xmltv_id"];
                        bool isp = false;
                        // Each readable column overwrites isp, so the last of period, include and
                        // exclude present in the table decides; a DBNull value throws and leaves
                        // isp unchanged.
                        try { isp = ((string)dr["period"] != ""); } catch { } ;
                        try { isp = ((string)dr["include"] != ""); } catch { } ;
                        try { isp = ((string)dr["exclude"] != ""); } catch { } ;
                        // Rows without filters must have a unique xmltv_id; only later rows are
                        // compared, so each pair is found from its first row.
                        if (!isp)
                        {
                            bool f = false; ; // check for dupes
                            int i = rowIndex + 1;
                            if (i < m_channels.Rows.Count)
                            { // don't check if last record
                                do
                                {
                                    f = ((string)m_channels.Rows[i]["xmltv_id"] == xml1);
                                    i += 1;
                                }
                                while (!f && i < m_channels.Rows.Count);
                                if (f)
                                {
                                    // Pass is cleared but the loop continues, so every duplicated
                                    // id is reported.
                                    m_pass = false;
                                    // of there is a dupe - retrieve all lines with this xmltv_id - to isolate the error
                                    // first copy the whole file into a string
                                    string configdata = System.IO.File.ReadAllText(sConfigFile);
                                    // find the duplicate channel configurations
                                    Dictionary<int, string> dups = new Dictionary<int, string>();
                                    int k = 0; string aLine = "";
                                    StringReader st = new StringReader(configdata);
                                    while ((aLine = st.ReadLine()) != null)
                                    {
                                        // Scans the raw file text for lines with this xmltv_id and
                                        // none of the filter attributes, to show the offending
                                        // lines in the log.
                                        if (aLine.Contains("xmltv_id=\"" + xml1 + "\"") && !aLine.Contains("period=\"") && !aLine.Contains("include=\"") && !aLine.Contains("exclude=\""))
                                        {
                                            dups.Add(k, aLine);
                                            k += 1;
                                        }
                                    }
                                    Console.WriteLine("duplicate xmltv_id value -- " + xml1 + " -- !!");
                                    Console.WriteLine("see log file for details");
                                    wu.Log("\nerror in channel list of the config file!!");
                                    wu.Log("     duplicate xmltv_id value -- " + xml1 + " -- !!");
                                    wu.Log("     in :");
                                    foreach (KeyValuePair<int, string> dup1 in dups)
                                    {
                                        wu.Log(dup1.Value);
                                    }
                                    wu.Log("\nduplicate xmltv-id entries will mess-up the xmltv output!");
                                    wu.Log("\n---- correct the channel-list to have unique xmltv-id values ---");
                                }
                            }
                        }
                        rowIndex += 1;
                    }
                }
                else
                {
                    // Reached when Pass was cleared by a missing config file or missing time-zone
                    // data.
                    wu.Wait(5);
                    Environment.Exit(1);
                }
            }
            catch (Exception ex)
            {
                m_pass = false;
                m_logging = true;
                m_exception = ex;
                wu.Wait(5);
                // Every exception from the block above ends the process with exit code 1.
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Builds a random string for the "random" user-agent setting.
        /// </summary>
        public string RandomWord(int minlength, int maxlength)
        {
            string strReturnWord = String.Empty;
            Random random = new Random();
            // Random.Next excludes its upper bound, so the length is 12 to 23 for the call above.
            int iWordLength = random.Next(minlength, maxlength);

            // Set your valid Char values in here
            string strValidChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_               ";

            // after space only Uppercase, before space anything is allowed - no consecutive space allowed
            int charsAllowed = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Length;

            for (int i = 0; i < iWordLength; i++)
            {
                // Draws from the first charsAllowed characters of strValidChars: 26 means
                // uppercase only, the full length also allows lowercase, digits, '-', '_' and
                // space.
                int iPosition = random.Next(charsAllowed);
                char nextChar = strValidChars.ToCharArray()[iPosition];
                if (nextChar == ' ')
                {
                    // After a space only uppercase letters can follow, so no two spaces are
                    // adjacent; as charsAllowed starts at 26, the first character is always
                    // uppercase.
                    charsAllowed = 26;
                }
                else
                {
                    charsAllowed = strValidChars.Length;
                }
                strReturnWord += nextChar.ToString();
            }
            // The last character may be a space, which the user-agent caller trims.
            return strReturnWord;
        }

    }
}
