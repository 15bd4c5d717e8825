/*
 * Loads an XMLTV guide file, aligns it with the configured channel list, and splits it into one
 * XmlDocument per channel. The constructor does all the work in order. It drops a DOCTYPE line
 * before parsing, copies the first tv element into m_xsource and rebuilds the channel elements
 * from config.Channels. It then rewrites zone offsets, drops programmes before the update cutoff,
 * and removes overlapping or out-of-order programmes, recording each removal through addRepair in
 * m_repairs. Finally it trims trailing markers from descriptions and fills m_xchannels, or builds
 * an empty tv document with channel entries when the file is missing. RefreshXChannel and
 * updatexchannel later replace the programme children of one cached channel document with those of
 * a target document, and Isolator_L snapshots node lists so nodes can be detached while looping.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

namespace LorveTro
{
    /// <summary>
    /// Holds the working guide, the per-channel documents and the repair records, all filled by the
    /// constructor, so a caller reads results right after construction, subject to Pass.
    /// </summary>
    internal class XmlSource_L
    {
        /// <summary>
        /// Set true only after a tv element was found or a new document was built; when parsing
        /// yields no tv element it stays false and m_xchannels is left null.
        /// </summary>
        private bool m_pass = false;
        /// <summary>
        /// Per channel id, the repairs in the order they were added, with inner keys 0, 1, 2 and so
        /// on so they can be read back by index; each value is "start,stop" with 12-digit
        /// yyyyMMddHHmm parts.
        /// </summary>
        private Dictionary<string, Dictionary<int, string>> m_repairs = new Dictionary<string, Dictionary<int, string>>();
        /// <summary>
        /// Keyed by xmltv id; each document has a channel root holding copies of that channel's
        /// programmes and, when repairs were made, a repairs element.
        /// </summary>
        private Dictionary<string, XmlDocument> m_xchannels;
        /// <summary>
        /// Receives an imported copy of the input's tv element, or a freshly created tv element
        /// when no input file exists.
        /// </summary>
        private XmlDocument m_xsource = new XmlDocument();

        public XmlSource_L(Config config, Utils utils)
        {
            if (File.Exists(config.XmltvFile) == true)
            {
                utils.Log("Xmltv input file - " + config.XmltvFile + " - found");
                string inputfile = config.XmltvFile;
                // to take a buggy xml file -cleaning steps
                string[] content = File.ReadAllLines(config.XmltvFile);
                // i scans forward from the first line; j ends as the index of the last DOCTYPE
                // line seen before the tv start tag, and only that line is dropped later.
                int i = 0;
                int j = 0;
                bool doctypefound = false;
                if (content.Length > 0)
                {
                    do
                    {
                        if (content[i].Contains("<!DOCTYPE"))
                        {
                            doctypefound = true;
                            j = i;
                        }
                        i++;
                    } while (i < content.Length - 1 && !(content[i].TrimStart().StartsWith("<tv")));
                }
                if (doctypefound)
                {
                    // The copy is opened in append mode, so deleting it first keeps earlier
                    // content out; File.Delete does not throw when the file is absent.
                    File.Delete(config.ConfigIniLogPath + "temp.xml");
                    StreamWriter streamwriter = new StreamWriter(config.ConfigIniLogPath + "temp.xml", true, Encoding.GetEncoding("UTF-8"));
                    for (i = 0; i < content.Length; i++)
                    {
                        // Every line except the DOCTYPE line at index j is written, in the
                        // original order.
                        if (i != j)
                            streamwriter.WriteLine(content[i]);
                    }
                    streamwriter.Flush();
                    streamwriter.Close();
                    inputfile = config.ConfigIniLogPath + "temp.xml";
                }
                // end of cleaning steps

                XmlDocument xsourcextv = new XmlDocument();
                // A parse failure is only logged; xsourcextv then stays empty, so the tv check
                // below sets Pass false and returns.
                try
                {
                    xsourcextv.Load(inputfile);
                }
                catch (System.Exception e)
                {
                    utils.Log("Corrupt Xmltv input file - " + config.XmltvFile);
                    utils.Log("\n" + e.Message);
                    System.Console.WriteLine("\nCorrupt Xmltv input file - " + config.XmltvFile + "\n");
                }

                // clean steps end here
                if (doctypefound)
                {
                    // The temporary copy is removed after the load attempt, whether or not parsing
                    // succeeded.
                    File.Delete(config.ConfigIniLogPath + "temp.xml");
                }

                XmlNodeList xtvlist = xsourcextv.SelectNodes("//tv");
                if (xtvlist.Count == 0)
                {
                    utils.Log("Input file " + config.XmltvFile + " is not a proper xmltv file ");
                    utils.Log("try another file or run again without input file");
                    System.Console.Write("File " + config.XmltvFile + " is not a proper xmltv file \n");
                    System.Console.Write("Job finished, see log file for instructions");
                    m_pass = false;
                    return;
                }
                m_pass = true;
                // Only the first tv element is imported, with its whole subtree, and it becomes
                // m_xsource's document element.
                XmlNode _xtvlist = xtvlist[0];
                XmlNode Xtvlist = m_xsource.ImportNode(_xtvlist, true);
                m_xsource.AppendChild(Xtvlist);

                // The input's channel elements are all discarded and rebuilt from config.Channels,
                // so a channel missing from the configuration loses its channel entry but keeps
                // its programmes.
                XmlNodeList xchannellist = m_xsource.SelectNodes("//channel");

                // Isolator_L copies the matches first, so detaching them does not disturb the
                // enumeration.
                foreach (XmlNode node in new Isolator_L(xchannellist))
                {
                    node.ParentNode.RemoveChild(node);
                }

                // previd only skips a row whose xmltv_id equals the row directly before it, so a
                // channel listed twice non-adjacently gets two channel elements.
                string previd = "";
                // lang persists across rows, so when a site lookup throws, the previous row's
                // language is reused.
                string lang = "";
                foreach (DataRow row in config.Channels.Rows)
                {
                    if ((string)row["xmltv_id"] != previd)
                    {
                        // add site urls as channel elements
                        string siteid = "empty";
                        string siteurl = "";
                        // If the cast throws, siteid stays "empty"; if the lookup throws, siteurl
                        // stays empty; either way no url element is added.
                        try { siteid = (string)row["site"]; siteurl = config.Sites[siteid].SiteUrl; }
                        catch { /* enjoy exception here without comment :) */ }
                        previd = (string)row["xmltv_id"];
                        try { lang = config.Sites[(string)row["site"]].CultureInfo.TwoLetterISOLanguageName; }
                        catch { /* enjoy exception here without comment :) */ }
                        XmlElement xsite = m_xsource.CreateElement("channel");
                        xsite.SetAttribute("id", (string)row["xmltv_id"]);
                        XmlNodeList xpgelist = m_xsource.SelectNodes("//programme");
                        // Each new channel goes before the first programme, so channels precede
                        // programmes in config order; with no programmes xpgelist[0] is null and
                        // InsertBefore appends at the end.
                        m_xsource.DocumentElement.InsertBefore(xsite, xpgelist[0]);
                        XmlElement xdisplayname = m_xsource.CreateElement("display-name");
                        xdisplayname.SetAttribute("lang", lang);
                        xdisplayname.InnerText = (string)row["channel_Text"];
                        xsite.AppendChild(xdisplayname);
                        if (siteurl != "")
                        {
                            XmlElement xurl = m_xsource.CreateElement("url");
                            xurl.InnerText = "http://www." + siteurl;
                            xsite.AppendChild(xurl);
                        }
                    }
                }
                // Captures the rebuilt channel elements; the repair and split steps iterate this
                // list rather than config.Channels.
                XmlNodeList xchannels = m_xsource.SelectNodes("//channel");
                System.Console.Write("processing " + config.XmltvFile + " ");
                System.Console.Write(".");

                // do time corrections in the reloaded xmldoc
                bool flg = false;
                int k = 0;
                // Presized to the number of sites, grown one slot at a time if more distinct
                // triples appear; unused slots stay null.
                string[] ilst = new string[config.Sites.Count];
                string oldchann = "";
                int idx = -1;
                // Rows with a value in the optional same_as column are skipped entirely; without
                // that column issame stays false for every row.
                bool challeng = !(config.Channels.Columns["same_as"] == null);
                bool issame = false;
                foreach (DataRow row in config.Channels.Rows)
                {
                    if (challeng)
                    {
                        if (!System.DBNull.Value.Equals(row["same_as"]))
                        {
                            issame = true;
                        }
                        else
                        {
                            issame = false;
                        }
                    }
                    // idx is the current row's position, so the next row can be read as nextchan.
                    if (idx < config.Channels.Rows.Count)
                        idx++;
                    if (!issame)
                    {
                        string siteid = "empty";
                        try { siteid = (string)row["site"]; }
                        catch { /* enjoy exception here without comment :) */ }
                        string oldchan = oldchann;
                        string xmltv_id = (string)row["xmltv_id"];
                        oldchann = xmltv_id;
                        bool flgsingleshow = false;
                        string nextchan = "";
                        if (idx < (config.Channels.Rows.Count - 1))
                        {
                            nextchan = (string)config.Channels.Rows[idx + 1]["xmltv_id"];
                        }
                        // When the row before or after carries the same xmltv_id, programmes are
                        // narrowed to those whose desc contains the site id followed by ')', e.g.
                        // site abc matches a desc containing "abc)". oldchan is the last row not
                        // skipped by same_as, while nextchan is the next row regardless of
                        // same_as.
                        if (xmltv_id == oldchan || xmltv_id == nextchan)
                        {
                            flgsingleshow = true;
                        }
                        string timeoffst = null;
                        try { timeoffst = config.Sites[siteid].TimeOffset; }
                        catch { /* enjoy exception here without comment :) */ }
                        XmlNodeList xprglista;
                        if (!flgsingleshow)
                        {
                            xprglista = m_xsource.SelectNodes("//programme[@channel = '" + xmltv_id + "']");
                        }
                        else
                        {
                            xprglista = m_xsource.SelectNodes("//programme[@channel = '" + xmltv_id + "' and contains(desc,'" + siteid + ")')]");
                            // check if single show element is listed and assign extraordinary time offset
                        }

                        string xmlTZ;
                        // xmlTZ is the text after the first space of the first matching start,
                        // kept with a leading space: a start like yyyyMMddHHmmss +0100 gives "
                        // +0100". The configured offset is compared and appended as is, so it has
                        // to be in that same form to match.
                        if (xprglista.Count > 0)
                        {
                            // retrieve the zone offset from the first programme
                            try { xmlTZ = " " + xprglista[0].Attributes["start"].Value.Split(' ')[1]; }
                            catch { xmlTZ = timeoffst; } // this forgives the missing values (must be a default channel or zulu zone)
                        }
                        else
                        {
                            // take the value of the site
                            xmlTZ = timeoffst;
                        }

                        // if site ini value is empty assign zone offset from first programme node
                        if (timeoffst == null && siteid != "empty")
                        {
                            // A site without a configured offset adopts the found one and stores
                            // it back into config.Sites, so no rewrite happens now and later rows
                            // for that site compare against it.
                            timeoffst = xmlTZ;
                            config.Sites[siteid].TimeOffset = xmlTZ;
                        }

                        // Each distinct triple is added to ilst only once, even if several rows of
                        // the same site differ the same way.
                        if (xmlTZ != timeoffst)
                        {
                            flg = true;
                            string sitenew = siteid + "," + xmlTZ + "," + timeoffst;
                            if (System.Array.IndexOf(ilst, sitenew) == -1)
                            {
                                if (k >= ilst.Length)
                                    System.Array.Resize(ref ilst, k + 1);
                                ilst[k] = sitenew;
                                k++;
                            }

                            // Only the zone suffix changes: each start and stop keeps its text
                            // before the first space and gets timeoffst appended, so the clock
                            // digits are not shifted; "yyyyMMddHHmmss +0100" with timeoffst "
                            // +0200" becomes "yyyyMMddHHmmss +0200".
                            foreach (XmlNode node in xprglista)
                            {
                                string start = node.Attributes["start"].Value.Split(' ')[0] + timeoffst;
                                node.Attributes["start"].Value = start;
                                string stop = node.Attributes["stop"].Value.Split(' ')[0] + timeoffst;
                                node.Attributes["stop"].Value = stop;
                            }
                        }



                    }
                } // end foreach row channel
                System.Console.Write(".");


                // Remove the elapsed shows, separate by update column
                System.DateTime updtime = System.DateTime.Now;
                // Cutoffs are yyyyMMdd strings from the local clock: none and incremental keep
                // shows from today on, light from tomorrow, smart from two days ahead, full from
                // thirty days ahead.
                Dictionary<string, string> lim = new Dictionary<string, string>();
                lim.Add("none", updtime.ToString("yyyyMMdd"));
                lim.Add("incremental", updtime.ToString("yyyyMMdd"));
                lim.Add("light", updtime.AddDays(1).ToString("yyyyMMdd"));
                lim.Add("smart", updtime.AddDays(2).ToString("yyyyMMdd"));
                lim.Add("full", updtime.AddDays(30).ToString("yyyyMMdd"));

                int nbrdeleted = 0;
                // A global update mode overrides each row's update column; the value used must be
                // one of the five keys, since the dictionary indexer throws on any other.
                if (config.Update != "")
                {
                    // XPath 1.0 evaluates < numerically, so the first eight start characters, the
                    // date, are compared as a number against the cutoff.
                    XmlNodeList xshowslst = m_xsource.SelectNodes("//programme[substring(@start,1,8) < '" + lim[config.Update] + "']");
                    nbrdeleted = xshowslst.Count;
                    foreach (XmlNode node in new Isolator_L(xshowslst))
                    {
                        node.ParentNode.RemoveChild(node);
                    }
                }
                else
                {
                    foreach (DataRow row in config.Channels.Rows)
                    {
                        // A repeated xmltv_id is queried again, but already removed shows no
                        // longer match, so nbrdeleted counts each show once, and the latest cutoff
                        // among those rows decides what remains.
                        XmlNodeList xelapsed = m_xsource.SelectNodes("//programme[substring(@start,1,8) < '" + lim[(string)row["update"]] + "' and @channel = '" + (string)row["xmltv_id"] + "']");
                        nbrdeleted += xelapsed.Count;
                        foreach (XmlNode node in new Isolator_L(xelapsed))
                        {
                            node.ParentNode.RemoveChild(node);
                        }
                    }
                }
                utils.Log(System.Convert.ToString(nbrdeleted) + " superfluous shows removed");
                System.Console.Write(".");

                // implement auto repair start
                // repair step 1 - search overlapped shows 
                foreach (XmlNode node in xchannels)
                {
                    string xmltv_id = node.Attributes["id"].Value;

                    string siteid = "empty";

                    // The site comes from the first configured row with this id; if no row
                    // matches, siteid stays "empty".
                    try { siteid = (string)config.Channels.Select("xmltv_id = '" + xmltv_id + "'")[0]["site"]; }
                    catch { /* enjoy exception here without comment :) */ }
                    // timeoffst is used only to render times in the log messages of both repair
                    // steps.
                    string timeoffst = config.Sites[siteid].TimeOffset;

                    // Programmes are visited in document order; showA becomes the 1-based position
                    // of the current one, so xprglista[showA] is the next show.
                    XmlNodeList xprglista = m_xsource.SelectNodes("//programme[@channel = '" + xmltv_id + "']");

                    // ovrcnt is not reset per show, so once an overlap run has been removed for a
                    // channel the switch takes the default branch for the rest of that channel;
                    // ovri and ovrprevsrt carry the previous show's index and start for step 2.
                    int showA = 0;
                    int ovrcnt = 0;
                    int ovri = -1;
                    long ovrlastsrt = 0;
                    long ovrprevsrt = 0;
                    foreach (XmlNode node2 in xprglista)
                    {
                        // Start and stop are cut to yyyyMMddHHmm and compared as 12-digit numbers,
                        // so both attributes need at least 12 leading digits.
                        string srt = node2.Attributes["start"].Value.Substring(0, 12);
                        string stp = node2.Attributes["stop"].Value.Substring(0, 12);
                        string ovrlapstop = stp;
                        long ovrstart = System.Convert.ToInt64(srt);
                        string id = node2.Attributes["channel"].Value;

                        showA++;
                        switch (ovrcnt)
                        {
                            case 0:
                                if (showA < xprglista.Count)
                                {
                                    // Walks forward while each next show starts at or after the
                                    // current start and before the current stop; ovrlapstop ends
                                    // as the start of the last show examined.
                                    do
                                    {
                                        ovrlastsrt = System.Convert.ToInt64(xprglista[showA + ovrcnt].Attributes["start"].Value.Substring(0, 12));
                                        ovrlapstop = xprglista[showA + ovrcnt].Attributes["start"].Value.Substring(0, 12);
                                        ovrcnt++;
                                    } while ((ovrlastsrt < System.Convert.ToInt64(stp)) && ovrlastsrt >= System.Convert.ToInt64(srt) && (showA + ovrcnt) < xprglista.Count);
                                    // When the walk ended on a non-overlapping show, it is
                                    // uncounted, leaving ovrcnt as the number of overlapping
                                    // followers. Example: A 10:00-11:00, B 10:30-11:30, C
                                    // 11:00-12:00: B counts, C does not, so ovrcnt is 1 and
                                    // ovrlapstop is C's start.
                                    if (!((ovrlastsrt < System.Convert.ToInt64(stp)) && ovrlastsrt >= System.Convert.ToInt64(srt)))
                                        ovrcnt--;
                                }
                                if (ovrcnt > 0)
                                {
                                    // Removes the current show plus its ovrcnt followers, ovrcnt+1
                                    // nodes; in the example A and B go, and the repair spans A's
                                    // start to C's start.
                                    for (int i1 = 0; i1 <= ovrcnt; i1++)
                                    {
                                        m_xsource.DocumentElement.RemoveChild(xprglista[showA - 1 + i1]);
                                    }
                                    addRepair(id, srt + "," + ovrlapstop);
                                    utils.Log("removed " + (ovrcnt + 1) + " overlapping shows in " + id + " starting after " + utils.ConvertToTime(srt + timeoffst, false).ToString());
                                }
                                break;
                            default:
                                break;
                        }

                        // repair step 2 - remove shows that are not in increasing time order
                        // (a show that went with its overlap run is not removed twice)
                        if (ovri != -1 && ovrstart < ovrprevsrt && xprglista.Item(ovri + 1).ParentNode != null)
                        {
                            // Here ovri+1 is the current show's index and ovrprevsrt the previous
                            // show's start, so the current show goes when it starts earlier than
                            // its predecessor; ovri is -1 only for the first show, which has no
                            // predecessor.
                            m_xsource.DocumentElement.RemoveChild(xprglista.Item(ovri + 1));
                            addRepair(id, srt + "," + ovrlapstop);
                            utils.Log("removed a show that is not in time increasing order in " + id + " starting after " + utils.ConvertToTime(srt + timeoffst, false).ToString());
                        }
                        ovri++;
                        // The start is read from the list even when that show was just removed, so
                        // it still serves as the reference for the next comparison.
                        ovrprevsrt = System.Convert.ToInt64(xprglista[ovri].Attributes["start"].Value.Substring(0, 12));
                    }
                } // end foreach node xmltv_id channel
                System.Console.Write(".");

                // remove the text like (n), (r) etc from the end of any description
                foreach (XmlNode node in m_xsource.SelectNodes("//programme[contains(desc,'(n)') or contains(desc,'(g)') or contains(desc,'(c)') or contains(desc,'(r)') or contains(desc,'(f)')]"))
                {
                    string ndesc = node["desc"].InnerText;
                    // Only a marker at the very end is cut, with the whitespace before it: "Film
                    // (r)" becomes "Film"; a desc with the marker elsewhere is written back
                    // unchanged.
                    if (System.Text.RegularExpressions.Regex.IsMatch(ndesc, @"\([ngcrf]\)$"))
                        ndesc = ndesc.Remove(ndesc.Length-3).Trim();
                    node["desc"].InnerText = ndesc;
                }

                System.Console.Write(".");
                // Each per-channel document receives imported copies, so later edits to it leave
                // m_xsource untouched.
                m_xchannels = new Dictionary<string, XmlDocument>();
                foreach (XmlNode node in xchannels)
                {
                    // build a document per channel
                    string id = node.Attributes["id"].InnerText;

                    m_xchannels[id] = new XmlDocument();
                    XmlElement root = m_xchannels[id].CreateElement("channel");
                    root.SetAttribute("id", id);
                    m_xchannels[id].AppendChild(root);
                    foreach (XmlNode node5 in m_xsource.SelectNodes("//programme[@channel = '" + id + "']"))
                    {
                        XmlNode node3 = m_xchannels[id].ImportNode(node5, true);
                        m_xchannels[id].DocumentElement.AppendChild(node3);
                    }
                    // add the repairs of this channel
                    if (m_repairs.ContainsKey(id))
                    {
                        XmlElement rrt = m_xchannels[id].CreateElement("repairs");
                        m_xchannels[id].DocumentElement.AppendChild(rrt);
                        // addRepair numbers entries from 0 up, so indexing by j2 returns the
                        // repairs in the order they were found.
                        for (int j2 = 0; j2 < m_repairs[id].Count; j2++)
                        {
                            XmlElement repair = m_xchannels[id].CreateElement("repair");
                            string start = m_repairs[id][j2].Split(',')[0];
                            string stop = m_repairs[id][j2].Split(',')[1];
                            repair.SetAttribute("start", start);
                            repair.SetAttribute("stop", stop);
                            rrt.AppendChild(repair);
                        }
                    }
                    System.Console.Write(".");
                }
                // Each recorded triple is logged and reported once; null slots left in the
                // presized array are skipped.
                if (flg)
                {
                    foreach (string saite in ilst)
                    {
                        if (saite != null)
                        {
                            string[] s = saite.Split(',');
                            utils.Log("Time offset change for Site " + s[0] + " from:" + s[1] + " to:" + s[2]);
                            System.Console.Write("\nTime offset change detected for Site " + s[0] + " corrected ... ");
                        }

                    }
                }
                //end of main if
            }
            else
            {
                // The missing-file path builds an empty guide with one channel per run of equal
                // xmltv_id rows, plus an empty per-channel document for each, and sets Pass true.
                utils.Log("Input file " + config.XmltvFile + " not found   ... created a new one ... ");
                System.Console.Write("File " + config.XmltvFile + " not found, creating a new one .. \n");
                // create an empty xmltv document

                // TV Element
                XmlElement teeVee = m_xsource.CreateElement("tv");
                teeVee.SetAttribute("generator-info-name", config.NameVersionAuthor);
                m_xsource.AppendChild(teeVee);

                m_xchannels = new Dictionary<string, XmlDocument>();
                string previd = "";
                foreach (DataRow row in config.Channels.Rows)
                {
                    // The site lookup runs for every row before the duplicate check, so every
                    // row's site must be configured here.
                    string channellang = config.Sites[(string)row["site"]].CultureInfo.TwoLetterISOLanguageName;

                    XmlElement xsite = m_xsource.CreateElement("channel");
                    string id = (string)row["xmltv_id"];
                    if (id != previd)   // eliminate dublet
                    {
                        xsite.SetAttribute("id", id);
                        previd = id;
                        m_xsource.DocumentElement.AppendChild(xsite);
                        XmlElement xdisplayname = m_xsource.CreateElement("display-name");
                        xdisplayname.SetAttribute("lang", channellang);
                        xdisplayname.InnerText = (string)row["channel_Text"];
                        xsite.AppendChild(xdisplayname);
                        XmlElement xurl = m_xsource.CreateElement("url");
                        // Unlike the loaded-file path, the url is built from the site id itself
                        // rather than the site's SiteUrl.
                        xurl.InnerText = "http://www." + (string)row["site"];
                        xsite.AppendChild(xurl);
                        m_xchannels[(string)row["xmltv_id"]] = new XmlDocument();
                        XmlElement chel = m_xchannels[id].CreateElement("channel");
                        chel.SetAttribute("id", id);
                        m_xchannels[id].AppendChild(chel);
                    }
                }
                m_pass = true;
            }
        }

        /// <summary>
        /// Stores times under the next free index for the channel, creating the inner dictionary
        /// with index 0 on the channel's first repair.
        /// </summary>
        private void addRepair(string channelid, string times)
        {
            Dictionary<int, string> single = new Dictionary<int, string>();
            if (m_repairs.ContainsKey(channelid))
            {
                int i = m_repairs[channelid].Count;
                m_repairs[channelid].Add(i, times);
            }
            else
            {
                single.Add(0, times);
                m_repairs[channelid] = single;
            }
        }

        /// <summary>
        /// Clears the programme children of the cached document in xsource.XChannels and refills it
        /// with imported copies of this channel's programmes from xtarget. Other children such as a
        /// repairs element stay, and the new programmes follow them. It acts on the passed xsource,
        /// not on this object's own cache.
        /// </summary>
        public void RefreshXChannel(XmlSource xsource, XmlTarget xtarget, string xmltv_id)
        {
            XmlDocument nxchannel = xsource.XChannels[xmltv_id];

            // clean nxchannel for programme children
            XmlNodeList xprglist = nxchannel.SelectNodes("//programme");
            // Snapshotting first lets each node be detached during the loop.
            foreach (XmlNode node in new Isolator_L(xprglist))
            {
                node.ParentNode.RemoveChild(node);
            }

            // rebuild xmldocument nxchannel
            xprglist = nxchannel.SelectNodes("//programme");
            foreach (XmlNode node in xtarget.XTarget.SelectNodes("//programme[@channel = '" + xmltv_id + "']"))
            {
                XmlNode node2 = nxchannel.ImportNode(node, true);
                nxchannel.DocumentElement.AppendChild(node2);
            }
            xprglist = nxchannel.SelectNodes("//programme");
            // store nxchannel in the cache
            xsource.XChannels[xmltv_id] = nxchannel;
        }

        /// <summary>
        /// Same refill as RefreshXChannel, but on this object's m_xchannels from a plain target
        /// document; channelid must already be a key, since the dictionary indexer throws
        /// otherwise.
        /// </summary>
        public void updatexchannel(XmlDocument xtarget, string channelid)
        {
            XmlDocument nxchannel = m_xchannels[channelid];
            // clean nxchannel for programme children
            XmlNodeList xprglist = nxchannel.SelectNodes("//programme");
            foreach (XmlNode node in new Isolator_L(xprglist))
            {
                node.ParentNode.RemoveChild(node);
            }
            foreach (XmlNode node in xtarget.SelectNodes("//programme[@channel = '" + channelid + "']"))
            {
                XmlNode node2 = nxchannel.ImportNode(node, true);
                nxchannel.DocumentElement.AppendChild(node2);
            }
            m_xchannels[channelid] = nxchannel;
        }

        /// <summary>
        /// Replaces testinput.xml in the current working directory with the document's content,
        /// indented and UTF-8 encoded.
        /// </summary>
        private void write(XmlDocument xtest)
        {
            File.Delete("testinput.xml");
            XmlTextWriter textwriter;
            XmlTextWriter w;
            w = new XmlTextWriter("testinput.xml", System.Text.Encoding.UTF8);
            w.Formatting = Formatting.Indented;
            textwriter = w;
            xtest.WriteContentTo(textwriter);
            textwriter.Close();
        }

        /// <summary>
        /// When this is false, XChannels returns null.
        /// </summary>
        public bool Pass
        {
            get { return m_pass; }
        }

        /// <summary>
        /// xdom structure sources in xmltv format
        /// </summary>
        public Dictionary<string, XmlDocument> XChannels
        {
            get { return m_xchannels; }
        }

        public XmlDocument XSource
        {
            get { return m_xsource; }
        }
    }

    internal class Isolator_L : System.Collections.IEnumerable
    // copies the items first, so the source may be changed while looping
    {
        System.Collections.IEnumerable inner;

        public Isolator_L(System.Collections.IEnumerable enumerable)
        {
            this.inner = enumerable;
        }

        /// <summary>
        /// The copy is taken each time enumeration starts, not at construction, so it reflects the
        /// source when the foreach begins and is unaffected by later changes to it.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            foreach (object x in inner)
            {
                list.Add(x);
            }
            return list.GetEnumerator();
        }
    }

    /// <summary>
    /// Plain holder of update counts and durations; the counts start at zero and the TimeSpans at
    /// their default of zero.
    /// </summary>
    internal class Summary
    {
        private int m_nbrOfUpdates;
        public int NbrOfUpdates
        {
            get { return m_nbrOfUpdates; }
            set { m_nbrOfUpdates = value; }
        }

        private int m_nbrOfNewShows;
        public int NbrOfNewShows
        {
            get { return m_nbrOfNewShows; }
            set { m_nbrOfNewShows = value; }
        }

        private System.TimeSpan m_timeAllUpdates;
        public System.TimeSpan tsTimeAllUpdates
        {
            get { return m_timeAllUpdates; }
            set { m_timeAllUpdates = value; }
        }

        private System.TimeSpan m_timePerUpdate;
        public System.TimeSpan tsTimePerUpdate
        {
            get { return m_timePerUpdate; }
            set { m_timePerUpdate = value; }
        }

        public Summary()
        {
            m_nbrOfUpdates = 0;
            m_nbrOfNewShows = 0;
        }
    }
}
