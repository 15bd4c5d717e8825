using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using FENRIREL.Common;
using FENRIREL.Common.Extentions;
using static FENRIREL.Common.TimeZones;

#if APP
using System.Windows.Forms;
#endif

namespace BraneRen
{
    class SiteIni
    {
        public SiteIniHeader Header { get; private set; }

        #region Config properties
        public bool NoStartinIndex { get { return m_nostartinindex; } }
        public bool NoStopinIndex { get { return m_nostopinindex; } }
        public string[] SubPageList { get { return m_subpagelist; } set { m_subpagelist = value; } }
        public string SubPageStopString { get { return m_subpagestopstring; } set { m_subpagestopstring = value; } }
        public string SubPageFormatType { get { return m_subpageformattype; } set { m_subpageformattype = value; } }
        public string SiteUrl { get { if (m_siteurl != null) { return m_siteurl; } else { return ""; } } }
        public Zone Zone { get { return m_zone; } set { m_zone = value; } }
        public TimeSpan DstAddition { get { return m_dstaddition; } set { m_dstaddition = value; } }
        public string TimeOffsetUtc { get { return m_timeoffsetutc; } set { m_timeoffsetutc = value; } }
        public string TimeOffsetStd { get { return m_timeoffsetstd; } set { m_timeoffsetstd = value; } }
        public string TimeOffsetDst { get { return m_timeoffsetdst; } set { m_timeoffsetdst = value; } }
        public bool Dst { get { return m_dst; } set { m_dst = value; } }
        public TimeSpan Offset { get { return m_offset; } }
        public CultureInfo SiteIniCultureInfo { get { return m_cultureinfo; } }
        public Encoding[] Encoder { get { return m_encoder; } set { m_encoder = value; } }

        public int MaxDays { get { return m_maxdays; } }
        public int MaxPages { get { return m_maxpages; } }
        public int TitleMatch { get { return m_titlematch; } set { m_titlematch = value; } }
        public int FirstShow { get { return m_firstshow; } }
        public int FirstDay { get { return m_firstday; } }
        public string RatingSystem { get { return m_ratingsystem; } }
        public string EpisodeNumSystem { get { return m_episodenumsystem; } }
        public string[] EpisodePatterns { get { return m_episodepatterns; } }
        public bool DebugEpisodePattern { get { return m_debugepisodepattern; } }
        public string SubtitlesType { get { return m_subtitlestype; } }
        public bool KeepTabs { get { return m_keeptabs; } }
        public int Retry { get { return m_retry; } }
        public int TimeOut { get { return m_timeout; } }
        public int ChanDelay { get { return m_chandelay; } }
        public int IndexDelay { get { return m_indexdelay; } }
        public int ShowDelay { get { return m_showdelay; } }
        public bool SkipOverrule { get { return m_skipoverrule; } }
        public TimeSpan HourSkip { get { return m_hourskip; } }
        public TimeSpan MinuteSkip { get { return m_minuteskip; } }
        public bool NoSkip { get { return m_noskip; } }
        public string LoadCookie { get { return m_loadcookie; } }
        public System.Net.CookieCollection Cookies { get { return m_cookies; } }
        public string[] CookieDomains { get { return m_cookiedomains; } }
        public bool KeepIndexPage { get { return m_keepindexpage; } }
        public bool NoPageOverlap { get { return m_nopageoverlap; } }
        public string Compression { get { return m_compression; } }
        public bool AllowLastDayOverflow { get { return m_allowlastdayoverflow; } }

        public CultureInfo DateCultureInfo { get { return m_datecultureinfo; } }
        public string DateString { get { return m_datestring; } }
        public string DateFormatType { get { return m_dateformattype; } }
        public string DateNumberType { get { return m_datenumbertype; } }
        public TimeSpan DateNumberOffset { get { return m_datenumberoffset; } }
        public bool DateFormatTypeListSwitch { get { return m_dateformatlistswitch; } }
        public int ListOffset { get { return m_listoffset; } }
        public string[] UrlIndex { get { return m_urlindex; } set { m_urlindex = value; } }
        public string[] UrlIndexHeaders { get { return m_urlindexheaders; } }
        public string[] UrlPreload { get { return m_urlpreload; } }
        public string[] UrlPreloadHeaders { get { return m_urlpreloadheaders; } }
        public bool UrlIndexPostBack { get { return m_urlindexpostback; } }
        public string[] DateFormat { get { return m_dateformat; } }
        public string[] PageFormat { get { return m_pageformat; } }
        public string[] ShowUrl { get { return m_indexurlshow; } }
        public string[] ShowUrlHeaders { get { return m_indexurlshowheaders; } }
        public bool ShowUrlPostBack { get { return m_indexurlpostback; } }

        public string[] IndexSubdetailUrl { get { return m_indexurlsubdetail; } }
        public string[] IndexSubdetailUrlHeaders { get { return m_indexurlsubdetailheaders; } }
        public bool IndexSubdetailUrlPostBack { get { return m_indexurlsubdetailpostback; } }

        public string[] SubdetailUrl { get { return m_urlsubdetail; } }
        public string[] SubdetailUrlHeaders { get { return m_urlsubdetailheaders; } }
        public bool SubdetailUrlPostBack { get { return m_indexurlsubdetailpostback; } }

        public string[] UrlChannelLogo { get { return m_indexurlchannellogo; } }

        public Dictionary<int, string[]> IndexShowSplit { get { return m_indexshowsplit; } }
        public Dictionary<int, string[]> Sort_By { get { return m_sort_by; } }
        public string[] IndexDate { get { return m_indexdate; } }
        public string[] IndexStart { get { return m_indexstart; } }
        public string[] IndexStop { get { return m_indexstop; } }
        public string[] IndexDuration { get { return m_indexduration; } }
        public string[] IndexVariableElement { get { return m_indexvariableelement; } }
        public RW_IniGlobalElements IndexGlobals { get { return m_globals; } }

        public Dictionary<int, string[]> IndexSiteChannel { get { return m_indexsitechannel; } }
        public Dictionary<int, string[]> IndexSiteId { get { return m_indexsiteid; } }
        public string[] IndexSiteChannelAllocs { get { return m_indexsitechannelallocs; } }
        public string[] IndexSiteIdAllocs { get { return m_indexsiteidallocs; } }

        public string[] Start { get { return m_start; } }
        public string[] Stop { get { return m_stop; } }
        public string[] Duration { get { return m_duration; } }

        public string StartPattern { get { return m_startpattern; } }
        public string StopPattern { get { return m_stoppattern; } }
        public bool DebugStartPattern { get { return m_debugstartpattern; } }
        public bool DebugStopPattern { get { return m_debugstoppattern; } }

        public bool HasDetailStop { get { return m_hasdetailstop; } }
        public bool TimesFromDetail { get { return m_timesfromdetail; } }

        public RW_IniElements index { get { return m_indexScrub; } }
        public RW_IniElements detail { get { return m_detailScrub; } }
        public RW_IniElements subdetail { get { return m_subdetailScrub; } }

        public IElements<string> indexFormat { get { return m_indexFormat; } }
        public IElements<string> detailFormat { get { return m_detailFormat; } }
        public IElements<string> subdetailFormat { get { return m_subdetailFormat; } }

        public Dictionary<int, string> Operations { get { return m_operations; } }

        public bool IndexPageOnly { get { return m_indexpageonly; } }
        public bool HasCredentials { get { return m_hascredentials; } }
        public string IndexPage { get { return m_indexpage; } set { m_indexpage = value; } }
        public string Status { get { return m_status; } }

        public string Folder { get { return m_fileFolder; } }
        public string FileName { get { return m_fileName; } }
        #endregion

        #region PrivateVariables

        private string[] m_subpagelist;
        private string m_subpagestopstring;
        private string m_subpageformattype;
        private string SubPageLeadString;
        private string SubPageFormat;
        private string SubPageNumberFormat;
        public bool SubPageVar = false;
        public string SubPageValue = "";    // subpage value of the last url built, for the postdata

        private string m_siteurl;
        private Zone m_zone;
        private TimeSpan m_dstaddition;
        private string m_timeoffsetutc;
        private string m_timeoffsetstd;
        private string m_timeoffsetdst;
        private bool m_dst;
        private TimeSpan m_offset;
        private CultureInfo m_cultureinfo;
        private Encoding[] m_encoder = new Encoding[3];
        private int m_maxdays;
        private int m_maxpages;
        private int m_titlematch;
        private int m_firstshow;
        private int m_firstday;
        private string m_ratingsystem;
        private string m_episodenumsystem;
        private string[] m_episodepatterns;
        private bool m_debugepisodepattern;
        private string m_subtitlestype;
        private bool m_keeptabs;
        private int m_retry;
        private int m_timeout;
        private int m_chandelay;
        private int m_indexdelay;
        private int m_showdelay;
        private bool m_skipoverrule;
        private TimeSpan m_hourskip;
        private TimeSpan m_minuteskip;
        private bool m_noskip;
        private string m_loadcookie;
        private System.Net.CookieCollection m_cookies=null;
        private string[] m_cookiedomains;
        private bool m_keepindexpage;
        private bool m_nopageoverlap;
        private string m_compression;
        private bool m_allowlastdayoverflow;

        private string m_datestring;
        private string m_dateformattype;
        private CultureInfo m_datecultureinfo;
        private string m_datenumbertype;
        private TimeSpan m_datenumberoffset;
        private bool m_dateformatlistswitch;
        private int m_listoffset;
        private string[] m_urlindex;
        private string[] m_dateformat;

        private bool m_nextweek;
        private string[] m_pageformat;

        private string[] m_urlindexheaders;
        private string[] m_urlpreload;
        private string[] m_urlpreloadheaders;
        private bool m_urlindexpostback;

        private string[] m_indexurlshow;
        private string[] m_indexurlshowheaders;
        private bool m_indexurlpostback;

        private string[] m_indexurlsubdetail;
        private string[] m_indexurlsubdetailheaders;
        private bool m_indexurlsubdetailpostback;
        private string[] m_indexurlchannellogo = new string[] { "|" };

        private Dictionary<int, string[]> m_indexshowsplit;
        private Dictionary<int, string[]> m_sort_by;
        private string[] m_indexdate;
        private string[] m_indexstart;
        private string[] m_indexstop;
        private string[] m_indexduration;
        private string[] m_indexvariableelement;
        private RW_IniGlobalElements m_globals = new RW_IniGlobalElements();

        private Dictionary<int, string[]> m_indexsitechannel;
        private Dictionary<int, string[]> m_indexsiteid;
        private string[] m_indexsiteidallocs = new string[] { "site_id" };
        private string[] m_indexsitechannelallocs = new string[] { "xmltv_id", "channel_name" };

        private string[] m_start;
        private string[] m_stop;
        private string[] m_duration;

        private string m_startpattern;
        private string m_stoppattern;
        private bool m_debugstartpattern;
        private bool m_debugstoppattern;
        private bool m_nostartinindex;
        private bool m_nostopinindex;
        private bool m_hasdetailstop;
        private bool m_timesfromdetail;
        private bool HasUrlShow;

        private RW_IniElements m_indexScrub = new RW_IniElements();
        private RW_IniElements m_detailScrub = new RW_IniElements();
        private RW_IniElements m_subdetailScrub = new RW_IniElements();

        private RW_Elements m_indexFormat = new RW_Elements();
        private RW_Elements m_detailFormat = new RW_Elements();
        private RW_Elements m_subdetailFormat = new RW_Elements();

