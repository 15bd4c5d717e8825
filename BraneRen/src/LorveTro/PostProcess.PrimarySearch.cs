/*
 * Matches XMLTV programme entries against a local XML cache of shows and builds the primary search
 * URL for an online lookup. PrimarySearch.GetSearchStrings must run first: it copies title, date,
 * sub-title and first credits from a programme node into the search keys and publishes them to
 * PostProcess.mdbscrub. InLocalMdb then scores cached show nodes against those keys through
 * matchmustandoptional, and GetPrimaryUrl assembles a URL from configured parts using the same
 * keys. LocalMdb.LMdb loads or creates the cache under a shows element and in mode "i" drops
 * records entered before today. Add2LocalMdb appends a show built from MdbScrub results when it is
 * not cached yet, and UpdateXmltv reads a programme's elements into flat string fields.
 */
using System;
using System.IO;

using System.Collections.Generic;

using System.Xml;
using System.Web;

namespace LorveTro
{
    partial class PostProcess
    {

        /// <summary>
        /// Holds the search keys of one programme and the cache node they were last compared with;
        /// GetSearchStrings fills the keys, InLocalMdb and GetPrimaryUrl read them, and
        /// matchmustandoptional scores m_xnlmdb against them.
        /// </summary>
        public class PrimarySearch
        {
            /// <summary>
            /// Search keys taken from the programme by GetSearchStrings; each starts empty, and an
            /// empty key adds no point when matching and adds nothing but an empty string to the
            /// URL.
            /// </summary>
            string m_title = "";
            string m_subtitle = "";
            string m_productiondate = "";
            string m_actor = "";
            string m_director = "";
            /// <summary>
            /// Cache show node currently being scored; InLocalMdb leaves it on the last candidate
            /// it examined, which is the accepted one only if that candidate reached the minimum
            /// score.
            /// </summary>
            XmlNode m_xnlmdb = null;
            /// <summary>
            /// Showid read from m_xnlmdb, set only by the InLocalMdb branch that searches without a
            /// given showid.
            /// </summary>
            string m_showid = null;

            public string Title { get { return m_title; } }
            public string Subtitle { get { return m_subtitle; } }
            public string Productiondate { get { return m_productiondate; } }
            public string Actor { get { return m_actor; } }
            public string Director { get { return m_director; } }
            public XmlNode XnLmdb { get { return m_xnlmdb; } }
            public string ShowId { get { return m_showid; } }

            public PrimarySearch()
            {
            }

            /// <summary>
            /// Finds a cached no-match record whose searchstring child equals the given text and
            /// returns the integer held in that record's second child node; int.Parse throws if
            /// that text is not an integer.
            /// </summary>
            public int NoMatch(XmlDocument xlmdb, string searchstring)
            {
                // returns the pattern match count for no-result in xlmdb
                // returns zero if there is no-match on the searchstring
                int match = 0;
                // Double quotes are removed because the text is placed inside a double-quoted
                // XPath literal on the next line, where a quote would end the literal early.
                searchstring = searchstring.Replace("\"", "");
                XmlNode xnnomatch = xlmdb.SelectSingleNode("//no-match[searchstring = " + "\"" + searchstring + "\"]");
                if (xnnomatch != null)
                {
                    // ChildNodes[1] depends on the count being the record's second child, after
                    // searchstring; the element name is not checked.
                    match = int.Parse(xnnomatch.ChildNodes[1].InnerText);
                }
                return match;
            }


            // match and finds a show in the xlmdb - returns the match level
            public int InLocalMdb(XmlDocument xddb, XmlNode xnshow, string showid, string type)
            {
                // The returned value is the score of the last candidate scored: 0 when none was
                // scored, -10 when it failed a must rule, otherwise the number of must and
                // optional rules it met.
                int match = 0;
                int matchheigth = 0;
                // The minimum score depends on the type; any type other than movies or series
                // keeps 0, so neither loop below runs and the result is 0.
                switch (type)
                {
                    case "movies":
                        matchheigth = mdbconfig.MovieMatchMinimum;
                        break;
                    case "series":
                        matchheigth = mdbconfig.SerieMatchMinimum;
                        break;
                }

                // Without a showid the cache is searched by content; with one, the part before the
                // first '/' selects shows by id.
                if (showid == null || showid == "")
                {
                    // matching for a match on productiondate
                    XmlNodeList xnlshow;
                    if (m_productiondate != "")
                    {
                        // select shows in reasonable span - to avoid irregulare relocation
                        double maxspan = scrub.ConvertToDouble(m_productiondate) + 1;
                        string productiondatemax = maxspan.ToString();
                        double minspan = scrub.ConvertToDouble(m_productiondate) - 1;
                        string productiondatemin = minspan.ToString();

                        // With a programme date Y the query keeps shows dated from Y-1 to Y+1;
                        // XPath 1.0 >= and <= compare the values as numbers even though they are
                        // quoted here.
                        xnlshow = xddb.SelectNodes("//show[date >= \"" + productiondatemin + "\"" + " and " + "date <= \"" + productiondatemax + "\"]");
                    }
                    else
                    {
                        // Without a programme date every cached show is a candidate.
                        xnlshow = xddb.SelectNodes("//show");
                    }

                    if (xnlshow.Count > 0)
                    {
                        // Candidates are scored in document order until one reaches the type's
                        // minimum; each is scored from 0 on its own, so the result never mixes
                        // points from two shows.
                        for (int i = 0; match < matchheigth && i < xnlshow.Count; i++)
                        {
                            match = 0;
                            // matchmustandoptional reads the candidate through m_xnlmdb, so the
                            // field has to be set before the call.
                            m_xnlmdb = xnlshow[i];
                            match = matchmustandoptional(match, type);  // if match >0 then this show is match aproved on "must" and "optional" regualations
                        }
                    }
                    
                    // The showid is taken from whatever node m_xnlmdb holds, which after the loop
                    // is the last candidate scored, whether or not it reached the minimum.
                    if (m_xnlmdb != null)
                    {
                        m_showid = m_xnlmdb.SelectSingleNode("showid").InnerText;
                    }
                }
                else
                {
                    // Only the part before the first '/' is used as the id; e.g. "123/abc" becomes
                    // "123".
                    showid = showid.Split('/')[0];
                    XmlNodeList xnlshow = null;

                    try
                    {
                        // The id is inserted unquoted and is parsed as part of the XPath
                        // expression; text that is not a valid XPath term makes SelectNodes throw,
                        // which is logged and leaves xnlshow null.
                        xnlshow = xddb.SelectNodes("//show[showid = " + showid + "]");
                    }
                    catch
                    {
                        Program.utils.Log("Irregular showid " + "\"" + showid + "\"" + " skipped");
                    }

                    // No show with this id leaves match at 0; m_showid is not updated on this
                    // branch.
                    if (xnlshow != null && xnlshow.Count != 0)
                    {
                        // Same stop rule as the content search: the first show with this id that
                        // reaches the minimum ends the loop.
                        for (int i = 0; match < matchheigth && i < xnlshow.Count; i++)
                        {
                            match = 0;
                            m_xnlmdb = xnlshow[i];
                            match = matchmustandoptional(match, type);  // if match >0 then this show is match aproved on "must" and "optional" regualations
                        }
                    }
                }
                return match;
            }

