/*
 * Reads XMLTV programme elements into per-show fields, expands template tokens from those fields
 * or from matched MDb data, keeps a local XML show database of matches and failed searches, and
 * logs a match summary. EpgElements fills the epg* fields, and Expand maps a token to one of them
 * or to an mdb* field, rejoining multi-valued ones with a chosen delimiter. LMdb loads or creates
 * the "shows" document, and Add2LocalMdb and AddNoMatch2LocalMdb append to it. RemoveNoMatch,
 * RefreshNoMatch and PrimarySearch.NoMatch find no-match entries by search string and read their
 * children by position, so the order entry-date, attempts, searchstring written by
 * AddNoMatch2LocalMdb is shared by all of them. MdbSummary counts candidates and matches and
 * reports them once at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using FENRIREL.Common;

namespace BraneRen
{
    internal partial class PostProcess
    {
        #region UpdateXmlTv / Filling variables for Expansion
        private partial class UpdateXmltv
        {
            /// <summary>
            /// Copies the XMLTV child elements of one programme node xn into the epg* fields that
            /// Expand later reads. A single-valued field is overwritten only when its element
            /// exists, so a missing element leaves the field's earlier value in place. Multi-valued
            /// elements (credit roles, category, rating) are appended with a "|" after each item,
            /// and the last "|" is then cut, so actors "A" and "B" become "A|B". Expand can later
            /// rejoin that with any delimiter.
            /// </summary>
            private void EpgElements(XmlNode xn)
            {
                XmlNode epgnode;
                XmlNodeList epgnodes;
                XmlAttribute epgnodeatt;

                // SelectSingleNode takes only the first matching child, so further titles (for
                // example in other languages) are ignored. The lang attribute, when present, is
                // kept in its own field.
                epgnode = xn.SelectSingleNode("title");
                if (epgnode != null)
                {
                    epgtitle = epgnode.InnerText;
                    epgnodeatt = epgnode.Attributes["lang"];
                    if (epgnodeatt != null) epgtitleattribute = epgnodeatt.Value;
                }
                epgnode = xn.SelectSingleNode("sub-title");
                if (epgnode != null)
                {
                    epgsubtitle = epgnode.InnerText;
                    epgnodeatt = epgnode.Attributes["lang"];
                    if (epgnodeatt != null) epgsubtitleattribute = epgnodeatt.Value;
                }
                epgnode = xn.SelectSingleNode("desc");
                if (epgnode != null)
                {
                    epgdescription = epgnode.InnerText;
                    epgnodeatt = epgnode.Attributes["lang"];
                    if (epgnodeatt != null) epgdescriptionattribute = epgnodeatt.Value;
                }
                // credits keeps its whole InnerText, which runs together the text of all its role
                // children with no separator, and also the per-role lists built below.
                epgnode = xn.SelectSingleNode("credits");
                if (epgnode != null)
                {
                    epgcredits = epgnode.InnerText;
                    // The SelectSingleNode test guards the trim: without a director no "|" is
                    // added, and Remove would then cut a real character or fail on an empty
                    // string. Appending starts from the field's current value, so anything it held
                    // before the call stays at the front.
                    if (epgnode.SelectSingleNode("director") != null)
                    {
                        epgnodes = epgnode.SelectNodes("director");
                        foreach (XmlNode n in epgnodes)
                        {
                            epgdirector = epgdirector + n.InnerText + "|";
                        }
                        //Remove the last | character.
                        epgdirector = epgdirector.Remove(epgdirector.Length - 1);
                    }
                    // Same pattern as for director. Each role is collected on its own, so a person
                    // listed under two roles appears in both fields.
                    if (epgnode.SelectSingleNode("actor") != null)
                    {
                        epgnodes = epgnode.SelectNodes("actor");
                        foreach (XmlNode n in epgnodes)
                        {
                            epgactor = epgactor + n.InnerText + "|";
                        }
                        //Remove the last | character.
                        epgactor = epgactor.Remove(epgactor.Length - 1);
                    }
                    if (epgnode.SelectSingleNode("presenter") != null)
                    {
                        epgnodes = epgnode.SelectNodes("presenter");
                        foreach (XmlNode n in epgnodes)
                        {
                            epgpresenter = epgpresenter + n.InnerText + "|";
                        }
                        //Remove the last | character.
                        epgpresenter = epgpresenter.Remove(epgpresenter.Length - 1);
                    }
                    if (epgnode.SelectSingleNode("writer") != null)
                    {
                        epgnodes = epgnode.SelectNodes("writer");
                        foreach (XmlNode n in epgnodes)
                        {
                            epgwriter = epgwriter + n.InnerText + "|";
                        }
                        //Remove the last | character.
                        epgwriter = epgwriter.Remove(epgwriter.Length - 1);
                    }
                    if (epgnode.SelectSingleNode("composer") != null)
                    {
                        epgnodes = epgnode.SelectNodes("composer");
                        foreach (XmlNode n in epgnodes)
                        {
                            epgcomposer = epgcomposer + n.InnerText + "|";
                        }
                        //Remove the last | character.
                        epgcomposer = epgcomposer.Remove(epgcomposer.Length - 1);
                    }
                    if (epgnode.SelectSingleNode("commentator") != null)
                    {
                        epgnodes = epgnode.SelectNodes("commentator");
                        foreach (XmlNode n in epgnodes)
                        {
                            epgcommentator = epgcommentator + n.InnerText + "|";
                        }
                        //Remove the last | character.
                        epgcommentator = epgcommentator.Remove(epgcommentator.Length - 1);
                    }
                    if (epgnode.SelectSingleNode("producer") != null)
                    {
                        epgnodes = epgnode.SelectNodes("producer");
                        foreach (XmlNode n in epgnodes)
                        {
                            epgproducer = epgproducer + n.InnerText + "|";
                        }
                        //Remove the last | character.
                        epgproducer = epgproducer.Remove(epgproducer.Length - 1);
                    }

                }

                // Categories are tested with a Count check on the node list instead of a
                // SelectSingleNode guard. An empty list skips both the loop and the trim, so
                // Remove never runs on a string with no added separator.
                epgnodes = xn.SelectNodes("category");
                if (epgnodes.Count != 0)
                {
                    foreach (XmlNode n in epgnodes)
                    {
                        epgcategory = epgcategory + n.InnerText + "|";
                        epgnodeatt = n.Attributes["lang"];
                        // Each category with a lang attribute overwrites the stored language, so
                        // the last one wins: categories with lang "en" and then "nl" leave "nl".
                        if (epgnodeatt != null) epgcategoryattribute = epgnodeatt.Value;
                    }
                    //Remove the last | character.
                    epgcategory = epgcategory.Remove(epgcategory.Length - 1);
                }

                // Ratings are joined the same way, but only each rating's InnerText is kept, which
                // includes the text of any child elements; no attribute is stored.
                epgnodes = xn.SelectNodes("rating");
                if (epgnodes.Count != 0)
                {
                    foreach (XmlNode n in epgnodes)
                    {
                        epgrating = epgrating + n.InnerText + "|";
                    }
                    //Remove the last | character.
                    epgrating = epgrating.Remove(epgrating.Length - 1);
                }

                // Only the first star-rating is read. Its system attribute goes to a separate
                // field.
                epgnode = xn.SelectSingleNode("star-rating");
                if (epgnode != null)
                {
                    epgstarrating = epgnode.InnerText;
                    epgnodeatt = epgnode.Attributes["system"];
                    if (epgnodeatt != null) epgstarratingattribute = epgnodeatt.Value;
                }

                // icon carries its location in the src attribute, not in text. An icon without src
                // leaves the field unchanged.
                epgnode = xn.SelectSingleNode("icon");
                if (epgnode != null)
                {
                    if (epgnode.Attributes["src"] != null) epgshowicon = epgnode.Attributes["src"].Value;
                }

                // Only the first episode-num is read, so when a programme lists several numbering
                // systems the one that appears first wins, together with its system attribute.
                epgnode = xn.SelectSingleNode("episode-num");
                if (epgnode != null)
                {
                    epgepisode = epgnode.InnerText;
                    epgnodeatt = epgnode.Attributes["system"];
                    if (epgnodeatt != null) epgepisodeattribute = epgnodeatt.Value;
                }

                epgnode = xn.SelectSingleNode("date");
                if (epgnode != null)
                {
                    epgproductiondate = epgnode.InnerText;
                }
                epgnode = xn.SelectSingleNode("review");
                if (epgnode != null)
                {
                    epgreview = epgnode.InnerText;
                    epgnodeatt = epgnode.Attributes["type"];
                    if (epgnodeatt != null) epgreviewattribute = epgnodeatt.Value;
                }

                // A subtitles element without a type attribute still marks the programme as
                // subtitled, so the literal "subtitled" is stored as the fallback.
                epgnode = xn.SelectSingleNode("subtitles");
                if (epgnode != null)
                {
                    if (epgnode.Attributes["type"] != null)
                    {
                        epgsubtitles = epgnode.Attributes["type"].Value;
                    }
                    else
                    {
                        epgsubtitles = "subtitled";
                    }
                }
                // premiere and previously-shown are presence flags. Their content is ignored and
                // the field gets the element name as a marker.
                epgnode = xn.SelectSingleNode("premiere");
                if (epgnode != null)
                {
                    epgpremiere = "premiere";
                }
                epgnode = xn.SelectSingleNode("previously-shown");
                if (epgnode != null)
                {
                    epgpreviousshown = "previously-shown";
                }
                // The "//" step finds aspect at any depth below a video child of the programme,
                // not only as its direct child.
                epgnode = xn.SelectSingleNode("video//aspect");
                if (epgnode != null)
                {
                    epgvideoaspect = epgnode.InnerText;
                }
                epgnode = xn.SelectSingleNode("video//quality");
                if (epgnode != null)
                {
                    epgvideoquality = epgnode.InnerText;
                }
            }
            /// <summary>
            /// Picks the attribute value for an expanded element. parts[0] holds an explicitly
            /// given value and parts[1] the quoted element token. An empty parts[0] falls back to
            /// xmltvattribute for non-MDb tokens, to mdbini.EpisodeSystem for 'mdb-episode' or
            /// 'mdb-episodenum', and to the two-letter language of mdbini.CultureInfo for
            /// 'mdb-category'. Other MDb tokens return "". For example, {"", "'mdb-category'"} with
            /// a Dutch culture gives "nl".
            /// </summary>
            private string Attribute(string[] parts, string xmltvattribute)
            {
                string at = parts[0];
                // parts[1] is read only when parts[0] is empty, so an array with an explicit value
                // may have a single element; otherwise it needs two. The test looks for the quote
                // before "mdb-", so tokens must still carry their quotes here, unlike in Expand.
                if (at == "" && !parts[1].Contains("'mdb-"))
                {
                    at = xmltvattribute;
                }
                // Each later test rechecks at, so the first rule that sets a value wins and later
                // rules are skipped. A non-MDb token whose xmltvattribute is empty also reaches
                // these checks but matches neither.
                if (at == "")
                {
                    if (parts[1] == "'mdb-episode'" || parts[1] == "'mdb-episodenum'")
                    {
                        at = mdbini.EpisodeSystem;
                    }
                }
                if (at == "")
                {
                    if (parts[1] == "'mdb-category'")
                    {
                        at = mdbini.CultureInfo.TwoLetterISOLanguageName;
                    }
                }
                return at;
            }
            private Dictionary<string[], string[]> RemoveEmpty(string[] ee, string[] aa)
            {
                Dictionary<string[], string[]> egg = null;
                int nonempty = 0;
                foreach (string s in ee)
                {
                    if (s != "")
                    {
                        nonempty += 1;
                    }
                }
                return egg;
            }

            /// <summary>
            /// Maps one template token to its value. Quotes are stripped, and any text after "("
            /// becomes the delimiter that replaces "|" in multi-valued fields. For example,
            /// "'mdb-actor'(, )" gives parts {"mdb-actor", ", )"} and delimiter ", ", so an actor
            /// field "A|B" returns "A, B". Tokens starting with "mdb-" read the mdb* fields; the
            /// rest read the epg* fields filled by EpgElements.
            /// </summary>
            public string Expand(string part)
            {
                string oo = part;
                // get the delimeter for the multiple entries
                string delimeter = "|";
                // Quotes are removed before splitting, so the switch compares tokens without them.
                // A quote inside the delimiter is dropped as well.
                string[] parts = part.Replace("'", "").Split('(');
                // A delimiter is taken only when there is exactly one "("; with none or with
                // several, the default "|" is kept and multi-valued fields come back as stored.
                // Every ")" in the delimiter text is removed, not only the closing one.
                if (parts.Length == 2)
                {
                    delimeter = parts[1].Replace(")", "");
                }
                switch (parts[0])
                {
                    // from the MDb
                    case "mdb-showid":
                        oo = mdbshowid;
                        break;
                    case "mdb-episodeid":
                        oo = mdbepisodeid;
                        break;
                    case "mdb-episodenum":
                        oo = mdbepisodenum;
                        break;
                    // mdb-episode and mdb-episodenum are aliases for the same field, as are
                    // episode and episodenum further down.
                    case "mdb-episode":
                        oo = mdbepisodenum;
                        break;
                    case "mdb-title":
                        oo = mdbtitle;
                        break;
                    case "mdb-subtitle":
                        oo = mdbsubtitle;
                        break;
                    case "mdb-starrating":
                        oo = mdbstarrating;
                        break;
                    case "mdb-starratingvotes":
                        oo = mdbstarratingvotes;
                        break;
                    case "mdb-commentsummary":
                        // Only multi-valued fields get the delimiter replacement. Single values
                        // such as the plot are returned as stored, even if they contain "|".
                        oo = mdbcommentsummary.Replace("|", delimeter);
                        break;
                    case "mdb-review":
                        oo = mdbreview;
                        break;
                    case "mdb-plot":
                        oo = mdbplot;
                        break;
                    case "mdb-description":
                        oo = mdbdescription;
                        break;
                    case "mdb-showicon":
                        oo = mdbshowicon;
                        break;
                    case "mdb-category":
                        oo = mdbcategory.Replace("|", delimeter);
                        break;
                    case "mdb-director":
                        oo = mdbdirector.Replace("|", delimeter);
                        break;
                    case "mdb-actor":
                        oo = mdbactor.Replace("|", delimeter);
                        break;
                    case "mdb-productiondate":
                        oo = mdbproductiondate;
                        break;
                    // form the epg-file
                    case "title":
                        oo = epgtitle;
                        break;
                    case "subtitle":
                        oo = epgsubtitle;
                        break;
                    case "description":
                        oo = epgdescription;
                        break;
                    case "credits":
                        oo = epgcredits.Replace("|", delimeter);
                        break;
                    case "director":
                        oo = epgdirector.Replace("|", delimeter);
                        break;
                    case "actor":
                        oo = epgactor.Replace("|", delimeter);
                        break;
                    case "presenter":
                        oo = epgpresenter.Replace("|", delimeter);
                        break;
                    case "writer":
                        oo = epgwriter.Replace("|", delimeter);
                        break;
                    case "composer":
                        oo = epgcomposer.Replace("|", delimeter);
                        break;
                    case "commentator":
                        oo = epgcommentator.Replace("|", delimeter);
                        break;
                    case "producer":
                        oo = epgproducer.Replace("|", delimeter);
                        break;
                    case "category":
                        oo = epgcategory.Replace("|", delimeter);
                        break;
                    case "rating":
                        oo = epgrating.Replace("|", delimeter);
                        break;
                    case "productiondate":
                        oo = epgproductiondate;
                        break;
                    case "starrating":
                        oo = epgstarrating;
                        break;
                    case "episodenum":
                        oo = epgepisode;
                        break;
                    case "episode":
                        oo = epgepisode;
                        break;
                    case "showicon":
                        oo = epgshowicon;
                        break;
                    case "review":
                        oo = epgreview;
                        break;
                    case "aspect":
                        oo = epgvideoaspect;
                        break;
                    case "quality":
                        oo = epgvideoquality;
                        break;
                    // An unknown token is logged at debug level, and oo still holds the original
                    // part with its quotes and delimiter, so the token text itself is returned. An
                    // empty token is returned as "" without a warning.
                    default:
                        if (parts[0] != "")
                        {
                            Log.LogLine(Log.Lvl.Debug, "\n- - - Warning! Mdb Element '" + parts[0] + "' not recognised!", true, Log.OutputType.All);
                        }
                        break;
                }
                return oo;
            }
        }
        #endregion // UpdateXmlTv

        /// <summary>
        /// Tallies one MDb matching run: selected candidates and successful matches for movies and
        /// series, the search strings that found no match, and the time since construction. Callers
        /// set the counters through the properties and AddNoMatch, then call Report to write the
        /// summary to the log.
        /// </summary>
        private class MdbSummary
        {
            // count of sucessful match of mdb data 
            int m_matchedmovies;
            int m_matchedseries;
            // count of candidate shows selected for mdb matching
            int m_selectedmovies;
            int m_selectedseries;
            /// <summary>
            /// Keys are insertion indexes 0..n-1 handed out by AddNoMatch. Report relies on this to
            /// place each value into an array by its key.
            /// </summary>
            Dictionary<int, string> m_nomatchmovies;
            Dictionary<int, string> m_nomatchseries;
            /// <summary>
            /// Set in the constructor, so the reported time covers everything since the summary was
            /// created.
            /// </summary>
            DateTime start;
            TimeSpan elapsed;

            public int MatchedMovies { get { return m_matchedmovies; } set { m_matchedmovies = value; } }
            public int MatchedSeries { get { return m_matchedseries; } set { m_matchedseries = value; } }
            public int SelectedMovies { get { return m_selectedmovies; } set { m_selectedmovies = value; } }
            public int SelectedSeries { get { return m_selectedseries; } set { m_selectedseries = value; } }
            public Dictionary<int, string> NoMatchMovies { get { return m_nomatchmovies; } }
            public Dictionary<int, string> NoMatchSeries { get { return m_nomatchseries; } }

            public MdbSummary()
            {
                m_matchedmovies = 0; m_matchedseries = 0;
                m_selectedmovies = 0; m_selectedseries = 0;
                m_nomatchmovies = new Dictionary<int, string>();
                m_nomatchseries = new Dictionary<int, string>();
                start = DateTime.Now;
            }
            /// <summary>
            /// Stores a no-match search string under the next free index. type must be exactly
            /// "movies" or "series"; any other value is dropped without notice. Duplicates are kept
            /// here and are removed only when reporting.
            /// </summary>
            public void AddNoMatch(string type, string searchstring)
            {
                switch (type)
                {
                    case "movies":
                        NoMatchMovies.Add(NoMatchMovies.Count, searchstring);
                        break;
                    case "series":
                        NoMatchSeries.Add(NoMatchSeries.Count, searchstring);
                        break;
                    default: break;
                }
            }
            /// <summary>
            /// Logs a header, the matched-out-of-selected counts per type, the elapsed time, and
            /// the unmatched search strings per type. Elapsed is measured from construction up to
            /// this call, so each call reports a new duration.
            /// </summary>
            public void Report()
            {    elapsed = new TimeSpan(DateTime.Now.Ticks - start.Ticks);
                Log.LogLine(Log.Lvl.Debug, "", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Debug, " -------------------------------", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Debug, "     MDB Postprocessor result", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Debug, " -------------------------------", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Debug, "Mdb data found for " + m_matchedmovies + " out of " + m_selectedmovies + " Movies-candidates", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Debug, "Mdb data found for " + m_matchedseries + " out of " + m_selectedseries + " Series-candidates", true, Log.OutputType.All);
                // seconds_perm divides the total seconds by the number of matched shows and rounds
                // to two places: 12.5 s over 5 matched shows gives 2.5 seconds per show.
                double seconds = Math.Round(elapsed.TotalSeconds, 2);
                double temp = (elapsed.TotalSeconds);
                double seconds_perm = Math.Round(double.Parse(temp.ToString()) / (m_matchedmovies + m_matchedseries), 2);
                // The per-show figure is printed only when at least one show matched. Otherwise
                // the TimeSpan is logged in its hours:minutes:seconds string form.
                if ((m_matchedmovies + m_matchedseries) > 0)
                {
                    Log.LogLine(Log.Lvl.Debug, "In " + seconds + " seconds  = " + seconds_perm + " seconds/matched-show", true, Log.OutputType.All);
                }
                else
                {
                    Log.LogLine(Log.Lvl.Debug, "In " + elapsed.ToString() + " seconds", true, Log.OutputType.All);
                }
                if (m_nomatchmovies.Count > 0)
                {
                    string[] nomatches = new string[m_nomatchmovies.Count];
                    foreach (KeyValuePair<int, string> kvp in m_nomatchmovies)
                    {
                        // Keys run from 0 to Count-1 with no gaps, so every array slot is filled
                        // exactly once.
                        nomatches[kvp.Key] = kvp.Value;
                    }
                    // Duplicate removal runs before the count is logged, so the number shown is
                    // taken after Utils.RemoveDuplicates and can be lower than the number of
                    // AddNoMatch calls.
                    nomatches = Utils.RemoveDuplicates(nomatches, "equal", 100, false, "all", "keepfirst");
                    Log.LogLine(Log.Lvl.Debug, "\nNo match found for the following (" + nomatches.Length + ") Movie-candidate(s):", true, Log.OutputType.All);
                    foreach (string s in nomatches)
                    {
                        Log.LogLine(Log.Lvl.Debug, "\t" + s, true, Log.OutputType.All);
                    }
                }
                if (m_nomatchseries.Count > 0)
                {
                    string[] nomatches = new string[m_nomatchseries.Count];
                    foreach (KeyValuePair<int, string> kvp in m_nomatchseries)
                    {
                        nomatches[kvp.Key] = kvp.Value;
                    }
                    nomatches = Utils.RemoveDuplicates(nomatches, "equal", 100, false, "all", "keepfirst");
                    Log.LogLine(Log.Lvl.Debug, "\nNo match found for the following (" + nomatches.Length + ") Serie-candidate(s):", true, Log.OutputType.All);
                    foreach (string s in nomatches)
                    {
                        Log.LogLine(Log.Lvl.Debug, "\t" + s, true, Log.OutputType.All);
                    }
                }
            }
        }

        #region LocalMdb
        /// <summary>
        /// Works on the local show database: an XmlDocument rooted at "shows", holding "show"
        /// elements for matched MDb data and "no-match" elements for failed searches. LMdb loads or
        /// creates it; the other methods change it only in memory. None of these methods writes the
        /// document back to disk.
        /// </summary>
        private class LocalMdb
        {
            public LocalMdb()
            { }
            /// <summary>
            /// Deletes the no-match entry whose searchstring child equals searchstring, if there is
            /// one. When several match, only the first in document order is removed.
            /// </summary>
            public void RemoveNoMatch(XmlDocument xlmdb, string searchstring)
            {
                // Double quotes are stripped because the value is placed inside a double-quoted
                // XPath literal. AddNoMatch2LocalMdb and NoMatch strip them the same way, so
                // stored and searched strings agree.
                searchstring = searchstring.Replace("\"", "");
                XmlNode xnShows = xlmdb.SelectSingleNode("shows");
                string xpath = string.Format("/shows/no-match[searchstring=\"{0}\"]", searchstring);
                XmlNode xq = xlmdb.SelectSingleNode(xpath);
                if (xq != null)
                {
                    xnShows.RemoveChild(xq);
                }
            }
            /// <summary>
            /// Gives old no-match entries another chance. Entries dated more than a month back with
            /// more than one attempt get today's entry-date, and their attempts are reset to 1.
            /// LMdb in mode "i" removes no-match entries dated before today regardless of attempts.
            /// </summary>
            public void RefreshNoMatch(XmlDocument xlmdb)
            {
                // Dates are stored as yyyyMMdd. XPath 1.0 "<" turns both sides into numbers, and
                // eight-digit yyyyMMdd numbers sort the same way as the dates, so the comparison
                // is chronological.
                string date = DateTime.Now.AddMonths(-1).Date.ToString("yyyyMMdd");
                XmlNode xnShows = xlmdb.SelectSingleNode("shows");
                // Both conditions must hold: an entry with a single attempt is left alone however
                // old it is.
                XmlNodeList xnl = xlmdb.SelectNodes(string.Format("/shows/no-match[entry-date < '{0}' and attempts > 1]", date));
                foreach (XmlNode xn in xnl)
                {
                    // Children are addressed by position, relying on the entry-date, attempts,
                    // searchstring order created by AddNoMatch2LocalMdb. An entry with other
                    // children first would have the wrong nodes overwritten.
                    XmlNode dateNode = xn.ChildNodes[0];
                    dateNode.InnerText = DateTime.Now.Date.ToString("yyyyMMdd");
                    xn.ChildNodes[1].InnerText = "1";
                }
            }
            /// <summary>
            /// Records a failed search. An unknown string gets a new no-match element with today's
            /// date, attempts 1 and the search string; a known one has its attempts count raised by
            /// one. The third failure of the same string therefore leaves attempts at 3, which
            /// PrimarySearch.NoMatch later reads.
            /// </summary>
            public void AddNoMatch2LocalMdb(XmlDocument xlmdb, XmlNode xn, string searchstring)
            {
                searchstring = searchstring.Replace("\"", "");
                string xpath = string.Format("/shows/no-match[searchstring=\"{0}\"]", searchstring);
                XmlNode xq = xlmdb.SelectSingleNode(xpath);
                if (xq == null)
                {
                    // New no-match entry ( not already known )
                    // add to localdb, between root elements
                    XmlElement show = xlmdb.CreateElement("no-match");
                    // xlmdb must have a document element. A document from LMdb always has a
                    // "shows" root when it is not null.
                    xlmdb.DocumentElement.AppendChild(show);
                    // get the datepart of the mdbprog start attribute
                    string startdatepart = xn.Attributes["start"].Value.Substring(0, 8);
                    // create the 'entry-date' element en set value
                    XmlElement entrydate = xlmdb.CreateElement("entry-date");
                    entrydate.InnerText = DateTime.Today.Date.ToString("yyyyMMdd");
                    show.AppendChild(entrydate);
                    // create the 'attempts' element en set value
                    XmlElement attempts = xlmdb.CreateElement("attempts");
                    // The children are added in the order entry-date, attempts, searchstring.
                    // RefreshNoMatch, NoMatch and the increment below depend on that order, since
                    // they read attempts as ChildNodes[1].
                    attempts.InnerText = "1";
                    show.AppendChild(attempts);
                    // create the 'searchstring' element en set value
                    XmlElement searchstringelement = xlmdb.CreateElement("searchstring");
                    searchstringelement.InnerText = searchstring;
                    show.AppendChild(searchstringelement);
                }
                else
                {
                    //update the number of attempts
                    //read the iteration
                    int attempts = int.Parse(xq.ChildNodes[1].InnerText);
                    // int.Parse throws if the attempts text is not an integer, for example after
                    // the file was edited by hand.
                    xq.ChildNodes[1].InnerText = (attempts + 1).ToString();
                }

            }
            /// <summary>
            /// Stores the show matched in ms in the local database unless an equivalent entry
            /// exists. The id used is the part before the first "/" of ms.ShowIds[ms.MdbRun]. For
            /// "movies", an existing show with that id and no episodeid blocks the add; for
            /// "series", an existing show with the same id and sub-title does. Any other type skips
            /// the checks and always adds. Only non-empty mdb values produce elements.
            /// </summary>
            public void Add2LocalMdb(XmlDocument xlmdb, XmlNode xn, MdbScrub ms, string type)
            {
                bool conflictfound = false;

                // Only the segment before the first "/" is used, so ids "123/abc" and "123/def"
                // both become base id "123".
                string xpathbase = string.Format("/shows/show/showid[.={0}]", Utils.XPathEscapeDoubleQuotes(ms.ShowIds[ms.MdbRun].Split('/')[0]));

                switch (type)
                {
                    case "movies":
                        // The XPath test only checks whether the base id occurs at all. The loop
                        // then checks whether one of those shows lacks an episodeid. Once
                        // conflictfound is true it stays true, while the loop scans to the end.
                        if (xlmdb.SelectSingleNode(xpathbase) != null)
                        {
                            foreach (XmlNode xnnode in xlmdb.SelectNodes("/shows/show"))
                            {
                                XmlNode showidnode = xnnode.SelectSingleNode("showid");
                                XmlNode episodeidnode = xnnode.SelectSingleNode("episodeid");
                                // A show with the same base id and no episodeid counts as an
                                // existing movie. In that case conflictfound is set and the add is
                                // refused.
                                if (showidnode != null && showidnode.InnerText == ms.ShowIds[ms.MdbRun].Split('/')[0] && episodeidnode == null)
                                {
                                    conflictfound = true;
                                }
                            }
                        }
                        break;
                    case "series":
                        // A series entry conflicts only when both the show id and the sub-title
                        // already occur. Both must match within the same show element.
                        if (xlmdb.SelectSingleNode(string.Format("/shows/show[showid={0} and sub-title={1}]", Utils.XPathEscapeDoubleQuotes(ms.ShowIds[ms.MdbRun].Split('/')[0]), Utils.XPathEscapeDoubleQuotes(ms.mdb.subtitle))) != null)
                        {
                            conflictfound = true;
                        }
                        break;
                    default: break;
                }

                // On a conflict nothing is written. The user sees a warning, and the debug log
                // says which rule applied.
                if (!conflictfound)
                {
                    Log.LogLine(Log.Lvl.Info, "Added to Local DB", true, Log.OutputType.All);
                    // add to localdb, new complete item
                    XmlElement show = xlmdb.CreateElement("show");
                    // The new show is appended at the end of the root, so entries keep the order
                    // in which they were added.
                    xlmdb.DocumentElement.AppendChild(show);
                    // get the datepart of the mdbprog start attribute
                    string startdatepart = xn.Attributes["start"].Value.Substring(0, 8);
                    // create the 'entry-date' element en set value
                    XmlElement entrydate = xlmdb.CreateElement("entry-date");
                    entrydate.InnerText = DateTime.Today.Date.ToString("yyyyMMdd");
                    show.AppendChild(entrydate);
                    // create the showid element en set value
                    if (ms.ShowId != "")
                    {
                        // create the 'showid' element en set value
                        XmlElement showid = xlmdb.CreateElement("showid");
                        // The stored id is the same base id used in the conflict check, not
                        // ms.ShowId, so later checks compare like with like.
                        showid.InnerText = ms.ShowIds[ms.MdbRun].Split('/')[0];
                        show.AppendChild(showid);
                    }
                    // create the episodeid element en set value
                    if (ms.mdb.episode_id != "")
                    {
                        // create the 'episodeid' element en set value
                        XmlElement episodeid = xlmdb.CreateElement("episodeid");
                        episodeid.InnerText = Utils.stripNonValidXMLCharacters(ms.mdb.episode_id);
                        show.AppendChild(episodeid);
                    }
                    // create the episodenum element en set value
                    if (ms.mdb.episode != "")
                    {
                        // create the 'episode' element en set value
                        XmlElement episode = xlmdb.CreateElement("episode-num");
                        episode.InnerText = Utils.stripNonValidXMLCharacters(ms.mdb.episode);
                        show.AppendChild(episode);
                    }
                    // create the 'titles' element en set values
                    if (ms.mdb.title != "")
                    {
                        XmlElement titles = xlmdb.CreateElement("titles");
                        show.AppendChild(titles);
                        // Multi-valued MDb strings separate items with "|". Trimming "|" at both
                        // ends before splitting prevents an empty element at the start or end:
                        // "|A|B|" gives title elements A and B.
                        foreach (string s in Utils.stripNonValidXMLCharacters(ms.mdb.title).Trim('|').Split('|'))
                        {
                            XmlElement title = xlmdb.CreateElement("title");
                            title.InnerText = s;
                            titles.AppendChild(title);
                        }
                    }
                    // create the 'subtitle' element en set values
                    if (ms.mdb.subtitle != "")
                    {
                        // create the 'sub-title' element en set value
                        XmlElement subtitle = xlmdb.CreateElement("sub-title");
                        subtitle.InnerText = Utils.stripNonValidXMLCharacters(ms.mdb.subtitle);
                        show.AppendChild(subtitle);
                    }
                    // create the 'plot' element en set values
                    if (ms.mdb.plot != "")
                    {
                        // create the 'plot' element en set value
                        XmlElement plot = xlmdb.CreateElement("plot");
                        plot.InnerText = Utils.stripNonValidXMLCharacters(ms.mdb.plot);
                        show.AppendChild(plot);
                    }
                    // credits is created once if either list is non-empty, and holds all directors
                    // before all actors.
                    if (ms.mdb.actor != "" || ms.mdb.director != "")
                    {
                        // create the 'credits' element en set values
                        XmlElement credits = xlmdb.CreateElement("credits");
                        show.AppendChild(credits);
                        if (ms.mdb.director != "")
                        {
                            foreach (string s in Utils.stripNonValidXMLCharacters(ms.mdb.director).Trim('|').Split('|'))
                            {
                                XmlElement director = xlmdb.CreateElement("director");
                                director.InnerText = s;
                                credits.AppendChild(director);
                            }
                        }
                        if (ms.mdb.actor != "")
                        {
                            foreach (string s in Utils.stripNonValidXMLCharacters(ms.mdb.actor).Trim('|').Split('|'))
                            {
                                XmlElement actor = xlmdb.CreateElement("actor");
                                actor.InnerText = s;
                                credits.AppendChild(actor);
                            }
                        }
                    }

                    // create the 'productiondate' element en set value
                    if (ms.mdb.productiondate != "")
                    {
                        // create the 'date' element en set value
                        XmlElement date = xlmdb.CreateElement("date");
                        date.InnerText = ms.mdb.productiondate;
                        show.AppendChild(date);
                    }
                    // create the 'starrating' element en set value
                    if (ms.mdb.starrating != "")
                    {
                        // create the 'star-rating' element en set value
                        XmlElement starrating = xlmdb.CreateElement("star-rating");
                        starrating.InnerText = ms.mdb.starrating;
                        // votes exists only as an attribute of star-rating, so a vote count
                        // without a star rating is not stored.
                        if (ms.mdb.starratingvotes != "")
                        {
                            starrating.SetAttribute("votes", ms.mdb.starratingvotes);
                        }
                        show.AppendChild(starrating);
                    }
                    // create the 'showicon' element en set value
                    if (ms.mdb.showicon != "")
                    {
                        // create the 'icon' element en set value
                        XmlElement icon = xlmdb.CreateElement("icon");
                        // The icon location goes into a src attribute, the same place EpgElements
                        // reads icons from in the EPG.
                        icon.SetAttribute("src", ms.mdb.showicon);
                        show.AppendChild(icon);
                    }
                    // create the 'category' element en set value
                    if (ms.mdb.category != "")
                    {
                        // create the 'category' element en set value
                        XmlElement category = xlmdb.CreateElement("category");
                        category.InnerText = ms.mdb.category;
                        show.AppendChild(category);
                    }
                    // create the 'commentsummary' element en set values
                    if (ms.mdb.commentsummary != "")
                    {
                        // create the 'commentsummaries' element en set values
                        XmlElement commentsummaries = xlmdb.CreateElement("commentsummaries");
                        show.AppendChild(commentsummaries);
                        // Comment summaries are split on "|" like titles, giving one
                        // commentsummary element per item.
                        foreach (string s in Utils.stripNonValidXMLCharacters(ms.mdb.commentsummary).Trim('|').Split('|'))
                        {
                            XmlElement commentsummary = xlmdb.CreateElement("commentsummary");
                            commentsummary.InnerText = s;
                            commentsummaries.AppendChild(commentsummary);
                        }
                    }
                    // create the 'review' element en set value
                    if (ms.mdb.review != "")
                    {
                        // create the 'review' element en set value
                        XmlElement review = xlmdb.CreateElement("review");
                        review.InnerText = Utils.stripNonValidXMLCharacters(ms.mdb.review);
                        show.AppendChild(review);
                    }
                    // create the 'description' element en set value
                    if (ms.mdb.description != "")
                    {
                        // create the 'description' element en set value
                        XmlElement description = xlmdb.CreateElement("description");
                        description.InnerText = Utils.stripNonValidXMLCharacters(ms.mdb.description);
                        show.AppendChild(description);

                    }

                }
                else
                {
                    Log.LogLine(Log.Lvl.Warning, "Warning ! Cannot add to local MDB, see logfile !!", true, Log.OutputType.All);
                    switch (type)
                    {
                        case "movies":
                            Log.LogLine(Log.Lvl.Debug, "\tWarning ! Conflicting show with same Showid in local DB!!", true, Log.OutputType.All);
                            break;
                        case "series":
                            Log.LogLine(Log.Lvl.Debug, "\tWarning ! Conflicting show with same Showid and same Subtitle in local DB!!", true, Log.OutputType.All);
                            break;
                    }
                    Log.LogLine(Log.Lvl.Debug, "\tCannot add to local DB!!", true, Log.OutputType.All);
                }
            }
            /// <summary>
            /// Loads the local database from Path, or builds an empty one with a "shows" root when
            /// the file does not exist. It returns null when the file cannot be parsed or has no
            /// "shows" root, so callers must check for null. With mode "i", show and no-match
            /// entries whose entry-date is before today are removed first, leaving only entries
            /// dated today or later.
            /// </summary>
            public XmlDocument LMdb(string Path, string mode)
            {
                // load local mdb into xmldocument
                XmlDocument Mdb = new XmlDocument();
                bool loaded = true;
                if (File.Exists(Path))
                {
                    try
                    {
                        Mdb.Load(Path);
                    }
                    catch (Exception e)
                    {
                        // After a failed Load the document is empty, so the root check below also
                        // fails and logs its messages too.
                        loaded = false;
                        Log.LogLine(Log.Lvl.Error, "Corrupt LocalMDB file - " + Path, true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Error, e.Message, true, Log.OutputType.All);
                    }
                    if (Mdb.SelectSingleNode("/shows") == null)
                    {
                        loaded = false;
                        Log.LogLine(Log.Lvl.Error, "LocalMDB file - " + Path + " - doesn't contain ShowDatabase data", true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Error, "Check file content!", true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Error, "Cannot run MDB postprocessor", true, Log.OutputType.All);
                    }
                }
                else
                {
                    Log.LogLine(Log.Lvl.Info, "LocalMDB file " + Path + " not found   ... created a new one ... ", true, Log.OutputType.All);
                    //Empty Document so, create a new XML structure to save the (new)  shows to
                    XmlElement root = Mdb.CreateElement("shows");
                    // The new root records ProgramInfo.NameVersionAuthor in its
                    // generator-info-name attribute.
                    root.SetAttribute("generator-info-name", ProgramInfo.NameVersionAuthor);
                    Mdb.AppendChild(root);
                    loaded = true;
                }
                // check and remove all shows with older date 
                // only when called from the refresh action (mode = i)
                if (mode == "i")
                {
                    // Pruning also runs when loading failed. In that case nothing is selected,
                    // nothing is removed, and null is still returned.
                    XmlNode root = Mdb.SelectSingleNode("/shows");
                    string today = DateTime.Now.Date.ToString("yyyyMMdd");
                    // Entries without an entry-date child never satisfy the comparison, so they
                    // are kept.
                    foreach (XmlNode xn in new Isolator(Mdb.SelectNodes(string.Format("/shows/show[entry-date < '{0}']", today))))
                    {
                        root.RemoveChild(xn);
                    }
                    foreach (XmlNode xn in new Isolator(Mdb.SelectNodes(string.Format("/shows/no-match[entry-date < '{0}']", today))))
                    {
                        root.RemoveChild(xn);
                    }
                }

                if (loaded) { return Mdb; } else { return null; }
            }
        }
        #endregion // LocalMdb
        #region PrimarySearch
        public partial class PrimarySearch
        {
            /// <summary>
            /// The string fields start as "" and the getters return empty strings until a value is
            /// set. m_xnlmdb and m_showid start as null.
            /// </summary>
            string m_title = "";
            string m_subtitle = "";
            string m_productiondate = "";
            string m_actor = "";
            string m_director = "";
            string m_episodenum = "";
            string m_episodesystem = "";
            XmlNode m_xnlmdb;
            string m_showid;

            public string Title { get { return m_title; } }
            public string Subtitle { get { return m_subtitle; } }
            public string Productiondate { get { return m_productiondate; } }
            public string Actor { get { return m_actor; } }
            public string Director { get { return m_director; } }
            public string EpisodeNum { get { return m_episodenum; } }
            public string EpisodeSystem { get { return m_episodesystem; } }
            public XmlNode XnLmdb { get { return m_xnlmdb; } }
            public string ShowId { get { return m_showid; } }
            public PrimarySearch()
            { }
            /// <summary>
            /// Returns how many times searchstring has failed before, read from the attempts child
            /// of its no-match entry, or 0 when there is no entry. An entry recorded twice by
            /// AddNoMatch2LocalMdb gives 2.
            /// </summary>
            public int NoMatch(XmlDocument xlmdb, string searchstring)
            {
                int attempts = 0;
                // Quotes are stripped exactly as in AddNoMatch2LocalMdb and RemoveNoMatch, so the
                // lookup finds entries stored under the stripped form.
                searchstring = searchstring.Replace("\"", "");
                string xpath = string.Format("/shows/no-match[searchstring=\"{0}\"]", searchstring);
                XmlNode xq = xlmdb.SelectSingleNode(xpath);
                if (xq != null)
                {
                    attempts = int.Parse( xq.ChildNodes[1].InnerText);
                }
                return attempts;
            }
        }
        #endregion // PrimarySearch
    }
}
