using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using FENRIREL.Common;

namespace BraneRen // LorveTro++ reads from the config.xml file the needful
{

    /// <summary>
    /// Reads the settings file once at start-up and holds the result. A config that cannot be
    /// used ends the run with an InvalidConfigException.
    /// </summary>
    class Config
    {
        /// <summary>
        /// Update mode of a channel or channel group. NotSpecified means the config did not say,
        /// None means the channel is not updated.
        /// </summary>
        public enum UpdateType { NotSpecified, None, Incremental, Light, Smart, Force }

        private string m_configfolder, m_xmltvfile, m_mode;
        private string[] m_postprocess;
        private Dictionary<string, string[]> m_credentials;
        // <logging> switches logging on or off
        // <skip> hours and minutes to skip, or noskip
        // <timespan>, <update>, <retry>, <proxy> and <user-agent> are read per channel group (ConfigGroup)
        private bool m_logging;
        private TimeSpan m_hourskip, m_minuteskip;
        private bool m_noskip;
        private List<ConfigGroup> m_channelgroups;
        private int m_totalchannelcnt;
        private Dictionary<string, SiteIni> m_sites;

        public string ConfigFolder { get { return m_configfolder; } }
        public string XmltvFile { get { return m_xmltvfile; } }
        public string Mode { get { return m_mode; } }
        public string[] PostProcess { get { return m_postprocess; } }
        public Dictionary<string, string[]> Credentials { get { return m_credentials; } }
        public bool Logging { get { return m_logging; } }
        public TimeSpan HourSkip { get { return m_hourskip; } }
        public TimeSpan MinuteSkip { get { return m_minuteskip; } }
        public bool NoSkip { get { return m_noskip; } }
        /// <summary>
        /// [0] is the global &lt;settings&gt; tree, then one group per &lt;channels&gt; element, in
        /// config order.
        /// </summary>
        public List<ConfigGroup> ChannelGroups { get { return m_channelgroups; } }
        /// <summary>
        /// Number of channels in all groups together, updated or not.
        /// </summary>
        public int TotalChannelCnt { get { return m_totalchannelcnt; } }
        public Dictionary<string, SiteIni> Sites { get { return m_sites; } }