            /// <summary>
            /// Scores m_xnlmdb against the search keys starting from quality; every configured must
            /// rule has to add a point or the score becomes -10, and only then do the optional
            /// rules add one point each. With must rules title and sub-title, a matching title and
            /// a differing sub-title give 1, which is below 2 and so returns -10.
            /// </summary>
            private int matchmustandoptional(int quality, string type)
            {
                float lev;
                string[] must = null;   // decision parts that MUST match
                int numbalmust = 0;     // number of must
             
                // An unlisted type leaves must null; quality then keeps its input, and with an
                // input of 0 the optional rules are skipped as well.
                switch (type)
                {
                    case "movies":
                        if (PostProcess.mdbconfig.MovieMatchMust != null)
                        {
                            must = PostProcess.mdbconfig.MovieMatchMust;
                            numbalmust = PostProcess.mdbconfig.MovieMatchMust.Length;
                        } 
                        break;
                    case "series":
                        if (PostProcess.mdbconfig.SerieMatchMust != null)
                        {
                            must = PostProcess.mdbconfig.SerieMatchMust;
                            numbalmust = PostProcess.mdbconfig.SerieMatchMust.Length;
                        }
                        break;
                }

                if (must != null)
                {
                    // Each entry counts toward numbalmust, but only title and sub-title can add a
                    // point here.
                    foreach (string mustpart in must)
                    {
                        switch (mustpart)
                        {
                            case "title":
                                int titleindex = -1;
                                // --- must title match with the titles for the suggested show ---
                                if (m_title != "")
                                {
                                    // get similar title
                                    float hlev = 0;
                                    // A cached show may hold several titles under titles; the best
                                    // level among all of them is the one tested.
                                    XmlNodeList xntitle = m_xnlmdb.SelectNodes("titles/title");
                                    int i = 0;
                                    foreach (XmlNode title in xntitle)
                                    {
                                        lev = Program.utils.TitleMatchLev(title.InnerText, m_title);
                                        // Strict > keeps the earliest title on a tie, so index 0
                                        // is chosen whenever the first title ties for the best
                                        // level above 0; titleindex stays -1 when every level is
                                        // 0.
                                        if (lev > hlev)
                                        {
                                            hlev = lev;
                                            titleindex = i;
                                        }
                                        i++;
                                    }
                                    // match if higher than standard StringMatch
                                    if (hlev >= PostProcess.mdbini.StringMatch)
                                    {
                                        // A best level equal to StringMatch still counts, since
                                        // the test is >=.
                                        quality = quality + 1;
                                    }
                                    // prefers the first title
                                    if (titleindex == 0)
                                    {
                                        // if first title = xmltv title
                                        PostProcess.mdbscrub.FirstTitleMatch = true;
                                    }                         
                                }
                                // FirstTitleMatch above is set whenever the first title scores
                                // best, even if that level stayed below StringMatch, and this
                                // method only ever sets it to true.
                                continue;

                            case "sub-title":
                                // --- must subtitle match with the suggested show subtitle ---
                                if (m_subtitle != "")
                                {
                                    // Only the first sub-title element is compared; a cached show
                                    // without one gives no point, which fails this must rule.
                                    XmlNode xnmdbst = m_xnlmdb.SelectSingleNode("sub-title");
                                    if (xnmdbst != null)
                                    {
                                        float hlev = 0;
                                        string d_st = xnmdbst.InnerText;
             
                                        // hlev here holds a single comparison, not a maximum over
                                        // several values.
                                        hlev = Program.utils.TitleMatchLev(d_st, m_subtitle);
                                        // match if higher than standard StringMatch
                                        if (hlev >= PostProcess.mdbini.StringMatch)
                                        {
                                            quality = quality + 1;
                                        }
                                    }
                                }
                                continue;
                            // case "productiondate" - is used in selecting localmdb's
                        }
                    }
                    // --- check for must golds ---
                    if (quality < numbalmust)
                        quality = -10;
                }

                // --- check for optional matchs evaluating their weight ---
                if (quality > 0)
                {
                    // The optional list is chosen by type like the must list; these rules run only
                    // for a candidate that has a positive score after the must check.
                    string[] optional = null;
                    switch (type)
                    {
                        case "movies":
                            optional = PostProcess.mdbconfig.MovieMatchOptional;
                            break;
                        case "series":
                            optional = PostProcess.mdbconfig.SerieMatchOptional;
                            break;
                    }

                    // --- productiondate match with the suggested show productiondate -
                    foreach (string optionalpart in optional)
                    {
                        // Each recognised optional rule adds at most one point; names not handled
                        // here add nothing.
                        switch (optionalpart)
                        {
                            case "productiondate":
                                if (m_productiondate != "")
                                {
                                    XmlNode xnmdbpd = m_xnlmdb.SelectSingleNode("date");
                                    // The production date must equal the cached date text exactly;
                                    // no tolerance applies here, unlike the one-year window used
                                    // to pick candidates.
                                    if (xnmdbpd != null && xnmdbpd.InnerText == m_productiondate)
                                    {
                                        quality = quality + 1;
                                    }
                                }
                                continue;
                            case "actor":
                                // --- optional actor match with the suggested show actors -
                                if (m_actor != "")
                                {
                                    // credits//actor finds actor elements at any depth under
                                    // credits, which includes the direct children Add2LocalMdb
                                    // writes.
                                    XmlNodeList xnlmdbactor = m_xnlmdb.SelectNodes("credits//actor");
                                    // A cached show with no actors ends this rule without a point.
                                    if (xnlmdbactor.Count == 0)
                                        continue;

                                    string[] mdbactors = new string[xnlmdbactor.Count];
                                    for (int i = 0; i < xnlmdbactor.Count; i++)
                                    {
                                        mdbactors[i] = xnlmdbactor[i].InnerText;
                                    }
                                    // hlev ends as the best NameMatchLev over all cached actors
                                    // and is then compared with StringMatch.
                                    float hlev = 0;
                                    lev = 0;
                                    foreach (string s_mdbactor in mdbactors)
                                    {
                                        // Only the programme's first actor, kept by
                                        // GetSearchStrings, is compared.
                                        lev = Program.utils.NameMatchLev(m_actor, s_mdbactor);
                                        if (lev > hlev) hlev = lev;
                                    }
                                    if (hlev >= PostProcess.mdbini.StringMatch)
                                    {
                                        quality = quality + 1;
                                    }
                                }
                                continue;

                            case "director":
                                // --- optional director match with the suggested show producers -
                                if (m_director != "")
                                {
                                    // Director matching mirrors the actor rule, comparing the
                                    // programme's first director with each cached director.
                                    XmlNodeList xnlmdbdirector = m_xnlmdb.SelectNodes("credits//director");
                                    if (xnlmdbdirector.Count == 0)
                                        continue;

                                    string[] mdbdirectors = new string[xnlmdbdirector.Count];
                                    for (int i = 0; i < xnlmdbdirector.Count; i++)
                                    {
                                        mdbdirectors[i] = xnlmdbdirector[i].InnerText;
                                    }
                                    float hlev = 0;
                                    lev = 0;
                                    foreach (string s_mdbdirector in mdbdirectors)
                                    {
                                        lev = Program.utils.NameMatchLev(m_director, s_mdbdirector);
                                        if (lev > hlev) hlev = lev;
                                    }
                                    if (hlev >= PostProcess.mdbini.StringMatch)
                                    {
                                        quality = quality + 1;
                                    }
                                }
                                continue;
                        }
                    }
                }
                // InLocalMdb compares this result with the type's minimum; -10 is below any
                // positive minimum.
                return quality;
            }

