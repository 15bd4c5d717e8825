/*
 * Extracts programme details from one show block of an index page, normalises its episode number,
 * picks sub-blocks out of a block list, and runs the regex scrubs behind all of these.
 * ScrubIndexShowDetails stores the block as the current page and fills each field of m_index
 * through reflection, calling GetElements or GetMultiElement per field. It then reads the show
 * URL, subdetail URL, start, stop and duration, and sets the title language and production date.
 * Finally it runs the operations selected for "indexshowdetails" and rewrites the episode through
 * ApplyPattern2Episode. SelectBlocks filters a block array by block number or by text, and
 * GrebElements applies one regex scrub string, using RegexMatches to flatten the captures.
 * ElementName, debug and the static Log.Enable flag are shared state set here and read by later
 * calls.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using FENRIREL.Common;
using FENRIREL.Common.Extentions;
using FENRIREL.common.xmltv;

namespace BraneRen
{
    internal partial class Scrub
    {
        /// <summary>
        /// The next flag is used only by being passed on to ScrubOperations. IndexScrub is set
        /// before any element is read.
        /// </summary>
        public void ScrubIndexShowDetails(string indexshow, SiteIni scrubstrings, bool next)
        {
            IndexPage = indexshow;
            Page = IndexPage;
            IndexScrub = true;
            //----------- scrape index element information
            foreach (PropertyInfo p in scrubstrings.index.GetType().GetProperties())
            {
                // A property marked with the SingleElement attribute is scrubbed from its first
                // scrub string, x[0], as one value; any other property passes the whole dictionary
                // to GetMultiElement. An empty dictionary passes null in both cases.
                bool single = false;
                // ElementName is set before every scrub because GrebElements prints it in its
                // debug header when called from a scrub.
                ElementName = "index_" + p.Name;
                object val;

                // Check if property is single element
                foreach (object o in p.GetPublicCustomAttributes(false))
                    if (o is SingleElement) { single = true; break; }

                if (single)
                {
                    var x = (Dictionary<int, string[]>)p.GetValue(scrubstrings.index, null);
                    if (x.Count < 1)
                        val = GetElements(indexshow, null, true);
                    else
                        val = GetElements(indexshow, x[0], true);
                }
                else
                {
                    var x = (Dictionary<int, string[]>)p.GetValue(scrubstrings.index, null);
                    if (x.Count < 1)
                        val = GetMultiElement(indexshow, null);
                    else
                        val = GetMultiElement(indexshow, x);
                }
                // Every property of the index scrub-string type needs a property of the same name
                // on RW_Elements. Otherwise GetProperty returns null and SetValue throws a
                // NullReferenceException.
                typeof(RW_Elements).GetProperty(p.Name).SetValue(m_index, val, null);
            }

            //grabbing urlshow
            ElementName = "index_urlshow";
            m_urlshow = GetElements(indexshow, scrubstrings.ShowUrl, true);
            ElementName = "index_urlsubdetail";
            m_indexurlsubdetail = GetElements(indexshow, scrubstrings.IndexSubdetailUrl, true);
            ElementName = "index_start";
            m_start = GetElements(indexshow, scrubstrings.IndexStart, true);

            // Only the text before the first '|' is kept and trimmed, so a value such as
            // "20:00|21:00 " becomes "20:00". The same is done for stop and duration.
            if (m_start != null)
                m_start = m_start.Split(new[] { '|' })[0].Trim();
            ElementName = "index_stop";
            m_stop = GetElements(indexshow, scrubstrings.IndexStop, true);
            if (m_stop != null)
                m_stop = m_stop.Split(new[] { '|' })[0].Trim();
            ElementName = "index_duration";
            m_duration = GetElements(indexshow, scrubstrings.IndexDuration, true);
            if (m_duration != null)
                m_duration = m_duration.Split(new[] { '|' })[0].Trim();

            // Check if titleoriginal exists then add language tag
            if (m_index.titleoriginal != "")
            {
                // "xx" is the language tag used when the scrub string gives none. The first
                // titleoriginal scrub string must exist, because [0][0] throws if key 0 is
                // missing. If it contains "lang=", the next two characters become the tag, so
                // "...lang=fr..." gives "fr".
                m_index.titlelanguage = "xx";
                string li = scrubstrings.index.titleoriginal[0][0];
                if (li.Contains("lang="))
                {
                    m_index.titlelanguage = li.Substring(li.IndexOf("lang=") + 5, 2);
                }
            }
            
            // Process production year
            m_index.productiondate = ExtractProductionDate(index.productiondate, debug && !Silent);


            // Only operations tagged for "indexshowdetails" are run, and they are run in the
            // "index" context after all index fields are filled, so they can work on those values.
            if (scrubstrings.Operations.Count > 0)
            {
                Dictionary<int, string> selOperations = SelectedOperations("indexshowdetails", scrubstrings.Operations);
                ScrubOperations(selOperations, "index", false, next);
            }


            //Convert TV episode info from onscreen/dd_TV style to XMLTV episode system style
            if (scrubstrings.EpisodePatterns != null && m_index.episode != "")
            {
                // The conversion runs only when episode patterns are configured and an episode was
                // scrubbed. The debug flag passed here is the site setting DebugEpisodePattern,
                // not the instance debug field.
                m_index.episode = ApplyPattern2Episode(m_index.episode, scrubstrings.EpisodePatterns, scrubstrings.EpisodeNumSystem, scrubstrings.DebugEpisodePattern);
            }
         }
        
        /// <summary>
        /// Tries every pattern against the episode text and keeps the best-scoring parse, written
        /// in the configured numbering system. If no pattern qualifies, the input is returned
        /// unchanged.
        /// </summary>
        private string ApplyPattern2Episode(string episode, string[] patterns, string siteiniepisodenumsystem, bool debug)
        {
            string returnstring = episode;
            episodenum ep;
            // bestendratio is never changed, so a parse qualifies only when 6 × SubPartsRatio is
            // at least 1.
            float bestendratio = 1.0f;
            //priority for: episode+serie(s), then episode only, then serie(s) only, then part(s) only
            float bestepnum = 0f;
            string beststringpattern = "";
            
            // Spaces are removed and the text is lowercased, so "S01 E05" is matched as "s01e05".
            // Each pattern gets the same treatment below.
            string s = episode.Replace(" ", "").ToLowerInvariant();

            // systemwarned starts false, so this test depends only on the system being null. A
            // missing system falls back to "onscreen" and is logged once per call.
            bool systemwarned = false;
            if (siteiniepisodenumsystem == null && !systemwarned)
            {
                siteiniepisodenumsystem = "onscreen";
                Log.LogLine(Log.Lvl.Warning, "No episodesystem defined, default 'onscreen' used!!", Log.OutputType.LogFile);
                systemwarned = true;
            }

            if (debug)
            {
                Log.LogLine(Log.Lvl.Debug, "Apply matching patterns to episode-num :", Log.OutputType.LogFile);
                Log.LogLine(Log.Lvl.Debug, "input            : " + episode, Log.OutputType.LogFile);
                if (!systemwarned) Log.LogLine(Log.Lvl.Debug, "system           : " + siteiniepisodenumsystem, Log.OutputType.LogFile);
                else Log.LogLine(Log.Lvl.Debug, "system (default) : " + siteiniepisodenumsystem, Log.OutputType.LogFile);
            }

            foreach (string pattern in patterns)
            {
                // After the whole pattern is lowercased, the quoted tokens S, St, E, Et, P and Pt
                // with 0 or 1 get their upper-case spelling back, so only the literal text of the
                // pattern is case-folded.
                string sp = pattern.Replace(" ", "").ToLowerInvariant();
                sp = sp.Replace("'s1'", "'S1'").Replace("'s0'", "'S0'")
                       .Replace("'st1'", "'St1'").Replace("'st0'", "'St0'")
                       .Replace("'e1'", "'E1'").Replace("'e0'", "'E0'")
                       .Replace("'et1'", "'Et1'").Replace("'et0'", "'Et0'")
                       .Replace("'p1'", "'P1'").Replace("'p0'", "'P0'")
                       .Replace("'pt1'", "'Pt1'").Replace("'pt0'", "'Pt0'");

                if (debug)
                    Log.LogLine(Log.Lvl.Debug, "pattern          : " + pattern, Log.OutputType.LogFile);

                // The input is always parsed as "onscreen". The configured system is used only to
                // format the output through ToString.
                if (episodenum.TryParse("onscreen", s, sp, out ep))
                {
                    float ratio = 6f * ep.SubPartsRatio;
                    float validparts = 0;
                    // The weights are episode 5, series 3 and part 1, so the possible scores are
                    // 9, 8, 6, 5, 4, 3 and 1. For example, episode plus series scores 8 and beats
                    // episode plus part at 6. A pattern replaces the best only with a strictly
                    // higher score, so on a tie the earlier pattern wins.
                    if (ep.Episode >= 0) validparts += 5;
                    if (ep.Series >= 0) validparts += 3;
                    if (ep.Part >= 0) validparts += 1;
                    if (ratio >= bestendratio && validparts > bestepnum)
                    {
                        bestepnum = validparts;//higher is better!!
                        returnstring = ep.ToString(siteiniepisodenumsystem);
                        beststringpattern = pattern;
                    }
                    if (debug)
                        Log.LogLine(Log.Lvl.Debug, "result           : " + ep.ToString(siteiniepisodenumsystem), Log.OutputType.LogFile);
                }
                else
                {
                    // A pattern that fails to parse is logged and skipped. While nothing has
                    // matched yet, the result stays equal to the input.
                    Log.LogLine(Log.Lvl.Warning, "Unknown episode-num pattern matching error", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Warning, "Episode remains unchanged " + episode, true, Log.OutputType.All);
                    if (bestepnum == 0) returnstring = episode;
                }

            }
            // With the weights above, the only score between 0 and 3 is 1, meaning only a part
            // number was found. That result is kept but reported as a poor match.
            if (bestepnum < 3 && bestepnum > 0)
            {
                Log.LogLine(Log.Lvl.Warning, "Poor episode-num matching", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Warning, "Matched episode-num: " + returnstring, true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Warning, "Best pattern       : " + beststringpattern, true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Warning, "Input episode-num  : " + episode, true, Log.OutputType.All);
                if (debug)
                {
                    Log.LogLine(Log.Lvl.Debug, "", Log.OutputType.LogFile);
                    Log.LogLine(Log.Lvl.Debug, "best result      : " + returnstring, Log.OutputType.LogFile);
                    Log.LogLine(Log.Lvl.Debug, "for pattern      : " + beststringpattern + "\n", Log.OutputType.LogFile);
                }
            }
            else if (bestepnum == 0)
            {
                Log.LogLine(Log.Lvl.Warning, "No episode-num matching", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Warning, "episode-num unchanged: " + returnstring, true, Log.OutputType.All);
                if (debug)
                {
                    Log.LogLine(Log.Lvl.Debug, "", Log.OutputType.LogFile);
                    Log.LogLine(Log.Lvl.Debug, "No episode-num matching", Log.OutputType.LogFile);
                }
            }
            return (returnstring);
        }
        
        /// <summary>
        /// Returns the blocks chosen by an includeblock or excludeblock argument in ta. When
        /// firstblock is 1, blocks[0] holds the content outside the blocks and is carried through
        /// to slot 0. Without either keyword, the input array itself is returned.
        /// </summary>
        private string[] SelectBlocks(string[] blocks, string ta, int firstblock)
        {
            string[] os = null;
            string[] blo = blocks;


            if (ta.Contains("includeblock") || (ta.Contains("excludeblock")))
            {
                // The escaped characters \), \|, \{, \" and \' are swapped for placeholder tokens
                // so the splits on ")", quotes and "|" below cannot cut through them. The
                // text-filter branch puts the characters back after splitting.
                ta = ta.Replace("\\)", "!?curver!?");
                ta = ta.Replace("\\|", "!??!");
                ta = ta.Replace("\\{", "!?curll!?");
                ta = ta.Replace("\\\"", "!?double!?");
                ta = ta.Replace("\\'", "!?single!?");
                if (ta.StartsWith("\"")) ta = ta.Substring(1);
                if (ta.EndsWith("\"")) ta = ta.Substring(0, ta.Length-1);

                // Check include or exclude
                bool include = ta.Contains("includeblock");
                bool exclude = ta.Contains("excludeblock");

                // Split string on =
                string[] arg = new string[] { "includeblock=", "excludeblock=", ")" };
                // The second piece is taken as the selection spec only when the split leaves
                // exactly two pieces. Otherwise eval stays empty.
                string[] fil = ta.Split(arg, StringSplitOptions.RemoveEmptyEntries);
                string eval = "";
                if (fil.Length == 2) eval = fil[1];
                //evaluate part of veriable before filter functions (lang, ..)
                arg = new string[] { "separator", "max", "include", "exclude", "debug", "lang", "force", "sort" , "timespan" };
                
                // The spec is cut at the first of the other filter keywords, so "2,4 max..."
                // leaves "2,4".
                if (eval != "")eval = eval.Split(arg, StringSplitOptions.RemoveEmptyEntries)[0].Trim();

                // A spec made only of digits, commas and '/' is a selection by block number;
                // anything else is a text filter. An empty spec counts as numeric and selects no
                // numbers.
                bool containschars = false;
                foreach (char c in eval.Replace(",", "").Replace("/","").ToCharArray())
                {
                    if (char.IsNumber(c) == false)
                    {
                        containschars = true;
                        break;
                    }
                }
                if (containschars == false)
                {
                    //if repeater
                    int rep = 0;
                    // "a,b/n" repeats the list every n blocks. With 12 blocks, "1,2/5" yields 1,
                    // 2, 6, 7 and 11, then stops at 12 because it is not below blo.Length.
                    if (eval.Contains("/"))
                    {
                        arg = new string[] { "/" };
                        rep = int.Parse(eval.Split(arg, StringSplitOptions.RemoveEmptyEntries)[1]);
                        eval = eval.Substring(0, eval.IndexOf("/"));
                    }


                    arg = new string[] { "," };
                    string[] r = eval.Split(arg, StringSplitOptions.RemoveEmptyEntries);
                    

                    int[] next = new int[r.Length];
                    // With a repeater, the number of indices is unknown in advance, so blo.Length
                    // is used as the capacity.
                    if (rep != 0) next = new int[blo.Length];


                    int repcount = 0;
                    int count = 0;
                    int itemcount = 0;
                    int idx = 0;
                    if (r.Length > 0)
                    do
                    {
                        // Block numbers are counted from 1. Without a repeater, count moves past
                        // r.Length after the last number so the loop ends. The loop also ends at
                        // the first number not below blo.Length, so numbers after it in the list
                        // are never taken.
                        idx = int.Parse(r[count]) + (repcount * rep);
                        if (idx < (blo.Length))
                        {
                            count++;
                            if (count == r.Length)
                            {
                                if (rep != 0)
                                {
                                    count = 0;
                                    repcount++;
                                }
                                else
                                    count++;
                            }
                            itemcount++;
                            next[itemcount - 1] = idx;
                        }
                    } while ((idx < (blo.Length)) && (count <= r.Length));


                    //copy new[] to tempnext[] with no empty lines
                    int[] tempnext = new int[itemcount];

                    // Only the itemcount filled slots are copied, dropping the unused tail of
                    // next.
                    for (int i = 0; i < tempnext.Length; i++)
                        tempnext[i] = next[i];


                    if (exclude)
                    {
                        // The exclude result is the complement of the selected numbers, counted
                        // from 1, so it holds blo.Length minus firstblock minus itemcount entries.
                        next = new int[blo.Length - firstblock - itemcount];
                        // The complement is built by walking the numbers upward from 1 and
                        // skipping the selected ones. With 5 blocks, firstblock 1 and "2"
                        // selected, the size is 5-1-1 = 3 and the result is 1, 3, 4.
                        idx = 1;
                        for (int c = 0; c < next.Length; c++)
                        {
                            while (Array.IndexOf(tempnext, idx) >= 0)
                                idx++;
                            next[c] = idx;
                            idx++;
                        }
                        //copy new[] (as exclude blocks) to tempnext[] with no empty lines
                        tempnext = next;
                        
                        // Setting include lets the rebuild below handle exclude as well.
                        include = true;//set include true to get rebuilt array !!!!
                    }


                    //recreate selected blocks only
                    if (include)//only the case for include[] or exclude[]
                    {
                        // Block number n maps to blo[n-1+firstblock], so with firstblock 1, number
                        // 1 is blo[1]. Slot 0 is then filled with the outside content.
                        os = new string[tempnext.Length + firstblock];
                        for (int c = 0; c < tempnext.Length; c++)
                        {
                            os[c + firstblock] = blo[tempnext[c] - 1 + firstblock];
                        }
                        if (firstblock == 1) os[0] = blo[0];//copy first/non block content array back
                    }
                }
                //use text filters
                else
                {
                    // Terms separated by "", " " or "?" are OR terms. A term containing & or ^ is
                    // split on "&", " & " or "^" into terms that must all be present. Each such
                    // term overwrites ra_inc, so the last one found is the group in use.
                    if (eval.StartsWith("\""))eval = eval.Substring(1);
                    if (eval.EndsWith("\"")) eval = eval.Substring(0, eval.Length - 1);

                    string[] ra_inc = null;
                    string[] ra_exc = null;
                    string or_inc = null;
                    arg = new string[] { "\"\"", "\" \"", "\"?\"" };
                    string[] argand = new string[] { "\"&\"", "\" & \"", "\"^\"" };

                    foreach (string sf in eval.Split(arg, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (sf.Contains("&") || sf.Contains("^"))
                        {
                            ra_inc = sf.Split(argand, StringSplitOptions.RemoveEmptyEntries);
                        }
                        else
                        {
                            if (or_inc == null) or_inc = sf;
                            else or_inc = or_inc + "|" + sf;
                        }
                    }
                    arg = new string[] { "|" };
                    // The OR terms are joined with '|' and split again. Escaped pipes are still
                    // placeholders at this point, so they do not break a term.
                    if (or_inc != null) ra_exc = or_inc.Split(arg, StringSplitOptions.RemoveEmptyEntries);


                    if (ra_exc != null)
                    {
                        for (int f = 0; f < ra_exc.Length; f++)
                        {
                            // The placeholders are turned back into their literal characters only
                            // after splitting, so the terms can contain ), |, {, quotes and
                            // apostrophes.
                            ra_exc[f] = ra_exc[f].Replace("!?double!?", "\"").Replace("!?single!?", "'").Replace("!?curver!?", ")").Replace("!?curll!?", "{").Replace("!??!", "|");
                        }
                    }
                    if (ra_inc != null)
                    {
                        for (int f = 0; f < ra_inc.Length; f++)
                        {
                            ra_inc[f] = ra_inc[f].Replace("!?double!?", "\"").Replace("!?single!?", "'").Replace("!?curver!?", ")").Replace("!?curll!?", "{").Replace("!??!", "|");
                        }
                    }

                    string osi = "";
                    string ose = "";
                    //first block holds the content outside the blocks
                    if (firstblock == 1)
                    {
                        osi = blo[0];
                        ose = blo[0];
                    }

                    // A block is selected when it contains any OR term, or failing that, all of
                    // the AND terms. Blocks that are not selected go to ose, the list used for
                    // excludeblock.
                    for (int c = firstblock; c < blo.Length; c++)
                    {
                        bool found_or_main = false;
                        bool found_or = false;
                        if (ra_exc != null)
                        {
                            foreach (string element in ra_exc)
                            {
                                if (Utils.Match(blo[c], element, "contains"))
                                {
                                    osi = osi + "|" + blo[c];
                                    found_or = true;
                                    found_or_main = true;
                                    if (found_or) break;
                                }
                            }
                        }

                        if (!found_or && ra_inc != null)
                        {
                            bool qual_and = true;
                            foreach (string element in ra_inc)
                            {
                                if (!Utils.Match(blo[c], element, "contains"))
                                {
                                    qual_and = false;
                                    break;
                                }
                            }
                            if (qual_and)
                            {
                                found_or_main = true;
                                osi = osi + "|" + blo[c];
                            }
                        }

                        //collect blocks that did not match
                        if (!found_or_main)
                        {
                            ose = ose + "|" + blo[c];
                        }
                    }

                    arg = new string[] { "|" };

                    // Splitting on '|' makes element 0 equal to blo[0] when firstblock is 1, and
                    // an empty string otherwise. A block whose text contains '|' comes back as
                    // several elements. When both keywords are present, exclude decides the
                    // result.
                    if (include) os = osi.Split(arg, StringSplitOptions.None);
                    if (exclude) os = ose.Split(arg, StringSplitOptions.None);
                }

            }
            else
            {
                os = blo;
            }

            return os;
         }

        /// <summary>
        /// Flattens all matches into one dictionary keyed from 0 in match order. A regex without
        /// groups contributes each whole match. Otherwise every capture of groups 1 and up is
        /// added, so "(a)(b)" on "abab" gives a, b, a, b. The method also sets the shared
        /// Log.Enable flag to debug.
        /// </summary>
        private static Dictionary<int, Capture> RegexMatches(MatchCollection matches, string regex, bool debug)
        {
            Dictionary<int, Capture> ItemDictonary = new Dictionary<int, Capture>();
            int cnt = 0;
            Log .Enable = debug;
            var firstmsg = false;
            if (matches.Count != 0)
            {
                foreach (Match match in matches)
                {
                    //if top level match only or without round bracket()
                    GroupCollection groups = match.Groups;
                    int g = 1;
                    if (groups.Count == 1)
                    {
                        g = 0;
                        if (debug && !firstmsg)
                        {
                            Log.LogLine(Log.Lvl.Debug, "!! No match group definition () in :" + regex, true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "Found " + matches.Count  + " top level un-grouped match(es):", true, Log.OutputType.All);
                            firstmsg = true;
                        }
                    }
                    else
                    {
                        if (debug && !firstmsg)
                        {
                            Log.LogLine(Log.Lvl.Debug, "Found " + matches.Count  + " match(es):", true, Log.OutputType.All);
                            firstmsg = true;
                        }
                    }

                    for (int i = g; i < groups.Count; i++)
                    {
                        foreach (Capture capt in groups[i].Captures)
                        {
                            if (debug)
                            {
                                Log.LogLine(Log.Lvl.Debug, capt.Value, true, Log.OutputType.All);
                            }
                            ItemDictonary.Add(cnt, capt);
                            cnt++;
                        }
                    }
                }
            }
            else
            {
                if (debug && !firstmsg)
                {
                    Log.LogLine(Log.Lvl.Debug, "!! No match found !!", true, Log.OutputType.All);
                    firstmsg = true;
                }
            }
            return ItemDictonary;
        }

        /// <summary>
        /// Runs one regex scrub string against source and returns all captured values joined with
        /// '|'. If nothing is captured, the builder is empty.
        /// </summary>
        public StringBuilder GrebElements(string source, string[] filters, bool fromscrub)
        {
            StringBuilder elementvalue = new StringBuilder("");
            Log.Enable = debug;

            // filters must have at least five entries, with the regex in filters[2] and entries 1,
            // 3 and 4 empty. Otherwise InvalidSiteIniSyntaxException is thrown with the entries
            // listed between braces.
            if (filters.Length < 5 || filters[2] == "" || filters[1] != "" || filters[3] != "" || filters[4] != "")
            {
                LogMessageList lml = new LogMessageList();
                lml.LogLine(Log.Lvl.Error, "Incorrect Regex Scrubstring ending with :");
                String Filters = "{";
                foreach (string s in filters)
                {
                    Filters = Filters + s + "|";
                }
                lml.LogLine(Log.Lvl.Error, "...." + Filters.Substring(0, Filters.LastIndexOf("|")) + "}");
                throw new InvalidSiteIniSyntaxException(lml);
            }

            string filtertypeargs = "";
            bool debugging = false;

            if (filters.Length != 0)
            {
                // Placeholders are expanded before "debug" is looked for, using
                // 'index_variable_element' and each 'global_<name>' property of the channel's
                // globals. Every global must be non-null, because ToString is called on it.
                filtertypeargs = filters[0].Replace("'index_variable_element'", this.ChannelToUpdate.VariableElement);
                foreach (PropertyInfo pi in typeof(RW_GlobalElements).GetProperties())
                {
                    filtertypeargs = filtertypeargs.Replace("'global_" + pi.Name + "'", pi.GetValue(this.ChannelToUpdate.Globals, null).ToString());
                }
            }

            if (filtertypeargs.Contains("debug"))
            {
                debugging = true;
            }

            if (debugging && !Silent)
            {
                // Setting the instance field debug here is not undone in this method, so it stays
                // on for later scrubs and is passed to RegexMatches below.
                if (fromscrub)
                {
                    debug = true;
                    Log.LogLine(Log.Lvl.Debug, "Debugging information SiteIni", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Debug, "Element:  " + ElementName.ToUpper(), true, Log.OutputType.All);
                }
                else
                {
                    Log.LogLine(Log.Lvl.Debug, "Start Scrub inside string composer", true, Log.OutputType.All);

                }
                Log.LogLine(Log.Lvl.Debug, "html source written to : " + HtmlSource, true, Log.OutputType.All);

                //write html to file for off-line testing
                if (HtmlSource != null)
                {
                    // The file is deleted before the source is written, so it holds only the
                    // latest source, written with the first entry of encoder.
                    File.Delete(HtmlSource);
                    StreamWriter strhs = new StreamWriter(HtmlSource, true, encoder[0]);
                    using (strhs)
                    {
                        strhs.Write(source);
                        strhs.Flush();
                        strhs.Close();
                    }
                }
                
                Log.LogLine(Log.Lvl.Debug, "scrub strings:", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Debug, "     type & arguments : " + filtertypeargs, true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Debug, "     regex_expression : " + filters[2], true, Log.OutputType.All);
            }

            // The same placeholder expansion is applied to the regex. "!??!" is turned back into
            // '|', the same escaped-pipe token that SelectBlocks uses.
            string reg = filters[2];
            
            //restore escaped '|'
            reg = reg.Replace("!??!", "|");
            
            reg = reg.Replace("'index_variable_element'", this.ChannelToUpdate.VariableElement);
            foreach (PropertyInfo pi in typeof(RW_GlobalElements).GetProperties())
            {
                reg = reg.Replace("'global_" + pi.Name + "'", pi.GetValue(this.ChannelToUpdate.Globals, null).ToString());
            }

            if (reg != filters[2])
            {
                if (debugging && !Silent)
                {
                    Log.LogLine(Log.Lvl.Debug, "     expanded to      : " + reg, true, Log.OutputType.All);
                }
            }

            // Singleline lets '.' match newlines, so a pattern can span several lines of the HTML.
            Regex r = new Regex(reg, RegexOptions.Singleline);
            Dictionary<int, Capture> ElementsDictonary = RegexMatches(r.Matches(source), reg, debug);
            
            for (int i = 0; i < ElementsDictonary.Count; i++)
            {
                // Each value is preceded by '|' and the leading one is removed at the end, so
                // captures "x" and "y" give "x|y".
                elementvalue.Append('|').Append(ElementsDictonary[i].Value);
            }

            if (ElementsDictonary.Count != 0)
            {
                if (debugging  && !Silent)
                {
                    // The debug listing splits on '|' again, so a captured value that contains '|'
                    // is printed as several elements.
                    string[] StripLine = elementvalue.ToString().Substring(1).Split('|');
                    Log.LogLine(Log.Lvl.Debug, "Element Value(s) :", true, Log.OutputType.All);

                    foreach (string str in StripLine)
                    {
                        Log.LogLine(Log.Lvl.Debug, "----------begin--element----------\n" + str, true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Debug, "----------end----element----------", true, Log.OutputType.All);
                    }
                }
            }

            // remove preceeding |
            if (elementvalue.Length > 0)
            {
                if (elementvalue[0] == '|')
                    elementvalue.Remove(0, 1);
            }
            return elementvalue;
        }
    }
}
