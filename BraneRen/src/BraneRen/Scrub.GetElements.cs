/*
 * Cuts values out of a page's HTML by a list of filter strings and returns them joined by '|', and
 * keeps the per-show timing state whose day can be taken from the index page. GetElements sends
 * filters marked regex to GrebElements. Otherwise it reads the filters by position, splits the
 * page into blocks and the blocks into elements, and keeps elements by the index and
 * include/exclude rules that IncludeExclude works out. It then shapes the result as single, multi
 * or url, and applies the separator and max arguments last, on that joined text. Times must be
 * built with the date-and-channel constructor before GetDate is called, because GetDate relies on
 * the site culture, site clock and force flag set there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;
using FENRIREL.Common;
using System.Reflection;

namespace BraneRen
{
    partial class Scrub
    {
        public partial class Times
        {
            /// <summary>
            /// The day the schedule is built for: set by the constructor and replaced in GetDate
            /// only when the index page gives a different day and 'force' is set.
            /// </summary>
            private DateTime m_date;
            private DateTime m_start;
            private DateTime m_stop;
            private DateTime m_prevstart;
            private DateTime m_prevstop;
            private bool m_crap;
            private string m_strcrap;
            private bool m_last;
            private int m_n;
            private string m_logstart;
            private bool m_stopfromdetail;
            private bool m_startfromdetail;
            private bool m_startonly;
            /// <summary>
            /// Current time in the site's own time zone, captured once at construction; GetDate
            /// compares the index page's day against this, not against the local machine clock.
            /// </summary>
            private DateTime SiteTime;
            private DateTime NextStart;
            private DateTime NextStop;
            private TimeSpan Duration;
            private bool NextDay;
            /// <summary>
            /// Set by GetDate once a date string has been scrubbed from the index page.
            /// </summary>
            private bool DateFromIndex;
            private bool FirstShowNow;
            /// <summary>
            /// Number of days the constructor moves the schedule date back.
            /// </summary>
            private int FirstDay;
            /// <summary>
            /// Becomes 1 in GetDate when the index page supplied a date; stays 0 otherwise.
            /// </summary>
            private int IndexDay;
            private int DayStopAlternative;
            /// <summary>
            /// True only when the first index_date setting contains "force"; lets GetDate accept an
            /// index date other than the site's today instead of stopping.
            /// </summary>
            private bool ForceDate;
            private bool StartHasDate;
            private bool StopHasDate;
            private CultureInfo CiSite;
            private CultureInfo C;
            private string StartPattern;
            private string StopPattern;
            private bool DebugStartPattern;
            private bool DebugStopPattern;
            public DateTime Date { get { return m_date; } }
            public DateTime Start { get { return m_start; } set { m_start = value; } }
            public DateTime Stop { get { return m_stop; } set { m_stop = value; } }
            public DateTime PrevStart { get { return m_prevstart; } }
            public DateTime PrevStop { get { return m_prevstop; } }
            public bool Crap { get { return m_crap; } }
            public string strCrap { get { return m_strcrap; } }
            public bool Last { get { return m_last; } }
            public int N
            {
                get { return m_n; }
                set { m_n = value; }
            }
            public string LogStart { get { return m_logstart; } }
            public bool StopFromDetail { get { return m_stopfromdetail; } }
            public bool StartFromDetail { get { return m_startfromdetail; } }
            public bool StartOnly { get { return m_startonly; } }

            /// <summary>
            /// Leaves every field at its default except m_strcrap, so the site culture, site time
            /// and patterns stay unset.
            /// </summary>
            public Times()
            {
                m_strcrap = "";
            }

            /// <summary>
            /// Copies the channel's scrub settings into fields so later calls on this object need
            /// no further access to the channel.
            /// </summary>
            public Times(DateTime date, ChannelToUpdate chtu)
            {
                FirstDay = chtu.ScrubStrings.FirstDay; // normally 0
                // The time of day is dropped and FirstDay days are subtracted; with FirstDay 1,
                // the schedule date becomes the day before the given date, at midnight.
                m_date = date.Date.Add(TimeSpan.FromDays(-FirstDay));
                // Start and stop both begin at the schedule day's midnight until real times are
                // parsed.
                m_start = m_date;
                m_stop = m_date;
                // Only a FirstShow setting of -1 turns this flag on; 0 and any other value leave
                // it false.
                FirstShowNow = (chtu.ScrubStrings.FirstShow == -1); // minus 1 old, FirstShow 0, New: -1
                // The site's zone object converts the current UTC time, so SiteTime follows the
                // site's day boundary.
                SiteTime = chtu.ScrubStrings.Zone.ConvertToLocal(DateTime.UtcNow);
                // When no index_date setting exists, ForceDate keeps its default of false.
                if (chtu.ScrubStrings.IndexDate != null) ForceDate = chtu.ScrubStrings.IndexDate[0].Contains("force");
                CiSite = chtu.ScrubStrings.SiteIniCultureInfo;
                IndexDay = 0;
                DayStopAlternative = 0;
                m_stopfromdetail = false;
                m_startfromdetail = false;
                m_startonly = true;
                m_strcrap = "";
                StartPattern = chtu.ScrubStrings.StartPattern;
                DebugStartPattern = chtu.ScrubStrings.DebugStartPattern;
                StopPattern = chtu.ScrubStrings.StopPattern;
                DebugStopPattern = chtu.ScrubStrings.DebugStopPattern;
            }

            /// <summary>
            /// Takes the date from the index page when one was scrubbed, checks it against the
            /// site's today, and either adopts it, when forced, or ends the program.
            /// </summary>
            public void GetDate(Scrub s, ChannelToUpdate chtu)
            {

                // An empty scrubbed date leaves m_date, DateFromIndex and IndexDay untouched.
                if (s.Date != "")
                {
                    // Only the text before the first '|' is converted, read with the site's
                    // culture under the "index_date" label.
                    DateTime date = Convert2Time(s.Date.Split('|')[0], CiSite, "index_date", chtu);
                    // Adding "debug" to the first index_date setting logs the culture, the raw
                    // string and the converted date.
                    if (chtu.ScrubStrings.IndexDate[0].Contains("debug"))
                    {
                        Log.LogLine(Log.Lvl.Debug, "date conversion with cultureinfo : " + CiSite, true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Debug, "date string scrubbed  : " + s.Date.Split('|')[0], true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Debug, "date after conversion : " + date.ToShortDateString(), true, Log.OutputType.All);
                    }
                    DateFromIndex = true;
                    IndexDay = 1;
                    // Only the calendar day is compared; times of day are ignored on both sides.
                    if (date.Date != SiteTime.Date)
                    {
                        if (!ForceDate)
                        {
                            Log.LogLine(Log.Lvl.Debug, "grabbing stopped!", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "Wrong date in indexpage, grabbing stopped", true, Log.OutputType.All);
                            Utils.Wait(5);
                            // Exits the whole process with code 1 after a five-unit wait, so no
                            // later channel is grabbed either.
                            System.Environment.Exit(1);
                            return;
                        }
                        else
                        {
                            Log.LogLine(Log.Lvl.Debug, "index_date 'force' option detected", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "date in index " + date.ToShortDateString() + " differs from 'today'", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "date of first show = " + date.ToShortDateString(), true, Log.OutputType.All);
                            // With 'force', the index date replaces the constructor's date,
                            // including whatever FirstDay shift was applied there.
                            m_date = date;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// from the remote html source (html) the elements are grabbed according to the filters given 
        /// starting at the fromstring.
        /// </summary>
        public string GetElements(string from, string[] filters, bool fromscrub = true)
        {
            // Calls from the scrub clear the shared debug flag each time, so it is set again only
            // by a "debug" argument in this filter.
            if (fromscrub)
            {
                debug = false;
            }
            // Log output follows the debug flag as it stands now; a "debug" argument found later
            // sets debug but does not touch Log.Enable.
            Log.Enable = debug;
            // A null page gives an empty result at once, before any filter is read.
            if (from == null)
            {
                return "";
            }
            StringBuilder Elements = new StringBuilder("");
            // With null filters or fewer than two entries, nothing is grabbed and the empty
            // builder is returned.
            if ((filters != null) && (filters.Length > 1))
            {
                // Any "regex" text in the first entry sends the whole job to GrebElements, and
                // none of the positional logic below runs.
                if (filters[0].Contains("regex"))
                {
                    Elements = GrebElements(from, filters, fromscrub);
                }
                else
                {
                    string[] html_separated = { "" };
                    string[] items_separated = null;
                    StringSplitOptions sso = StringSplitOptions.None;
                    char[] Separators = { '|' };
                    // The type is the text before the first '(' with spaces trimmed;
                    // "multi(max=3)" gives "multi".
                    string arShowName = filters[0].Split('(')[0].Trim();
                    int extra = 0;
                    string sName = "";
                    string big_str = "";
                    string es_str = "";
                    string ee_str = "";
                    string be_str = "";
                    // get filters
                    string heads_string = "";
                    // Only the url type takes a head string at filters[1]; extra then becomes 1
                    // and every later filter moves one place to the right.
                    if (arShowName == "url")
                    {
                        heads_string = filters[1];
                        // Placeholders are replaced with the current variable element and, through
                        // reflection, with each RW_GlobalElements property value read from
                        // ChannelToUpdate.Globals.
                        heads_string = heads_string.Replace("'index_variable_element'", ChannelToUpdate.VariableElement);
                        foreach (PropertyInfo s in typeof(RW_GlobalElements).GetProperties())
                        {
                            heads_string = heads_string.Replace("'global_" + s.Name + "'", s.GetValue(ChannelToUpdate.Globals, null).ToString());
                        }
                        // From here extra counts the entries already used after filters[0].
                        extra++;
                    }
                    // This rewrites the caller's array in place, so it leaves \n, \t, \r and \b as
                    // real characters; heads_string was copied before this loop and keeps them as
                    // written.
                    for (int i = 0; i < filters.Length; i++)
                        if (filters[i].Contains(@"\"))
                        {
                            filters[i] = filters[i].Replace(@"\n", "\n");  //replace escaped chars by their real char
                            filters[i] = filters[i].Replace(@"\t", "\t");
                            filters[i] = filters[i].Replace(@"\r", "\r");
                            filters[i] = filters[i].Replace(@"\b", "\b");
                        }
                    // Always true at this point, since fewer than two filters returned earlier.
                    if (filters.Length > 0)
                    {
                        //scrub arguments general filter options
                        sName = filters[0];
                        sName = sName.Replace("'index_variable_element'", ChannelToUpdate.VariableElement);
                        foreach (PropertyInfo s in typeof(RW_GlobalElements).GetProperties())
                        {
                            sName = sName.Replace("'global_" + s.Name + "'", s.GetValue(ChannelToUpdate.Globals, null).ToString());
                        }
                    }
                    // Each following part takes the next position if present: for multi, [1] block
                    // start, [2] element start, [3] element end, [4] block end; for url each
                    // shifts by one. An absent part is set to null.
                    if (filters.Length > extra + 1)
                    {
                        //big_head_string
                        big_str = filters[extra + 1];
                        big_str = big_str.Replace("'index_variable_element'", ChannelToUpdate.VariableElement);
                        foreach (PropertyInfo s in typeof(RW_GlobalElements).GetProperties())
                        {
                            big_str = big_str.Replace("'global_" + s.Name + "'", s.GetValue(ChannelToUpdate.Globals, null).ToString());
                        }
                        extra++;
                    }
                    else
                    {
                        // A null block start is still passed to the page split below.
                        big_str = null;
                    }
                    if (filters.Length > extra + 1)
                    {
                        //es
                        es_str = filters[extra + 1];
                        es_str = es_str.Replace("'index_variable_element'", ChannelToUpdate.VariableElement);
                        foreach (PropertyInfo s in typeof(RW_GlobalElements).GetProperties())
                        {
                            es_str = es_str.Replace("'global_" + s.Name + "'", s.GetValue(ChannelToUpdate.Globals, null).ToString());
                        }
                        extra++;
                    }
                    else
                    {
                        es_str = null;
                    }
                    if (filters.Length > extra + 1)
                    {
                        //ee
                        ee_str = filters[extra + 1];
                        ee_str = ee_str.Replace("'index_variable_element'", ChannelToUpdate.VariableElement);
                        foreach (PropertyInfo s in typeof(RW_GlobalElements).GetProperties())
                        {
                            ee_str = ee_str.Replace("'global_" + s.Name + "'", s.GetValue(ChannelToUpdate.Globals, null).ToString());
                        }
                        extra++;
                    }
                    else
                    {
                        ee_str = null;
                    }
                    if (filters.Length > extra + 1)
                    {
                        //be_string
                        be_str = filters[extra + 1];
                        be_str = be_str.Replace("'index_variable_element'", ChannelToUpdate.VariableElement);
                        foreach (PropertyInfo s in typeof(RW_GlobalElements).GetProperties())
                        {
                            be_str = be_str.Replace("'global_" + s.Name + "'", s.GetValue(ChannelToUpdate.Globals, null).ToString());
                        }
                        extra++;
                    }
                    else
                    {
                        be_str = null;
                    }
                    // log the scrub components
                    if (sName.Contains("debug") || (debug && !Silent))
                    {
                        // For scrub calls a "debug" argument turns debugging on; from the string
                        // composer it only logs one line here.
                        if (fromscrub)
                        {
                            debug = true;
                            // "debug.N)" limits debugging: the number between "debug." and ")" is
                            // parsed, so "debug.2)" gives 2.
                            if (sName.Contains("debug."))
                            {
                                int debindex = Convert.ToInt32(Utils.ConvertToDouble(sName.Split(new string[] { "debug.", ")" }, StringSplitOptions.None)[1]));
                                // When this is an index scrub and the number differs from n,
                                // debugging is turned back off for this call.
                                if (IndexScrub == true && debindex != n)
                                {
                                    debug = false;
                                }
                            }
                            if (debug)
                            {
                                Log.LogLine(Log.Lvl.Debug, "Debugging information SiteIni", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "Element:  " + ElementName.ToUpper(), true, Log.OutputType.All);
                            }
                        }
                        else
                        {
                            Log.LogLine(Log.Lvl.Debug, "Start Scrub inside string composer", true, Log.OutputType.All);
                        }
                        if (debug)
                        {
                            Log.LogLine(Log.Lvl.Debug, "html source written to : " + HtmlSource, true, Log.OutputType.All);
                        }
                        // The page is written even when debugging was turned off above, as long as
                        // a path is set.
                        if (HtmlSource != null)
                        {
                            // Deleting first means the append-mode writer leaves the file holding
                            // only this page, in the first configured encoding.
                            File.Delete(HtmlSource);
                            StreamWriter file_html = new System.IO.StreamWriter(HtmlSource, true, encoder[0]);
                            using (file_html)
                            {
                                file_html.Write(from);
                                file_html.Flush();
                                file_html.Close();
                            }
                        }
                        if (debug)
                        {
                            Log.LogLine(Log.Lvl.Debug, "scrub strings:", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "     type & arguments : " + sName, true, Log.OutputType.All);
                            if (heads_string != "")
                            {
                                Log.LogLine(Log.Lvl.Debug, "     headstring       : " + heads_string, true, Log.OutputType.All);
                            }
                            if (big_str != null)
                            {
                                Log.LogLine(Log.Lvl.Debug, "     blockstart   (bs): " + big_str, true, Log.OutputType.All);
                            }
                            if (es_str != null)
                            {
                                Log.LogLine(Log.Lvl.Debug, "     elementstart (es): " + es_str, true, Log.OutputType.All);
                            }
                            if (ee_str != null)
                            {
                                Log.LogLine(Log.Lvl.Debug, "     elementend   (ee): " + ee_str, true, Log.OutputType.All);
                            }
                            if (be_str != null)
                            {
                                Log.LogLine(Log.Lvl.Debug, "     blockend     (be): " + be_str, true, Log.OutputType.All);
                            }
                        }
                    }
                    // parse the elements
                    // split into big blocks
                    html_separated = from.Split(new string[] { big_str }, sso);
                    // Text before the first block start is not a block, so normally block 0 is
                    // skipped; with an empty block start, block 0 counts too.
                    int start_from = 1;
                    if (big_str == "")
                    {
                        start_from = 0;
                    }
                    // Each counted block is cut at its first block end and the block end is added
                    // back, so trailing page text after it is dropped.
                    for (int j = start_from; j < html_separated.Length; j++)
                    {
                        if (be_str != null)
                        {
                            // A block without the block end keeps all its text plus an added copy
                            // of the block end.
                            html_separated[j] = html_separated[j].Split(new string[] { be_str }, sso)[0] + be_str;
                        }
                    }
                    // select blocks
                    html_separated = SelectBlocks(html_separated, sName, start_from);
                    // split into elements
                    if ((es_str != null) && (es_str != ""))
                    {   
                        //evaluate subblocks and remove those that not contain es, but do not remove first
                        int count = 1; 
                        // Index 0 is always kept; count starts at 1 for it and adds every later
                        // block that holds the element start.
                        for (int i = 1; i < html_separated.Length; i++)
                        {
                            if (html_separated[i].Contains(es_str))
                            {
                                  count++;
                            }
                        }
                        // The second pass copies the same blocks in order, so [pre, A, B, C] with
                        // only A and C holding the element start becomes [pre, A, C].
                        items_separated = new string[count]; 
                        count = 1; 
                        // Block 0 is kept unchecked even when start_from is 0 and it would be used
                        // as a real block.
                        items_separated[0] = html_separated[0];
                        for (int i = 1; i < html_separated.Length; i++)
                        {
                            if (html_separated[i].Contains(es_str))
                            {
                                items_separated[count] = html_separated[i];
                                count++;
                            }
                        }
                    }
                    else
                    {
                        // With no element start, every selected block goes on unfiltered.
                        items_separated = html_separated;
                    }
                    // If no counted block is left, nothing is grabbed and only the debug message
                    // at the end is written.
                    if (items_separated.Length > start_from)
                    {
                        /* at least one subblock should contain es_str */
                        string[] items_separated_temp = new string[items_separated.Length - start_from];
                        // With an element start, each block is split on it and its pieces are
                        // rejoined with '|' as elements; without one, each block is copied whole.
                        if (es_str != null && es_str != "")
                        {
                            // Slot i-1 is filled from block i-1+start_from, so every block from
                            // start_from on is split, whether start_from is 0 or 1.
                            for (int i = 1; i < items_separated.Length + 1 - start_from; i++)  //index below start_from always empty
                            {
                                string[] items_separated_ = null;
                                try
                                {
                                    // Piece 0 is the text before the first element start and is
                                    // never used, hence j starts at 1.
                                    items_separated_ = items_separated[i - 1 + start_from].Split(new string[] { es_str }, sso);
                                    for (int j = 1; j < items_separated_.Length; j++)
                                    {
                                        // A piece that holds the element end, or any piece when no
                                        // element end is set, starts a new element:
                                        // "<li>a</li><li>b</li>" split on "<li>" gives "a</li>"
                                        // and "b</li>", so the slot becomes "|a</li>|b</li>".
                                        if (ee_str == null || items_separated_[j].Contains(ee_str))
                                        {
                                            // The slot starts out null; concatenating null in C#
                                            // acts as an empty string, so the first element simply
                                            // gets a leading '|'.
                                            items_separated_temp[i - 1] = items_separated_temp[i - 1] + "|" + items_separated_[j];
                                        }
                                        else
                                        {
                                            // A piece without the element end is joined to the
                                            // element before it with no '|', followed by the
                                            // element start that the split removed.
                                            items_separated_temp[i - 1] = items_separated_temp[i - 1] + items_separated_[j] + es_str;
                                        }
                                    }
                                    // The leading '|' is stripped so "|a</li>|b</li>" becomes
                                    // "a</li>|b</li>".
                                    if (items_separated_temp[i - 1].StartsWith("|"))
                                    {
                                        items_separated_temp[i - 1] = items_separated_temp[i - 1].Substring(1);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        else
                        {
                            // Slot 0 always holds the first counted block, whether start_from is 0
                            // or 1.
                            for (int i = start_from; i < items_separated.Length; i++)
                            {
                                items_separated_temp[i - start_from] = items_separated[i];
                            }
                        }
                        // log the scrub components
                        if (debug && !Silent)
                        {
                            Log.LogLine(Log.Lvl.Debug, "", true, Log.OutputType.All);
                            // The count logged is the array length minus one, because index 0 is
                            // the text before the first block.
                            Log.LogLine(Log.Lvl.Debug, "Separated html block(s), number of blocks = " + (items_separated.Length - 1).ToString(), true, Log.OutputType.All);
                            for (int i = 1; i < items_separated.Length; i++)
                            {
                                Log.LogLine(Log.Lvl.Debug, "----------begin--block----------", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, items_separated[i], true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "----------end----block----------", true, Log.OutputType.All);
                            }
                            Log.LogLine(Log.Lvl.Debug, "", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "Separated Element(s) (es) applied", true, Log.OutputType.All);
                            for (int j = 0; j < items_separated_temp.Length; j++)
                            {
                                Log.LogLine(Log.Lvl.Debug, "----------begin--element----------", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, items_separated_temp[j], true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "----------end----element----------", true, Log.OutputType.All);


                            }
                        }
                        // split into elements, first split on ee to remove it
                        string first = ""; string[] Arguments = new string[1];
                        // Without a max argument, or when its value does not parse, the limit is
                        // 1000 elements.
                        bool max = false; int maxr = 1000;
                        if (sName.Contains("max="))
                        {
                            max = true;
                            Arguments[0] = "max=";
                            // The text after "max=" has ')' removed and is cut at the first space:
                            // "multi(max=3) x" gives "3".
                            if (!Int32.TryParse(sName.Split(Arguments, StringSplitOptions.None)[1].Replace(")", "").Split(' ')[0], out maxr))
                            {
                                maxr = 1000;
                            }
                            if (debug && !Silent)
                            {
                                Log.LogLine(Log.Lvl.Debug, "", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "Argument -max- , value = " + maxr, true, Log.OutputType.All);
                            }
                        }
                        // If the first slot was never filled, no element filtering, output type,
                        // separator or max is applied and the result stays empty.
                        if (items_separated_temp[0] != null)
                        {
                            for (int i = 0; i < items_separated_temp.Length; i++)
                            {
                                // Each block is split on '|' into its candidate elements and its
                                // slot is cleared to be rebuilt from the kept ones.
                                string[] subitems_separated = items_separated_temp[i].Split(Separators);
                                items_separated_temp[i] = "";
                                if (debug && !Silent)
                                {
                                    Log.LogLine(Log.Lvl.Debug, "", true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Debug, "Separated Element(s) (es) and (ee) applied of block " + i, true, Log.OutputType.All);
                                    // This shares the same array rather than making a copy, so the
                                    // element-end trimming done for logging also changes
                                    // subitems_separated.
                                    string[] subitems_separated_tempout = subitems_separated;
                                    for (int k = 0; k < subitems_separated.Length; k++)
                                    {
                                        try
                                        {
                                            // Everything from the first element end on is dropped
                                            // and the rest trimmed; a failed split is ignored and
                                            // the piece is logged as it is.
                                            subitems_separated_tempout[k] = subitems_separated[k].Split(new string[] { ee_str }, sso)[0].Replace(ee_str, "").Trim();
                                        }
                                        catch
                                        {
                                        }
                                        Log.LogLine(Log.Lvl.Debug, "----------begin--element----------", true, Log.OutputType.All);
                                        Log.LogLine(Log.Lvl.Debug, subitems_separated_tempout[k], true, Log.OutputType.All);
                                        Log.LogLine(Log.Lvl.Debug, "----------end----element----------", true, Log.OutputType.All);
                                    }
                                }
                                // The first pass tells IncludeExclude it is the first loop; if it
                                // reports both include and exclude, a second pass runs on the
                                // result.
                                bool FirstLoop = true;
                                bool LoopToBoth = false;
                                do
                                {
                                    // A second pass re-splits the string the first pass just built
                                    // instead of the original pieces.
                                    if (LoopToBoth) 
                                    {
                                        subitems_separated = items_separated_temp[i].Split(Separators);
                                    }
                                    // IncludeExclude works out, from the arguments and the element
                                    // count, the index range to keep, the index bounds and single
                                    // index to exclude, and the match texts.
                                    IncludeExclude ie = new IncludeExclude(sName, subitems_separated.Length, "es&ee", FirstLoop, Silent, debug);
                                    items_separated_temp[i] = "";
                                    // Only indexes from MinEl up to but not including MaxEl are
                                    // considered.
                                    for (int j = ie.MinEl; j < ie.MaxEl; j++)
                                    {
                                        // Indexes below ExcBelow or at or above ExcAbove are
                                        // dropped, and ExcAbs counts from 1, so ExcAbs 3 drops
                                        // index 2.
                                        if ((j >= ie.ExcBelow) && (j < ie.ExcAbove) && (j != ie.ExcAbs - 1))
                                        {
                                            if (ee_str != "")
                                            {
                                                try
                                                {
                                                    // Each kept element is cut at its first element end
                                                    // and trimmed, turning "a</li>" into "a"; a failed
                                                    // split is ignored.
                                                    subitems_separated[j] = subitems_separated[j].Split(new string[] { ee_str }, sso)[0].Replace(ee_str, "").Trim();
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            bool FillString = true;
                                            // Exclude drops an element when any match text is
                                            // contained in it.
                                            if (ie.exclude)
                                            {
                                                if (ie.ToMatchArray != null)
                                                    foreach (string ete in ie.ToMatchArray)
                                                    {
                                                        if (Utils.Match(subitems_separated[j], ete, "contains")) FillString = false;
                                                    }
                                            }
                                            // Include keeps only elements containing at least one
                                            // match text; if both flags are set in one pass,
                                            // include decides.
                                            if (ie.include)
                                            {
                                                if (ie.ToMatchArray != null)
                                                {
                                                    FillString = false;  // exclude all the rest
                                                    foreach (string ete in ie.ToMatchArray)
                                                    {
                                                        if (Utils.Match(subitems_separated[j], ete, "contains")) FillString = true;
                                                    }
                                                }
                                            }
                                            if (FillString)
                                            {
                                                // Kept elements are rejoined with '|', with no
                                                // separator before the first one.
                                                if (items_separated_temp[i] == "")
                                                {
                                                    items_separated_temp[i] = subitems_separated[j];
                                                    // The first kept element of block 0 is remembered
                                                    // for the single type.
                                                    if (i == 0)
                                                    {
                                                        first = subitems_separated[j];
                                                    }
                                                }
                                                else
                                                {
                                                    items_separated_temp[i] = items_separated_temp[i] + "|" + subitems_separated[j];
                                                }
                                            }
                                        }
                                    }
                                    // Every slot, not just the current one, is given a leading '|'
                                    // unless it has one; an empty slot becomes "|", and blocks
                                    // processed later and second passes see an empty string as
                                    // their first element after the split.
                                    int blockindex = 0;
                                    foreach (string s in items_separated_temp)
                                    {
                                        if (!s.StartsWith("|"))
                                        {
                                            items_separated_temp[blockindex] = "|" + s;
                                        }
                                        blockindex++;
                                    }
                                    // log the scrub components
                                    if (debug && !Silent)
                                    {
                                        if ((ie.include) || (ie.exclude))
                                        {
                                            // The log splits on '|' again, so the leading empty
                                            // element shows as an empty entry.
                                            string[] subitems_separated2 = items_separated_temp[i].Split('|');
                                            Log.LogLine(Log.Lvl.Debug, "", true, Log.OutputType.All);
                                            Log.LogLine(Log.Lvl.Debug, "Separated Element(s) arguments include and exclude applied of block " + i, true, Log.OutputType.All);
                                            for (int k = 0; k < subitems_separated2.Length; k++)
                                            {
                                                Log.LogLine(Log.Lvl.Debug, "----------begin--element----------", true, Log.OutputType.All);
                                                Log.LogLine(Log.Lvl.Debug, subitems_separated2[k], true, Log.OutputType.All);
                                                Log.LogLine(Log.Lvl.Debug, "----------end----element----------", true, Log.OutputType.All);
                                            }
                                        }
                                    }
                                    // Repeats only when IncludeExclude reports both; the second
                                    // pass is built with FirstLoop false.
                                    LoopToBoth = ie.both;
                                    FirstLoop = false;
                                }
                                while (LoopToBoth);
                            }
                            // Each output type builds Elements from the filtered blocks; a type
                            // other than single, multi or url leaves Elements empty.
                            if (items_separated_temp.Length > 0)
                            {
                                //list single,multi,url I/O
                                switch (arShowName)
                                {
                                    // Single returns only the first kept element of the first
                                    // block, not a whole block.
                                    case "single":
                                        {
                                            Elements.Clear();
                                            Elements.Append(first);
                                        }
                                        break;
                                    case "multi":
                                        {
                                            // Blocks each start with '|', so "|a|b" and "|c" give
                                            // "|a|b|c", and removing the first character gives
                                            // "a|b|c".
                                            foreach (string s in items_separated_temp)
                                                Elements.Append(s);
                                            if (Elements.Length > 0 && Elements[0] == '|')
                                                Elements.Remove(0, 1);
                                        }
                                        break;
                                    case "url":
                                        {
                                            // Url uses only the first block, with its leading '|'
                                            // removed and all double quotes deleted, prefixed with
                                            // the head string; an empty first block leaves
                                            // Elements unchanged.
                                            if (items_separated_temp[0] != "")
                                            {
                                                if (items_separated_temp[0].StartsWith("|"))
                                                    items_separated_temp[0] = items_separated_temp[0].Substring(1);
                                                Elements.Clear();
                                                // If the first block has several kept elements, they
                                                // all stay in the url, joined by '|'.
                                                Elements.Append(heads_string + items_separated_temp[0].Replace("\"", ""));
                                            }
                                        }
                                        break;
                                }
                                // log the scrub components
                                if (debug && !Silent)
                                {
                                    Log.LogLine(Log.Lvl.Debug, "", true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Debug, "Elements , type " + arShowName + " applied", true, Log.OutputType.All);
                                    foreach (string s in Elements.ToString().Split(Separators))
                                    {
                                        Log.LogLine(Log.Lvl.Debug, "----------begin--element----------", true, Log.OutputType.All);
                                        Log.LogLine(Log.Lvl.Debug, s, true, Log.OutputType.All);
                                        Log.LogLine(Log.Lvl.Debug, "----------end----element----------", true, Log.OutputType.All);
                                    }
                                }
                                // scrub -separator- in list multi,url
                                if (sName.Contains("separator=\""))
                                {
                                    // The separator argument is read from after separator=" to the
                                    // last double quote in the rest of the type and arguments.
                                    Arguments[0] = "separator=\"";
                                    // For separator="," " and ") the rest is ," " and "), and the
                                    // next step cuts it to ," " and .
                                    string seps = sName.Split(Arguments, StringSplitOptions.None)[1];
                                    seps = seps.Substring(0, seps.LastIndexOf("\""));
                                    // An include or exclude argument after the separator is cut
                                    // away, together with everything from the last quote before
                                    // it.
                                    if (seps.Contains("include"))
                                    {
                                        seps = seps.Substring(0, seps.IndexOf("include"));
                                        seps = seps.Substring(0, seps.LastIndexOf("\""));
                                    }
                                    if (seps.Contains("exclude"))
                                    {
                                        seps = seps.Substring(0, seps.IndexOf("exclude"));
                                        seps = seps.Substring(0, seps.LastIndexOf("\""));
                                    }
                                    // Escaped ), |, {, " and ' are swapped for marker text so the
                                    // quote-based splits below cannot break them apart.
                                    seps = seps.Replace(@"\)", "!?curver!?");
                                    seps = seps.Replace(@"\|", "!??!");
                                    seps = seps.Replace(@"\{", "!?curll!?");
                                    seps = seps.Replace("\\\"", "!?double!?");
                                    seps = seps.Replace("\\'", "!?single!?");
                                    string[] sep = new string[1];
                                    // Several separators can be written as "a""b" or "a" "b"; the
                                    // first form is tried first, and a lone " " counts as a single
                                    // separator.
                                    if (seps.Contains("\"\""))
                                    {
                                        Arguments[0] = "\"\"";
                                        sep = seps.Split(Arguments, StringSplitOptions.None);
                                    }
                                    else if ((seps.Contains("\" \"")) && (seps != "\" \""))
                                    {
                                        // Splitting ," " and  on quote-space-quote gives the two
                                        // separators "," and " and ".
                                        Arguments[0] = "\" \"";
                                        sep = seps.Split(Arguments, StringSplitOptions.None);
                                    }
                                    else
                                    {
                                        // Without either form the whole text is one separator.
                                        sep[0] = seps;
                                    }
                                    foreach (string ss in sep)
                                    {
                                        // The markers are turned back into their characters before
                                        // use, except the marker for an escaped '|'.
                                        string Separators2 = ss.Replace("!?curver!?", @")").Replace("!?curll!?", @"{").Replace(@"!?double!?", "\"").Replace(@"!?single!?", "'");
                                        // Each occurrence of each separator in the joined result
                                        // becomes '|', so "a, b" with separator "," gives "a| b".
                                        Elements.Replace(Separators2, "|");
                                    }
                                    // The separator result is then filtered again, element by
                                    // element, with its own IncludeExclude in "separator" mode.
                                    string[] RemoveBlocks = Elements.ToString().Split(Separators);
                                    bool fl = true;
                                    bool lb = false;
                                    // log the scrub components
                                    do
                                    {
                                        // As with the element filter, a second pass re-splits the
                                        // text just built when both include and exclude apply.
                                        if (lb)
                                        {
                                            RemoveBlocks = Elements.ToString().Split(Separators);
                                        }
                                        // The count passed is the number of pieces after separator
                                        // replacement, so index arguments here refer to those
                                        // pieces.
                                        IncludeExclude ieb = new IncludeExclude(sName, RemoveBlocks.Length, "separator", fl, Silent, debug);
                                        Elements.Clear();
                                        // The same index bounds and ExcAbs rule as the element
                                        // filter decide which pieces are considered.
                                        for (int i = ieb.MinEl; i < ieb.MaxEl; i++)
                                        {
                                            if ((i >= ieb.ExcBelow) && (i < ieb.ExcAbove) && (i != ieb.ExcAbs - 1))
                                            {
                                                bool FillElement = true;
                                                if (ieb.exclude)
                                                {
                                                    if (ieb.ToMatchArray != null)
                                                        foreach (string ete in ieb.ToMatchArray)
                                                        {
                                                            // Exclude drops a piece containing any match text.
                                                            if (Utils.Match(RemoveBlocks[i], ete, "contains")) FillElement = false;
                                                        }
                                                }
                                                if (ieb.include)
                                                {
                                                    if (ieb.ToMatchArray != null)
                                                    {
                                                        // Include keeps only pieces containing at least one
                                                        // match text.
                                                        FillElement = false;  // exclude all the rest
                                                        foreach (string ete in ieb.ToMatchArray)
                                                        {
                                                            if (Utils.Match(RemoveBlocks[i], ete, "contains")) FillElement = true;
                                                        }
                                                    }
                                                }
                                                if (FillElement)
                                                {
                                                    // Kept pieces are joined with '|' and no leading
                                                    // separator.
                                                    if (Elements.Length == 0)
                                                    {
                                                        Elements.Append(RemoveBlocks[i]);
                                                    }
                                                    else
                                                    {
                                                        Elements.Append('|').Append(RemoveBlocks[i]);
                                                    }
                                                }
                                            }
                                        }
                                        if (debug && !Silent)
                                        {
                                            // The log shows the separator text with the markers
                                            // turned back, this time including '|'.
                                            string str_tmp = seps;
                                            str_tmp = str_tmp.Replace("!?curver!?", @")");
                                            str_tmp = str_tmp.Replace("!??!", @"|");
                                            str_tmp = str_tmp.Replace("!?curll!?", @"{");
                                            str_tmp = str_tmp.Replace("!?double!?", "\"");
                                            str_tmp = str_tmp.Replace("!?single!?", "'");
                                            Log.LogLine(Log.Lvl.Debug, "", true, Log.OutputType.All);
                                            Log.LogLine(Log.Lvl.Debug, "Elements , separator = " + str_tmp + " applied", true, Log.OutputType.All);
                                            foreach (string s in Elements.ToString().Split(Separators))
                                            {
                                                Log.LogLine(Log.Lvl.Debug, "----------begin--element----------", true, Log.OutputType.All);
                                                Log.LogLine(Log.Lvl.Debug, s, true, Log.OutputType.All);
                                                Log.LogLine(Log.Lvl.Debug, "----------end----element----------", true, Log.OutputType.All);
                                            }
                                        }
                                        // Only a report of both include and exclude causes another
                                        // pass.
                                        lb = ieb.both;
                                        fl = false;
                                    }
                                    while (lb);
                                }
                            }
                            // Max is applied last, after the output type and separators, and only
                            // when a max argument was present.
                            if (max)
                            {
                                // The current result is split on '|' to count its elements.
                                items_separated_temp = Elements.ToString().Split(Separators);
                                // A limit larger than the element count is lowered to that count,
                                // so "a|b" with max=5 keeps both.
                                if (items_separated_temp.Length < maxr)
                                {
                                    maxr = items_separated_temp.Length;
                                }
                                Elements.Clear();
                                // The first maxr elements are rejoined with '|': "a|b|c" with
                                // max=2 gives "a|b".
                                for (int k = 0; k < maxr; k++)
                                {
                                    if (Elements.Length == 0)
                                    {
                                        Elements.Append(items_separated_temp[k]);
                                    }
                                    else
                                    {
                                        Elements.Append('|').Append(items_separated_temp[k]);
                                    }
                                }
                                if (debug && !Silent)
                                {
                                    Log.LogLine(Log.Lvl.Debug, "", true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Debug, "Elements , max = " + maxr + "  applied", true, Log.OutputType.All);
                                    foreach (string s in Elements.ToString().Split(Separators))
                                    {
                                        Log.LogLine(Log.Lvl.Debug, s, true, Log.OutputType.All);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Nothing is grabbed when no block is left after selection; only this
                        // debug message is written.
                        if (debug && !Silent)
                        {
                            Log.LogLine(Log.Lvl.Debug, "", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Debug, "No Block with these separators", true, Log.OutputType.All);
                        }
                    }
                }
            }
            // return found elements
            return Elements.ToString();
        }
    }
}
