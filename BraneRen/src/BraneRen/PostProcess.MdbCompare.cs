using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.Reflection;
using FENRIREL.Common;
using FENRIREL.common.xmltv;
using FENRIREL.Common.Extentions;

#pragma warning disable 1591

namespace BraneRen
{
  partial class PostProcess
  {
    public partial class MdbScrub
    {
      /// <summary>
      /// scrub title, sub-title, episode-num for the mdb ini related info-elements
      /// </summary>
      /// <param name="show">newxmlconfig node</param>

      public int GetMusthaveCompare(PostProcess.MdbIni mi, XmlNode show, string type)
      {
        // Scores how many of the configured must-match items agree between the database page and
        // the listed show. The return value is the count of matches, or -10 when fewer than the
        // required number matched.
        int iok = 0;

        string[] mustScrub = null;
        int istrcount = 0;
        bool bSubTitle = false;
        bool bNoOptSubtitle = false;
        switch (type) {
          case "movies":
            mustScrub = mdbconfig.MovieMatchMust;
            istrcount = mdbconfig.MovieMatchMust.Length;
            break;
          case "series":
            istrcount = mdbconfig.SerieMatchMust.Length;
            mustScrub = new string[istrcount];
            bool bDesc = false;
            string[] must = mdbconfig.SerieMatchMust;
            foreach (string s in must) {
              if (s == "episode-num") { 
                  bDesc = true;
              }
            }
            // Reorders the series must-list so that title is tried first, sub-title next to last
            // and episode-num last. Example: with title, episode-num and sub-title configured
            // (count 3), the order becomes title, sub-title, episode-num. The sub-title match can
            // then turn off the episode-num check before it runs.
            for (int i = 0; i < istrcount; i++) {
              switch (must[i]) {
                case "episode-num":
                  // If episode-num is configured but title is not, slot 0 stays null and no case
                  // in the loop below handles it.
                  mustScrub[(istrcount - 1)] = must[i];
                  break;
                case "title":
                  mustScrub[0] = must[i];
                  break;
                case "sub-title":
                  if (bDesc) {
                      // This slot only exists when episode-num is also present. A sub-title match
                      // sets bSubTitle so that a later match can lower the required count and skip
                      // the episode-num check.
                      mustScrub[(istrcount - 2)] = must[i];
                      bSubTitle = true;
                  } else {
                      // Without episode-num, sub-title takes the last slot instead.
                      mustScrub[(istrcount - 1)] = must[i];
                  }
                  break;
              }
            }
            break; // series
        }

        string[] titleAliases = null;
        // Aliases are fetched up front only when the local database update is configured.
        // Otherwise the title case fetches them later, on demand.
        if (mdbconfig.LdbUpdate != "") { // we need to get title aliases
            titleAliases = GetTitles(mi);
        }

        string tmpCombinedTitles = "";
        // Must run before any Convert2Scrub call, since the [temp] replacements and the hex string
        // depend on it.
        GetTempsOnly(mi); // need for hex string and title elements etc.

        // mustScrub stays null when type is neither "movies" nor "series".
        if (mustScrub.Length != 0) {

          foreach (string s in mustScrub) {

            switch (s) {
              case "title":
                XmlNodeList xmltvTitleNodeList = show.SelectNodes("title");
                string[] xmltvTitles = new string[xmltvTitleNodeList.Count];
                for (int i = 0; i < xmltvTitleNodeList.Count; i++) {
                  xmltvTitles[i] = (xmltvTitleNodeList[i]).InnerText;
                }

                // neg counts the aliases tried before a hit, so zero means the very first alias
                // matched.
                int neg = 0;
                if (mi.Mdb.title != null && titleAliases == null) {
                  titleAliases = GetTitles(mi);   // we have all title options from the different mdb url's
                }

                // titleAliases is still null here when mi.Mdb.title is null and no local database
                // update is configured.
                foreach (string titleAlias in titleAliases ?? new string[0]) {
                  m_mdb.title = titleAlias;
                  if (m_mdb.title != "" && m_mdb.title != null) {
                    // Collects every alias tried, joined by '|'. The list gets deduplicated after
                    // the loop.
                    if (tmpCombinedTitles != "") {
                      tmpCombinedTitles += "|" + m_mdb.title;
                    }
                    else {
                      tmpCombinedTitles = m_mdb.title;
                    }
                    // Each alias may itself hold several titles separated by '|'. Leading and
                    // trailing bars are trimmed first so the split yields no empty first or last
                    // entry.
                    string[] titles = m_mdb.title.Trim(new char[] { '|' }).Split(new char[] { '|' });

                    float MaxMatchRatio = 0f;
                    float MatchRatio = 0f;

                    foreach (string xmltvTitle2 in xmltvTitles) {
                      foreach (string matchTitle in titles) {
                        MatchRatio = Utils.TitleMatchLev(matchTitle, xmltvTitle2);
                        if (MatchRatio > MaxMatchRatio) {
                          MaxMatchRatio = MatchRatio;
                        }
                      } // each match title name
                    } // each xmltv title name

                    // Only one title point is ever awarded, because the loop breaks on the first
                    // alias whose best ratio reaches the threshold.
                    if (MaxMatchRatio >= mdbini.StringMatch) {
                      iok++;
                      if (neg == 0) { // the first title is the moving mdb title = show title
                        mdbscrub.FirstTitleMatch = true;
                      }
                      // Breaks out of the alias loop, not the ratio loops, so later aliases are
                      // never added to tmpCombinedTitles here. The block after the switch adds
                      // them.
                      break; // for our purpose, if we hit a match, we can exit the foreach match titles loop
                    }
                    else {
                      neg++;
                    }
                  } // if not empty
                } // each mdb return title name
                break;

              case "sub-title":
                XmlNodeList xmltvSubTitleNodeList = show.SelectNodes("sub-title");
                if (xmltvSubTitleNodeList.Count > 0) {
                  string[] xmltvSubTitles = new string[xmltvSubTitleNodeList.Count];
                  for (int i = 0; i < xmltvSubTitleNodeList.Count; i++) {
                    xmltvSubTitles[i] = (xmltvSubTitleNodeList[i]).InnerText;
                  }

                  if (mi.Mdb.subtitle != null) {
                    if (mi.Mdb.subtitle.Count == 0) {
                      // An empty section gets one blank scrub entry so the loop below still runs
                      // once.
                      mi.Mdb.subtitle.Add(0, new string[] { "", "" }); // add a 'no' scrub
                    }
                    foreach (var scrubstring in mi.Mdb.subtitle) {

                      // convert the scrubstring so that [temp] is replaced by the temp elements
                      m_convertedscrubstring = Convert2Scrub(scrubstring.Value);

                      // A failed page fetch is signalled by this literal text in m_actualpage. The
                      // section loop stops and this page adds no sub-title point.
                      if (m_actualpage == "The remote server returned a ProtocolError") {
                        Log.LogLine(Log.Lvl.Debug, "--> " + mdbscrub.ShowIds[MdbRun] + " not a valid ShowId!");
                        break; // out of will simply skip this filter
                      }
                      scrub.ElementName = "MdbSubTitle";
                      // currently only one result and its a string
                      m_mdb.subtitle = scrub.GetElements(m_actualpage, m_convertedscrubstring);

                      // Apply temp element operations selected 
                      if (mdbini.Operations.Count > 0) {
                        // The operations act on this element and on every property of IMdbElements
                        // marked TempElement, each named with the "mdb_" prefix.
                        List<string> targetElements = (new List<string>() { "mdb_subtitle" })
                                                .Concat(typeof(IMdbElements<string>).GetProperties()    // select all grabbed elements
                                                    .Where(p => p.GetPublicCustomAttributes(false).Any(a => a is TempElement))
                                                    .Select(p => "mdb_" + p.Name))
                                                .ToList();


                        scrub.ScrubOperations(SelectedOperations(targetElements, "match"), "mdb");
                      }

                      if (m_mdb.subtitle != "") {
                        // match
                        string[] mdbSubTitles = m_mdb.subtitle.Trim(new char[] { '|' }).Split(new char[] { '|' });
                        float MaxMatchRatio = 0f;
                        float MatchRatio = 0f;
                        string bestMatch = "";

                        foreach (string xmltvSubTitle in xmltvSubTitles) {
                          foreach (string matchMdbSubTitle in mdbSubTitles) {
                            MatchRatio = Utils.TitleMatchLev(matchMdbSubTitle, xmltvSubTitle);
                            if (MatchRatio > MaxMatchRatio) {
                              MaxMatchRatio = MatchRatio;
                              bestMatch = matchMdbSubTitle;
                            }
                          } // each match subtitle name
                        } // each xmltv subtitle

                        if (MaxMatchRatio >= mdbini.StringMatch) {
                          iok++;
                          // Keeps only the best-matching alternative, in place of the whole '|'
                          // list.
                          m_mdb.subtitle = bestMatch;

                          // The sub-title is mandatory and matched when episode-num is also
                          // configured. Lowering istrcount removes episode-num from the required
                          // count, and bNoOptSubtitle skips that check.
                          if (bSubTitle) {
                            bNoOptSubtitle = true;
                            istrcount--;
                          }
                          // The first matching scrub string gives the one sub-title point.
                          break;
                        }
                        else {
                          // An empty result here makes the episode-title list below the fallback.
                          m_mdb.subtitle = ""; // sub-title tag exist but not equal, so clear mdb.subtitle in element group
                        }
                      }

                    } // foreach mdb ini file [subtitle] section
                  }   // if not null

                  // The episode-title list is tried only when the sub-title scrub gave no usable
                  // match.
                  if (m_mdb.subtitle == "" && mi.Mdb.episodetitlelist != null) {
                    if (mi.Mdb.episodetitlelist.Count == 0) {
                      mi.Mdb.episodetitlelist.Add(0, new string[] { "", "" }); // add a 'no' scrub
                    }

                    foreach (var scrubstring in mi.Mdb.episodetitlelist) {

                      // convert the scrubstring so that [temp] is replaced by the temp elements
                      m_convertedscrubstring = Convert2Scrub(scrubstring.Value);

                      if (m_actualpage == "The remote server returned a ProtocolError") {
                        Log.LogLine(Log.Lvl.Debug, "--> " + mdbscrub.ShowIds[MdbRun] + " not a valid ShowId!");
                        break; // out of will simply skip this filter
                      }
                      scrub.ElementName = "MdbEpisodeTitleList";
                      // currently only one result and its a string
                      m_mdb.episodetitlelist = scrub.GetElements(m_actualpage, m_convertedscrubstring);

                      // Apply temp element operations selected 
                      if (mdbini.Operations.Count > 0) {
                        List<string> targetElements = (new List<string>() { "mdb_episodetitlelist" })
                                                .Concat(typeof(IMdbElements<string>).GetProperties()    // select all grabbed elements
                                                    .Where(p => p.GetPublicCustomAttributes(false).Any(a => a is TempElement))
                                                    .Select(p => "mdb_" + p.Name))
                                                .ToList();


                        scrub.ScrubOperations(SelectedOperations(targetElements, "match"), "mdb");
                      }

                    } 

                    // Only the result of the last section entry is matched, because the loop above
                    // overwrites episodetitlelist on each pass.
                    if (m_mdb.episodetitlelist != "") {
                        // match
                        string[] mdbEpTitles = m_mdb.episodetitlelist.Trim(new char[] { '|' }).Split(new char[] { '|' });
                        float MaxMatchRatio = 0f;
                        float MatchRatio = 0f;
                        string bestMatch = "";

                        foreach (string xmltvSubTitle in xmltvSubTitles) {
                          foreach (string matchMdbSubTitle in mdbEpTitles) {
                            MatchRatio = Utils.TitleMatchLev(matchMdbSubTitle, xmltvSubTitle);
                            if (MatchRatio > MaxMatchRatio) {
                              MaxMatchRatio = MatchRatio;
                              bestMatch = matchMdbSubTitle;
                            }
                          } // each match episode title name
                        } // each xmltv subtitle

                        if (MaxMatchRatio >= mdbini.StringMatch) {
                          iok++;
                          // Stores the hit in subtitle, not in episodetitlelist, so later steps
                          // see it as the sub-title.
                          m_mdb.subtitle = bestMatch;

                          if (bSubTitle) {
                            bNoOptSubtitle = true;
                            istrcount--;
                          }
                        } else {
                            m_mdb.subtitle = ""; // sub-title tag exist but not equal, so clear mdb.subtitle in element group
                        }
                    } // if (m_mdb.episodetitlelist != "") {
                  } 
                  } else {
                    // The show has no sub-title element, so sub-title drops out of the required
                    // count instead of counting as a miss.
                    istrcount--; // two sub title strings (the mdb url opt), but show has no subtitle
                  }
                break;

              case "episode-num":
                // Skipped entirely once a sub-title matched, since that already tells the episodes
                // apart.
                if (!bNoOptSubtitle) {
                  XmlNodeList xmltvEpNumNodeList = show.SelectNodes("episode-num");
                  string system = "";
                  string[] xmltvEpisodeNums = new string[xmltvEpNumNodeList.Count];

                  // Unlike the other sections there is no null check here, so episodenumlist must
                  // exist.
                  if (mi.Mdb.episodenumlist.Count == 0) {
                    mi.Mdb.episodenumlist.Add(0, new string[] { "", "" }); // add a 'no' scrub
                  }

                  foreach (var scrubstring in mi.Mdb.episodenumlist) {

                    // convert the scrubstring so that [temp] is replaced by the temp elements
                    m_convertedscrubstring = Convert2Scrub(scrubstring.Value);

                    if (m_actualpage == "The remote server returned a ProtocolError") {
                      Log.LogLine(Log.Lvl.Debug, "--> " + mdbscrub.ShowIds[MdbRun] + " not a valid ShowId!");
                      break; // out of will simply skip this filter
                    }

                    scrub.ElementName = "MdbEpisodeNumList";
                    m_mdb.episodenumlist = scrub.GetElements(m_actualpage, m_convertedscrubstring);

                    // Apply temp element operations selected 
                    if (mdbini.Operations.Count > 0) {
                      List<string> targetElements = (new List<string>() { "mdb_episodenumlist" })
                                              .Concat(typeof(IMdbElements<string>).GetProperties()    // select all grabbed elements
                                                    .Where(p => p.GetPublicCustomAttributes(false).Any(a => a is TempElement))
                                                    .Select(p => "mdb_" + p.Name))
                                              .ToList();


                      scrub.ScrubOperations(SelectedOperations(targetElements, "match"), "mdb");
                    }

                    bool bSkipSeriesSubtract = false;
                    // A pattern="..." attribute in the scrub string means the page values get
                    // reparsed into the onscreen form so they compare as equal strings with the
                    // listing values below.
                    if (m_convertedscrubstring[0].Contains("pattern")) {
                      string mdbepisodepattern = Scrub.IndicesAndRegexOperations(m_convertedscrubstring[0], @"pattern=""(.*)""", "", Scrub.eType.type_regex, Scrub.eMode.mode_substring, false);
                      if (mdbepisodepattern != "") {
                        // pattern specified
                        string newepisodenumlist = null;
                        string episodenum2 = "";
                        // newepisodenumlist starts null, and appending to null gives just the
                        // text. A value that fails to parse becomes ".." so its position is kept.
                        foreach (string s2 in m_mdb.episodenumlist.Split(new char[] {'|'})) {
                          try {
                            episodenum Episodenum = episodenum.Parse("onscreen", s2.Trim(), mdbepisodepattern);
                            episodenum2 = Episodenum.ToString("onscreen", null);
                            if (Episodenum.Series >= 0) {
                              // Once any page value carries a series number, only listing parses
                              // that also carry a series number are accepted below.
                              bSkipSeriesSubtract = true;
                            }
                          } catch (Exception) {
                            episodenum2 = "..";
                          }
                          newepisodenumlist += episodenum2 + "|";
                        }
                        m_mdb.episodenumlist = newepisodenumlist;
                      }
                    }

                    for (int i = 0; i < xmltvEpNumNodeList.Count; i++) {  // for each episode num node that exist in the xmltv epg
                      xmltvEpisodeNums[i] = (xmltvEpNumNodeList[i]).InnerText;
                      // Without a system attribute the XMLTV default "onscreen" is used.
                      system = (xmltvEpNumNodeList[i]).Attributes["system"] != null ? ((xmltvEpNumNodeList[i]).Attributes["system"]).InnerText : "onscreen";
                      episodenum bestepnum = null;
                      float bestscore = 0f;
                      // Score is 6 times the share of sub-parts parsed. Example: a ratio of 0.5
                      // gives 3, which passes both minimums. When series numbers are required, at
                      // least a third of the parts must parse (score 2). Otherwise a sixth is
                      // enough (score 1).
                      float minscore = 2; 
                      if (!bSkipSeriesSubtract)
                        minscore = 1;
                      string bestepstr = "";
                      int bad = 0;
                      string logpatterns = "";
                      if (episodenum_pattern != null) {   // the episode num pattern file was loaded O.K.
                        foreach (string pattern in PostProcess.episodenum_pattern) { // load each pattern and try parsing my system + episode with it.
                          logpatterns += pattern + "      ";
                          try {
                            episodenum tmpepnum = episodenum.Parse(system, xmltvEpisodeNums[i], pattern);
                            // Drops a parse whose series presence differs from the page values, so
                            // "S1E2" is never compared against a value with no series part.
                            bool bProceed = ((tmpepnum.Series >= 0) == bSkipSeriesSubtract);
                            float tmpscore = 6 * tmpepnum.SubPartsRatio;
                            if (tmpscore >= minscore && bProceed && tmpepnum.Episode > 0 && tmpscore > bestscore) {
                              bestscore = tmpscore;
                              bestepnum = tmpepnum;
                              bestepstr = tmpepnum.ToString("onscreen", null);
                            }
                          } catch (Exception e) {
                            bad++;
                            // Logs only when every pattern threw. The message shown is from the
                            // last exception.
                            if (bad >= PostProcess.episodenum_pattern.Length) {
                              Log.LogLine(Log.Lvl.Warning, "Episode-num pattern match error!");
                              Log.LogLine(Log.Lvl.Warning, "no match with patterns: " + logpatterns);
                              Log.LogLine(Log.Lvl.Warning, e.Message);
                            }
                          }
                        }
                      } else // end else if not null
                        Log.LogLine(Log.Lvl.Error, "NO Episode-num pattern defined");
                      if (bestscore >= minscore) {
                        // If no pattern scored enough, the raw listing text stays in place and is
                        // compared as it is.
                        xmltvEpisodeNums[i] = bestepstr;
                      } else {
                          Log.LogLine(Log.Lvl.Warning, "Insufficient episode-num elements to match");
                          Log.LogLine(Log.Lvl.Warning, "Check episode-num pattern and xmltv input data");
                      }
                    }

                    if (m_mdb.episodenumlist != "") {
                      // match
                      string[] mdbEpisodes = m_mdb.episodenumlist.Trim(new char[] { '|' }).Split(new char[] { '|' });
                      float MaxMatchRatio = 0f;
                      
                        // Matching is exact string equality after the onscreen normalisation.
                        // There is no fuzzy ratio here, unlike titles.
                        foreach (string episode in xmltvEpisodeNums) {                   // for each episode num generated from the headers as we didn't 
                          foreach (string xmltvEpisode2 in mdbEpisodes) {        // parse the mdb possible episodenum list to separate elements. 
                            if (xmltvEpisode2 == episode) {
                              MaxMatchRatio = 100;
                              // break leaves only the inner loop, so each listing episode-num that
                              // hits adds a point, and a show with two matching systems can add
                              // two.
                              iok++;
                              m_mdb.episode = xmltvEpisode2;
                              break;
                            }
                          } // each match title name
                        } // each xmltv episodenum name

                        if (MaxMatchRatio != 100) {
                          m_mdb.episode = ""; 
                        }

                    }
                  } // foreach mdb ini file [episodenum] section

                }
                break;
            }
          }

          // if the show in xmltv contains aliases that the LDB info returns, it can bump up the score higher than just one match (should be only max +1 to matched title elements).
          if (titleAliases != null) {
            foreach (string titleAlias in titleAliases) {
              m_mdb.title = titleAlias;
              if (m_mdb.title != "") {
                if (tmpCombinedTitles != "") {
                  tmpCombinedTitles += "|" + m_mdb.title;
                } else {
                  tmpCombinedTitles = m_mdb.title;
                }
              }
            }
          }

            // remove duplicates from the combined title list
            if (tmpCombinedTitles != null) {
              // Drops titles that fuzzy-match an earlier one at the StringMatch threshold, keeping
              // the first. The result replaces m_mdb.title as one '|' list.
              string[] myArray = Utils.RemoveDuplicates(tmpCombinedTitles.Split(new char[] { '|' }), "title", mdbini.StringMatch, false, "all", "keepfirst");

              m_mdb.title = "";
              foreach (string s in myArray) {
                if (m_mdb.title == "") { 
                  m_mdb.title = s;
                }
                else { 
                  m_mdb.title = m_mdb.title + "|" + s;
                } 
              }
            }
                // Caps the required count at SerieMatchMinimum, and this also applies to movies.
                // Example: 3 must-items with a minimum of 2 need only 2 hits.
                if (istrcount > mdbconfig.SerieMatchMinimum) {
                    istrcount = mdbconfig.SerieMatchMinimum;
                }
                if (iok < istrcount) { // has to reach the minumum so it differentiate sufficiently between different programmes
                    // -10 pulls the combined score clearly below any candidate that reached the
                    // minimum.
                    iok = -10;
                }
        }
                
        return iok;
      }

