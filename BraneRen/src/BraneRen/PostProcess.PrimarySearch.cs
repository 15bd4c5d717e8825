/*
 * Matches one programme, read from an XMLTV-style show node, against an XML document of
 * /shows/show entries, and builds a primary search URL from a pattern. GetSearchStrings fills the
 * PrimarySearch fields (title, subtitle, date, first director and actor, episode-num) that the
 * matchers and GetPrimaryUrl read, and copies them into PostProcess.mdbscrub. InLocalMdb picks a
 * database show by scoring candidates through SerieQualityInLdb, BestSerieInLdb and
 * MatchmustAndOptional, using the must and optional element lists in PostProcess.mdbconfig and the
 * threshold PostProcess.mdbini.StringMatch. The chosen node is left in m_xnlmdb and its showid in
 * m_showid, and the matchers also set flags such as FirstTitleMatch and MovieIsInLdbAsSerie on the
 * shared MdbScrub. MdbScrub holds this per-programme state, and its Refresh clears only the
 * numbered URL and page slots and the element set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Web;

using FENRIREL.Common;
using FENRIREL.Common.Extentions;
using FENRIREL.common.xmltv;

namespace BraneRen
{
    partial class PostProcess
    {
        public partial class PrimarySearch
        {
            /// <summary>
            /// Returns a match quality for the programme fields against xddb and leaves the chosen
            /// node in m_xnlmdb. With no showid every show is a candidate: series take the show
            /// whose BestSerieInLdb subtitle score beats StringMatch, and movies take the first
            /// show whose MatchmustAndOptional quality reaches MovieMatchMinimum. With a showid
            /// only shows carrying that id are scored, in the movie way, whatever the type.
            /// </summary>
            public int InLocalMdbOld(XmlDocument xddb, XmlNode xnshow, string showid, string type)
            {
                int quality = 0;
                int minquality = 0;
                // For any type other than movies or series, minquality stays 0, so the while loops
                // below, which run while quality < minquality, never start and 0 is returned.
                switch (type)
                {
                    case "movies":
                        minquality = PostProcess.mdbconfig.MovieMatchMinimum; break;
                    case "series":
                        minquality = PostProcess.mdbconfig.SerieMatchMinimum; break;
                }
                if (showid == null || showid == "")
                {
                    XmlNodeList sxnl = xddb.SelectNodes("/shows/show");
                    if (sxnl.Count > 0)
                    {
                        // j is the index of the chosen show and defaults to the first one.
                        int j = 0;
                        switch (type)
                        {
                            case "series":
                                //find the most appropriate series based on title, episode and subtitle
                                float[] scores = new float[2];
                                // Starting at StringMatch means a show is picked only when its
                                // subtitle score strictly exceeds the threshold. If no show does,
                                // j stays 0 and the first show is used.
                                float bestscore = PostProcess.mdbini.StringMatch;
                                for (int i = 0; i < sxnl.Count; i++)
                                {
                                    XmlNode xn = sxnl[i];
                                    // Title and subtitle are scored here, but not the episode.
                                    // scores[0] is the subtitle similarity and scores[1] is the
                                    // count of matched elements.
                                    scores = BestSerieInLdb(xn, true, false, true);
                                    if (scores[0] > bestscore)
                                    {
                                        bestscore = scores[0];
                                        j = i;
                                        if (bestscore == 100) break; //stop looking if the title and the subtitle match
                                    }
                                }
                                m_xnlmdb = sxnl[j];
                                quality = (int) scores[1];
                                // it can be lower then MatchMustMinimum when subtitles are not matching
                                if (quality < PostProcess.mdbconfig.SerieMatchMust.Length) quality = -10;
                                // optionalonly is true because the must elements were already
                                // counted by BestSerieInLdb, so only optional elements can add to
                                // quality here.
                                quality = MatchmustAndOptional(quality, type, true);
                                break;
                            case "movies":
                                // Candidates are tried in document order, and the loop stops at
                                // the first one whose quality reaches minquality. If none does,
                                // m_xnlmdb is left on the last show and the returned quality is
                                // that show's score.
                                while (quality < minquality && j < sxnl.Count)
                                {
                                    quality = 0;
                                    m_xnlmdb = sxnl[j];
                                    quality = MatchmustAndOptional(quality, type, false);
                                    j++;
                                }
                                break;
                        }
                    }
                    // m_showid follows whichever node was left in m_xnlmdb, including a last
                    // candidate that did not reach the minimum.
                    if (m_xnlmdb != null) m_showid = m_xnlmdb.SelectSingleNode("showid").InnerText;
                }
                else
                {
                    // Only the text before the first '/' is used as the id; for example "123/4"
                    // becomes "123".
                    showid = showid.Split('/')[0];
                    XmlNodeList sxnl = null;
                    try
                    {
                        // The id is placed in the XPath predicate unquoted. Text that does not
                        // form a valid expression throws, is logged at debug level and leaves sxnl
                        // null, so 0 is returned.
                        sxnl = xddb.SelectNodes(string.Format("/shows/show[showid={0}]", showid));
                    }
                    catch
                    {
                        Log.LogLine(Log.Lvl.Debug, "Irregular showid \"" + showid + "\" skipped", true, Log.OutputType.All);
                    }
                    if (sxnl != null)
                    {
                        if (sxnl.Count > 0)
                        {
                            int j = 0;
                            while (quality < minquality && j < sxnl.Count)
                            {
                                quality = 0;
                                m_xnlmdb = sxnl[j];
                                quality = MatchmustAndOptional(quality, type, false);
                                j++;
                            }
                        }
                    }
                }
                return quality;
            }

            /// <summary>
            /// Builds one candidate list, either all shows or those with the given showid, and
            /// scores it by type. Series go through SerieQualityInLdb. Movies are first checked as
            /// a series and are then scored only against shows without an episodeid child. Returns
            /// the quality and leaves the choice in m_xnlmdb and m_showid.
            /// </summary>
            public int InLocalMdb(XmlDocument xddb, XmlNode xnshow, string showid, string type)
            {
                int quality = 0;
                int minquality = 0;
                switch (type)
                {
                    case "movies":
                        minquality = PostProcess.mdbconfig.MovieMatchMinimum; break;
                    case "series":
                        minquality = PostProcess.mdbconfig.SerieMatchMinimum; break;
                }
                XmlNodeList sxnl = null;
                if (showid == null || showid == "")
                {
                    sxnl = xddb.SelectNodes("/shows/show");
                }
                else
                {
                    // Only the text before the first '/' is kept. An id that breaks the XPath
                    // expression is logged and leaves sxnl null, so the method returns 0 without
                    // touching m_showid.
                    showid = showid.Split('/')[0];
                    try
                    {
                        sxnl = xddb.SelectNodes(string.Format("/shows/show[showid={0}]", showid));
                    }
                    catch
                    {
                        Log.LogLine(Log.Lvl.Debug, "Irregular showid \"" + showid + "\" skipped", true, Log.OutputType.All);
                    }
                }
                if (sxnl != null)
                {
                    if (sxnl.Count > 0)
                    {
                        int j = 0;
                        switch (type)
                        {
                            case "series":
                                // SerieQualityInLdb sets m_xnlmdb itself, so the showid read below
                                // follows its choice.
                                quality = SerieQualityInLdb(sxnl);
                                break;
                            case "movies":
                                // SerieQualityInLdb also moves m_xnlmdb, but the loop below
                                // reassigns it. Its lasting effects here are the
                                // MovieIsInLdbAsSerie flag and any FirstTitleMatch its matchers
                                // set.
                                if (SerieQualityInLdb(sxnl) >= PostProcess.mdbconfig.SerieMatchMinimum) PostProcess.mdbscrub.MovieIsInLdbAsSerie = true;
                                while (quality < minquality && j < sxnl.Count)
                                {
                                    quality = 0;
                                    m_xnlmdb = sxnl[j];
                                    // Shows with an episodeid child are not scored for movies.
                                    // They stay at quality 0, so the loop moves on to the next
                                    // one.
                                    if (m_xnlmdb.SelectSingleNode("episodeid") == null)
                                    {
                                        quality = MatchmustAndOptional(quality, type, false);
                                    }
                                    j++;
                                }
                                break;
                        }
                        // This runs only when the list is non-empty. An empty or failed selection
                        // therefore leaves m_showid unchanged and returns 0.
                        if (m_xnlmdb != null) m_showid = m_xnlmdb.SelectSingleNode("showid").InnerText;
                    }
                }
                return quality;
            }

            /// <summary>
            /// Chooses a series entry from xntry and returns its quality. The path depends on which
            /// of title, sub-title and episode-num are listed in SerieMatchMust: a subtitle pass,
            /// an episode-num pass, or, when neither is listed, a MatchmustAndOptional pass over
            /// entries that have an episodeid. m_xnlmdb is left on the chosen entry.
            /// </summary>
            private int SerieQualityInLdb(XmlNodeList xntry)
            {
                int quality = 0;
                int j = 0;

                string[] mdbmustelements = PostProcess.mdbconfig.SerieMatchMust;
                bool musthavetitle = false;
                bool musthavesubtitle = false;
                bool musthaveepisodenum = false;
                bool skipmusthaveepisodenum = false;
                // Only these three names change the path taken. Any other entry still counts in
                // SerieMatchMust.Length, which the penalties below compare against.
                foreach (string s in mdbmustelements)
                {
                    if (s == "title") musthavetitle = true;
                    if (s == "sub-title") musthavesubtitle = true;
                    if (s == "episode-num") musthaveepisodenum = true;
                }
                if (musthavesubtitle == true)
                {
                    //find the most appropriate series based on title, episode and subtitle
                    float[] scores = new float[2];
                    // A show is picked only when its subtitle score exceeds StringMatch, and a
                    // score of 100 ends the scan early. With no such show j stays 0.
                    float bestscore = PostProcess.mdbini.StringMatch;
                    for (int i = 0; i < xntry.Count; i++)
                    {
                        XmlNode xn = xntry[i];
                        scores = BestSerieInLdb(xn, musthavesubtitle, musthaveepisodenum, musthavetitle);
                        if (scores[0] > bestscore)
                        {
                            bestscore = scores[0];
                            j = i;
                            if (bestscore == 100) break; //stop looking if the title, episode and subtitle matches
                        }
                    }
                    m_xnlmdb = xntry[j];
                    // scores is taken again for show j, so quality comes from the chosen show.
                    scores = BestSerieInLdb(m_xnlmdb, musthavesubtitle, musthaveepisodenum, musthavetitle);
                    quality = (int) scores[1];
                    int mussize = PostProcess.mdbconfig.SerieMatchMust.Length;
                    // BestSerieInLdb scores its subtitle branch before, and instead of, its
                    // episode branch, so with both listed the episode can never add to the count.
                    // One short of the must count is therefore accepted and the episode pass is
                    // skipped. For example, must = title, sub-title, episode-num gives 3, and
                    // title plus subtitle matching gives 2 >= 2.
                    if (musthaveepisodenum == true && quality >= mussize - 1)
                    {
                        skipmusthaveepisodenum = true;
                        mussize--;
                    }
                    else if (quality < mussize) quality = -10; // potentially insane serie match so penalize heavily
                    quality = MatchmustAndOptional(quality, "series", true);
                }

                // The episode pass runs when episode-num is required and the subtitle pass did not
                // already accept the entry. The title is always scored here through usetitle, even
                // when title is not in SerieMatchMust.
                if (musthaveepisodenum == true && skipmusthaveepisodenum == false)
                {
                    bool usetitle = true;
                    float[] scores = new float[2];
                    for (int i = 0; i < xntry.Count; i++)
                    {
                        XmlNode xn = xntry[i];
                        scores = BestSerieInLdb(xn, musthavesubtitle, musthaveepisodenum, usetitle);
                        // The first show scoring 100 is taken. If none does, j keeps its earlier
                        // value: 0, or the subtitle pass's pick.
                        if (scores[0] == 100)
                        {
                            j = i;
                            break;
                        }
                    }
                    m_xnlmdb = xntry[j];
                    scores = BestSerieInLdb(m_xnlmdb, musthavesubtitle, musthaveepisodenum, usetitle);
                    quality = (int) scores[1];
                    // Removes the title's count when title is not required, so quality is compared
                    // with SerieMatchMust.Length on the required elements only. For example, with
                    // must = episode-num alone, title and episode matching give 2, minus 1 is 1,
                    // which equals the length of 1 and is kept.
                    if (musthavetitle == false) quality--;
                    if (quality < PostProcess.mdbconfig.SerieMatchMust.Length) quality = -10; // ongeloofwaardige serie match
                    quality = MatchmustAndOptional(quality, "series", true);
                }
                // When neither subtitle nor episode is required, j is still 0. Entries are tried
                // in order, only those with an episodeid child being scored, until one reaches
                // SerieMatchMinimum.
                if (musthaveepisodenum == false && musthavesubtitle == false)
                {
                    while (quality < PostProcess.mdbconfig.SerieMatchMinimum && j < xntry.Count)
                    {
                        quality = 0;
                        m_xnlmdb = xntry[j];
                        if (m_xnlmdb.SelectSingleNode("episodeid") != null)
                        {
                            quality = MatchmustAndOptional(quality, "series", false);
                        }
                        j++;
                    }
                }
                return quality;
            }

            /// <param name="xn">xmlnode with title</param>
            /// <param name="must_have_subtitle">set to true when input has subtitle</param>
            /// <param name="must_have_episonde">set to true when input has episode num</param>
            private float[] BestSerieInLdb(XmlNode xn, bool must_have_subtitle, bool must_have_episonde, bool must_have_title)
            {
                // scores[0] holds a similarity, or 100 for an exact episode match. scores[1]
                // counts matched elements: titles, subtitle and episode.
                float[] scores = new float[2];
                XmlNode xnlsubtitles;
                XmlNode xnlepisodenum;
                // l records the index of a title that reached StringMatch. It ends on the last
                // matching title unless the loop breaks at an earlier one, and it stays -1 when
                // none matched.
                int l = -1;
                if (must_have_title && m_title != "")
                {
                    XmlNodeList xnlt = xn.SelectNodes("titles/title");
                    int j = 0;
                    foreach (XmlNode ntitle in xnlt)
                    {
                        // Each title node at or above StringMatch adds one to scores[1]. When
                        // neither subtitle nor episode is requested the loop keeps going, so two
                        // matching titles count 2.
                        if (Utils.TitleMatchLev(ntitle.InnerText, m_title) >= PostProcess.mdbini.StringMatch)
                        {
                            l = j;
                            scores[1]++;
                            if (must_have_subtitle)
                            {
                                xnlsubtitles = xn.SelectSingleNode("sub-title");
                                if (xnlsubtitles != null)
                                {
                                    // When the show has no sub-title node, scores[0] stays 0 and
                                    // no count is added.
                                    scores[0] = Utils.TitleMatchLev(xnlsubtitles.InnerText, m_subtitle);
                                }
                                // The comparison is strictly greater here, while the branch for
                                // must_have_title false uses >=. A subtitle scoring exactly
                                // StringMatch adds a count only in that other branch.
                                if (scores[0] > PostProcess.mdbini.StringMatch)
                                {
                                    scores[1]++;
                                }
                                // The loop ends after the first matching title, so in this branch
                                // one show adds at most 2: title plus subtitle.
                                break;
                            }
                            else if (must_have_episonde)
                            {
                                xnlepisodenum = xn.SelectSingleNode("episode-num");
                                if (xnlepisodenum != null)
                                {
                                    // The database episode-num is parsed as both onscreen and
                                    // xmltv_ns, and the parse with the larger SubPartsRatio
                                    // becomes the target. Its defined parts (series, episode,
                                    // part, each >= 0) set targetScore to a value from 0 to 3.
                                    string[] xmltv_formats = { "onscreen", "xmltv_ns" };

                                    // create target
                                    bool hasSeries;
                                    bool hasEpisode;
                                    bool hasPart;

                                    episodenum ent;
                                    float maxScore = 0f;
                                    string numCorectionTarget = "";

                                    episodenum entNsTarget = null;
                                    episodenum entNsLdb;
                                    float ratio = 0f;
                                    foreach (string format in xmltv_formats)
                                    {
                                        // A parse becomes the target only when its SubPartsRatio
                                        // exceeds the best so far, starting from 0. On a tie the
                                        // onscreen parse, tried first, is kept.
                                        episodenum.TryParse(format, xnlepisodenum.InnerText, out entNsLdb);
                                        if (entNsLdb.SubPartsRatio > ratio)
                                        {
                                            ratio = entNsLdb.SubPartsRatio;
                                            entNsTarget = entNsLdb;
                                        }
                                    }

                                    float targetScore = 0f;
                                    hasSeries = entNsTarget.Series >= 0;
                                    if (hasSeries) targetScore++;
                                    hasEpisode = entNsTarget.Episode >= 0;
                                    if (hasEpisode) targetScore++;
                                    hasPart = entNsTarget.Part >= 0;
                                    if (hasPart) targetScore++;

                                    // determine best format
                                    foreach (string format in PostProcess.episodenum_pattern)
                                    {
                                        // Each pattern in PostProcess.episodenum_pattern is tried
                                        // on the programme's episode-num with its system. A parse
                                        // is kept when it scores at least targetScore, has series
                                        // and episode present where the target has them, and beats
                                        // the best so far. The kept parse is rendered in onscreen
                                        // form for the comparison below.
                                        try
                                        {
                                            if (episodenum.TryParse(m_episodesystem, m_episodenum, format, out ent))
                                            {
                                                float score = 0f;
                                                // hasSubColon requires the input parse to have
                                                // series and episode defined exactly where the
                                                // database target has them. Part presence is not
                                                // compared.
                                                bool hasSubColon = (ent.Series >= 0 == hasSeries) && (ent.Episode >= 0 == hasEpisode);
                                                // For example, a SubPartsRatio of 0.5 gives 3, which
                                                // is enough for a target with series, episode and
                                                // part all present (targetScore 3).
                                                score = 6 * ent.SubPartsRatio;
                                                if (score >= targetScore && hasSubColon && score > maxScore)
                                                {
                                                    maxScore = score;
                                                    numCorectionTarget = ent.ToString("onscreen", null);
                                                }
                                                // For xmltv_ns input only the first pattern that
                                                // parses is used, and later patterns are not tried.
                                                if (m_episodesystem == "xmltv_ns") break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A pattern that throws is logged as a warning, and
                                            // the next pattern is tried.
                                            Log.LogLine(Log.Lvl.Warning, "Episode-num pattern match error!", true, Log.OutputType.All);
                                            Log.LogLine(Log.Lvl.Warning, ex.Message, true, Log.OutputType.All);
                                        }
                                    }

                                    // The episode counts only when xnlepisodenum.InnerText equals
                                    // the onscreen string of the best parse character for
                                    // character. This is what sets the 100 that
                                    // SerieQualityInLdb's episode pass looks for.
                                    if (maxScore >= targetScore && xnlepisodenum.InnerText == numCorectionTarget)
                                    {
                                        scores[0] = 100; scores[1]++;
                                        break;
                                    }
                                    else if (maxScore < targetScore)
                                    {
                                        Log.LogLine(Log.Lvl.Warning, "Insufficient episode-num elements to match", true, Log.OutputType.All);
                                        Log.LogLine(Log.Lvl.Warning, "Check episode-num pattern and xmltv input data", true, Log.OutputType.All);
                                    }
                                    // Whether or not the episode matched, the title loop ends here
                                    // once the show has an episode-num node. Without one, the next
                                    // title is examined.
                                    break;
                                }
                            }
                        }
                        j++;
                    }
                    // FirstTitleMatch is set when the recorded index l is the first title node;
                    // this method never resets it.
                    if (l == 0) PostProcess.mdbscrub.FirstTitleMatch = true;
                }
                // Without the title requirement only the subtitle is scored. scores[0] carries the
                // similarity, and scores[1] becomes 1 when it reaches StringMatch.
                if (!must_have_title)
                {
                    xnlsubtitles = xn.SelectSingleNode("sub-title");
                    if (xnlsubtitles != null)
                    {
                        scores[0] = Utils.TitleMatchLev(xnlsubtitles.InnerText, m_subtitle);
                        if (scores[0] >= PostProcess.mdbini.StringMatch)
                        {
                            scores[1] = 1;
                        }
                    }
                }
                return scores;
            }
            
            /// <summary>
            /// Adds one point to quality per required element that matches m_xnlmdb, unless
            /// optionalonly is set. If the result is positive, it adds one more per optional
            /// element that matches. A null must list for the type leaves mustminimum at 0 and
            /// skips the required check.
            /// </summary>
            private int MatchmustAndOptional(int quality, string type, bool optionalonly)
            {
                float match;
                string[] mdbmustelements = null;
                int mustminimum = 0;
                switch (type)
                {
                    case "movies":
                        if (PostProcess.mdbconfig.MovieMatchMust != null)
                        {
                            mdbmustelements = PostProcess.mdbconfig.MovieMatchMust;
                            mustminimum = PostProcess.mdbconfig.MovieMatchMust.Length;
                        }
                        break;
                    case "series":
                        if (PostProcess.mdbconfig.SerieMatchMust != null)
                        {
                            mdbmustelements = PostProcess.mdbconfig.SerieMatchMust;
                            mustminimum = PostProcess.mdbconfig.SerieMatchMust.Length;
                        }
                        break;
                }
                if (mdbmustelements != null && optionalonly == false)
                {
                    // Among the must elements, title and sub-title can each add 1. productiondate
                    // is accepted but adds nothing here, and any other name is ignored.
                    foreach (string me in mdbmustelements)
                    {
                        int j;
                        float matchscoretitle;
                        switch (me)
                        {
                            case "productiondate":
                                break;
                            case "title":
                                j = -1;
                                if (m_title != "")
                                {
                                    // there can be more than one number in title so take the best match
                                    matchscoretitle = 0;
                                    XmlNodeList xnlt = m_xnlmdb.SelectNodes("titles/title");
                                    int k = 0;
                                    foreach (XmlNode ntitle in xnlt)
                                    {
                                        // Only the best-scoring title node counts, so several
                                        // near-matching alternative titles still add at most 1.
                                        match = Utils.TitleMatchLev(ntitle.InnerText, m_title);
                                        if (match > matchscoretitle)
                                        {
                                            matchscoretitle = match;
                                            j = k;
                                        }
                                        k++;
                                    }
                                    if (matchscoretitle >= PostProcess.mdbini.StringMatch)
                                        quality++;
                                    // FirstTitleMatch is set when the best-scoring node is the
                                    // first title, even if its score stays below StringMatch. j
                                    // stays -1 when every score is 0.
                                    if (j == 0)
                                        PostProcess.mdbscrub.FirstTitleMatch = true;
                                }
                                break;
                            case "sub-title":
                                if (m_subtitle != "")
                                {
                                    XmlNode xnlsubtitle = m_xnlmdb.SelectSingleNode("sub-title");
                                    if (xnlsubtitle != null)
                                    {
                                        if (Utils.TitleMatchLev(xnlsubtitle.InnerText, m_subtitle) >= PostProcess.mdbini.StringMatch)
                                        {
                                            quality++;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    // For example, with must = title, sub-title (mustminimum 2) and a start of 0,
                    // both matching gives 2 and is kept. Only the title matching gives 1, which
                    // becomes -10.
                    if (quality < mustminimum) quality = -10;
                }
                // A non-positive quality, such as the -10 penalty or a plain 0, skips the optional
                // elements. They can raise a score but never rescue a rejected one.
                if (quality > 0)
                {
                    string[] mdboptionalelements = null;
                    switch (type)
                    {
                        case "movies":
                            mdboptionalelements = PostProcess.mdbconfig.MovieMatchOptional;
                            break;
                        case "series":
                            mdboptionalelements = PostProcess.mdbconfig.SerieMatchOptional;
                            break;
                    }
                    foreach (string me in mdboptionalelements)
                    {
                        XmlNode xnlcredit;
                        switch (me)
                        {
                            case "productiondate":
                                if (m_productiondate != "")
                                {
                                    xnlcredit = m_xnlmdb.SelectSingleNode("date");
                                    if (xnlcredit != null)
                                    {
                                        string date = xnlcredit.InnerText;
                                        // extract year from dates generated from WG2  
                                        if (PostProcess.scrub.Debug && !PostProcess.scrub.Silent) date = Scrub.ExtractProductionDate(xnlcredit.InnerText, true); // only log message with -debug
                                        else date = Scrub.ExtractProductionDate(xnlcredit.InnerText, false);
                                        // The dates are compared as plain strings, so
                                        // m_productiondate must be in the same form that
                                        // Scrub.ExtractProductionDate returns.
                                        if (date== m_productiondate) quality++;
                                    }
                                }
                                break;
                            case "actor":
                                //here we compare my name (multiple atmoic name string) with 
                                // possible multiple lines out imdb with possibly multiple nodes
                                // highest match between all props counts
                                if (m_actor != "")
                                {
                                    XmlNodeList xnla = m_xnlmdb.SelectNodes("credits//actor");
                                    if (xnla.Count > 0)
                                    {
                                        string[] snames = new string[xnla.Count];
                                        for (int j = 0; j < xnla.Count; j++)
                                        {
                                            snames[j] = xnla[j].InnerText;
                                        }
                                        float matchscoreactor = 0;
                                        match = 0;
                                        foreach (string actorname in snames)
                                        {
                                            // NameMatchLev gets the programme's name first and
                                            // each database name second. The best score over all
                                            // credits//actor nodes decides the single point.
                                            match = Utils.NameMatchLev(m_actor, actorname);
                                            if (match > matchscoreactor)
                                            {
                                                matchscoreactor = match;
                                            }
                                        }
                                        if (matchscoreactor >= PostProcess.mdbini.StringMatch)
                                            quality++;
                                    }
                                }
                                break;
                            case "director":
                                if (m_director != "")
                                {
                                    XmlNodeList xnla = m_xnlmdb.SelectNodes("credits//director");
                                    if (xnla.Count > 0)
                                    {
                                        string[] snames = new string[xnla.Count];
                                        for (int j = 0; j < xnla.Count; j++)
                                        {
                                            snames[j] = xnla[j].InnerText;
                                        }
                                        float matchscoredirector = 0;
                                        match = 0;
                                        foreach (string directorname in snames)
                                        {
                                            // Director scoring mirrors the actor case: the best
                                            // NameMatchLev over credits//director nodes gives one
                                            // point if it reaches StringMatch.
                                            match = Utils.NameMatchLev(m_director, directorname);
                                            if (match > matchscoredirector)
                                            {
                                                matchscoredirector = match;
                                            }
                                        }
                                        if (matchscoredirector >= PostProcess.mdbini.StringMatch)
                                            quality++;
                                    }
                                }
                                break;
                        }
                    }
                }
                return quality;
            }

            /// <summary>
            /// Builds the primary search URL from a pattern split into parts. parts[0] is a header
            /// that may carry urlencode=..., and each later part is either a quoted field token
            /// ('title', 'productiondate', 'credit') replaced by programme data or literal text
            /// copied as is. The result is stored in mdbscrub.UrlPrimary, passed through any
            /// configured scrub operations, and read back.
            /// </summary>
            public string GetPrimaryUrl(string[] parts)
            {
                string url = "";

                #region extract urlencode info from string
                bool urlencode = false;
                int[] urlencodeparts = null;
                if (parts[0].Contains("urlencode"))
                {
                    urlencode = true;
                    // The numbers after '=' are parsed once any ')' is removed, and a non-numeric
                    // entry makes Int32.Parse throw. For example, "urlencode=0,2)" gives {0, 2}.
                    string[] urlencodepartnrs = parts[0].Replace(")", "").Split('=')[1].Split(',');
                    urlencodeparts = new int[urlencodepartnrs.Length];
                    for (int i = 0; i < urlencodepartnrs.Length; i++)
                    {
                        urlencodeparts[i] = Int32.Parse(urlencodepartnrs[i].Trim());
                    }
                }
                #endregion
                #region parse search string to reqested pattern
                int j = 0;
                bool urlencodenext = false;
                for (int i = 0; i < parts.Length; i++)
                {
                    string me = parts[i];
                    // Number n refers to parts[n + 1], so numbering starts at the part after the
                    // header. Numbers must be listed in ascending order because j only moves on
                    // after a hit. With {0, 2}, parts[1] and parts[3] are encoded.
                    if (urlencode && j < urlencodeparts.Length && urlencodeparts[j] == i - 1)
                    {
                        urlencodenext = true;
                        j++;
                    }
                    else urlencodenext = false;
                    // Any part containing "url" is dropped. This removes the header whenever it
                    // holds url or urlencode, and also any other part containing that text.
                    if (!me.Contains("url"))
                    {
                        switch (me)
                        {
                            case "'title'":
                                if (urlencodenext)
                                {
                                    me = HttpUtility.UrlEncode(m_title).Replace("?", "");
                                }
                                else me = m_title.Replace("?", "");
                                url += me; break;
                            case "'productiondate'":
                                // An empty production date adds nothing, and the literal
                                // separators around it are left to the cleanup below.
                                if (m_productiondate != "")
                                {
                                    if (urlencodenext)
                                    {
                                        me = HttpUtility.UrlEncode(m_productiondate);
                                    }
                                    else me = m_productiondate;
                                    url += me;
                                }
                                break;
                            case "'credit'":
                                me = "";
                                // The director is preferred. The actor is used only when there is
                                // no director, and with neither the token adds nothing.
                                if (m_director != "")
                                {
                                    me = m_director;
                                }
                                else if (m_actor != "")
                                {
                                    me = m_actor;
                                }
                                else me = "";
                                if (me == "'credit'") me = "";
                                if (me != "")
                                {
                                    if (urlencodenext)
                                    {
                                        me = HttpUtility.UrlEncode(me);
                                    }
                                    url += me;
                                }
                                break;
                            default:
                                // A literal "+" is not appended when the URL already ends in one;
                                // the check uses the encoded or plain form to match the part. Any
                                // other literal is always appended.
                                if (urlencodenext)
                                {
                                    me = HttpUtility.UrlEncode(me);
                                    if (!(me == HttpUtility.UrlEncode("+")) || !(url.EndsWith(HttpUtility.UrlEncode("+"))))
                                        url += me;
                                }
                                else if (!(me == "+") || !(url.EndsWith("+")))
                                    url += me;
                                break;
                        }
                    }
                }
                #endregion
                // Cleans up separators left by empty fields: for example "a++b" becomes "a+b" and
                // "a+&b" becomes "a&b". The same is done for an encoded plus (%2b) before '&'.
                url = url.Replace("++", "+");
                url = url.Replace("+&", "&");
                url = url.Replace(HttpUtility.UrlEncode("+") + "&", "&");
                // The URL is stored before the scrub operations run, so they work on this value.
                // Reading UrlPrimary back at the end returns any change they made.
                PostProcess.mdbscrub.UrlPrimary = url;

                if (PostProcess.mdbini.Operations.Count > 0)
                {
                    // The operations selected are url_primarysearch, mdb_variable_element, and
                    // "mdb_" plus the name of each IMdbElements<string> property marked with
                    // TempElement, all under the "primarysearch" selection.
                    List<string> toget = new List<string>
                                {
                                    "url_primarysearch",
                                    "mdb_variable_element",
                                }.Concat(
                                        typeof(IMdbElements<string>)
                                            .GetProperties()
                                            .Where(p => p.GetPublicCustomAttributes(false).Any(a => a is TempElement))
                                            .Select(p => "mdb_" + p.Name)).ToList();

                    PostProcess.scrub.ScrubOperations(PostProcess.mdbscrub.SelectedOperations(toget, "primarysearch"), "mdb", false, false);
                }
                return PostProcess.mdbscrub.UrlPrimary;
            }

            /// <summary>
            /// Loads the programme values from the show node's direct children into the
            /// PrimarySearch fields. It then builds a quoted search phrase and copies the values
            /// into mdbscrub's X properties.
            /// </summary>
            public string GetSearchStrings(XmlNode show, MdbIni mi, string type)
            {
                string searchstring = "";
                foreach (XmlNode xn in show.ChildNodes)
                {
                    if (xn.Name == "title") m_title = xn.InnerText;
                    if (xn.Name == "date") m_productiondate = xn.InnerText;
                    if (xn.Name == "sub-title") m_subtitle = xn.InnerText;
                    if (xn.Name == "credits")
                    {
                        foreach (XmlNode xnc in xn.ChildNodes)
                        {
                            // Only the first director and the first actor are taken, and only
                            // while the fields are still empty, so they must be empty on entry for
                            // this show's credits to be read. The first of them also becomes the
                            // credit part of the search phrase.
                            if (xnc.Name == "director" && m_director == "")
                            {
                                m_director = Utils.RemoveNoNameComponents(xnc.InnerText);
                                if (searchstring == "") searchstring = m_director;
                            }
                            if (xnc.Name == "actor" && m_actor == "")
                            {
                                m_actor = Utils.RemoveNoNameComponents(xnc.InnerText);
                                if (searchstring == "") searchstring = m_actor;
                            }
                        }
                    }
                    if (xn.Name == "episode-num")
                    {
                        m_episodenum = xn.InnerText;
                        // Without a system attribute the XMLTV default "onscreen" is used.
                        m_episodesystem = xn.Attributes["system"] != null ? xn.Attributes["system"].InnerText : "onscreen";
                    }
                    // remove possible year component from title if production date is already good
                    if (m_productiondate != "" && m_title.Contains("(" + m_productiondate + ")"))
                    {
                        // This check runs for every child node, so it applies once both title and
                        // date are known. For example, title "Alpha (1999)" with date "1999"
                        // becomes "Alpha ", keeping the space before the bracket.
                        m_title = m_title.Replace(m_productiondate, "").Replace("()", "");
                    }
                }
                // Empty parts are dropped by the two replacements: "() + " removes a missing date
                // and the empty-quotes-plus pattern removes a missing quoted part. For example,
                // title Alpha with nothing else goes from "Alpha" + "" + () + "" to "Alpha" + "" +
                // "" and then to "Alpha" + "". A trailing empty part is not removed.
                searchstring = ("\"" + m_title + "\" + \"" + m_subtitle + "\" + (" + m_productiondate + ") + \"" + searchstring + "\"")
                    .Replace("() + ", "")
                    .Replace("\"\" +", "");

                // These copies expose the parsed values on the shared MdbScrub. The PrimarySearch
                // fields themselves stay set after return.
                PostProcess.mdbscrub.XTitle = m_title;
                PostProcess.mdbscrub.XSubTitle = m_subtitle;
                PostProcess.mdbscrub.XProductionDate = m_productiondate;
                PostProcess.mdbscrub.XActor = m_actor;
                PostProcess.mdbscrub.XDirector = m_director;
                PostProcess.mdbscrub.XEpisodeNum = m_episodenum;
                return searchstring;
            }
        }

        public partial class MdbScrub
        {
            /// <summary>
            /// Holds the primary URL built by GetPrimaryUrl; Refresh does not clear it.
            /// </summary>
            private string m_urlprimary = "";
            /// <summary>
            /// Eight numbered URL slots, each with a valid flag that starts true. Refresh empties
            /// the URLs but leaves the flags.
            /// </summary>
            private string m_urlp1 = "";
            private bool m_urlp1valid = true;
            private string m_urlp2 = "";
            private bool m_urlp2valid = true;
            private string m_urlp3 = "";
            private bool m_urlp3valid = true;
            private string m_urlp4 = "";
            private bool m_urlp4valid = true;
            private string m_urlp5 = "";
            private bool m_urlp5valid = true;
            private string m_urlp6 = "";
            private bool m_urlp6valid = true;
            private string m_urlp7 = "";
            private bool m_urlp7valid = true;
            private string m_urlp8 = "";
            private bool m_urlp8valid = true;
            /// <summary>
            /// Refresh does not clear this page string.
            /// </summary>
            private string m_primarypage = "";
            /// <summary>
            /// Eight page strings, MdbP1 to MdbP8, which Refresh empties.
            /// </summary>
            private string m_mdbp1 = "";
            private string m_mdbp2 = "";
            private string m_mdbp3 = "";
            private string m_mdbp4 = "";
            private string m_mdbp5 = "";
            private string m_mdbp6 = "";
            private string m_mdbp7 = "";
            private string m_mdbp8 = "";
            /// <summary>
            /// m_showids has no initializer, so ShowIds is null until it is set.
            /// </summary>
            private string[] m_showids;
            private string m_showid = "";
            /// <summary>
            /// The X-prefixed fields receive the programme values copied in GetSearchStrings.
            /// </summary>
            private string m_xtitle = "";
            private string m_xsubtitle = "";
            private string m_xproductiondate = "";
            private string m_xactor = "";
            private string m_xdirector = "";
            private string m_xepisodenum = "";
            /// <summary>
            /// Set true by BestSerieInLdb and MatchmustAndOptional when the first title node of a
            /// show is the matching one. It starts false, and Refresh leaves it as it is.
            /// </summary>
            private bool m_firsttitlematch;
            /// <summary>
            /// Refresh replaces this with a new instance, so a reference taken from mdb before a
            /// Refresh keeps the old elements.
            /// </summary>
            private RW_MdbElements m_mdb = new RW_MdbElements();
            private string m_mdbvariableelement = "";
            private string m_mdbepisodenum = "";
            /// <summary>
            /// Set by InLocalMdb when a movie also scores as a series. It starts false, and Refresh
            /// does not reset it.
            /// </summary>
            private bool m_movieisinldbasserie;

            public string UrlPrimary
            {
                get { return m_urlprimary; }
                set { m_urlprimary = value;}
            }
            public string UrlP1
            {
                get { return m_urlp1; }
                set { m_urlp1 = value;}
            }
            public string UrlP2
            {
                get { return m_urlp2; }
                set { m_urlp2 = value;}
            }
            public string UrlP3
            {
                get { return m_urlp3; }
                set { m_urlp3 = value;}
            }
            public string UrlP4
            {
                get { return m_urlp4; }
                set { m_urlp4 = value;}
            }
            public string UrlP5
            {
                get { return m_urlp5; }
                set { m_urlp5 = value;}
            }
            public string UrlP6
            {
                get { return m_urlp6; }
                set { m_urlp6 = value;}
            }
            public string UrlP7
            {
                get { return m_urlp7; }
                set { m_urlp7 = value;}
            }
            public string UrlP8
            {
                get { return m_urlp8; }
                set { m_urlp8 = value;}
            }
            public string PrimaryPage
            {
                get { return m_primarypage; }
                set { m_primarypage = value;}
            }
            public string MdbP1
            {
                get { return m_mdbp1; }
                set { m_mdbp1 = value;}
            }
            public string MdbP2
            {
                get { return m_mdbp2; }
                set { m_mdbp2 = value;}
            }
            public string MdbP3
            {
                get { return m_mdbp3; }
                set { m_mdbp3 = value;}
            }
            public string MdbP4
            {
                get { return m_mdbp4; }
                set { m_mdbp4 = value;}
            }
            public string MdbP5
            {
                get { return m_mdbp5; }
                set { m_mdbp5 = value;}
            }
            public string MdbP6
            {
                get { return m_mdbp6; }
                set { m_mdbp6 = value;}
            }
            public string MdbP7
            {
                get { return m_mdbp7; }
                set { m_mdbp7 = value;}
            }
            public string MdbP8
            {
                get { return m_mdbp8; }
                set { m_mdbp8 = value;}
            }
            public string XTitle
            {
                get { return m_xtitle; }
                set { m_xtitle = value;}
            }
            public string XSubTitle
            {
                get { return m_xsubtitle; }
                set { m_xsubtitle = value;}
            }
            public string XProductionDate
            {
                get { return m_xproductiondate; }
                set { m_xproductiondate = value;}
            }
            public string XActor
            {
                get { return m_xactor; }
                set { m_xactor = value;}
            }
            public string XDirector
            {
                get { return m_xdirector; }
                set { m_xdirector = value;}
            }
            public string XEpisodeNum
            {
                get { return m_xepisodenum; }
                set { m_xepisodenum = value;}
            }
            public bool FirstTitleMatch
            {
                get { return m_firsttitlematch; }
                set { m_firsttitlematch = value;}
            }
            /// <summary>
            /// This property is read-only, so the instance can only be swapped from inside the
            /// class, as Refresh does.
            /// </summary>
            public RW_MdbElements mdb
            {
                get { return m_mdb; }
            }

            public string MdbVariableElement
            {
                get { return m_mdbvariableelement; }
                set { m_mdbvariableelement = value;}
            }

            public string MdbEpisodeNum
            {
                get { return m_mdbepisodenum; }
                set { m_mdbepisodenum = value;}
            }

            public bool MovieIsInLdbAsSerie
            {
                get { return m_movieisinldbasserie; }
                set { m_movieisinldbasserie = value;}
            }
            public string ShowId
            {
                get { return m_showid; }
                set { m_showid = value;}
            }
            public string[] ShowIds
            {
                get { return m_showids; }
                set { m_showids = value;}
            }
            /// <summary>
            /// A public field behind a getter-only property; it stays null until assigned.
            /// </summary>
            public string[] m_convertedscrubstring;
            public string[] ConvertedScrubstring
            {
                get { return m_convertedscrubstring; }
            }
            /// <summary>
            /// The dictionary and m_actualpage have no setter, so they stay null until assigned
            /// within the class.
            /// </summary>
            private Dictionary<int, string[]> m_convertedscrubdict;
            public Dictionary<int, string[]> ConvertedScrubDict
            {
                get { return m_convertedscrubdict; }
            }
            private string m_actualpage;
            public string ActualPage
            {
                get { return m_actualpage; }
            }
            public MdbScrub()
            {
            }

            private int m_mdbrun;

            public int MdbRun
            {
                get { return m_mdbrun; }
                set { m_mdbrun = value;}
            }

            /// <summary>
            /// Clears the eight URL slots, the eight page slots and the element set for a new run.
            /// UrlPrimary, PrimaryPage, the X values, the show ids, the valid flags,
            /// MdbVariableElement, MdbEpisodeNum and the boolean flags keep their values.
            /// </summary>
            public void Refresh()
            {
                m_urlp1 = "";
                m_urlp2 = "";
                m_urlp3 = "";
                m_urlp4 = "";
                m_urlp5 = "";
                m_urlp6 = "";
                m_urlp7 = "";
                m_urlp8 = "";

                m_mdbp1 = "";
                m_mdbp2 = "";
                m_mdbp3 = "";
                m_mdbp4 = "";
                m_mdbp5 = "";
                m_mdbp6 = "";
                m_mdbp7 = "";
                m_mdbp8 = "";
                m_mdb = new RW_MdbElements();
            }
        }
    }
}
