using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using FENRIREL.Common;

/* repairs the input file from corruption
    * adds missing channels to the xmltv file
    * remove the superfluous shows (when using update = incremental, smart, light
    */

namespace BraneRen
{
    internal class XmlSource
    {
        private XmlDocument m_xsource;
        private bool m_pass;
        private Dictionary<string, XmlDocument> m_xchannels;
        private Dictionary<string, XmlDocument> m_xchannelsoriginal;
        private Dictionary<string, Dictionary<int, string>> m_repairs;

        public XmlDocument XSource
        {
            get { return m_xsource; }
        }

        public bool Pass
        {
            get { return m_pass; }
        }

        public Dictionary<string, XmlDocument> XChannels
        {
            get { return m_xchannels; }
        }

        /// <summary>
        /// The channel and its shows as they were in the loaded guide, one tv document per
        /// xmltv_id, so a failed update can put them back in the target. Null when no guide file
        /// was found.
        /// </summary>
        public Dictionary<string, XmlDocument> XChannelsOriginal
        {
            get { return m_xchannelsoriginal; }
        }

        /// <summary>
        /// Repairs are kept per channel, with keys numbered 0, 1, 2 in insertion order, so they can
        /// be read back in sequence by index.
        /// </summary>
        private void addRepair(string channelid, string times)
        {
            int i;
            Dictionary<int, string> temp = new Dictionary<int, string>();

            if (m_repairs.ContainsKey(channelid))
            {
                // add the new time to the key
                i = m_repairs[channelid].Count;
                m_repairs[channelid].Add(i, times);
                return;
            }
            // add a new key
            temp.Add(0, times);
            m_repairs[channelid] = temp;
        }

