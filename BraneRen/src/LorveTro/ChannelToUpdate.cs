/*
 * Builds the working state for one channel from one row of config.Channels. It resolves the row's
 * site to its SiteIni in config.Sites and to a user/password pair in config.Credentials, and takes
 * the channel's XmlDocument from the passed dictionary, keyed by xmltv_id. The row's update value
 * yields to the global Config.Update unless the row says "none". Combi channels are found by
 * comparing xmltv_id with the rows directly above and below, so the row order of the table
 * matters. The settable properties (UrlIndex, Pages, Day, the dates, Allowed, VariableElement) are
 * left for other code to set during grabbing; the constructor only seeds Day, Allowed, LocalDate
 * and ShowDate.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;

namespace LorveTro // for every channel-element in the config.xml program data is built and stored, using this class
{
    internal class ChannelToUpdate
    {

        /// <summary>
        /// Comes from config.Sites keyed by the row's site, or, in the MdbIni constructor, is a new
        /// SiteIni with only TitleMatch set.
        /// </summary>
        private SiteIni m_scrubstrings;
        private XmlDocument m_xchannel; 
        private string m_updatemode;
        /// <summary>
        /// m_aschannel and m_offset are set together: if either the same_as or the offset column
        /// cannot be read, both become "".
        /// </summary>
        private string m_xmltv_id, m_period, m_aschannel, m_offset;
        /// <summary>
        /// Stays null when the exclude column is missing or empty; otherwise holds the
        /// '|'-separated parts.
        /// </summary>
        private string[] m_excludes;
        private string[] m_includes;
        /// <summary>
        /// m_needsrefupdate is set only when the row directly above has the same xmltv_id;
        /// m_combichannel is set when either neighbour does.
        /// </summary>
        private bool m_combichannel, m_needsrefupdate;
        private string m_site, m_site_id, m_sitechannel, m_displayname;
        private string m_user, m_password;
        private string[] m_urlindex;
        private int m_pages, m_day;
        private DateTime m_localdate;
        private string[] m_urldate;
        private DateTime m_actualurldate, m_showdate;
        private bool m_allowed;
        private string m_variableelement;

        public SiteIni ScrubStrings {get {return m_scrubstrings;}}
        public XmlDocument xChannel {get {return m_xchannel; }}
        public string UpdateMode { get { return m_updatemode; } }
        public string Xmltv_Id { get { return m_xmltv_id; } }
        public string Period {get { return m_period; }}
        public string AsChannel {get { return m_aschannel; }} 
        public string Offset {get { return m_offset; }}
        public string[] Excludes {get { return m_excludes; }}
        public string[] Includes {get { return m_includes; }}
        public bool CombiChannel { get { return m_combichannel; } }
        public bool NeedsRefUpdate {get { return m_needsrefupdate; }}
        public string Site { get { return m_site; } }
        public string Site_Id { get { return m_site_id; } }
        public string SiteChannel { get { return m_sitechannel; } }
        public string DisplayName { get { return m_displayname;}} 
        public string User { get { return m_user; } }
        public string Password { get { return m_password; } }
        public string[] UrlIndex {get { return m_urlindex; } set {m_urlindex = value;}}
        public int Pages {get { return m_pages; } set {m_pages = value;}}
        public DateTime LocalDate { get { return m_localdate; } set {m_localdate = value;}}
        public int Day {get { return m_day; } set {m_day = value;}}
        public string[] UrlDate { get { return m_urldate; } set {m_urldate = value;}} // needed for the UrlDate elements in the .ini file
        public DateTime ActualUrlDate { get { return m_actualurldate; } set {m_actualurldate = value;}}
        public DateTime ShowDate { get { return m_showdate; } set {m_showdate = value;}}
        public bool Allowed {get { return m_allowed; } set {m_allowed = value;}}
        public string VariableElement {get { return m_variableelement; } set {m_variableelement = value;}}
        /// <summary>
        /// Public fields with no constructor logic: false and null until other code sets them.
        /// </summary>
        public bool forwardlookingdstswitched = false;
        public string timeoffsetswitched;

        // please do not remove - the class needs a default constructor
        public ChannelToUpdate()
        {
        }

        /// <summary>
        /// Only ScrubStrings is filled here; every other field keeps its default value.
        /// </summary>
        public ChannelToUpdate(PostProcess.MdbIni mi) {
            m_scrubstrings = new SiteIni();
            m_scrubstrings.TitleMatch = mi.StringMatch;
        }

        // the channel to work on
        public ChannelToUpdate(Config config, Dictionary<string, XmlDocument> xChannels, int rownbr)
        {
            m_day = 0;
            m_allowed = true;
            // When both same_as and offset are read, site_id is not read at all, so m_site_id
            // stays null rather than "".
            bool needsOffset = false;

            // site
            DataRow drc = config.Channels.Rows[rownbr];
            // Unlike the columns below, site is not guarded: a missing column or DBNull value
            // throws out of the constructor.
            m_site = (string)drc["site"];
            try
            {
                // read the site channel
                m_sitechannel = (string)drc["site_channel"];
            }
            catch
            {
                m_sitechannel = "";
            }
            // Throws KeyNotFoundException if Config did not register an ini under this exact site
            // name.
            m_scrubstrings = config.Sites[m_site];
            string[] credential;
            // username and password if any
            if (m_scrubstrings.HasCredentials)
            {
                try
                {
                    
                    // A site without an entry in the credentials dictionary throws here and falls
                    // through to the "??" placeholders below.
                    credential = config.Credentials[m_site];
                    m_user = credential[0];
                    m_password = credential[1];
                }
                catch
                {
                    Utils wu = new Utils(config, true);
                    wu.Log("\nWARNING :");
                    wu.Log("\tno credentials with site_id - " + m_site + " - in " +
                                      Program.ConfigIniLogPath +  "LorveTro++.xml");
                    m_user = "??";
                    m_password = "??";
                }
            }

            // localdate
            LocalDate = DateTime.UtcNow.Add(-m_scrubstrings.Offset);
            // LocalDate is UtcNow minus the site's Offset; e.g. UtcNow 23:30 with Offset -2h gives
            // 01:30 the next day, so ShowDate is that next day at midnight.
            ShowDate = LocalDate.Date;

            // channelid 
            m_xmltv_id = (string)drc["xmltv_id"];

            // channeltext
            m_displayname = (string)drc["channel_Text"];

            // same_as
            try
            {
                // Columns missing from the DataTable throw, as does a DBNull value, which Config
                // sets for an unmatched same_as; both land in the catch.
                m_aschannel = (string)drc["same_as"];
                // offset
                m_offset = (string)drc["offset"];
                needsOffset = true;
            }
            catch
            {
                m_aschannel = "";
                m_offset = "";
            }

            // site_id
            if (!needsOffset)
            {
                try
                {
                    // take from the config.xml file
                    m_site_id = (string)drc["site_id"];
                }
                catch
                {
                    m_site_id = "";
                }
            }
            // get the xmlDocument of the channel
            m_xchannel = xChannels[m_xmltv_id];

            // update
            if (config.Update != "" && (string)drc["update"] != "none")
            {
                // replace by the common update setting
                m_updatemode = config.Update;
            }
            else
            {
                // A row set to "none" is never overridden, even when a global update mode is
                // configured.
                m_updatemode = (string)drc["update"];
            }

            // combi channels obtain differed source data
            string upper = "";
            // Rows A, B, B, C: the first B sees B below and becomes combi; the second B sees B
            // above, so it is combi and also needs the reference update.
            if (rownbr > 0) { upper = (string)config.Channels.Rows[rownbr - 1]["xmltv_id"]; }
            string lower = "";
            if (rownbr < config.Channels.Rows.Count - 1) { lower = (string)config.Channels.Rows[rownbr + 1]["xmltv_id"]; }
            m_combichannel = false;
            if (upper == m_xmltv_id) { m_combichannel = true; m_needsrefupdate = true; }
            if (m_xmltv_id == lower) { m_combichannel = true; }

            //period
            try { m_period = (string)drc["period"]; }
            catch { m_period = ""; }
            // Every "24:00" is replaced, e.g. "06:00-24:00" becomes "06:00-00:00".
            m_period = m_period.Replace("24:00", "00:00"); // scheduler may change to 24 for next day - not good to read!

            // exclude 
            string query = "";
            try { query = (string)drc["exclude"]; }
            catch { }
            // E.g. "news|sport" gives two entries; a value without '|' gives a single entry.
            if (query != "") { m_excludes = query.Split(new char[] { '|' }); }

            // include
            query = "";
            try { query = (string)drc["include"]; }
            catch { }
            if (query != "") { m_includes = query.Split(new char[] { '|' }); }

            // combichannels obtain sitechannel ending with a slash like 'item[1]/'
            if (m_combichannel)
            {
                // Re-read from the row rather than appended to m_sitechannel, e.g. "item[1]"
                // becomes "item[1]/"; a missing column gives "".
                try { m_sitechannel = (string)drc["site_channel"] + @"/"; } catch { m_sitechannel = ""; }
            }
        }
    }
}
