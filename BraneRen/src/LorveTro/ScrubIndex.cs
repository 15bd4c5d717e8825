/*
 * Pulls programme and index fields out of page text using the scrub strings held in a SiteIni,
 * storing each result in an m_ field and then running the SiteIni operations picked by a context
 * key. Before each extraction ElementName is set to the element being read, and GrebElements
 * prints that name in its debug output. GrebElements runs a regex element over the source, and
 * RegexMatches turns the regex result into captures numbered in order, which are then joined with
 * '|'. SelectBlocks narrows an array of page blocks by an includeblock or excludeblock argument
 * given either as block numbers or as text terms.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;

namespace LorveTro
{
    partial class Scrub
    {
        /// <summary>
        /// Reads the variable element and the six temp fields from the page, then runs the
        /// operations. Unlike the other two entry points it does not set IndexPage or Page. The
        /// variable element is copied to ChannelToUpdate even when it is empty, so an earlier value
        /// is overwritten.
        /// </summary>
        public void ScrubPostData(string index, SiteIni scrubstrings)
        {
            IndexScrub = false;
            // Each ElementName assignment must come before its extraction call so that any debug
            // output for that call is labelled with the right element.
            ElementName = "index_variable_element";
            m_indexvariableelement = GetElements(index, scrubstrings.IndexVariableElement, true);
            ChannelToUpdate.VariableElement = m_indexvariableelement;

            ElementName = "index_temp_1";
            m_indextemp_1 = GetMultiElement(index, scrubstrings.IndexTemp_1);

            ElementName = "index_temp_2";
            m_indextemp_2 = GetMultiElement(index, scrubstrings.IndexTemp_2);

            ElementName = "index_temp_3";
            m_indextemp_3 = GetMultiElement(index, scrubstrings.IndexTemp_3);

            ElementName = "index_temp_4";
            m_indextemp_4 = GetMultiElement(index, scrubstrings.IndexTemp_4);

            ElementName = "index_temp_5";
            m_indextemp_5 = GetMultiElement(index, scrubstrings.IndexTemp_5);

            ElementName = "index_temp_6";
            m_indextemp_6 = GetMultiElement(index, scrubstrings.IndexTemp_6);

            if (scrubstrings.Operations.Count > 0)
            {
                // MinSWversion picks the operation set. A value of 111.532 or lower runs the
                // "urlindex" operations in the "index" scope, and anything higher runs the
                // "postback" operations in the "postback" scope.
                if (ChannelToUpdate.ScrubStrings.MinSWversion <= 111.532)
                {
                    Dictionary<int, string> dictionary = SelectedOperations("urlindex", scrubstrings.Operations);
                    ScrubOperations(dictionary, "index", false, false);
                }
                else
                {
                    Dictionary<int, string> dictionary = SelectedOperations("postback", scrubstrings.Operations);
                    ScrubOperations(dictionary, "postback", false, false);
                }
            }
        }

        /// <summary>
        /// Makes the given text the current IndexPage and Page, then reads the date, the channel
        /// logo URL and the variable element, and runs the "datelogo" operations in the "index"
        /// scope.
        /// </summary>
        public void ScrubDateAndLogo(string index, SiteIni scrubstrings)
        {
            IndexPage = index;
            Page = IndexPage;
            IndexScrub = false;
            ElementName = "index_date";
            m_date = GetElements(index, scrubstrings.IndexDate, true);

            ElementName = "index_urlchannellogo";
            m_urlchannellogo = GetElements(index, scrubstrings.UrlChannelLogo, true);

            ElementName = "index_variable_element";
            m_indexvariableelement = GetElements(index, scrubstrings.IndexVariableElement, true);
            // Only a non-empty result replaces ChannelToUpdate.VariableElement, so a page without
            // this element keeps the value found earlier.
            if (m_indexvariableelement != "")
            {
                ChannelToUpdate.VariableElement = m_indexvariableelement;
            }

            if (scrubstrings.Operations.Count > 0)
            {
                Dictionary<int, string> dictionary = SelectedOperations("datelogo", scrubstrings.Operations);
                ScrubOperations(dictionary, "index", false, false);
            }
        }

        /// <summary>
        /// Reads every per-show field from one show's text, with IndexScrub set to true unlike the
        /// other two entry points. It then runs the "indexshowdetails" operations and passes next
        /// through as the last ScrubOperations argument.
        /// </summary>
        public void ScrubIndexShowDetails(string indexshow, SiteIni scrubstrings, bool next)
        {
            IndexPage = indexshow;
            Page = IndexPage;
            IndexScrub = true;
            ElementName = "index_urlshow";

            m_urlshow = GetElements(indexshow, scrubstrings.ShowUrl, true);

            ElementName = "index_urlsubdetail";

            m_indexurlsubdetail = GetElements(indexshow, scrubstrings.IndexSubdetailUrl, true);

            ElementName = "index_start";
            m_start = GetElements(indexshow, scrubstrings.IndexStart, true);
            // Several values may come back joined by '|'. Only the first one is kept and trimmed,
            // so "20:00 | 21:00" becomes "20:00". The same rule applies to stop and duration
            // below.
            if (m_start != null)
                m_start = m_start.Split('|')[0].Trim();

            ElementName = "index_stop";
            m_stop = GetElements(indexshow, scrubstrings.IndexStop, true);
            if (m_stop != null)
                m_stop = m_stop.Split('|')[0].Trim();

            ElementName = "index_duration";
            m_duration = GetElements(indexshow, scrubstrings.IndexDuration, true);
            if (m_duration != null)
                m_duration = m_duration.Split('|')[0].Trim();

            ElementName = "index_title";
            m_indextitle = GetElements(indexshow, scrubstrings.IndexTitle, true);

            ElementName = "index_titleoriginal";
            m_indextitleoriginal = GetElements(indexshow, scrubstrings.IndexTitleOriginal, true);

            // The language code comes from the scrub string, not from the page. It defaults to
            // "xx" and takes the two characters that follow "lang=" in the first
            // IndexTitleOriginal entry, so "...lang=nl..." gives "nl". The entry needs at least
            // two characters after "lang=" for the Substring call to succeed.
            if (m_indextitleoriginal != "")
            {
                m_indextitlelanguage = "xx";
                string s = scrubstrings.IndexTitleOriginal[0];
                if (s.Contains("lang="))
                {
                    m_indextitlelanguage = s.Substring(s.IndexOf("lang=") + 5, 2);
                }
            }

            ElementName = "index_subtitle";
            m_indexsubtitle = GetMultiElement(indexshow, scrubstrings.IndexSubTitle);

            ElementName = "index_description";
            m_indexdescription = GetMultiElement(indexshow, scrubstrings.IndexDescription);

            ElementName = "index_director";
            m_indexdirector = GetMultiElement(indexshow, scrubstrings.IndexDirector);

            ElementName = "index_actor";
            m_indexactor = GetMultiElement(indexshow, scrubstrings.IndexActor);
            ElementName = "index_presenter";
            m_indexpresenter = GetMultiElement(indexshow, scrubstrings.IndexPresenter);
            ElementName = "index_producer";
            m_indexproducer = GetMultiElement(indexshow, scrubstrings.IndexProducer);
            ElementName = "index_writer";
            m_indexwriter = GetMultiElement(indexshow, scrubstrings.IndexWriter);
            ElementName = "index_composer";
            m_indexcomposer = GetMultiElement(indexshow, scrubstrings.IndexComposer);
            ElementName = "index_commentator";
            m_indexcommentator = GetMultiElement(indexshow, scrubstrings.IndexCommentator);
            ElementName = "index_category";
            m_indexcategory = GetMultiElement(indexshow, scrubstrings.IndexCategory);
            ElementName = "index_rating";
            m_indexrating = GetMultiElement(indexshow, scrubstrings.IndexRating);
            ElementName = "index_ratingicon";
            m_indexratingicon = GetMultiElement(indexshow, scrubstrings.IndexRatingIcon);
            ElementName = "index_productiondate";
            string pd = GetMultiElement(indexshow, scrubstrings.IndexProductionDate);
            // An empty production date is stored as "" without calling ExtractProductionDate.
            if (pd != "")
            {
                m_indexproductiondate = ExtractProductionDate(pd);
            }
            else
            {
                m_indexproductiondate = "";
            }

            ElementName = "index_starrating";
            m_indexstarrating = GetMultiElement(indexshow, scrubstrings.IndexStarRating);
            ElementName = "index_episodenum";
            m_indexepisodenum = GetMultiElement(indexshow, scrubstrings.IndexEpisodeNum);
            ElementName = "index_showicon";
            m_indexshowicon = GetMultiElement(indexshow, scrubstrings.IndexShowIcon);
            ElementName = "index_videoaspect";
            m_indexvideoaspect = GetMultiElement(indexshow, scrubstrings.IndexVideoAspect);
            ElementName = "index_videoquality";
            m_indexvideoquality = GetMultiElement(indexshow, scrubstrings.IndexVideoQuality);
            ElementName = "index_subtitles";
            m_indexsubtitles = GetMultiElement(indexshow, scrubstrings.IndexSubtitles);
            ElementName = "index_premiere";
            m_indexpremiere = GetMultiElement(indexshow, scrubstrings.IndexPremiere);
            ElementName = "index_previousshown";
            m_indexpreviousshown = GetMultiElement(indexshow, scrubstrings.IndexPreviousShown);

            ElementName = "index_temp_1";
            m_indextemp_1 = GetMultiElement(indexshow, scrubstrings.IndexTemp_1);

            ElementName = "index_temp_2";
            m_indextemp_2 = GetMultiElement(indexshow, scrubstrings.IndexTemp_2);

            ElementName = "index_temp_3";
            m_indextemp_3 = GetMultiElement(indexshow, scrubstrings.IndexTemp_3);

            ElementName = "index_temp_4";
            m_indextemp_4 = GetMultiElement(indexshow, scrubstrings.IndexTemp_4);

            ElementName = "index_temp_5";
            m_indextemp_5 = GetMultiElement(indexshow, scrubstrings.IndexTemp_5);

            ElementName = "index_temp_6";
            m_indextemp_6 = GetMultiElement(indexshow, scrubstrings.IndexTemp_6);

            if (scrubstrings.Operations.Count > 0)
            {
                Dictionary<int, string> dictionary = SelectedOperations("indexshowdetails", scrubstrings.Operations);
                ScrubOperations(dictionary, "index", false, next);
            }

        }

        /// <summary>
        /// Returns the blocks selected by the includeblock or excludeblock argument in ta, or the
        /// input array itself when ta has neither. When firstblock is 1, blocks[0] is treated as a
        /// leading block that is always kept at position 0, and block numbers count from 1 after
        /// it.
        /// </summary>
        private string[] SelectBlocks(string[] blocks, string ta, int firstblock)
        {
            string[] xx = null;
            string[] x = blocks;
            Utils utils = new Utils();
            if ((ta.Contains("includeblock")) || (ta.Contains("excludeblock")))
            {
                // Escaped \), \|, \{, \" and \' are swapped for placeholders so they survive the
                // splits on ")" and "|" and the quote stripping below. The placeholders are turned
                // back into the plain characters before the text terms are matched.
                ta = ta.Replace(@"\)", "!?curver!?");
                ta = ta.Replace(@"\|", "!??!");
                ta = ta.Replace(@"\{", "!?curll!?");
                ta = ta.Replace("\\\"", "!?double!?");
                ta = ta.Replace(@"\'", "!?single!?");
                if (ta.StartsWith("\""))
                    ta = ta.Substring(1);
                if (ta.EndsWith("\""))
                    ta = ta.Substring(0, ta.Length - 1);

                bool includeblock = ta.Contains("includeblock");
                bool excludeblock = ta.Contains("excludeblock");


                string[] splitter = { "includeblock=", "excludeblock=", ")" };
                // For example, "(includeblock=2,4)" splits into "(" and "2,4", giving ts = "2,4".
                // If the split does not give exactly two pieces, ts stays empty.
                string[] ab = ta.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                string ts = "";
                if (ab.Length == 2)
                {
                    ts = ab[1];
                }

                splitter = new string[] { "separator", "max", "include", "exclude", "debug", "lang", "force", "sort", "timespan" };
                // Cuts the argument at the first following keyword such as max or separator, so
                // "2,4 max=3" keeps only "2,4".
                if (ts != "")
                    ts = ts.Split(splitter, StringSplitOptions.RemoveEmptyEntries)[0].Trim();

                bool isString = false;
                // The argument is treated as block numbers when all of its characters, apart from
                // commas and slashes, are numeric. Anything else is treated as text terms. An
                // empty argument counts as numeric and selects no numbers.
                string tsEditied = ts.Replace(",", "").Replace("/", "");
                char[] charArray = tsEditied.ToCharArray();
                foreach (char c in charArray)
                {
                    if (!Char.IsNumber(c))
                    {
                        isString = true;
                        break;
                    }
                }

                if (!isString)
                {
                    int recurrence = 0;
                    // "a,b/r" repeats the listed numbers every r blocks, and the array is sized to
                    // the block count because the number of results is not known in advance.
                    if (ts.Contains("/"))
                    {
                        splitter = new string[] { "/" };
                        recurrence = int.Parse(ts.Split(splitter, StringSplitOptions.RemoveEmptyEntries)[1]);
                        ts = ts.Substring(0, ts.IndexOf("/"));
                    }
                    splitter = new string[] { "," };
                    string[] abbrac = ts.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                    int[] arraytstring = new int[abbrac.Length];
                    if (recurrence != 0)
                        arraytstring = new int[x.Length];
                    int k = 0;
                    int g = 0;
                    int aantal = 0;
                    int u = 0;
                    if (abbrac.Length > 0)
                    do
                    {
                        u = int.Parse(abbrac[g]) + k * recurrence;
                        if (u < x.Length)
                        {
                            g++;
                            if (g == abbrac.Length)
                            {
                                if (recurrence != 0)
                                {
                                    g = 0;
                                    k++;
                                }
                                else
                                {
                                    g++;
                                }
                            }
                            aantal++;
                            arraytstring[aantal - 1] = u;
                        }
                    } while ((u < x.Length) && (g <= abbrac.Length));

                    int[] temp = new int[aantal];
                    for (int i = 0; i < temp.Length; i++)
                        temp[i] = arraytstring[i];
                    // Exclusion is turned into inclusion of the complementary numbers, starting
                    // at 1 and skipping every excluded value as u walks upward.
                    if (excludeblock)
                    {
                        // For example, 6 blocks with firstblock 1 and excludeblock "2,4": 6 - 1 -
                        // 2 = 3 slots, filled with 1, 3 and 5.
                        arraytstring = new int[x.Length - firstblock - aantal];
                        u = 1;
                        for (int i = 0; i < arraytstring.Length; i++)
                        {
                            while (Array.IndexOf(temp, u) >= 0)
                                u++;
                            arraytstring[i] = u;
                            u++;
                        }
                        temp = arraytstring;
                        includeblock = true;
                    }

                    if (includeblock)
                    {
                        // Block number b maps to blocks[b - 1 + firstblock]. With firstblock 1,
                        // numbers 1, 3 and 5 pick blocks[1], blocks[3] and blocks[5], and
                        // blocks[0] goes first.
                        xx = new string[temp.Length + firstblock];
                        for (int n = 0; n < temp.Length; n++)
                            xx[n + firstblock] = x[temp[n] - 1 + firstblock];
                        if (firstblock == 1)
                            xx[0] = x[0];
                    }
                }
                else
                {
                    if (ts.StartsWith("\""))
                        ts = ts.Substring(1);
                    if (ts.EndsWith("\""))
                        ts = ts.Substring(0, ts.Length - 1);

                    string[] andwords = null;
                    string[] withoutquotes = null;
                    string string2 = null;

                    // Quoted terms separated by "", " " or "?" are alternatives, any one of which
                    // selects a block. A segment containing & or ^ is split on "&" or "^" into
                    // words that must all be present.
                    string[] splitter2 = { "\"\"", "\" \"", "\"?\"" };
                    string[] splitter3 = { "\"&\"", "\" & \"", "\"^\"" };
                    string[] abc = ts.Split(splitter2, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string s in abc)
                    {
                        if ((s.Contains("&")) || (s.Contains("^")))
                        {
                            andwords = s.Split(splitter3, StringSplitOptions.RemoveEmptyEntries);
                        }
                        else if (string2 == null)
                            string2 = s;
                        else
                            string2 = string2 + "|" + s;
                    }

                    splitter = new string[] { "|" };
                    if (string2 != null)
                        withoutquotes = string2.Split(splitter, StringSplitOptions.RemoveEmptyEntries);


                    if (withoutquotes != null)
                    {
                        for (int i = 0; i < withoutquotes.Length; i++)
                        {
                            withoutquotes[i] = withoutquotes[i].Replace("!?double!?", "\"").Replace("!?single!?", "'").Replace("!?curver!?", ")").Replace("!?curll!?", "{").Replace("!??!", "|");
                        }
                    }
                    if (andwords != null)
                    {
                        for (int i = 0; i < andwords.Length; i++)
                        {
                            andwords[i] = andwords[i].Replace("!?double!?", "\"").Replace("!?single!?", "'").Replace("!?curver!?", ")").Replace("!?curll!?", "{").Replace("!??!", "|");
                        }
                    }
                    // Both result strings start with the leading block when firstblock is 1, so it
                    // survives either include or exclude.
                    string resin = "";
                    string resex = "";
                    if (firstblock == 1)
                    {
                        resin = x[0];
                        resex = x[0];
                    }
                    for (int i = firstblock; i < x.Length; i++)
                    {
                        bool isFound = false;
                        bool isMatched = false;
                        if (withoutquotes != null)
                        {
                            foreach (string t in withoutquotes)
                            {
                                // A block is kept when utils.Match, in its "contains" mode,
                                // succeeds for any alternative term. Only if none does are the
                                // and-words tried.
                                if (utils.Match(x[i], t, "contains"))
                                {
                                    resin = resin + "|" + x[i];
                                    isMatched = true;
                                    isFound = true;
                                    if (isMatched)
                                        break;
                                }
                            }
                        }

                        if (!isMatched)
                        {
                            if (andwords != null)
                            {
                                bool flag = true;
                                foreach (string t in andwords)
                                {
                                    if (!utils.Match(x[i], t, "contains"))
                                    {
                                        flag = false;
                                        break;
                                    }
                                }
                                if (flag)
                                {
                                    isFound = true;
                                    resin = resin + "|" + x[i];
                                }
                            }

                        }
                        // A block that matches neither the alternatives nor the full set of
                        // and-words goes into the exclude list.
                        if (!isFound)
                            resex = resex + "|" + x[i];
                    }
                    splitter = new string[] { "|" };
                    // The kept blocks were joined with '|' and are split back apart here, so a '|'
                    // inside a block also splits it.
                    if (includeblock) xx = resin.Split(splitter, StringSplitOptions.None);
                    if (excludeblock) xx = resex.Split(splitter, StringSplitOptions.None);
                }
            }
            else
                xx = x;
            return xx;
        }

        /// <summary>
        /// Flattens every capture into a dictionary keyed 0, 1, 2 and so on, in the order match,
        /// then group, then capture. For example, "(a)(b)" on "abab" gives 0:a, 1:b, 2:a, 3:b. A
        /// repeated group contributes each of its captures, not only the last one.
        /// </summary>
        private Dictionary<int, Capture> RegexMatches(MatchCollection matches, string regex, bool debug)
        {
            Dictionary<int, Capture> returnvalue = new Dictionary<int, Capture>();
            int counter = 0;
            Utils utils = new Utils(config, debug);
            bool hasPrinted = false;

            for (int mc = 0; mc < matches.Count; mc++)
            {
                Match match = matches[mc];
                GroupCollection groups = match.Groups;
                int index = 1;
                // When the regex has no parentheses, the whole match (group 0) is used instead.
                // Otherwise group 0 is skipped and only the defined groups are returned.
                if (groups.Count == 1)
                {
                    index = 0;
                    // hasPrinted keeps the heading to a single log line per call, even though this
                    // check runs once for each match.
                    if (debug && !hasPrinted)
                    {
                        utils.Log("!! No match group definition () in :" + regex);
                        utils.Log("Found " + matches.Count + " top level un-grouped match(es):");
                        hasPrinted = true;
                    }
                }
                else if (debug && !hasPrinted)
                {
                    utils.Log("Found " + matches.Count + " match(es):");
                    hasPrinted = true;
                }

                for (int i = index; i < groups.Count; i++)
                {
                    CaptureCollection captures = groups[i].Captures;
                    for (int j = 0; j < captures.Count; j++)
                    {
                        Capture capture1 = captures[j];
                        if (debug)
                            utils.Log(capture1.Value);
                        returnvalue.Add(counter, capture1);
                        counter++;
                    }
                }
            }
            return returnvalue;
        }

        /// <summary>
        /// Applies one regex element to source and returns the values it captures, joined with '|'.
        /// filters must have at least five entries. Entry 0 holds the type and arguments, entry 2
        /// holds the regex, and entries 1, 3 and 4 must be empty.
        /// </summary>
        public string GrebElements(string source, string[] filters, bool fromscrub)
        {
            string outcome = "";
            Utils utils = new Utils(config, debug);
            // A malformed scrub string is logged as "{entry|entry|...}" and gives an empty result,
            // and no regex is run.
            if ((filters[1] != "") || (filters[2] == "") || (filters[3] != "") || (filters[4] != ""))
            {
                utils.Log("\nIncorrect Regex Scrubstring ending with :");
                string f = "{";

                foreach (string filter in filters)
                {
                    f = f + filter + "|";
                }
                utils.Log("...." + f.Substring(0, f.LastIndexOf("|")) + "}");
                return outcome;
            }

            string replaces = "";
            if (filters.Length > 0)
            {
                // The 'index_variable_element' token is replaced with the value stored on
                // ChannelToUpdate, so that value has to be set before this element is scrubbed.
                // This is why the entry points above read the variable element first.
                replaces = filters[0].Replace("'index_variable_element'", ChannelToUpdate.VariableElement);
            }
            if (replaces.Contains("debug") || (debug && !Silent))
            {
                if (fromscrub == true)
                {
                    // When called from a scrub, this turns on the shared debug flag, and nothing
                    // in this method turns it off again.
                    debug = true;
                    utils.Log("\nDebugging information SiteIni");
                    utils.Log("Element:  " + ElementName.ToUpper());
                }
                else utils.Log("Start Scrub inside string composer");
                utils.Log("html source written to : " + HtmlSource);
                if (HtmlSource != null)
                {
                    // The file is deleted before the StreamWriter opens it in append mode, so it
                    // ends up holding only the current source text, written with encoder[0].
                    File.Delete(HtmlSource);
                    using (StreamWriter writer = new StreamWriter(HtmlSource, true, encoder[0]))
                    {
                        writer.Write(source);
                        writer.Flush();
                        writer.Close();
                    }
                }

                utils.Log("scrub strings:");
                utils.Log("     type & arguments : " + replaces);
                utils.Log("     regex_expression : " + filters[2]);
            }
            // "!??!" stands for a literal '|' in the stored regex and is restored here, along with
            // the variable-element substitution.
            string expand = filters[2].Replace("!??!", "|").Replace("'index_variable_element'", ChannelToUpdate.VariableElement);
            if (replaces.Contains("debug") || (debug && !Silent && expand != filters[2])) utils.Log("     expanded to      : " + expand);
            // Singleline lets '.' match newlines, so one pattern can span several lines of HTML.
            Regex findM = new Regex(expand, RegexOptions.Singleline);

            MatchCollection matchresults = findM.Matches(source);
            Dictionary<int, Capture> array = RegexMatches(matchresults, expand, debug);

            int n = 0;
            for (n = 0; n < array.Count; n++)
            {
                // Empty captures still add a separator. For example, captures "", "x" and "" build
                // "|x|", which the final Trim turns into "x".
                if (n == 0) outcome = array[n].Value;
                else outcome = outcome + "|" + array[n].Value;

            }

            if (replaces.Contains("debug") || (debug && !Silent))
            {
                // The debug listing drops empty values, so it can show fewer entries than there
                // were captures.
                string[] arrresult = outcome.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                utils.Log("Element Value(s) :");
                foreach (string s in arrresult)
                {
                    utils.Log("----------begin--element----------");
                    utils.Log(s);
                    utils.Log("----------end----element----------");
                }
            }


            // Only leading and trailing '|' are trimmed. Empty values in the middle still leave
            // "||" in the result.
            return outcome.Trim('|');

        }




    }
}