        /// <summary>
        /// Loads and repairs the existing xmltv file, or starts a new guide when none exists. Pass
        /// is true only when a usable tv document results.
        /// </summary>
        public XmlSource(Config config)
        {
            m_repairs = new Dictionary<string, Dictionary<int, string>>();
            m_pass = false;
            m_xsource = new XmlDocument();
            string filepath;

            // the channels of all groups, in config order
            List<ConfigGroupChannel> configChannels = new List<ConfigGroupChannel>();
            foreach (ConfigGroup group in config.ChannelGroups)
            { configChannels.AddRange(group.Channels); }

            if (File.Exists(config.XmltvFile))
            {
                // read the existing xmltv file input
                Log.LogLine(Log.Lvl.Info, "\nxmltv input file - " + config.XmltvFile + " - found", true, Log.OutputType.LogFile);
                filepath = config.XmltvFile;

                // see if file is corrupt, try to repair
                string[] lines = File.ReadAllLines(config.XmltvFile);
                int i = 0;

                // An empty file skips the repair step and falls through to the load, which then
                // fails and leaves m_pass false.
                if (lines.Length > 0)
                {
                    i = lines.Length;
                    string line = lines[i - 1];
                    // A file whose last line lacks the closing tv tag is treated as cut off during
                    // a write. It is truncated after the last complete programme or channel and
                    // closed again.
                    if (!line.Contains("</tv>"))
                    {
                        // file is corrupt, try to repair
                        Log.LogLine(Log.Lvl.Warning, "\ncorrupt xmltv input file - " + config.XmltvFile, true, Log.OutputType.LogFile);
                        Log.LogLine(Log.Lvl.Warning, "  .. attempt to recover the file .. ", true, Log.OutputType.LogFile);
                        Log.LogLine(Log.Lvl.Warning, "\ncorrupt Xmltv input file - " + config.XmltvFile, true, Log.OutputType.Console);
                        Log.LogLine(Log.Lvl.Warning, "  .. attempt to recover the file .. ", true, Log.OutputType.Console);

                        File.Delete(Path.Combine(config.ConfigFolder, "temp.xml"));

                        StreamWriter sw = new StreamWriter(Path.Combine(config.ConfigFolder, "temp.xml"), true, Encoding.GetEncoding("UTF-8"));
                        // The scan stops at index 1, so the first line is never taken as the cut
                        // point; if no closing tag is found, filepath stays on the original file.
                        for (int j = (i - 1); j > 0; j--)
                        {
                            line = lines[j];
                            // find the last showing or the last channel item
                            if (line.Contains("</programme>") || line.Contains("</channel>"))
                            {
                                // copy the rest of the file
                                i = 0;
                                for (; i <= j; i++)
                                { sw.WriteLine(lines[i]); }
                                sw.WriteLine("</tv>");
                                sw.Flush();
                                sw.Close();

                                filepath = Path.Combine(config.ConfigFolder, "temp.xml");
                                Log.LogLine(Log.Lvl.Info, config.XmltvFile + " successfully recovered!!\n", true, Log.OutputType.LogFile);
                                Log.LogLine(Log.Lvl.Info, config.XmltvFile + " successfully recovered!!\n", true, Log.OutputType.Console);
                                break;
                            }
                        }
                        lines = File.ReadAllLines(filepath);
                    }
                }
                // get rid of a doctype statement if it is present
                int skipat = 0;
                bool ndt = false;
                if (lines.Length > 0)
                {
                    i = 0;
                    // Only lines before the opening tv tag are searched; the last DOCTYPE line
                    // found there is left out of a rewritten temp file so that XmlDocument.Load
                    // does not try to resolve it.
                    do
                    {
                        if (lines[i].Contains("<!DOCTYPE"))
                        {
                            ndt = true;
                            skipat = i;
                        }
                        i++;
                    }
                    while (i < lines.Length - 1 && !lines[i].TrimStart().StartsWith("<tv"));
                    // as soon as we encounter the opening tv tag skip
                }
                if (ndt)
                {
                    // need to write another temp file
                    File.Delete(Path.Combine(config.ConfigFolder, "temp.xml"));
                    StreamWriter sw = new StreamWriter(Path.Combine(config.ConfigFolder, "temp.xml"), true, Encoding.GetEncoding("UTF-8"));
                    i = 0;
                    for (; i < lines.Length; i++)
                    {
                        if (i != skipat)
                        { sw.WriteLine(lines[i]); }
                    }
                    sw.Flush();
                    sw.Close();
                    filepath = Path.Combine(config.ConfigFolder, "temp.xml");
                }

                // load the (repaired) file
                XmlDocument xml = new XmlDocument();
                try
                {
                    xml.Load(filepath);
                }
                catch (Exception e)
                {
                    Log.LogLine(Log.Lvl.Error, "corrupt Xmltv input file - " + config.XmltvFile, true, Log.OutputType.LogFile);
                    Log.LogLine(Log.Lvl.Error, "\n" + e.Message, true, Log.OutputType.LogFile);
                    Log.LogLine(Log.Lvl.Error, "\ncorrupt Xmltv input file - " + config.XmltvFile + "\n", true, Log.OutputType.Console);
                }
                // The temp file from the truncation repair is deleted only when the DOCTYPE step
                // has run too.
                if (ndt) { File.Delete(Path.Combine(config.ConfigFolder, "temp.xml")); }

                XmlNodeList tv = xml.SelectNodes("//tv");

                // catch file not valid
                if (tv.Count != 0)
                {
                    // repair completed
                    m_pass = true;

                    // get the TV element and import it into the target doc
                    XmlNode node = tv[0];
                    XmlNode xnode = m_xsource.ImportNode(node, true);

                    // append it to the target doc
                    m_xsource.AppendChild(xnode);

                    // remove all the channel elements
                    XmlNodeList channelElements = m_xsource.SelectNodes("//channel");
                    // The node list is wrapped in an Isolator before removal, since removing
                    // nodes from a live XmlNodeList while iterating over it would disturb the
                    // enumeration.
                    foreach (XmlNode e in new Isolator(channelElements))
                    {
                        e.ParentNode.RemoveChild(e);
                    }

                    // now add the missing ones in the proper format in the correct order
                    string lastChannel = "";
                    string lastChannelSite = "";
                    foreach (ConfigGroupChannel chan in configChannels)
                    {
                        // only store unique xmltv_id's
                        if (chan.XmltvId != lastChannel)
                        {
                            string strsite = "empty";
                            string strurl = "";

                            //try to get the site and their url for this channel
                            try
                            {
                                strsite = chan.Site;
                                strurl = config.Sites[strsite].SiteUrl;
                            }
                            catch { }

                            lastChannel = chan.XmltvId;
                            try
                            {
                                lastChannelSite = config.Sites[chan.Site].SiteIniCultureInfo.TwoLetterISOLanguageName;
                            }
                            catch { }
                            // get the xmlChannel element that has to be added
                            XmlElement xmlc = m_xsource.CreateElement("channel");
                            xmlc.SetAttribute("id", chan.XmltvId);
                                                                                    
                            //add the element at the end of the channels
                            XmlNodeList xp = m_xsource.SelectNodes("/tv/programme");
                            // Inserting before the first programme keeps channels ahead of
                            // programmes in config order; with no programmes, xp[0] is null and
                            // InsertBefore appends at the end.
                            m_xsource.DocumentElement.InsertBefore(xmlc, xp[0]);

                            // create the subelement
                            XmlElement xmlName = m_xsource.CreateElement("display-name");
                            xmlName.SetAttribute("lang", lastChannelSite);
                            xmlName.InnerText = chan.Name;
                            xmlc.AppendChild(xmlName);
                            // strurl is empty rather than null when the site lookup fails, so a
                            // url element is added in that case too.
                            if (strurl != null)
                            {
                                XmlElement xmlurl = m_xsource.CreateElement("url");
                                xmlurl.InnerText = "http://www." + strurl;
                                xmlc.AppendChild(xmlurl);
                            }
                        }
                    }

                    // get all the channel nodes 
                    XmlNodeList channels = m_xsource.SelectNodes("//channel");
                    Log.LogRaw(Log.Lvl.Info, "processing " + config.XmltvFile + " ", Log.OutputType.Console);

                    // check if there is a change in any sites with their timeoffset
                    // if yes adjust all the timings for that site
                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                    bool offsetChangeFound = false;
                    int SitesChanged = 0;
                    string[] SitesChangeLog = new string[config.Sites.Count];
                    string prevChannel = "";
                    int cIndex = -1;

                    bool isSameAs = configChannels.Exists(cgc => cgc.SameAs != null);
                    bool hasSameAs = false;


                    foreach (ConfigGroupChannel chan in configChannels)
                    {
                        if (isSameAs)
                        {
                            // Rows with a same_as value reuse another channel's data and are
                            // skipped in the offset check.
                            if (chan.SameAs != null)
                            {
                                hasSameAs = true;
                            }
                            else 
                            {
                                hasSameAs = false;
                            }
                        }

                        // cIndex follows the position of this row in configChannels, and is used
                        // to look ahead at the next row's xmltv_id.
                        if (cIndex < configChannels.Count)
                        { cIndex++; }

                        if (!hasSameAs)
                        { 

                            string strsite = "empty";
                            try
                            {
                                strsite = chan.Site;
                            }
                            catch { }

                            // get the timings for each xmltv_id 
                            string prevPrevChannel = prevChannel;
                            prevChannel = chan.XmltvId;

                            // check if the current channel is the same as the previous, this indicates a multi-epg source with 2 epg stet for the same channel
                            bool duplicateChannel = false;
                            string nextChannel = "";
                            if (cIndex < configChannels.Count - 1)
                            {
                                nextChannel = configChannels[cIndex + 1].XmltvId;
                            }

                            // The same xmltv_id in an adjacent row means two sources feed one
                            // channel; their shows are then told apart by the "site)" marker in
                            // the description.
                            if (prevChannel == prevPrevChannel || prevChannel == nextChannel)
                            {
                                duplicateChannel = true;
                            }

                            // get the time offset for this site from the channel that was in the config for this channelid
                            string xname = null;
                            try
                            {
                                xname = config.Sites[strsite].TimeOffsetUtc;
                            }
                            catch { }

                            // get the xmltv section of this channel, first one will do
                            XmlNodeList xn;

                            // to be sure to get a proper xpath in case of an empty or xmltv_id with apostrophes or a duplicate channel
                            if (!duplicateChannel)
                            {
                                // An id containing a double quote is wrapped in single quotes
                                // instead, since XPath 1.0 string literals have no escape; an id
                                // with both kinds of quotes would break the query.
                                if (prevChannel.Contains("\""))
                                {
                                    xn = m_xsource.SelectNodes("/tv/programme[@channel = '" + prevChannel + "']");
                                }
                                else
                                {
                                    xn = m_xsource.SelectNodes("/tv/programme[@channel = \"" + prevChannel + "\"]");
                                }
                            }
                            else
                            {
                                if (prevChannel.Contains("\""))
                                {
                                    xn = m_xsource.SelectNodes("/tv/programme[@channel = '" + prevChannel + "' and contains(desc,'" + strsite + ")')]");
                                }
                                else
                                {
                                    xn = m_xsource.SelectNodes("/tv/programme[@channel = \"" + prevChannel + "\" and contains(desc,\"" + strsite + ")\")]");
                                }
                            }

                            string toffset;
                            if (xn.Count != 0)
                            {
                                try
                                {
                                    // The offset is taken as the part after the first space in the
                                    // start attribute of the first matching show, with a leading
                                    // space kept, so it can be appended straight after the date
                                    // part.
                                    toffset = " " + xn[0].Attributes["start"].Value.Split(' ')[1];
                                }
                                catch { toffset = xname; }
                            }
                            else { toffset = xname; }

                            // check for changes in arrays, only do the rest of the code ,if there is a change
                            if (xname == null && strsite != "empty")
                            {
                                xname = toffset;
                                config.Sites[strsite].TimeOffsetUtc = toffset;
                            }

                            // A differing offset rewrites every start and stop for this channel,
                            // keeping the date part and appending the configured offset, which
                            // always starts with a space.
                            if (toffset != xname)
                            {
                                offsetChangeFound = true;
                                string wchannel = strsite + "," + toffset + "," + xname;
                                // Each site, old and new offset triple is logged once; the log
                                // array starts with one slot per site and grows when a site has
                                // more distinct entries.
                                if (Array.IndexOf(SitesChangeLog, wchannel) == -1)
                                {
                                    if (SitesChanged >= SitesChangeLog.Length)
                                        Array.Resize(ref SitesChangeLog, SitesChanged + 1);
                                    SitesChangeLog[SitesChanged] = wchannel;
                                    SitesChanged++;
                                }
                                // alter the timings for each record
                                foreach (XmlNode xnx in xn)
                                {
                                    string stime = xnx.Attributes["start"].Value;
                                    stime = stime.Split(' ')[0] + xname;
                                    xnx.Attributes["start"].Value = stime;

                                    string etime = xnx.Attributes["stop"].Value;
                                    etime = etime.Split(' ')[0] + xname;
                                    xnx.Attributes["stop"].Value = etime;
                                }
                            }
                        }
                    }

                    // the guide as loaded, before the update mode's trim, for XChannelsOriginal
                    XmlDocument loaded = (XmlDocument)m_xsource.Clone();

                    // remove the superfluous programmes based on the update value
                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                    
                    DateTime dt = DateTime.Now;
                    Dictionary<Config.UpdateType, string> days = new Dictionary<Config.UpdateType, string>();
                    days.Add(Config.UpdateType.None, dt.ToString("yyyyMMdd"));
                    days.Add(Config.UpdateType.Incremental, dt.ToString("yyyyMMdd"));
                    days.Add(Config.UpdateType.Light, dt.AddDays(1).ToString("yyyyMMdd"));
                    days.Add(Config.UpdateType.Smart, dt.AddDays(2).ToString("yyyyMMdd"));
                    days.Add(Config.UpdateType.Force, dt.AddDays(30).ToString("yyyyMMdd"));

                    int obsoletecount = 0;
                    // Each channel uses its own update type, which already holds the update mode
                    // of its group or of the global settings.
                    foreach (ConfigGroupChannel chan in configChannels)
                    {
                        // Shows whose start date (first 8 characters) sorts before the cut-off day
                        // for the update mode are dropped; for example smart keeps shows from the
                        // day after tomorrow onward. The string comparison works because the
                        // format is yyyyMMdd. Shows of the keeppastdays days (of the channel's group)
                        // before today stay.
                        string past = dt.AddDays(-config.ChannelGroups.Find(g => g.Channels.Contains(chan)).Settings.KeepPastDays).ToString("yyyyMMdd");
                        // and the shows before those days are not restored for a failed channel either
                        foreach (XmlElement s in new Isolator(loaded.SelectNodes("/tv/programme[substring(@start,1,8) < " + past + "]")))
                        { if (s.GetAttribute("channel") == chan.XmltvId) s.ParentNode.RemoveChild(s); }
                        XmlNodeList obsoleteshows;
                        if (chan.XmltvId.Contains("\""))
                        {
                            obsoleteshows = m_xsource.SelectNodes("/tv/programme[substring(@start,1,8) < '" + days[chan.UpdateT] + "' and not(substring(@start,1,8) >= '" + past + "' and substring(@start,1,8) < '" + days[Config.UpdateType.None] + "') and @channel = '" + chan.XmltvId + "']");
                        }
                        else
                        {
                            obsoleteshows = m_xsource.SelectNodes("/tv/programme[substring(@start,1,8) < \"" + days[chan.UpdateT] + "\" and not(substring(@start,1,8) >= \"" + past + "\" and substring(@start,1,8) < \"" + days[Config.UpdateType.None] + "\") and @channel = \"" + chan.XmltvId + "\"]");
                        }

                        obsoletecount += obsoleteshows.Count;
                        foreach (XmlNode xnr in new Isolator(obsoleteshows))
                        { xnr.ParentNode.RemoveChild(xnr); }
                    }
                    Log.LogLine(Log.Lvl.Info, Convert.ToString(obsoletecount) + " superfluous shows removed", true, Log.OutputType.LogFile);

                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);

                    // time check for the rest of the source, check if there are overlapping shows, remove them
                    // for every cahnnel
                    foreach (XmlNode xn in channels)
                    {
                        string cid = xn.Attributes["id"].Value;
                        string stempsite = "empty";
                        try
                        {
                            // the site of the first config channel with this xmltv_id
                            stempsite = configChannels.Find(cgc => cgc.XmltvId == cid).Site;
                        }
                        catch { }
                        // A failed lookup leaves "empty", which must exist as a site key or this
                        // line throws.
                        string cname = config.Sites[stempsite].TimeOffsetUtc;

                        // get the xmltv section of this channel  
                        XmlNodeList xnp;
                        if(cid.Contains("\""))
                        {                            
                            xnp = m_xsource.SelectNodes("/tv/programme[@channel = '" + cid +"']");
                        }                        
                        else
                        {
                              xnp = m_xsource.SelectNodes("/tv/programme[@channel = \"" + cid +"\"]");
                        }                        
                        
                      
                        int j = 0;
                        int k = 0;
                        int prevK = -1;
                        long prevStartl = 0; 
                        foreach (XmlNode xnpr in xnp)
                        {
                            // Only the first 12 characters (yyyyMMddHHmm) are compared as numbers;
                            // seconds and the offset suffix are left out, so shows are ordered by
                            // local clock value without regard to their offset.
                            string stime = xnpr.Attributes["start"].Value.Substring(0, 12);
                            string etime = xnpr.Attributes["stop"].Value.Substring(0, 12);
                            string ptime = etime;
                            long startl = Int64.Parse(stime);

                            string scatid = xnpr.Attributes["channel"].Value;

                            j++;

                            // k = number of overlapping items
                            if (k == 0)
                            {
                                // check the next item for an overlapping time
                                if (j < xnp.Count)
                                {
                                    long startn;
                                    do
                                    {
                                        // Scan forward from the next programme while its start
                                        // lies inside the current show's window (start at or after
                                        // this start and before this stop). For example, a show
                                        // from 201001011800 to 201001011900 followed by starts at
                                        // 1830 and 1845 gives k = 2 after the trailing decrement,
                                        // so the current show and both followers count as one
                                        // overlapping block.
                                        startn = Int64.Parse(xnp[j + k].Attributes["start"].Value.Substring(0, 12));
                                        ptime = xnp[j + k].Attributes["start"].Value.Substring(0, 12);
                                        k++;
                                    }
                                    while (startn < Int64.Parse(etime) && startn >= Int64.Parse(stime) && (j + k) < xnp.Count);
                                    // When the loop stopped on a show that does not overlap, k is
                                    // one past the last match, so one step is taken back; k ends
                                    // at zero when the next show does not overlap. When it stopped
                                    // at the end of the list on an overlapping show, that show counts.
                                    if (!(startn < Int64.Parse(etime) && startn >= Int64.Parse(stime)))
                                        k--;
                                }

                                if (k > 0)
                                {
                                    // remove from original input
                                    for (int r = 0; r <= k; r++)
                                    {
                                        // xnp was selected before any removal and keeps its
                                        // original nodes, so j - 1 + r still addresses the current
                                        // show and its k followers even after earlier removals
                                        // from the document.
                                        m_xsource.DocumentElement.RemoveChild(xnp[j - 1 + r]);
                                    }
                                    // Only the first start and the start of the last scanned show
                                    // are recorded; the later channel split writes these two
                                    // values as the repair window's start and stop.
                                    addRepair(scatid, stime + "," + ptime);
                                    Log.LogLine(Log.Lvl.Info, "removed " + (k + 1) + " overlapping shows in " + scatid + " starting after " + Utils.ConvertToTime(stime + cname, true, null).ToString(), true, Log.OutputType.LogFile);
                                }
                            }
                            else
                            {
                                // While k is positive, each iteration steps over one show that was
                                // already removed as part of the overlap block, counting down
                                // until the block is passed.
                                k--;
                            }
                            // check also if any the shows are not in a time increasing order, since it messes the whole list
                            if (prevK != -1)
                            {
                                // a show that went with its overlap block is not removed twice
                                if (startl < prevStartl && xnp[prevK+1].ParentNode != null)
                                {
                                    m_xsource.DocumentElement.RemoveChild(xnp[prevK+1]);
                                    addRepair(scatid, stime + "," + ptime);
                                    Log.LogLine(Log.Lvl.Info, "removed a show that is not in time increasing order in " + scatid + " starting after " + Utils.ConvertToTime(stime + cname, true, null).ToString(), true, Log.OutputType.LogFile);
                                }
                            }
                            
                            prevK++;
                            // The previous start is read again from the original list by index
                            // rather than from startl, so prevStartl always follows list position,
                            // including for shows already removed.
                            string scheck = xnp[prevK].Attributes["start"].Value.Substring(0, 12);
                            prevStartl = Int64.Parse(scheck);
                        }
                    }

                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);

                    // clean descriptions with the added (a) timings for each new site output of the grabber
                    XmlNodeList xnonew = m_xsource.SelectNodes("/tv/programme[contains(desc,'(n)') or contains(desc,'(g)') or contains(desc,'(c)') or contains(desc,'(r)') or contains(desc,'(f)')]");
                    foreach (XmlNode xmlnode in xnonew)
                    {
                        string tText = xmlnode["desc"].InnerText;
                        // The marker is cut off only when it is the last three characters of the
                        // description; a marker elsewhere in the text is left as it is.
                        if (System.Text.RegularExpressions.Regex.IsMatch(tText, @"\([ngcrf]\)$"))
                            tText = tText.Remove(tText.Length - 3).Trim();
                        xmlnode["desc"].InnerText = tText;
                    }

                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                    // generate the separate channels for testing
                    m_xchannels = new Dictionary<string, XmlDocument>();
                    m_xchannelsoriginal = new Dictionary<string, XmlDocument>();
                    foreach (XmlNode xn in channels)
                    {
                        // create a document for each channel
                        string cid = xn.Attributes["id"].InnerText;
                        m_xchannels[cid] = new XmlDocument();

                        // and a tv document with a copy of the channel element and its shows as they
                        // were loaded, before the update mode's trim, as the target gets them
                        m_xchannelsoriginal[cid] = new XmlDocument();
                        XmlElement otv = m_xchannelsoriginal[cid].CreateElement("tv");
                        m_xchannelsoriginal[cid].AppendChild(otv);
                        otv.AppendChild(m_xchannelsoriginal[cid].ImportNode(xn, true));

                        // create a new channel element
                        XmlElement c = m_xchannels[cid].CreateElement("channel");
                        c.SetAttribute("id", cid);
                        // and append the channel to the recording channel document
                        m_xchannels[cid].AppendChild(c);

                        // add all channel shows from the source doc to the channel doc

                        // get the xmltv section of this channel  
                        XmlNodeList xnp;
                        if (cid.Contains("\""))
                        {
                            xnp = m_xsource.SelectNodes("/tv/programme[@channel = '" + cid + "']");
                        }
                        else
                        {
                            xnp = m_xsource.SelectNodes("/tv/programme[@channel = \"" + cid + "\"]");
                        }

                        // all programme elements of select channel
                        foreach (XmlNode s in xnp)
                        {
                            // import all the data
                            XmlNode pnode = m_xchannels[cid].ImportNode(s, true);

                            // append it to the target doc
                            m_xchannels[cid].DocumentElement.AppendChild(pnode);
                        }
                        foreach (XmlElement s in loaded.SelectNodes("/tv/programme"))
                        {
                            if (s.GetAttribute("channel") == cid) otv.AppendChild(m_xchannelsoriginal[cid].ImportNode(s, true));
                        }

                        // add the repair items the the channel xmldoc
                        if (m_repairs.ContainsKey(cid))
                        {
                            // add the element at the end of the channels
                            XmlElement xelement = m_xchannels[cid].CreateElement("repairs");
                            m_xchannels[cid].DocumentElement.AppendChild(xelement);
                            
                            for (int n = 0; n < m_repairs[cid].Count; n++)
                            {
                                // add the element at the end of the channels
                                XmlElement xrepair = m_xchannels[cid].CreateElement("repair");

                                string start = "";
                                string stop = "";
                                
                                start = m_repairs[cid][n].Split(',')[0];
                                stop = m_repairs[cid][n].Split(',')[1];

                                xrepair.SetAttribute("start", start);
                                xrepair.SetAttribute("stop", stop);
                                xelement.AppendChild(xrepair);
                            }
                        }
                        Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                    }

                    // if there seems to be equipment problems or other hefty changes, correct it          
                    if (offsetChangeFound)
                    {
                        foreach (string schannel in SitesChangeLog)
                        {
                            if (schannel != null)
                            {
                                string[] sschannel = schannel.Split(',');
                                Log.LogLine(Log.Lvl.Warning, "time offset change for site " + sschannel[0] + " from:" + sschannel[1] + " to:" + sschannel[2], true, Log.OutputType.LogFile);
                                Log.LogRaw(Log.Lvl.Warning, "\ntime offset change detected for site " + sschannel[0] + " corrected ... ", Log.OutputType.Console);
                            }
                        }
                    }
                }
                else
                {
                    Log.LogLine(Log.Lvl.Error, "\ninput file " + config.XmltvFile + " is not a proper xmltv file ", true, Log.OutputType.LogFile);
                    Log.LogLine(Log.Lvl.Error, "try another file or run again without input file", true, Log.OutputType.LogFile);
                    Log.LogLine(Log.Lvl.Error, "file " + config.XmltvFile + " is not a proper xmltv file ", true, Log.OutputType.Console);
                    Log.LogRaw(Log.Lvl.Error, "job finished, see log file for instructions", Log.OutputType.Console);
                    m_pass = false;
                }
            }
            else
            {
                // start with an empty xmltv file, first run
                Log.LogLine(Log.Lvl.Info, "\ninput file " + config.XmltvFile + " not found   ... created a new one ... ", true, Log.OutputType.LogFile);
                Log.LogLine(Log.Lvl.Info, "file " + config.XmltvFile + " not found, creating a new one .. ", true, Log.OutputType.Console);

                XmlElement xmltv = m_xsource.CreateElement("tv");
                xmltv.SetAttribute("generator-info-name", ProgramInfo.NameVersionAuthor);

                m_xsource.AppendChild(xmltv);

                // initialize a xmldoc per channel
                m_xchannels = new Dictionary<string, XmlDocument>();

                // generate all the channel nodes and save them seperately an combined
                string lastChannel = "";

                // Here every channel's site must exist in config.Sites; unlike the load path, no
                // lookup failure is caught.
                foreach (ConfigGroupChannel chan in configChannels)
                {
                    string lastChannelSite;

                    lastChannelSite = (config.Sites[chan.Site].SiteIniCultureInfo != null) ? config.Sites[chan.Site].SiteIniCultureInfo.TwoLetterISOLanguageName : "en";

                    // get the xmlChannel element that has to be added
                    XmlElement xmlc = m_xsource.CreateElement("channel");

                    // only add channels that are not already added (only add xmltv_id once for multiple sites for 1 channel)
                    string thischannel = chan.XmltvId;
                    if (thischannel != lastChannel)
                    {

                        xmlc.SetAttribute("id", thischannel);
                        lastChannel = thischannel;

                        //add the element at the end of the channels
                        m_xsource.DocumentElement.AppendChild(xmlc);

                        // create the subelement
                        XmlElement xmlName = m_xsource.CreateElement("display-name");
                        xmlName.SetAttribute("lang", lastChannelSite);

                        xmlName.InnerText = chan.Name;
                        xmlc.AppendChild(xmlName);

                        XmlElement xmlurl = m_xsource.CreateElement("url");
                        xmlurl.InnerText = "http://www." + chan.Site;
                        xmlc.AppendChild(xmlurl);

                        // create the channel xmldoc
                        m_xchannels[chan.XmltvId] = new XmlDocument();

                        // create the channel in the new xmldoc
                        XmlElement xchannel = m_xchannels[thischannel].CreateElement("channel");
                        xchannel.SetAttribute("id", thischannel);
                        m_xchannels[thischannel].AppendChild(xchannel);
                    }

                }
                m_pass = true;
            }
        }

        /// <summary>
        /// Replaces the programmes in the stored per-channel document with the target's shows for
        /// channelid. The xpath uses double quotes only, so an id containing one breaks it.
        /// </summary>
        public void updatexchannel(XmlDocument xtarget, string channelid)
        {
            XmlDocument xchannel = m_xchannels[channelid];
            // remove all programme nodes
            XmlNodeList xnp = xchannel.SelectNodes("/channel/programme");
            foreach (XmlNode xn in new Isolator(xnp))
            { xn.ParentNode.RemoveChild(xn); }

            // append the channel info from the target for channelid
            XmlNodeList xnpt = xtarget.SelectNodes("/tv/programme[@channel = \"" + channelid + "\"]");
            foreach (XmlNode xs in xnpt)
            {
                // import all the data
                XmlNode xnode = xchannel.ImportNode(xs, true);

                // append it to the target doc
                xchannel.DocumentElement.AppendChild(xnode);
            }

            m_xchannels[channelid] = xchannel;
        }

        /// <summary>
        /// Same as updatexchannel, but works on the given source's channel documents instead of
        /// this instance's.
        /// </summary>
        public void RefreshXChannel(XmlSource xsource, XmlTarget xtarget, string xmltv_id)
        {
            XmlDocument xchannel = xsource.XChannels[xmltv_id];
            // remove all programme nodes
            XmlNodeList xnp = xchannel.SelectNodes("/channel/programme");
            foreach (XmlNode xn in new Isolator(xnp))
            { xn.ParentNode.RemoveChild(xn); }

            // get a fresh start
            XmlNodeList xnps = xchannel.SelectNodes("/channel/programme");

            // append the channel info from the target for channelid
            XmlNodeList xnpt = xtarget.XTarget.SelectNodes("/tv/programme[@channel = \"" + xmltv_id + "\"]");
            foreach (XmlNode xs in xnpt)
            {
                // import all the data
                XmlNode xnode = xchannel.ImportNode(xs, true);

                // append it to the target doc
                xchannel.DocumentElement.AppendChild(xnode);
            }

            xnps = xchannel.SelectNodes("/channel/programme");

            xsource.XChannels[xmltv_id] = xchannel;
        }

        private void write(XmlDocument xtest)
        {
            File.Delete("testinput.xml");
            XmlTextWriter tw = new XmlTextWriter("testinput.xml", System.Text.Encoding.UTF8);
            tw.Formatting = Formatting.Indented;
            xtest.WriteContentTo(tw);
            tw.Close();
        }
    }
}