      /// <summary>
      /// Adds one point per optional item that matches: production date, director or actor. Unlike
      /// the must-compare, it never returns a penalty.
      /// </summary>
      public int GetOptionalCompare(PostProcess.MdbIni mi, XmlNode show, string type)
      {
        int iok = 0;

        string[] optScrub = null;
        switch (type) {
          case "movies":
            optScrub = mdbconfig.MovieMatchOptional;
            break;
          case "series":
            optScrub = mdbconfig.SerieMatchOptional;
            break;
        }

        if (type == "series") {
          // For series, the episode id and the page addresses must be refreshed before the
          // optional items are scraped.
          GetEpisodeID(mi);
          GetMdbUrls(mi);
        }

        // Throws when type is neither "movies" nor "series", because optScrub stays null.
        foreach (string s in optScrub) {

          switch (s) {
            case "productiondate":
              if (mi.Mdb.productiondate != null && show.SelectSingleNode("date") != null) {
                if (mi.Mdb.productiondate.Count == 0) {
                  mi.Mdb.productiondate.Add(0, new string[] { "", "" }); // add a 'no' scrub
                }
                foreach (var scrubstring in mi.Mdb.productiondate) {

                  // convert the scrubstring so that [temp] is replaced by the temp elements
                  m_convertedscrubstring = Convert2Scrub(scrubstring.Value);

                  scrub.ElementName = "MdbProductionDate";
                  // currently only one result and its a string
                  m_mdb.productiondate = scrub.GetElements(m_actualpage, m_convertedscrubstring);

                  // Apply temp element operations selected 
                  if (mdbini.Operations.Count > 0) {
                    List<string> targetElements = (new List<string>() { "mdb_productiondate" })
                                            .Concat(typeof(IMdbElements<string>).GetProperties()    // select all grabbed elements
                                                  .Where(p => p.GetPublicCustomAttributes(false).Any(a => a is TempElement))
                                                  .Select(p => "mdb_" + p.Name))
                                            .ToList();


                    scrub.ScrubOperations(SelectedOperations(targetElements, "getelements"), "mdb");
                  }

                  // cleanup
                  m_mdb.productiondate = Scrub.ExtractProductionDate(m_mdb.productiondate, scrub.Debug && !scrub.Silent);

                  // match
                  string xmltvProdDate = "";
                  XmlNode mprodDateNode = show.SelectSingleNode("date");
                  if (mprodDateNode != null) {
                    xmltvProdDate = mprodDateNode.InnerText;
                  }
                  // The dates must match exactly as strings, and each section entry that matches
                  // adds a point.
                  if (xmltvProdDate == m_mdb.productiondate) {
                    iok++;
                  }

                } // foreach mdb ini file [productiondate] section
              } // if not null
              break;

            case "director":
              if (mi.Mdb.director != null && show.SelectSingleNode("credits//director") != null) {
                if (mi.Mdb.director.Count == 0) {
                  mi.Mdb.director.Add(0, new string[] { "", "" }); // add a 'no' scrub
                }
                foreach (var scrubstring in mi.Mdb.director) {

                  // convert the scrubstring so that [temp] is replaced by the temp elements
                  m_convertedscrubstring = Convert2Scrub(scrubstring.Value);

                  scrub.ElementName = "MdbDirector";
                  m_mdb.director = scrub.GetElements(m_actualpage, m_convertedscrubstring);

                  // Apply temp element operations selected 
                  if (mdbini.Operations.Count > 0) {
                    List<string> targetElements = (new List<string>() { "mdb_director" })
                                            .Concat(typeof(IMdbElements<string>).GetProperties()    // select all grabbed elements
                                                  .Where(p => p.GetPublicCustomAttributes(false).Any(a => a is TempElement))
                                                  .Select(p => "mdb_" + p.Name))
                                            .ToList();


                    scrub.ScrubOperations(SelectedOperations(targetElements, "getelements"), "mdb");
                  }

                  // match
                  string xmltvDirector = "";
                  XmlNode tmpDirectorNode = show.SelectSingleNode("credits//director");
                  // This can never be null here, because the enclosing check required the node.
                  // Only the first director in the listing is compared.
                  if (tmpDirectorNode == null) break;
                  xmltvDirector = Utils.RemoveNoNameComponents(tmpDirectorNode.InnerText);

                  string[] mdbDirectors = m_mdb.director.Trim(new char[] { '|' }).Split(new char[] { '|' });

                  float MaxMatchRatio = 0f;
                  float MatchRatio = 0f;

                  foreach (string matchDirector in mdbDirectors) {
                    MatchRatio = Utils.NameMatchLev(matchDirector, xmltvDirector);
                    if (MatchRatio > MaxMatchRatio) {
                      MaxMatchRatio = MatchRatio;
                    }
                  } // each match director name


                  if (MaxMatchRatio >= mdbini.StringMatch) {
                    iok++;
                    // Leaves the section loop after the first hit, so a director adds at most one
                    // point.
                    break;
                  }

                } // foreach mdb ini file [director] section
              } // if not null
              break;

            case "actor":
              if (mi.Mdb.actor != null && show.SelectSingleNode("credits//actor") != null) {
                if (mi.Mdb.actor.Count == 0) {
                  mi.Mdb.actor.Add(0, new string[] { "", "" }); // add a 'no' scrub
                }
                foreach (var scrubstring in mi.Mdb.actor) {

                  // convert the scrubstring so that [temp] is replaced by the temp elements
                  m_convertedscrubstring = Convert2Scrub(scrubstring.Value);

                  scrub.ElementName = "MdbActor";
                  m_mdb.actor = scrub.GetElements(m_actualpage, m_convertedscrubstring);

                  // Apply temp element operations selected 
                  if (mdbini.Operations.Count > 0) {
                    List<string> targetElements = (new List<string>() { "mdb_actor" })
                                            .Concat(typeof(IMdbElements<string>).GetProperties()    // select all grabbed elements
                                                  .Where(p => p.GetPublicCustomAttributes(false).Any(a => a is TempElement))
                                                  .Select(p => "mdb_" + p.Name))
                                            .ToList();


                    scrub.ScrubOperations(SelectedOperations(targetElements, "getelements"), "mdb");
                  }

                  // match
                  string xmltvActor = "";
                  XmlNode tmpActorNode = show.SelectSingleNode("credits//actor");
                  if (tmpActorNode == null) break;
                  // Only the first actor in the listing is compared against all the scraped names.
                  xmltvActor = Utils.RemoveNoNameComponents(tmpActorNode.InnerText);

                  string[] mdbActors = m_mdb.actor.Trim(new char[] { '|' }).Split(new char[] { '|' });

                  float MaxMatchRatio = 0f;
                  float MatchRatio = 0f;

                  foreach (string matchActor in mdbActors) {
                    MatchRatio = Utils.NameMatchLev(matchActor, xmltvActor);
                    if (MatchRatio > MaxMatchRatio) {
                      MaxMatchRatio = MatchRatio;
                    }
                  } // each match actor name


                  if (MaxMatchRatio >= mdbini.StringMatch) {
                    iok++;
                    // A single actor hit scores one point and ends the actor sections.
                    break;
                  }

                } // foreach mdb ini file [actor] section
              } // if not null
              break;
          } // switch s
        } // string s in optscrub

        return iok;
      }