            /// <summary>
            /// Builds the primary search URL from configured parts: parts[0] may carry a urlencode
            /// directive, quoted names such as 'title' are replaced by search keys, and other parts
            /// are copied as literal text. The result is stored in mdbscrub.UrlPrimary, the
            /// selected scrub operations run, and the value UrlPrimary holds afterwards is
            /// returned.
            /// </summary>
            public string GetPrimaryUrl(string[] parts)
            {
                string parturl = "";
                bool encode = false;
                int[] encodekeys = null;

                // xmlencode .. is done with or withoutprecount directive from user
                if (parts[0].Contains("urlencode"))
                {
                    encode = true;
                    // The key list follows the first '=' with ')' removed; e.g. a directive ending
                    // "urlencode=0,2)" yields keys 0 and 2.
                    string s = parts[0].Replace(")", "").Split('=')[1];
                    string[] s_encodekeys = s.Split(',');
                    encodekeys = new int[s_encodekeys.Length];
                    // int.Parse throws on a key that is not an integer after trimming.
                    for (int c = 0; c < s_encodekeys.Length; c++)
                    {
                        // number of urlencodeentities must match encodekey count (ie.:'title' and 'productiondate' separated by '+'
                        encodekeys[c] = int.Parse(s_encodekeys[c].Trim());
                    }
                }

                // ekc points at the next key to honour; keys are consumed in order, so they only
                // all take effect when listed in ascending order.
                int ekc = 0;
                bool nowencode = false;
                for (int i = 0; i < parts.Length; i++)
                {
                    string s = parts[i];
                    // Key k selects part k+1, because part 0 holds the directive; with keys 0 and
                    // 2, parts 1 and 3 are encoded and part 2 is not, and ekc advances only on a
                    // hit.
                    if (encode && ekc < encodekeys.Length && encodekeys[ekc] == i - 1)
                    {
                        nowencode = true;
                        ekc++;
                    }
                    else
                    {
                        nowencode = false;
                    }
                    // Any part containing "url", including the directive in parts[0], is left out
                    // of the output.
                    if (!s.Contains("url"))
                    {
                        switch (s)
                        {
                            // The title is inserted whether or not it is empty.
                            case "'title'":
                                if (nowencode)
                                    s = HttpUtility.UrlEncode(m_title).Replace("?", "");
                                else
                                    s = m_title.Replace("?", "");
                                parturl = parturl + s;
                                continue;

                            // An empty date adds nothing and leaves its neighbouring '+' parts to
                            // the separator handling and cleanup below.
                            case "'productiondate'":
                                if (m_productiondate == "")
                                    continue;
                                if (nowencode)
                                    s = HttpUtility.UrlEncode(m_productiondate);
                                else
                                    s = m_productiondate;
                                parturl = parturl + s;
                                continue;

                            // A credit prefers the director over the actor; s still equals the
                            // placeholder when both are empty, and that case adds nothing.
                            case "'credit'":
                                if (m_director != "")
                                    s = m_director;
                                else if (m_actor != "")
                                    s = m_actor;
                                if (s == "'credit'") // neither exist
                                    s = "";
                                if (s == "")
                                    continue;
                                if (nowencode)
                                    s = HttpUtility.UrlEncode(s);
                                parturl = parturl + s;
                                continue;
                        }
                        // not discribed (or uterning) parts eg.: & / "productiondate"
                        if (nowencode)
                        {
                            // A '+' part is skipped only when the URL already ends with a '+' in
                            // the same form, encoded or plain, so empty keys do not leave runs of
                            // separators.
                            s = HttpUtility.UrlEncode(s);
                            if ((s != HttpUtility.UrlEncode("+")) || (!parturl.EndsWith(HttpUtility.UrlEncode("+")))) 
                                // attach with (not encoded) "+" if preceding doesn't end with (encoded) "+" 
                                parturl = parturl + s;
                        }
                        else if ((s != "+") || (!parturl.EndsWith("+")))
                            // attach with (not encoded) "+" if preceding doesn't end with (not encoded) "+" 
                            parturl = parturl + s;
                    }
                }
                // clean up some "+" appendages
                parturl = parturl.Replace("++", "+");
                // A '+' directly before '&' is removed in plain and in encoded form, e.g. "a+&b"
                // becomes "a&b".
                parturl = parturl.Replace("+&", "&");
                parturl = parturl.Replace(HttpUtility.UrlEncode("+") + "&", "&");

                // The value returned is whatever UrlPrimary holds after the scrub operations
                // below.
                PostProcess.mdbscrub.UrlPrimary = parturl;

                // do mdb scrub operations
                string[] sop = {"url_primarysearch"
                                           ,"mdb_variable_element" 
                                           ,"mdb_temp_1" 
                                           ,"mdb_temp_2" 
                                           ,"mdb_temp_3"
                                           ,"mdb_temp_4"  
                                           ,"mdb_temp_5" 
                                           ,"mdb_temp_6"};
                // Scrub operations run only when the ini defines at least one; the names in sop
                // are passed to SelectedOperations to pick which are applied.
                if (PostProcess.mdbini.Operations.Count > 0)
                    PostProcess.scrub.ScrubOperations(mdbscrub.SelectedOperations(sop), "mdb", false, false);

                return PostProcess.mdbscrub.UrlPrimary;
            }

