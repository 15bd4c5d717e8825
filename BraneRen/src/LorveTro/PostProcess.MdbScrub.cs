/*
 * Builds the scrub inputs for an mdb lookup and pulls show ids, episode ids, temporary values and
 * follow-up urls out of the fetched pages. Convert2Scrub turns each ini string array into a scrub
 * pattern, and as a side effect it picks the source page, fetching it on first use. The methods
 * share instance state: every conversion sets m_actualpage, and the next GetMultiElement or
 * GetElements call reads it, so conversion must always come before extraction. GetMdbUrls
 * assembles the url strings and marks a url invalid when Expand left a quoted placeholder in it;
 * Convert2Scrub then declines to fetch that page. After each extraction step, SelectedOperations
 * picks the ini operations that touch the affected elements, plus every loop operation, and passes
 * them to ScrubOperations.
 */
using System;
using System.Collections.Generic;

namespace LorveTro
{
    partial class PostProcess
    {
        public partial class MdbScrub
        {
            public void GetMdbUrls(MdbIni mi)
            {
                // Reset first so that a null ini entry leaves its url empty instead of keeping the
                // value from a previous run.
                m_urlp1 = "";
                m_urlp2 = "";
                m_urlp3 = "";
                m_urlp4 = "";
                m_urlp5 = "";
                m_urlp6 = "";
                m_urlp7 = "";
                m_urlp8 = "";
                if (mi.UrlMdbP1 != null) 
                {
                    // Convert2Scrub drops index 1 of the entry, the page selector, and expands the
                    // rest. m_convertedscrubstring is a shared field that each conversion
                    // overwrites.
                    m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP1);
                    foreach (String b in m_convertedscrubstring)
                    {
                        // The test is case-sensitive and matches anywhere in the part, so any part
                        // with "url" inside it is skipped, not only a bare label.
                        if (! b.Contains("url")) m_urlp1 += b;
                    }
                }
                // Entries 2 to 8 repeat the same steps, each into its own m_urlpN field.
                if (mi.UrlMdbP2 != null) 
                {
                    m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP2);
                    foreach (String b in m_convertedscrubstring)
                    {
                        if (! b.Contains("url")) m_urlp2 += b;
                    }
                }
                if (mi.UrlMdbP3 != null) 
                {
                    m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP3);
                    foreach (String b in m_convertedscrubstring)
                    {
                        if (! b.Contains("url")) m_urlp3 += b;
                    }
                 }
                if (mi.UrlMdbP4 != null) 
                {
                    m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP4);
                    foreach (String b in m_convertedscrubstring)
                    {
                        if (! b.Contains("url")) m_urlp4 += b;
                    }
                }
                if (mi.UrlMdbP5 != null) 
                {
                    m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP5);
                    foreach (String b in m_convertedscrubstring)
                    {
                        if (! b.Contains("url")) m_urlp5 += b;
                    }
                 }
                if (mi.UrlMdbP6 != null) 
                {
                    m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP6);
                    foreach (String b in m_convertedscrubstring)
                    {
                        if (! b.Contains("url")) m_urlp6 += b;
                    }
                }
                if (mi.UrlMdbP7 != null) 
                {
                    m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP7);
                    foreach (String b in m_convertedscrubstring)
                    {
                        if (! b.Contains("url")) m_urlp7 += b;
                    }
                }
                if (mi.UrlMdbP8 != null) 
                {
                    m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP8);
                    foreach (String b in m_convertedscrubstring)
                    {
                        if (! b.Contains("url")) m_urlp8 += b;
                    }
                }
                //Force scrubbing operations to remove the url_mdb before scrubbing
                String[] elements = { "url_mdb_p1", "url_mdb_p2", "url_mdb_p3", "url_mdb_p4", "url_mdb_p5", 
                                            "url_mdb_p6", "url_mdb_p7", "url_mdb_p8", "mdb_temp_1", "mdb_temp_2",
                                            "mdb_temp_3", "mdb_temp_4", "mdb_temp_5", "mdb_temp_6" };
                // Operations run only when the ini defines any. The selection covers the eight url
                // elements, the six temp elements and every loop operation.
                if (mdbini.Operations.Count > 0) scrub.ScrubOperations(SelectedOperations(elements), "mdb", false, false);

                //validate the urls and remove any containing any of these tokens
                m_urlp1valid = !m_urlp1.Contains("'show_id'") && !m_urlp1.Contains("'mdb_show_id'") && !m_urlp1.Contains("'episode_id'") && !m_urlp1.Contains("'mdb_episode_id'");
                m_urlp2valid = !m_urlp2.Contains("'show_id'") && !m_urlp2.Contains("'mdb_show_id'") && !m_urlp2.Contains("'episode_id'") && !m_urlp2.Contains("'mdb_episode_id'");
                m_urlp3valid = !m_urlp3.Contains("'show_id'") && !m_urlp3.Contains("'mdb_show_id'") && !m_urlp3.Contains("'episode_id'") && !m_urlp3.Contains("'mdb_episode_id'");
                m_urlp4valid = !m_urlp4.Contains("'show_id'") && !m_urlp4.Contains("'mdb_show_id'") && !m_urlp4.Contains("'episode_id'") && !m_urlp4.Contains("'mdb_episode_id'");
                m_urlp5valid = !m_urlp5.Contains("'show_id'") && !m_urlp5.Contains("'mdb_show_id'") && !m_urlp5.Contains("'episode_id'") && !m_urlp5.Contains("'mdb_episode_id'");
                m_urlp6valid = !m_urlp6.Contains("'show_id'") && !m_urlp6.Contains("'mdb_show_id'") && !m_urlp6.Contains("'episode_id'") && !m_urlp6.Contains("'mdb_episode_id'");
                m_urlp7valid = !m_urlp7.Contains("'show_id'") && !m_urlp7.Contains("'mdb_show_id'") && !m_urlp7.Contains("'episode_id'") && !m_urlp7.Contains("'mdb_episode_id'");
                m_urlp8valid = !m_urlp8.Contains("'show_id'") && !m_urlp8.Contains("'mdb_show_id'") && !m_urlp8.Contains("'episode_id'") && !m_urlp8.Contains("'mdb_episode_id'");
            }//GetMdbUrls

            /// <summary>
            /// Returns the ini operations whose name equals one of the given elements, plus every
            /// operation whose name starts with "loop". The name is the text before the first '.'.
            /// Results are re-keyed 0, 1, 2… in the order mdbini.Operations enumerates them.
            /// Example: {5:"show_id.a", 6:"title.b", 7:"loop.c"}, with elements containing
            /// "show_id", gives {0:"show_id.a", 1:"loop.c"}.
            /// </summary>
            public Dictionary<int, String> SelectedOperations(String[] elements)
            {
                Dictionary<int, String> selops = new Dictionary<int, String>();
                int i = 0;
                foreach (KeyValuePair<int, string> op in mdbini.Operations)
                {
                    // An operation string without a '.' yields its whole text as the name.
                    String opname = op.Value.Split(new char[] { '.' })[0];
                    //check for an operation that uses the same element as 'element' or a loop
                    foreach (String elmnt in elements)
                    {
                        // The loop test sits inside the element loop, so it can only match when
                        // elements is non-empty. The break adds each operation at most once, even
                        // when it would match several elements.
                        if (opname == elmnt || opname.StartsWith("loop"))
                        {
                            selops.Add(i, op.Value);
                            i++;
                            break;
                        }
                    }
                }
                return selops;
            }//SelectedOperations

            /// <summary>
            /// Extracts the show ids from the current page into m_showid as a '|'-separated list
            /// with empty entries removed.
            /// </summary>
            public void GetShowID(MdbIni mi)
            {
                m_showid = "";
                // Convert2DictScrub must run before GetMultiElement because the conversion sets
                // m_actualpage. The page chosen is the one named by the last entry the conversion
                // enumerates.
                m_convertedscrubdict = Convert2DictScrub(mi.MdbShowId);
                scrub.ElementName = "Show_Id";
                m_showid = scrub.GetMultiElement(m_actualpage, m_convertedscrubdict);

                String[] elements = { "show_id","mdb_temp_1","mdb_temp_2","mdb_temp_3","mdb_temp_4","mdb_temp_5","mdb_temp_6" };
                // Runs the operations for show_id and the six temp elements, plus loop operations,
                // before the ids are split.
                if (mdbini.Operations.Count > 0) scrub.ScrubOperations(SelectedOperations(elements), "mdb", false, false);

                // Pipes in fetched pages were already replaced with "!?!?!" in Convert2Scrub, so
                // page text carries no '|' into this split. The pieces are then passed through
                // Program.utils.RemoveDuplicates.
                m_showids = Program.utils.RemoveDuplicates(m_showid.Split(new Char[] { '|' }), "equal", 100, false, "all");

                m_showid = "";
                // Rejoins the ids, skipping empty ones, so no leading, trailing or doubled
                // separators remain. Example: {"12", "", "34"} becomes "12|34".
                foreach (String mdbshowid in m_showids)
                {
                    if (mdbshowid != "")
                    {
                        if (m_showid == "")
                        {
                            m_showid = mdbshowid;
                        }
                        else
                        {
                            m_showid = m_showid + "|" + mdbshowid;
                        }
                    }
                }
            }//GetShowID

            /// <summary>
            /// Extracts the episode id and up to six temporary values, each from the page its own
            /// converted entry selects, then runs the matching operations. Unlike m_mdbepisodeid,
            /// the m_mdbtemp_N fields are not cleared here, so new values are appended after
            /// whatever they already hold.
            /// </summary>
            public void GetEpisodeID(MdbIni mi)
            {
                m_mdbepisodeid = "";
                // A null episode-id entry leaves m_mdbepisodeid empty. The temp values below are
                // still collected.
                if (mi.MdbEpisodeId != null)
                {
                    m_convertedscrubdict = Convert2DictScrub(mi.MdbEpisodeId);
                    scrub.ElementName = "Epsode_Id";
                    m_mdbepisodeid = scrub.GetMultiElement(m_actualpage, m_convertedscrubdict);
                }
                if (mi.MdbTemp_1 != null)
                {
                    foreach (KeyValuePair<int, string[]> kvp in mi.MdbTemp_1)
                    {
                        // Each temp entry is converted separately, so each one can name its own
                        // page. m_actualpage is switched per entry before GetElements reads it.
                        m_convertedscrubstring = Convert2Scrub(kvp.Value);
                        scrub.ElementName = "mdb_temp_1";
                        // Values are joined with '|', and the next line strips the separator added
                        // before the first value. Example: starting from "", result "a" gives "|a"
                        // → "a", and a following "b" gives "a|b". If the first result is empty,
                        // "|" becomes "" and a following "b" ends as "b".
                        m_mdbtemp_1 = m_mdbtemp_1 + "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbtemp_1.StartsWith("|")) m_mdbtemp_1 = m_mdbtemp_1.Substring(1); //remove potential leading |
                    }
                }
                // Temps 2 to 6 follow the same pattern, each with its own field and element name.
                if (mi.MdbTemp_2 != null)
                {
                    foreach (KeyValuePair<int, string[]> kvp in mi.MdbTemp_2)
                    {
                        m_convertedscrubstring = Convert2Scrub(kvp.Value);
                        scrub.ElementName = "mdb_temp_2";
                        m_mdbtemp_2 = m_mdbtemp_2 + "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbtemp_2.StartsWith("|")) m_mdbtemp_2 = m_mdbtemp_2.Substring(1); //remove potential leading |
                    }
                }
                if (mi.MdbTemp_3 != null)
                {
                    foreach (KeyValuePair<int, string[]> kvp in mi.MdbTemp_3)
                    {
                        m_convertedscrubstring = Convert2Scrub(kvp.Value);
                        scrub.ElementName = "mdb_temp_3";
                        m_mdbtemp_3 = m_mdbtemp_3 + "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbtemp_3.StartsWith("|")) m_mdbtemp_3 = m_mdbtemp_3.Substring(1); //remove potential leading |
                    }
                }
                if (mi.MdbTemp_4 != null)
                {
                    foreach (KeyValuePair<int, string[]> kvp in mi.MdbTemp_4)
                    {
                        m_convertedscrubstring = Convert2Scrub(kvp.Value);
                        scrub.ElementName = "mdb_temp_4";
                        m_mdbtemp_4 = m_mdbtemp_4 + "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbtemp_4.StartsWith("|")) m_mdbtemp_4 = m_mdbtemp_4.Substring(1); //remove potential leading |
                    }
                }
                if (mi.MdbTemp_5 != null)
                {
                    foreach (KeyValuePair<int, string[]> kvp in mi.MdbTemp_5)
                    {
                        m_convertedscrubstring = Convert2Scrub(kvp.Value);
                        scrub.ElementName = "mdb_temp_5";
                        m_mdbtemp_5 = m_mdbtemp_5 + "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbtemp_5.StartsWith("|")) m_mdbtemp_5 = m_mdbtemp_5.Substring(1); //remove potential leading |
                    }
                }
                if (mi.MdbTemp_6 != null)
                {
                    foreach (KeyValuePair<int, string[]> kvp in mi.MdbTemp_6)
                    {
                        m_convertedscrubstring = Convert2Scrub(kvp.Value);
                        scrub.ElementName = "mdb_temp_6";
                        m_mdbtemp_6 = m_mdbtemp_6 + "|" + scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbtemp_6.StartsWith("|")) m_mdbtemp_6 = m_mdbtemp_6.Substring(1); //remove potential leading |
                    }
                }
                String[] elements = { "mdb_episode_id", "mdb_temp_1","mdb_temp_2","mdb_temp_3","mdb_temp_4","mdb_temp_5","mdb_temp_6" };
                // Runs the operations for mdb_episode_id and the temp elements, plus loop
                // operations, after all values are collected.
                if (mdbini.Operations.Count > 0) scrub.ScrubOperations(SelectedOperations(elements), "mdb", false, false);
            }//GetEpisodeID

            /// <summary>
            /// Converts every entry of an ini dictionary with Convert2Scrub, keeping its key. Each
            /// conversion may fetch a page and sets m_actualpage, so after the loop the selected
            /// page is the one named by the last entry enumerated.
            /// </summary>
            public Dictionary<int, String[]> Convert2DictScrub(Dictionary<int, String[]> sd)
            {
                Dictionary<int, String[]> scrubdict = new Dictionary<int, String[]>();

                foreach (KeyValuePair<int, String[]> sds in sd)
                {
                    scrubdict[sds.Key] = Convert2Scrub(sds.Value);
                }
                return scrubdict;
            }//Convert2DictScrub

            public String[] Convert2Scrub(String[] ss)
            {
                //converts the ini strings to string[] suitable for scrub wobbling
                String[] s = null;
                // A null input returns null without touching m_actualpage.
                if (ss != null)
                {
                    // Index 1 is the page selector and is not copied, so the result is one entry
                    // shorter than the input, and the input must hold at least two entries.
                    // Example: {"a", "p2", "show_id", "b"} gives {"a", Expand("show_id"), "b"} and
                    // sets m_actualpage to the p2 page.
                    s = new String[ss.Length - 1];
                    int si = 0;
                    for (int i = 0; i < ss.Length; i++)
                    {
                        if (i == 1) //this pattern will be identified
                        {
                            // A selector that matches no case leaves m_actualpage as the previous
                            // conversion set it.
                            switch (ss[1])
                            {
                                //Don't load the p1 page here,
                                //Since the adapt methos calls the retrieve of the complete url already.
                                case "primary":
                                    // The primary page is taken as already held in m_primarypage;
                                    // no fetch happens here.
                                    m_actualpage = m_primarypage;
                                    break;
                                case "p1": 
                                    // The page is fetched only while its cache is empty and
                                    // GetMdbUrls judged the url valid; after that the cached text
                                    // is reused. An invalid url leaves the cache as it was. A
                                    // GrabEngine of "wget" selects the wget fetcher; any other
                                    // value uses FetchHtmlPage.
                                    if (m_mdbp1 == "" && m_urlp1valid)
                                    {
                                        if (mdbini.GrabEngine != "wget") m_mdbp1 = grab.FetchHtmlPage(new String[] { mdbscrub.UrlP1 }, "mdb", siteini, null, ".", Program.config, Program.utils, true);
                                        else
                                            m_mdbp1 = grab.FetchHtmlPageWithWget(mdbscrub.UrlP1, false, siteini, ".", Program.config, "nobat"); 
                                    }
                                    // Pipes become "!?!?!" because '|' separates multiple results
                                    // later, as in GetShowID. The replacement contains no '|', so
                                    // repeating it on a cached page changes nothing.
                                    m_mdbp1 = m_mdbp1.Replace("|", "!?!?!");  //remove the |
                                    m_actualpage = m_mdbp1;
                                    break;
                                case "p2": 
                                    // p2 to p8 repeat the p1 steps, each with its own cache, url
                                    // and validity flag.
                                    if (m_mdbp2 == "" && m_urlp2valid)
                                    {
                                        if (mdbini.GrabEngine != "wget") m_mdbp2 = grab.FetchHtmlPage(new String[] { mdbscrub.UrlP2 }, "mdb", siteini, null, ".", Program.config, Program.utils, true);
                                        else
                                            m_mdbp2 = grab.FetchHtmlPageWithWget(mdbscrub.UrlP2, false, siteini, ".", Program.config, "nobat"); 
                                    }
                                    m_mdbp2 = m_mdbp2.Replace("|", "!?!?!");  //remove the |
                                    m_actualpage = m_mdbp2;
                                    break;
                                case "p3":
                                    if (m_mdbp3 == "" && m_urlp3valid)
                                    {
                                        if (mdbini.GrabEngine != "wget") m_mdbp3 = grab.FetchHtmlPage(new String[] { mdbscrub.UrlP3 }, "mdb", siteini, null, ".", Program.config, Program.utils, true);
                                        else
                                            m_mdbp3 = grab.FetchHtmlPageWithWget(mdbscrub.UrlP3, false, siteini, ".", Program.config, "nobat"); 
                                    }
                                    m_mdbp3 = m_mdbp3.Replace("|", "!?!?!");  //remove the |
                                    m_actualpage = m_mdbp3;
                                    break;
                                case "p4":
                                    if (m_mdbp4 == "" && m_urlp4valid)
                                    {
                                        if (mdbini.GrabEngine != "wget") m_mdbp4 = grab.FetchHtmlPage(new String[] { mdbscrub.UrlP4 }, "mdb", siteini, null, ".", Program.config, Program.utils, true);
                                        else
                                            m_mdbp4 = grab.FetchHtmlPageWithWget(mdbscrub.UrlP4, false, siteini, ".", Program.config, "nobat"); 
                                    }
                                    m_mdbp4 = m_mdbp4.Replace("|", "!?!?!");  //remove the |
                                    m_actualpage = m_mdbp4;
                                    break;
                                case "p5":
                                    if (m_mdbp5 == "" && m_urlp5valid)
                                    {
                                        if (mdbini.GrabEngine != "wget") m_mdbp5 = grab.FetchHtmlPage(new String[] { mdbscrub.UrlP5 }, "mdb", siteini, null, ".", Program.config, Program.utils, true);
                                        else
                                            m_mdbp5 = grab.FetchHtmlPageWithWget(mdbscrub.UrlP5, false, siteini, ".", Program.config, "nobat"); 
                                    }
                                    m_mdbp5 = m_mdbp5.Replace("|", "!?!?!");  //remove the |
                                    m_actualpage = m_mdbp5;
                                    break;
                                case "p6":
                                    if (m_mdbp6 == "" && m_urlp6valid)
                                    {
                                        if (mdbini.GrabEngine != "wget") m_mdbp6 = grab.FetchHtmlPage(new String[] { mdbscrub.UrlP6 }, "mdb", siteini, null, ".", Program.config, Program.utils, true);
                                        else
                                            m_mdbp6 = grab.FetchHtmlPageWithWget(mdbscrub.UrlP6, false, siteini, ".", Program.config, "nobat"); 
                                    }
                                    m_mdbp6 = m_mdbp6.Replace("|", "!?!?!");  //remove the |
                                    m_actualpage = m_mdbp6;
                                    break;
                                case "p7":
                                    if (m_mdbp7 == "" && m_urlp7valid)
                                    {
                                        if (mdbini.GrabEngine != "wget") m_mdbp7 = grab.FetchHtmlPage(new String[] { mdbscrub.UrlP7 }, "mdb", siteini, null, ".", Program.config, Program.utils, true);
                                        else
                                            m_mdbp7 = grab.FetchHtmlPageWithWget(mdbscrub.UrlP7, false, siteini, ".", Program.config, "nobat"); 
                                    }
                                    m_mdbp7 = m_mdbp7.Replace("|", "!?!?!");  //remove the |
                                    m_actualpage = m_mdbp7;
                                    break;
                                case "p8":
                                    if (m_mdbp8 == "" && m_urlp8valid)
                                    {
                                        if (mdbini.GrabEngine != "wget") m_mdbp8 = grab.FetchHtmlPage(new String[] { mdbscrub.UrlP8 }, "mdb", siteini, null, ".", Program.config, Program.utils, true);
                                        else
                                            m_mdbp8 = grab.FetchHtmlPageWithWget(mdbscrub.UrlP8, false, siteini, ".", Program.config, "nobat");
                                    }
                                    m_mdbp8 = m_mdbp8.Replace("|", "!?!?!");  //remove the |
                                    m_actualpage = m_mdbp8;
                                    break;
                            }
                        }
                        else
                        {
                            // Index 0 and indexes from 2 on are expanded and packed into s without
                            // gaps.
                            s[si] = Expand(ss[i]);
                            si++;
                        }
                    }
                }
                return s;
            }//Convert2Scrub

            /// <summary>
            /// Replaces a part that is exactly a token with the current value. "show_id" and
            /// "mdb_show_id" give ShowIds[m_mdbrun]; "episode_id" and "mdb_episode_id" give
            /// MdbEpisodeId. Text with a token embedded in it passes through unchanged.
            /// </summary>
            private String Expand(String part)
            {
                //some substitutions _not_ done in ini editor
                //- couldn't also be written like this to ini file, since issues with ini reader
                //  replacements available: show_id, episode_id
                String s = part;
                bool hadmdbstring = false;

                switch (part)
                {
                    case "show_id":
                        s = ShowIds[m_mdbrun];
                        hadmdbstring = true;
                        break;
                    case "mdb_show_id":
                        s = ShowIds[m_mdbrun];
                        hadmdbstring = true;
                        break;
                    case "episode_id":
                        s = MdbEpisodeId;
                        hadmdbstring = true;
                        break;
                    case "mdb_episode_id":
                        s = MdbEpisodeId;
                        hadmdbstring = true;
                        break;
                }
                // When a token resolves to an empty string, the token comes back wrapped in single
                // quotes, e.g. "episode_id" → "'episode_id'". These quoted forms are exactly what
                // GetMdbUrls looks for to mark a url invalid. An empty part that is not a token
                // stays empty.
                if (s == "")
                {
                    if (!hadmdbstring) 
                    	s = part;
                    else if (part != "")
						s = "'" + part + "'";
                }
                return s;
            }//Expand
        }//MdbScrub
    }
}
