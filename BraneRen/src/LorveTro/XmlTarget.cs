/*
 * Builds an XMLTV document in memory, keeps its programmes ordered per channel as shows are added,
 * corrected or removed, and writes it to disk. The constructor copies every channel from a source
 * document first and then each channel's programmes, so programme elements come out grouped by
 * channel in channel order. Each Insert first calls GetInsertMode, which leaves an anchor node and
 * a mode in the InsertAt and InsertMode fields; Insert reads them straight afterwards, so the two
 * calls must stay paired. Shows are matched by channel and by the first twelve characters of their
 * start and stop stamps. The write methods retry a failed write for up to thirty seconds and
 * report failure through their return value rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Xml.XPath;

namespace LorveTro
{
    //========================================= XMLTARGET ==========================================
    class XmlTarget
    {
        #region #####variables#####
        /// <summary>
        /// The document every insert, correction, removal and Write() acts on; its root element is
        /// named "tv".
        /// </summary>
        private XmlDocument m_xtarget;
        /// <summary>
        /// Output path used by Write(); Write(string) also derives its file name from it.
        /// </summary>
        private string m_xfile;
        /// <summary>
        /// Prefix put in front of the channel list file name; with the parameterless constructor it
        /// stays null, and string concatenation treats null as empty.
        /// </summary>
        private string m_path;

        /// <summary>
        /// Scratch slot for nodes imported in the constructor.
        /// </summary>
        private XmlNode tmpNode; 
        /// <summary>
        /// Anchor node chosen by GetInsertMode; it is read only when InsertMode is "after" or
        /// "before", and in "append" mode it may still hold an earlier show's anchor.
        /// </summary>
        private XmlNode InsertAt;
        /// <summary>
        /// One of "after", "before" or "append"; GetInsertMode sets it on every path it takes.
        /// </summary>
        private string InsertMode = "after";
        #endregion

        /// <summary>
        /// Exposes the live document, so changes made through it are what the write methods save.
        /// </summary>
        public XmlDocument XTarget
        {
            get { return m_xtarget; }
            set { m_xtarget = value; }
        }

        public string XFile
        {
            get { return m_xfile; }
            set { m_xfile = value; } 
        }

        // ############################################ CREATION METHODS #############################
        public XmlTarget()
        {
            // Dummy empty constructor
        }

        /// <summary>
        /// Channels are copied in a first pass and programmes in a second, so all channel elements
        /// come before all programme elements in the new root.
        /// </summary>
        public XmlTarget(XmlDocument XSource, Config config)
        {
            Utils u = new Utils(config,false);

            // create new xmltv doc
            m_xtarget = new XmlDocument();

            XmlElement tv = m_xtarget.CreateElement("tv");
            tv.SetAttribute("generator-info-name", config.NameVersionAuthor);
            tv.SetAttribute("generator-info-url", "http://www.tvguide-grabber.example");
            m_xtarget.AppendChild(tv);

            // "//channel" matches channel elements at any depth, while programmes are looked up
            // only directly under /tv.
            XmlNodeList chans = XSource.SelectNodes("//channel");
            // walk through all channels and copy over to new target
            foreach (XmlNode chan in chans)
            {
                // import the channel 
                tmpNode = m_xtarget.ImportNode(chan, true);
                // ImportNode with deep set to true copies the node and its subtree into m_xtarget;
                // a node owned by another document cannot be appended directly.
                m_xtarget.DocumentElement.AppendChild(tmpNode);
            }
            XmlNodeList table;
            // Going channel by channel groups the programmes by channel in channel order rather
            // than in source order. A programme whose channel attribute names no channel is not
            // copied, and a channel id listed twice copies its programmes twice.
            foreach (XmlNode chan in chans)
            {
                // A channel without an id attribute throws here. An id that contains a double
                // quote is put in a single-quoted XPath literal, any other id in a double-quoted
                // one, since XPath 1.0 literals have no escape.
                string id = chan.Attributes["id"].Value;
                // version 1.1 : changed to copy paste an existing xmltv file.
                if (id.Contains("\""))
                    table = XSource.SelectNodes("/tv/programme[@channel = '" + id + "']");
                else
                    table = XSource.SelectNodes("/tv/programme[@channel = \"" + id + "\"]");
                
                foreach (XmlNode item in table)
                {
                    tmpNode = m_xtarget.ImportNode(item, true);
                    m_xtarget.DocumentElement.AppendChild(tmpNode);
                }                         
            }
            
            // The output file and the channel-list folder both come from the config.
            m_xfile = config.XmltvFile;
            m_path = config.ConfigIniLogPath;
        }


        // creates an indexing file with new cannels 
        public void WriteChannelListFile(string chans, string ids, ChannelToUpdate channeltoupdate, string nameversionauthor)
        {
            // create new xmltv doc
            XmlDocument doc = new XmlDocument();

            XmlElement site = doc.CreateElement("site");
            site.SetAttribute("generator-info-name", nameversionauthor); 
            site.SetAttribute("site", channeltoupdate.ScrubStrings.SiteUrl);
            doc.AppendChild(site);
            Utils u = new Utils();
            XmlElement channels = doc.CreateElement("channels");
            site.AppendChild(channels);

            // Both lists are '|' separated and paired by index. With chans "A|B|C" and ids "1|2",
            // n becomes 2 and "C" is dropped.
            string[] ch = chans.Split('|');
            string[] id = ids.Split('|');
            int n = id.Length;
            // reduce number of chs to shortest
            if (ch.Length < n) n = ch.Length;
            string dn="";
            string si="";
            string xi="";
            string a;

            string chl;
            string idl;
            for (int i = 0; i < n; i++)
            {
                // Characters not allowed in XML are stripped before the values become element text
                // or attributes.
                chl = u.stripNonValidXMLCharacters(ch[i]);
                idl = u.stripNonValidXMLCharacters(id[i]);
                // default :
                dn = chl;
                si = idl;
                xi = chl;

                // schedulesdirect has display name for site_id ... and xmltv_id alloc
                foreach (string m in channeltoupdate.ScrubStrings.IndexSiteChannelAllocs) // has pot changed
                {
                    // Entries are trimmed so " site_id" still matches; entries that name none of
                    // the three fields are ignored.
                    a = m.Trim();
                    switch (a)
                    {
                        case "display_name": dn = chl; break;
                        case "site_id": si = chl; break;
                        case "xmltv_id": xi = chl; break;
                    } 
                }
                // schedulesdirect has display name for channel and xmltv_id allocs and site_id !!
                foreach (string m in channeltoupdate.ScrubStrings.IndexSiteIdAllocs)
                {
                    a = m.Trim();
                    switch (a)
                    {
                        case "display_name": dn = idl; break;
                        case "site_id": si = idl; break;
                        case "xmltv_id": xi = idl; break;
                    } 
                }
                // A value holding both kinds of quote has its double quotes replaced by '¨', which
                // leaves a single kind and lets later lookups wrap it in the other kind of quote.
                // site_id gets no such treatment.
                if ((xi.Contains("'")) && (xi.Contains("\"")))
                {
                    xi = xi.Replace("\"", "¨");
                }
                if ((dn.Contains("'")) && (dn.Contains("\"")))
                {
                    dn = dn.Replace("\"", "¨");
                }
                XmlElement channel = doc.CreateElement("channel");
                channel.InnerText = dn; 
                // Each listed channel is marked with update="i".
                channel.SetAttribute("update", "i");
                channel.SetAttribute("site", channeltoupdate.Site);
                channel.SetAttribute("site_id", si);
                channel.SetAttribute("xmltv_id", xi);
                channels.AppendChild(channel); 
            }

            // For example, a site named "foo" gives m_path + "foo.channels.xml".
            string file = m_path + channeltoupdate.Site + ".channels.xml";
            // The return value is ignored, so a failed write shows up only in the console messages
            // that Write prints.
            Write(file, doc, true); 
        } 
        // ########################################### STATIC LOGO  INSERT  METHODS ######################

        public void InsertChannelLogo(UpdatedChannel chan) 
        {
            string channel = chan.Name;

            // The channel name is put in double quotes when it contains an apostrophe, otherwise in
            // single quotes. A channel that is missing gives null and throws on the insert.
            XmlNode oldc = m_xtarget.SelectSingleNode(channel.Contains("'") ? "//channel[@id = \"" + channel + "\"]" : "//channel[@id = '" + channel + "']");
            // The icon is placed after the channel's first child. If the channel has no children,
            // FirstChild is null and InsertAfter puts the icon at the start.
            XmlElement logo = m_xtarget.CreateElement("icon");
            logo.SetAttribute("src", chan.Logo);
            oldc.InsertAfter(logo, oldc.FirstChild);
        }

        // ########################################### SHOW INSERT  METHODS ######################

        private void  GetInsertMode(string start, string stop, string channel)
        {
            // Finds where a new programme goes so that each channel's programmes stay in time
            // order. ts holds every programme in the document; with none at all, the show is
            // appended.
            XmlNodeList ts = m_xtarget.SelectNodes("/tv/programme");
            if (ts.Count != 0)
            {
                // The stamps are cut to twelve characters, the XMLTV yyyyMMddHHmm part, so a
                // time-zone suffix is ignored; both start and stop must be at least twelve
                // characters long or Substring throws. XPath 1.0 turns both sides of <= into
                // numbers, so a programme stopping at ...1200 counts as before a show starting at
                // ...1230.
                XmlNodeList pas = m_xtarget.SelectNodes("/tv/programme[substring(@stop,1,12) <= \"" + start.Substring(0, 12) + "\" and @channel = \"" + channel + "\"]");
                // The matching set after the show: programmes of the same channel that start at or
                // after the new stop.
                XmlNodeList pbs = m_xtarget.SelectNodes("/tv/programme[substring(@start,1,12) >= \"" + stop.Substring(0, 12) + "\" and @channel = \"" + channel + "\"]");
                // The show goes right after the last earlier programme in document order, or else
                // right before the first later one. If the channel has programmes but every one of
                // them overlaps the new show, neither set matches and the neighbouring channels
                // decide the position.
                if (pas.Count != 0) 
                {
                    InsertAt = pas[pas.Count - 1];
                    InsertMode = "after";
                } 
                else if (pbs.Count != 0) 
                {
                    InsertAt = pbs[0];
                    InsertMode = "before";
                } 
                else 
                {
                    // no time interval srounding --> no item available --> step up one level in channel table
                    XmlNodeList chans = m_xtarget.SelectNodes("//channel");
                    // Finds the index of the show's channel among the channel elements. The
                    // channel must be present; past the end of the list the indexer yields null,
                    // and reading its attributes throws.
                    int i = -1;
                    do { i++; } while (channel != chans[i].Attributes["id"].Value);
                    int j = i;
                    XmlNodeList list;
                    string id;
                    int count = 0;
                    // After the search j is at least 0, so this test always passes.
                    if (j > -1)
                    {
                        // For the first channel, the code looks forward for the nearest channel
                        // that has programmes. With channels A, B and C, a show on A, and only C
                        // holding programmes, the show goes before C's first programme.
                        if (j == 0)
                        {
                            // When the loop ends, count belongs to the last channel it checked, so
                            // a zero count means no later channel has programmes.
                            if(chans.Count > 1)
                            {
                                i = j+1;
                                do
                                {
                                    id = chans[i].Attributes["id"].Value;
                                    list = m_xtarget.SelectNodes("/tv/programme[@channel = \"" + id + "\"]");
                                    count = list.Count;
                                    i++;
                                } while (count == 0 && i != chans.Count);
                                // If no later channel has programmes, the show is appended after
                                // all programmes.
                                if (count > 0)
                                {
                                    InsertAt = list[0];
                                    InsertMode = "before";
                                    return;
                                }
                                InsertMode = "append";
                            }
                            else
                            {
                                // only one channel !!!
                                InsertMode = "append";
                                return;
                            }
                        }
                        else
                        {
                            // For any other channel, the code looks backward for the nearest
                            // earlier channel with programmes and places the show after that
                            // channel's last programme. The loop stops at index 0.
                            do
                            {
                                i--;
                                id = chans[i].Attributes["id"].Value;
                                // The same quote choice as in the constructor: an id holding a
                                // double quote goes into single quotes.
                                if (id.Contains("\""))
                                    list = m_xtarget.SelectNodes("//programme[@channel = '" + id + "']");
                                else
                                    list = m_xtarget.SelectNodes("/tv/programme[@channel = \"" + id + "\"]");
                                count = list.Count;
                            } while (count == 0 && i != 0);
                            // With no earlier programmes, the show goes before the first
                            // programme, which belongs to this channel or a later one.
                            if (count > 0)
                            {
                                InsertAt = list[count - 1];
                                InsertMode = "after";
                                return;
                            }
                            // ts[0] is the first programme in the document.
                            InsertAt = ts[0];
                            InsertMode = "before";
                        }
                    }
                }
            } 
            else 
            {
                InsertMode = "append";
            }
        } 

        /// <summary>
        /// The show node must belong to m_xtarget, since XmlNode refuses a child created by another
        /// document. GetInsertMode has to run right before the switch, because it passes its result
        /// only through the shared fields.
        /// </summary>
        public void Insert(XmlNode show)
        {
            string start = show.Attributes["start"].Value;
            string stop = show.Attributes["stop"].Value;
            string channel = show.Attributes["channel"].Value;
            GetInsertMode(start, stop, channel);
            switch (InsertMode)
            {
                case "after":
                    m_xtarget.DocumentElement.InsertAfter(show, InsertAt);
                    break;
                case "before":
                    m_xtarget.DocumentElement.InsertBefore(show, InsertAt);
                    break;
                case "append":
                    m_xtarget.DocumentElement.AppendChild(show);
                    break;                        
            }
        } 

        /// <summary>
        /// Creates the programme element, places it first, and then appends the child elements.
        /// Those are added to an element already in the tree, and the order of the appends fixes
        /// their order in the output.
        /// </summary>
        public void Insert(Show show) 
        {
            string start = show.Start;
            string stop = show.Stop;
            string channel = show.Channel;
            GetInsertMode(start, stop, channel);
            // Only start, stop and channel are set as attributes; everything else becomes a child
            // element.
            XmlElement item = m_xtarget.CreateElement("programme");
            item.SetAttribute("start", start);
            item.SetAttribute("stop", stop);
            item.SetAttribute("channel", channel);     
            switch (InsertMode)
            {
                case "after": m_xtarget.DocumentElement.InsertAfter(item, InsertAt); break;
                case "before": m_xtarget.DocumentElement.InsertBefore(item, InsertAt); break;
                case "append": m_xtarget.DocumentElement.AppendChild(item); break;                        
            }

            #region ##### xmltv items #####
            
            XmlElement el;
 
            // ################## title :
            el = m_xtarget.CreateElement("title");
            // Title, sub-title, description and category use show.Lang, while the original title
            // carries its own TitleLanguage.
            el.SetAttribute("lang", show.Lang);
            el.InnerText = show.Title;
            item.AppendChild(el);

            // ################## original title :
            if (show.TitleOriginal != null)
            {
                el = m_xtarget.CreateElement("title");
                el.SetAttribute("lang", show.TitleLanguage);
                el.InnerText = show.TitleOriginal;
                item.AppendChild(el);
            }

            // ################## subtitle :
            if (show.SubTitle != null)
            {
                el = m_xtarget.CreateElement("sub-title");
                el.SetAttribute("lang", show.Lang);
                el.InnerText = show.SubTitle;
                item.AppendChild(el);
            }

            // ################## description :
            if (show.Description != null)
            {
                el = m_xtarget.CreateElement("desc");
                el.SetAttribute("lang", show.Lang);
                el.InnerText = show.Description;
                item.AppendChild(el);
            }

            // ################## os credits ##################
            int nn = show.Directors.Count +
                      show.Actors.Count +
                      show.Presenters.Count +
                      show.Producers.Count +
                      show.Composers.Count +
                      show.Writers.Count +
                      show.Commentators.Count;

            if (nn > 0)
            {
                XmlElement credit = m_xtarget.CreateElement("credits");
                // Within credits the roles come out in this fixed order: director, actor, writer,
                // producer, composer, presenter, commentator.
                if (show.Directors.Count > 0)
                {
                    for (int j = 0; j < show.Directors.Count; j++)
                    {
                        el = m_xtarget.CreateElement("director");
                        el.InnerText = show.Directors[j];
                        credit.AppendChild(el);
                    }
                }
                if (show.Actors.Count > 0)
                {
                    for (int j = 0; j < show.Actors.Count; j++)
                    {
                        el = m_xtarget.CreateElement("actor");
                        el.InnerText = show.Actors[j];
                        credit.AppendChild(el);
                    }
                }
                if (show.Writers.Count > 0)
                {
                    for (int j = 0; j < show.Writers.Count; j++)
                    {
                        el = m_xtarget.CreateElement("writer");
                        el.InnerText = show.Writers[j];
                        credit.AppendChild(el);
                    }
                }
                if (show.Producers.Count > 0)
                {
                    for (int j = 0; j < show.Producers.Count; j++)
                    {
                        el = m_xtarget.CreateElement("producer");
                        el.InnerText = show.Producers[j];
                        credit.AppendChild(el);
                    }
                }
                if (show.Composers.Count > 0)
                {
                    for (int j = 0; j < show.Composers.Count; j++)
                    {
                        el = m_xtarget.CreateElement("composer");
                        el.InnerText = show.Composers[j];
                        credit.AppendChild(el);
                    }
                }
                if (show.Presenters.Count > 0)
                {
                    for (int j = 0; j < show.Presenters.Count; j++)
                    {
                        el = m_xtarget.CreateElement("presenter");
                        el.InnerText = show.Presenters[j];
                        credit.AppendChild(el);
                    }
                }
                if (show.Commentators.Count > 0)
                {
                    for (int j = 0; j < show.Commentators.Count; j++)
                    {
                        el = m_xtarget.CreateElement("commentator");
                        el.InnerText = show.Commentators[j];
                        credit.AppendChild(el);
                    }
                }
                item.AppendChild(credit);
            }

            // ################## production date :
            if (show.ProductionDate != null)
            {
                el = m_xtarget.CreateElement("date");
                el.InnerText = show.ProductionDate;
                item.AppendChild(el);
            }

            // ################## genre/category :
            if (show.Category.Count > 0)
            {
                for (int j = 0; j < show.Category.Count; j++)
                {
                    el = m_xtarget.CreateElement("category");
                    el.SetAttribute("lang", show.Lang);
                    el.InnerText = show.Category[j];
                    item.AppendChild(el);
                }
            }

            // ################## show icon / "Programmebillede" in Denmark :
            if (show.ShowIcon != null)
            {
                el = m_xtarget.CreateElement("icon");
                el.SetAttribute("src", show.ShowIcon);
                item.AppendChild(el);
            }

            // ################## serie num ##################
            if (show.EpisodeNum != null)
            {
                // The system attribute is added only when a numbering system is known.
                el = m_xtarget.CreateElement("episode-num");
                if (show.EpisodeNumSystem != null)
                    el.SetAttribute("system", show.EpisodeNumSystem);
                el.InnerText = show.EpisodeNum;
                item.AppendChild(el);
            }

            // ################## aspect and quality ###################
            if (show.VideoAspect != null || show.VideoQuality != null)
            {
                // A video element is written when at least one of aspect or quality is set, and it
                // holds only the parts that are set.
                XmlElement video = m_xtarget.CreateElement("video");
                if (show.VideoAspect != null)
                {
                    XmlElement aspect = m_xtarget.CreateElement("aspect");
                    aspect.InnerText = show.VideoAspect;
                    video.AppendChild(aspect);
                }
                if (show.VideoQuality != null)
                {
                    XmlElement quality = m_xtarget.CreateElement("quality");
                    quality.InnerText = show.VideoQuality;
                    video.AppendChild(quality);
                }
                item.AppendChild(video);
            }

            // ################## Previously shown ##################
            if (show.PreviousShown != null)
            {
                // For previously-shown, premiere and subtitles only a non-null value matters; the
                // value itself is not written, and subtitles takes only the optional type.
                XmlElement previouslyshown = m_xtarget.CreateElement("previously-shown");
                item.AppendChild(previouslyshown);
            }

            // ################## premiere show ##################
            if (show.Premiere != null)
            {
                XmlElement premiere= m_xtarget.CreateElement("premiere");
                item.AppendChild(premiere);
            }

            // ################## available also with subtitles ##################
            if (show.Subtitles != null)
            {
                XmlElement subtitles = m_xtarget.CreateElement("subtitles");
                if (show.SubtitlesType != null)
                    subtitles.SetAttribute("type", show.SubtitlesType);
                item.AppendChild(subtitles);
            }

            // ################## rating / parental guideline :
            if (show.RatingValue.Count > 0 || show.RatingIcon.Count > 0)
            {
                // The number of rating elements is the number of values, unless more non-empty
                // icons exist than values, in which case it is the full icon count. With one value
                // "12" and icons {0:"a", 1:"b"}, two ratings come out: the first with value and
                // icon, the second with the icon only.
                int ratingcnt = show.RatingValue.Count;
                int ratingvalidcnt = 0;
                foreach (KeyValuePair<int, string> pair in show.RatingIcon)
                {
                    // version 1.1.1 more than one rating icon
                    if (pair.Value != "") ratingvalidcnt++;
                }
                if (ratingvalidcnt > show.RatingValue.Count) ratingcnt = show.RatingIcon.Count;

                for (int j = 0; j < ratingcnt; j++)
                {
                    XmlElement rating = m_xtarget.CreateElement("rating"); 
                    if (show.RatingSystem != null)
                        rating.SetAttribute("system", show.RatingSystem);

                    // The count may pass the shorter collection, so each side is guarded by its
                    // count and empty strings are skipped; a rating where both sides are empty is
                    // still written with only its system.
                    if (j < show.RatingValue.Count && show.RatingValue[j] != "")
                    {
                        XmlElement value = m_xtarget.CreateElement("value");
                        value.InnerText = show.RatingValue[j];
                        rating.AppendChild(value);
                    }

                    // RatingIcon is looked up by key j, so its keys are expected to run 0, 1, 2
                    // and upward.
                    if (j < show.RatingIcon.Count && show.RatingIcon[j] != "")
                    {
                        XmlElement icon = m_xtarget.CreateElement("icon");
                        icon.SetAttribute("src", show.RatingIcon[j]);

                        rating.AppendChild(icon);
                    }
                    item.AppendChild(rating);
                }
            }

            // ################## star rating :
            if (show.StarRating.Count > 0)
            {
                // StarRatingSystem is read by the same index as StarRating, so it needs at least
                // as many entries; an empty system string leaves out the system child.
                for (int j = 0; j < show.StarRating.Count; j++)
                {
                    XmlElement mstarrating = m_xtarget.CreateElement("star-rating");

                    XmlElement mrl = m_xtarget.CreateElement("value");
                    mrl.InnerText = show.StarRating[j];
                    mstarrating.AppendChild(mrl);

                    if (show.StarRatingSystem[j] != "")
                    {
                        XmlElement msystem = m_xtarget.CreateElement("system");
                        msystem.InnerText = show.StarRatingSystem[j];
                        mstarrating.AppendChild(msystem);
                    }
                    item.AppendChild(mstarrating);
                }
            }

            // ################## review :
            if (show.Review != null)
            {
                XmlElement review = m_xtarget.CreateElement("review");
                review.SetAttribute("type", "text");
                // The review is written with type "text" and the given source beside the review
                // text.
                review.SetAttribute("source", show.ReviewSource);
                review.InnerText = show.Review;
                item.AppendChild(review);
            }
           
            #endregion
       
        } // online show insert  
        
        // ############################################ CORRECTIONAL METHODS #############################
        // correct starttime when overlapping to channel before (used in postcommonautocall)
        public void CorrectShowTime(XmlNode show, string which, string timestring, Config config)
        {
            // beware : only corrects the first item found .... !
            string channel = show.Attributes["channel"].InnerText;
            // The stamps are cut to twelve characters to match the same way as in Remove(XmlNode).
            string start = show.Attributes["start"].InnerText.Substring(0, 12);
            string stop = show.Attributes["stop"].InnerText.Substring(0, 12);
            string msg = "";
            Utils u = new Utils(config, true); // don't print to log
            // we assume one single programme[] found !
            XmlNode prog = m_xtarget.SelectSingleNode("/tv/programme[substring(@start,1,12) = " + start + " and substring(@stop,1,12) = " + stop + " and @channel = \"" + channel + "\"]");
            if (prog != null)
            {
                // Only "start" and "stop" change anything; any other value of which leaves the
                // programme as it was. The new stamp is stored whole, not cut to twelve
                // characters.
                switch (which)
                {
                    case "start":
                        prog.Attributes["start"].Value = timestring;
                        // The warning shows the new time in the current culture's short time
                        // pattern ("t").
                        msg = "WARNING : show starts before " + u.ConvertToTime(timestring,true,null).ToString("t") + "!! ";
                        u.Log("      show time truncated of show " + prog["title"].InnerText);
                        // The warning is put in front of the description, which is added if
                        // missing. The programme must have a title child, or that indexer throws.
                        AddDescIfMissing(prog);
                        prog["desc"].InnerText = msg + prog["desc"].InnerText;                       
                        string s = prog["desc"].InnerText;
                        break;
                    case "stop":
                        prog.Attributes["stop"].Value = timestring;
                        msg = "WARNING : show ends after " + u.ConvertToTime(timestring, true, null).ToString("t") + "!! ";
                        u.Log("      show time truncated of show " + prog["title"].InnerText);
                        AddDescIfMissing(prog);
                        prog["desc"].InnerText = msg + prog["desc"].InnerText;
                        string s2 = prog["desc"].InnerText;
                        break;
                } 
            } 
        }

        /// <summary>
        /// Makes sure prog["desc"] exists before CorrectShowTime prepends its warning to it.
        /// </summary>
        private void AddDescIfMissing(XmlNode prog)
        {
            if (prog["desc"] == null)
            {
                XmlElement desc = m_xtarget.CreateElement("desc");
                // The empty desc goes after the last title or sub-title. If there is neither,
                // SelectSingleNode returns null and InsertAfter puts the desc first.
                prog.InsertAfter(desc, prog.SelectSingleNode("(title | sub-title)[last()]"));
            }
        }

        /// <summary>
        /// Removes every programme of the channel; the channel element itself stays.
        /// </summary>
        public void Remove(string channel) 
        {
            XmlNodeList progs = m_xtarget.SelectNodes("/tv/programme[@channel = \"" + channel + "\"]");
            foreach (XmlNode prog in progs)
            {
                // m_xtarget["tv"] is the root element, looked up by name.
                m_xtarget["tv"].RemoveChild(prog);
            }
        }

        /// <summary>
        /// Removes only the first programme whose channel and twelve-character start and stop
        /// prefixes match the given node; when nothing matches, it does nothing.
        /// </summary>
        public void Remove(XmlNode show)
        {
            string channel = show.Attributes["channel"].InnerText;
            string start = show.Attributes["start"].InnerText.Substring(0, 12);
            string stop = show.Attributes["stop"].InnerText.Substring(0, 12);
            XmlNode prog = m_xtarget.SelectSingleNode("/tv/programme[substring(@start,1,12) = " + start + " and substring(@stop,1,12) = " + stop + " and @channel = \"" + channel + "\"]");
            if (prog != null)
            {
                m_xtarget["tv"].RemoveChild(prog);
            }
        }
        // ############################################ WRITE XMLTV METHODS #############################
        public bool Write()
        {
            // NotPossible starts true and turns false only after a full write, so the method
            // returns true on failure.
            bool NotPossible = true;
            bool firstTimeWarn = false;
            Stopwatch sp = new Stopwatch();
            // Any exception is caught and the write is tried again at once, with no pause, until
            // it succeeds or 30 seconds have passed; the console warning is printed only once.
            do
            {
                // Calling Start on a stopwatch that is already running has no effect, so the
                // elapsed time counts from the first attempt.
                sp.Start();
                try
                {
                    // version 1.2 added next two lines
                    string directorypath = System.IO.Path.GetDirectoryName(m_xfile);                
                    // A missing folder is created first. A bare file name has no directory part,
                    // so nothing is created for it.
                    if (!string.IsNullOrEmpty(directorypath) && !Directory.Exists(directorypath)) Directory.CreateDirectory(directorypath); 

                    XmlTextWriter xt = new XmlTextWriter(m_xfile, Encoding.UTF8);
                    xt.Formatting = Formatting.Indented;
                    // The XML declaration is written by hand as a processing instruction before
                    // the document.
                    xt.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
                    m_xtarget.WriteTo(xt);
                    xt.Close();
                    NotPossible = false;
                }
                catch
                {
                    if (!firstTimeWarn)
                    {
                        Console.WriteLine("\ncannot access " + m_xfile);
                        Console.WriteLine("file in use by an other process!");
                        Console.WriteLine("will retry for 30 seconds");
                        firstTimeWarn = true;
                    }
                }
            } 
            while ((NotPossible) && (sp.ElapsedMilliseconds < 30000) ); // 209-06-09: changed from 1 to 30 seconds
            sp.Stop();
            if (NotPossible)
            {
                // 2010-10-09: keep running and presume there are more channels to handle, so no stop application here
                Console.WriteLine("\ngiving up writing to " + m_xfile);
                Console.WriteLine("channel not updated!!");
            }
            return NotPossible;
        } 
        public void Write(string test)
        {
            // The name is everything before the first '.', plus "-" + test + ".xml": "guide.xml"
            // with test "a" gives "guide-a.xml". A dot in a folder name cuts the path there. This
            // overload does not retry, so errors reach the caller.
            string newfile = m_xfile.Split('.')[0] + "-" + test + ".xml";
            XmlTextWriter xt = new XmlTextWriter(newfile, Encoding.UTF8);
            xt.Formatting = Formatting.Indented;
            xt.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
            m_xtarget.WriteTo(xt);
            xt.Close();
        }

        /// <summary>
        /// Writes an XDocument to file
        /// </summary>
        /// <param name="file">fullfilepath</param>
        /// <param name="xdoc">xdoc</param>
        /// <param name="processinginstructions">bool whether the ?xlm encoding should be written to file</param>
        /// <returns>true if writing was not possible</returns>
        public bool Write(string file, XmlDocument xdoc, bool processinginstructions) 
        {
            bool NotPossible = true;
            bool firstTimeWarn = false;
            Stopwatch sp = new Stopwatch();
            do
            {
                sp.Start();
                try
                {
                    // version 1.2 added next two lines
                    string directorypath = System.IO.Path.GetDirectoryName(file);
                    // A missing folder is created just as in Write().
                    if (!string.IsNullOrEmpty(directorypath) && !Directory.Exists(directorypath)) Directory.CreateDirectory(directorypath);

                    XmlTextWriter xt = new XmlTextWriter(file, Encoding.UTF8);
                    xt.Formatting = Formatting.Indented;
                    if (processinginstructions)
                    { xt.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\""); }
                    xdoc.WriteTo(xt);
                    xt.Close();
                    NotPossible = false;
                }
                catch
                {
                    if (!firstTimeWarn)
                    {
                        Console.WriteLine("\ncannot access " + file);
                        Console.WriteLine("file in use by an other process!");
                        Console.WriteLine("will retry for 30 seconds");
                        firstTimeWarn = true;
                    }
                }
            }
            while ((NotPossible) && (sp.ElapsedMilliseconds < 30000)); // 209-06-09: changed from 1 to 30 seconds
            // The message below is the only report of a failure beyond the return value.
            sp.Stop();
            if (NotPossible)
            {
                // 2010-10-09: keep running and presume there are more channels to handle, so no stop application here
                Console.WriteLine("\ngiving up writing to " + file);
                Console.WriteLine("channel not updated!!");
            }
            return NotPossible;
        }
        // ############################################ END METHODS #############################
    }

 
}
