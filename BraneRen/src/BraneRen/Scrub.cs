/*
 * Applies site.ini scrub definitions to a downloaded page and its follow-up pages. It fills three
 * RW_Elements stores (index, detail and subdetail), plus loose index fields, global values and mdb
 * values. ScrubShowDetails and ScrubSubDetails extract each configured element with
 * GetMultiElement, derive the title language and production year, then run the post-processing
 * commands for their stage through ScrubOperations. ScrubOperations is a small command
 * interpreter: it restores escapes, finds the target element, skips commands that do not belong to
 * the stage, checks conditions and routes each edit by reflection, and it runs loop commands by
 * rewinding its own key counter. Encoder, culture and time offset are static, so the last channel
 * constructor called sets them for every instance.
 */
namespace BraneRen
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.IO;
    using System.Web;
    using System.Xml.XPath;
    using System.Text.RegularExpressions;
    using FENRIREL.Common.Extentions;

    partial class Scrub
    {
        #region members

        /// <summary>
        /// Show counter exposed as n. While IndexScrub is true, a debug.N condition in
        /// ScrubOperations compares N with this value, so debugging can be limited to one show.
        /// </summary>
        int m_n = 0;
        bool m_MultiEscapeFullyFixed = false;
        /// <summary>
        /// Set only by the constructor. When true, it suppresses the per-command debug dumps in
        /// ScrubOperations and the production-date logging started by the detail scrubs.
        /// </summary>
        readonly bool m_silent = false;
        /// <summary>
        /// Marks that the command being run edits a start or stop value. It is cleared at the start
        /// of ScrubOperations and again before each command, so it never carries over from one
        /// command to the next.
        /// </summary>
        bool m_istime = false;
        /// <summary>
        /// Full path of html.source.htm inside the configured folder.
        /// </summary>
        string HtmlSource = null;
        /// <summary>
        /// Static, so shared by every Scrub instance. Both channel constructors overwrite encoder
        /// and culture, but only the Silent constructor also sets the time offset.
        /// </summary>
        static Encoding[] encoder;
        static System.Globalization.CultureInfo cultinfo;
        static TimeSpan timeoffset;
        string IndexPage;
        string ShowPage;
        string SubdetailPage;
        string Page;
        string m_elementname;
        string[] linkedelements;
        bool debug = false;
        /// <summary>
        /// Separators used to cut production-date text into candidate tokens: dot, comma, pipe,
        /// slash and space.
        /// </summary>
        private static readonly Regex Regex_ProductionDateSplit = new(@"[.,\|\/ ]");

        /// <summary>
        /// Leaves the static encoder, culture and offset as the previous constructor set them.
        /// </summary>
        public Scrub()
        {
        }

        /// <summary>
        /// Sets encoder, culture and channel only; the index URL, silent flag, time offset and
        /// previous values keep their defaults.
        /// </summary>
        public Scrub(ChannelToUpdate ctu, Encoding e, System.Globalization.CultureInfo c)
        {
            HtmlSource = Path.Combine(Program.config.ConfigFolder, "html.source.htm");
            // The single encoding is wrapped in an array to fit the same field that the Silent
            // constructor fills from the site.ini encoder list.
            encoder = new Encoding[] { e };
            cultinfo = c;
            m_channeltoupdate = ctu;
        }

        /// <summary>
        /// Main constructor. It flattens the channel's index URLs, copies the site.ini settings
        /// into the static fields and resets all previous-value state for a fresh channel run.
        /// </summary>
        public Scrub(ChannelToUpdate ctu, bool Silent)
        {
            // channel url is in String[] array
            if (ctu.UrlIndex != null)
            {
                // Each URL is prefixed with a pipe, e.g. ["a","b"] gives "|a|b", and the trim
                // below turns this into "a|b". A null UrlIndex leaves the field empty.
                foreach (string s in ctu.UrlIndex)
                {
                    m_urlindex = m_urlindex + "|" + s;
                }
                m_urlindex = m_urlindex.Trim('|');
            }
            m_silent = Silent;
            HtmlSource = Path.Combine(Program.config.ConfigFolder, "html.source.htm");
            encoder = ctu.ScrubStrings.Encoder;
            cultinfo = ctu.ScrubStrings.SiteIniCultureInfo;
            timeoffset = ctu.ScrubStrings.Offset;
            m_channeltoupdate = ctu;

            // Previous times start at 0:00 so the first show has a defined predecessor.
            PreviousStart = "0:00";
            PreviousStop = "0:00";
            PreviousDuration = "0:00";
            // Clears the previous-value caches in all three element stores so nothing carries over
            // from an earlier channel.
            m_index.clear_previous();
            m_detail.clear_previous();
            m_subdetail.clear_previous();
        }

        /// <summary>
        /// For every property of the index element type that carries an EnablePrevious attribute,
        /// copies the value from previous_scrub's index, detail and subdetail into this instance.
        /// The keys are previous_index_&lt;name&gt;, previous_detail_&lt;name&gt; and
        /// previous_subdetail_&lt;name&gt;. Values are read through IElements&lt;string&gt;, so
        /// each such property must exist there and be non-null, because ToString is called on it.
        /// </summary>
        public void SavePrevious(Scrub previous_scrub)
        {
            foreach (System.Reflection.PropertyInfo pia in this.m_index.GetType().GetProperties())
            {
                foreach (var attribute in FENRIREL.Common.Extentions.TypeExtensions.GetPublicCustomAttributes(pia, false))
                {
                    if (attribute is EnablePrevious)
                    {
                        this.m_index.set_previous("previous_index_" + pia.Name, typeof(IElements<string>).GetProperty(pia.Name).GetValue(previous_scrub.index, null).ToString());
                        this.m_detail.set_previous("previous_detail_" + pia.Name, typeof(IElements<string>).GetProperty(pia.Name).GetValue(previous_scrub.detail, null).ToString());
                        this.m_subdetail.set_previous("previous_subdetail_" + pia.Name, typeof(IElements<string>).GetProperty(pia.Name).GetValue(previous_scrub.subdetail, null).ToString());
                        // Stops scanning this property's attributes after the first EnablePrevious
                        // match.
                        break;
                    }
                }
            }
        }





        #endregion members

        #region constructors

        /// <summary>
        /// Channel being scrubbed; ScrubOperations pushes edited globals and the variable element
        /// into it.
        /// </summary>
        private ChannelToUpdate m_channeltoupdate = new ChannelToUpdate();
        /// <summary>
        /// The three element stores are readonly and reused for every show. ClearDetails and
        /// ClearSubDetails reset their contents instead of replacing the objects.
        /// </summary>
        private readonly RW_Elements m_index = new RW_Elements();
        private readonly RW_Elements m_detail = new RW_Elements();
        private readonly RW_Elements m_subdetail = new RW_Elements();

        #endregion constructors

        #region getters
        public bool Silent
        {
            get
            {
                return m_silent;
            }
        }

        public ChannelToUpdate ChannelToUpdate
        {
            get
            {
                return m_channeltoupdate;
            }
            set
            {
                m_channeltoupdate = value;
            }
        }


        public IElements<string> index
        {
            get
            {
                return m_index;
            }
        }

        public IElements<string> detail
        {
            get
            {
                return m_detail;
            }
        }

        public IElements<string> subdetail
        {
            get
            {
                return m_subdetail;
            }
        }

        public int n
        {
            get
            {
                return m_n;
            }
            set
            {
                m_n = value;
            }
        }

        bool m_index_scrub = true;
        /// <summary>
        /// True during index scrubbing. Both detail scrubs set it to false, which turns off the
        /// debug.N show filter in ScrubOperations.
        /// </summary>
        public bool IndexScrub
        {
            get
            {
                return m_index_scrub;
            }
            set
            {
                m_index_scrub = value;
            }
        }

        string m_urlindex = "";
        /// <summary>
        /// Pipe-separated list of index URLs built by the Silent constructor; a url_index command
        /// can edit it.
        /// </summary>
        public string UrlIndex
        {
            get
            {
                return m_urlindex;
            }
            set
            {
                m_urlindex = value;
            }
        }

        string m_urlpreload = "";
        public string UrlPreload
        {
            get
            {
                return m_urlpreload;
            }
            set
            {
                m_urlpreload = value;
            }
        }

        string m_subpagevar = "";
        public string SubPageVar
        {
            get
            {
                return m_subpagevar;
            }
            set
            {
                m_subpagevar = value;
            }
        }

        string m_indexshowsplit = "";
        /// <summary>
        /// This field and the other read-only index fields that follow (urlshow, urlsubdetail,
        /// channel logo, start, stop, duration, variable element, site channel, site id) are
        /// changed by ScrubOperations through fixed command names such as index_showsplit,
        /// index_start or index_site_id.
        /// </summary>
        public string IndexShowsplit
        {
            get
            {
                return m_indexshowsplit;
            }
        }
        string m_urlshow = "";
        public string UrlShow
        {
            get
            {
                return m_urlshow;
            }
        }
        string m_indexurlsubdetail = "";
        public string IndexUrlSub
        {
            get
            {
                return m_indexurlsubdetail;
            }
        }
        string m_urlchannellogo = "";
        public string UrlChannelLogo
        {
            get
            {
                return m_urlchannellogo;
            }
        }
        string m_date = "";
        public string Date
        {
            get
            {
                return m_date;
            }
            set
            {
                m_date = value;
            }
        }
        string m_start = "";
        public string Start
        {
            get
            {
                return m_start;
            }
        }
        string m_stop = "";
        public string Stop
        {
            get
            {
                return m_stop;
            }
        }
        string m_duration = "";
        public string Duration
        {
            get
            {
                return m_duration;
            }
        }
        string m_indexvariableelement = "";
        public string IndexVariableElement
        {
            get
            {
                return m_indexvariableelement;
            }
        }
        /// <summary>
        /// Global values edited by global_&lt;name&gt; commands. Unless the run is a next pass,
        /// non-empty results are also copied into ChannelToUpdate.Globals.
        /// </summary>
        private readonly RW_GlobalElements m_indexglobals = new RW_GlobalElements();
        string m_indexsitechannel = "";
        public string IndexSiteChannel
        {
            get
            {
                return m_indexsitechannel;
            }
        }
        string m_indexsiteid = "";
        public string IndexSiteId
        {
            get
            {
                return m_indexsiteid;
            }
        }

        /// <summary>
        /// The start, stop and duration alternatives hold times taken from the detail page.
        /// ScrubShowDetails fills them, and the start, stop and duration commands edit them.
        /// </summary>
        string m_startalternative = "";
        public string StartAlternative
        {
            get
            {
                return m_startalternative;
            }
        }
        string m_stopalternative = "";
        public string StopAlternative
        {
            get
            {
                return m_stopalternative;
            }
        }
        string m_durationalternative = "";
        public string DurationAlternative
        {
            get
            {
                return m_durationalternative;
            }
        }
        string m_urlsubdetail = "";
        public string UrlSub
        {
            get
            {
                return m_urlsubdetail;
            }
        }
        /// <summary>
        /// Previous start, stop and duration are public so a caller can carry times from one show
        /// to the next; the Silent constructor seeds them with 0:00.
        /// </summary>
        string m_previousstart = "";
        public string PreviousStart
        {
            get
            {
                return m_previousstart;
            }
            set
            {
                m_previousstart = value;
            }
        }

        string m_previousstop = "";
        public string PreviousStop
        {
            get
            {
                return m_previousstop;
            }
            set
            {
                m_previousstop = value;
            }
        }
        string m_previousduration = "";
        public string PreviousDuration
        {
            get
            {
                return m_previousduration;
            }
            set
            {
                m_previousduration = value;
            }
        }
        string m_sort_by = "";
        public string Sort_By
        {
            get
            {
                return m_sort_by;
            }
            set
            {
                m_sort_by = value;
            }
        }

        /// <summary>
        /// Maps lowercase site.ini keywords to edit modes. Lookups are case-sensitive because the
        /// dictionary uses the default comparer.
        /// </summary>
        private readonly Dictionary<String, eMode> LUT_eMode = new()
        {
            { "remove", eMode.mode_remove },
            { "substring", eMode.mode_substring },
            { "replace", eMode.mode_replace }
        };
        /// <summary>
        /// Maps lowercase site.ini keywords to the unit an edit works on, with the same
        /// case-sensitive lookup.
        /// </summary>
        private readonly Dictionary<String, eType> LUT_eType = new()
        {
            { "regex", eType.type_regex },
            { "char", eType.type_char },
            { "sentence", eType.type_sentence },
            { "word", eType.type_word },
            { "paragraph", eType.type_paragraph },
            { "element", eType.type_element }
        };

        /// <summary>
        /// Name of the element currently being extracted or edited; every scrub step sets it before
        /// calling GetElements, GetMultiElement or Edit.
        /// </summary>
        public string ElementName
        {
            get
            {
                return m_elementname;
            }
            set
            {
                m_elementname = value;
            }
        }
        /// <summary>
        /// Reflects only the last command processed by ScrubOperations, because debug is reset
        /// before each command.
        /// </summary>
        public bool Debug
        {
            get
            {
                return debug;
            }
        }

        #endregion getters


        /// <summary>
        /// Resets the detail store before a new show: every public property of the element type
        /// becomes an empty string, and the subdetail store is cleared as well. The stop and
        /// duration alternatives are reset, but the start alternative is not.
        /// </summary>
        public void ClearDetails()
        {

            m_stopalternative = "";
            m_durationalternative = "";

            // Properties are taken from the index object's runtime type and applied to m_detail.
            // Both are RW_Elements, so the property set is the same.
            foreach (System.Reflection.PropertyInfo pi in index.GetType().GetProperties())
            {
                pi.SetValue(m_detail, "", null);
            }
            ClearSubDetails();
        }

        /// <summary>
        /// Sets every public property of the subdetail store to an empty string, so each of those
        /// properties must accept a string.
        /// </summary>
        public void ClearSubDetails()
        {
            foreach (System.Reflection.PropertyInfo pi in index.GetType().GetProperties())
            {
                pi.SetValue(m_subdetail, "", null);
            }
        }



        /// <summary>
        /// Runs GetElements once per pattern set in s, in the dictionary's enumeration order, and
        /// joins the non-empty results with pipes. For results "a", "" and "b" it returns "a|b". A
        /// null dictionary, or no matches, gives an empty string.
        /// </summary>
        public string GetMultiElement(string show, Dictionary<int, string[]> s)
        {
            string r = "";
            if (s != null)
            {
                foreach (KeyValuePair<int, string[]> element in s)
                {
                    string tmp = GetElements(show, element.Value, true);
                    if (tmp != "")
                    {
                        if (r == "")
                            r = tmp;
                        else
                            r = r + "|" + tmp;
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Fills the subdetail store from a subdetail page. Each configured element is extracted
        /// first, then the title language and production year are derived and showsubdetails
        /// operations run. Episode patterns are applied last, so they see the post-processed
        /// episode text.
        /// </summary>
        public void ScrubSubDetails(string show, SiteIni scrubstrings)
        {
            SubdetailPage = show;
            Page = SubdetailPage;
            // Marks this as a non-index scrub, which turns off the debug.N show filter in
            // ScrubOperations.
            IndexScrub = false;
            foreach (System.Reflection.PropertyInfo pi in scrubstrings.subdetail.GetType().GetProperties())
            {
                ElementName = pi.Name;
                object s = GetMultiElement(show, (Dictionary<int, string[]>)pi.GetValue(scrubstrings.subdetail, null));
                // Each property name on the site.ini subdetail type must also exist on
                // RW_Elements; otherwise GetProperty returns null and SetValue throws.
                typeof(RW_Elements).GetProperty(pi.Name).SetValue(m_subdetail, s, null);

            }
            // The language defaults to xx. It is replaced by the two characters after lang= in the
            // first string of entry 0 of the titleoriginal definition, so a pattern containing
            // lang=de gives de. That entry must exist whenever a title was found.
            if (m_subdetail.titleoriginal != "")
            {
                m_subdetail.titlelanguage = "xx";
                string s = scrubstrings.subdetail.titleoriginal[0][0];
                if (s.Contains("lang="))
                {
                    m_subdetail.titlelanguage = s.Substring(s.IndexOf("lang=") + 5, 2);
                }
            }
            // Keeps only a plausible year from whatever text the productiondate element returned.
            m_subdetail.productiondate = ExtractProductionDate(this.subdetail.productiondate, (debug && !Silent));

            // post processing of subdetails 
            if (scrubstrings.Operations.Count > 0)
            {
                // Only operations selected for the showsubdetails stage run. They run with type
                // subdetail, so ScrubOperations accepts only element names that start with
                // subdetail.
                Dictionary<int, string> se = SelectedOperations("showsubdetails", scrubstrings.Operations);
                // does this to all elements
                ScrubOperations(se, "subdetail", false, false);
            }
            // Runs only when patterns are configured and an episode text was found.
            if (scrubstrings.EpisodePatterns != null && m_subdetail.episode != "")
                m_subdetail.episode = ApplyPattern2Episode(m_subdetail.episode, scrubstrings.EpisodePatterns, scrubstrings.EpisodeNumSystem, scrubstrings.DebugEpisodePattern);
        }

        /// <summary>
        /// Detail-page counterpart of ScrubSubDetails. It first extracts the subdetail URL and the
        /// alternative start, stop and duration times. It then fills the detail store the same way,
        /// derives the title language and production year, runs showdetails operations and finally
        /// applies episode patterns.
        /// </summary>
        public void ScrubShowDetails(string show, SiteIni scrubstrings)
        {
            ShowPage = show;
            Page = ShowPage;
            IndexScrub = false;
            ElementName = "urlsubdetail";
            m_urlsubdetail = GetElements(show, scrubstrings.SubdetailUrl, true);
            ElementName = "startfromdetail";
            m_startalternative = GetElements(show, scrubstrings.Start, true);
            ElementName = "stopfromdetail";
            m_stopalternative = GetElements(show, scrubstrings.Stop, true);
            ElementName = "durationfromdetail";
            m_durationalternative = GetElements(show, scrubstrings.Duration, true);


            foreach (System.Reflection.PropertyInfo pi in scrubstrings.detail.GetType().GetProperties())
            {
                ElementName = pi.Name;
                object s = GetMultiElement(show, (Dictionary<int, string[]>)pi.GetValue(scrubstrings.detail, null));
                typeof(RW_Elements).GetProperty(pi.Name).SetValue(m_detail, s, null);

            }
            // Same language rule as the subdetail scrub, read from the detail titleoriginal
            // definition.
            if (m_detail.titleoriginal != "")
            {
                m_detail.titlelanguage = "xx";
                string s = scrubstrings.detail.titleoriginal[0][0];
                if (s.Contains("lang="))
                {
                    m_detail.titlelanguage = s.Substring(s.IndexOf("lang=") + 5, 2);
                }
            }
            m_detail.productiondate = ExtractProductionDate(this.detail.productiondate, (debug && !Silent));

            // post processing of details
            if (scrubstrings.Operations.Count > 0)
            {
                // Type detail accepts any element name that does not contain index. These
                // operations can therefore edit detail, subdetail, global and mdb values, the
                // detail-time alternatives and the other fixed non-index names.
                Dictionary<int, string> se = SelectedOperations("showdetails", scrubstrings.Operations);
                // does this to all elements
                ScrubOperations(se, "detail", false, false);
            }
            if (scrubstrings.EpisodePatterns != null && m_detail.episode != "")
                m_detail.episode = ApplyPattern2Episode(m_detail.episode, scrubstrings.EpisodePatterns, scrubstrings.EpisodeNumSystem, scrubstrings.DebugEpisodePattern);
        }

        /// <summary>
        /// Returns the year found in inhere, or an empty string. The text is split first on pipes,
        /// then on the separator regex. A token qualifies when it has exactly four characters,
        /// parses as an integer and lies between 1900 and the job start year plus one. Example:
        /// "Drama, 1998 / 120 min" yields tokens such as Drama, 1998, 120 and min, and returns
        /// 1998.
        /// </summary>
        public static string ExtractProductionDate(string inhere, bool debug)
        {
            string result = "";
            string[] parts = inhere.Split('|');
            bool foundit = false;
            result = "";
            foreach (string s in parts)
            {
                foreach (string s1 in Regex_ProductionDateSplit.Split(s))
                {
                    // int.TryParse accepts a sign, so a token like -123 has four characters but
                    // fails the range check.
                    if (s1.Length == 4 && int.TryParse(s1, out int p1))
                    {
                        if (p1 >= 1900 && p1 <= Program.JobStart.Year + 1)
                        {
                            // The break leaves only the token loop. The outer loop goes on, so a
                            // later pipe part with its own qualifying year replaces this result.
                            result = s1; foundit = true; break;
                        }
                    }
                }
            }
            // When nothing qualifies, result is still empty here, so the second message is the one
            // logged.
            if (debug)
            {
                if (foundit)
                    FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "Production date found = " + result, true, FENRIREL.Common.Log.OutputType.All);
                else
                    if (result == "") FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "No Production date found in:\n" + inhere, true, FENRIREL.Common.Log.OutputType.All);
            }
            return result;
        }

        /// <summary>
        /// Interprets the site.ini post-processing commands in operations for the stage named by
        /// type. Keys are read as 0, 1, 2 and so on up to Count-1, so they must be consecutive from
        /// zero. For each command it restores escapes, finds the target element, skips commands
        /// outside the stage, evaluates any condition and applies Edit to the stored value. next
        /// stops edited globals and the variable element from being pushed to the channel.
        /// </summary>
        public void ScrubOperations(Dictionary<int, string> operations, string type, bool channelfile = false, bool next = false)
        {
            m_istime = false;
            // Loop state: IsLoop marks an active loop, MaxRepeat caps the passes, Loopindex counts
            // completed passes, targetindexvalue is the body length in commands and restartindex
            // is the key of the body's last command.
            bool IsLoop = false;
            bool EvaluateLoop = true;
            int MaxRepeat = 100;
            int Loopindex = 0;
            int targetindexvalue = 0;
            int restartindex = 0;
            string loopcondition = "";
            bool isdebugloop = false;
            for (int key = 0; key < operations.Keys.Count; key++)
            {
                // Debug and logging are switched off before every command, so a debug keyword
                // affects only the command that carries it.
                debug = false;
                FENRIREL.Common.Log.Enable = debug;
                m_istime = false;

                // Backslash escapes become real control characters. Escaped quotes, braces and
                // pipes become placeholder tokens, so the later splits on { and | do not cut
                // through them.
                string cmd = operations[key];
                // convert escape sequence to real control chars
                if (cmd.Contains(@"\n"))
                    cmd = cmd.Replace(@"\n", "\n");
                if (cmd.Contains(@"\t"))
                    cmd = cmd.Replace(@"\t", "\t");
                if (cmd.Contains(@"\r"))
                    cmd = cmd.Replace(@"\r", "\r");
                if (cmd.Contains(@"\b"))
                    cmd = cmd.Replace(@"\b", "\b");
                if (cmd.Contains(@"\'"))
                    cmd = cmd.Replace(@"\'", "!?single!?");
                if (cmd.Contains("\\\""))
                    cmd = cmd.Replace("\\\"", "!?double!?");
                if (cmd.Contains(@"\{")) // used in site.ini
                    cmd = cmd.Replace(@"\{", "!?curll!?");
                if (cmd.Contains(@"\}")) // used in site.ini
                    cmd = cmd.Replace(@"\}", "!?curlr!?");
                // An escaped pipe is replaced only when the command contains no doubled backslash
                // before a pipe; otherwise every escaped pipe in that command is left as it is.
                if (!cmd.Contains(@"\\|"))
                    cmd = cmd.Replace(@"\|", "!??!");
                string[] modifycmd;

                #region pad space in preformated date to prevent corruption
                // Spaces inside the quoted format of time, date, utctime and utcdate formats
                // become the !?space!? placeholder.
                if (cmd.Contains("format="))
                {
                    if (cmd.Contains("format=time,\"") || cmd.Contains("format=date,\"") || cmd.Contains("format=utctime,\"") || cmd.Contains("format=utcdate,\""))
                    {
                        int start = cmd.IndexOf("\"");
                        int end = cmd.LastIndexOf("\"");
                        // The slice starts after the first quote and ends on the last quote,
                        // inclusive. For format=date,"dd MM yyyy" it gives dd MM yyyy", and its
                        // spaces are replaced everywhere in the command.
                        string dtstr = cmd.Substring(start + 1, end - start);
                        cmd = cmd.Replace(dtstr, dtstr.Replace(" ", "!?space!?"));
                    }
                }
                #endregion
                #region loop operation setup
                // A loop command is set up only on its first pass, when Loopindex is 0; later
                // passes reuse the stored condition, limit and restart position.
                if (cmd.StartsWith("loop"))
                {
                    if (Loopindex == 0)
                    {
                        IsLoop = true;
                        MaxRepeat = 100;
                        string[] trimchar = new string[] { @"max=" };
                        string[] moditems = null;
                        if (cmd.Contains("{"))
                            moditems = cmd.Split('{')[1].Split('|');
                        if (cmd.Contains("debug"))
                            isdebugloop = true;
                        // moditems[0] holds the condition, and moditems[1] holds the number of
                        // commands after the loop line that form its body.
                        loopcondition = moditems[0]; //condition is next pipe item
                        if (moditems[0].Contains("max="))
                        {
                            // For a condition such as (max=5), splitting on max= gives 5), and
                            // splitting on ) or space gives 5. That value passes through
                            // ExpandElement before it is parsed.
                            string maxvalue = moditems[0].Split(trimchar, StringSplitOptions.RemoveEmptyEntries)[1];
                            trimchar = new string[] { @")", " " };
                            maxvalue = ExpandElement(maxvalue.Split(trimchar, StringSplitOptions.RemoveEmptyEntries)[0].Trim('\''));
                            if (!Int32.TryParse(maxvalue, out MaxRepeat))
                            {
                                // A non-integer limit becomes 0, which fails the pass check on the
                                // loop line, so the body is skipped.
                                MaxRepeat = 0;
                                FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "Error in loop: max value is not an integer! max=0 assumed", true, FENRIREL.Common.Log.OutputType.All);
                            }
                        }
                        else if (moditems[0].Contains("each"))
                        {
                            // each loops get a high cap, and EvaluateEach decides when they end.
                            MaxRepeat = 10000;
                        }
                        // Int32.Parse throws if the body length is not an integer.
                        targetindexvalue = Int32.Parse(moditems[1]);
                        // Example: a loop at key 3 with a body of 2 gives restartindex 5, the key
                        // of the last body command.
                        restartindex = key + targetindexvalue;
                    }
                    //debug loop mode
                    if (isdebugloop)
                    {
                        if (Loopindex == 0)
                            FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, @"Loop start:", true, FENRIREL.Common.Log.OutputType.All);
                        FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "Loop with index: " + Loopindex, true, FENRIREL.Common.Log.OutputType.All);
                    }
                }
                #endregion loop
                #region element name
                // The target element is the text before the first { and before the first dot,
                // trimmed; for example, index_title.modify{...} gives index_title.
                string modify_element = cmd.Split('{')[0].Split('.')[0].Trim();
                m_elementname = modify_element;
                bool checkprepost = false;
                // Each stage accepts only certain element names. checkprepost becomes true when
                // the command belongs to this stage; other commands are skipped but still pass
                // through the loop handling below.
                switch (type)
                {
                    // Split-index stage: index elements naming showsplit, temp or variable, or any
                    // name containing a global_ element name.
                    case "splitindex":
                        if (modify_element.StartsWith("index"))
                        {
                            if (modify_element.Contains("showsplit") || modify_element.Contains("temp") || modify_element.Contains("variable"))
                                checkprepost = true;
                        }
                        if (!checkprepost)
                        {
                            foreach (System.Reflection.PropertyInfo pi in typeof(RW_GlobalElements).GetProperties())
                            {
                                if (modify_element.Contains("global_" + pi.Name))
                                {
                                    checkprepost = true;
                                    break;
                                }
                            }
                        }
                        break;
                    // Index stage: any index element except showsplit ones, or any name containing
                    // a global_ element name.
                    case "index":
                        if (modify_element.StartsWith("index") && !modify_element.Contains("showsplit"))
                        {
                            checkprepost = true;
                        }
                        if (!checkprepost)
                        {
                            foreach (System.Reflection.PropertyInfo pi in typeof(RW_GlobalElements).GetProperties())
                            {
                                if (modify_element.Contains("global_" + pi.Name))
                                {
                                    checkprepost = true;
                                    break;
                                }
                            }
                        }
                        break;
                    // Postback stage: index_temp, variable or url_index elements, or any name
                    // containing a global_ element name.
                    case "postback":
                        if (modify_element.StartsWith("index_temp") || modify_element.Contains("variable") || modify_element.Contains("url_index"))
                        {
                            checkprepost = true;
                        }
                        if (!checkprepost)
                        {
                            foreach (System.Reflection.PropertyInfo pi in typeof(RW_GlobalElements).GetProperties())
                            {
                                if (modify_element.Contains("global_" + pi.Name))
                                {
                                    checkprepost = true;
                                    break;
                                }
                            }
                        }
                        break;
                    // Detail stage: any element whose name does not contain index.
                    case "detail":
                        if (!modify_element.Contains("index"))
                        {
                            checkprepost = true;
                        }
                        break;
                    // Subdetail stage: only names that start with subdetail.
                    case "subdetail":
                        if (modify_element.StartsWith("subdetail"))
                        {
                            checkprepost = true;
                        }
                        break;
                    // URL stage: exactly url_index, index_temp or variable elements, or any name
                    // containing a global_ element name.
                    case "urlindex":
                        bool urlindexglobal = false;
                        foreach (System.Reflection.PropertyInfo pi in typeof(RW_GlobalElements).GetProperties())
                        {
                            if (modify_element.Contains("global_" + pi.Name))
                            {
                                urlindexglobal = true;
                                break;
                            }
                        }
                        if (modify_element == "url_index" || modify_element.StartsWith("index_temp") || modify_element.Contains("variable") || urlindexglobal)
                        {
                            checkprepost = true;
                        }
                        break;
                    // Subpage stage needs an exact match: index_variable_element or global_<name>.
                    case "subpage":
                        bool subpageglobal = false;
                        foreach (System.Reflection.PropertyInfo pi in typeof(RW_GlobalElements).GetProperties())
                        {
                            if (modify_element == "global_" + pi.Name)
                            {
                                subpageglobal = true;
                                break;
                            }
                        }
                        if (modify_element == "index_variable_element" | subpageglobal)
                        {
                            checkprepost = true;
                        }
                        break;
                    // The mdb and sort stages accept every command.
                    case "mdb":
                        checkprepost = true;
                        break;
                    case "sort":
                        checkprepost = true;
                        break;
                    default:
                        break;
                }
                #endregion element name
                if (checkprepost)
                {
                    ElementName = modify_element;
                    // The default edit mode is anycase; the parenthesised part of the first item
                    // can change it and can turn on debugging.
                    string exec = "anycase";
                    string[] moditems = null;
                    if (cmd.Contains("{"))
                        moditems = cmd.Split('{')[1].Split('|');
                    //check for null|notnull|anycase and for debug
                    if (moditems[0].IndexOf("(") != -1)
                    {
                        // null is chosen only when notnull is absent, because the text notnull
                        // also contains null.
                        if (moditems[0].Contains("null") && !moditems[0].Contains("notnull"))
                            exec = "null";
                        if (moditems[0].Contains("notnull"))
                            exec = "notnull";
                        if (moditems[0].Contains("anycase"))
                        {
                            if (moditems[0].Contains("add"))
                                exec = "anycase";
                            // anycase combined with remove or replace still maps to null mode,
                            // while anycase with add stays anycase.
                            if (moditems[0].Contains("remove") || moditems[0].Contains("replace"))
                                exec = "null";
                        }
                        if (moditems[0].Contains("debug"))
                        {
                            debug = true;
                            if (moditems[0].Contains("debug."))
                            {
                                // debug.N limits output to show N. The number between debug. and
                                // the closing parenthesis is compared with n, and while IndexScrub
                                // is true, debugging is turned off again for other shows.
                                int debugshow = Convert.ToInt32(FENRIREL.Common.Utils.ConvertToDouble(moditems[0].Split(new string[] { "debug.", ")" }, StringSplitOptions.None)[1]));
                                if ((IndexScrub) && (debugshow != n))
                                    debug = false;
                            }
                        }
                    }
                    // macro is everything after the first {, that is, the command and its
                    // arguments.
                    string macro = cmd.Substring(cmd.IndexOf("{") + 1);

                    #region in site.ini modifier string may have a html table, which will be seen as an element. Added for getting static text in site.ini.
                    if (!macro.Contains("{"))
                    {
                        modifycmd = macro.Split('|');
                    }
                    else
                    {
                        // If the arguments contain an inner {...} block, that block is swapped for
                        // the token scrubs before splitting on pipes and restored afterwards, so
                        // pipes inside it do not split the arguments. Only the first such block is
                        // protected.
                        string macro1 = macro.Substring(macro.IndexOf("{"), macro.IndexOf("}") - macro.IndexOf("{") + 1);
                        macro = macro.Replace(macro1, "scrubs");
                        modifycmd = macro.Split('|');
                        int i = 0;
                        foreach (string s in modifycmd)
                        {
                            if (modifycmd[i].Contains("scrubs"))
                                modifycmd[i] = modifycmd[i].Replace("scrubs", macro1); i++;
                        }
                    }
                    #endregion table

                    // Debug output restores the placeholders to readable characters and prints the
                    // command and up to two expressions.
                    if (debug && !Silent)
                    {
                        FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "Debugging information SiteIni", true, FENRIREL.Common.Log.OutputType.All);
                        FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "Element:  " + ElementName.ToUpper(), true, FENRIREL.Common.Log.OutputType.All);
                        FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "Modify", true, FENRIREL.Common.Log.OutputType.All);
                        FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "     command & arguments : " + modifycmd[0].Replace("!?vert!?", "|").Replace("!??!", "|").Replace("!?single!?", "'").Replace("!?double!?", "\"").Replace("!?amp!?", "'").Replace("!?curll!?", "{").Replace("!?curlr!?", "}").Replace("!?line!?", "\n").Replace("!?tab!?", "\t").Replace("!?space!?", " "), true, FENRIREL.Common.Log.OutputType.All);
                        if (modifycmd.Length > 1)
                            FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "     Expression-1            : " + modifycmd[1].Replace("!?vert!?", "|").Replace("!??!", "|").Replace("!?single!?", "'").Replace("!?double!?", "\"").Replace("!?amp!?", "'").Replace("!?curll!?", "{").Replace("!?curlr!?", "}").Replace("!?line!?", "\n").Replace("!?tab!?", "\t").Replace("!?space!?", " "), true, FENRIREL.Common.Log.OutputType.All);
                        if (modifycmd.Length == 3)
                            FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "     Expression-2            : " + modifycmd[2].Replace("!?vert!?", "|").Replace("!??!", "|").Replace("!?single!?", "'").Replace("!?double!?", "\"").Replace("!?amp!?", "'").Replace("!?curll!?", "{").Replace("!?curlr!?", "}").Replace("!?line!?", "\n").Replace("!?tab!?", "\t").Replace("!?space!?", " "), true, FENRIREL.Common.Log.OutputType.All);
                    }
                    // The condition text returned by PreConditionals is stripped from the command,
                    // so Edit receives only the command itself; EvaluateModify then decides
                    // whether the edit runs.
                    string condition = PreConditionals(moditems[0]);
                    if (condition != "")
                        modifycmd[0] = modifycmd[0].Replace(condition, "");
                    if (EvaluateModify(modify_element, condition, debug))
                    {
                        bool found = false;
                        // first check the index, detail and subdetail
                        if (!found)
                        {

                            // Routing order: index_<name> on index, <name> on detail,
                            // subdetail_<name> on subdetail, global_<name>, mdb_<name>, then the
                            // fixed names below. The first match receives the edited value.
                            foreach (System.Reflection.PropertyInfo pi in index.GetType().GetProperties())
                            {
                                if (modify_element.Equals("index_" + pi.Name))
                                {
                                    string x = Edit(pi.GetValue(index, null).ToString(), modifycmd, exec);
                                    pi.SetValue(index, x, null);
                                    found = true;
                                    break;
                                }
                            }
                        }
                        if (!found)
                        {

                            // Detail elements are matched by bare property name, without a prefix.
                            foreach (System.Reflection.PropertyInfo pi in detail.GetType().GetProperties())
                            {
                                if (modify_element.Equals(pi.Name))
                                {
                                    string x = Edit(pi.GetValue(detail, null).ToString(), modifycmd, exec);
                                    pi.SetValue(detail, x, null);
                                    found = true;
                                    break;
                                }
                            }
                        }
                        if (!found)
                        {

                            foreach (System.Reflection.PropertyInfo pi in subdetail.GetType().GetProperties())
                            {
                                if (modify_element.Equals("subdetail_" + pi.Name))
                                {
                                    string x = Edit(pi.GetValue(subdetail, null).ToString(), modifycmd, exec);
                                    pi.SetValue(subdetail, x, null);
                                    found = true;
                                    break;
                                }
                            }
                        }
                        //111201 added for global modify with either index (and detail) modifiers
                        if (!found)
                        {
                            foreach (System.Reflection.PropertyInfo pi in typeof(RW_GlobalElements).GetProperties())
                            {
                                if (modify_element.Equals("global_" + pi.Name))
                                {
                                    // The global value is edited in place. Unless next is set, a
                                    // non-empty result is also written to the same property of
                                    // ChannelToUpdate.Globals, so later indexes see it.
                                    pi.SetValue(m_indexglobals, Edit(pi.GetValue(m_indexglobals, null).ToString(), modifycmd, exec), null);
                                    // set it to global object in ini for fallthrough to other indexes
                                    if (next)
                                        break;
                                    if (pi.GetValue(m_indexglobals, null).ToString() != "")
                                    {
                                        pi.SetValue(this.ChannelToUpdate.Globals, pi.GetValue(m_indexglobals, null).ToString(), null);
                                    }

                                    break;
                                }
                            }
                        }
                        //120809 added for mdb scrubbing
                        if (!found)
                        {
                            // mdb_ elements are edited only when an mdb scrub with data exists;
                            // otherwise the command falls through to the fixed names.
                            if (PostProcess.mdbscrub != null)
                            {
                                if (PostProcess.mdbscrub.mdb != null)
                                {
                                    foreach (System.Reflection.PropertyInfo pi in typeof(IMdbElements<string>).GetProperties())
                                    {
                                        if (modify_element.Equals("mdb_" + pi.Name))
                                        {
                                            System.Reflection.PropertyInfo mdbelement = PostProcess.mdbscrub.mdb.GetType().GetProperty(pi.Name);
                                            string x = Edit(mdbelement.GetValue(PostProcess.mdbscrub.mdb, null).ToString(), modifycmd, exec);
                                            mdbelement.SetValue(PostProcess.mdbscrub.mdb, x, null);
                                            found = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if (!found)
                        {
                            // Fixed names for values that live outside the element stores. Start
                            // and stop edits set m_istime for the duration of this command.
                            switch (modify_element)
                            {
                                case "index_showsplit":
                                    m_indexshowsplit = Edit(m_indexshowsplit, modifycmd, exec);
                                    break;
                                case "index_urlshow":
                                    m_urlshow = Edit(m_urlshow, modifycmd, exec);
                                    break;
                                case "index_urlsubdetail":
                                    m_indexurlsubdetail = Edit(m_indexurlsubdetail, modifycmd, exec);
                                    break;
                                case "index_start":
                                    m_istime = true;
                                    m_start = Edit(m_start, modifycmd, exec);
                                    break;
                                case "index_stop":
                                    m_istime = true;
                                    m_stop = Edit(m_stop, modifycmd, exec);
                                    break;
                                case "index_duration":
                                    m_duration = Edit(m_duration, modifycmd, exec);
                                    break;
                                case "index_site_channel":
                                    m_indexsitechannel = Edit(m_indexsitechannel, modifycmd, exec);
                                    break;
                                case "index_site_id":
                                    m_indexsiteid = Edit(m_indexsiteid, modifycmd, exec);
                                    break;
                                case "index_urlchannellogo":
                                    m_urlchannellogo = Edit(m_urlchannellogo, modifycmd, exec);
                                    break;
                                case "index_date":
                                    m_date = Edit(m_date, modifycmd, exec);
                                    break;
                                // A non-empty variable element is also written to the channel
                                // unless next is set.
                                case "index_variable_element":
                                    m_indexvariableelement = Edit(m_indexvariableelement, modifycmd, exec);
                                    //111201 put this in for changing the variableelement
                                    if (!next)
                                        if (m_indexvariableelement != "")
                                            this.ChannelToUpdate.VariableElement = m_indexvariableelement;
                                    break;
                                case "url_index":
                                    m_urlindex = Edit(m_urlindex, modifycmd, exec);
                                    break;
                                case "stop":
                                    m_istime = true;
                                    m_stopalternative = Edit(m_stopalternative, modifycmd, exec);
                                    break;
                                case "duration":
                                    m_durationalternative = Edit(m_durationalternative, modifycmd, exec);
                                    break;
                                case "start":
                                    m_istime = true;
                                    m_startalternative = Edit(m_startalternative, modifycmd, exec);
                                    break;
                                case "urlsubdetail":
                                    m_urlsubdetail = Edit(m_urlsubdetail, modifycmd, exec);
                                    break;
                                case "sort_by":
                                    m_sort_by = Edit(m_sort_by, modifycmd, exec);
                                    break;
                                //120809 added for mdb scrubbing
                                case "url_primarysearch":
                                    // The url and mdb cases write to PostProcess.mdbscrub, which
                                    // must be set whenever such commands run.
                                    PostProcess.mdbscrub.UrlPrimary = Edit(PostProcess.mdbscrub.UrlPrimary, modifycmd, exec);
                                    break;
                                case "url_mdb_p1":
                                    PostProcess.mdbscrub.UrlP1 = Edit(PostProcess.mdbscrub.UrlP1, modifycmd, exec);
                                    break;
                                case "url_mdb_p2":
                                    PostProcess.mdbscrub.UrlP2 = Edit(PostProcess.mdbscrub.UrlP2, modifycmd, exec);
                                    break;
                                case "url_mdb_p3":
                                    PostProcess.mdbscrub.UrlP3 = Edit(PostProcess.mdbscrub.UrlP3, modifycmd, exec);
                                    break;
                                case "url_mdb_p4":
                                    PostProcess.mdbscrub.UrlP4 = Edit(PostProcess.mdbscrub.UrlP4, modifycmd, exec);
                                    break;
                                case "url_mdb_p5":
                                    PostProcess.mdbscrub.UrlP5 = Edit(PostProcess.mdbscrub.UrlP5, modifycmd, exec);
                                    break;
                                case "url_mdb_p6":
                                    PostProcess.mdbscrub.UrlP6 = Edit(PostProcess.mdbscrub.UrlP6, modifycmd, exec);
                                    break;
                                case "mdb_show_id":
                                    PostProcess.mdbscrub.ShowId = Edit(PostProcess.mdbscrub.ShowId, modifycmd, exec);
                                    break;
                                case "mdb_variableelement":
                                case "mdb_variable_element":
                                    PostProcess.mdbscrub.MdbVariableElement = Edit(PostProcess.mdbscrub.MdbVariableElement, modifycmd, exec);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                // Loop control runs after every command while a loop is active. The condition is
                // re-evaluated only on the loop line itself; the body's commands reuse that
                // result.
                if (IsLoop)
                {
                    if (cmd.StartsWith("loop"))
                    {
                        string bu = this.PreConditionals(loopcondition);
                        if (isdebugloop)
                            FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "     Loop condition: " + bu, true, FENRIREL.Common.Log.OutputType.All);

                        // each conditions go to EvaluateEach with the pass count and cap; other
                        // conditions go through EvaluateModify like a normal condition.
                        if (!bu.StartsWith("each"))
                            EvaluateLoop = this.EvaluateModify("", this.PreConditionals(loopcondition), debug || isdebugloop);
                        else
                            EvaluateLoop = this.EvaluateEach(bu, Loopindex, MaxRepeat, debug || isdebugloop);
                    }
                    // While the condition holds and fewer than MaxRepeat passes have run, reaching
                    // the body's last command rewinds the key.
                    if ((EvaluateLoop) && (Loopindex < MaxRepeat))
                    {
                        if (key == restartindex)
                        {
                            // Example: a loop at key 3 with a body of 2 has restartindex 5. key
                            // becomes 5 - 3 = 2, and the for increment brings it back to 3, the
                            // loop line, which re-evaluates the condition. With max=3 and a
                            // condition that stays true, the body runs three times.
                            key = key - (targetindexvalue + 1);
                            Loopindex++;
                        }
                    }
                    else
                    {
                        if (isdebugloop)
                        {
                            if ((EvaluateLoop) && (Loopindex >= MaxRepeat))
                                FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, "index of value max = " + MaxRepeat + " reached", true, FENRIREL.Common.Log.OutputType.All);
                            FENRIREL.Common.Log.LogLine(FENRIREL.Common.Log.Lvl.Debug, @"Loop end", true, FENRIREL.Common.Log.OutputType.All);
                        }
                        // Ending the loop resets its state and sets key to the body's last
                        // command, so the increment continues after the body. When the condition
                        // fails on the loop line itself, the body is skipped entirely.
                        IsLoop = false;
                        Loopindex = 0;
                        key = restartindex;
                    }
                }

            }//for loop counter
        }//end scrub function

    }

}
