/*
 * Scrubs the show ids, the titles and the episode id from web pages, along with every IMdbElements
 * property marked TempElement, and then passes a filtered slice of the configured operations to
 * the shared PostProcess.scrub. Convert2Scrub turns each configured definition into scrub
 * arguments. It also sets m_actualpage to the primary page or to one of eight cached pages,
 * fetching a cached page on its first use. The getters then extract from m_actualpage into
 * m_showid or m_mdb, so conversion has to come before extraction. SelectedOperations cuts the
 * primarysearch, match or getelements block out of PostProcess.mdbini.Operations and keeps only
 * the operations on the wanted elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.XPath;
using System.Reflection;

using FENRIREL.Common.Extentions;
using FENRIREL.Common;


namespace BraneRen
{
    partial class PostProcess
    {
        public partial class MdbScrub
        {
            #region Operation extension methodes

            /// <summary>
            /// Returns the operations for one scope, re-keyed from 0, keeping only those whose
            /// element is in elements or starts with "loop". The block for a scope comes from its
            /// own index range in ScopeList. When that range is absent, the block is inferred from
            /// the gap left by the neighbouring blocks, which lie in the order primarysearch,
            /// match, getelements.
            /// </summary>
            public Dictionary<int, string> SelectedOperations(List<string> elements,string scope)
            { 
                // Starts empty, then is either replaced by a block dictionary or filled by one of
                // the fallback loops below.
                Dictionary<int, string> selectedoperations = new Dictionary<int, string>();
                bool selected = false;
                bool pass = false;
                // For each block this keeps its copied operations (keyed from 0), its first and
                // last index in Operations, and whether it was configured; -1 marks an unset
                // bound.
                Dictionary<int, string> newps1 = new Dictionary<int, string>();
                int ps1end = -1;
                bool ps1exists = false;
                Dictionary<int, string> newmatch = new Dictionary<int, string>();
                int matchstart = -1;
                int matchend = -1;
                bool matchexists = false;
                Dictionary<int, string> neweles = new Dictionary<int, string>();
                int elestart = -1;
                int eleend = -1;
                bool eleexists = false;

                   // Copies each configured block out of Operations. A block runs from the first
                   // to the last index in its list, so the list is taken as ascending, and every
                   // index in between must exist in Operations.
                   foreach (KeyValuePair<string, List<int>> scopelist in PostProcess.mdbini.ScopeList)
                   {
                       switch (scopelist.Key)
                       {
                           case "primarysearch":
                               if (scopelist.Value.Count > 0)
                               {
                                   ps1exists = true;
                                   int ps1 = scopelist.Value.First();
                                   ps1end = scopelist.Value.Last();

                                   // pos re-keys the copy from 0, so operations 4..6 become keys
                                   // 0..2.
                                   int pos = 0;
                                   for (int ps1loop = ps1; ps1loop <= ps1end; ps1loop++)
                                   {
                                       newps1.Add(pos, PostProcess.mdbini.Operations[ps1loop]);
                                       pos += 1;
                                   }
                                   pass = true;
                               }
                               break;

                           case "match":
                               if (scopelist.Value.Count > 0)
                               {
                                   matchexists = true;
                                   matchstart = scopelist.Value.First();
                                   matchend = scopelist.Value.Last();
                                   int pos = 0;
                                   for (int matchloop = matchstart; matchloop <= matchend; matchloop++)
                                   {
                                       newmatch.Add(pos, PostProcess.mdbini.Operations[matchloop]);
                                       pos += 1;
                                   }
                                   pass = true;
                               }
                               break;
                           case "getelements":
                               if (scopelist.Value.Count > 0)
                               {
                                   eleexists = true;
                                   elestart = scopelist.Value.First();
                                   eleend = scopelist.Value.Last();
                                   int pos = 0;
                                   for (int eleloop = elestart; eleloop <= eleend; eleloop++)
                                   {
                                       neweles.Add(pos, PostProcess.mdbini.Operations[eleloop]);
                                       pos += 1;
                                   }
                                   pass = true;
                               }
                               break;

                           // noscope clears pass only when it covers every operation; a partial
                           // noscope list changes nothing. Because pass is reset here, the key
                           // order of ScopeList decides the outcome when noscope and a block both
                           // appear.
                           case "noscope":
                               if (scopelist.Value.Count == PostProcess.mdbini.Operations.Count)
                               {
                                   pass = false;
                               }
                               break;
                       }
                   }
                   
                   // With no block configured, the Operations dictionary itself becomes the
                   // selection, not a copy of it.
                   if (!pass)
                   {
                       selectedoperations = PostProcess.mdbini.Operations;
                   }

                   // A scope with no block of its own takes the operations lying outside the
                   // configured blocks on its side. primarysearch takes everything before the next
                   // block, and getelements takes everything after the previous one.
                   switch (scope)
                   {
                       case "primarysearch":
                           // If neither match nor getelements exists either, no block was
                           // configured, and selectedoperations still holds all of Operations from
                           // the step above.
                           if (ps1exists)
                           {
                               selectedoperations = newps1;  
                           }
                           else
                               if (matchexists)
                               {
                                   int pos = 0;
                                   // Takes operations 0..matchstart-1, which is everything in
                                   // front of the match block.
                                   for (int loop = 0; loop < matchstart; loop++)
                                   {
                                       selectedoperations.Add(pos, PostProcess.mdbini.Operations[loop]);
                                       pos += 1;
                                   }
                               }
                               else
                                   if (eleexists)
                                   {
                                       int pos = 0;
                                       for (int loop = 0; loop < elestart; loop++)
                                       {
                                           selectedoperations.Add(pos, PostProcess.mdbini.Operations[loop]);
                                           pos += 1;
                                       }
                                   }
                           break;
                       case "match":
                           if (matchexists)
                           {
                               selectedoperations = newmatch;
                           }
                           else
                               if (ps1exists && eleexists)
                               {
                                   int pos = 0;
                                   // For example, primarysearch at 0..2 and getelements at 6..9
                                   // give match the operations 3..5 as keys 0..2.
                                   for (int loop = ps1end + 1; loop < elestart; loop++)
                                   {
                                       selectedoperations.Add(pos, PostProcess.mdbini.Operations[loop]);
                                       pos += 1;
                                   }
                               }
                               else
                                   if (!ps1exists && eleexists)
                                   {
                                       int pos = 0;
                                       for (int loop = 0; loop < elestart; loop++)
                                       {
                                           selectedoperations.Add(pos, PostProcess.mdbini.Operations[loop]);
                                           pos += 1;
                                       }
                                   }
                                   else
                                       if (ps1exists)
                                       {
                                           int pos = 0;
                                           // With only primarysearch configured, match gets every
                                           // operation after it up to the end.
                                           for (int loop = ps1end + 1; loop < PostProcess.mdbini.Operations.Count; loop++)
                                           {
                                               selectedoperations.Add(pos, PostProcess.mdbini.Operations[loop]);
                                               pos += 1;
                                           }
                                       }
                           break;
                       case "getelements":
                          if (eleexists)
                           {
                               selectedoperations = neweles;
                           }
                          else
                              if (matchexists)
                              {
                                  int pos = 0;
                                  // getelements without its own block starts after match if match
                                  // exists, otherwise after primarysearch; with match at 3..5 and
                                  // 10 operations it gets 6..9.
                                  for (int loop = matchend + 1; loop < PostProcess.mdbini.Operations.Count; loop++)
                                  {
                                      selectedoperations.Add(pos, PostProcess.mdbini.Operations[loop]);
                                      pos += 1;
                                  }
                              }
                              else
                                  if (ps1exists)
                                  {
                                      int pos = 0;
                                      for (int loop = ps1end + 1; loop < PostProcess.mdbini.Operations.Count; loop++)
                                      {
                                          selectedoperations.Add(pos, PostProcess.mdbini.Operations[loop]);
                                          pos += 1;
                                      }
                                  }
                          break;
                   }

                  //Check on elements
                    Dictionary<int, string> scrubops = new Dictionary<int, string>();
                      // elepos re-keys the kept operations from 0, so the result has no gaps where
                      // operations were filtered out.
                      int elepos = 0;
                      foreach (KeyValuePair<int, string> op in selectedoperations)
                      {
                          selected = false;
                          // The element is the text before the first '.', so "mdb_title.abc" gives
                          // "mdb_title"; an operation with no '.' uses its whole text.
                          string ele = op.Value.Split(new char[] { '.' })[0];

                          foreach (string inele in elements)
                          {
                              if (ele == inele)
                              {     // The operation is including an element registered as needed
                                  selected = true;
                                  break;
                              }
                              else
                              {
                                  // The "loop" test runs only inside this loop, so an empty
                                  // elements list keeps no operation, loop operations included.
                                  if (ele.StartsWith("loop"))
                                  {     // A dynamic loop operation created because one operation is using a '|' as parameter seperator
                                      selected = true;
                                      break;
                                  }
                              }

                          }

                          if (selected)
                          {     // Becauce the operation content one element the operation is added to the operationlist
                              scrubops.Add(elepos, op.Value);
                              elepos += 1;
                          }
                      }
                   return scrubops;

            }  
            #endregion

            /// <summary>
            /// Scrubs one title per configured title definition and then runs the "match"
            /// operations on each; every definition fills one slot.
            /// </summary>
            private string[] GetTitles(MdbIni mi) 
            {
                // Holds one slot per title definition; the slots after an early break stay null.
                string[] titles = new string[mi.Mdb.title.Count];
                int titlenr = 0;
                // With no title definitions, a placeholder of two empty parts is added to the
                // config itself. That gives one pass on whatever page m_actualpage already holds,
                // and later calls see the placeholder too.
                if (mi.Mdb.title.Count == 0)
                {
                    mi.Mdb.title.Add(0, (new string[] { "", "" }));
                    titles = new string[mi.Mdb.title.Count];
                }
                foreach (KeyValuePair<int, string[]> mdb in mi.Mdb.title)
                {
                    // This also switches m_actualpage to the page the definition names, so it must
                    // run before the error check and the GetElements call.
                    m_convertedscrubstring = Convert2Scrub(mdb.Value);
                    // When the chosen page holds this error text, the current show id is logged as
                    // invalid and no further titles are scrubbed.
                    if (m_actualpage == "The remote server returned a ProtocolError")
                    {
                        Log.LogLine(Log.Lvl.Debug, "--> " + PostProcess.mdbscrub.ShowIds[MdbRun] + " not a valid ShowId!", true, Log.OutputType.All);
                        break;
                    }
                    PostProcess.scrub.ElementName = "MdbTitle";
                    m_mdb.title = PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);

                    if (PostProcess.mdbini.Operations.Count > 0)
                    {
                        // Limits the operations to the match scope and to mdb_title, plus "mdb_"
                        // followed by each IMdbElements property marked TempElement.
                        List<string> elements = (new List<string>() { "mdb_title" }).Concat
                                (from p in typeof(IMdbElements<string>).GetProperties()
                                 where p.GetPublicCustomAttributes(false).Any(a => a is TempElement)
                                 select "mdb_" + p.Name).ToList();
                        PostProcess.scrub.ScrubOperations(SelectedOperations(elements, "match"), "mdb", false, false);
                    }
                    // Reads m_mdb.title only after the operations, so the slot gets whatever value
                    // it holds once they have run.
                    titles[titlenr] = m_mdb.title;
                    titlenr += 1;
                }
                return titles;
            }
            /// <summary>
            /// Scrubs every show id definition into m_showid and runs the primarysearch operations.
            /// It then de-duplicates the '|'-separated ids and rejoins the non-empty ones;
            /// m_showids keeps the de-duplicated array.
            /// </summary>
            public void GetShowID(MdbIni mi)
            {

                m_showid = "";
                // Converting every definition leaves m_actualpage on the page chosen by the last
                // one, and GetMultiElement reads from that page.
                m_convertedscrubdict = Convert2DictScrub(mi.MdbShowId);
                PostProcess.scrub.ElementName = "Show_Id";
                m_showid = PostProcess.scrub.GetMultiElement(m_actualpage, m_convertedscrubdict);
                if (PostProcess.mdbini.Operations.Count > 0)
                {
                    List<string> elements = (new List<string>() { "mdb_show_id" }).Concat
                                (from p in typeof(IMdbElements<string>).GetProperties()
                                 where p.GetPublicCustomAttributes(false).Any(a => a is TempElement)
                                 select "mdb_" + p.Name).ToList();
                    PostProcess.scrub.ScrubOperations(SelectedOperations(elements, "primarysearch"), "mdb", false, false);
                }


                // Splits the ids on '|' before de-duplicating. Any empty entries that survive,
                // such as the middle one from "12||34", are skipped by the loop below.
                m_showids = Utils.RemoveDuplicates(m_showid.Split(new char[] { '|' }), "equal", 100, false, "all", "keepfirst");
                m_showid = "";
                foreach (string sid in m_showids)
                {
                    if (sid != "")
                    {
                        if (m_showid == "")
                        {
                            m_showid = sid;
                        }
                        else
                        {
                            m_showid = m_showid + "|" + sid;
                        }
                    }
                }

            }

            /// <summary>
            /// Fills m_mdb.episode_id and every TempElement property of m_mdb from the pages, then
            /// runs the getelements operations over them.
            /// </summary>
            public void GetEpisodeID(MdbIni mi)
            {
                m_mdb.episode_id = "";
                // Without an episode_id definition, the value stays empty rather than null.
                if (mi.Mdb.episode_id != null)
                {
                    m_convertedscrubdict = Convert2DictScrub(mi.Mdb.episode_id);
                    PostProcess.scrub.ElementName = "Epsode_Id";
                    m_mdb.episode_id = PostProcess.scrub.GetMultiElement(m_actualpage, m_convertedscrubdict);
                }

                // Each IMdbElements property marked TempElement is scrubbed from the same-named
                // property on mi.Mdb, which must be a Dictionary<int, string[]>, into the
                // same-named string property on m_mdb.
                foreach (PropertyInfo item in typeof(IMdbElements<string>).GetProperties())
                {
                    foreach (Attribute attr in item.GetPublicCustomAttributes(false))
                    {
                        if (attr is TempElement)
                        {
                            PropertyInfo ii = mi.Mdb.GetType().GetProperty(item.Name);
                            PropertyInfo oi = m_mdb.GetType().GetProperty(item.Name);
                            foreach (KeyValuePair<int, string[]> elements in (Dictionary<int, string[]>)ii.GetValue(mi.Mdb, null))
                            {
                                m_convertedscrubstring = Convert2Scrub(elements.Value);
                                PostProcess.scrub.ElementName = "mdb_" + item.Name;
                                // The current value must be non-null, because ToString is called
                                // on it. Results from several definitions are appended with '|'.
                                string old = oi.GetValue(m_mdb, null).ToString();
                                string newi = PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                                oi.SetValue(m_mdb, old + "|" + newi, null);
                                // Dropping the leading '|' handles an empty start value: "" plus
                                // "x" gives "|x", stored as "x", while "x" plus "y" stays "x|y".
                                if (oi.GetValue(m_mdb, null).ToString().StartsWith("|"))
                                {
                                    oi.SetValue(m_mdb, oi.GetValue(m_mdb, null).ToString().Substring(1), null);
                                }
                            }
                            // Stops after the first TempElement attribute, so a property is never
                            // scrubbed twice.
                            break;
                        }
                    }
                }
  
                if (PostProcess.mdbini.Operations.Count > 0)
                {
                    List<string> elements = (new List<string>() { "mdb_episode_id" }).Concat
                                (from p in typeof(IMdbElements<string>).GetProperties()
                                 where p.GetPublicCustomAttributes(false).Any(a => a is TempElement)
                                 select "mdb_" + p.Name).ToList();
                    PostProcess.scrub.ScrubOperations(SelectedOperations(elements, "getelements"), "mdb", false, false);
                }


            }
            /// <summary>
            /// Converts each definition under the same key. Because every conversion can switch
            /// m_actualpage, the page left selected is the one named by the definition enumerated
            /// last.
            /// </summary>
            public Dictionary<int,string[]> Convert2DictScrub(Dictionary<int,string[]> sd)
            {
                var ssdict = new Dictionary<int, string[]>();
                foreach (var pair in sd)
                {
                    ssdict[pair.Key] = Convert2Scrub(pair.Value);
                }
                return ssdict;
            }
            /// <summary>
            /// Turns a definition into scrub arguments: element 1 names the source page and is
            /// removed, and every other element goes through Expand. So {"a","p2","b"} selects page
            /// p2 and returns {Expand("a"), Expand("b")}. A null definition returns null, and an
            /// empty array cannot be sized and throws.
            /// </summary>
            public string[] Convert2Scrub (string[] ss)
            {
                // Copies the mdb encoder setting into the site settings that FetchHtmlPage
                // receives below.
                PostProcess.siteini.Encoder[1] = PostProcess.mdbini.Encoder[1];
                string[] get = null;
                if (ss != null)
                {
                    get = new string[ss.Length - 1];
                    int i = 0;
                    for (int part = 0; part < ss.Length; part++)
                    {
                        if (part == 1)
                        {
                            // A page name not listed here leaves m_actualpage unchanged.
                            switch (ss[1])
                            {
                                case "primary":
                                    m_actualpage = m_primarypage;
                                    break;
                                case "p1":
                                    // Each page is fetched only while its cache is empty and its
                                    // URL flag is set. With the flag cleared the cache stays
                                    // empty, and the scrub then runs against an empty page.
                                    if (m_mdbp1 == "" && m_urlp1valid)
                                    {
                                        m_mdbp1 = grab.FetchHtmlPage(new string[] { PostProcess.mdbscrub.UrlP1 }, "mdb", PostProcess.siteini, PostProcess.mdbini.Dict_UrlMdbHeaders, ".", true);
                                    }

                                    // Replaces each '|' in the page with "!?!?!", so page text
                                    // cannot be confused with the '|' that joins multiple values
                                    // in this class. This runs on every selection, including
                                    // selections of an already cached page.
                                    m_mdbp1 = m_mdbp1.Replace("|", "!?!?!");
                                        m_actualpage = m_mdbp1;
                                    break;
                                case "p2":
                                        if (m_mdbp2 == "" && m_urlp2valid)
                                    {
                                            m_mdbp2 = grab.FetchHtmlPage(new string[] { PostProcess.mdbscrub.UrlP2 }, "mdb", PostProcess.siteini, PostProcess.mdbini.Dict_UrlMdbHeaders, ".", true);
                                    }

                                    m_mdbp2 = m_mdbp2.Replace("|", "!?!?!");
                                        m_actualpage = m_mdbp2;
                                    break;
                                case "p3":
                                        if (m_mdbp3 == "" && m_urlp3valid)
                                    {
                                            m_mdbp3 = grab.FetchHtmlPage(new string[] { PostProcess.mdbscrub.UrlP3 }, "mdb", PostProcess.siteini, PostProcess.mdbini.Dict_UrlMdbHeaders, ".", true);
                                    }

                                    m_mdbp3 = m_mdbp3.Replace("|", "!?!?!");
                                        m_actualpage = m_mdbp3;
                                    break;
                                case "p4":
                                        if (m_mdbp4 == "" && m_urlp4valid)
                                    {
                                            m_mdbp4 = grab.FetchHtmlPage(new string[] { PostProcess.mdbscrub.UrlP4 }, "mdb", PostProcess.siteini, PostProcess.mdbini.Dict_UrlMdbHeaders, ".", true);
                                    }

                                    m_mdbp4 = m_mdbp4.Replace("|", "!?!?!");
                                        m_actualpage = m_mdbp4;
                                    break;
                                case "p5":
                                        if (m_mdbp5 == "" && m_urlp5valid)
                                    {
                                            m_mdbp5 = grab.FetchHtmlPage(new string[] { PostProcess.mdbscrub.UrlP5 }, "mdb", PostProcess.siteini, PostProcess.mdbini.Dict_UrlMdbHeaders, ".", true);
                                    }

                                    m_mdbp5 = m_mdbp5.Replace("|", "!?!?!");
                                        m_actualpage = m_mdbp5;
                                    break;
                                case "p6":
                                        if (m_mdbp6 == "" && m_urlp6valid)
                                    {
                                            m_mdbp6 = grab.FetchHtmlPage(new string[] { PostProcess.mdbscrub.UrlP6 }, "mdb", PostProcess.siteini, PostProcess.mdbini.Dict_UrlMdbHeaders, ".", true);
                                    }

                                    m_mdbp6 = m_mdbp6.Replace("|", "!?!?!");
                                        m_actualpage = m_mdbp6;
                                    break;
                                case "p7":
                                        if (m_mdbp7 == "" && m_urlp7valid)
                                    {
                                            m_mdbp7 = grab.FetchHtmlPage(new string[] { PostProcess.mdbscrub.UrlP7 }, "mdb", PostProcess.siteini, PostProcess.mdbini.Dict_UrlMdbHeaders, ".", true);
                                    }

                                    m_mdbp7 = m_mdbp7.Replace("|", "!?!?!");
                                        m_actualpage = m_mdbp7;
                                    break;
                                case "p8":
                                        if (m_mdbp8 == "" && m_urlp8valid)
                                    {
                                            m_mdbp8 = grab.FetchHtmlPage(new string[] { PostProcess.mdbscrub.UrlP8 }, "mdb", PostProcess.siteini, PostProcess.mdbini.Dict_UrlMdbHeaders, ".", true);
                                    }

                                    m_mdbp8 = m_mdbp8.Replace("|", "!?!?!");
                                        m_actualpage = m_mdbp8;
                                    break;
                            }
                            // The page name is not copied into the result, so i trails part by one
                            // from here on.
                            continue;
                        }
                        get[i] = Expand(ss[part]);
                        i++;
                    }
                }
                return get;
            }

            /// <summary>
            /// Replaces an id placeholder with its current value, ignoring surrounding single
            /// quotes when matching the name. Any other part is returned as given, quotes included.
            /// </summary>
            string Expand(string part)
            {
                string nps = part;
                bool scrub = false;

                part = part.Trim(new char[] { '\'' });
                switch (part)
                {
                    case "show_id":
                        nps = ShowIds[m_mdbrun];
                        scrub = true;
                        break;
                    case "mdb_show_id":
                        nps = ShowIds[m_mdbrun];
                        scrub = true;
                        break;
                    case "mdb_episode_id":
                        nps = mdb.episode_id;
                        scrub = true;
                        break;                    
                }
                // An id placeholder whose value is empty comes back as the quoted name, so
                // mdb_episode_id with no episode id yields "'mdb_episode_id'"; an empty ordinary
                // part stays empty.
                if (nps == "")
                {
                    if (!scrub)
                        nps = part;
                    else
                    {
                        if (part != "")
                            nps = "'" + part + "'";
                    }
                }
                return nps;
            }
        }
    }
}