        /// <summary>
        /// Loads the config file, builds the channel groups and loads the siteini of every site
        /// the channels use. Relative paths in the config are taken from the config file's folder.
        /// </summary>
        public Config(string fullPathOfConfigXml)
        {
            string sConfigFile = Path.GetFullPath(fullPathOfConfigXml);
            m_configfolder = Path.GetDirectoryName(sConfigFile);

            Log.LogLine(Log.Lvl.Info, "reading config file: " + sConfigFile, true, Log.OutputType.All);
            if (!File.Exists(sConfigFile))
            {
                throw new InvalidConfigException(new LogMessage(Log.Lvl.Error, "config file " + sConfigFile + " doesn't exist"))
                        { File = sConfigFile };
            }

            // -----------   load the config file and just read lots of settings ...
            PositionXmlDocument config = new PositionXmlDocument();
            // A null resolver means external entities and DTDs in the config are never
            // fetched.
            config.XmlResolver = null;
            try
            {
                config.Load(sConfigFile);
            }
            catch (XmlException ex)
            {
                LogMessageList lml = new LogMessageList();
                lml.LogLine(Log.Lvl.Error, "corrupt config file - " + sConfigFile);
                lml.LogLine(Log.Lvl.Error, ex.Message);
                throw new InvalidConfigException(lml) { File = sConfigFile, Line = ex.LineNumber };
            }
            XmlNode settings = config.SelectSingleNode("//settings");
            if (settings == null)
            {
                LogMessageList lml = new LogMessageList();
                lml.LogLine(Log.Lvl.Error, "config file " + sConfigFile + " doesn't contain the program settings");
                lml.LogLine(Log.Lvl.Error, "check file content");
                throw new InvalidConfigException(lml) { File = sConfigFile };
            }

            // xmltv file name
            XmlNode xn = config.SelectSingleNode("//filename");
            if (xn != null)
            {
                // expand any environment variables in the xmltv-filename
                m_xmltvfile = System.Environment.ExpandEnvironmentVariables(xn.InnerXml);
            }
            // An empty filename is treated the same as a missing element.
            if (xn == null || m_xmltvfile == "")
            {
                throw new InvalidConfigException(new LogMessage(Log.Lvl.Error, "no xlmtv file name specification found in " + sConfigFile + "!!"))
                        { File = sConfigFile };
            }
            // A relative name is taken from the config folder, in the same normalized form as
            // the post-processors build their file names (PostProcess.XmltvFileName), so that
            // their comparison with XmltvFile holds.
            if (!Path.IsPathRooted(m_xmltvfile))
            {
                m_xmltvfile = new Uri(Path.Combine(m_configfolder, m_xmltvfile)).LocalPath;
            }

            // local mode
            xn = config.SelectSingleNode("//mode");
            if (xn != null) { m_mode = xn.InnerXml; } else { m_mode = ""; }

            // post-process specifications
            XmlNodeList xList = config.SelectNodes("//postprocess");
            if (xList != null)
            {
                string s1 = "false", s2 = "false", s3 = " |debug";
                // With no postprocess elements the array still gets one null slot, so
                // PostProcess is never empty.
                if (xList.Count > 0) { m_postprocess = new string[xList.Count]; } else { m_postprocess = new string[1]; }
                for (int i = 0; i < xList.Count; i++)
                {
                    XmlAttribute attr = xList[i].Attributes["run"];
                    if (attr != null)
                    {
                        s1 = attr.InnerText.ToLower();
                        // Contains is used, not equality, so any value holding "y", "on"
                        // or "true" counts as true. For example "yes" and "only" are true,
                        // while "no" and "off" are false. A missing attribute means true.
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
                        // Any non-empty debug value adds the " |debug" suffix. An empty
                        // value gives " |debug" only if an earlier element left it set,
                        // because s3 is carried over from the previous loop pass.
                        if (s3 != "") { s3 = " |debug"; }
                    }
                    else
                    { s3 = ""; }
                    // valid AND run-value AND grab-value AND Debug
                    m_postprocess[i] = xList[i].InnerXml + " |run=" + s1 + " |grab=" + s2 + s3;
                }
            }

            // credentials: <credentials user=".." password="..">site</credentials>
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
                    // The element text is the dictionary key. An empty key is skipped. A
                    // repeated key makes Add throw, which ends the run.
                    if (s10 != "") { m_credentials.Add(s10, cll); }
                }
            }

            //logging
            xn = config.SelectSingleNode("//logging");
            if (xn != null)
            {
                string sLog = xn.InnerXml.ToLower();
                // Only the exact text "on" turns logging on. Logging stays false when the
                // element is absent.
                if (sLog == "on") { m_logging = true; } else { m_logging = false; }
            }

            //skip-parameter
            int iskip;
            xn = config.SelectSingleNode("//skip");
            if (xn != null)
            {
                string[] skipmode = xn.InnerXml.Split(new char[] { ',' });
                // Anything other than "hours,minutes" falls back to 12 h 0 min. Only the
                // exact text "noskip" sets NoSkip. Example: "6,30" gives 6 h and 30 min.
                if (skipmode.Length != 2)
                {
                    m_hourskip = TimeSpan.FromHours(12);
                    m_minuteskip = TimeSpan.FromMinutes(0);
                    if (skipmode[0] == "noskip") { m_noskip = true; }
                }
                else
                {
                    if (Int32.TryParse(skipmode[0], out iskip)) { m_hourskip = TimeSpan.FromHours(iskip); } else { m_hourskip = TimeSpan.FromHours(12); }
                    if (Int32.TryParse(skipmode[1], out iskip)) { m_minuteskip = TimeSpan.FromMinutes(iskip); } else { m_minuteskip = TimeSpan.FromMinutes(0); }
                }
            }
            else
            {
                // With no skip element, NoSkip is true and the 12 h default is kept.
                m_noskip = true;
                m_hourskip = TimeSpan.FromHours(12);
                m_minuteskip = TimeSpan.FromMinutes(0);
            }