      /// <summary>
      /// Builds the eight lookup addresses from their config parts, then flags which of them need
      /// no show or episode id.
      /// </summary>
      public void GetMdbUrls(PostProcess.MdbIni mi)
      {
        m_urlp1 = "";
        m_urlp2 = "";
        m_urlp3 = "";
        m_urlp4 = "";
        m_urlp5 = "";
        m_urlp6 = "";
        m_urlp7 = "";
        m_urlp8 = "";

        if (mi.UrlMdbP1 != null) {
          m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP1);
          foreach (string s in m_convertedscrubstring) {
            // Drops the parts that contain "url" and keeps only the resolved text, concatenated in
            // order.
            if (!s.Contains("url")) {
              m_urlp1 += s;   // caters for temp and prov elements in the mdb url config section
            }
          }
        }
        if (mi.UrlMdbP2 != null) {
          m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP2);
          foreach (string s in m_convertedscrubstring) {
            if (!s.Contains("url")) {
              m_urlp2 += s;   // caters for temp and prov elements in the mdb url config section
            }
          }
        }
        if (mi.UrlMdbP3 != null) {
          m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP3);
          foreach (string s in m_convertedscrubstring) {
            if (!s.Contains("url")) {
              m_urlp3 += s;   // caters for temp and prov elements in the mdb url config section
            }
          }
        }
        if (mi.UrlMdbP4 != null) {
          m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP4);
          foreach (string s in m_convertedscrubstring) {
            if (!s.Contains("url")) {
              m_urlp4 += s;   // caters for temp and prov elements in the mdb url config section
            }
          }
        }
        if (mi.UrlMdbP5 != null) {
          m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP5);
          foreach (string s in m_convertedscrubstring) {
            if (!s.Contains("url")) {
              m_urlp5 += s;   // caters for temp and prov elements in the mdb url config section
            }
          }
        }
        if (mi.UrlMdbP6 != null) {
          m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP6);
          foreach (string s in m_convertedscrubstring) {
            if (!s.Contains("url")) {
              m_urlp6 += s;   // caters for temp and prov elements in the mdb url config section
            }
          }
        }
        if (mi.UrlMdbP7 != null) {
          m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP7);
          foreach (string s in m_convertedscrubstring) {
            if (!s.Contains("url")) {
              m_urlp7 += s;   // caters for temp and prov elements in the mdb url config section
            }
          }
        }
        if (mi.UrlMdbP8 != null) {
          m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP8);
          foreach (string s in m_convertedscrubstring) {
            if (!s.Contains("url")) {
              m_urlp8 += s;   // caters for temp and prov elements in the mdb url config section
            }
          }
        }

        // These operations may rewrite the url_mdb_p* elements, so the validity flags are computed
        // after them.
        if (mdbini.Operations.Count > 0) {
          List<string> targetUrlElements = new List<string>() { "url_mdb_p1", "url_mdb_p2", "url_mdb_p3", "url_mdb_p4", "url_mdb_p5", "url_mdb_p6", "url_mdb_p7", "url_mdb_p8" }
                                            .Concat(typeof(IMdbElements<string>).GetProperties()    // select all grabbed elements
                                                  .Where(p => p.GetPublicCustomAttributes(false).Any(a => a is TempElement))
                                                  .Select(p => "mdb_" + p.Name))
                                            .ToList();

          scrub.ScrubOperations(SelectedOperations(targetUrlElements, "primarysearch"), "mdb");
        }

        // an url is valid for a primary search when it holds no show or episode id
        m_urlp1valid = (m_urlp1 != "" && !m_urlp1.Contains("'show_id'") && !m_urlp1.Contains("'mdb_show_id'") && !m_urlp1.Contains("'episode_id'") && !m_urlp1.Contains("'mdb_episode_id'"));
        // Same rule as for p1: an address is valid only when it is non-empty and holds no quoted
        // show or episode id placeholder.
        m_urlp2valid = (m_urlp2 != "" && !m_urlp2.Contains("'show_id'") && !m_urlp2.Contains("'mdb_show_id'") && !m_urlp2.Contains("'episode_id'") && !m_urlp2.Contains("'mdb_episode_id'"));
        m_urlp3valid = (m_urlp3 != "" && !m_urlp3.Contains("'show_id'") && !m_urlp3.Contains("'mdb_show_id'") && !m_urlp3.Contains("'episode_id'") && !m_urlp3.Contains("'mdb_episode_id'"));
        m_urlp4valid = (m_urlp4 != "" && !m_urlp4.Contains("'show_id'") && !m_urlp4.Contains("'mdb_show_id'") && !m_urlp4.Contains("'episode_id'") && !m_urlp4.Contains("'mdb_episode_id'"));
        m_urlp5valid = (m_urlp5 != "" && !m_urlp5.Contains("'show_id'") && !m_urlp5.Contains("'mdb_show_id'") && !m_urlp5.Contains("'episode_id'") && !m_urlp5.Contains("'mdb_episode_id'"));
        m_urlp6valid = (m_urlp6 != "" && !m_urlp6.Contains("'show_id'") && !m_urlp6.Contains("'mdb_show_id'") && !m_urlp6.Contains("'episode_id'") && !m_urlp6.Contains("'mdb_episode_id'"));
        m_urlp7valid = (m_urlp7 != "" && !m_urlp7.Contains("'show_id'") && !m_urlp7.Contains("'mdb_show_id'") && !m_urlp7.Contains("'episode_id'") && !m_urlp7.Contains("'mdb_episode_id'"));
        m_urlp8valid = (m_urlp8 != "" && !m_urlp8.Contains("'show_id'") && !m_urlp8.Contains("'mdb_show_id'") && !m_urlp8.Contains("'episode_id'") && !m_urlp8.Contains("'mdb_episode_id'"));
      }
    }
  }
}
#pragma warning restore 1591
