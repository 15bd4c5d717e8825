/*
 * Fills one shared metadata record, m_mdb, from two sources: the child elements of an XML data
 * block, and text scraped from m_actualpage using per-field definitions held in an MdbIni.
 * AddLmdbData copies XML elements into m_mdb's fields. GetElements, GetElementsOld and
 * GetTempsOnly walk the properties of IMdbElements<string> by reflection, pair each with the
 * same-named property on m_mdb and on mi.Mdb, and append each definition's scrub result
 * '|'-separated. Because scraped values are appended to whatever a field already holds, the order
 * in which AddLmdbData and the scrape methods run decides what each field ends up containing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using FENRIREL.Common;
using FENRIREL.Common.Extentions;

namespace BraneRen
{
    partial class PostProcess
    {
        public partial class MdbScrub
        {
            /// <summary>
            /// Add Last Minute Data Block to Mdb
            /// </summary>
            /// <param name="xn"></param>
            public void AddLmdbData(XmlNode xn) {
                // A fresh one-slot array replaces any earlier show ids, so the slot stays null
                // when the node has no showid child.
                m_showids = new string[1];
                XmlNodeList xnl;

                // Handle Showid
                XmlNode showid = xn.SelectSingleNode("showid");
                if (showid != null) {
                    m_showids[0] = showid.InnerText;
                    // Each field that is found prints one "." to the console at Info level as a
                    // progress mark, while the value itself goes to the Debug log.
                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                    Log.LogLine(Log.Lvl.Debug, "ShowId = " + m_showids[0]);
                }

                // Handle EpisodeId
                xnl = xn.SelectNodes("episodeid");
                // Only the first matching element is used; any further episodeid siblings are
                // ignored.
                if (xnl.Count != 0) {
                    m_mdb.episode_id = xnl[0].InnerText;
                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                    Log.LogLine(Log.Lvl.Debug, "EpisodeId = " + m_mdb.episode_id);
                }

                // Handle Episode
                xnl = xn.SelectNodes("episode-num");
                if (xnl.Count != 0) {
                    m_mdb.episode = xnl[0].InnerText;
                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                    Log.LogLine(Log.Lvl.Debug, "Episode = " + m_mdb.episode);
                }

                // Handle title
                m_mdb.title = "";
                // Title was cleared just above, so titles from this node replace any earlier value
                // rather than add to it. Titles "A" and "B" build "|A|B", and the leading
                // separator is then cut to give "A|B".
                xnl = xn.SelectNodes("titles/title");
                if (xnl.Count != 0) {
                    foreach(XmlNode title in xnl)
                        m_mdb.title += "|" + title.InnerText;
                    if (m_mdb.title.StartsWith("|"))
                        m_mdb.title = m_mdb.title.Substring(1);
                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                    Log.LogLine(Log.Lvl.Debug, "Title = " + m_mdb.title);
                }

                // Handle subtitle
                xnl = xn.SelectNodes("sub-title");
                if (xnl.Count != 0) {
                    m_mdb.subtitle = xnl[0].InnerText;
                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                    Log.LogLine(Log.Lvl.Debug, "Subtitle = " + m_mdb.subtitle);
                }

                // Handle starrating
                xnl = xn.SelectNodes("star-rating");
                if (xnl.Count != 0) {
                    m_mdb.starrating = xnl[0].InnerText;
                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                    Log.LogLine(Log.Lvl.Debug, "Starrating = " + m_mdb.starrating);

                    // The votes attribute is read only when a star-rating element exists, so
                    // starratingvotes keeps its earlier value otherwise.
                    if (xnl[0].Attributes["votes"] != null) {
                        m_mdb.starratingvotes = xnl[0].Attributes["votes"].Value;
                        Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                        Log.LogLine(Log.Lvl.Debug, "Starratingvotes = " + m_mdb.starratingvotes);
                    }
                }

                // Handle description
                xnl = xn.SelectNodes("description");
                if (xnl.Count != 0) {
                    m_mdb.description = xnl[0].InnerText;
                    // Only the log line is shortened: a 75-character description logs its first 60
                    // characters plus " ....", while m_mdb.description keeps the full text.
                    var length = m_mdb.description.Length;
                    var dotdotdot = "";
                    if (length > 60) {
                        length = 60;
                        dotdotdot = " ....";
                    }
                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                    Log.LogLine(Log.Lvl.Debug, "Description = " + m_mdb.description.Substring(0, length) + dotdotdot);
                }

                // Handle director
                xnl = xn.SelectNodes("credits//director");
                // Unlike title, director is not cleared first, so names are appended to any value
                // already in the field. With an empty field and directors "X" and "Y", the field
                // becomes "X|Y".
                if (xnl.Count != 0) {
                    string str = "";
                    foreach (XmlNode director in xnl)
                        m_mdb.director += "|" + director.InnerText;

                    // Only one leading '|' is removed. That is enough when the field started
                    // empty, because each appended name brings exactly one separator.
                    if (m_mdb.director.StartsWith("|"))
                        m_mdb.director = m_mdb.director.Substring(1);

                    // Only the first name is logged, as a sample of the joined list.
                    str = m_mdb.director.Split(new[] { '|' })[0];
                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                    Log.LogLine(Log.Lvl.Debug, "Director = " + str);
                }

                // Handle actor
                xnl = xn.SelectNodes("credits//actor");
                // Actors are joined like directors and are also appended to any existing value.
                // The first entry is logged as the lead actor.
                if (xnl.Count != 0) {
                    string str = "";
                    foreach (XmlNode actor in xnl)
                        m_mdb.actor += "|" + actor.InnerText;

                    if (m_mdb.actor.StartsWith("|"))
                        m_mdb.actor = m_mdb.actor.Substring(1);


                    str = m_mdb.actor.Split(new[] { '|' })[0];
                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                    Log.LogLine(Log.Lvl.Debug, "Lead Actor = " + str, false);
                }

                // Handle productiondate
                xnl = xn.SelectNodes("date");
                // Dates are joined with '|' like the credits. GetElements and GetElementsOld later
                // pass the whole joined string to Scrub.ExtractProductionDate.
                if (xnl.Count != 0) {
                    foreach (XmlNode productiondate in xnl)
                        m_mdb.productiondate += "|" + productiondate.InnerText;

                    if (m_mdb.productiondate.StartsWith("|"))
                        m_mdb.productiondate = m_mdb.productiondate.Substring(1);
                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                    Log.LogLine(Log.Lvl.Debug, "Productiondate = " + m_mdb.productiondate);
                }

                // Handle cummentsummary
                xnl = xn.SelectNodes("commentsummaries//commentsummary");
                // Here each summary is followed by '|' instead of preceded by it. Summaries "X"
                // and "Y" give "X|Y|", and cutting at the last '|' leaves "X|Y".
                if (xnl.Count != 0) {
                    string str = "";
                    foreach (XmlNode commentsummary in xnl)
                        m_mdb.commentsummary += commentsummary.InnerText + "|";

                    // If the field held no '|' the cut is skipped. After the loop above appends at
                    // least one, it always contains one.
                    if (m_mdb.commentsummary.Contains("|"))
                        m_mdb.commentsummary = m_mdb.commentsummary.Substring(0, m_mdb.commentsummary.LastIndexOf("|"));

                    str = m_mdb.commentsummary.Split(new[] { '|' })[0];
                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                    Log.LogLine(Log.Lvl.Debug, "First CommentSummary = " + str);
                }

                // Handle review
                xnl = xn.SelectNodes("review");
                // Review is overwritten with the first element. The 60-character cut applies only
                // to the log text.
                if (xnl.Count != 0) {
                    m_mdb.review = xnl[0].InnerText;
                    var length = m_mdb.review.Length;
                    var dotdotdot = "";
                    if (length > 60) {
                        length = 60;
                        dotdotdot = " ....";
                    }
                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                    Log.LogLine(Log.Lvl.Debug, "Review = " + m_mdb.review.Substring(0, length) + dotdotdot);
                }

                // Handle plot
                xnl = xn.SelectNodes("plot");
                if (xnl.Count != 0) {
                    m_mdb.plot = xnl[0].InnerText;
                    var length = m_mdb.plot.Length;
                    var dotdotdot = "";
                    if (length > 60) {
                        length = 60;
                        dotdotdot = " ....";
                    }
                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                    Log.LogLine(Log.Lvl.Debug, "Plot = " + m_mdb.plot.Substring(0, length) + dotdotdot);
                }

                // Handle icon
                xnl = xn.SelectNodes("icon");
                // The src attribute is required; an icon element without src leaves showicon
                // unchanged.
                if (xnl.Count != 0 && xnl[0].Attributes["src"] != null) {
                    m_mdb.showicon = xnl[0].Attributes["src"].Value;
                    var length = m_mdb.showicon.Length;
                    var dotdotdot = "";
                    if (length > 60) {
                        length = 60;
                        dotdotdot = " ....";
                    }
                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                    Log.LogLine(Log.Lvl.Debug, "Show Icon = " + m_mdb.showicon.Substring(0, length) + dotdotdot);
                }

                // Handle category
                xnl = xn.SelectNodes("category");
                if (xnl.Count != 0) {
                    foreach (XmlNode category in xnl)
                        m_mdb.category += "|" + category.InnerText;

                    // TrimStart removes every leading '|', not just one, so an empty earlier value
                    // still yields a clean list such as "Drama|Comedy".
                    m_mdb.category = m_mdb.category.TrimStart(new[] { '|' });
                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                    // The log shows the list with " , " between entries; the stored value keeps
                    // '|'.
                    Log.LogLine(Log.Lvl.Debug, "Category = " + m_mdb.category.Replace("|", " , "));
                }
            }

            /// <summary>
            /// For every IMdbElements&lt;string&gt; property marked TempElement and having at least
            /// one definition in mi.Mdb, runs each definition through Convert2Scrub and
            /// scrub.GetElements and appends the result to the matching m_mdb field. Unmarked
            /// properties are left alone. ret is never set to true, so the result is always false;
            /// the scraped values are only visible in m_mdb.
            /// </summary>
            public bool GetTempsOnly(MdbIni mi)
            {
                bool ret = false;

                foreach (var prop in typeof(IMdbElements<string>).GetProperties()) {
                    // Both lookups rely on m_mdb and mi.Mdb having a property with every name
                    // IMdbElements<string> declares. A missing name makes GetProperty return null
                    // and the next call throw.
                    var prop_mdb = m_mdb.GetType().GetProperty(prop.Name);
                    var prop_mdbini = mi.Mdb.GetType().GetProperty(prop.Name);
                    var elem = (Dictionary<int, string[]>) prop_mdbini.GetValue(mi.Mdb, null);
                    // A null or empty definition set means nothing is configured for this field,
                    // so it is skipped before the attributes are examined.
                    if (elem == null || elem.Count <= 0) 
                        continue;

                    var IsTemp = false;
                    foreach (var CustAttrib in prop.GetPublicCustomAttributes(false)) {
                        if (CustAttrib is TempElement) {
                            IsTemp = true;
                            break;
                        }
                    }

                    if (IsTemp) {
                        // Loop all definitions
                        foreach (var pair in (Dictionary<int, string[]>)prop_mdbini.GetValue(mi.Mdb, null)) {
                            // The converted definition is stored in a field and not a local. After
                            // the loop, m_convertedscrubstring holds the last definition
                            // processed.
                            m_convertedscrubstring = Convert2Scrub(pair.Value);
                            // ElementName is given the "mdb_" prefix before scraping, so each
                            // result is tied to this field's name.
                            scrub.ElementName = "mdb_" + prop.Name;
                            // The current value is read through ToString, so the field must
                            // already be non-null.
                            var result = prop_mdb.GetValue(m_mdb, null).ToString();
                            var scrubresult = scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                            // Results are joined onto the current value: "" plus "Drama" gives
                            // "|Drama", which the next lines cut to "Drama"; "Drama" plus "Comedy"
                            // gives "Drama|Comedy". An empty scrub result still adds a trailing
                            // '|'.
                            prop_mdb.SetValue(m_mdb, result + "|" + scrubresult, null);
                            if (prop_mdb.GetValue(m_mdb, null).ToString().StartsWith("|"))
                                prop_mdb.SetValue(m_mdb, prop_mdb.GetValue(m_mdb, null).ToString().Substring(1), null);
                        }
                    }
                }

                return ret;
            }

            /// <summary>
            /// Scrapes every configured IMdbElements&lt;string&gt; field from m_actualpage into
            /// m_mdb, normalises production date and review, runs the "getelements" custom
            /// operations, and then logs the fields. Returns true when at least one field is
            /// non-empty and false when none are.
            /// </summary>
            public bool GetElements(MdbIni mi, string type)
            {
                var ret = false;

                // do for each property
                foreach (var prop in typeof(IMdbElements<string>).GetProperties()) {
                    var prop_mdb = m_mdb.GetType().GetProperty(prop.Name);
                    var prop_mdbini = mi.Mdb.GetType().GetProperty(prop.Name);
                    var elem = (Dictionary<int, string[]>) prop_mdbini.GetValue(mi.Mdb, null);
                    if (elem == null || elem.Count <= 0) 
                        continue;

                    // The attribute loop does not break early, so a property can carry both
                    // markers and both flags are collected.
                    var OnlyIfNotSet = false;
                    var IsEpisodeList = false;

                    foreach (var CustAttrib in prop.GetPublicCustomAttributes(false)) {
                        if (CustAttrib is IsEpisodeList)
                            IsEpisodeList = true;

                        if (CustAttrib is OnlyScrubIfNotSet)
                            OnlyIfNotSet = true;
                    }

                    // OnlyScrubIfNotSet fields keep any value they already have, for example one
                    // set by AddLmdbData, and are scraped only when empty.
                    if (OnlyIfNotSet && (prop_mdb.GetValue(m_mdb, null).ToString() != ""))
                        continue;

                    // Fields marked IsEpisodeList are never scraped here, whatever their
                    // definitions.
                    if (IsEpisodeList)
                        continue;

                    // Loop all definitions
                    foreach (var pair in (Dictionary<int, string[]>)prop_mdbini.GetValue(mi.Mdb, null)) {
                        // Each definition in the dictionary is applied in turn, so a field with
                        // two definitions gets two '|'-joined results.
                        m_convertedscrubstring = Convert2Scrub(pair.Value);
                        scrub.ElementName = "mdb_" + prop.Name;
                        var result = prop_mdb.GetValue(m_mdb, null).ToString();
                        var scrubresult = scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        prop_mdb.SetValue(m_mdb, result + "|" + scrubresult, null);
                        if (prop_mdb.GetValue(m_mdb, null).ToString().StartsWith("|"))
                            prop_mdb.SetValue(m_mdb, prop_mdb.GetValue(m_mdb, null).ToString().Substring(1), null);
                    }
                }

                // Handle productiondate
                m_mdb.productiondate = Scrub.ExtractProductionDate(m_mdb.productiondate, scrub.Debug && !scrub.Silent);
                // Production date and review are post-processed only after every definition has
                // run, so they act on the full joined strings. The debug flag passed to
                // ExtractProductionDate is true only when scrub is in Debug mode and not Silent.
                m_mdb.review = scrub.Cleanup(m_mdb.review);

                // Handle Custom Operations non HTML Source
                if (mdbini.Operations.Count > 0) {
                    // The field list uses the same "mdb_" prefix that was set in ElementName while
                    // scraping. It is filtered together with the "getelements" stage through
                    // SelectedOperations before the operations run. The check reads the mdbini
                    // member, not the mi argument.
                    List<string> ScrubFieldsList = typeof(IMdbElements<string>).GetProperties().Select(p => "mdb_" + p.Name).ToList();
                    scrub.ScrubOperations(SelectedOperations(ScrubFieldsList, "getelements"), "mdb", false, false);
                }

                // Handle episode_id
                if (type == "series")
                    m_mdb.episode_id = m_mdb.episode_id.Split(new[] { '|' })[0];

                // Just above, a "series" type keeps only the first '|' entry of episode_id, so
                // "a|b" becomes "a". Other types keep the full joined list.
                if (m_mdb.episode_id != "") {
                    Log.LogLine(Log.Lvl.Debug, "EpisodeId = " + m_mdb.episode_id);
                    ret = true;
                }

                // Handle episode
                if (m_mdb.episode != "") {
                    Log.LogLine(Log.Lvl.Debug, "Episode = " + m_mdb.episode);
                    ret = true;
                }

                // Handle title
                if (m_mdb.title != "") {
                    Log.LogLine(Log.Lvl.Debug, "Title = " + m_mdb.title);
                    ret = true;
                }

                // Handle subtitle
                if (m_mdb.subtitle != "") {
                    Log.LogLine(Log.Lvl.Debug, "Subtitle = " + m_mdb.subtitle);
                    ret = true;
                }

                // Handle starrating
                if (m_mdb.starrating != "") {
                    Log.LogLine(Log.Lvl.Debug, "Starrating = " + m_mdb.starrating);
                    ret = true;
                }

                // Handle description
                if (m_mdb.description != "") {
                    // Long text is cut to 60 characters with " ...." only in the log; the stored
                    // field is untouched.
                    var length = m_mdb.description.Length;
                    var dotdotdot = "";
                    if (length > 60) {
                        length = 60;
                        dotdotdot = " ....";
                    }
                    Log.LogLine(Log.Lvl.Debug, "Description = " + m_mdb.description.Substring(0, length) + dotdotdot);
                    ret = true;
                }

                // Handle actor
                if (m_mdb.actor != "") {
                    // Only the first actor is logged. The stored field keeps the full
                    // '|'-separated list.
                    var str = m_mdb.actor.Split(new[] { '|' })[0];
                    Log.LogLine(Log.Lvl.Debug, "Actor = " + str);
                    ret = true;
                }

                // Handle director
                if (m_mdb.director != "") {
                    var str = m_mdb.director.Split(new[] { '|' })[0];
                    Log.LogLine(Log.Lvl.Debug, "Director = " + str);
                    ret = true;
                }

                // Handle category
                if (m_mdb.category != "") {
                    // Category is logged as stored, with '|' between entries.
                    Log.LogLine(Log.Lvl.Debug, "Category = " + m_mdb.category);
                    ret = true;
                }

                // Handle productiondate
                if (m_mdb.productiondate != "") {
                    Log.LogLine(Log.Lvl.Debug, "Productiondate = " + m_mdb.productiondate);
                    ret = true;
                }

                // Handle starratingvotes
                if (m_mdb.starratingvotes != "") {
                    Log.LogLine(Log.Lvl.Debug, "Starratingvotes = " + m_mdb.starratingvotes);
                    ret = true;
                }

                // Handle commentsummary
                if (m_mdb.commentsummary != "") {
                    // Only the first comment summary is logged, taken from the part before the
                    // first '|'.
                    var str = m_mdb.commentsummary.Split(new[] { '|' })[0];
                    Log.LogLine(Log.Lvl.Debug, "First CommentSummary = " + str);
                    ret = true;
                }

                // Handle review
                if (m_mdb.review != "") {
                    var length = m_mdb.review.Length;
                    var dotdotdot = "";
                    if (length > 60) {
                        length = 60;
                        dotdotdot = " ....";
                    }
                    Log.LogLine(Log.Lvl.Debug, "Review = " + m_mdb.review.Substring(0, length) + dotdotdot);
                    ret = true;
                }

                // Handle plot
                if (m_mdb.plot != "") {
                    var length = m_mdb.plot.Length;
                    var dotdotdot = "";
                    if (length > 60) {
                        length = 60;
                        dotdotdot = " ....";
                    }
                    Log.LogLine(Log.Lvl.Debug, "Plot = " + m_mdb.plot.Substring(0, length) + dotdotdot);
                    ret = true;
                }

                // Handle icon/showicon
                if (m_mdb.showicon != "")
                {
                    var length = m_mdb.showicon.Length;
                    var dotdotdot = "";
                    if (length > 60)
                    {
                        length = 60;
                        dotdotdot = " ....";
                    }
                    Log.LogLine(Log.Lvl.Debug, "ShowIcon = " + m_mdb.showicon.Substring(0, length) + dotdotdot);
                    ret = true;
                }

                // Reaching this point with ret false means every field checked above was empty,
                // and that is reported at Info level.
                if (!ret)
                    Log.LogLine(Log.Lvl.Info, "No usefull data in MDB site!!");

                return ret;
            }

            /// <summary>
            /// Scrapes configured fields into m_mdb like GetElements, but with different skip
            /// rules. It skips a field only when its mi.Mdb dictionary is null (an empty one just
            /// yields no passes), it never checks IsEpisodeList, and it reads OnlyScrubIfNotSet
            /// values from mdbscrub.mdb instead of m_mdb. Post-processing, logging and the return
            /// value follow GetElements.
            /// </summary>
            public bool GetElementsOld(MdbIni mi, string type)
            {
                var ret = false;

                // do for each property
                foreach (var prop in typeof(IMdbElements<string>).GetProperties()) {
                    var prop_mdbini = mi.Mdb.GetType().GetProperty(prop.Name);
                    var prop_mdb = m_mdb.GetType().GetProperty(prop.Name);
                    // Only null is tested here. An empty dictionary passes this check and simply
                    // gives the definition loop nothing to do.
                    if (prop_mdbini.GetValue(mi.Mdb, null) == null)
                        continue;

                    var OnlyIfNotSet = false;

                    // The loop stops at the first OnlyScrubIfNotSet attribute because that is the
                    // only marker this method checks.
                    foreach(var CustAttrib in prop.GetPublicCustomAttributes(false)) {
                        if (CustAttrib is OnlyScrubIfNotSet) {
                            OnlyIfNotSet = true;
                            break;
                        }
                    }

                    if (OnlyIfNotSet) {
                        var scrubit = false;
                        // scrubit becomes true only for the six named fields, and only when their
                        // value on mdbscrub.mdb is empty. Any other field carrying
                        // OnlyScrubIfNotSet keeps scrubit false and is always skipped.
                        switch (prop.Name) {
                            case "title":
                                if (mdbscrub.mdb.title == "") scrubit = true;
                                break;
                            case "subtitle":
                                if (mdbscrub.mdb.subtitle == "") scrubit = true;
                                break;
                            case "actor":
                                if (mdbscrub.mdb.actor == "") scrubit = true;
                                break;
                            case "director":
                                if (mdbscrub.mdb.director == "") scrubit = true;
                                break;
                            case "episode_id":
                                if (mdbscrub.mdb.episode_id == "") scrubit = true;
                                break;
                            case "productiondate":
                                if (mdbscrub.mdb.productiondate == "") scrubit = true;
                                break;
                        }

                        // if not scrub, or scrub not empty -> abort
                        if (!scrubit)
                            continue;
                    }

                    // Loop all mdb.ini definitions
                    foreach (var pair in (Dictionary<int, string[]>)prop_mdbini.GetValue(mi.Mdb, null)) {
                        // Same append rule as GetElements: each scrub result is joined to the
                        // current value with '|', and one leading '|' is cut when the field
                        // started empty.
                        m_convertedscrubstring = Convert2Scrub(pair.Value);
                        scrub.ElementName = "mdb_" + prop.Name;
                        var result = prop_mdb.GetValue(m_mdb, null).ToString();
                        var scrubresult = scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        prop_mdb.SetValue(m_mdb, result + "|" + scrubresult, null);
                        if (prop_mdb.GetValue(m_mdb, null).ToString().StartsWith("|"))
                            prop_mdb.SetValue(m_mdb, prop_mdb.GetValue(m_mdb, null).ToString().Substring(1), null);
                    }
                }

                // Handle productiondate
                m_mdb.productiondate = Scrub.ExtractProductionDate(m_mdb.productiondate, scrub.Debug && !scrub.Silent);
                // Review cleanup and production-date extraction run once, after all fields are
                // scraped.
                m_mdb.review = scrub.Cleanup(m_mdb.review);

                // Handle Custom Operations non HTML Source
                if (mdbini.Operations.Count > 0) {
                    // Custom operations are chosen the same way as in GetElements, from the
                    // "mdb_"-prefixed field names and the "getelements" stage.
                    List<string> ScrubFieldsList = typeof(IMdbElements<string>).GetProperties().Select(p => "mdb_" + p.Name).ToList();
                    scrub.ScrubOperations(SelectedOperations(ScrubFieldsList, "getelements"), "mdb", false, false);
                }

                // Handle episode_id
                if (type == "series")
                    m_mdb.episode_id = m_mdb.episode_id.Split(new[] { '|' })[0];

                // For "series", only the first '|' entry of episode_id survives the split above.
                if (m_mdb.episode_id != "") {
                    Log.LogLine(Log.Lvl.Debug, "EpisodeId = " + m_mdb.episode_id);
                    ret = true;
                }

                // Handle episode
                if (m_mdb.episode != "") {
                    Log.LogLine(Log.Lvl.Debug, "Episode = " + m_mdb.episode);
                    ret = true;
                }

                // Handle title
                if (m_mdb.title != "") {
                    Log.LogLine(Log.Lvl.Debug, "Title = " + m_mdb.title);
                    ret = true;
                }

                // Handle subtitle
                if (m_mdb.subtitle != "") {
                    Log.LogLine(Log.Lvl.Debug, "Subtitle = " + m_mdb.subtitle);
                    ret = true;
                }

                // Handle starrating
                if (m_mdb.starrating != "") {
                    Log.LogLine(Log.Lvl.Debug, "Starrating = " + m_mdb.starrating);
                    ret = true;
                }

                // Handle description
                if (m_mdb.description != "") {
                    var length = m_mdb.description.Length;
                    var dotdotdot = "";
                    if (length > 60) {
                        length = 60;
                        dotdotdot = " ....";
                    }
                    Log.LogLine(Log.Lvl.Debug, "Description = " + m_mdb.description.Substring(0, length) + dotdotdot);
                    ret = true;
                }

                // Handle actor
                if (m_mdb.actor != "") {
                    // Unlike GetElements, leading and trailing '|' are trimmed before the split.
                    // An actor field such as "|A|B" therefore logs "A" rather than an empty first
                    // entry.
                    var str = m_mdb.actor.Trim(new[] { '|' }).Split(new[] { '|' })[0];
                    Log.LogLine(Log.Lvl.Debug, "Actor = " + str);
                    ret = true;
                }

                // Handle director
                if (m_mdb.director != "") {
                    var str = m_mdb.director.Split(new[] { '|' })[0];
                    Log.LogLine(Log.Lvl.Debug, "Director = " + str);
                    ret = true;
                }

                // Handle category
                if (m_mdb.category != "") {
                    Log.LogLine(Log.Lvl.Debug, "Category = " + m_mdb.category);
                    ret = true;
                }

                // Handle productiondate
                if (m_mdb.productiondate != "") {
                    Log.LogLine(Log.Lvl.Debug, "Productiondate = " + m_mdb.productiondate);
                    ret = true;
                }

                // Handle starratingvotes
                if (m_mdb.starratingvotes != "") {
                    Log.LogLine(Log.Lvl.Debug, "Starratingvotes = " + m_mdb.starratingvotes);
                    ret = true;
                }

                // Handle commentsummary
                if (m_mdb.commentsummary != "") {
                    var str = m_mdb.commentsummary.Split(new[] { '|' })[0];
                    Log.LogLine(Log.Lvl.Debug, "First CommentSummary = " + str);
                    ret = true;
                }

                // Handle review
                if (m_mdb.review != "") {
                    var length = m_mdb.review.Length;
                    var dotdotdot = "";
                    if (length > 60) {
                        length = 60;
                        dotdotdot = " ....";
                    }
                    Log.LogLine(Log.Lvl.Debug, "Review = " + m_mdb.review.Substring(0, length) + dotdotdot);
                    ret = true;
                }

                // Handle plot
                if (m_mdb.plot != "") {
                    var length = m_mdb.plot.Length;
                    var dotdotdot = "";
                    if (length > 60) {
                        length = 60;
                        dotdotdot = " ....";
                    }
                    Log.LogLine(Log.Lvl.Debug, "Plot = " + m_mdb.plot.Substring(0, length) + dotdotdot);
                    ret = true;
                }

                // Handle icon/showicon
                if (m_mdb.showicon != "")
                {
                    var length = m_mdb.showicon.Length;
                    var dotdotdot = "";
                    if (length > 60)
                    {
                        length = 60;
                        dotdotdot = " ....";
                    }
                    Log.LogLine(Log.Lvl.Debug, "ShowIcon = " + m_mdb.showicon.Substring(0, length) + dotdotdot);
                    ret = true;
                }

                // A false result means no field checked above held any data after scraping.
                if (!ret)
                    Log.LogLine(Log.Lvl.Info, "No usefull data in MDB site!!");

                return ret;
            }
        }
    }
}