            /// <summary>
            /// Reads a programme node into the search keys, builds a quoted search string from them
            /// and copies the keys to mdbscrub for macro substitution.
            /// </summary>
            public string GetSearchStrings(XmlNode show, MdbIni mi, string type)
            {
                string parturl = "";
                string credit = "";

                // Only direct children are examined; a repeated title, date or sub-title child
                // overwrites the earlier value, while in credits the first director and first
                // actor are kept.
                foreach (XmlNode xn in show.ChildNodes)
                {
                    if (xn.Name == "title")
                    {
                        m_title = xn.InnerText;
                    }
                    if (xn.Name == "date")
                    {
                        m_productiondate = xn.InnerText;
                    }
                    if (xn.Name == "sub-title")
                    {
                        m_subtitle = xn.InnerText;
                    }
                    if (xn.Name == "credits")
                    {
                        foreach (XmlNode xncredit in xn.ChildNodes)
                        {
                            // credit takes whichever of director or actor appears first in credits
                            // order.
                            if (xncredit.Name == "director" && m_director == "")
                            {
                                m_director = Program.utils.RemoveNoNameComponents(xncredit.InnerText);
                                if (credit == "")
                                    credit = m_director;
                            }
                            if (xncredit.Name == "actor" && m_actor == "")
                            {
                                m_actor = Program.utils.RemoveNoNameComponents(xncredit.InnerText);
                                if (credit == "")
                                    credit = m_actor;
                            }
                        }
                    }
                    // --- productiondate is in title (probably (xyz)) -  found to be a problem in some cases
                    if (m_productiondate != "" && m_title.Contains("(" + m_productiondate + ")"))
                    {
                        // With date Y and title "Film (Y)" the year is removed and then the empty
                        // brackets, giving "Film " with its trailing space; the check runs after
                        // every child, so it applies whichever of title and date comes first.
                        m_title = m_title.Replace(m_productiondate, "").Replace("()", "");
                    }
                }

                // Shape is "title" + "sub-title" + (date) + "credit"; the cleanup drops the date
                // part when the date is empty and any empty quoted field followed by " +", so an
                // empty sub-title gives "Film" +  (Y) + "Name".
                parturl = "\"" + m_title + "\" + " + "\"" + m_subtitle + "\" + " + "(" + m_productiondate + ") + " + "\"" + credit + "\"";
                // cleanup
                parturl = parturl.Replace("() + ", "").Replace("\"\" +", "");

                // set values for macrosubsitution in mdbscrub from module run
                PostProcess.mdbscrub.XTitle = m_title;
                // These values are set on every call, so they describe the programme most recently
                // read.
                PostProcess.mdbscrub.XSubTitle = m_subtitle;
                PostProcess.mdbscrub.XProductionDate = m_productiondate;
                PostProcess.mdbscrub.XActor = m_actor;
                PostProcess.mdbscrub.XDirector = m_director;

                return parturl;
            }
        }