            // the channel groups: the global <settings> tree first, then every <channels> tree,
            // each starting from the global settings
            m_channelgroups = new List<ConfigGroup>();
            try
            {
                m_channelgroups.Add(new ConfigGroup(null, settings));
                xList = config.SelectNodes("//channels");
                foreach (XmlNode chs in xList)
                {
                    m_channelgroups.Add(new ConfigGroup(m_channelgroups[0].Settings, chs));
                }
            }
            catch (InvalidConfigException e)
            {
                // the groups know the line, the file is known here
                e.File = sConfigFile;
                throw;
            }

            List<ConfigGroupChannel> channels = new List<ConfigGroupChannel>();
            foreach (ConfigGroup group in m_channelgroups) { channels.AddRange(group.Channels); }
            m_totalchannelcnt = channels.Count;

            // check for dupes: a channel without period, include or exclude must be the only one
            // with its xmltv_id; channels that share an xmltv_id on purpose (combi channels) all
            // carry one of these filters
            for (int rowIndex = 0; rowIndex < channels.Count; rowIndex++)
            {
                ConfigGroupChannel chan = channels[rowIndex];
                if ((chan.Period != null && chan.Period != "") || (chan.Include != null && chan.Include != "") || (chan.Exclude != null && chan.Exclude != "")) continue;
                int i = channels.FindIndex(rowIndex + 1, c => c.XmltvId == chan.XmltvId);
                if (i != -1)
                {
                    // retrieve all lines with this xmltv_id - to isolate the error
                    LogMessageList lml = new LogMessageList();
                    lml.LogLine(Log.Lvl.Error, "error in channel list of the config file!!");
                    lml.LogLine(Log.Lvl.Error, "     duplicate xmltv_id value -- " + chan.XmltvId + " -- !!");
                    lml.LogLine(Log.Lvl.Error, "     in :");
                    foreach (ConfigGroupChannel dup in channels.FindAll(c => c.XmltvId == chan.XmltvId))
                    {
                        lml.LogLine(Log.Lvl.Error, "     line " + ((PositionXmlElement)dup.XmlElm).LineNumber + ": " + dup.XmlElm.OuterXml);
                    }
                    lml.LogLine(Log.Lvl.Error, "duplicate xmltv-id entries will mess-up the xmltv output!");
                    lml.LogLine(Log.Lvl.Error, "---- correct the channel-list to have unique xmltv-id values ---");
                    throw new InvalidConfigException(lml) { File = sConfigFile, Line = ((PositionXmlElement)channels[i].XmlElm).LineNumber };
                }
            }

            // generate a dictionary with all sites the channels use, each with its siteini
            m_sites = new Dictionary<string, SiteIni>();
            foreach (ConfigGroupChannel chan in channels)
            {
                // Each site key loads its SiteIni and summary only once. Later
                // channels of the same site just add to ChannelsMax.
                if (!m_sites.ContainsKey(chan.Site))
                {
                    // An ini directly in the config folder wins. Otherwise the newest revision
                    // found in the folders below it is used.
                    string sPath = Utils.LocateIni(m_configfolder, chan.Site);
                    if (Path.GetFileName(sPath) != chan.Site + ".ini")
                    {
                        if (chan.UpdateT != UpdateType.None)
                        {
                            Log.LogLine(Log.Lvl.Warning, chan.Site + ".ini  doesn't exist !!", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Warning, "empty.ini assumed, will yield no results!", true, Log.OutputType.All);
                        }
                        // When no ini is found, the channel is tied to the shared
                        // "empty" site, which loads empty.ini.
                        chan.setSite("empty");
                    }
                    if (!m_sites.ContainsKey(chan.Site))
                    {
                        Program.summaries.SiteIniSummaries.Add(chan.Site, new SiteIniSummary());
                        SiteIni iniact = new SiteIni(sPath);
                        if (iniact.Status != null)
                        {
                            Log.LogLine(Log.Lvl.Warning, iniact.Status, true, Log.OutputType.All);
                        }
                        m_sites.Add(chan.Site, iniact);
                        int rev;
                        if (Int32.TryParse(iniact.Header.Revision.NumberString, out rev))
                        {
                            Program.summaries.SiteIniSummaries[chan.Site].Version = rev;
                        }
                    }
                }
                if (chan.UpdateT != UpdateType.None) { Program.summaries.SiteIniSummaries[chan.Site].ChannelsMax += 1; }
            }
        }

    }
}
