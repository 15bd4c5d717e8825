/*
 * Gathers, for one configured channel, the site settings, login, filters and XML document that an
 * update run works against. The main constructor reads a Config and the channel's group entry
 * once, fixing the SiteIni, optional credentials, local date, period and include/exclude lists,
 * and the read-only properties expose those results. The settable properties (URL lists, pages,
 * day, dates, post data, globals) start unset, and callers fill them in as the update proceeds.
 * Two lighter constructors prepare only Globals and, in one case, a ScrubStrings whose TitleMatch
 * comes from an MdbIni.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using FENRIREL.Common;

namespace BraneRen
{
    class ChannelToUpdate
    {

        #region Contents

        /// <summary>
        /// Site definition looked up by the channel's site name; it also supplies the time Offset
        /// and whether credentials are needed.
        /// </summary>
        private SiteIni m_scrubstrings;

        /// <summary>
        /// Taken from the caller's dictionary by XmltvId; XmlDocument is a reference type, so this
        /// is the same instance the dictionary holds.
        /// </summary>
        private XmlDocument m_xchannel;

        private string m_period;

        private string m_aschannel;

        private string m_offset;

        /// <summary>
        /// Null when the group gives no exclude text or an empty one, otherwise the '|'-separated
        /// parts; m_includes follows the same rule, so readers must check for null rather than for
        /// an empty array.
        /// </summary>
        private string[] m_excludes;

        private string[] m_includes;

        private string m_user;

        private string m_password;

        private string[] m_urlindex;

        private int m_pages;

        private DateTime m_localdate;

        private int m_day;

        private string[] m_urldate;
        private DateTime m_actualurldate;

        private DateTime m_showdate;

        private bool m_allowed;

        private string m_variableelement;

        private RW_GlobalElements m_globals;

        private ConfigGroupChannel m_Chan;

        private string m_urlindexpostdata;
        private string m_urlshowpostdata;
        private string m_urlsubdetailpostdata;

        #endregion Contents


        #region Properties

        public SiteIni ScrubStrings
        {
            get { return m_scrubstrings; }
        }

        public XmlDocument xChannel
        {
            get { return m_xchannel; }
        }

        public string Period
        {
            get { return m_period; }
        }

        public string AsChannel
        {
            get { return m_aschannel; }
        }

        public string Offset
        {
            get { return m_offset; }
        }

        public string[] Excludes
        {
            get { return m_excludes; }
        }

        public string[] Includes
        {
            get { return m_includes; }
        }

        public string User
        {
            get { return m_user; }
        }

        public string Password
        {
            get { return m_password; }
        }

        public string[] UrlIndex
        {
            get { return m_urlindex; }
            set { m_urlindex = value; }
        }

        public int Pages
        {
            get { return m_pages; }
            set { m_pages = value; }
        }

        public DateTime LocalDate
        {
            get { return m_localdate; }
            set { m_localdate = value; }
        }

        public int Day
        {
            get { return m_day; }
            set { m_day = value; }
        }

        public string[] UrlDate
        {
            get { return m_urldate; }
            set { m_urldate = value; }
        }

        public DateTime ActualUrlDate
        {
            get { return m_actualurldate; }
            set { m_actualurldate = value; }
        }

        public DateTime ShowDate
        {
            get { return m_showdate; }
            set { m_showdate = value; }
        }

        public bool Allowed
        {
            get { return m_allowed; }
            set { m_allowed = value; }
        }

        public string VariableElement
        {
            get { return m_variableelement; }
            set { m_variableelement = value; }
        }

        public RW_GlobalElements Globals
        {
            get { return m_globals; }
            set { m_globals = value; }
        }

        public string UrlIndexPostData
        {
            get { return m_urlindexpostdata; }
            set { m_urlindexpostdata = value; }
        }

        public string UrlShowPostData
        {
            get { return m_urlshowpostdata; }
            set { m_urlshowpostdata = value; }
        }

        public string UrlSubdetailPostData
        {
            get { return m_urlsubdetailpostdata; }
            set { m_urlsubdetailpostdata = value; }
        }

        public ConfigGroupChannel Channel
        {
            get { return m_Chan; }
        }
        #endregion Properties


        /// <summary>
        /// Public mutable fields with no property wrapper; the first starts false and the second
        /// null, and nothing in this class changes them.
        /// </summary>
        public bool forwardlookingdstswitched = false;
        public string timeoffsetswitched;

        /// <summary>
        /// Leaves everything but Globals at default values, so ScrubStrings, xChannel and Channel
        /// stay null.
        /// </summary>
        public ChannelToUpdate()
        {
            m_globals = new RW_GlobalElements();
        }

        /// <summary>
        /// Builds a holder used only for title matching: a fresh SiteIni whose TitleMatch is copied
        /// from the MdbIni, with no channel, document or dates.
        /// </summary>
        public ChannelToUpdate(PostProcess.MdbIni mi)
        {
            m_scrubstrings = new SiteIni();
            m_scrubstrings.TitleMatch = mi.StringMatch;
            m_globals = new RW_GlobalElements();
        }


        /// <summary>
        /// Day starts at 0 and Allowed at true before any lookups. The document lookup below uses
        /// the Dictionary indexer, so an XmltvId missing from xChannels throws
        /// KeyNotFoundException.
        /// </summary>
        public ChannelToUpdate(Config config, Dictionary<string, XmlDocument> xChannels, ConfigGroup grp, ConfigGroupChannel grpChan)
        {
            m_Chan = grpChan;
            m_globals = new RW_GlobalElements();
            m_day = 0;
            m_allowed = true;
            string tmp;

            //Set site specific values
            m_scrubstrings = config.Sites[grpChan.Site];

            if (m_scrubstrings.HasCredentials)
            {
                // Any exception while reading the credential pair, such as a missing site entry or
                // an array with fewer than two items, is swallowed: logging is switched on, a
                // warning naming the site and the config file path is written, and user and
                // password both become "??" so the run continues.
                try
                {
                    string[] cred = config.Credentials[grpChan.Site];
                    m_user = cred[0];
                    m_password = cred[1];
                }
                catch
                {
                    Log.Enable = true;
                    Log.LogLine(Log.Lvl.Debug, "\nWARNING :", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Debug, "\tno credentials with site_id - " + grpChan.Site + " - in " + Program.ConfigIniLogPath + "LorveTro++.config.xml", true, Log.OutputType.All);
                    m_user = "??";
                    m_password = "??";
                }
            }
            // The site Offset is subtracted from UTC to get the site's local time. For example,
            // with an Offset of two hours and UtcNow at 10:00, LocalDate is 08:00 and ShowDate is
            // midnight of that same day.
            LocalDate = DateTime.UtcNow.Add(-m_scrubstrings.Offset);
            ShowDate = LocalDate.Date;


            // A null SameAs becomes an empty string, so AsChannel is never null after this
            // constructor.
            if (grpChan.SameAs != null)
            {
                m_aschannel = grpChan.SameAs;
            }
            else
            {
                m_aschannel = "";
            }
            m_offset = grpChan.Offset;
            m_xchannel = xChannels[m_Chan.XmltvId];
            if (grpChan.Period != null)
            {
                // Normalises an end of day written as 24:00 to 00:00, replacing every occurrence;
                // for example "06:00-24:00" becomes "06:00-00:00". A null Period becomes empty.
                m_period = grpChan.Period.Replace("24:00", "00:00");
            }
            else
            {
                m_period = "";
            }
            tmp = "";
            if (grpChan.Exclude != null)
            {
                tmp = grpChan.Exclude;
                if (tmp != "")
                {
                    // For example "news|sport" yields two entries; an empty segment, as in "a||b",
                    // stays in the array as an empty string.
                    m_excludes = tmp.Split('|');
                }
            }
            tmp = "";
            if (grpChan.Include!= null)
            {
                    tmp = grpChan.Include ;
                    if (tmp != "")
                    {
                        m_includes =tmp.Split('|');
                    }

            }

        }
    }
}