        private partial class LocalMdb
        {
            /// <summary>
            /// Builds an XPath 1.0 string literal for any text: double quotes when it has none,
            /// else single quotes, else concat of pieces split at each double quote. E.g. a"b'c
            /// becomes concat("a", '"', "b'c"); null is treated as empty.
            /// </summary>
            private static string SubTitleXPathLiteral(string s)
            {
                s = s ?? "";
                if (!s.Contains("\"")) return "\"" + s + "\"";
                if (!s.Contains("'")) return "'" + s + "'";
                return "concat(\"" + s.Replace("\"", "\", '\"', \"") + "\")";
            }

            /// <summary>
            /// Appends a show element for the current MdbScrub run unless the cache already holds
            /// it, writing the elements that InLocalMdb and matchmustandoptional read later:
            /// showid, titles/title, sub-title, date and credits.
            /// </summary>
            public void Add2LocalMdb(XmlDocument xlmdb, XmlNode xn, MdbScrub ms, string type)
            {
                bool addLocalDb = false;

                // The id is ShowIds[MdbRun] up to the first '/', inserted unquoted as in
                // InLocalMdb.
                XmlNode xmdbnode = xlmdb.SelectSingleNode("//showid[. = " + ms.ShowIds[ms.MdbRun].Split('/')[0] + "]");
                // MdbSubTitle is written as an XPath literal whose quoting suits the quotes it
                // contains. Only a sub-title of a show with the same showid is looked up.
                XmlNode mdbsubxnode = xlmdb.SelectSingleNode("//show[showid = " + ms.ShowIds[ms.MdbRun].Split('/')[0] + "]/sub-title[. = " + SubTitleXPathLiteral(ms.MdbSubTitle) + "]");

                // A movie counts as cached when its showid is found. A series also needs that
                // show to hold the subtitle. Any other type leaves addLocalDb
                // false, so the show is always added.
                switch (type)
                {
                    case "movies":
                        addLocalDb = (xmdbnode != null);
                        break;
                    case "series":
                        addLocalDb = (xmdbnode != null && mdbsubxnode != null);
                        break;
                }
                if (!addLocalDb)
                {
                    Console.WriteLine("Added to Local DB");
                    Program.utils.Log("Added to Local DB");

                    // The new show is appended to the document element, which LMdb creates as
                    // shows for a new cache.
                    XmlElement show = xlmdb.CreateElement("show");
                    xlmdb.DocumentElement.AppendChild(show);


                    string wgstart = xn.Attributes["start"].Value.Substring(0, 8);
                    XmlElement xe_wgstart = xlmdb.CreateElement("entry-date");
                    // entry-date is today's date as yyyyMMdd; LMdb in mode "i" removes shows whose
                    // entry-date is earlier than today, so in that mode a record survives only the
                    // day it was added.
                    xe_wgstart.InnerText = DateTime.Today.Date.ToString("yyyyMMdd");
                    show.AppendChild(xe_wgstart);

                    // Written when ms.ShowId is non-empty; the stored value is ShowIds[MdbRun] up
                    // to the first '/', the same form the lookups above use.
                    if (ms.ShowId != "")
                    {
                        XmlElement xe_showid = xlmdb.CreateElement("showid");
                        xe_showid.InnerText = ms.ShowIds[ms.MdbRun].Split('/')[0];
                        show.AppendChild(xe_showid);
                    }

                    if (ms.MdbEpisodeId != "")
                    {
                        XmlElement xe_episodeid = xlmdb.CreateElement("episodeid");
                        // Text from MdbScrub passes through stripNonValidXMLCharacters before
                        // storage; the date, star-rating, votes and icon values are stored as
                        // given.
                        xe_episodeid.InnerText = Program.utils.stripNonValidXMLCharacters(ms.MdbEpisodeId);
                        show.AppendChild(xe_episodeid);
                    }
                    if (ms.MdbEpisode != "")
                    {
                        XmlElement xe_episodenum = xlmdb.CreateElement("episode-num");
                        xe_episodenum.InnerText = Program.utils.stripNonValidXMLCharacters(ms.MdbEpisode);
                        show.AppendChild(xe_episodenum);
                    }

                    if (ms.MdbTitle != "")
                    {
                        XmlElement xe_titles = xlmdb.CreateElement("titles");
                        show.AppendChild(xe_titles);

                        // try to check for non-allowed XML-characters and remove them
                        string[] mdbtitle = Program.utils.stripNonValidXMLCharacters(ms.MdbTitle).Split('|');

                        foreach (string title in mdbtitle)
                        {
                            XmlElement xe_title = xlmdb.CreateElement("title");
                            xe_title.InnerText = title;
                            xe_titles.AppendChild(xe_title);
                        }
                    }
                    if (ms.MdbSubTitle != "")
                    {
                        XmlElement xe_subtitle = xlmdb.CreateElement("sub-title");
                        xe_subtitle.InnerText = Program.utils.stripNonValidXMLCharacters(ms.MdbSubTitle);
                        show.AppendChild(xe_subtitle);
                    }
                    if (ms.MdbPlot != "")
                    {
                        XmlElement xe_plot = xlmdb.CreateElement("plot");
                        xe_plot.InnerText = Program.utils.stripNonValidXMLCharacters(ms.MdbPlot);
                        show.AppendChild(xe_plot);
                    }
                    // A credits element is added only if a director or an actor is present;
                    // directors are written before actors, each '|'-separated name as its own
                    // element.
                    if (ms.MdbActor != "" || ms.MdbDirector != "")
                    {
                        XmlElement xe_credits = xlmdb.CreateElement("credits");
                        show.AppendChild(xe_credits);
                        if (ms.MdbDirector != "")
                        {
                            string[] mdbdirectors = Program.utils.stripNonValidXMLCharacters(ms.MdbDirector).Split('|');
                            foreach (string mdbdirector in mdbdirectors)
                            {
                                XmlElement xe_director = xlmdb.CreateElement("director");
                                xe_director.InnerText = mdbdirector;
                                xe_credits.AppendChild(xe_director);
                            }
                        }
                        if (ms.MdbActor != "")
                        {
                            string[] mdbactors = Program.utils.stripNonValidXMLCharacters(ms.MdbActor).Split('|');
                            foreach (string mdbactor in mdbactors)
                            {
                                XmlElement xe_actor = xlmdb.CreateElement("actor");
                                xe_actor.InnerText = mdbactor;
                                xe_credits.AppendChild(xe_actor);
                            }
                        }
                    }

                    if (ms.MdbProductionDate != "")
                    {
                        XmlElement xe_date = xlmdb.CreateElement("date");
                        xe_date.InnerText = ms.MdbProductionDate;
                        show.AppendChild(xe_date);
                    }
                    
                    if (ms.MdbStarrating != "")
                    {
                        XmlElement xe_starrating = xlmdb.CreateElement("star-rating");
                        xe_starrating.InnerText = ms.MdbStarrating;
                        if (ms.MdbStarratingVotes != "")
                        {
                            // votes is an attribute of star-rating and is written only together
                            // with a non-empty rating.
                            xe_starrating.SetAttribute("votes", ms.MdbStarratingVotes);
                        }
                        show.AppendChild(xe_starrating);
                    }

                    if (ms.MdbShowicon != "")
                    {
                        XmlElement xe_showicon = xlmdb.CreateElement("icon");
                        xe_showicon.SetAttribute("src", ms.MdbShowicon);
                        show.AppendChild(xe_showicon);
                    }
                    if (ms.MdbCommentSummary != "")
                    {
                        XmlElement xe_commentsummaries = xlmdb.CreateElement("commentsummaries");
                        show.AppendChild(xe_commentsummaries);
                        // Comment summaries follow the same '|' splitting, one commentsummary
                        // child each.
                        string[] mdbcommensums = Program.utils.stripNonValidXMLCharacters(ms.MdbCommentSummary).Split('|');
                        foreach (string mdbcommensum in mdbcommensums)
                        {
                            XmlElement xe_commentsummary = xlmdb.CreateElement("commentsummary");
                            xe_commentsummary.InnerText = mdbcommensum;
                            xe_commentsummaries.AppendChild(xe_commentsummary);
                        }
                    }

                    if (ms.MdbReview != "")
                    {
                        XmlElement xe_review = xlmdb.CreateElement("review");
                        xe_review.InnerText = Program.utils.stripNonValidXMLCharacters(ms.MdbReview);
                        show.AppendChild(xe_review);
                    }

                    if (ms.MdbDescription != "")
                    {
                        XmlElement xe_description = xlmdb.CreateElement("description");
                        xe_description.InnerText = Program.utils.stripNonValidXMLCharacters(ms.MdbDescription);
                        show.AppendChild(xe_description);
                    }
                }
            }