        private string[] m_urlsubdetail;
        private string[] m_urlsubdetailheaders;
        private Dictionary<int, string> m_operations;

        private bool m_indexpageonly;
        private string m_indexpage;
        private bool m_hascredentials;

        private string m_status;

        private string m_fileFolder;
        private string m_fileName;
        #endregion
        public SiteIni() // for generic default settings
        {
            Header = new SiteIniHeader();
            m_titlematch = 90;
            m_firstshow = 0;
            m_firstday = 0;
            m_retry = 0;
            m_timeout = 0;
            m_indexdelay = 0;
            m_showdelay = 0;
            m_listoffset = 0;
            m_cookies = null;
            m_fileFolder = "";
            m_fileName = "";
        }

        public SiteIni(string ini_file) // to process sitename.ini, directly from configsite.ini
        {
            Header = new SiteIniHeader();
            m_titlematch = 90;
            m_indexpageonly = true;
            m_zone = Database.GetZone("WET");

            m_fileFolder = Path.GetDirectoryName(ini_file);
            m_fileName = Path.GetFileName(ini_file);
            string siteinitext = File.ReadAllText(ini_file);

            string siteinirecord;
            string poststring = "";
            string poststringplheaders = "";
            string poststringdetail = "";
            string poststringshheaders = "";
            string poststringsdheaders = "";
            bool scope = false;
            bool loopend = false;

            m_operations = new Dictionary<int, string>();

            // Read the file line by line.
            StringReader sr = new StringReader(siteinitext);
            int linenr = 0;
            SiteIniSyntaxChecker checker = new SiteIniSyntaxChecker();

            try
            {
                while ((siteinirecord = sr.ReadLine()) != null)
                {
                    linenr++;
                    // Each line is checked as written, before its closing } is cut off below.
                    if (!checker.checkLine(linenr, siteinirecord)) throw new InvalidSiteIniSyntaxException(checker.error);

                    siteinirecord = siteinirecord.Trim();
                    int bracketpos;
                    if ((bracketpos=siteinirecord.LastIndexOf("}")) != -1)
                    {
                        siteinirecord = siteinirecord.Substring(0, bracketpos);
                    }
                    if (Header.parseLine(siteinirecord))
                    {
                        if ((siteinirecord == "") || siteinirecord.StartsWith("*")) { continue; } // empty or commented lines
                        if (!siteinirecord.Contains("\\\\|"))
                        {
                            siteinirecord = siteinirecord.Replace("\\|", "!??!");
                        }
                        if (siteinirecord.Contains("'config_credentials_user'") || siteinirecord.Contains("'config_credentials_password'"))
                        {
                            m_hascredentials = true;
                        }
                        string line = siteinirecord.Substring(siteinirecord.IndexOf("{") + 1); // produce all element parts
                        string[] siteinielement = line.Split('|'); // split at delimiter
                        if ((siteinielement.Length <= 1) && (line == "")) { continue; }

                        if (siteinirecord.StartsWith("site")) // SITE ENTRY: process normal entry
                        {
                            foreach (string element in siteinielement)
                            {
                                try
                                {
                                    if (element.ToLower().Contains("url="))    // site url 	
                                    {
                                        m_siteurl = element.Split('=')[1];
                                    }

                                    if ((element.ToLower().Contains("timezone=")) && (element.Length > 9))
                                    {
                                        string timezoneElement = element.Split('=')[1];
                                        bool withDstChanges = false;    // help
                                        if (timezoneElement.EndsWith("?"))
                                        {
                                            withDstChanges = true;
                                            timezoneElement = timezoneElement.TrimEnd('?');
                                        }
                                        string zoneid = TimeZones.ConvertOffsetToTimezone(timezoneElement);
                                        if (zoneid == null)
                                        {
                                            zoneid = timezoneElement;
                                            m_zone = Database.GetZone(zoneid);
                                            if (m_zone == null)
                                            {
                                                LogMessageList log = new LogMessageList();
                                                log.LogLine(Log.Lvl.Error, "Cannot find timezone=" + zoneid);
                                                log.LogLine(Log.Lvl.Error, "Correct the timezone=" + zoneid);
                                                log.LogLine(Log.Lvl.Debug, "use any of the following zone names:");
                                                log.LogLine(Log.Lvl.Debug, "UTC offset:\t\tDST date:\t\tzone name:");
                                                string[] zonenames = Database.GetZoneNames();
                                                string DSTdateString;
                                                List<string> dstzones = new List<string>();
                                                foreach (string zoneName in zonenames)
                                                {
                                                    if (!zoneName.StartsWith("Etc"))
                                                    {
                                                        Zone z = Database.GetZone(zoneName);
                                                        TimeSpan zoneUTCoffset = z.GetUtcOffset(z.Now);
                                                        string zoneUTC = zoneUTCoffset.ToString(@"hh\:mm");
                                                        if (zoneUTCoffset < TimeSpan.Zero) { zoneUTC = "UTC-" + zoneUTC; }
                                                        else { zoneUTC = "UTC+" + zoneUTC; }
                                                        
                                                        var dt = z.GetCutoverWindows(z.Now, z.Now.Add(TimeSpan.FromDays(365)));
                                                        if (dt.Count == 0) { DSTdateString = "no DST\t"; }
                                                        else { DSTdateString = dt[0].ToShortDateString(); }
                                                        dstzones.Add(zoneUTC + "\t\t" + DSTdateString + "\t\t" + zoneName);
                                                    }
                                                }
                                                dstzones.Sort();
                                                foreach (string z in dstzones)
                                                {
                                                    log.LogLine(Log.Lvl.Debug, z);
                                                }
                                                throw new InvalidSiteIniSyntaxException(log);
                                            }
                                        }
                                        else // zoneid != null,  backwards (WG++) compatibility for validating older offsets (not abbreviations) 
                                        {
                                            m_zone = Database.GetZone(zoneid);
                                            Log.LogLine(Log.Lvl.Warning, "timezone=" + timezoneElement + " mapped with timezone_id \"" + zoneid + "\"", true, Log.OutputType.All);
                                        }
                                        if(withDstChanges)
                                        {
                                            Log.LogLine(Log.Lvl.Debug, "\tTimezone name   :\t" + m_zone.Name, true, Log.OutputType.All);
                                            TimeSpan tsnow = m_zone.GetUtcOffset(m_zone.Now);
                                            string tsnowstring = tsnow.ToString(@"hh\:mm");
                                            if (tsnow < TimeSpan.Zero) { tsnowstring = "UTC-" + tsnowstring; }
                                            else { tsnowstring = "UTC+" + tsnowstring; }
                                            Log.LogLine(Log.Lvl.Debug, "\tBase UTC Offset :\t" + tsnowstring, true, Log.OutputType.All);
                                            tsnow = m_zone.GetOffset(m_zone.Now);
                                            tsnowstring = tsnow.ToString(@"hh\:mm");
                                            if (tsnow < TimeSpan.Zero) { tsnowstring = "UTC-" + tsnowstring; }
                                            else { tsnowstring = "UTC+" + tsnowstring; }
                                            bool isDSTnow= m_zone.IsDst(m_zone.Now);
                                            string dstnow = "\t(no DST in effect)";
                                            if (isDSTnow) { dstnow = "\t(DST in effect)"; }
                                            Log.LogLine(Log.Lvl.Debug, "\tUTC Offset now  :\t"+tsnowstring+dstnow, true, Log.OutputType.All);
                                            var dt = m_zone.GetCutoverWindows(m_zone.Now, m_zone.Now.Add(TimeSpan.FromDays(365)));
                                            if (dt.Count == 0) { Log.LogLine(Log.Lvl.Debug, "\tDST dates       :\tno DST !",true,Log.OutputType.All); }
                                            else
                                            {
                                                Log.LogLine(Log.Lvl.Debug, "\tnext DST dates  :\t" + dt[0].ToShortDateString() + " " + dt[0].ToShortTimeString() + " (local)", true, Log.OutputType.All);
                                                Log.LogLine(Log.Lvl.Debug, "\t                :\t" + dt[1].ToShortDateString() + " " + dt[1].ToShortTimeString() + " (local)", true, Log.OutputType.All);
                                            }
                                            Log.LogLine(Log.Lvl.Debug, "\tlocal time now  :\t" + m_zone.Now, true, Log.OutputType.All);
                                        }

                                    }

                                    if (element.ToLower().Contains("maxdays="))
                                    {
                                        bool error = false;
                                        if (!Int32.TryParse(element.Split('=')[1].Split('.')[0], out m_maxdays))
                                        {
                                            error = true;
                                            m_maxdays = 1;
                                        }
                                        if (m_maxdays < 1)
                                        {
                                            error = true;
                                            m_maxdays = 1;
                                        }

                                        if (element.Split('=')[1].Split('.').Length == 1)
                                        {
                                            m_maxpages = m_maxdays;
                                        }
                                        else if (!Int32.TryParse(element.Split('=')[1].Split('.')[1], out m_maxpages))
                                        {
                                            error = true;
                                            m_maxpages = m_maxdays;
                                        }
                                        if (m_maxpages < 1)
                                        {
                                            error = true;
                                            m_maxpages = m_maxdays;
                                        }
                                        if (error == true)
                                        {
                                            Log.LogLine(Log.Lvl.Debug, "error in " + element + " , correct the entry !!", true, Log.OutputType.All);
                                            Log.LogLine(Log.Lvl.Debug, "    assumed .. maxdays = " + m_maxdays + "." + m_maxpages, true, Log.OutputType.All);
                                        }
                                    }

                                    if (element.ToLower().Contains("cultureinfo="))        // grabber culture info
                                    {
                                        string cultureElement = element.Split('=')[1];
                                        LogMessageList log = new LogMessageList();
                                        bool withDetails = false;
                                        if (cultureElement.EndsWith("?"))
                                        {
                                            withDetails = true;     // to show more cultureinfo details
                                            if ("?" != cultureElement)
                                            {
                                                cultureElement = cultureElement.TrimEnd('?');
                                            }
                                        }
                                        try
                                        {
                                            m_cultureinfo = new CultureInfo(cultureElement);
                                        }
                                        catch(Exception ex)
                                        {
                                            if (cultureElement == "") { cultureElement = "?"; }
                                            log.LogLine(Log.Lvl.Error, "Correct the cultureinfo=" + cultureElement);
                                            log.LogLine(Log.Lvl.Error, "Exception.Message: " + ex.Message);
                                            log.LogLine(Log.Lvl.Debug, "use any of the following cultureinfo names:");
                                            log.LogLine(Log.Lvl.Debug, "cultureinfo name:\tDetails:\t");
                                            
                                            foreach (CultureInfo cultureInfo in CultureInfo.GetCultures(CultureTypes.AllCultures))
                                            {
                                                if (cultureInfo.Name != "")
                                                {
                                                    string cultureInfoName = cultureInfo.Name;
                                                    if (cultureInfoName.Length < 16) { cultureInfoName = cultureInfoName + "\t"; }
                                                    if (cultureInfoName.Length < 13) { cultureInfoName = cultureInfoName + "\t"; }
                                                    if (cultureInfoName.Length < 10) { cultureInfoName = cultureInfoName + "\t"; }
                                                    if (cultureInfoName.Length < 7) { cultureInfoName = cultureInfoName + "\t"; }
                                                    log.LogLine(Log.Lvl.Debug, cultureInfoName + "\t" + cultureInfo.EnglishName);
                                                }
                                            }
                                            throw new InvalidSiteIniSyntaxException(log);
                                        }
                                        if (withDetails)    // ? has been entered after cultureinfo="+cultureElement
                                        {
                                            Log.LogLine(Log.Lvl.Debug, "\tcultureinfo=" + cultureElement + "\tdetails:", true, Log.OutputType.All);
                                            Log.LogLine(Log.Lvl.Debug, "\tEnglish name   : " + m_cultureinfo.EnglishName, true, Log.OutputType.All);
                                            Log.LogLine(Log.Lvl.Debug, "\tNative  name   : " + m_cultureinfo.NativeName, true, Log.OutputType.All);
                                            Log.LogLine(Log.Lvl.Debug, "\tDateTime format: " + m_cultureinfo.DateTimeFormat.ShortDatePattern + " " + m_cultureinfo.DateTimeFormat.LongTimePattern, true, Log.OutputType.All);
                                            Log.LogLine(Log.Lvl.Debug, "\tNumber   format: Decimal separator = " + m_cultureinfo.NumberFormat.NumberDecimalSeparator, true, Log.OutputType.All);
                                        }
                                    }

                                    #region charset

                                    string[] charsettemp = null;
                                    if (element.ToLower().Contains("charset="))
                                    {
                                        charsettemp = element.Split('=')[1].Split(',');
                                        for (int pos = 0; pos < charsettemp.Length; pos++)
                                        {
                                            try
                                            {
                                                m_encoder[pos] = System.Text.Encoding.GetEncoding(charsettemp[pos]);
                                            }
                                            catch (ArgumentException)
                                            {
                                                throw new InvalidSiteIniSyntaxException(String.Format("charset ({1}) at position ({0}), is not a valid for this platform", pos + 1, charsettemp[pos]));
                                            }
                                        }
                                        if (charsettemp.Length == 1)
                                        {
                                            m_encoder[1] = m_encoder[0];
                                            m_encoder[2] = m_encoder[0];
                                        }
                                    }

                                    #endregion charset --------------

                                    #region TitleMatchFactor
                                    if (element.ToLower().Contains("titlematchfactor="))
                                    {
                                        m_titlematch = Int32.Parse(element.Split('=')[1]);
                                    }
                                    #endregion TitleMatchFactor -----

                                    #region firstshow
                                    if (element.ToLower().Contains("firstshow="))
                                    {
                                        string firstshow = element.Split('=')[1];
                                        if (Int32.TryParse(firstshow, out m_firstshow))
                                        {
                                            // m_firstshow has already been set within the if-statement
                                        }
                                        else
                                        {
                                            if (element == "firstshow=now")
                                            {
                                                m_firstshow = -1;
                                            }
                                        }
                                    }
                                    #endregion firstshow

                                    #region firstday
                                    if (element.ToLower().Contains("firstday="))
                                    {
                                        string firstdays = element.Split('=')[1];
                                        if (firstdays.Length == 7)
                                        {
                                            DateTime dt = DateTime.Today;
                                            int currentweekday = (int)dt.DayOfWeek;
                                            if (currentweekday == 0) { currentweekday = 7; }
                                            m_firstday = Int32.Parse(firstdays.ToCharArray()[currentweekday - 1].ToString());
                                        }
                                        else
                                        {
                                            if (firstdays.Length == 1)
                                            {
                                                m_firstday = Int32.Parse(firstdays);
                                            }
                                        }
                                    }
                                    #endregion firstday

                                    #region RatingSystem
                                    if (element.ToLower().Contains("ratingsystem="))
                                    {
                                        m_ratingsystem = element.Split('=')[1];
                                    }
                                    #endregion RatingSystem

                                    #region EpisodeNumSystem
                                    if (element.ToLower().Contains("episodesystem="))
                                    {
                                        m_episodenumsystem = element.Split('=')[1];
                                    }
                                    #endregion EpisodeNumSystem

                                    #region SubtitlesType
                                    if (element.ToLower().Contains("subtitlestype="))
                                    {
                                        m_subtitlestype = element.Split('=')[1];
                                    }
                                    #endregion SubtitlesType

                                    #region KeepTabs
                                    if (element.ToLower().Contains("keeptabs"))
                                    {
                                        m_keeptabs = true;
                                    }
                                    #endregion KeepTabs

                                    #region SiteSpecificDelays
                                    if (element.ToLower().Contains("retry="))
                                    {
                                        char[] delim = new char[] { ' ', '>' };
                                        string[] arrmetawords = element.Split(delim);
                                        foreach (string s in arrmetawords)
                                        {
                                            if (s.Contains("retry"))
                                            {
                                                Int32.TryParse(s.Split('<')[0], out m_retry);
                                            }
                                            if (s.Contains("time-out"))
                                            {
                                                Int32.TryParse(s.Split('=')[1].Replace("\"", ""), out m_timeout);
                                            }
                                            if (s.Contains("channel-delay"))
                                            {
                                                Int32.TryParse(s.Split('=')[1].Replace("\"", ""), out m_chandelay);
                                            }
                                            if (s.Contains("index-delay"))
                                            {
                                                Int32.TryParse(s.Split('=')[1].Replace("\"", ""), out m_indexdelay);
                                            }
                                            if (s.Contains("show-delay"))
                                            {
                                                Int32.TryParse(s.Split('=')[1].Replace("\"", ""), out m_showdelay);
                                            }
                                        }
                                    }
                                    #endregion SiteSpecificDelays -----

                                    #region KeepIndexPage
                                    if (element.ToLower().Contains("keepindexpage"))
                                    {
                                        m_keepindexpage = true;
                                    }
                                    #endregion keepindexpage -------

                                    #region grabengine
                                    if (element.ToLower().Contains("grabengine="))
                                    {
                                        Log.LogLine(Log.Lvl.Warning, "grabengine switch in siteini, not supported anymore!", true, Log.OutputType.All);
                                    }
                                    #endregion grabengine

                                    #region LoadCookie
                                    if (element.ToLower().Contains("loadcookie="))
                                    {
                                        char[] delim = new char[] { '=', ',' };
                                        m_loadcookie = element.Split(delim)[1];
                                        int ielementsCount = element.Split(delim).Length;
                                        if (ielementsCount > 2)
                                        {
                                            m_cookiedomains = new string[ielementsCount - 2];
                                            for (int j = 2; j < ielementsCount; j++)
                                            {
                                                m_cookiedomains[j - 2] = element.Split(delim)[j].Trim();
                                            }
                                        }
                                        try
                                        {
                                            string cookieFilePath = Program.ConfigIniLogPath + m_loadcookie;
                                            m_cookies = ReadCookies(cookieFilePath, m_siteurl);
                                        }
                                        catch (Exception e)
                                        {
                                            string s1=e.Message;
                                            Log.LogLine(Log.Lvl.Debug, "WARNING : load cookie fails for " + m_siteurl + "!", true, Log.OutputType.All);
                                            Log.LogLine(Log.Lvl.Debug, s1, true, Log.OutputType.All);
                                        }
                                    }
                                    #endregion LoadCookie

                                    #region NoPageOverlap
                                    if (element.ToLower().Contains("nopageoverlap"))
                                    {
                                        m_nopageoverlap = true;
                                    }
                                    #endregion NoPageOverlap

                                    #region Skip
                                    if (element.ToLower().Contains("skip"))
                                    {
                                        m_noskip = false;
                                        m_skipoverrule = true;
                                        string[] skip = element.Replace("skip=<skip>", "").Replace("</skip>", "").Split(',');
                                        try
                                        {
                                            if (skip.Length != 2)
                                            {
                                                m_hourskip = TimeSpan.FromHours(12);
                                                m_minuteskip = TimeSpan.FromMinutes(0);
                                                if (skip[0] == "noskip")
                                                {
                                                    m_noskip = true;
                                                }
                                            }
                                            else
                                            {
                                                int iskip;
                                                if (Int32.TryParse(skip[0], out iskip))
                                                {
                                                    m_hourskip = TimeSpan.FromHours(iskip);
                                                }
                                                else 
                                                { 
                                                    m_hourskip = TimeSpan.FromHours(12); 
                                                }
                                                if (Int32.TryParse(skip[1], out iskip))
                                                {
                                                    m_minuteskip = TimeSpan.FromMinutes(iskip);
                                                }
                                                else 
                                                { 
                                                    m_minuteskip = TimeSpan.FromMinutes(0); 
                                                }
                                            }
                                        }
                                        catch
                                        {
                                            m_noskip = true;
                                            m_hourskip = TimeSpan.FromHours(12);
                                            m_minuteskip = TimeSpan.FromMinutes(0);
                                        }
                                    }
                                    #endregion Skip

                                    #region Compression
                                    if (element.ToLower().Contains("compression="))
                                    {
                                        m_compression = element.Split('=')[1];
                                    }
                                    #endregion Compression

                                    #region AllowLastDayOverflow
                                    if (element.ToLower().Contains("allowlastdayoverflow"))
                                    {
                                        m_allowlastdayoverflow = true;
                                    }
                                    #endregion AllowLastDayOverflow
                                }
                                catch (InvalidSyntaxException) { throw; }
                                catch (Exception e)
                                {
                                    status(e, "site");
                                }
                            }
                        }
                        if (siteinirecord.StartsWith("url_index")) // URL_INDEX ENTRY: process normal entry 
                        {
                            #region url_index
                            if (siteinirecord.Contains("preload="))
                            {
                                string preloadstring = siteinirecord.Split(new string[] { "\")|" }, StringSplitOptions.None)[0].Replace("preload=\"", "|");
                                m_urlpreload = preloadstring.Split('|');
								string loadindex=siteinirecord.Split(new string[] { "\")|" }, StringSplitOptions.None)[1];
								if(m_urlpreload[0].Contains("debug"))
								{
									loadindex="debug|"+loadindex;
								}
								else
								{
									loadindex="XX|"+loadindex;
								}
								m_urlindex = loadindex.Split('|');
                            }
                            else if ((!siteinirecord.StartsWith("url_index.modify")) && (!siteinirecord.StartsWith("url_index.headers")))
                            {
                                m_urlindex = siteinielement;
                            }
                            else if (siteinirecord.StartsWith("url_index.modify"))
                            {
                                m_operations[m_operations.Count] = siteinirecord;
                            }
                            else if (siteinirecord.StartsWith("url_index.headers"))
                            {
                                foreach (string element in siteinielement)
                                {
                                    poststring = poststring + element + '|';
                                }
                                if (poststring.ToLower().Contains("post_back"))
                                {
                                    m_urlindexpostback = true;
                                    poststring = poststring.Replace("_BACK", "").Replace("_back", "");
                                }
                                m_urlindexheaders = poststring.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                            }
                            #endregion Url_index
                        }

                        if (siteinirecord.StartsWith("url_preload"))
                        {
                            #region url_preload
                            if (!siteinirecord.StartsWith("url_preload.headers"))
                            {
                                m_urlpreload = siteinielement;
                            }
                            else
                            {
                                foreach (string element in siteinielement)
                                {
                                    poststringplheaders = poststringplheaders + element + '|';
                                }
                                m_urlpreloadheaders = poststringplheaders.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                            }
                            #endregion url_preload ----
                        }

                        if (siteinirecord.StartsWith("urldate.format"))    // per definitiion only 1 urldate.format allowed!!
                        {
                            #region urldate
                            m_dateformat = siteinielement;
                            string dateformattype = m_dateformat[0];
                            switch (dateformattype)
                            {
                                case "weekdaynumber":
                                    {
                                        #region weekdaynumber
                                        if (m_dateformat.Length == 3)
                                        {
                                            int lastdaytograb = Int32.Parse(m_dateformat[2].Split('=')[0]);
                                            DateTime dt = DateTime.Today;
                                            int currentweekdaynr = (int)dt.DayOfWeek + Int32.Parse(m_dateformat[1]);
                                            if (currentweekdaynr > 6) { currentweekdaynr = currentweekdaynr - 7; }
                                            int nrofdaysToGrab = lastdaytograb - currentweekdaynr + 1;
                                            if (m_maxdays > nrofdaysToGrab)
                                            {
                                                m_maxdays = nrofdaysToGrab;
                                            }
                                            if (m_maxpages > m_maxdays)
                                            {
                                                m_maxpages = m_maxdays;
                                            }
                                        }
                                        #endregion weekdaynumber ---
                                        break;
                                    }
                                case "weekdayname":
                                    {
                                        #region weekdayname
                                        if (m_dateformat.Length == 9)
                                        {
                                            string lastdaytograb = m_dateformat[8].Split('=')[0];
                                            DateTime dt = DateTime.Today;
                                            int currentweekdaynr = (int)dt.DayOfWeek;
                                            if (currentweekdaynr == 0) { currentweekdaynr = 7; }
                                            string currentweekdayname = m_dateformat[currentweekdaynr];
                                            string[] weekdatestring = new string[14];
                                            for (int i = 1; i < 8; i++)
                                            {
                                                weekdatestring[i - 1] = m_dateformat[i];
                                            }
                                            for (int i = 1; i < 8; i++)
                                            {
                                                weekdatestring[i + 6] = m_dateformat[i];
                                            }
                                            string s = "";
                                            int i2 = 0;
                                            while (s != lastdaytograb)
                                            {
                                                s = weekdatestring[currentweekdaynr - 1 + i2];
                                                i2++;
                                            }
                                            if (m_maxdays > i2)
                                            {
                                                m_maxdays = i2;
                                            }
                                            if (m_maxpages > m_maxdays)
                                            {
                                                m_maxpages = m_maxdays;
                                            }
                                        }
                                        #endregion weekdayname -----
                                        break;
                                    }
                            }

                            #endregion urldate
                        }

                        #region SubPageFormat
                        if (siteinirecord.StartsWith("subpage.format"))
                        {
                            m_pageformat = siteinielement;
                        }
                        #endregion SubPageFormat
                        
                        #region index_urlshow
                        if (siteinirecord.StartsWith("index_urlshow"))
                        {
                            HasUrlShow = true;
                            if ((!siteinirecord.StartsWith("index_urlshow.modify")) && (!siteinirecord.StartsWith("index_urlshow.headers")))
                            {
                                m_indexurlshow = siteinielement;
                            }
                            else if (siteinirecord.StartsWith("index_urlshow.modify"))
                            {
                                m_operations[m_operations.Count] = siteinirecord;
                            }
                            else if (siteinirecord.StartsWith("index_urlshow.headers"))
                            {
                                foreach (string element in siteinielement)
                                {
                                    poststringshheaders = poststringshheaders + element + '|';
                                }
                                if (poststringshheaders.ToLower().Contains("post_back"))
                                {
                                    m_indexurlpostback = true;
                                    poststringshheaders = poststringshheaders.Replace("_BACK", "").Replace("_back", "");
                                }
                                m_indexurlshowheaders = poststringshheaders.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                            }
                        }
                        #endregion index_urlshow

                        #region index_urlsubdetail
                        if (siteinirecord.StartsWith("index_urlsubdetail"))
                        {
                            if ((!siteinirecord.StartsWith("index_urlsubdetail.modify")) && (!siteinirecord.StartsWith("index_urlsubdetail.headers")))
                            {
                                m_indexurlsubdetail = siteinielement;
                            }
                            else if (siteinirecord.StartsWith("index_urlsubdetail.modify"))
                            {
                                m_operations[m_operations.Count] = siteinirecord;
                            }
                            else if (siteinirecord.StartsWith("index_urlsubdetail.headers"))
                            {
                                foreach (string element in siteinielement)
                                {
                                    poststringsdheaders = poststringsdheaders + element + '|';
                                }
                                if (poststringsdheaders.ToLower().Contains("post_back"))
                                {
                                    m_indexurlsubdetailpostback = true;
                                    poststringsdheaders = poststringsdheaders.Replace("_BACK", "").Replace("_back", "");
                                }
                                m_indexurlsubdetailheaders = poststringsdheaders.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                            }
                        }
                        #endregion index_urlsubdetail

                        #region index_urlchannellogo
                        if (siteinirecord.StartsWith("index_urlchannellogo"))  // to find unknown channels in MDB!!
                        {
                            if ((!siteinirecord.StartsWith("index_urlchannellogo.modify")))
                            {
                                m_indexurlchannellogo = siteinielement;
                            }
                            else
                            {
                                m_operations[m_operations.Count] = siteinirecord;
                            }
                        }
                        #endregion index_urlchannellogo

                        #region index_date
                        if (siteinirecord.StartsWith("index_date"))
                        {
                            if (!siteinirecord.StartsWith("index_date.modify"))
                            {
                                m_indexdate = siteinielement;
                            }
                            else
                            {
                                m_operations[m_operations.Count] = siteinirecord;
                            }
                        }
                        #endregion index_date

                        #region index_start
                        if (siteinirecord.StartsWith("index_start"))
                        {
                            if (!siteinirecord.StartsWith("index_start.modify"))
                            {
                                m_indexstart = siteinielement;
                            }
                            else
                            {
                                m_operations[m_operations.Count] = siteinirecord;
                            }
                        }
                        #endregion index_start

                        #region index_stop
                        if (siteinirecord.StartsWith("index_stop"))
                        {
                            if (!siteinirecord.StartsWith("index_stop.modify"))
                            {
                                m_indexstop = siteinielement;
                            }
                            else
                            {
                                m_operations[m_operations.Count] = siteinirecord;
                            }
                        }
                        #endregion index_stop

                        #region index_duration
                        if (siteinirecord.StartsWith("index_duration"))
                        {
                            if (!siteinirecord.StartsWith("index_duration.modify"))
                            {
                                m_indexduration = siteinielement;
                            }
                            else
                            {
                                m_operations[m_operations.Count] = siteinirecord;
                            }
                        }
                        #endregion index_duration

                        #region index_variable_element
                        if (siteinirecord.StartsWith("index_variable_element"))
                        {
                            if (!siteinirecord.StartsWith("index_variable_element.modify"))
                            {
                                m_indexvariableelement = siteinielement;
                            }
                            else
                            {
                                m_operations[m_operations.Count] = siteinirecord;
                            }
                        }
                        #endregion index_variable_element

                        foreach (var p in m_globals.GetType().GetProperties())
                        {
                            if (siteinirecord.StartsWith("global_" + p.Name))
                            {
                                if (!siteinirecord.StartsWith("global_" + p.Name + ".modify"))
                                {
                                    List<string> lst = new List<string>();
                                    lst.AddRange(siteinielement);
                                    p.SetValue(m_globals, lst, null);
                                }
                                else { m_operations[m_operations.Count] = siteinirecord; }
                            }
                        }

                        #region sort_by
                        if (siteinirecord.StartsWith("sort_by"))
                        {
                            if (siteinirecord.StartsWith("sort_by.scrub"))
                            {
                                if (m_sort_by == null)
                                {
                                    m_sort_by = new Dictionary<int, string[]>();
                                    m_sort_by[0] = siteinielement;
                                }
                                else
                                {
                                    m_sort_by[m_sort_by.Count] = siteinielement;
                                }
                            }
                            if (siteinirecord.StartsWith("sort_by.modify"))
                            {
                                m_operations[m_operations.Count] = siteinirecord;
                            }
                        }
                        #endregion sort_by

                        #region index_showsplit
                        if (siteinirecord.StartsWith("index_showsplit"))
                        {
                            if (siteinirecord.StartsWith("index_showsplit.scrub"))
                            {
                                if (m_indexshowsplit == null)
                                {
                                    m_indexshowsplit = new Dictionary<int, string[]>();
                                    m_indexshowsplit[0] = siteinielement;
                                }
                                else
                                {
                                    m_indexshowsplit[m_indexshowsplit.Count] = siteinielement;
                                }
                            }
                            if (siteinirecord.StartsWith("index_showsplit.modify"))
                            {
                                m_operations[m_operations.Count] = siteinirecord;
                                if (!siteinirecord.Contains("scope="))
                                {
                                    scope = true;
                                }
                            }
                        }
                        #endregion index_showsplit

                        #region index_site_channel
                        if (siteinirecord.StartsWith("index_site_channel"))
                        {
                            if (siteinirecord.StartsWith("index_site_channel.scrub"))
                            {
                                if (m_indexsitechannel == null)
                                {
                                    m_indexsitechannel = new Dictionary<int, string[]>();
                                    if (siteinielement[0].Contains("alloc="))
                                    {
                                        string alloc = siteinielement[0].Split(new string[] { "alloc=", ")" }, StringSplitOptions.RemoveEmptyEntries)[1];
                                        m_indexsitechannelallocs = alloc.Split(',');
                                    }
                                    m_indexsitechannel[m_indexsitechannel.Count] = siteinielement;
                                }
                            }
                            if (siteinirecord.StartsWith("index_site_channel.modify"))
                            {
                                m_operations[m_operations.Count] = siteinirecord;
                            }
                        }
                        #endregion index_site_channel

                        #region index_site_id
                        if (siteinirecord.StartsWith("index_site_id"))
                        {
                            if (siteinirecord.StartsWith("index_site_id.scrub"))
                            {
                                if (m_indexsiteid == null)
                                {
                                    m_indexsiteid = new Dictionary<int, string[]>();
                                    if (siteinielement[0].Contains("alloc="))
                                    {
                                        string alloc = siteinielement[0].Split(new string[] { "alloc=", ")" }, StringSplitOptions.RemoveEmptyEntries)[1];
                                        m_indexsiteidallocs = alloc.Split(',');
                                    }
                                    m_indexsiteid[m_indexsiteid.Count] = siteinielement;
                                }
                            }
                            if (siteinirecord.StartsWith("index_site_id.modify"))
                            {
                                m_operations[m_operations.Count] = siteinirecord;
                            }
                        }
                        #endregion index_site_id

                        #region start
                        if (siteinirecord.StartsWith("start"))
                        {
                            m_nostartinindex = true;
                            if (!siteinirecord.StartsWith("start.modify"))
                            {
                                m_start = siteinielement;
                            }
                            else
                            {
                                m_operations[m_operations.Count] = siteinirecord;
                            }
                        }
                        #endregion start

                        #region stop
                        if (siteinirecord.StartsWith("stop"))
                        {
                            m_nostopinindex = true;
                            if (!siteinirecord.StartsWith("stop.modify"))
                            {
                                m_stop = siteinielement;
                            }
                            else
                            {
                                m_operations[m_operations.Count] = siteinirecord;
                            }
                        }
                        #endregion stop

                        #region duration
                        if (siteinirecord.StartsWith("duration"))
                        {
                            if (!siteinirecord.StartsWith("duration.modify"))
                            {
                                m_duration = siteinielement;
                            }
                            else
                            {
                                m_operations[m_operations.Count] = siteinirecord;
                            }
                        }
                        #endregion duration

                        #region urlsubdetail
                        if (siteinirecord.StartsWith("urlsubdetail") || siteinirecord.StartsWith("detail_urlsubdetail"))
                        {
                            if ((!siteinirecord.StartsWith("urlsubdetail.modify")) && (!siteinirecord.StartsWith("urlsubdetail.headers")))
                            {
                                m_urlsubdetail = siteinielement;
                            }
                            else if (siteinirecord.StartsWith("urlsubdetail.modify"))
                            {
                                m_operations[m_operations.Count] = siteinirecord;
                            }
                            else if (siteinirecord.StartsWith("urlsubdetail.headers"))
                            {
                                foreach (string element in siteinielement)
                                {
                                    poststringdetail = poststringdetail + element + '|';
                                }
                                if (poststringdetail.ToLower().Contains("post_back"))
                                {
                                    poststringdetail = poststringdetail.Replace("_BACK", "").Replace("_back", "");
                                }
                                m_urlsubdetailheaders = poststringdetail.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                            }
                        }
                        #endregion urlsubdetail

                        #region patterns
                        if (siteinirecord.Contains("start.scrub") || siteinirecord.Contains("start.modify"))
                        {
                            if (siteinirecord.Contains("pattern"))
                            {
                                m_startpattern = Scrub.IndicesAndRegexOperations(siteinirecord, "pattern=\"(.+?)\"", "", Scrub.eType.type_regex, Scrub.eMode.mode_substring, false);
                                if (siteinirecord.Contains("debug"))
                                {
                                    m_debugstartpattern = true;
                                }
                            }
                        }

                        if (siteinirecord.Contains("stop.scrub") || siteinirecord.Contains("stop.modify"))
                        {
                            if (siteinirecord.Contains("pattern"))
                            {
                                m_stoppattern = Scrub.IndicesAndRegexOperations(siteinirecord, "pattern=\"(.+?)\"", "", Scrub.eType.type_regex, Scrub.eMode.mode_substring, false);
                                if (siteinirecord.Contains("debug"))
                                {
                                    m_debugstoppattern = true;
                                }
                            }
                        }

                        if (siteinirecord.Contains("episode.scrub") || siteinirecord.Contains("episode.modify"))
                        {
                            if (siteinirecord.Contains("pattern"))
                            {
                                string pattern = Scrub.IndicesAndRegexOperations(siteinirecord, "pattern=((?:\".+?\")+)(?:\\s|\\))", "", Scrub.eType.type_regex, Scrub.eMode.mode_substring, false);
                                pattern = pattern.Trim('\"');
                                string[] alt_delim = new string[] { "\"\"", "\",\"" };
                                m_episodepatterns = pattern.Split(alt_delim, StringSplitOptions.RemoveEmptyEntries);
                                if (siteinirecord.Contains("debug"))
                                {
                                    m_debugepisodepattern = true;
                                }
                            }
                        }
                        #endregion patterns	

                        #region IndexScrubElement
                        foreach (var p in index.GetType().GetProperties())
                        {
                            if (siteinirecord.StartsWith("index_" + p.Name + "."))
                            {
                                var value = (Dictionary<int, string[]>)p.GetValue(m_indexScrub, null);

                                if (siteinirecord.StartsWith("index_" + p.Name + ".scrub"))
                                {
                                    value.Add(value.Count, siteinielement);
                                    p.SetValue(m_indexScrub, value, null);
                                    break;
                                }
                                if (siteinirecord.StartsWith("index_" + p.Name + ".modify"))
                                {
                                    var attPresent = true;
                                    foreach (var a in p.GetPublicCustomAttributes(false))
                                    {
                                        if (a is DisableGenericIniModify)
                                        {
                                            attPresent = false;
                                            break;
                                        }
                                    }
                                    if (!attPresent)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        m_operations[m_operations.Count] = siteinirecord;
                                        break;
                                    }
                                }
                                if (siteinirecord.StartsWith("index_" + p.Name + ".format"))
                                {
                                    var attPresent = true;
                                    foreach (var a in p.GetPublicCustomAttributes(false))
                                    {
                                        if (a is DisableGenericIniModify)
                                        {
                                            attPresent = false;
                                            break;
                                        }
                                    }
                                    if (!attPresent)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        string pattern = "^index_" + p.Name + "\\.format\\s*\\{\\s*xmltv\\s*\\|\"([^\"\\\\]*(?:\\\\.[^\"\\\\]*)*)\"\\s*$";
                                        Match m = Regex.Match(siteinirecord, pattern);
                                        if (!m.Success)
                                        {
                                            break;
                                        }
                                        // doesn't have to be xmltv
                                        m_indexFormat.GetType().GetProperty(p.Name).SetValue(m_indexFormat, m.Groups[1].Value, null);
                                        break;
                                    }
                                }
                            }
                        }
                        #endregion IndexScrubElements

                        #region DetailScrubElement
                        foreach (var p in detail.GetType().GetProperties())
                        {
                            if (siteinirecord.StartsWith(p.Name + ".") || siteinirecord.StartsWith("detail_" + p.Name + "."))
                            {
                                var value = (Dictionary<int, string[]>)p.GetValue(m_detailScrub, null);

                                if (siteinirecord.StartsWith(p.Name + ".scrub") || siteinirecord.StartsWith("detail_" + p.Name + ".scrub"))
                                {
                                    m_indexpageonly = false;
                                    value.Add(value.Count, siteinielement);
                                    p.SetValue(m_detailScrub, value, null);
                                    break;
                                }
                                if (siteinirecord.StartsWith(p.Name + ".modify") || siteinirecord.StartsWith("detail_" + p.Name + ".modify"))
                                {
                                    var attPresent = true;
                                    foreach (var a in p.GetPublicCustomAttributes(false))
                                    {
                                        if (a is DisableGenericIniModify)
                                        {
                                            attPresent = false;
                                            break;
                                        }
                                    }
                                    if (!attPresent)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        m_operations[m_operations.Count] = siteinirecord.Replace("detail_" + p.Name + ".modify", p.Name + ".modify");
                                        break;
                                    }
                                }
                                if (siteinirecord.StartsWith(p.Name + ".format") || siteinirecord.StartsWith("detail_" + p.Name + ".format"))
                                {
                                    var attPresent = true;
                                    foreach (var a in p.GetPublicCustomAttributes(false))
                                    {
                                        if (a is DisableGenericIniModify)
                                        {
                                            attPresent = false;
                                            break;
                                        }
                                    }
                                    if (!attPresent)
                                    {
                                        break;
                                    }
                                    string pattern = "^(?:detail_)?" + p.Name + "\\.format\\s*\\{\\s*xmltv\\s*\\|\"([^\"\\\\]*(?:\\\\.[^\"\\\\]*)*)\"\\s*$";
                                    Match m = Regex.Match(siteinirecord, pattern);
                                    if (!m.Success)
                                    {
                                        break;
                                    }
                                    // doesn't have to be xmltv
                                    m_detailFormat.GetType().GetProperty(p.Name).SetValue(m_detailFormat, m.Groups[1].Value, null);
                                    break;
                                }
                            }
                        }
                        #endregion DetailScrubElements

                        #region SubdetailScrubElement
                        foreach (var p in subdetail.GetType().GetProperties())
                        {
                            if (siteinirecord.StartsWith("subdetail_" + p.Name + "."))
                            {
                                var value = (Dictionary<int, string[]>)p.GetValue(m_subdetailScrub, null);

                                if (siteinirecord.StartsWith("subdetail_" + p.Name + ".scrub"))
                                {
                                    m_indexpageonly = false;
                                    value.Add(value.Count, siteinielement);
                                    p.SetValue(m_subdetailScrub, value, null);
                                    break;
                                }
                                if (siteinirecord.StartsWith("subdetail_" + p.Name + ".modify"))
                                {
                                    var attPresent = true;
                                    foreach (var a in p.GetPublicCustomAttributes(false))
                                    {
                                        if (a is DisableGenericIniModify)
                                        {
                                            attPresent = false;
                                            break;
                                        }
                                    }
                                    if (!attPresent)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        m_operations[m_operations.Count] = siteinirecord;
                                        break;
                                    }
                                }
                                if (siteinirecord.StartsWith("subdetail_" + p.Name + ".format"))
                                {
                                    var attPresent = true;
                                    foreach (var a in p.GetPublicCustomAttributes(false))
                                    {
                                        if (a is DisableGenericIniModify)
                                        {
                                            attPresent = false;
                                            break;
                                        }
                                    }
                                    if (!attPresent)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        string pattern = "^subdetail_" + p.Name + "\\.format\\s*\\{\\s*xmltv\\s*\\|\"([^\"\\\\]*(?:\\\\.[^\"\\\\]*)*)\"\\s*$";
                                        Match m = Regex.Match(siteinirecord, pattern);
                                        if (!m.Success)
                                        {
                                            break;
                                        }
                                        m_subdetailFormat.GetType().GetProperty(p.Name).SetValue(m_subdetailFormat, m.Groups[1].Value, null);
                                        break;
                                    }
                                }
                            }
                        }
                        #endregion SubdetailScrubElements
                        if (siteinirecord.StartsWith("loop"))
                        {
                            m_operations[m_operations.Count] = siteinirecord;
                            if (siteinirecord.EndsWith("|end"))
                            {
                                loopend = true;
                            }
                        }
                        if (siteinirecord.StartsWith("end_loop"))
                        {
                            m_operations[m_operations.Count] = siteinirecord;
                        }
                        if (siteinirecord.StartsWith("scope"))
                        {
                            m_operations[m_operations.Count] = siteinirecord;
                            scope = true;
                        }
                        if (siteinirecord.StartsWith("end_scope"))
                        {
                            m_operations[m_operations.Count] = siteinirecord;
                        }
                    }
                }
            }
            catch (InvalidSyntaxException e)
            {
                e.File = ini_file;
                e.Line = linenr;
                throw e;
            }
            Log.LogLine(Log.Lvl.Info, String.Format("found: {0} -- Revision {1}", ini_file, Header.Revision.NumberString),true,Log.OutputType.All);
            ConsoleVersion version = (ConsoleVersion)Assembly.GetExecutingAssembly().GetName().Version;
            if ((ConsoleVersion)Header.MinSw > version)
            {
                Log.LogLine(Log.Lvl.Warning, String.Format ("Incompatible version of {0}", ini_file),true,Log.OutputType.All);
                Log.LogLine(Log.Lvl.Warning, String.Format ("SW {0} should be >= SiteIni {1}: ", version, Header.MinSw),true,Log.OutputType.All);
                Log.LogLine(Log.Lvl.Warning, String.Format ("Upgrade your LorveTro+Plus version to {0} or higher!! @http://www.epgtool.example/download", Header.MinSw),true,Log.OutputType.All);
                Utils.Wait(5);
            }
            ZoneTimes();

            if (m_nostopinindex == true || m_duration != null)
            {
                if (m_indexurlshow != null)
                {
                    m_hasdetailstop = true;
                }
            }
            if ((m_nostartinindex == true) && (HasUrlShow))
            {
                m_timesfromdetail = true;
                m_hasdetailstop = false;
            }
            if (scope)
            {
                AddScope(m_operations, ini_file);
            }
            if (loopend)
            {
                CalcLoopEnd(m_operations, ini_file);
            }

            VerifyIni("scope", "siteini", m_operations, ini_file);
            m_operations=ConvertIniCommands(m_operations);
            m_operations = CleanupIni(m_operations);
        } // end:	SiteIni(string ini_file) // to process sitename.ini, directly from configsite.ini

        void ZoneTimes() // offset calculations
        {
            var dt = m_zone.GetCutoverWindows(m_zone.Now, m_zone.Now.Add(TimeSpan.FromDays(365)));
            TimeSpan zoneoffsetutc = m_zone.GetUtcOffset(m_zone.Now);
            TimeSpan zoneoffsetnow = m_zone.GetOffset(m_zone.Now);
            m_dst = m_zone.IsDst(m_zone.Now);
            #region GMToffsets
            if (dt.Count != 0)
            {
                if (m_dst)
                {
                    m_dstaddition = zoneoffsetnow - zoneoffsetutc;
                }
                else
                {
                    m_dstaddition = m_zone.GetOffsets(dt[0].AddDays(1)).DstOffset;
                }
            }
            else
            {
                m_dstaddition = TimeSpan.Zero;
            }

            m_timeoffsetutc = zoneoffsetnow.ToString("hhmm");
            if (zoneoffsetnow < TimeSpan.Zero)
            {
                m_timeoffsetutc = " -" + m_timeoffsetutc;
            }
            else
            {
                m_timeoffsetutc = " +" + m_timeoffsetutc;
            }

            m_timeoffsetstd = zoneoffsetutc.ToString("hhmm");
            if (zoneoffsetutc < TimeSpan.Zero)
            {
                m_timeoffsetstd = " -" + m_timeoffsetstd;
            }
            else
            {
                m_timeoffsetstd = " +" + m_timeoffsetstd;
            }

            if (dt.Count > 0)
            {
                m_timeoffsetdst = (zoneoffsetutc + m_dstaddition).ToString("hhmm");
                if (zoneoffsetutc + m_dstaddition < TimeSpan.Zero)
                {
                    m_timeoffsetdst = " -" + m_timeoffsetdst;
                }
                else
                {
                    m_timeoffsetdst = " +" + m_timeoffsetdst;
                }
            }
            else
            {
                m_timeoffsetdst = m_timeoffsetstd;
            }
            #endregion GMToffsets
            m_offset = zoneoffsetnow.Negate();
        }
        #region public functions

        #region ConvertIniCommands
        public Dictionary<int, string> ConvertIniCommands(Dictionary<int, string> ops)
        {
            for (int i = 0; i < ops.Keys.Count; i++)
            {
                string line = ops[i];
                // conversion first added for backwards compatibility into version 1.3.0
                if (line.Contains("{clear"))
                {
                    line = line.Replace("{clear", "{remove");
                    if (line.Contains("("))
                    {
                        line = line.Insert (line.LastIndexOf(")")," type=element") + "|0";
                    }
                    else
                    {
                        line=line + "(type=element)|0";
                    }
                    ops[i] = line;
                }
            }
            return ops;
        }
        #endregion ConvertIniCommands

        #region VerifyIni
        public void VerifyIni(string what, string initype, Dictionary<int, string> operations, string ini_file)
        {
            bool invalidscopefound = false;
            if (what == "scope")
            {
                for (int i = 0; i < operations.Keys.Count; i++)
                {
                    string line = operations[i];
                    if (line.Contains("scope="))
                    {
                        invalidscopefound = false;
                        string linepart = line.Replace(")", " )");
                        int posscope = linepart.IndexOf("scope=");
                        linepart = linepart.Substring(posscope, linepart.IndexOf(" ", posscope) - posscope).Split('=')[1];
                        if (initype == "siteini" & !(linepart == "urlindex" | linepart == "datelogo" | linepart == "splitindex" | linepart == "indexshowdetails" | linepart == "showdetails" | linepart == "showsubdetails" | linepart == "channellist" | linepart == "postback"))
                        {
                            invalidscopefound = true;
                        }
                        if (initype == "mdbini" & !(linepart == "primarysearch" | linepart == "match" | linepart == "getelements"))
                        {
                            invalidscopefound = true;
                        }
                        if (invalidscopefound)
                        {
                            Log.LogLine(Log.Lvl.Warning, "WARNING : invalid scope setting -- " + linepart + " -- detected in :", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Warning, "\t" + ini_file, true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Warning, "\t" + line + "}", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Warning, "this scope setting will be ignored!", true, Log.OutputType.All);
                        }
                    }
                }
            }
        }

        #endregion

        #region AddScope

        public void AddScope(Dictionary<int, string> operations, string ini_file)     // adds scope from loop-command to all following statements (until end_loop statement) without scope
        {
            int scopecounter = 0;
            string scopestring = "";
            string scopestring2 = "";
            for (int i = 0; i < operations.Keys.Count; i++)
            {
                string line = operations[i];
                bool splitindex = false ;
                if (line.StartsWith("scope.range"))
                {
                    if (!Int32.TryParse(line.Split('|')[1], out scopecounter))
                    {
                        if (line.Split('|')[1] == "end")
                        {
                            string linetemp;
                            int j = i + 1;
                            while (j < operations.Count)
                            {
                                linetemp = operations[j];
                                if (linetemp.StartsWith("end_scope"))
                                {
                                    break;
                                }
                                if (linetemp.StartsWith("scope.range"))
                                {
                                    Log.LogLine(Log.Lvl.Warning, "previous scope.range was not closed with end_scope (" + linetemp + ")!!", true, Log.OutputType.All);
                                    break;
                                }
                                if (!linetemp.StartsWith("end_loop"))
                                {
                                    scopecounter++;
                                }
                                j++;
                            }
                            if (j >= operations.Count)
                            {
                                Log.LogLine(Log.Lvl.Warning, "scope.range without end_scope!!", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Warning, "\tscope not applied for: " + line, true, Log.OutputType.All);
                            }
                        }
                    }
                    try
                    {
                        scopestring = line.Split('{')[1].Split('(', ')')[1];
                    }
                    catch
                    {
                        scopestring = "";
                    }
                    if (scopestring != "")
                    {
                        scopestring = "scope=" + scopestring;
                    }
                }
                if (line.StartsWith("index_showsplit") && !line.Contains("scope="))
                {
                    if (1 > scopecounter)
                    {
                        scopecounter = 1;
                    }
                    splitindex = true;
                    scopestring2 = "scope=splitindex";
                }
                if (scopecounter > 0)
                {
                    if ((line.Contains(".modify") || line.StartsWith("loop"))|splitindex)
                    {
                        if (line.Contains("scope="))
                        {
                            string linepart = line.Replace(")", " )");
                            int posscope = linepart.IndexOf("scope=");
                            linepart = linepart.Substring(posscope, linepart.IndexOf(" ", posscope) - posscope);
                            if (linepart != scopestring)
                            {
                                operations[i] = line.Replace(linepart, scopestring);
                                Log.LogLine(Log.Lvl.Warning, "conflicting scope setting detected in :", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Warning, "\t" + ini_file, true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Warning, "\t" + line + "}", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Warning, "replaced by " + scopestring, true, Log.OutputType.All);
                            }
                        }
                        else
                        {
                            int parenpos = line.IndexOf("(");
                            int pipepos = line.IndexOf("|");
                            if ((parenpos != -1) && ((pipepos > parenpos) || (pipepos == -1)))
                            {
                                int debugindx = line.IndexOf("debug");
                                if ((debugindx > parenpos))
                                {
                                    int debuglevelpos = 5;
                                    if (line.Contains("debug."))
                                    {
                                        debuglevelpos = line.Substring(debugindx).Split(new string[] { " ", ")" }, StringSplitOptions.None)[0].Length;
                                    }
                                    parenpos = debugindx + debuglevelpos;
                                    line = line.Insert(parenpos, " ");
                                }
                                if (splitindex)
                                {
                                    operations[i] = line.Insert(parenpos + 1, scopestring2 + " ");
                                }
                                else
                                {
                                    operations[i] = line.Insert(parenpos + 1, scopestring + " ");
                                }
                            }
                            else
                            {
                                if (pipepos == -1)
                                {
                                    pipepos = line.Length;
                                }
                                if (splitindex)
                                {
                                    operations[i] = line.Insert(pipepos, "(" + scopestring2 + ")");
                                }
                                else
                                {
                                    operations[i] = line.Insert(pipepos, "(" + scopestring + ")");
                                }
                            }
                        }
                        operations[i] = operations[i].Replace(" )|", ")|");
                        scopecounter--;
                    }
                }
            }
        }

        #endregion AddScope

        #region CalcLoopEnd

        public void CalcLoopEnd(Dictionary<int, string> ops, string ini_file)
        {
            int loopcounter = 0;
            int loopline = -1;
            for (int i = 0; i < ops.Keys.Count; i++)
            {
                string line = ops[i];
                if (line.StartsWith("loop") && !Int32.TryParse(line.Split('|')[1], out loopcounter))
                {
                    loopline = i;
                    if (line.Split('|')[1] == "end")
                    {
                        string linetemp;
                        int j = i + 1;
                        do
                        {
                            linetemp = ops[j];
                            if (linetemp.Contains(".modify")) { loopcounter++; }
                            j++;
                        } while ((!linetemp.StartsWith("end_loop")) && (j < ops.Keys.Count));
                        if ((!linetemp.StartsWith("end_loop")) && (j == ops.Keys.Count))
                        {
                            Log.LogLine(Log.Lvl.Warning, "ERROR! loop without 'end_loop' on found in :", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Warning, "\t" + ini_file, true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Warning, "\tloop statement disabled!!", true, Log.OutputType.All);
                            loopcounter = 0;
                        }
                    }
                }
                if (loopline >= 0)
                {
                    ops[loopline] = ops[loopline].Replace("|end", "|" + loopcounter);
                    loopline=-1;
                }
            }
        }

        #endregion CalcLoopEnd

        #region CleanupIni
        public Dictionary<int, string> CleanupIni(Dictionary<int, string> ops)
        {
            Dictionary<int, string> dirtysiteini = ops;
            ops = new Dictionary<int, string>();
            int i = 0;
            foreach (string line in dirtysiteini.Values)
            {
                if (!line.StartsWith("end_") && !line.StartsWith("scope.range"))
                {
                    ops.Add(i, line);
                    i++;
                }
            }
            return ops;
        }

        #endregion CleanupIni
        #endregion public functions

        #region private functions

        #region ReadCookies

        private System.Net.CookieCollection ReadCookies(string cookieFilePath, string site)
        {
            System.Net.CookieCollection cookiecollection = new System.Net.CookieCollection();
            string line = "";
            bool addCookieToFileStream = false;
            char[] delim = new char[] { '\t', ' ' };

            string tempCookieData = System.IO.File.ReadAllText(cookieFilePath, Encoding.GetEncoding("UTF-8"));
            Log.LogLine(Log.Lvl.Debug, "Reading cookie file: " + cookieFilePath, true, Log.OutputType.All);
            StringReader tempCookieStreamIn = new StringReader(tempCookieData);
            StringWriter tempCookieStreamOut = new StringWriter();
            tempCookieStreamOut.WriteLine("#  Cookies for domains related to " + site);
            tempCookieStreamOut.WriteLine("#  Updated by WG++ " + DateTime.Now.ToShortDateString());
            tempCookieStreamOut.WriteLine();
            while ((line = tempCookieStreamIn.ReadLine()) != null)
            {
                if (!line.StartsWith("#") && line != "")
                { // new cookie
                    Cookie newcookie = new Cookie();

                    string domain;
                    string flag = "";
                    string path;
                    string secure;
                    string expires = "";
                    string name;
                    string value;
                    bool isValidCookie = false;
                    string[] arrmetawords = line.Split(delim);
                    if ((arrmetawords.Length > 7) || (arrmetawords.Length < 6))
                    {
                        Log.LogLine(Log.Lvl.Warning, "Parsing irregular cookie :", true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Warning, line, true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Warning, "Does not contain the standaard 7 values, will ignore this cookie!", true, Log.OutputType.All);
                    }
                    else
                    {
                        domain = arrmetawords[0].Trim();
                        if (domain.Contains(m_siteurl))
                        {
                            isValidCookie = true;
                        }

                        else if (m_cookiedomains != null)
                        {
                            foreach (string item in m_cookiedomains)
                            {
                                if (item == "*")
                                {
                                    isValidCookie = true;
                                    break;
                                }
                                if (domain.Contains(item))
                                {
                                    isValidCookie = true;
                                    break;
                                }
                            }
                        }

                        if (!isValidCookie)
                        {
                            addCookieToFileStream = true;
                        }
                        else
                        {
                            flag = arrmetawords[1].Trim();
                            path = arrmetawords[2].Trim();
                            secure = arrmetawords[3].Trim();
                            if (6 == arrmetawords.Length)
                            {
                                expires = "0";
                                name = arrmetawords[4].Trim();
                                value = arrmetawords[5].Trim();
                            }
                            else
                            {
                                expires = arrmetawords[4].Trim();
                                name = arrmetawords[5].Trim();
                                value = arrmetawords[6].Trim();
                            }

                            newcookie.Domain = domain;
                            newcookie.Path = path;
                            if (secure == "TRUE")
                                newcookie.Secure = true;
                            else
                                if (secure == "FALSE")
                                    newcookie.Secure = false;
                                else
                                {
                                    Log.LogLine(Log.Lvl.Warning, "Irregular value (Secure) " + secure + " in cookie:", true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Warning, line, true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Warning, "Value should be TRUE or FALSE, defaulting to FALSE", true, Log.OutputType.All);
                                    newcookie.Secure = false;
                                }

                            Int64 unix;
                            if (!Int64.TryParse(expires.Split('.')[0], out unix))
                            {
                                Log.LogLine(Log.Lvl.Warning, "Irregular value (Expires) " + expires + " in cookie:", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Warning, line, true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Warning, "Value should be a number, defaulting to " + (DateTime.Now.AddDays(1).Ticks - 621356004000000000) / TimeSpan.TicksPerSecond, true, Log.OutputType.All);
                            }

                            if (unix > 253402300799)          // just the datetime.Max Unix value
                            {
                                unix = 253402300799;
                            }

                            DateTime dt = new DateTime(1970, 1, 1, 00, 00, 00, 00);
                            dt = dt.AddSeconds(unix);

                            DateTime now = DateTime.Now.Add(-m_offset);

                            if (expires != "0" && dt < now)
                            {
                                dt = DateTime.Now.Add(TimeSpan.FromDays(1));
                                Log.LogLine(Log.Lvl.Warning, "Cookie expired for " + m_siteurl, true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "The program will attempt to correct this.", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "In case of remaining problems, refresh the cookiefile " + m_loadcookie, true, Log.OutputType.All);
                                expires = ((dt.Add(TimeSpan.FromDays(6)).Ticks - 621356004000000000) / TimeSpan.TicksPerSecond).ToString();
                                addCookieToFileStream = true;
                            }
                            if (expires != "0")
                            {
                                newcookie.Expires = dt;
                            }
                            newcookie.Name = name;
                            newcookie.Value = value;

                            cookiecollection.Add(newcookie);

                            tempCookieStreamOut.WriteLine(domain + "\t" + flag + "\t" + path + "\t" + secure + "\t" + expires + "\t" + name + "\t" + value);
                        }
                    }
                }
            }
            if (addCookieToFileStream)
            {
                string resultcookievalue = tempCookieStreamOut.ToString();
                System.IO.File.Copy(cookieFilePath, cookieFilePath + ".old", true);
                System.IO.File.WriteAllText(cookieFilePath, resultcookievalue); 
            }
            return cookiecollection;
        }
        #endregion ReadCookies

        private string status(Exception e, string element)
        {
            if (m_status == null)
            {
                m_status = "element " + element + ": " + e.ToString();
            }
            else
            {
                m_status = m_status + "\nelement " + element + ": " + e.ToString();
            }
            return m_status;
        }

        public bool CheckRobots(string url, Config config, ConfigGroupSettings settings)
        {
            string s = "";
            Dictionary<int, string[]> dummychanneldata = new Dictionary<int, string[]>();
            dummychanneldata[0] = null;
            char slash = Path.DirectorySeparatorChar;
            string extShad = slash.ToString();
            string temppath = Program.ConfigIniLogPath + "robots";

            if (!Directory.Exists(temppath))
            {
                Directory.CreateDirectory(temppath);
            }

            string[] split = url.Split(new String[] { "//" }, StringSplitOptions.RemoveEmptyEntries);

            if (split.Length > 2)
            {
                url = "";
                for (int i = 0; i < split.Length; i++)
                {
                    if (i != 0)
                    {
                        url = url + split[i] + "/";
                    }
                    else
                    {
                        url = url + split[i] + "//";
                    }
                }
            }
            url = url.Replace("//", "$$");
            if (!url.EndsWith("/"))
            {
                url = url + "/";
            }
            string urlshort = url.Substring(0, url.IndexOf("/")).Replace("$$", "//");
            string robotpath = temppath + extShad + urlshort.Substring(urlshort.IndexOf("//") + 2) + ".robots";

            bool robotExist = false;
            if (File.Exists(robotpath))
            {
                robotExist = true;
            }
            if (robotExist)
            {
                DateTime datetime = File.GetCreationTime(robotpath);
                if ((DateTime.Now - datetime) > TimeSpan.FromDays(30))
                {
                    File.Delete(robotpath);
                    robotExist = false;
                }
            }

            bool cont = true;
            if (!robotExist)
            {
                Grab grab = new Grab();
                s = grab.FetchHtmlPage(new string[] { urlshort + "/robots.txt" }, "robots", this, dummychanneldata, "", true);

                if ((s == "" || !s.ToLower().Contains("disallow:")) && (!s.ToLower().Contains("error")))
                {
                    s = "# No data!" + "\n" + "# Dummy robots-data created by LorveTro+Plus:" + "\n\nUser-agent: *\nDisallow:";
                }
                else
                {
                    if (s.ToLower().Contains("error"))
                    {
                        string errorMessage = s;
                        s = "# No data!" + "\n" + "# " + errorMessage + "\n" + "# Dummy robots-data created by LorveTro+Plus:" + "\n\nUser-agent: *\nDisallow:";
                    }
                }

                try
                {
                    using (StreamWriter writer = new StreamWriter(robotpath, true, Encoding.GetEncoding ("UTF-8", new EncoderReplacementFallback("(?)"), new DecoderReplacementFallback("(error)"))))
                    {
                            writer.WriteLine(s);
                            writer.Flush();
                            writer.Close();
                    }
                }
                catch (Exception ex)
                {
                    Log.Enable = true;
                    Log.LogLine(Log.Lvl.Debug, "error writing robots file " + robotpath, true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Debug, ex.Message, true, Log.OutputType.All);
                    cont = false;
                }
            }
            
            bool fetch = true;

            if (cont)
            {
                Encoding enc = Encoding.GetEncoding("utf-8");

                string[] lines = File.ReadAllLines(robotpath, enc);
                s = "";
                foreach (string str in lines)
                {
                    if (!str.StartsWith("#") & str != "")
                    {
                        s = s + str + "\n";
                    }
                }
                s = s.ToLower();

                string[] str2 = s.Split(new string[] { "user-agent" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string e in str2)
                {
                    if (!e.StartsWith("#"))
                    {
                        string useragent = e.Split('\n')[0].Replace(":", "").Trim();
                        if (useragent == "*" || useragent == settings.UserAgent || useragent == "lorvetro+plus" || useragent == "lorvetroplus")
                        {
                            string[] dis = e.Split(new string[] { "disallow", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                            for (int j = 1; j < dis.Length; j++)
                            {
                                if (dis[j].TrimStart(new char[] { }).StartsWith(":"))
                                {
                                    string value = dis[j].Split('#')[0].Replace(":", "").Trim();
                                    if (value.EndsWith("*"))
                                    {
                                        value = value.Substring(0, value.Length - 1);
                                    }
                                    string[] d = value.Split('*');
                                    if (d.Length == 1 && value != "")
                                    {
                                        if (value == "/" || url.Replace("$$", "//").Replace(urlshort, "").StartsWith(value))
                                        {
                                            fetch = false;
                                        }
                                    }
                                    else if (d.Length == 2 && value != "")
                                    {
                                        if (url.Replace("$$", "//").Replace(urlshort, "").StartsWith(d[0]) && url.Replace("$$", "//").Replace(urlshort, "").Contains(d[1]))
                                        {
                                            fetch = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return fetch;
        }

        public void SubPage(Scrub scrub)
        {
            int count = 1;
            SubPageNumberFormat = "F0";
            SubPageFormatType = m_pageformat[0].Trim();
            if (!SubPageFormatType.StartsWith("list"))          // original SubPage.format= settings: number, letter
            {
                if (SubPageFormatType.Contains("number"))   // number
                {
                    SubPageFormatType = "number";
                    string numberdefbuild = m_pageformat[0].Replace("number(", "").Replace(")", "");
                    if (m_pageformat[0].Contains("format="))
                    {
                        SubPageNumberFormat = numberdefbuild.Split(new string[] { "format=", " " }, StringSplitOptions.None)[1];
                    }
                }
                else if (SubPageFormatType.Contains("letter")) // letters
                {
                    SubPageFormatType = "letter";
                }
                SubPageLeadString = m_pageformat[1];
                SubPageFormat = m_pageformat[2];
                SubPageStopString = m_pageformat[3];
                SubPageStopString = SubPageStopString.Replace("\\n", "\n");
                SubPageStopString = SubPageStopString.Replace("\\t", "\t");
                SubPageStopString = SubPageStopString.Replace("\\r", "\r");
                SubPageStopString = SubPageStopString.Replace("\\b", ((Char)8).ToString());
                SubPageList = new string[1];
                SubPageList[0] = m_pageformat[2];
            }
            else // SubPage.format=list(<startvalue>,<count>,[,step=<step>][,format=?type])
            {
                SubPageFormatType = "list";
                int step = 0;
                if (m_pageformat[0].Contains("step=") && m_pageformat[0].Contains("count="))
                {
                    string numberdefbuild = m_pageformat[0].Replace("list(", "").Replace(")", "");
                    if (m_pageformat[0].Contains("format="))
                    {
                        SubPageNumberFormat = numberdefbuild.Split(new string[] { "format=", " " }, StringSplitOptions.None)[1];
                    }

                    numberdefbuild = numberdefbuild.Replace("format=" + SubPageNumberFormat, "").Trim();
                    string stepvalue = "0";
                    if (m_pageformat[0].Contains("step="))
                    {
                        stepvalue = numberdefbuild.Split(new string[] { "step=", " " }, StringSplitOptions.None)[1];
                        numberdefbuild = numberdefbuild.Replace("step=" + stepvalue, "").Trim();

                        if (stepvalue.Contains("'"))
                        {
                            if (!SubPageVar)
                            {
                                SubPageVar = EvaluateSubPageVar(stepvalue);
                            }
                            if (SubPageVar && scrub != null)
                            {
                                stepvalue = scrub.Compose(stepvalue, false);
                            }
                        }
                        if (!Int32.TryParse(stepvalue, out step))
                        {
                            step = 0;
                            if (!stepvalue.Contains("'"))
                            {
                                Log.LogLine(Log.Lvl.Debug, "subpage string composer for 'step':", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "WARNING : cannot parse " + stepvalue + " to an integer value", true, Log.OutputType.All);
                            }
                        }
                    }
                    string countvalue = "1";
                    if (m_pageformat[0].Contains("count="))
                    {
                        countvalue = numberdefbuild.Split(new string[] { "count=", " " }, StringSplitOptions.None)[1];
                        if (countvalue.Contains("'"))
                        {
                            if (!SubPageVar)
                            {
                                SubPageVar = EvaluateSubPageVar(countvalue);
                            }
                            if (SubPageVar && scrub != null)
                            {
                                countvalue = scrub.Compose(countvalue, false);
                            }
                        }
                        if (!Int32.TryParse(countvalue, out count))
                        {
                            count = 1;
                            if (!countvalue.Contains("'"))
                            {
                                Log.LogLine(Log.Lvl.Debug, "subpage string composer for 'count':", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "WARNING : cannot parse " + countvalue + " to an integer value", true, Log.OutputType.All);
                            }

                        }
                    }

                    SubPageList = new string[count];
                    string startnr = m_pageformat[1];
                    long startnrint = 0;
                    if (startnr.Contains("'"))
                    {
                        if (!SubPageVar)
                        {
                            SubPageVar = EvaluateSubPageVar(m_pageformat[1]);
                        }
                        if (SubPageVar && scrub != null)
                        {
                            startnr = scrub.Compose(m_pageformat[1], false);
                        }
                    }
                    if (!Int64.TryParse(startnr, out startnrint))
                    {
                        startnrint = 0;
                        if (!startnr.Contains("'"))
                        {
                            Log.LogLine(Log.Lvl.Debug, "subpage string composer for 'startvalue':", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "WARNING : cannot parse " + startnr + " to an integer value", true, Log.OutputType.All);
                        }

                    }
                    for (int i = 0; i < count; i++)
                    {
                        SubPageList[i] = (startnrint + (i * step)).ToString(SubPageNumberFormat);
                    }
                }
                else
                {
                    count = m_pageformat.Length - 1;
                    SubPageList = new string[count];
                    for (int i = 1; i < m_pageformat.Length; i++)
                    {
                        if (m_pageformat[i].Contains("'"))
                        {
                            if (!SubPageVar)
                            {
                                SubPageVar = EvaluateSubPageVar(m_pageformat[i]);
                            }
                            if (scrub != null)
                            {
                                SubPageList[i - 1] = scrub.Compose(m_pageformat[i], false);
                            }
                        }
                        else
                        {
                            SubPageList[i - 1] = m_pageformat[i];
                        }
                    }
                }
            }
        }

        private bool EvaluateSubPageVar(string part)
        {

            foreach (var p in typeof(RW_Elements).GetProperties())
            {
                foreach (var a in p.GetPublicCustomAttributes(false))
                {
                    if (a is TempElement)
                    {
                        if (part.Contains("'index_" + p.Name + "'"))
                        {
                            return true;
                        }
                        break;
                    }

                }
            }

            var tempivepresent = false;
            if (part.Contains("'index_variable_element'"))
            {
                tempivepresent = true;
            }
            if (!tempivepresent)
            {

                foreach (var p in typeof(RW_GlobalElements).GetProperties())
                {
                    if (part.Contains("'global_" + p.Name + "'"))
                    {
                        return true;
                    }
                }
            }
            return tempivepresent;
        }

        public string UrlBuilder(string preloadorindex, ChannelToUpdate chan, int day, int pagenbr, bool subpage, Scrub scrub)
        {
            string ustring = "";
            string datevalue = "";
            if (chan.ScrubStrings.UrlIndex != null)
            {
                if (m_dateformat == null)
                {
                    m_dateformat = new string[] { "daycounter", "0" };
                }
                if (!m_dateformatlistswitch || day == 0)
                {
                    #region populate & transfer Urldate items
                    m_dateformattype = m_dateformat[0].Split('(')[0].Trim();	// producetype					
                    m_datestring = m_dateformat[1];
                    if (m_dateformattype == "datenumber")
                    {
                        m_datenumberoffset = TimeSpan.FromHours(0);
                        m_datenumbertype = m_dateformat[1].ToLower();
                        if (m_dateformat.Length == 3)
                        {
                            if (m_dateformat[2].Contains(":"))
                            {
                                if (!TimeSpan.TryParse(m_dateformat[2], out m_datenumberoffset))
                                {
                                    m_datenumberoffset = TimeSpan.FromHours(0);
                                }
                            }
                            else
                            {
                                double offsethours;
                                if (!double.TryParse(m_dateformat[2], out offsethours))
                                {
                                    offsethours = 0;
                                }
                                m_datenumberoffset = TimeSpan.FromHours(offsethours);
                            }
                        }
                    }

                    m_datecultureinfo = m_cultureinfo;
                    if (m_dateformat.Length == 3 && m_dateformat[0] != "list" && m_dateformat[0] != "datenumber" && !m_dateformat[2].Contains("=last"))
                    {
                        m_datecultureinfo = new CultureInfo(m_dateformat[2]);
                    }
                    #endregion populate & transfer Urldate items
                }

                string pagevalue = "";
                if (subpage && pagenbr == 1)
                {
                    SubPage(scrub);
                }
                bool loop = false;
                switch (SubPageFormatType)
                {
                    case "number":
                        {
                            int j = pagenbr + Int32.Parse(SubPageFormat) - 1;
                            pagevalue = SubPageLeadString + j.ToString(SubPageNumberFormat);
                            loop = false;
                            break;
                        }

                    case "letter":
                        {
                            char c = (SubPageFormat.ToCharArray())[0];
                            for (int i = 1; i < pagenbr; i++)
                            {
                                c++;
                            }
                            pagevalue = SubPageLeadString + c.ToString();
                            loop = false;
                            break;
                        }

                    case "list":
                        {
                            pagevalue = SubPageList[pagenbr - 1];
                            break;
                        }
                }
                SubPageValue = pagevalue;

                DateTime dt = DateTime.UtcNow;
                dt = dt.Add(-chan.ScrubStrings.Offset);
                do
                {
                    switch (DateFormatType)
                    {
                        case "daycounter":
                            {
                                int count = day + Int32.Parse(DateString);
                                datevalue = count.ToString();
                                loop = false;
                                break;
                            }

                        case "datestring":
                            {
                                m_datestring = m_dateformat[1 + m_listoffset].Replace("/", "\\/");
                                if (m_dateformat[0] == "list" && m_datestring.EndsWith("}"))
                                {
                                    m_datestring = m_datestring.Substring(0, m_datestring.LastIndexOf("}"));
                                }

                                dt = dt.AddDays(day);
                                datevalue = dt.ToString(DateString, DateCultureInfo);
                                loop = false;
                                break;
                            }

                        case "datenumber":
                            {
                                DateTime v = dt.Add(DateNumberOffset);
                                v = v.Add(TimeSpan.FromDays(day));
                                long ticks = v.Ticks;
                                long origin = DateTime.UnixEpoch.Ticks;
                                switch (m_datenumbertype)
                                {
                                    case "vba":
                                        {
                                            datevalue = ((dt.Date - new DateTime(1900, 1, 1) + TimeSpan.FromDays(2 + day)).Days).ToString();
                                            break;
                                        }

                                    case "unix":
                                        {
                                            datevalue = ((ticks - origin) / TimeSpan.TicksPerSecond).ToString();
                                            break;
                                        }

                                    case "java":
                                        {
                                            datevalue = ((ticks - origin) / TimeSpan.TicksPerMillisecond).ToString();
                                            break;
                                        }

                                    case "ticks":
                                        {
                                            datevalue = ticks.ToString();
                                            break;
                                        }
                                }
                                loop = false;
                                break;
                            }

                        case "weekdaynumber":
                            {
                                dt = dt.Date;
                                dt = dt.AddDays(day);
                                int weekday = (int)dt.DayOfWeek + Int32.Parse(DateString);
                                if (weekday > 6)
                                {
                                    weekday = weekday - 7;
                                }
                                datevalue = weekday.ToString();
                                loop = false;
                                break;
                            }

                        case "weekdayname":
                            {
                                dt = dt.Date;
                                dt = dt.AddDays(day);
                                int weekday = (int)dt.DayOfWeek;
                                if (weekday == 0) { weekday = 7; }
                                if (weekday == 1 && day > 1 && m_dateformat.Length > 7)
                                {
                                    m_nextweek = true;
                                }
                                if (m_nextweek && m_dateformat.Length > weekday + 7)
                                {
                                    weekday = weekday + 7;

                                }
                                datevalue = m_dateformat[weekday + m_listoffset];
                                if (m_dateformat[0] == "list" && weekday == 7 && datevalue.EndsWith("}"))
                                {
                                    datevalue = datevalue.Substring(0, datevalue.LastIndexOf("}"));
                                }
                                loop = false;
                                break;
                            }

                        case "list":
                            {
                                if (m_dateformat[day + 1].Contains("{"))
                                {
                                    m_dateformattype = m_dateformat[day + 1].Replace("{", "");
                                    m_dateformatlistswitch = true;
                                    m_datestring = m_dateformat[day + 2].Replace("/", "\\/").Replace("}", "");
                                    try
                                    {
                                        m_datecultureinfo = new CultureInfo(m_dateformat[day + 3].Replace("}", ""));
                                    }
                                    catch { }
                                    m_listoffset = day + 1;
                                    loop = true;
                                    break;
                                }
                                else
                                {
                                    datevalue = m_dateformat[day + 1];
                                }
                                break;
                            }
                    }
                } while (loop);

                string[] urlstring = null;
                if (preloadorindex == "index")
                {
                    urlstring = chan.ScrubStrings.UrlIndex;
                }
                if (preloadorindex == "preload")
                {
                    urlstring = chan.ScrubStrings.UrlPreload;
                }

                if (!loop)
                {
                    for (int i = 1; i < urlstring.Length; i++)
                    {
                        if (urlstring[i] != "channel" && urlstring[i] != "urldate" && urlstring[i] != "subpage")
                        {
                            ustring = ustring + urlstring[i];
                        }
                        else if (urlstring[i] == "channel")
                        {
                            ustring = ustring + chan.Channel.SiteId;
                        }
                        else if (urlstring[i] == "urldate")
                        {
                            ustring = ustring + datevalue;
                        }
                        else if (urlstring[i] == "subpage")
                        {
                            ustring = ustring + pagevalue;
                        }
                    }
                }
                chan.UrlDate[day] = datevalue;
            }
            return ustring;
        }

        #endregion private functions
    }
}
