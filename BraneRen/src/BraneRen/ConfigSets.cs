/*
 * Builds the channel-group configuration from parsed XML elements. A ConfigGroup is built for the
 * global settings node (null parent) and for each channel-group node, which receives the parent's
 * ConfigGroupSettings. The constructor copies the parent settings by reflection and checks which
 * child element names are allowed. It then overrides the copied settings with the node's own
 * timespan, update, user-agent, retry and proxy elements and creates a ConfigGroupChannel for each
 * channel element. Finally it resolves each channel's update type, same_as links and
 * combined-channel flags. Any rejected structure throws InvalidConfigException carrying the XML
 * line number, which requires the elements to be PositionXmlElement instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using FENRIREL.Common;
using FENRIREL.Common.Extentions;
using System.Text.RegularExpressions;

namespace BraneRen
{
    /// <summary>
    /// Holds the settings that a group inherits from its parent and may override; each writable
    /// property is copied as a whole by the copy constructor.
    /// </summary>
    class ConfigGroupSettings
    {
        int m_Timespan;
        /// <summary>
        /// Set either from the second token of the timespan text or from its oneshowonly attribute;
        /// when not set it stays at the copied or default DateTime.
        /// </summary>
        DateTime m_TimespanOneShowTime;
        int m_KeepPastDays;
        string m_OneShowOnly;
        Config.UpdateType m_update;
        string m_useragent;
        int m_retry;
        int m_timeout;
        int m_chandelay;
        int m_indexdelay;
        int m_showdelay;
        /// <summary>
        /// Reference to a proxy definition; a child group shares the parent's instance until its
        /// own proxy element replaces it.
        /// </summary>
        ConfigProxy m_proxy;

        public int Timespan { get { return m_Timespan; } set { m_Timespan = value; } }
        public DateTime TimeOneShowOnly { get { return m_TimespanOneShowTime; } set { m_TimespanOneShowTime = value; } }
        public int KeepPastDays { get { return m_KeepPastDays; } set { m_KeepPastDays = value; } }
        public string OneShowOnly { get { return m_OneShowOnly; } set { m_OneShowOnly = value; } }
        public Config.UpdateType UpdateT { get { return m_update; } set { m_update = value; } }
        public string UserAgent { get { return m_useragent; } set { m_useragent = value; } }
        public int Retry { get { return m_retry; } set { m_retry = value; } }
        public int TimeOut { get { return m_timeout; } set { m_timeout = value; } }
        public int ChanDelay { get { return m_chandelay; } set { m_chandelay = value; } }
        public int IndexDelay { get { return m_indexdelay; } set { m_indexdelay = value; } }
        public int ShowDelay { get { return m_showdelay; } set { m_showdelay = value; } }
        public ConfigProxy Proxy { get { return m_proxy; } set { m_proxy = value; } }
        
        public ConfigGroupSettings()
        {
            LoadDefaults();
        }

        /// <summary>
        /// Copies every public property that has a setter from the parent, so a property added with
        /// a setter is inherited automatically and a read-only one is not. Reference values such as
        /// Proxy are copied as references, not cloned. With a null source (the global group) the
        /// defaults are used instead.
        /// </summary>
        public ConfigGroupSettings(ConfigGroupSettings source)
        {
            if (source != null)
            {
                PropertyInfo[] properties = this.GetType().GetProperties();
                foreach (PropertyInfo p in properties)
                {
                    if (!p.CanWrite) continue;
                    p.SetValue(this, p.GetValue(source, null), null);
                }
            }
            else
            {
                LoadDefaults();
            }
        }

        /// <summary>
        /// Fields not set here keep their language defaults: the delay, timespan and keep-days
        /// counts are 0 and the strings are null.
        /// </summary>
        private void LoadDefaults()
        {
            // use hardcoded values as we do not get a config object here
            m_retry = 6;
            m_timeout = 10;
            m_update = Config.UpdateType.NotSpecified;
            m_proxy = new ConfigProxy();
        }
    }

    /// <summary>
    /// One channel element of a group: its text is the channel name and its attributes are the
    /// per-channel options. Only the update type, the site and the combi flags change after
    /// construction, through the owning ConfigGroup.
    /// </summary>
    class ConfigGroupChannel
    {
        string m_Name;
        Config.UpdateType m_Update;
        string m_Site;
        string m_SiteId;
        string m_XmltvId;
        string m_SiteChannel;
        XmlElement m_XmlElm;
        string m_Period;
        string m_Exclude;
        string m_Include;
        /// <summary>
        /// Set by ConfigGroup when several channels share one xmltv_id and this one carries a
        /// period, include or exclude filter.
        /// </summary>
        bool m_IsCombiChannel;
        bool m_IsCombiChannelFirst;
        string m_SameAs;
        string m_Offset;

        public string Name { get { return m_Name; } }
        public Config.UpdateType UpdateT { get { return m_Update; } }
        public string Site { get { return m_Site; } }
        public string SiteId { get { return m_SiteId; } }
        public string XmltvId { get { return m_XmltvId; } }
        /// <summary>
        /// Returns an empty string rather than null when the attribute was absent.
        /// </summary>
        public string SiteChannel { get { return m_SiteChannel != null ? m_SiteChannel : ""; } }
        public string Period { get { return m_Period; } }
        public string Exclude { get { return m_Exclude; } }
        public string Include { get { return m_Include; } }
        public bool IsCombiChannel { get { return m_IsCombiChannel; } set { m_IsCombiChannel = value; } }
        public bool IsCombiChannelFirst { get { return m_IsCombiChannelFirst; } set { m_IsCombiChannelFirst = value; } }
        public string SameAs { get { return m_SameAs; } }
        public string Offset { get { return m_Offset; } }
        public XmlElement XmlElm { get { return m_XmlElm; } }

        /// <summary>
        /// Constructor for the config definition of a LorveTro+Plus xmltv channel definition
        /// </summary>
        /// <param name="elm">XMLtv channel element structure from loaded config file</param>
        public ConfigGroupChannel(XmlElement elm)
        {
            // An element whose content is empty has no name, so it is rejected before any
            // attribute is read.
            if ("" == elm.InnerXml)
                throw new InvalidConfigException(new FENRIREL.Common.LogMessage(FENRIREL.Common.Log.Lvl.Error, "Channel must have a name"))
                        { Line = ((PositionXmlElement)elm).LineNumber };

            m_XmlElm = elm;
            m_Name = elm.InnerText;
            XmlAttributeCollection lstAttr = elm.Attributes;
            // Every attribute must be one of the ten accepted names; the first unknown one aborts
            // the whole config load.
            foreach (XmlAttribute n in lstAttr)
            {
                if (!((n.Name == "update") || (n.Name == "site") || (n.Name == "site_id") || 
                    (n.Name == "xmltv_id") || (n.Name == "site_channel") || (n.Name == "period") || 
                    (n.Name == "exclude") || (n.Name == "include") || (n.Name == "same_as")  || 
                    (n.Name == "offset")))
                {
                    throw new InvalidConfigException(new FENRIREL.Common.LogMessage(FENRIREL.Common.Log.Lvl.Error, "Channel element has invalid argume \"" + n.Name + "\""))
                        { Line = ((PositionXmlElement)elm).LineNumber };
                }
            }
            XmlNode na;
            na = lstAttr.GetNamedItem("update");
            // Without an update attribute the field keeps the enum's default value; an
            // unrecognized attribute value maps to NotSpecified and an empty one to None.
            if (na != null) m_Update = getUpdateType(na.InnerText);
            na = lstAttr.GetNamedItem("site");
            m_Site = "";
            if (na != null) m_Site = na.InnerText;
            // A missing or blank site attribute becomes the literal "empty", so Site is never null
            // or blank after construction.
            if (m_Site == "") m_Site = "empty";
            na = lstAttr.GetNamedItem("site_id");
            if (na != null) m_SiteId = na.InnerText;
            na = lstAttr.GetNamedItem("xmltv_id");
            if (na != null) m_XmltvId = na.InnerText;
            na = lstAttr.GetNamedItem("site_channel");
            if (na != null) m_SiteChannel = na.InnerText;
            na = lstAttr.GetNamedItem("period");
            if (na != null) m_Period = na.InnerText;
            na = lstAttr.GetNamedItem("exclude");
            if (na != null) m_Exclude = na.InnerText;
            na = lstAttr.GetNamedItem("include");
            if (na != null) m_Include = na.InnerText;
            na = lstAttr.GetNamedItem("same_as");
            if (na != null) m_SameAs = na.InnerText;
            na = lstAttr.GetNamedItem("offset");
            if (na != null) m_Offset = na.InnerText;
        }

        /// <summary>
        /// Used by ConfigGroup when resolving group-wide update types and same_as links.
        /// </summary>
        public void setUpdateT(Config.UpdateType value)
        {
            m_Update = value;
        }

        public void setSite(string value)
        {
            m_Site = value;
        }

        /// <summary>
        /// Matching is case-insensitive through ToLower, so "I", "i" and "Incremental" all give
        /// Incremental. "full" and "force" both give Force, an empty string gives None, and
        /// anything else, such as "weekly", gives NotSpecified.
        /// </summary>
        public static Config.UpdateType getUpdateType(string value)
        {
            Config.UpdateType t = Config.UpdateType.NotSpecified;
            switch (value.ToLower())
            {
                case "none":
                case "":
                    t = Config.UpdateType.None;
                    break;
                case "i":
                case "incremental":
                    t = Config.UpdateType.Incremental;
                    break;
                case "l":
                case "light":
                    t = Config.UpdateType.Light;
                    break;
                case "s":
                case "smart":
                    t = Config.UpdateType.Smart;
                    break;
                case "f":
                case "full":
                case "force":
                    t = Config.UpdateType.Force;
                    break;
                default:
                    t = Config.UpdateType.NotSpecified;
                    break;
            }
            return t;
        }
    }

    /// <summary>
    /// A proxy setting. It is valid only when the element text is empty, which means automatic, or
    /// contains both a colon and a dot.
    /// </summary>
    class ConfigProxy
    {
        string m_Proxy;
        string m_User;
        string m_Password;
        bool m_Valid;

        public string Proxy { get { return m_Proxy; } }
        public string User { get { return m_User; } }
        public string Password { get { return m_Password; } }
        public bool Valid { get { return m_Valid; } }

        /// <summary>
        /// The default instance is invalid and has no address, which is what groups without a proxy
        /// element inherit.
        /// </summary>
        public ConfigProxy()
        {
            m_Valid = false;
        }

        public ConfigProxy(XmlElement elm)
        {
            if (elm.InnerXml != null)
            {
                m_Proxy = elm.InnerText;
                m_Valid = true;
                // Examples: empty text gives "automatic" and stays valid; "proxy.lan:8080" is
                // accepted; "localhost:8080" has no dot, so it logs two warnings and leaves Proxy
                // null and Valid false.
                if (m_Proxy == "") 
                    m_Proxy = "automatic";
                else if (m_Proxy != "automatic")
                {
                    if (!m_Proxy.Contains(":") || !m_Proxy.Contains("."))
                    {
                        Log.LogLine(Log.Lvl.Warning, "WARNING : invalid or incomplete proxy specification!", true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Warning, "Proxy " + m_Proxy  + " ignored!", true, Log.OutputType.All);
                        m_Proxy = null;
                        m_Valid = false;
                    }
                }
            }
            // The user and password attributes are read only for an accepted proxy; a rejected one
            // keeps both null.
            if (m_Valid)
            {
                XmlAttribute lstAttr = elm.Attributes["user"];
                if (lstAttr != null) m_User = lstAttr.InnerText;
                lstAttr = elm.Attributes["password"];
                if (lstAttr != null) m_Password = lstAttr.InnerText;
            }
        }
    }

    /// <summary>
    /// One settings tree from the config file, either the global settings or a nested channel
    /// group. It owns a private copy of the inherited settings and its channel list.
    /// </summary>
    class ConfigGroup
    {
        /// <summary>
        /// Shared by all instances, so groups are numbered 0, 1, 2... in the order they are
        /// constructed within the process.
        /// </summary>
        static int m_NumberCounter;
        string m_Name;
        int m_Number; // for identification of trees in config file
        ConfigGroupSettings m_SettingsOwn;
        List<ConfigGroupChannel> m_lstConfigChannelSettings;

        public ConfigGroupSettings Settings { get { return m_SettingsOwn; } }
        public List<ConfigGroupChannel> Channels { get { return m_lstConfigChannelSettings; } }
        public string Name { get { return m_Name; } }
        /// <summary>
        /// Distinguishes groups that have no name attribute.
        /// </summary>
        public int Number { get { return m_Number; } } // for no-name-group identification

        /// <summary>
        /// Constructor for the config definition of a LorveTro+Plus xmltv settings tree
        /// </summary>
        /// <param name="parent">Parent settings group, settings values are overwritten by local values</param>
        /// <param name="rawCfg">XML node of the structure representing this group</param>
        public ConfigGroup(ConfigGroupSettings parent, XmlNode rawCfg)
        {
            // Takes the next number before anything can throw, so a failed construction still
            // consumes a number.
            m_Number = m_NumberCounter++;
            m_SettingsOwn = new ConfigGroupSettings(parent);
            m_lstConfigChannelSettings = new List<ConfigGroupChannel>();
            XmlNodeList nl = rawCfg.SelectNodes("./*");
            if (nl != null)
            foreach (XmlNode n in nl)
            {
                if (n.NodeType == XmlNodeType.Element)
                {
                    // A null parent marks the global settings node, which accepts more child names
                    // than a nested group. Names accepted here but not handled in parseRawCfg,
                    // such as filename or logging, are passed over by this class.
                    if (parent == null)
                    {
                        // we are a global setting
                        if (!(("filename" == n.Name) || ("mode" == n.Name) || ("postprocess" == n.Name) || ("logging" == n.Name) || ("skip" == n.Name) || ("channels" == n.Name) || ("retry" == n.Name) || ("proxy" == n.Name) || ("user-agent" == n.Name) || ("timespan" == n.Name) || ("update" == n.Name) || ("channel" == n.Name) || ("credentials" == n.Name)))
                        {
                            InvalidConfigException e = new InvalidConfigException(new FENRIREL.Common.LogMessage(FENRIREL.Common.Log.Lvl.Error, "Settings element contains invalid sub-element \"" + n.Name + "\""));
                            e.Line = ((PositionXmlElement)n).LineNumber;
                            throw e;
                        }
                    }
                    else
                    {
                        // we are a chanel group setting
                        if (!(("retry" == n.Name) || ("proxy" == n.Name) || ("user-agent" == n.Name) || ("timespan" == n.Name) || ("update" == n.Name) || ("channel" == n.Name)))
                        {
                            InvalidConfigException e = new InvalidConfigException(new FENRIREL.Common.LogMessage(FENRIREL.Common.Log.Lvl.Error, "A channel group has an invalid sub-element \"" + n.Name + "\""));
                            e.Line = ((PositionXmlElement)n).LineNumber;
                            throw e;
                        }
                    }
                }
            }
            // Parsing runs after the name check so that an unknown element fails before any
            // settings are overridden.
            parseRawCfg(rawCfg);
            // jump in all channels of this group if field UpdateType is still NotSpecified
            if (m_SettingsOwn.UpdateT != Config.UpdateType.NotSpecified)
            {
                // if a specific update type is selected for the whole group, overrule all special settings
                // of channels with None to the overall update type
                foreach (ConfigGroupChannel n in m_lstConfigChannelSettings)
                {
                    // A group-level update type replaces every channel's own type except an
                    // explicit None. For example, group "full" turns a channel marked "i" into
                    // Force but leaves a channel marked "none" disabled.
                    if (n.UpdateT != Config.UpdateType.None)
                    {
                        n.setUpdateT(m_SettingsOwn.UpdateT);
                    }
                }
            }
            else
            {
                // With no group-level type, only channels that stayed NotSpecified are switched
                // off; channels with their own type keep it.
                foreach (ConfigGroupChannel n in m_lstConfigChannelSettings)
                {
                    if (n.UpdateT == Config.UpdateType.NotSpecified)
                    {
                        n.setUpdateT(Config.UpdateType.None);
                    }
                }
            }
            // update those channels with same_as tag to the parameters of the original channel
            foreach (ConfigGroupChannel n in m_lstConfigChannelSettings)
            {
                // Runs after the update resolution, so a same_as channel copies the original's
                // already resolved update type and its site. The search only covers this group and
                // only matches originals that are not themselves same_as channels.
                if (n.SameAs != null)
                {
                    bool bFound = false;
                    foreach (ConfigGroupChannel m in m_lstConfigChannelSettings)
                    {
                        if ((m.XmltvId == n.SameAs) && (m.SameAs == null))
                        {
                            n.setSite(m.Site);
                            n.setUpdateT(m.UpdateT);
                            bFound = true;
                            break;
                        }
                    }
                    // An unresolved same_as channel is disabled with None instead of failing the
                    // load.
                    if (!bFound)
                    {
                        Log.LogLine(Log.Lvl.Error, string.Format("The xmltv_id={0} for this same_as channel xmltv_id={1} could not be found!", n.SameAs, n.XmltvId), true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Error, string.Format("Skipping this channel"), true, Log.OutputType.All);
                        n.setUpdateT(Config.UpdateType.None);
                    }

                }
            }
            // check for channels with the same xmltv_id, if so determine where period filter should be applied when reconstructing all data (first occurrence of this xmltv_id)
            var y = m_lstConfigChannelSettings.GroupBy(i => i.XmltvId).Where(g => g.Count() > 1);
            // Each g here holds channels with one shared xmltv_id, in list order. Channels without
            // a period, include or exclude filter keep their flags unchanged. For three channels
            // with id "A" where only the second and third carry filters, the second becomes the
            // combi first and the third a combi follower.
            foreach (var x in y)
            {
                string xmltv_id_act = "";
                foreach (ConfigGroupChannel n in x)
                {
                    if (((n.Period != null && n.Period != "") || (n.Include != null && n.Include != "") || (n.Exclude != null && n.Exclude != "")))
                    {
                        n.IsCombiChannel = true;
                        n.IsCombiChannelFirst = false;
                        // Inside one grouping every channel has the same id, so this is true only
                        // for the first filtered channel and false after xmltv_id_act is set.
                        if (xmltv_id_act != n.XmltvId)
                        {
                            n.IsCombiChannelFirst = true;
                            xmltv_id_act = n.XmltvId;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the first channels from a channel group ba an xmltv-id
        /// </summary>
        /// <param name="xmltv_id">xmltv-id to be searched in the group</param>
        /// <returns>instance of the fond channel in the group, or null if invalid xmltv-id</returns>
        public ConfigGroupChannel getFirstChannelFromXmltvId(string xmltv_id)
        {
            ConfigGroupChannel cgch = null;
            if (m_lstConfigChannelSettings.Count() > 0)
            {
                foreach (ConfigGroupChannel cgc in m_lstConfigChannelSettings)
                {
                    if (cgc.XmltvId == xmltv_id)
                    {
                        cgch = cgc;
                        break;
                    }
                }
            }
            return cgch;
        }

        /// <summary>
        /// Get the channel on given position from a channel group
        /// </summary>
        /// <param name="position">position of channel in X-path from channel group</param>
        /// <returns>instance of the channel at given position in the group, or null if invalid position</returns>
        public ConfigGroupChannel getChannel(int position)
        {
            ConfigGroupChannel cgc = null;
            int pos = -1;
            foreach(ConfigGroupChannel chan in m_lstConfigChannelSettings)
            {
                pos++;
                if (position == pos)
                {
                    cgc = chan;
                    break;
                }
            }
            return cgc;
        }

        /// <summary>
        /// Reads the group's own settings into m_SettingsOwn, overriding values copied from the
        /// parent, then appends channels in document order. Each single-valued element may appear
        /// once; a second occurrence throws with the line of that second element.
        /// </summary>
        private void parseRawCfg(XmlNode rawCfg)
        {
            /* parse for group name, only one is allowed */
            XmlNodeList nl = rawCfg.SelectNodes("@name");
            // The name attribute is optional; an unnamed group leaves Name null and is told apart
            // by Number.
            if (nl != null && nl.Count > 0)
            {
                if (nl.Count > 1)
                    throw new InvalidConfigException(new FENRIREL.Common.LogMessage(FENRIREL.Common.Log.Lvl.Error, "Channel group contains more than 1 name attribute. Only 1 is supported."))
                        { Line = ((PositionXmlElement)(object)nl[1]).LineNumber };
                m_Name = nl[0].InnerText;
            }
            /* parse for timespan info, only one is allowed */
            nl = rawCfg.SelectNodes("./timespan");
            if (nl != null && nl.Count > 0)
            {
                if (nl.Count > 1)
                    throw new InvalidConfigException(new FENRIREL.Common.LogMessage(FENRIREL.Common.Log.Lvl.Error, "Channel group contains more than 1 <timespan> element. Only 1 is supported."))
                        { Line = ((PositionXmlElement)nl[1]).LineNumber };
                // The single-valued elements are parsed in a fixed order: timespan, update,
                // user-agent, retry, then proxy; channels are parsed last.
                parse_elm_timespan((XmlElement)nl[0]);
            }
            /* parse for update info, only one is allowed */
            nl = rawCfg.SelectNodes("./update");
            if (nl != null && nl.Count > 0)
            {
                if (nl.Count > 1)
                    throw new InvalidConfigException(new FENRIREL.Common.LogMessage(FENRIREL.Common.Log.Lvl.Error, "Channel group contains more than 1 <update> element. Only 1 is supported."))
                        { Line = ((PositionXmlElement)nl[1]).LineNumber };
                parse_elm_update((XmlElement)nl[0]);
            }
            /* parse for user agent info, only one is allowed */
            nl = rawCfg.SelectNodes("./user-agent");
            if (nl != null && nl.Count > 0)
            {
                if (nl.Count > 1)
                    throw new InvalidConfigException(new FENRIREL.Common.LogMessage(FENRIREL.Common.Log.Lvl.Error, "Channel group contains more than 1 <user-agent> element. Only 1 is supported."))
                        { Line = ((PositionXmlElement)nl[1]).LineNumber };
                parse_elm_useragent((XmlElement)nl[0]);
            }
            /* parse for retry info, only one is allowed */
            nl = rawCfg.SelectNodes("./retry");
            if (nl != null && nl.Count > 0)
            {
                if (nl.Count > 1)
                    throw new InvalidConfigException(new FENRIREL.Common.LogMessage(FENRIREL.Common.Log.Lvl.Error, "Channel group contains more than 1 <retry> element. Only 1 is supported.")) 
                        { Line = ((PositionXmlElement)nl[1]).LineNumber };
                parse_elm_retry((XmlElement)nl[0]);
            }
            /* parse for proxy info, only one is allowed */
            nl = rawCfg.SelectNodes("./proxy");
            if (nl != null && nl.Count > 0)
            {
                if (nl.Count > 1)
                    throw new InvalidConfigException(new FENRIREL.Common.LogMessage(FENRIREL.Common.Log.Lvl.Error, "Channel group contains more than 1 <proxy> element. Only 1 is supported.")) 
                        { Line = ((PositionXmlElement)nl[1]).LineNumber };
                parse_elm_proxy((XmlElement)nl[0]);
            }
            /* parse for channel info */
            nl = rawCfg.SelectNodes("./channel");
            // Channel elements are added in document order, which is the order getChannel and the
            // combi-first rule depend on.
            if (nl != null && nl.Count > 0)
            {
                foreach (XmlNode chan in nl)
                {
                    parse_elm_channel((XmlElement)chan);
                }
            }
        }

        /// <summary>
        /// The text holds a day count and optionally a oneshowonly time, separated by a comma or a
        /// space.
        /// </summary>
        private void parse_elm_timespan(XmlElement elm)
        {
            if (elm == null) return;

            int iVal;
            DateTime dt;
            char[] delimiterChars = { ',', ' ' };
            // Empty tokens are kept, so "3, 12:00" splits into "3", "" and "12:00"; with three
            // tokens the time is not read from the text.
            string[] attrVals = elm.InnerText.Trim().Split(delimiterChars);

            // Examples: "3" gives 3, "-2" is clamped to 0, "40" is clamped to 31, and "abc" logs a
            // warning and gives 0.
            if (Int32.TryParse(attrVals[0], out iVal))
            {
                m_SettingsOwn.Timespan = iVal;
            }
            else
            {
                Log.LogLine(Log.Lvl.Warning, "WARNING : irregular timespan, value - " + attrVals[0] + " - replaced by - 0 - !", true, Log.OutputType.All);
                m_SettingsOwn.Timespan = 0;
            }

            if (m_SettingsOwn.Timespan < 0) m_SettingsOwn.Timespan = 0;
            if (m_SettingsOwn.Timespan > 31) m_SettingsOwn.Timespan = 31;

            // Only exactly two tokens, such as "3,12:00" or "3 12:00", set TimeOneShowOnly from
            // the text.
            if (attrVals.Length == 2)
            {
                if (DateTime.TryParse(attrVals[1], out dt))
                {
                    m_SettingsOwn.TimeOneShowOnly = dt;
                }
                else
                {
                    Log.LogLine(Log.Lvl.Warning, "WARNING : irregular oneshowonly in timespan, value - " + attrVals[1] + " - ignored!", true, Log.OutputType.All);
                }
            }
            // Without any attributes KeepPastDays is reset to 0 instead of being inherited; with
            // attributes but no keeppastdays, the parent's value remains.
            if (elm.HasAttributes)
            {
                XmlAttribute lstAttr = elm.Attributes["keeppastdays"];
                if (lstAttr != null)
                {
                    string value = lstAttr.InnerXml;
                    if (value != "")
                    {
                        if (Int32.TryParse(value, out iVal))
                        {
                            m_SettingsOwn.KeepPastDays = iVal;
                        }
                        else
                        {
                            Log.LogLine(Log.Lvl.Warning, "WARNING : irregular keeppastdays, value - " + value + " - replaced by - 0 - !", true, Log.OutputType.All);
                            m_SettingsOwn.KeepPastDays = 0;
                        }
                        // Only an upper cap of 31 is applied to keeppastdays.
                        if (m_SettingsOwn.KeepPastDays > 31) m_SettingsOwn.KeepPastDays = 31;
                    }
                    else if (value == "")
                    {
                        m_SettingsOwn.KeepPastDays = 0;
                    }
                }
                // The oneshowonly attribute is handled after the text token, so when both are
                // given the attribute wins.
                lstAttr = elm.Attributes["oneshowonly"];
                if (lstAttr != null)
                {
                    string value = lstAttr.InnerXml;
                    if (value != "")
                    {
                        if (DateTime.TryParse(value, out dt))
                        {
                            m_SettingsOwn.TimeOneShowOnly = dt;
                        }
                        else
                        {
                            Log.LogLine(Log.Lvl.Warning, "WARNING : irregular oneshowonly in timespan, value - " + value + " - ignored!", true, Log.OutputType.All);
                        }
                    }
                }
            }
            else
            {
                m_SettingsOwn.KeepPastDays = 0;
            }
        }

        /// <summary>
        /// An empty element or an unrecognized value leaves the inherited update type untouched;
        /// the empty check means an empty element never yields None here.
        /// </summary>
        private void parse_elm_update(XmlElement elm)
        {
            if ((elm != null) && ("" != elm.InnerXml))
            {
                Config.UpdateType weekupd = ConfigGroupChannel.getUpdateType(elm.InnerText);
                if (weekupd != Config.UpdateType.NotSpecified)
                {
                    m_SettingsOwn.UpdateT = weekupd;
                }
            }
        }

        private void parse_elm_channel(XmlElement elm)
        {
            if (elm == null) return;

            m_lstConfigChannelSettings.Add(new ConfigGroupChannel(elm));
        }

        /// <summary>
        /// Any value other than "random" is stored verbatim, including an empty string.
        /// </summary>
        private void parse_elm_useragent(XmlElement elm)
        {
            if (elm == null) return;
            string ua = elm.InnerText;
            if (ua == "random")
            {
                // The generated word has CR and LF characters stripped so it can be sent as a
                // single header value.
                ua = Utils.RandomWord(12, 24).Trim();
                ua = Regex.Replace(ua, @"[\r\n]*", "", RegexOptions.Multiline); // replace any CRLF to allow prober working
            }
            m_SettingsOwn.UserAgent = ua;
        }

        /// <summary>
        /// Each number is parsed independently and an unparsable one silently keeps the inherited
        /// value. For example, a retry element with text "x" and time-out "5" keeps the parent's
        /// Retry and sets TimeOut to 5.
        /// </summary>
        private void parse_elm_retry(XmlElement elm)
        {
            if (elm == null) return;
            int iVal;
            if (Int32.TryParse(elm.InnerText, out iVal))
            {
                m_SettingsOwn.Retry = iVal;
            }
            XmlAttribute xatt = elm.Attributes["time-out"];
            if (xatt != null)
            {
                if (Int32.TryParse(xatt.InnerText, out iVal))
                {
                    m_SettingsOwn.TimeOut = iVal;
                }
            }
            xatt = elm.Attributes["channel-delay"];
            if (xatt != null)
            {
                if (Int32.TryParse(xatt.InnerText, out iVal))
                {
                    m_SettingsOwn.ChanDelay = iVal;
                }
            }
            xatt = elm.Attributes["index-delay"];
            if (xatt != null)
            {
                if (Int32.TryParse(xatt.InnerText, out iVal))
                {
                    m_SettingsOwn.IndexDelay = iVal;
                }
            }
            xatt = elm.Attributes["show-delay"];
            if (xatt != null)
            {
                if (Int32.TryParse(xatt.InnerText, out iVal))
                {
                    m_SettingsOwn.ShowDelay = iVal;
                }
            }
        }
        /// <summary>
        /// Always replaces the inherited proxy, so a rejected proxy specification in a group leaves
        /// that group with an invalid proxy rather than the parent's.
        /// </summary>
        private void parse_elm_proxy(XmlElement elm)
        {
            m_SettingsOwn.Proxy = new ConfigProxy(elm);
        }
    }
}