            /// <summary>
            /// Returns the cache document, or null when an existing file cannot be loaded or has no
            /// shows element; a missing file yields a new document whose root is shows. Mode "i"
            /// also removes show and no-match records entered before today.
            /// </summary>
            public XmlDocument LMdb(string Path, string mode)
            {
                // load or create MDB and clean up MDB

                XmlDocument xlmdb = new XmlDocument();
                bool LMdbOk = true;
                Utils ut = Program.utils;

                if (File.Exists(Path))
                {
                    try
                    {
                        xlmdb.Load(Path);
                    }
                    catch (Exception ex)
                    {
                        // A failed load is logged and marks the result unusable; the method still
                        // continues to the checks below.
                        LMdbOk = false;
                        ut.Log("Corrupt LocalMDB file - " + Path);
                        ut.Log("\n" + ex.Message);
                        Console.WriteLine("\nCorrupt LocalMDB file - "+ Path + "\n");
                    }

                    // test if shows exists
                    XmlNode xn = xlmdb.SelectSingleNode("//shows");
                    // //shows finds a shows element anywhere in the document, not only at the
                    // root.
                    if (xn == null)
                    {
                        LMdbOk = false;
                        ut.Log("LocalMDB file - " + Path + " - doesn't contain ShowDatabase data");
                        ut.Log("Check file content!");
                        ut.Log("Cannot run MDB postprocessor");

                        Console.WriteLine("\nLocalMDB file - " + Path + "\n - doesn't contain ShowDataBase data\n");
                        Console.WriteLine("Cannot run MDB postprocessor");
                    }
                }
                else
                {
                    ut.Log("LocalMDB file " + Path + " not found   ... created a new one ... ");
                    Console.Write("File " + Path + " not found, creating a new one .. \n");

                    XmlElement xe_shows = xlmdb.CreateElement("shows");
                    // The root records the program's name and version from config as
                    // generator-info-name.
                    xe_shows.SetAttribute("generator-info-name", Program.config.NameVersionAuthor);
                    xlmdb.AppendChild(xe_shows);

                    LMdbOk = true;
                }

                // clean up expired "no" and "show" records (leave today)
                if (mode == "i")
                {
                    // Expired records are removed from the shows element directly under the
                    // document node.
                    XmlNode xnshows = xlmdb.SelectSingleNode("shows");
                    // expired date ..
                    string mdbexpireddate = DateTime.Now.Date.ToString("yyyyMMdd");
                    // entry-date is yyyyMMdd, so comparing it with today's value in the same form
                    // orders by day; XPath 1.0 < converts both sides to numbers, and records
                    // entered today stay.
                    XmlNodeList xnlshowexpired = xlmdb.SelectNodes("//show[entry-date" + " < " + "'" + mdbexpireddate + "'" + "]");
                    foreach (XmlNode expiredshow in xnlshowexpired)
                    {
                        xnshows.RemoveChild(expiredshow);
                    }
                    // no-match records expire by the same rule, so NoMatch stops finding a failed
                    // search after the day it was stored.
                    xnlshowexpired = xlmdb.SelectNodes("//no-match[entry-date" + " < " + "'" + mdbexpireddate + "'" + "]");
                    foreach (XmlNode expiredshow in xnlshowexpired)
                    {
                        xnshows.RemoveChild(expiredshow);
                    }
                }
                // Callers receive null instead of a document when the file was unusable.
                if (LMdbOk) return xlmdb; else return null;
            }
        }

