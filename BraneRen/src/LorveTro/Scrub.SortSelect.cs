/*
 * Keeps list values stored as pipe-separated strings in step by removing positions, sorting and
 * filtering them. removeduplicatefromlinks turns a list of position numbers into integers. For
 * each named linked element, it rewrites the matching field of this class or property of
 * PostProcess.mdbscrub through RemoveElements, so each listed field loses the same positions. Sort
 * builds a key for each value from the element's sort_by settings and operations, orders the
 * values by that key as a number or as text, and returns them with a pipe after each. Select keeps
 * the array values that match a search text under one of several comparison modes and returns them
 * in the same pipe-terminated form. ArrayToStringGeneric joins a list with a delimiter and
 * flattens nested lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace LorveTro {
    partial class Scrub {

        /// <summary>
        /// function to remove the elements flagged as duplicates with the ":fill_down" tag
        /// </summary>
        /// <param name="linkedelements">array with other grabselements that should be removed when needed</param>
        /// <param name="str_indices">array with the element numbers to be removed</param>
        private void removeduplicatefromlinks(string[] linkedelements, string[] str_indices) {
            int[] int_indices = new int[str_indices.Length];
            for (int i = 0; i < str_indices.Length; i++) {
                // The positions arrive as text and each is parsed with short.Parse before any
                // field is touched. A value that is not a whole number throws FormatException, and
                // one outside -32768..32767 throws OverflowException, so nothing is removed from
                // any field in either case.
                int_indices[i] = short.Parse(str_indices[i]);
            }
            // This Utils instance is used only to log each linked element name in debug mode.
            Utils utile = new Utils(config, true);

            // The same position list is applied to every named field. Fields whose values line up
            // by position before the call therefore still line up after it: with positions {1} and
            // the names title and description, the second value is dropped from both m_title and
            // m_description.
            foreach (string linkedelement in linkedelements) {
                if (debug) utile.Log("  Linked element: " + linkedelement);
                // Names are matched exactly and case-sensitively. A name with no case here is
                // skipped without any message.
                switch (linkedelement) {
                    // index_ names map to the fields used under that prefix, and plain names map
                    // to the unprefixed fields. subdetail_ names map to the m_subdetail fields.
                    // From x_title on, the x_, url_ and mdb_ names map to properties of
                    // PostProcess.mdbscrub.
                    case "index_showsplit":
                        // Each case assigns the result back because RemoveElements returns a new
                        // string; a .NET string argument cannot be changed in place.
                        m_indexshowsplit = RemoveElements(m_indexshowsplit, int_indices);
                        break;
                    case "index_urlshow":
                        m_urlshow = RemoveElements(m_urlshow, int_indices);
                        break;
                    case "index_urlsubdetail":
                        m_urlsubdetail = RemoveElements(m_urlsubdetail, int_indices);
                        break;
                    case "index_urlchannellogo":
                        m_urlchannellogo = RemoveElements(m_urlchannellogo, int_indices);
                        break;
                    case "index_date":
                        m_date = RemoveElements(m_date, int_indices);
                        break;
                    case "index_start":
                        m_start = RemoveElements(m_start, int_indices);
                        break;
                    // index_stop and the later stop case both rewrite m_stop, and
                    // index_duration/duration and index_urlsubdetail/urlsubdetail pair up the same
                    // way. Each listed name runs its own removal, so naming both removes the
                    // positions a second time from the already shortened value: "a|b|c" with
                    // positions {0} becomes "c".
                    case "index_stop":
                        m_stop = RemoveElements(m_stop, int_indices);
                        break;
                    case "index_duration":
                        m_duration = RemoveElements(m_duration, int_indices);
                        break;
                    case "index_title":
                        m_indextitle = RemoveElements(m_indextitle, int_indices);
                        break;
                    case "index_titleoriginal":
                        m_indextitleoriginal = RemoveElements(m_indextitleoriginal, int_indices);
                        break;
                    case "index_subtitle":
                        m_indexsubtitle = RemoveElements(m_indexsubtitle, int_indices);
                        break;
                    case "index_description":
                        m_indexdescription = RemoveElements(m_indexdescription, int_indices);
                        break;
                    case "index_director":
                        m_indexdirector = RemoveElements(m_indexdirector, int_indices);
                        break;
                    case "index_actor":
                        m_indexactor = RemoveElements(m_indexactor, int_indices);
                        break;
                    case "index_presenter":
                        m_indexpresenter = RemoveElements(m_indexpresenter, int_indices);
                        break;
                    case "index_writer":
                        m_indexwriter = RemoveElements(m_indexwriter, int_indices);
                        break;
                    case "index_composer":
                        m_indexcomposer = RemoveElements(m_indexcomposer, int_indices);
                        break;
                    case "index_commentator":
                        m_indexcommentator = RemoveElements(m_indexcommentator, int_indices);
                        break;
                    case "index_producer":
                        m_indexproducer = RemoveElements(m_indexproducer, int_indices);
                        break;
                    case "index_rating":
                        m_indexrating = RemoveElements(m_indexrating, int_indices);
                        break;
                    case "index_ratingicon":
                        m_indexratingicon = RemoveElements(m_indexratingicon, int_indices);
                        break;
                    case "index_category":
                        m_indexcategory = RemoveElements(m_indexcategory, int_indices);
                        break;
                    case "index_productiondate":
                        m_indexproductiondate = RemoveElements(m_indexproductiondate, int_indices);
                        break;
                    case "index_starrating":
                        m_indexstarrating = RemoveElements(m_indexstarrating, int_indices);
                        break;
                    case "index_episode":
                        m_indexepisodenum = RemoveElements(m_indexepisodenum, int_indices);
                        break;
                    case "index_showicon":
                        m_indexshowicon = RemoveElements(m_indexshowicon, int_indices);
                        break;
                    case "index_videoaspect":
                        m_indexvideoaspect = RemoveElements(m_indexvideoaspect, int_indices);
                        break;
                    case "index_videoquality":
                        m_indexvideoquality = RemoveElements(m_indexvideoquality, int_indices);
                        break;
                    case "index_subtitles":
                        m_indexsubtitles = RemoveElements(m_indexsubtitles, int_indices);
                        break;
                    case "index_premiere":
                        m_indexpremiere = RemoveElements(m_indexpremiere, int_indices);
                        break;
                    case "index_previousshown":
                        m_indexpreviousshown = RemoveElements(m_indexpreviousshown, int_indices);
                        break;
                    case "index_temp_1":
                        m_indextemp_1 = RemoveElements(m_indextemp_1, int_indices);
                        break;
                    case "index_temp_2":
                        m_indextemp_2 = RemoveElements(m_indextemp_2, int_indices);
                        break;
                    case "index_temp_3":
                        m_indextemp_3 = RemoveElements(m_indextemp_3, int_indices);
                        break;
                    case "index_temp_4":
                        m_indextemp_4 = RemoveElements(m_indextemp_4, int_indices);
                        break;
                    case "index_temp_5":
                        m_indextemp_5 = RemoveElements(m_indextemp_5, int_indices);
                        break;
                    case "index_temp_6":
                        m_indextemp_6 = RemoveElements(m_indextemp_6, int_indices);
                        break;
                    case "index_site_id":
                        m_indexsiteid = RemoveElements(m_indexsiteid, int_indices);
                        break;
                    case "index_site_channel":
                        m_indexsitechannel = RemoveElements(m_indexsitechannel, int_indices);
                        break;
                    case "index_variable_element":
                        m_indexvariableelement = RemoveElements(m_indexvariableelement, int_indices);
                        // Besides the field, the channel's VariableElement is replaced with the
                        // shortened value, so both hold the same list after the removal.
                        ChannelToUpdate.VariableElement = m_indexvariableelement;
                        break;
                    // url_index is the only url_ name that maps to a field of this class.
                    // url_primarysearch and the url_mdb_ names below go to PostProcess.mdbscrub.
                    case "url_index":
                        m_urlindex = RemoveElements(m_urlindex, int_indices);
                        break;
                    case "stop":
                        m_stop = RemoveElements(m_stop, int_indices);
                        break;
                    case "duration":
                        m_duration = RemoveElements(m_duration, int_indices);
                        break;
                    case "urlsubdetail":
                        m_urlsubdetail = RemoveElements(m_urlsubdetail, int_indices);
                        break;
                    case "title":
                        m_title = RemoveElements(m_title, int_indices);
                        break;
                    case "titleoriginal":
                        m_titleoriginal = RemoveElements(m_titleoriginal, int_indices);
                        break;
                    case "description":
                        m_description = RemoveElements(m_description, int_indices);
                        break;
                    case "director":
                        m_director = RemoveElements(m_director, int_indices);
                        break;
                    case "actor":
                        m_actor = RemoveElements(m_actor, int_indices);
                        break;
                    case "presenter":
                        m_presenter = RemoveElements(m_presenter, int_indices);
                        break;
                    case "writer":
                        m_writer = RemoveElements(m_writer, int_indices);
                        break;
                    case "composer":
                        m_composer = RemoveElements(m_composer, int_indices);
                        break;
                    case "commentator":
                        m_commentator = RemoveElements(m_commentator, int_indices);
                        break;
                    case "producer":
                        m_producer = RemoveElements(m_producer, int_indices);
                        break;
                    case "rating":
                        m_rating = RemoveElements(m_rating, int_indices);
                        break;
                    case "ratingicon":
                        m_ratingicon = RemoveElements(m_ratingicon, int_indices);
                        break;
                    case "category":
                        m_category = RemoveElements(m_category, int_indices);
                        break;
                    case "productiondate":
                        m_productiondate = RemoveElements(m_productiondate, int_indices);
                        break;
                    case "starrating":
                        m_starrating = RemoveElements(m_starrating, int_indices);
                        break;
                    case "episode":
                        m_episodenum = RemoveElements(m_episodenum, int_indices);
                        break;
                    case "showicon":
                        m_showicon = RemoveElements(m_showicon, int_indices);
                        break;
                    case "videoaspect":
                        m_videoaspect = RemoveElements(m_videoaspect, int_indices);
                        break;
                    case "videoquality":
                        m_videoquality = RemoveElements(m_videoquality, int_indices);
                        break;
                    case "subtitles":
                        m_subtitles = RemoveElements(m_subtitles, int_indices);
                        break;
                    case "premiere":
                        m_premiere = RemoveElements(m_premiere, int_indices);
                        break;
                    case "previousshown":
                        m_previousshown = RemoveElements(m_previousshown, int_indices);
                        break;
                    case "temp_1":
                        m_temp_1 = RemoveElements(m_temp_1, int_indices);
                        break;
                    case "temp_2":
                        m_temp_2 = RemoveElements(m_temp_2, int_indices);
                        break;
                    case "temp_3":
                        m_temp_3 = RemoveElements(m_temp_3, int_indices);
                        break;
                    case "temp_4":
                        m_temp_4 = RemoveElements(m_temp_4, int_indices);
                        break;
                    case "temp_5":
                        m_temp_5 = RemoveElements(m_temp_5, int_indices);
                        break;
                    case "temp_6":
                        m_temp_6 = RemoveElements(m_temp_6, int_indices);
                        break;
                    case "subdetail_title":
                        m_subdetailtitle = RemoveElements(m_subdetailtitle, int_indices);
                        break;
                    case "subdetail_subtitle":
                        m_subdetailsubtitle = RemoveElements(m_subdetailsubtitle, int_indices);
                        break;
                    case "subdetail_description":
                        m_subdetaildescription = RemoveElements(m_subdetaildescription, int_indices);
                        break;
                    case "subdetail_director":
                        m_subdetaildirector = RemoveElements(m_subdetaildirector, int_indices);
                        break;
                    case "subdetail_actor":
                        m_subdetailactor = RemoveElements(m_subdetailactor, int_indices);
                        break;
                    case "subdetail_presenter":
                        m_subdetailpresenter = RemoveElements(m_subdetailpresenter, int_indices);
                        break;
                    case "subdetail_writer":
                        m_subdetailwriter = RemoveElements(m_subdetailwriter, int_indices);
                        break;
                    case "subdetail_composer":
                        m_subdetailcomposer = RemoveElements(m_subdetailcomposer, int_indices);
                        break;
                    case "subdetail_commentator":
                        m_subdetailcommentator = RemoveElements(m_subdetailcommentator, int_indices);
                        break;
                    case "subdetail_producer":
                        m_subdetailproducer = RemoveElements(m_subdetailproducer, int_indices);
                        break;
                    case "subdetail_rating":
                        m_subdetailrating = RemoveElements(m_subdetailrating, int_indices);
                        break;
                    case "subdetail_ratingicon":
                        m_subdetailratingicon = RemoveElements(m_subdetailratingicon, int_indices);
                        break;
                    case "subdetail_category":
                        m_subdetailcategory = RemoveElements(m_subdetailcategory, int_indices);
                        break;
                    case "subdetail_productiondate":
                        m_subdetailproductiondate = RemoveElements(m_subdetailproductiondate, int_indices);
                        break;
                    case "subdetail_starrating":
                        m_subdetailstarrating = RemoveElements(m_subdetailstarrating, int_indices);
                        break;
                    case "subdetail_episode":
                        m_subdetailepisodenum = RemoveElements(m_subdetailepisodenum, int_indices);
                        break;
                    case "subdetail_showicon":
                        m_subdetailshowicon = RemoveElements(m_subdetailshowicon, int_indices);
                        break;
                    case "subdetail_videoaspect":
                        m_subdetailvideoaspect = RemoveElements(m_subdetailvideoaspect, int_indices);
                        break;
                    case "subdetail_videoquality":
                        m_subdetailvideoquality = RemoveElements(m_subdetailvideoquality, int_indices);
                        break;
                    case "subdetail_subtitles":
                        m_subdetailsubtitles = RemoveElements(m_subdetailsubtitles, int_indices);
                        break;
                    case "subdetail_premiere":
                        m_subdetailpremiere = RemoveElements(m_subdetailpremiere, int_indices);
                        break;
                    case "subdetail_previousshown":
                        m_subdetailpreviousshown = RemoveElements(m_subdetailpreviousshown, int_indices);
                        break;
                    case "subdetail_temp_1":
                        m_subdetailtemp_1 = RemoveElements(m_subdetailtemp_1, int_indices);
                        break;
                    case "subdetail_temp_2":
                        m_subdetailtemp_2 = RemoveElements(m_subdetailtemp_2, int_indices);
                        break;
                    case "subdetail_temp_3":
                        m_subdetailtemp_3 = RemoveElements(m_subdetailtemp_3, int_indices);
                        break;
                    case "subdetail_temp_4":
                        m_subdetailtemp_4 = RemoveElements(m_subdetailtemp_4, int_indices);
                        break;
                    case "subdetail_temp_5":
                        m_subdetailtemp_5 = RemoveElements(m_subdetailtemp_5, int_indices);
                        break;
                    case "subdetail_temp_6":
                        m_subdetailtemp_6 = RemoveElements(m_subdetailtemp_6, int_indices);
                        break;
                    // From here on each target is a property of the object in
                    // PostProcess.mdbscrub, which is read, shortened and assigned back through the
                    // same RemoveElements call.
                    case "x_title":
                        PostProcess.mdbscrub.XTitle = RemoveElements(PostProcess.mdbscrub.XTitle, int_indices);
                        break;
                    case "x_subtitle":
                        PostProcess.mdbscrub.XSubTitle = RemoveElements(PostProcess.mdbscrub.XSubTitle, int_indices);
                        break;                        
                    case "x_productiondate":
                        PostProcess.mdbscrub.XProductionDate = RemoveElements(PostProcess.mdbscrub.XProductionDate, int_indices);
                        break;
                    case "x_actor":
                        PostProcess.mdbscrub.XActor = RemoveElements(PostProcess.mdbscrub.XActor, int_indices);
                        break;
                    case "x_director":
                        PostProcess.mdbscrub.XDirector = RemoveElements(PostProcess.mdbscrub.XDirector, int_indices);
                        break;
                    case "url_primarysearch":
                        PostProcess.mdbscrub.UrlPrimary = RemoveElements(PostProcess.mdbscrub.UrlPrimary, int_indices);
                        break;
                    case "url_mdb_p1":
                        PostProcess.mdbscrub.UrlP1 = RemoveElements(PostProcess.mdbscrub.UrlP1, int_indices);
                        break;
                    case "url_mdb_p2":
                        PostProcess.mdbscrub.UrlP2 = RemoveElements(PostProcess.mdbscrub.UrlP2, int_indices);
                        break;
                    case "url_mdb_p3":
                        PostProcess.mdbscrub.UrlP3 = RemoveElements(PostProcess.mdbscrub.UrlP3, int_indices);
                        break;
                    case "url_mdb_p4":
                        PostProcess.mdbscrub.UrlP4 = RemoveElements(PostProcess.mdbscrub.UrlP4, int_indices);
                        break;
                    case "url_mdb_p5":
                        PostProcess.mdbscrub.UrlP5 = RemoveElements(PostProcess.mdbscrub.UrlP5, int_indices);
                        break;
                    case "url_mdb_p6":
                        PostProcess.mdbscrub.UrlP6 = RemoveElements(PostProcess.mdbscrub.UrlP6, int_indices);
                        break;
                    case "show_id":
                        PostProcess.mdbscrub.ShowId = RemoveElements(PostProcess.mdbscrub.ShowId, int_indices);
                        break;
                    case "mdb_variable_element":
                        PostProcess.mdbscrub.MdbVariableElement = RemoveElements(PostProcess.mdbscrub.MdbVariableElement, int_indices);
                        break;
                    case "mdb_title":
                        PostProcess.mdbscrub.MdbTitle = RemoveElements(PostProcess.mdbscrub.MdbTitle, int_indices);
                        break;
                    case "mdb_subtitle":
                        PostProcess.mdbscrub.MdbSubTitle = RemoveElements(PostProcess.mdbscrub.MdbSubTitle, int_indices);
                        break;
                    case "mdb_productiondate":
                        PostProcess.mdbscrub.MdbProductionDate = RemoveElements(PostProcess.mdbscrub.MdbProductionDate, int_indices);
                        break;
                    case "mdb_actor":
                        PostProcess.mdbscrub.MdbActor = RemoveElements(PostProcess.mdbscrub.MdbActor, int_indices);
                        break;
                    case "mdb_director":
                        PostProcess.mdbscrub.MdbDirector = RemoveElements(PostProcess.mdbscrub.MdbDirector, int_indices);
                        break;
                    case "mdb_starrating":
                        PostProcess.mdbscrub.MdbStarrating = RemoveElements(PostProcess.mdbscrub.MdbStarrating, int_indices);
                        break;
                    case "mdb_starratingvotes":
                        PostProcess.mdbscrub.MdbStarratingVotes = RemoveElements(PostProcess.mdbscrub.MdbStarratingVotes, int_indices);
                        break;
                    case "mdb_commentsummary":
                        PostProcess.mdbscrub.MdbCommentSummary = RemoveElements(PostProcess.mdbscrub.MdbCommentSummary, int_indices);
                        break;
                    case "mdb_review":
                        PostProcess.mdbscrub.MdbReview = RemoveElements(PostProcess.mdbscrub.MdbReview, int_indices);
                        break;
                    case "mdb_plot":
                        PostProcess.mdbscrub.MdbPlot = RemoveElements(PostProcess.mdbscrub.MdbPlot, int_indices);
                        break;
                    case "mdb_description":
                        PostProcess.mdbscrub.MdbDescription = RemoveElements(PostProcess.mdbscrub.MdbDescription, int_indices);
                        break;
                    case "mdb_showicon":
                        PostProcess.mdbscrub.MdbShowicon = RemoveElements(PostProcess.mdbscrub.MdbShowicon, int_indices);
                        break;
                    case "mdb_temp_1":
                        PostProcess.mdbscrub.MdbTemp_1 = RemoveElements(PostProcess.mdbscrub.MdbTemp_1, int_indices);
                        break;
                    case "mdb_temp_2":
                        PostProcess.mdbscrub.MdbTemp_2 = RemoveElements(PostProcess.mdbscrub.MdbTemp_2, int_indices);
                        break;
                    case "mdb_temp_3":
                        PostProcess.mdbscrub.MdbTemp_3 = RemoveElements(PostProcess.mdbscrub.MdbTemp_3, int_indices);
                        break;
                    case "mdb_temp_4":
                        PostProcess.mdbscrub.MdbTemp_4 = RemoveElements(PostProcess.mdbscrub.MdbTemp_4, int_indices);
                        break;
                    case "mdb_temp_5":
                        PostProcess.mdbscrub.MdbTemp_5 = RemoveElements(PostProcess.mdbscrub.MdbTemp_5, int_indices);
                        break;
                    case "mdb_temp_6":
                        PostProcess.mdbscrub.MdbTemp_6 = RemoveElements(PostProcess.mdbscrub.MdbTemp_6, int_indices);
                        break;
               }
            }
        }
        /// <summary>
        /// function to remove a dependent element
        /// </summary>
        /// <param name="multielement">multihandling element to be cleaned up</param>
        /// <param name="indices">elements to be removed </param>
        /// <returns>shortened element</returns>
        public string RemoveElements(string multielement, int[] indices) {
            // In debug mode the value is logged before and after the removal, so one linked
            // element produces two log entries.
            Utils utile = new Utils(config, true);
            if (debug) {
                utile.Log("     Element before the operation:");
                utile.Log(multielement);
            }
            // An empty value is returned unchanged. Otherwise the value is split on '|' once, and
            // every index refers to a position in that original split, so earlier removals never
            // shift later ones: "a|b|c|d" with indices {1,3} keeps positions 0 and 2 and gives
            // "a|c".
            if (multielement != "") {
                // A null value is not equal to "" and reaches Split, which throws
                // NullReferenceException, so callers must pass a string.
                string[] parts = multielement.Split('|');
                multielement = "";
                for (int i = 0; i < parts.Length; i++) {
                    // Each position is checked against the indices by a linear scan. Negative or
                    // too large indices never match, and a repeated index has the same effect as a
                    // single one.
                    bool found = false;
                    foreach (int j in indices) {
                        if (j == i) {
                            found = true;
                        }
                    }
                    // Kept parts are appended with a trailing pipe, and empty parts count as
                    // positions too: "a||b" has three positions, and removing {1} gives "a|b".
                    if (!found) {
                        multielement = multielement + parts[i] + "|";
                    }
                }
                // The final trailing pipe is cut off. When every position is removed nothing was
                // appended, so the result stays "": "a|b" with {0,1} returns "".
                if (multielement.Length > 0) multielement = multielement.Substring(0, multielement.Length - 1);
            }
            if (debug) {
                utile.Log("     Element after the operation:");
                utile.Log(multielement);

            }
            return multielement;
        }

        /// <summary>
        /// sort a (||) split array 
        /// </summary>
        /// <param name="unsorted">unsorted array</param>
        /// <param name="scrubstrings">collection of scrub strings</param>
        /// <param name="how"> how to order</param>
        /// <returns>the sorted elements, each followed by a (|)</returns>
        private string Sort(string[] unsorted, SiteIni scrubstrings, string how) {
            // This Utils instance only writes the error messages for keys that cannot be used.
            Utils utils = new Utils();

            // Every kept value is followed by a pipe, so a non-empty result always ends in '|'.
            // When there are no values, or all of them are skipped, the result is "".
            string sorted = "";
            string order = "ascending";
            // how is searched only for the words descending and string. Anything else, including
            // "", means an ascending numeric sort, and "string descending" sorts text in reverse
            // order.
            if (how.Contains("descending")) order = "descending";

            string type = "int";
            if (how.Contains("string")) type = "string";

            string[] sortby = null;
            Dictionary<int, string> ops = new Dictionary<int, string>();
            int v = 0;
            // The Sort_By entry whose first string contains target="<ElementName>" supplies the
            // rule for extracting the key from each value. If several match, the last one
            // enumerated wins, and if none match the whole value is used.
            if (scrubstrings.Sort_By != null) foreach (KeyValuePair<int, string[]> sb in scrubstrings.Sort_By) {
                    if (sb.Value[0].Contains("target=\"" + ElementName + "\"")) sortby = sb.Value;
                }
            // Operations that start with sort_by and target this element are renumbered from 0 in
            // enumeration order. Only these are passed to ScrubOperations for each key.
            foreach (KeyValuePair<int, string> op in scrubstrings.Operations) {
                if (op.Value.StartsWith("sort_by") && op.Value.Contains("target=\"" + ElementName + "\"")) {
                    ops.Add(v, op.Value);
                    v++;
                }
            }

            switch (type) {
                case "int":
                    // SortedDictionary keeps its keys ordered on insertion, so enumerating it
                    // later yields the values by ascending key without a separate sort step.
                    SortedDictionary<long, string> IntDictionary = new SortedDictionary<long, string>();
                    foreach (string element in unsorted) {
                        // m_sort_by is set for each value before ScrubOperations runs with the
                        // sort operations. The key is then taken from Sort_By, so these two steps
                        // must stay in this order for the operations to affect the key.
                        if (sortby != null) m_sort_by = GetElements(element, sortby, false);
                        else m_sort_by = element;
                        ScrubOperations(ops, "sort", false,false);
                        long key;
                        // A key that long.TryParse rejects, such as text, a decimal, an empty
                        // string or a number outside the long range, is logged, and that value is
                        // left out of the result.
                        if (!long.TryParse(Sort_By, out key)) {
                            utils.Log("Error while sorting " + ElementName + " !");
                            utils.Log("cannot convert " + Sort_By + " to integer");
                            utils.Log("Try sorting strings instead");
                            utils.Log("value skipped!!");
                            continue;
                        }
                        // SortedDictionary.Add throws on an existing key, and the catch logs this
                        // and drops the value. Of several values with the same key, only the first
                        // in input order survives: keys 2, 1, 2 for "x", "y", "z" ascending give
                        // "y|x|".
                        try {
                            IntDictionary.Add(key, element);
                        } catch {
                            utils.Log("Error while sorting " + ElementName + " !");
                            utils.Log("An element with Key =" + Sort_By + " + already exists.");
                            utils.Log("value skipped!!");

                        }
                    }
                    // Ascending appends values in key order, while descending puts each value in
                    // front of the previous ones, which reverses that order. Keys 3, 1, 2 for "c",
                    // "a", "b" give "a|b|c|" ascending and "c|b|a|" descending.
                    if (order == "ascending") 
                        foreach (KeyValuePair<long, string> element in IntDictionary) sorted = sorted + element.Value + "|";
                    else  if (order == "descending") 
                     foreach (KeyValuePair<long, string> element in IntDictionary) sorted = element.Value + "|" + sorted;
                    else foreach (string element in unsorted) sorted = sorted + element + "|";
                    break;

                case "string":
                    // Text keys use SortedDictionary's default string comparer, which compares
                    // with the current culture, so case and accents order by that culture's rules
                    // rather than by code point.
                    SortedDictionary<string, string> StrDictionary = new SortedDictionary<string, string>();
                    foreach (string element in unsorted) {
                        if (sortby != null) m_sort_by = GetElements(element, sortby,false);
                        else m_sort_by = element;
                        ScrubOperations(ops, "sort", false, false);
                        try {
                            // As in the numeric case, a repeated key makes Add throw, and the
                            // later value is logged and dropped. Any other exception from Add is
                            // caught and reported with the same message.
                            StrDictionary.Add(Sort_By, element);
                        } catch {
                            utils.Log("Error while sorting " + ElementName + " !");
                            utils.Log("An element with Key =" + Sort_By + " + already exists.");
                            utils.Log("value skipped!!");
                        }
                    }
                    if (order == "ascending") 
                        foreach (KeyValuePair<string, string> element in StrDictionary) sorted = sorted + element.Value + "|";
                    else if (order == "descending") 
                    foreach (KeyValuePair<string, string> element in StrDictionary) sorted = element.Value + "|" + sorted;
                    else foreach (string element in unsorted) sorted = sorted + element + "|";
                    break;

            }
            return sorted;
        }

        /// <summary>
        /// This function allows you to search a string array for the strings fullfilling a certain rule.
        /// The strings found are returned, each followed by a (|).
        /// </summary>
        /// <param name="from">array to search</param>
        /// <param name="whathow">the string to search for, followed by a space and how to search
        /// title? lax title search
        /// name? lax name search
        /// = equal string search, ignoring case
        /// == strict equal string search
        /// ~ contains string search, ignoring case
        /// ~~ strict contains string search
        /// /= starts with string search, ignoring case
        /// /== strict starts with string search
        /// =/ ends with string search, ignoring case
        /// ==/ strict ends with string search
        /// </param>
        /// <returns> all strings matching the parameters </returns>
        /// 
        public string Select(string[] from, string whathow) {
            
            // This Utils instance provides the TitleMatchLev and NameMatchLev scores for the fuzzy
            // modes.
            Utils utils = new Utils();

            // result collected
            string collected = "";

            // fnd stays null when the operator matches none of the cases below, which leaves the
            // result empty.
            string[] fnd = null;

            // determine if anything
            bool doany = false;
            // The search only runs when from is not null, is not the single value "", and holds at
            // least one value that is neither null nor empty. Otherwise "" is returned at once.
            if (from != null && !(from.Length==1 && from[0]=="")) {
                foreach (string f in from) {
                    if ( f != "" && f!=null) {
                        doany = true;
                        break;
                    }
                }
            }
            if (doany) {
                // Case-insensitive modes use the class's cultinfo by default. They switch to the
                // site's SiteIniCultureInfo when the channel's scrub strings set one, and to
                // Program.CultureInside when the channel has no scrub strings at all.
                CultureInfo ci = cultinfo;
                if (ChannelToUpdate.ScrubStrings != null)
                {
                    if (ChannelToUpdate.ScrubStrings.SiteIniCultureInfo !=null)
                    {
                        ci = ChannelToUpdate.ScrubStrings.SiteIniCultureInfo;
                    } 
                }
                else
                {
                    ci = Program.CultureInside;
                }

                // split how from what
                string how = whathow.Split()[whathow.Split().Length - 1];
                // The operator is the last whitespace-separated token, and the search text is
                // everything before the last space that is followed by it: "\"Star Wars\" ~" gives
                // "~" and "\"Star Wars\"". whathow needs a space before the operator; without one,
                // LastIndexOf returns -1 and Substring throws ArgumentOutOfRangeException.
                string what = whathow.Substring(0, whathow.LastIndexOf(" " + how));

                // strip optional quotes
                if (what.StartsWith("\"")) what = what.Substring(1);
                // One leading and one trailing double quote are removed independently, so quotes
                // can keep outer spaces in the search text: "\" The \" ~" searches for " The ". An
                // empty search text after stripping returns "".
                if (what.EndsWith("\"")) what = what.Substring(0, what.Length - 1);

                // string to compare with
                if (what != "") {
                    // filter
                    switch (how) {
                        // title? and name? keep a value only when its score from Utils is strictly
                        // greater than ChannelToUpdate.ScrubStrings.TitleMatch. Both modes use
                        // that same threshold, so both need ScrubStrings to be set.
                        case "title?":
                            fnd = Array.FindAll(from, delegate(String part) { return utils.TitleMatchLev(part, what) > ChannelToUpdate.ScrubStrings.TitleMatch; });
                            break;
                        case "name?":
                            fnd = Array.FindAll(from, delegate(String part) { return utils.NameMatchLev(part, what) > ChannelToUpdate.ScrubStrings.TitleMatch; });
                            break;

                        // The case-insensitive modes lower both sides with the chosen culture
                        // before comparing, so results can vary by culture: under a Turkish
                        // culture "I" lowers to a dotless i and no longer equals "i".
                        case "=":
                            fnd = Array.FindAll(from, delegate(String part) { return part.ToLower(ci) == what.ToLower(ci); });
                            break;
                        // The exact mode compares the strings ordinally, case included, so "News"
                        // does not equal "news".
                        case "==":
                            fnd = Array.FindAll(from, delegate(String part) { return part == what; });
                            break;

                        case "~":
                            fnd = Array.FindAll(from, delegate(String part) { return part.ToLower(ci).Contains(what.ToLower(ci)); });
                            break;
                        case "~~":
                            fnd = Array.FindAll(from, delegate(String part) { return (part.Contains(what)); });
                            break;

                        case "/=":
                            fnd = Array.FindAll(from, delegate(String part) { return part.ToLower(ci).StartsWith(what.ToLower(ci)); });
                            break;
                        // The strict modes lower neither side. Contains compares ordinally, while
                        // StartsWith and EndsWith with a single string argument compare using the
                        // current culture rather than ci.
                        case "/==":
                            fnd = Array.FindAll(from, delegate(String part) { return (part.StartsWith(what)); });
                            break;

                        case "=/":
                            fnd = Array.FindAll(from, delegate(String part) { return part.ToLower(ci).EndsWith(what.ToLower(ci)); });
                            break;
                        case "==/":
                            fnd = Array.FindAll(from, delegate(String part) { return (part.EndsWith(what)); });
                            break;
                    }
                    // search something found
                    if (fnd != null)
                    {
                        // Matches keep their input order, and duplicates are kept, each followed
                        // by a pipe: from {"News", "news", "Sport"} with "news =" the result is
                        // "News|news|".
                        foreach (string s in fnd)
                        {
                            collected = collected + s + "|";
                        }
                    }

                }
            }
            return collected;
        }

        /// <summary>
        /// Joins the list's elements with the delimiter between them and none after the last. An
        /// element that is itself an IList&lt;T&gt;, which can happen when T is object, is
        /// flattened recursively with the same delimiter: {1, new object[] {2, 3}, 4} with ","
        /// gives "1,2,3,4".
        /// </summary>
        public static string ArrayToStringGeneric<T>(IList<T> array, string delimeter)
        {

            string result = "";

            for (int i = 0; i < array.Count; i++)
            {
                // The type test is made on each element, so nesting can go to any depth, and each
                // nested list contributes its own delimiters inside its slot.
                if(array[i] is IList<T>)
                    result += ArrayToStringGeneric(array[i] as IList<T>, delimeter);
                else
                    result += array[i];

                // The delimiter follows every element except the last. An empty list skips the
                // loop and returns "".
                if (i != array.Count - 1)
                    result += delimeter;
            }

            return result;
        }
    }
}