        private partial class UpdateXmltv
        {
            /// <summary>
            /// Ini settings given to the constructor; the parameterless constructor leaves this
            /// null.
            /// </summary>
            private MdbIni mi;

            string mdbshowid = "";
            string mdbepisodeid = "";
            string mdbepisodenum = "";
            string mdbepisodesystem = "";
            string mdbtitle = "";
            string mdbsubtitle = "";
            string mdbstarrating = "";
            string mdbcommentsummary = "";
            string mdbreview = "";
            string mdbplot = "";
            string mdbdescription = "";
            string mdbshowicon = "";
            string mdbdirector = "";
            string mdbactor = "";
            string mdbproductiondate = "";

            /// <summary>
            /// Values read from the XMLTV programme by EpgElements; an absent element leaves its
            /// field empty, and each field ending in attribute holds the lang, system or type
            /// attribute of its element.
            /// </summary>
            string epgtitle = "";
            string epgtitleattribute = "";
            string epgsubtitle = "";
            string epgsubtitleattribute = "";
            string epgdescription = "";
            string epgdescriptionattribute = "";
            string epgcredits = "";
            string epgdirector = "";
            string epgactor = "";
            string epgpresenter = "";
            string epgwriter = "";
            string epgcomposer = "";
            string epgcommentator = "";
            string epgproducer = "";
            string epgcategory = "";
            string epgrating = "";
            string epgproductiondate = "";
            string epgstarrating = "";
            string epgstarratingattribute = "";
            string epgepisode = "";
            string epgepisodeattribute = "";
            string epgshowicon = "";
            string epgsubtitles = "";
            string epgpremiere = "";
            string epgpreviousshown = "";
            string epgvideoaspect = "";
            string epgvideoquality = "";
            string epgreview = "";
            string epgreviewattribute = "";

            public UpdateXmltv()
            {
            }

            public UpdateXmltv(MdbIni mdbini)
            {
                mi = mdbini;
            }

            /// <summary>
            /// Copies one programme's XMLTV elements into the epg fields; repeatable elements are
            /// joined with '|', so categories drama and comedy give "drama|comedy".
            /// </summary>
            private void EpgElements(XmlNode xn)
            {
                XmlNode xntitle = xn.SelectSingleNode("title");
                if (xntitle != null)
                {
                    // Only the first title, sub-title and desc element is read, together with its
                    // lang attribute.
                    epgtitle = xntitle.InnerText;
                    XmlAttribute xattitlelang = xntitle.Attributes["lang"];
                    if (xattitlelang != null) epgtitleattribute = xattitlelang.Value;
                }
                xntitle = xn.SelectSingleNode("sub-title");
                if (xntitle != null)
                {
                    epgsubtitle = xntitle.InnerText;
                    XmlAttribute xattitlelang = xntitle.Attributes["lang"];
                    if (xattitlelang != null) epgsubtitleattribute = xattitlelang.Value;
                }
                xntitle = xn.SelectSingleNode("desc");
                if (xntitle != null)
                {
                    epgdescription = xntitle.InnerText;
                    XmlAttribute xattitlelang = xntitle.Attributes["lang"];
                    if (xattitlelang != null) epgdescriptionattribute = xattitlelang.Value;
                }

                xntitle = xn.SelectSingleNode("credits");
                if (xntitle != null)
                {
                    // epgcredits holds the text of all credit children run together, with no
                    // separators.
                    epgcredits = xntitle.InnerText;
                    // Each role is read only when one such element exists, so Remove drops the
                    // trailing '|' that the loop added; names are appended to the field's current
                    // value.
                    if (xntitle.SelectSingleNode("director") != null)
                    {
                        XmlNodeList xnlcredit = xntitle.SelectNodes("director");
                        foreach (XmlNode credit in xnlcredit)
                        {
                            epgdirector = epgdirector + credit.InnerText + "|";
                        }
                        epgdirector = epgdirector.Remove(epgdirector.Length - 1);
                    }
                    if (xntitle.SelectSingleNode("actor") != null)
                    {
                        XmlNodeList xnlcredit = xntitle.SelectNodes("actor");
                        foreach (XmlNode credit in xnlcredit)
                        {
                            epgactor = epgactor + credit.InnerText + "|";
                        }
                        epgactor = epgactor.Remove(epgactor.Length - 1);
                    }
                    if (xntitle.SelectSingleNode("presenter") != null)
                    {
                        XmlNodeList xnlcredit = xntitle.SelectNodes("presenter");
                        foreach (XmlNode credit in xnlcredit)
                        {
                            epgpresenter = epgpresenter + credit.InnerText + "|";
                        }
                        epgpresenter = epgpresenter.Remove(epgpresenter.Length - 1);
                    }
                    if (xntitle.SelectSingleNode("writer") != null)
                    {
                        XmlNodeList xnlcredit = xntitle.SelectNodes("writer");
                        foreach (XmlNode credit in xnlcredit)
                        {
                            epgwriter = epgwriter + credit.InnerText + "|";
                        }
                        epgwriter = epgwriter.Remove(epgwriter.Length - 1);
                    }
                    if (xntitle.SelectSingleNode("composer") != null)
                    {
                        XmlNodeList xnlcredit = xntitle.SelectNodes("composer");
                        foreach (XmlNode credit in xnlcredit)
                        {
                            epgcomposer = epgcomposer + credit.InnerText + "|";
                        }
                        epgcomposer = epgcomposer.Remove(epgcomposer.Length - 1);
                    }
                    if (xntitle.SelectSingleNode("commentator") != null)
                    {
                        XmlNodeList xnlcredit = xntitle.SelectNodes("commentator");
                        foreach (XmlNode credit in xnlcredit)
                        {
                            epgcommentator = epgcommentator + credit.InnerText + "|";
                        }
                        epgcommentator = epgcommentator.Remove(epgcommentator.Length - 1);
                    }
                    if (xntitle.SelectSingleNode("producer") != null)
                    {
                        XmlNodeList xnlcredit = xntitle.SelectNodes("producer");
                        foreach (XmlNode credit in xnlcredit)
                        {
                            epgproducer = epgproducer + credit.InnerText + "|";
                        }
                        epgproducer = epgproducer.Remove(epgproducer.Length - 1);
                    }
                }
                // category and rating use the same join, tested by count instead of a first-node
                // lookup.
                XmlNodeList xnlcategory = xn.SelectNodes("category");
                if (xnlcategory.Count != 0)
                {
                    foreach (XmlNode category in xnlcategory)
                    {
                        epgcategory = epgcategory + category.InnerText + "|";
                    }
                    epgcategory = epgcategory.Remove(epgcategory.Length - 1);
                }
                XmlNodeList xnlrating = xn.SelectNodes("rating");
                if (xnlrating.Count != 0)
                {
                    foreach (XmlNode rating in xnlrating)
                    {
                        epgrating = epgrating + rating.InnerText + "|";
                    }
                    epgrating = epgrating.Remove(epgrating.Length - 1);
                }
                XmlNode xnstarrating = xn.SelectSingleNode("star-rating");
                if (xnstarrating != null)
                {
                    epgstarrating = xnstarrating.InnerText;
                    XmlAttribute xatstarratingsys = xnstarrating.Attributes["system"];
                    // The system attribute is kept for star-rating and episode-num, and the type
                    // attribute for review.
                    if (xatstarratingsys != null) epgstarratingattribute = xatstarratingsys.Value;
                }
                XmlNode xnshowicon = xn.SelectSingleNode("icon");
                // The icon is read only when its src attribute exists.
                if (xnshowicon != null && xnshowicon.Attributes["src"] != null)
                {
                    epgshowicon = xnshowicon.Attributes["src"].Value;
                }
                XmlNode xnepisodenum = xn.SelectSingleNode("episode-num");
                if (xnepisodenum != null)
                {
                    epgepisode = xnepisodenum.InnerText;
                    XmlAttribute xatepisodesys = xnepisodenum.Attributes["system"];
                    if (xatepisodesys != null) epgepisodeattribute = xatepisodesys.Value;
                }
                XmlNode xndate = xn.SelectSingleNode("date");
                if (xndate != null)
                {
                    epgproductiondate = xndate.InnerText;
                }
                XmlNode xnreview = xn.SelectSingleNode("review");
                if (xnreview != null)
                {
                    epgreview = xnreview.InnerText;
                    XmlAttribute xatreviewtype = xnreview.Attributes["type"];
                    if (xatreviewtype != null)
                        epgreviewattribute = xatreviewtype.Value;
                }
                XmlNode xnsubtitles = xn.SelectSingleNode("subtitles");
                if (xnsubtitles != null)
                {
                    // subtitles is recorded by its type attribute, or as "subtitled" when the
                    // element has none.
                    if (xnsubtitles.Attributes["type"] != null)
                        epgsubtitles = xnsubtitles.Attributes["type"].Value;
                    else
                        epgsubtitles = "subtitled";
                }
                XmlNode xnpremiere = xn.SelectSingleNode("premiere");
                if (xnpremiere != null)
                {
                    // premiere and previously-shown become fixed marker strings when present,
                    // whatever their content.
                    epgpremiere = "premiere";
                }
                XmlNode xnpreviouslyshown = xn.SelectSingleNode("previously-shown");
                if (xnpreviouslyshown != null)
                {
                    epgpreviousshown = "previously-shown";
                }
                // video//aspect and video//quality take the first match at any depth under video.
                XmlNode xnvideoaspect = xn.SelectSingleNode("video//aspect");
                if (xnvideoaspect != null)
                {
                    epgvideoaspect = xnvideoaspect.InnerText;
                }
                XmlNode xnvideoquality = xn.SelectSingleNode("video//quality");
                if (xnvideoquality != null)
                {
                    epgvideoquality = xnvideoquality.InnerText;
                }
            }

            /// <summary>
            /// Chooses the attribute value for one output part: parts[0] as given, else the XMLTV
            /// element's own attribute unless parts[1] names an 'mdb-' value, else EpisodeSystem
            /// from the ini for the two episode parts. Parts {"", "'mdb-episode'"} return
            /// EpisodeSystem, while {"", "'title'"} return xmltvattribute.
            /// </summary>
            private string Attribute(string[] parts, string xmltvattribute)
            {
                string attribute = parts[0];

                if (attribute == "" && !parts[1].Contains("'mdb-"))
                {
                    attribute = xmltvattribute; // default attribute value used
                }
                // default values for episodes
                if (attribute == "")
                {
                    // Only the two mdb episode parts get a default here; any other part with no
                    // attribute returns an empty string.
                    if (parts[1] == "'mdb-episode'" || parts[1] == "'mdb-episodenum'")
                    {
                        attribute = PostProcess.mdbini.EpisodeSystem;
                    }
                }
                return attribute;
            }

            private Dictionary<string[], string[]> RemoveEmpty(string[] ee, string[] aa)
            {
                Dictionary<string[], string[]> eea = null;
                int eecount = 0;

                foreach (string s in ee)
                {
                    if (s != "")
                        eecount++;
                }

                return eea;
            }

        }
    }
}
