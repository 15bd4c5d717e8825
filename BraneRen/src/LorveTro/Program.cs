/*
 * Runs one grab job from the console. Main builds Config from a folder, which is either the single
 * argument or ConfigIniLogPath, and loads the existing guide through XmlSource. When grabbing is
 * requested, it walks config.Channels in order: for each channel it fetches the index pages with
 * their subpages, headers and robots check, and hands the collected text to UpdateChannel.
 * UpdateChannel scrubs that text show by show and merges each show into the XmlTarget as new,
 * changed, gap or repair; a channel with AsChannel set is copied from another channel by
 * UpdateAsChannel instead. The target is written after each channel rather than once at the end.
 * The static config, utils and summaries fields are shared by all methods, so Config must exist
 * before Utils and before any update runs. After the loop, a PostProcess object is built from the
 * post-process entries, per-site statistics are assembled into one data string for
 * Grab.UploadStatistics, and the run ends with a short final wait.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Reflection;

namespace LorveTro
{
    /// <summary>
    /// Holds the job-wide state in static fields. Main fills config and utils once. UpdateChannel,
    /// UpdateAsChannel and the statistics code then read them and add to summaries without
    /// receiving them as parameters, so none of those methods can run before Main has built config
    /// and utils.
    /// </summary>
    class Program
    {
        // authors
        public static String NameVersion;
        /// <summary>
        /// Author is shown in the console title and the banner, and it is passed to the Config
        /// constructor together with NameVersion and JobStart. The co-author value below is only
        /// printed in the banner.
        /// </summary>
        public static String Author = "Alex Sample";
        public static String CoAuthor = "Robin Tester";
        //
        static string os = Convert.ToString(Environment.OSVersion);

        /// <summary>
        /// Folder that holds the configuration file when no argument is given; an existing folder
        /// passed as the single argument replaces it for the rest of the run. The value ends with a
        /// separator, because the missing-cookie message appends a cookie file name to it directly.
        /// </summary>
        public static string ConfigIniLogPath = @"C:\ProgramData\PrideRa\LorveTro\";

        /// <summary>
        /// Fixed culture for every date and time text this class builds and then parses back. Texts
        /// made as dd/MM/yyyy HH:mm are read day first under en-GB whatever the machine culture is,
        /// and Version formats the revision with a dot as the decimal separator.
        /// </summary>
        public static CultureInfo CultureInside = CultureInfo.CreateSpecificCulture("en-GB");

        // the types
        public static Config config;
        /// <summary>
        /// Main creates Utils right after Config, because the Utils constructor takes the Config.
        /// The parameterless Utils is created only on the bad-folder path, where no Config exists
        /// and the object is used just to pause before the process exits.
        /// </summary>
        public static Utils utils;

        // timing
        public static DateTime JobStart = DateTime.Now;

        // status flags
        public static bool runninggrab = true;

        //summaries
        public static Summaries summaries = new Summaries();
        /// <summary>
        /// A separate SiteIniSummary instance. The per-site counters that Main and UpdateChannel
        /// set are looked up by site name in summaries.SiteIniSummaries, and that dictionary is
        /// what the statistics code walks at the end.
        /// </summary>
        public static SiteIniSummary siteinisummary = new SiteIniSummary();

        /// <summary>
        /// Accepts one meaningful argument, the configuration folder; with no arguments, or with
        /// two or more, the default folder is used. After a failed config or source read, control
        /// still reaches the post-process and statistics steps, because those steps sit outside the
        /// success branches.
        /// </summary>
        static void Main(string[] args)
        {
            // The version string is read first, because NameVersion is built from it and goes into
            // the console title, the banner and the Config constructor.
            string strVersion = Version();
            NameVersion = "LorveTro+Plus/w MDB & REX Postprocess -- version " + strVersion;
            Console.Title = NameVersion + " -- " + Author;
            Console.WriteLine("\n         " + NameVersion + "\n");
            Console.WriteLine("                           " + Author);
            Console.WriteLine("                         " + CoAuthor);
            Console.WriteLine("\n        many thanks to Chris Example and all the contributing users");
            Console.WriteLine("        ------------------------------------------------------------\n");

            // Exactly one argument counts as the folder. Any other count silently uses
            // ConfigIniLogPath and prints no warning.
            if (args.Length == 1)
            {
                // A missing trailing separator is added before the existence test, so the stored
                // folder can take a file name appended directly, as the cookie message below does.
                if (!args[0].EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    args[0] = args[0] + Path.DirectorySeparatorChar;
                }

                if (Directory.Exists(args[0]))
                {
                    // The argument replaces the default folder for the whole run, and Config is
                    // built from that same folder with the version, author and start time.
                    ConfigIniLogPath = args[0].ToString();
                    config = new Config(args[0].ToString(), NameVersion, Author, JobStart);
                    utils = new Utils(config, false);
                }
                else
                {
                    Console.WriteLine();
                    Console.WriteLine(args[0] + " doesn't exist!");
                    Console.WriteLine();
                    Console.WriteLine("correct the commandline parameter to match an existing path!");
                    Console.WriteLine();
                    Console.WriteLine("Excecution will stop!");
                    // No Config exists on this path, so the parameterless Utils serves only to
                    // pause with Wait(5), which keeps the message on screen before the process
                    // exits with code 1.
                    utils = new Utils();
                    utils.Wait(5);
                    Environment.Exit(1);
                }
            }
            else
            {
                config = new Config(ConfigIniLogPath, NameVersion, Author, JobStart);
                utils = new Utils(config, false);
            }
            // The OS text was captured once, when the class was initialized; the same text is also
            // sent with every site record in the statistics.
            utils.Log("\nrunning on " + os);

            // exit when config not read correct
            if (config.Pass == false)
            {
                // A failed Config read skips grabbing entirely. The exception text, when Config
                // kept one, goes only to the log, while the console just points the user to the
                // log file.
                utils.Log("\nerror while reading -- LorveTro++.config.xml -- check existance and/or format");
                if (config.Exception != null)
                {
                    utils.Log("exception details: " + config.Exception);
                }
                Console.WriteLine("error while reading - LorveTro++.config.xml - check existance and/or format");
                Console.WriteLine("read log file for details");
            }
            else
            {
                // class of xmltv source data from file
                XmlSource xSource = new XmlSource(config, utils);
                // When the source guide cannot be loaded, this branch grabs nothing and writes no
                // message of its own; execution goes straight on to the post-process and
                // statistics steps.
                if (xSource.Pass)
                {
                    // class of xmltv target data
                    XmlTarget xTarget = new XmlTarget(xSource.XSource, config);

                    // check for update (not per-post-process)
                    Boolean grab = false;
                    // When post-process entries are set, grabbing runs only if one of them
                    // contains "grab=true"; with no post-process, grabbing always runs.
                    if (config.PostProcess[0] != null)
                    {
                        // The loop does not stop at the first match. A single entry containing
                        // grab=true is enough to turn grabbing on, and entries without it are
                        // ignored here.
                        foreach (string pp in config.PostProcess)
                        {
                            if (pp.Contains("grab=true"))
                            {
                                grab = true;
                            }
                        }
                    }
                    else
                    {
                        grab = true;
                    }
                    if (grab)
                    {
                        // strmode feeds only the log and console lines. A non-empty config.Update
                        // is reported as one mode for all channels; an empty one is reported as a
                        // mode set per channel.
                        string strmode = "";
                        if (config.Update != "")
                        {
                            strmode = config.Update + " - for all channels";
                        }
                        else
                        {
                            strmode = "set per individual channel";
                        }

                        // config.Days counts days beyond today, so one is added for the reported
                        // day count: Days 0 is reported as one day, and Days 6 as seven days.
                        utils.Log("update requested for - " + config.Chans2Update + " - out of - " + config.Channels.Rows.Count + " - channels and for " + Convert.ToString(config.Days + 1) + " day(s)");
                        utils.Log("pdate mode " + strmode);
                        Console.WriteLine("\nupdate requested for - " + config.Chans2Update + " - out of - " + config.Channels.Rows.Count + " - channels for " + Convert.ToString(config.Days + 1) + " day(s)");
                        Console.WriteLine("update mode - " + strmode + "\n");

                        // In one-show-only mode, UpdateChannel keeps per day only the show running
                        // at config.TimeOneShowOnly. That time is printed here in short time
                        // format.
                        if (config.OneShowOnly)
                        {
                            utils.Log("one-show-only mode for show around " + config.TimeOneShowOnly.ToString("t"));
                            Console.Write("one-show-only mode for show around " + config.TimeOneShowOnly.ToString("t") + "\n");
                        }

                        // Legend for the progress letters written while grabbing: i for an index
                        // fetch, a dot for an unchanged or copied show, and c, g, r and n for the
                        // type letters that UpdateChannel gives to changed, gap, repair and new
                        // shows.
                        Console.Write("\n      i=index  .=same  c=change  g=gab  r=replace  n=new \n");
                        // A second Utils, created with its flag set to true, is used for the index
                        // and subpage logging below and is passed to SubPage. The main utils keeps
                        // the channel-level log lines.
                        Utils subpageutils = new Utils(config, true);

                        // Channels are handled one at a time, in the row order of config.Channels.
                        // c is the row index handed to ChannelToUpdate, and it also decides
                        // whether the channel delay applies.
                        for (int c = 0; c < config.Channels.Rows.Count; c++)
                        {
                            // ChannelToUpdate bundles the row's settings with the channel's
                            // existing document from the source. subpagescrub is the Scrub that
                            // builds the index urls, expands header placeholders and reads
                            // postdata values from the first subpage response.
                            ChannelToUpdate CU2 = new ChannelToUpdate(config, xSource.XChannels, c);
                            Scrub subpagescrub = new Scrub(config, CU2, false);
                            bool skip = false;
                            // A cookie file is configured but could not be loaded, so the channel
                            // is skipped and counted against its site.
                            if (CU2.ScrubStrings.LoadCookie != null && CU2.ScrubStrings.Cookies == null)
                            {
                                skip = true;
                                utils.Log("channel " + CU2.Xmltv_Id + " site -- " + CU2.Site.ToUpper() + " -- update mode " + CU2.UpdateMode);
                                utils.Log("cannot find " + ConfigIniLogPath + CU2.ScrubStrings.LoadCookie + " !");
                                utils.Log("loadcookie failed! ... cannot update this channel");
                                Console.Write("\n" + CU2.Xmltv_Id + " updating, using site " + CU2.Site.ToUpper() + ", mode " + CU2.UpdateMode + "\n");
                                Console.WriteLine("loadcookie failed! ... cannot update this channel");
                                // Per-site error fields are set to 1 rather than counted up,
                                // because the statistics code writes an error member only when its
                                // field equals 1.
                                summaries.SiteIniSummaries[CU2.Site].CookieNotFound = 1;
                            }
                            // A channel is updated when its mode is not none and the cookie check
                            // did not mark it as skipped; all other channels only get a message.
                            if ((CU2.UpdateMode != "none") && (!skip))
                            {
                                // delay starts from the global channel delay and is replaced by
                                // the site value when that value is non-zero, so a site value of 0
                                // means that the global delay is used.
                                int delay = config.ChanDelay;
                                if (CU2.ScrubStrings.ChanDelay != 0)
                                {
                                    delay = CU2.ScrubStrings.ChanDelay;
                                }
                                // No wait before the first channel; every later channel waits the
                                // per-site delay when one is set, else the global one.
                                if (c != 0)
                                {
                                    utils.Wait(delay);
                                }

                                utils.Log("");

                                // A channel with AsChannel set copies another channel's shows with
                                // a time shift instead of fetching pages.
                                if (CU2.AsChannel == "")
                                {
                                    // update channel
                                    utils.Log("channel " + CU2.Xmltv_Id + " site -- " + CU2.Site.ToUpper() + " -- update mode " + CU2.UpdateMode);
                                    Console.Write("\n" + CU2.Xmltv_Id + " updating, using site " + CU2.Site.ToUpper() + ", mode " + CU2.UpdateMode + "\n");

                                    // When the channel needs a refreshed reference, its source
                                    // copy is rebuilt from the target before any fetch, so
                                    // UpdateChannel compares the new shows against what the target
                                    // holds now.
                                    if (CU2.NeedsRefUpdate)
                                    {
                                        RefreshXChannel(xSource, xTarget, CU2.Xmltv_Id);
                                    }

                                    if (CU2.Period != "")
                                    {
                                        utils.Log("        for the period " + CU2.Period);
                                        Console.Write("                                     for the period " + CU2.Period + '\n');
                                    }

                                    // grab0 does all index fetches for this channel, whatever the
                                    // scheme or engine.
                                    Grab grab0 = new Grab(CU2);
                                    int subpage = 0;
                                    string urlindex = "";
                                    // days is the requested number of days including today. The
                                    // site's MaxDays caps it below, before the page count is
                                    // worked out.
                                    int days = config.Days + 1; // config.days = 0 .. 8
                                    string strIndex = "";
                                    // strSubIndex collects the text of every accepted index fetch
                                    // of this channel, over all pages and subpages, and it is what
                                    // UpdateChannel receives. strIndex holds only the latest
                                    // response.
                                    string strSubIndex = "";
                                    // A kept index page is reused from an earlier channel of the
                                    // same site, so no page is fetched; the "i" marks only show
                                    // progress, one per day.
                                    if (CU2.ScrubStrings.KeepIndexPage && config.Sites[CU2.Site].IndexPage != null)
                                    {
                                        // The whole index stored by an earlier channel of the site
                                        // becomes this channel's text, so no page or subpage of
                                        // this channel is fetched.
                                        strSubIndex = config.Sites[CU2.Site].IndexPage;
                                        for (int i = 0; i < days; i++) { Console.Write("i"); }
                                    }
                                    else
                                    {
                                        // subpage_stop_string is the text whose presence in a
                                        // response ends the subpage loop for the current page.
                                        string subpage_stop_string = "";
                                        // Default cap on subpage fetches per page when no list
                                        // length is known; the do-while ends once extra reaches
                                        // this value.
                                        int subpage_list_length = 8; // for random

                                        // subpage_var is true when the site ini has a page format.
                                        // Later steps use it to decide whether responses are
                                        // filtered by the stop text, and it is passed to
                                        // UrlBuilder.
                                        bool subpage_var = (CU2.ScrubStrings.PageFormat != null);
                                        if (subpage_var && (subpage == 0))
                                        {
                                            // The first SubPage call gets null for the Scrub,
                                            // because no response exists yet. The format type,
                                            // stop string and list read right after it come from
                                            // ScrubStrings once this call has run.
                                            CU2.ScrubStrings.SubPage(null, subpageutils);
                                            if (CU2.ScrubStrings.SubPageFormatType != "list")
                                            {
                                                subpage_stop_string = CU2.ScrubStrings.SubPageStopString;
                                            }
                                            else
                                            {
                                                // For a list-type subpage there is no real stop
                                                // text, so a random word is used that will never be
                                                // found in a page, leaving the loop to end only on
                                                // the list length.
                                                subpage_stop_string = config.RandomWord(24, 36); // 24-36 random chars not occuring in sites
                                            }

                                            if (CU2.ScrubStrings.SubPageFormatType == "list")
                                            {
                                                // A list-type format fetches one subpage per list
                                                // entry, so the length of the list replaces the
                                                // default limit of 8.
                                                subpage_list_length = CU2.ScrubStrings.SubPageList.Length;
                                            }
                                        }
                                        else
                                        {
                                            // Without a subpage format exactly one fetch per page
                                            // is made.
                                            subpage_list_length = 1;
                                        }

                                        // Both limits come from the site ini: MaxPages is how many
                                        // index pages cover MaxDays days.
                                        int MaxPages = CU2.ScrubStrings.MaxPages;
                                        int MaxDays = CU2.ScrubStrings.MaxDays;
                                        // The request is capped at what the site offers. With
                                        // config.Days 8, days is 9, and a site with MaxDays 7
                                        // lowers it to 7.
                                        if (days > MaxDays)
                                        {
                                            days = MaxDays;
                                        }
                                        int pages = 0;
                                        if (MaxDays > 0)
                                        {
                                            // Page count scales the requested days onto the site's
                                            // page grid: with MaxPages 7, MaxDays 7 and 3 days
                                            // this gives 1 + 7*2/7 = 3 pages; with MaxPages 1 and
                                            // MaxDays 7 it gives 1 + 1*2/7 = 1 page. Integer
                                            // division rounds down, and MaxDays of 0 or less
                                            // leaves zero pages so nothing is fetched.
                                            pages = 1 + MaxPages * (days - 1) / MaxDays;
                                        }

                                        // The page count is stored on the channel. UrlIndex gets
                                        // one slot per page and UrlDate one slot per capped day;
                                        // the postdata expansion below reads UrlDate by day index.
                                        CU2.Pages = pages;
                                        CU2.UrlIndex = new String[pages];
                                        CU2.UrlDate = new String[days];
                                        // extra counts the fetches made for the current page. The
                                        // robots check and the postback choice act only while it
                                        // is 0, that is on the first fetch of a page.
                                        int extra = 0;

                                        // for each of the pages
                                        for (int page = 0; page < pages; page++)
                                        {
                                            // extra is reset to 0 just below, so this check only
                                            // sees the count left over from the previous page.
                                            if (extra > subpage_list_length) { System.Console.WriteLine("\nindex subpage loop failed!"); Console.WriteLine("see log file for details"); subpageutils.Log("index subpage loop reached maximum number (8)"); subpageutils.Log("check website index page and subpage test string in siteini file!"); }
                                            // Subpages are numbered from 1, so the list entry for
                                            // a subpage is found at index subpage minus 1.
                                            subpage = 1;
                                            extra = 0;
                                            do
                                            {
                                                // correct start date
                                                int day = page * CU2.ScrubStrings.MaxDays / CU2.ScrubStrings.MaxPages;
                                                // day turns the page number back into a day offset.
                                                // With MaxDays 7 and MaxPages 7, page 3 gives day 3.
                                                // With MaxDays 7 and MaxPages 1, only page 0 exists,
                                                // and it gives day 0. ActualUrlDate is today plus
                                                // that offset.
                                                CU2.ActualUrlDate = DateTime.Today.AddDays(day);

                                                // The url variable is scrubbed once per page, before
                                                // its first subpage, and only when the site marks
                                                // the subpage part as variable.
                                                if (subpage_var && (subpage == 1) && CU2.ScrubStrings.SubPageVar)
                                                {
                                                    subpagescrub.UrlVariable(CU2.ScrubStrings);
                                                }

                                                // UrlBuilder makes the raw index url for this day
                                                // and subpage. ScrubUrlIndexModified then applies
                                                // the site's url modifications, and its result is
                                                // the url that is fetched.
                                                subpagescrub.UrlIndex = CU2.ScrubStrings.UrlBuilder(CU2, day, subpage, subpage_var, subpagescrub);
                                                urlindex = subpagescrub.ScrubUrlIndexModified(CU2.ScrubStrings);
                                                // A UNC path is given the file scheme so it takes
                                                // the file branch below.
                                                if (urlindex.StartsWith(@"\\"))
                                                {
                                                    urlindex = "file:" + urlindex;
                                                }

                                                // Each subpage writes the same slot, so after the
                                                // loop a page's entry holds the url of the last
                                                // subpage fetched for it.
                                                CU2.UrlIndex[page] = urlindex;

                                                // A "!" in the mode turns off the robots check;
                                                // local addresses and non-http urls are never
                                                // checked. The check runs once per channel, on the
                                                // first fetch of the first page.
                                                if (!config.Mode.Contains("!") && urlindex.StartsWith("http") && !urlindex.Contains(@"http://localhost"))
                                                {
                                                    if ((page == 0) && (extra == 0))
                                                    {
                                                        // CU2.Allowed keeps the robots result for the rest
                                                        // of the channel and is passed to every http fetch.
                                                        // When the check is skipped, Allowed keeps whatever
                                                        // value it had before.
                                                        CU2.Allowed = CU2.ScrubStrings.CheckRobots(urlindex, config);
                                                    }
                                                }

                                                if (!CU2.Allowed)
                                                {
                                                    // The warning sits inside the fetch loop, so it is
                                                    // repeated for each fetch while Allowed is false.
                                                    // The fetch calls below still run and receive the
                                                    // flag.
                                                    Console.WriteLine("\n\n  !! -- WARNING : " + CU2.Site + " doesn't allow epg grabbing !!");
                                                    Console.WriteLine("it is advised to disable this channel / site from your channel list\n");
                                                    subpageutils.Log("\n\n  !! -- WARNING : " + CU2.Site + " doesn't allow epg grabbing !!");
                                                    subpageutils.Log("it is advised to disable this channel / site from your channel list\n");
                                                    summaries.SiteIniSummaries[CU2.Site].RobotsDisallow = 1;
                                                }

                                                // debug index url build
                                                if ((CU2.ScrubStrings.UrlIndex[0]).Contains("debug"))
                                                {
                                                    // Debug output starts when the first index url entry
                                                    // contains debug. The headings are written once, at
                                                    // the first subpage of the first page, and the built
                                                    // url is logged for every fetch.
                                                    if ((page == 0) && (subpage < 2))
                                                    {
                                                        subpageutils.Log("\ndebugging information siteini; urlindex builder");
                                                        subpageutils.Log("siteini entry :");
                                                    }
                                                    string dbg = "";
                                                    // DateFormat holds the format type at index 0 and
                                                    // its values after it. Only the values are joined,
                                                    // each with a leading bar, for the log line.
                                                    for (int i = 1; i < CU2.ScrubStrings.DateFormat.Length; i++)
                                                    {
                                                        dbg = dbg + "|" + CU2.ScrubStrings.DateFormat[i];
                                                    }
                                                    if ((page == 0) && (subpage < 2))
                                                    {
                                                        subpageutils.Log("urldate format type: " + CU2.ScrubStrings.DateFormat[0] + ", value: " + dbg);
                                                    }

                                                    if (subpage_var)
                                                    {
                                                        if ((page == 0) && (subpage == 1))
                                                        {
                                                            dbg = "";
                                                            // The page format is logged the same way, once per
                                                            // channel at the first subpage of the first page,
                                                            // together with every entry of the subpage list when
                                                            // one exists.
                                                            for (int i = 1; i < CU2.ScrubStrings.PageFormat.Length; i++)
                                                            {
                                                                dbg = dbg + "|" + CU2.ScrubStrings.PageFormat[i];
                                                            }
                                                            subpageutils.Log("subpage format type: " + CU2.ScrubStrings.PageFormat[0] + ", value: " + dbg);
                                                            if (CU2.ScrubStrings.SubPageList != null)
                                                            {
                                                                subpageutils.Log("subpage list:");
                                                                foreach (string dbg2 in CU2.ScrubStrings.SubPageList)
                                                                {
                                                                    subpageutils.Log(dbg2);
                                                                }
                                                            }
                                                        }
                                                    }

                                                    if ((page == 0) && (subpage < 2))
                                                    {
                                                        subpageutils.Log("\nurl_index created:");
                                                    }
                                                    subpageutils.Log("   " + urlindex);
                                                }

                                                // The index delay follows the same rule as the
                                                // channel delay: the site value wins when it is
                                                // non-zero.
                                                int delayindex = config.IndexDelay;
                                                if (CU2.ScrubStrings.IndexDelay != 0)
                                                {
                                                    delayindex = CU2.ScrubStrings.IndexDelay;
                                                }
                                                // Same rule for pages: the first page is fetched at
                                                // once, later pages wait the index delay.
                                                if (page != 0)
                                                {
                                                    // Because this wait sits inside the subpage loop,
                                                    // every subpage fetch of a later page waits. All
                                                    // subpages of the first page are fetched without any
                                                    // delay.
                                                    utils.Wait(delayindex);
                                                }
                                                // fetch html of page

                                                string[] urlheaders = null;
                                                if ((CU2.ScrubStrings.UrlIndexHeaders) != null)
                                                {
                                                    // One slot is made per configured header. A header
                                                    // without a placeholder is copied as written.
                                                    urlheaders = new string[(CU2.ScrubStrings.UrlIndexHeaders.Length)];

                                                    bool stdebug = false;
                                                    try
                                                    {
                                                        // The try keeps a missing or empty UrlIndex array
                                                        // from ending the run. Debug can also be switched on
                                                        // by any url_index operation containing (debug.
                                                        if ((CU2.ScrubStrings.UrlIndex[0]).Contains("debug")) { stdebug = true; }
                                                    }
                                                    catch { }

                                                    if (!stdebug)
                                                    {
                                                        foreach (String op in CU2.ScrubStrings.Operations.Values)
                                                        {
                                                            if (op.StartsWith("url_index") && op.Contains("(debug"))
                                                            {
                                                                stdebug = true;
                                                                break;
                                                            }
                                                        }
                                                    }

                                                    for (int i = 0; i < CU2.ScrubStrings.UrlIndexHeaders.Length; i++)
                                                    {
                                                        string hdr = CU2.ScrubStrings.UrlIndexHeaders[i];
                                                        // A postdata header has its quoted placeholders
                                                        // filled from this day's url date and the site
                                                        // channel id. The variable element is filled only
                                                        // when postback is off.
                                                        if (hdr.StartsWith("postdata"))
                                                        {
                                                            if (stdebug)
                                                            {
                                                                // The debug lines for postdata are left out on the
                                                                // first page of a postback site; later pages still
                                                                // log them.
                                                                if ((!CU2.ScrubStrings.UrlIndexPostBack) || (page != 0))
                                                                {
                                                                    subpageutils.Log("\nurl_index.header postdata:");
                                                                    subpageutils.Log(hdr);
                                                                    subpageutils.Log("\texpanded to :");
                                                                }
                                                            }
                                                            hdr = hdr.Replace("'urldate'", CU2.UrlDate[day]);
                                                            hdr = hdr.Replace("'channel'", CU2.Site_Id);
                                                            if (!CU2.ScrubStrings.UrlIndexPostBack)
                                                            {
                                                                hdr = hdr.Replace("'index_variable_element'", CU2.VariableElement);
                                                            }
                                                            if ((hdr).Contains("'index_temp"))
                                                            {
                                                                // Placeholders starting with index_temp are expanded
                                                                // by the same Scrub that built the url, so they can
                                                                // use values scrubbed from earlier responses of this
                                                                // channel.
                                                                hdr = subpagescrub.Compose(hdr, false);
                                                            }

                                                            if ((hdr).Contains("'subpage'") && (CU2.ScrubStrings.SubPageList != null))
                                                            {
                                                                // subpage is 1-based, so the first fetch of a page
                                                                // uses the first list entry, the second fetch uses
                                                                // the second entry, and so on.
                                                                hdr = hdr.Replace("'subpage'", CU2.ScrubStrings.SubPageList[subpage - 1]);
                                                            }
                                                            // When several postdata headers exist, ScrubStrings
                                                            // keeps the last one expanded, while urlheaders
                                                            // keeps each of them.
                                                            CU2.ScrubStrings.UrlIndexPostData = hdr;
                                                            urlheaders[i] = hdr;
                                                            if (stdebug)
                                                            {
                                                                subpageutils.Log(CU2.ScrubStrings.UrlIndexPostData);
                                                            }
                                                        }
                                                        else // no postdata!
                                                        {
                                                            // Other headers are expanded only when they hold a
                                                            // variable element, an index_temp value or a
                                                            // credentials reference; the rest are sent as
                                                            // written.
                                                            if (hdr.Contains("'index_variable_element'") || (hdr).Contains("'index_temp") || (hdr).Contains("config_credentials"))
                                                            {
                                                                if (stdebug)
                                                                {
                                                                    if ((!CU2.ScrubStrings.UrlIndexPostBack) || (page != 0))
                                                                    {
                                                                        subpageutils.Log("\nurl_index.header:");
                                                                        subpageutils.Log(hdr);
                                                                        subpageutils.Log("\texpanded to :");
                                                                    }
                                                                }
                                                                hdr = subpagescrub.Compose(hdr, false);
                                                                if (stdebug)
                                                                {
                                                                    subpageutils.Log(hdr);
                                                                }
                                                            }
                                                            urlheaders[i] = hdr;
                                                        }
                                                    }
                                                }

                                                // the urls to fetch, optionally with a preload or postback page first
                                                string[] urls;
                                                // A preload url is fetched before the index url. The
                                                // url is the text after preload=" with the closing
                                                // quote and bracket removed.
                                                if (CU2.ScrubStrings.UrlIndex[0].Contains("preload="))
                                                {
                                                    // For an entry ending in preload="P") the closing
                                                    // quote and bracket are dropped, the text is split
                                                    // at preload=", and the second part, P, becomes the
                                                    // first url in the list, ahead of urlindex.
                                                    string strpreload = CU2.ScrubStrings.UrlIndex[0].Replace(@""")", "");
                                                    strpreload = strpreload.Split(new string[] { @"preload=""" }, StringSplitOptions.RemoveEmptyEntries)[1];
                                                    urls = new string[] { strpreload, urlindex };
                                                }
                                                else if ((CU2.ScrubStrings.UrlIndexPostBack) && (page == 0) && (extra == 0))
                                                {
                                                    // On the first fetch of the first page of a postback
                                                    // site, the same url is listed twice, so
                                                    // FetchHtmlPage receives it two times. Later fetches
                                                    // list it once.
                                                    urls = new string[] { urlindex, urlindex };
                                                }
                                                else
                                                {
                                                    urls = new string[] { urlindex };
                                                }

                                                // The fetch method follows the url scheme unless
                                                // mode w or the site's engine setting selects
                                                // FetchHtmlPageWithWget. http urls get the headers,
                                                // the url list and the robots flag; ftp and file
                                                // urls get neither the headers nor the list.
                                                if (!config.Mode.Contains(@"w") && (CU2.ScrubStrings.GrabEngine != "wget"))
                                                {
                                                    if (urlindex.StartsWith("http"))
                                                    {
                                                        strIndex = grab0.FetchHtmlPage(urls, "index", CU2.ScrubStrings, urlheaders, "i", config, subpageutils, CU2.Allowed);
                                                    }
                                                    else if (urlindex.StartsWith("ftp"))
                                                    {
                                                        strIndex = grab0.FetchFtpFile(urlindex, "index", CU2.ScrubStrings, "i", config, subpageutils);
                                                    }
                                                    else if (urlindex.StartsWith("file"))
                                                    {
                                                        strIndex = grab0.FetchFile(urlindex, CU2.ScrubStrings, config);
                                                    }
                                                }
                                                else
                                                {
                                                    // This path receives only urlindex, so headers,
                                                    // preload urls and the doubled postback url are not
                                                    // passed to it.
                                                    strIndex = grab0.FetchHtmlPageWithWget(urlindex, true, CU2.ScrubStrings, "i", config, "");
                                                }

                                                // Fetch helpers may return null; an empty string
                                                // keeps the Contains and concatenation calls below
                                                // from failing.
                                                if (strIndex == null)
                                                {
                                                    strIndex = "";
                                                }

                                                // The first subpage response holds the data that the
                                                // later subpage urls are built from, so the subpage
                                                // list is rebuilt here and its length replaces the
                                                // earlier estimate.
                                                if ((subpage == 1) && (CU2.ScrubStrings.SubPageVar))
                                                {
                                                    // ScrubPostData reads values from the first
                                                    // response. SubPage is then called again, this time
                                                    // with that Scrub, and the list length read
                                                    // afterwards becomes the new loop limit.
                                                    subpagescrub.ScrubPostData(strIndex, CU2.ScrubStrings);
                                                    CU2.ScrubStrings.SubPage(subpagescrub, subpageutils);
                                                    subpage_list_length = CU2.ScrubStrings.SubPageList.Length;
                                                }

                                                // add records whether this response was appended, so
                                                // the channel-list branch below can append a
                                                // response that the stop-text check kept out.
                                                bool add = false;
                                                // With a stop-string format, a response that holds
                                                // the stop text marks the end and is not added to
                                                // the collected index.
                                                if (subpage_var && (CU2.ScrubStrings.SubPageFormatType != "list"))
                                                {
                                                    // Example: with stop text X, a response without X is
                                                    // appended and the loop goes on. A response
                                                    // containing X is not appended, and the loop
                                                    // condition then ends the page.
                                                    if (!(strIndex).Contains(subpage_stop_string))
                                                    {
                                                        Console.Write("");
                                                        strSubIndex = strSubIndex + strIndex;
                                                        add = true;
                                                    }
                                                }
                                                else
                                                {
                                                    strSubIndex = strSubIndex + strIndex;
                                                    add = true;
                                                }


                                                // derive channel details if sitechannel is per page
                                                if (CU2.ScrubStrings.IndexSiteId != null)
                                                {
                                                    // if the subpage url is set to nothing, strsubindex doesn't contain anything at this point
                                                    Console.Write("");
                                                    // In this branch a response that held the stop text
                                                    // is appended as well, so the channel-list scrub
                                                    // sees every response of the page.
                                                    if (!add) { strSubIndex = strSubIndex + strIndex; }

                                                    // Site ids and channel names are scrubbed only once,
                                                    // after the last subpage of the first page, so the
                                                    // channel list file is written from the full first
                                                    // page.
                                                    if (((subpage == subpage_list_length) && (page == 0)) && (CU2.ScrubStrings.IndexSiteId != null))
                                                    {
                                                        Scrub scrub3 = new Scrub(config, CU2, false);
                                                        // ScrubSiteIdAndSiteChannel reads the site ids and
                                                        // channel names from the collected text.
                                                        // WriteChannelListFile then writes them for this
                                                        // channel, together with config.NameVersionAuthor.
                                                        scrub3.ScrubSiteIdAndSiteChannel(strSubIndex, CU2.ScrubStrings);
                                                        xTarget.WriteChannelListFile(scrub3.IndexSiteChannel, scrub3.IndexSiteId, CU2, config.NameVersionAuthor);
                                                    }
                                                }
                                                else if (!(subpage_var) && !add)
                                                {
                                                    strSubIndex = strSubIndex + strIndex;
                                                }
                                                // subpage and extra grow together. With a list of 3
                                                // entries and no stop text found, the page is
                                                // fetched for subpages 1, 2 and 3; extra then
                                                // reaches 3 and the loop ends.
                                                subpage++;
                                                extra++;
                                            }
                                            while (!(strIndex).Contains(subpage_stop_string) && (extra < subpage_list_length));
                                        }
                                    }

                                    try
                                    {
                                        // An empty collection means that no accepted response
                                        // carried any text, so the channel is counted as inactive
                                        // instead of being updated.
                                        if (strSubIndex != "")
                                        {
                                            if (CU2.ScrubStrings.KeepIndexPage)
                                            {
                                                // The collected index is stored on the site so later
                                                // channels of the same site can reuse it.
                                                config.Sites[CU2.Site].IndexPage = strSubIndex;
                                                if (CU2.ScrubStrings.Operations.Count > 0)
                                                {
                                                    Dictionary<int, string> RegularOperations = subpagescrub.SelectedOperations("urlindex", CU2.ScrubStrings.Operations);
                                                    // For a kept index, the site's urlindex operations
                                                    // are picked out of the operation table and run by
                                                    // subpagescrub.
                                                    subpagescrub.ScrubOperations(RegularOperations, "urlindex", false, false);
                                                }
                                            }

                                            // UpdateChannel returns true when any show was added,
                                            // changed or gap-filled. In verify mode ("v") such a
                                            // channel is run once more against the refreshed
                                            // source, so the second run can compare against the
                                            // first run's result.
                                            bool reworked = UpdateChannel(strSubIndex, CU2, xTarget);

                                            // verify & rework
                                            if (config.Mode.Contains(@"v"))
                                            {
                                                if (reworked)
                                                {
                                                    Console.Write("Verifying result and performing remaining updates\n");
                                                    // updatexchannel refreshes the source copy of this
                                                    // channel from the target, so the second
                                                    // UpdateChannel run compares against the shows that
                                                    // the first run inserted.
                                                    xSource.updatexchannel(xTarget.XTarget, CU2.Xmltv_Id);
                                                    UpdateChannel(strSubIndex, CU2, xTarget);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Console.WriteLine("\nno index page data received for " + CU2.Xmltv_Id);
                                            Console.WriteLine("unable to update channel, try again later");
                                            utils.Log("no index page data received from " + CU2.Xmltv_Id);
                                            utils.Log("unable to update channel");
                                            // ChannelsInactive counts channels, while NoIndexPage
                                            // is a flag for the site that is either 0 or 1.
                                            summaries.SiteIniSummaries[CU2.Site].ChannelsInactive += 1;
                                            summaries.SiteIniSummaries[CU2.Site].NoIndexPage = 1;

                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Any exception while updating the channel is logged with
                                        // its details. The loop goes on, and the target is still
                                        // written for this channel.
                                        Console.WriteLine("see log file for details");
                                        utils.Log("unable to update channel " + CU2.Xmltv_Id + "\n");
                                        utils.Log(e.ToString());
                                    }

                                }
                                else
                                {
                                    // A copied channel fetches nothing. The log records the source
                                    // channel and the hour offset that UpdateAsChannel applies to
                                    // every copied show.
                                    utils.Log("channel " + CU2.Xmltv_Id + " same as -- " + CU2.AsChannel + " -- time offset " + CU2.Offset + " hour(s)");
                                    Console.Write("\n" + CU2.Xmltv_Id + " updating, same as channel " + CU2.AsChannel + ", timeoffset " + CU2.Offset + " hour(s)\n");
                                    // update as channel
                                    UpdateAsChannel(CU2, xTarget);
                                }
                            }
                            else
                            {
                                if (!skip)
                                {
                                    // A channel skipped for a missing cookie has already got its
                                    // message, so this one appears only for channels whose mode is
                                    // none.
                                    Console.Write("\n\n" + CU2.Xmltv_Id + " skipped, no update requested!\n");
                                    utils.Log("channel " + CU2.Xmltv_Id + " -- skipped .. no update requested!\n");
                                }
                            }//EO if n!=none

                            // write the changed channel to the target xml docment or DEBUG and MAKE ALL .CHANGED FILES
                            if (config.Mode.Contains("d"))
                            {
                                // Mode d calls Write with "debug" instead of the normal write, and
                                // its result is not checked.
                                xTarget.Write("debug");
                            }
                            else
                            {
                                // Write returns true on failure; the channel update is then lost
                                // but the loop goes on.
                                if (xTarget.Write())
                                {
                                    // The failure is logged through subpageutils. The next channel
                                    // still runs against the same in-memory target.
                                    subpageutils.Log("\n     unable to write to " + config.XmltvFile);
                                    subpageutils.Log("     file in use by other process? corrupt?");
                                    subpageutils.Log("     channel update not saved");
                                }
                            }
                        } // EO for c

                        utils.Log("");
                        // The totals count the programme and channel elements of the whole target
                        // document, including channels that were not updated in this run.
                        utils.Log(xTarget.XTarget.SelectNodes(@"/tv/programme").Count + " shows in " + xTarget.XTarget.SelectNodes(@"/tv/channel").Count + " channels");
                        // Whole seconds elapsed since JobStart, which was taken when the class was
                        // initialized.
                        int secondsDone = (int)DateTime.Now.Subtract(JobStart).TotalSeconds;
                        utils.Log(Convert.ToString(summaries.NbrOfUpdates) + " updated shows");
                        utils.Log(Convert.ToString(summaries.NbrOfNewShows) + " new shows added");
                        utils.Log("job finished at " + DateTime.Now.ToString() + " done in " + secondsDone.ToString() + " seconds");
                        Console.WriteLine("\n\n\njob finished  ..  done in " + secondsDone.ToString() + " seconds");
                    }//EO ifn==none
                    else
                    {
                        utils.Log("\nno epg update requested!\n");
                        Console.WriteLine("\n\nno epg update requested!\n");
                    }
                }//EO if config XSource read correctly
            }//EO if config read correctly

            // postprocess bat file
            if (config.PostProcess[0] != null)
            {
                // The post-process entries are handled whenever the first one is set, even when
                // the configuration, the source read or grabbing did not run. runninggrab is
                // cleared once the PostProcess object has been built.
                PostProcess post = new PostProcess(config.PostProcess);
                runninggrab = false;
            }

            // upload statistics for each siteini

            System.Version thisassemblyversion = Assembly.GetExecutingAssembly().GetName().Version;
            // Revisions 1 to 999 count as an alpha build; revision 0 does not.
            bool alpha = (thisassemblyversion.Revision < 1000) && (thisassemblyversion.Revision != 0);
            // devel is written into each site record as 0, or as 1 when mode ## is set.
            string devel = "0";
            // force_insert decides whether statistics are uploaded at all. activex is passed to
            // UploadStatistics and is set only with ##. The ## test comes last, because ## also
            // contains #, and it has to override both the # rule and the alpha rule.
            bool force_insert = true;
            bool activex = false;
            // Statistics are uploaded by default. A "#" in the mode stops it and so does an alpha
            // build, but "##" forces it back on and flags the data as development data.
            if (config.Mode.Contains(@"#")) { force_insert = false; }

            // alpha version; dont report under default mode
            if (alpha) { force_insert = false; }

            // force insert for alpha version when mode = ##
            if (config.Mode.Contains(@"##")) { devel = "1"; force_insert = true; activex = true; }

            // writelogtime stays 0 when nothing is uploaded, so the final wait is then the full
            // three seconds.
            double writelogtime = 0.0;
            if (force_insert)
            {
                DateTime timeStart = DateTime.Now;
                string error_string = "";

                // version header
                string header = @"""wgV1"":" + thisassemblyversion.Major + @",""wgV2"":" + thisassemblyversion.Minor + @",""wgV3"":" + thisassemblyversion.Build + @",""wgV4"":" + thisassemblyversion.Revision;

                // One record is built for each entry of summaries.SiteIniSummaries. Example: site
                // s with version 2, 5 channels, 1 inactive and no errors gives
                // {header,"siteini_name":"s","siteini_version":2,"channels":5,"inactive":1,"devel":0,"OS":"..."}
                // with the trailing comma trimmed before the closing brace.
                foreach (KeyValuePair<String, SiteIniSummary> sis in summaries.SiteIniSummaries)
                {
                    // construct json string
                    string line = "\"siteini_name\":\"" + sis.Key + "\"";
                    string linec = "\"channels\":" + sis.Value.ChannelsMax.ToString();
                    string lineci = "\"inactive\":" + sis.Value.ChannelsInactive.ToString();
                    string lineversion = "\"siteini_version\":" + sis.Value.Version.ToString();
                    string linedev = "\"devel\":" + devel;

                    // add header and siteini info
                    error_string = error_string + "{" + header + "," + line + "," + lineversion + "," + linec + "," + lineci + "," + linedev + @",""OS"":""" + os + @""",";

                    // add errors
                    if ((sis.Value.RobotsDisallow + sis.Value.CookieNotFound + sis.Value.NoIndexPage + sis.Value.NoShows + sis.Value.NoTitle + sis.Value.DateTimeError + sis.Value.RunTimeError) > 0)
                    {
                        string lr = "";
                        // An error member is written only when its field is exactly 1, in this
                        // fixed order: robots, cookie, index page, shows, date-time, title and
                        // runtime.
                        if (sis.Value.RobotsDisallow == 1) { lr = @"""robots_dissallow"":" + sis.Value.RobotsDisallow + ","; }
                        string lr2 = "";
                        if (sis.Value.CookieNotFound == 1) { lr2 = @"""cookie_not_found"":" + sis.Value.CookieNotFound + ","; }
                        string lr3 = "";
                        if (sis.Value.NoIndexPage == 1) { lr3 = @"""no_indexpage"":" + sis.Value.NoIndexPage + ","; }
                        string lr4 = "";
                        if (sis.Value.NoShows == 1) { lr4 = @"""no_shows"":" + sis.Value.NoShows + ","; }
                        string lr5 = "";
                        if (sis.Value.DateTimeError == 1) { lr5 = @"""datetime_error"":" + sis.Value.DateTimeError + ","; }
                        string lr6 = "";
                        if (sis.Value.NoTitle == 1) { lr6 = @"""no_title"":" + sis.Value.NoTitle + ","; }
                        string lr7 = "";
                        if (sis.Value.RunTimeError == 1) { lr7 = @"""runtime_error"":" + sis.Value.RunTimeError + ","; }

                        // The last member's trailing comma is trimmed; the two closing braces end
                        // the errors object and the site object.
                        string combi = (@"""errors"":{" + lr + lr2 + lr3 + lr4 + lr5 + lr6 + lr7).TrimEnd(',') + @"}}";
                        // With errors, a record ends as ..."OS":"...","errors":{"no_indexpage":1}}
                        // and a comma separates it from the next record.
                        error_string = error_string + combi + ",";
                    }
                    else
                    {
                        // close siteini without reporting errors
                        error_string = error_string.TrimEnd(',') + "},";
                    }
                }
                // close header
                error_string = @"data=[" + error_string.TrimEnd(',') + "]";

                // upload session data
                Grab gg = new Grab();
                // The finished text has the form data=[record,record]. With no site entries it is
                // data=[].
                gg.UploadStatistics(error_string, utils, activex);

                DateTime timeEnd = DateTime.Now;
                // Upload time in seconds; the final wait below is shortened by it.
                writelogtime = (timeEnd - timeStart).TotalSeconds;
            } //EO if force insert

            // The program always stays open at least 3 seconds in total, counting the upload time,
            // so the last console lines stay readable.
            double minSeconds = (3 - writelogtime);
            // Example: an upload taking 1.2 seconds leaves a wait of 1.8 seconds, and an upload
            // taking longer than 3 seconds leaves none.
            if (minSeconds < 0) { minSeconds = 0; }
            utils.Wait(minSeconds);
        }



        /// <summary>
        /// Replaces the source copy of a channel's shows with the shows now in the target, so later
        /// comparisons see the current guide.
        /// </summary>
        private static void RefreshXChannel(XmlSource xsource, XmlTarget xtarget, string xmltv_id)
        {
            // The channel's source document is changed in place. Its programme elements are
            // removed, and copies of the target's programmes for this channel are then appended to
            // the same root element, so the key must already exist in XChannels.
            XmlDocument x_refr_chan = xsource.XChannels[xmltv_id];
            XmlNodeList nlsch = x_refr_chan.SelectNodes(@"/tv/programme");
            // The node list is wrapped in an isolator before removing, so removing nodes does not
            // disturb the enumeration.
            foreach (XmlNode schNode in new Utils.Isolator(nlsch))
            {
                // remove the node
                schNode.ParentNode.RemoveChild(schNode);
            }
            XmlNodeList nlsch2 = x_refr_chan.SelectNodes(@"/tv/programme");
            XmlNodeList nlin = xtarget.XTarget.SelectNodes(@"/tv/programme[@channel = """ + xmltv_id + @"""]");

            System.Xml.XmlNode xnNodeToInsert2;

            foreach (XmlNode n in nlin)
            {
                // ImportNode with a deep copy is needed, because a node owned by the target
                // document cannot be appended to another XmlDocument directly; the copy belongs to
                // the source document.
                xnNodeToInsert2 = x_refr_chan.ImportNode(n, true);
                x_refr_chan.DocumentElement.AppendChild(xnNodeToInsert2);
            }
            XmlNodeList nlsch3 = x_refr_chan.SelectNodes(@"/tv/programme");

            // Stores the updated document back under the same channel id.
            xsource.XChannels[xmltv_id] = x_refr_chan;

        }

        /// <summary>
        /// Copies the current scrub values into the Previous fields of the target, so the next show
        /// can refer back to them. Nothing is copied when the source has no start.
        /// </summary>
        static private void SavePrevious(Scrub source, Scrub target)
        {
            // When the scrubbed line had no start, the Previous fields keep the values of the last
            // line that had one. UpdateChannel calls this with the same Scrub as source and
            // target, so before each line is scrubbed the Previous fields hold the line before it;
            // with cPrevIndex as target, the lookahead Scrub gets the current line's values.
            if (source.Start != "")
            {
                // transfer this to next (saves an additional search)
                target.PreviousStart = source.Start;
                target.PreviousDuration = source.Duration;
                target.PreviousStop = source.Stop;
                target.PreviousIndexTemp_1 = source.IndexTemp_1;
                target.PreviousIndexTemp_2 = source.IndexTemp_2;
                target.PreviousIndexTemp_3 = source.IndexTemp_3;
                target.PreviousIndexTemp_4 = source.IndexTemp_4;
                target.PreviousIndexTemp_5 = source.IndexTemp_5;
                target.PreviousIndexTemp_6 = source.IndexTemp_6;

                target.PreviousTemp_1 = source.Temp_1;
                target.PreviousTemp_2 = source.Temp_2;
                target.PreviousTemp_3 = source.Temp_3;
                target.PreviousTemp_4 = source.Temp_4;
                target.PreviousTemp_5 = source.Temp_5;
                target.PreviousTemp_6 = source.Temp_6;
                target.PreviousSubdetailTemp_1 = source.SubdetailTemp_1;
                target.PreviousSubdetailTemp_2 = source.SubdetailTemp_2;
                target.PreviousSubdetailTemp_3 = source.SubdetailTemp_3;
                target.PreviousSubdetailTemp_4 = source.SubdetailTemp_4;
                target.PreviousSubdetailTemp_5 = source.SubdetailTemp_5;
                target.PreviousSubdetailTemp_6 = source.SubdetailTemp_6;
            }
        }

        /// <summary>
        /// Rebuilds a channel from another channel already in the target, shifting every show by
        /// Offset hours. Any existing shows of this channel are removed first. Always returns true.
        /// </summary>
        private static bool UpdateAsChannel(ChannelToUpdate Chan, XmlTarget xTarget)
        {
            // The counters and the summary log for the copied channel live in UpdatedChannel,
            // which is created without a Scrub because nothing is scrubbed here.
            UpdatedChannel UpdCh = new UpdatedChannel(Chan.xChannel, utils, null);

            // Mode m measures the time per update, between the Start call here and the Stop call
            // after the loop.
            if (config.Mode.Contains(@"m"))
            {
                utils.recordTimePerUpdate("Start");
            }

            // The channel's existing shows are removed first, so the copy replaces them instead of
            // being merged with them.
            xTarget.Remove(Chan.Xmltv_Id);

            // get the channel with asChannel attribute
            XmlNodeList nl = xTarget.XTarget.SelectNodes(@"/tv/programme[@channel = """ + Chan.AsChannel + @"""]");
            XmlNode node;

            // timezone carries over between shows. A start without a space-separated suffix reuses
            // the suffix of an earlier show, and before any suffix has been seen the suffix is
            // empty.
            string timezone = "";
            for (int c = 0; c < nl.Count; c++)
            {
                // The clone is edited, so the source channel's programme keeps its own times and
                // channel attribute.
                node = nl[c].Clone();

                // start time
                string sTemp = node.Attributes["start"].Value;
                // A zone suffix such as "+0100" is kept from the source start value and reused
                // unchanged; only the clock time is shifted.
                if (sTemp.Contains(" "))
                {
                    timezone = " " + sTemp.Split(' ')[1];
                }
                // The parsed start is shifted by Offset hours, and so is the stop. When the
                // shifted time crosses midnight, the rebuilt yyyyMMddHHmmss text carries the new
                // date.
                DateTime pdStart = utils.ConvertToTime(sTemp, true, null);
                // Offset is parsed with the current culture, so a decimal offset such as "1.5"
                // depends on the machine's separator.
                pdStart = pdStart.AddHours(Double.Parse(Chan.Offset));

                // stop time
                string pdStop = node.Attributes["stop"].Value;
                DateTime pdStp = utils.ConvertToTime(pdStop, true, null);
                pdStp = pdStp.AddHours(Double.Parse(Chan.Offset));


                // reset time string
                sTemp = pdStart.ToString("yyyyMMddHHmmss") + timezone;
                // The stop gets the same suffix as the start, which was taken from the start
                // value.
                pdStop = pdStp.ToString("yyyyMMddHHmmss") + timezone;
                // The clone's attributes are rewritten before it is inserted, and the channel
                // attribute is set next so that the copy belongs to this channel.
                node.Attributes["start"].Value = sTemp;
                node.Attributes["stop"].Value = pdStop;

                // set the new target
                node.Attributes["channel"].Value = Chan.Xmltv_Id;

                // insert the new node in the xml target document
                xTarget.Insert(node);

                // update the counters
                UpdCh.Changed += 1;
                // Every copied show counts as changed, and these counters feed the channel summary
                // logged below.
                UpdCh.Shows += 1;
                Console.Write(".");
            }

            if (config.Mode.Contains(@"m"))
            {
                utils.recordTimePerUpdate("Stop");
            }

            // print AsChannel info
            utils.Log(UpdCh, null, "\n   summary for update of ");
            return true;
        }

        /// <summary>
        /// Version 1.x shows the revision as hundredths, so 1.2.3.5612 reads "1.2.3/56.12"; other
        /// major versions use the plain four-part string.
        /// </summary>
        public static string Version()
        {
            // The version numbers come from the metadata of the executing assembly.
            System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string r = "";
            int v1 = version.Major;
            int v2 = version.Minor;
            int v3 = version.Build;
            int v4 = version.Revision;
            if (v1 == 1) { r = v1 + "." + v2 + "." + v3 + "/" + (v4 / 100.0).ToString("F2", CultureInside); }
            else { r = version.ToString(); }
            return r;
        }


        /// <summary>
        /// Scrubs one channel's index text into shows and merges each show into the target as new
        /// (n), changed (c), gap (g) or repair (r). Returns true when anything was added or
        /// changed.
        /// </summary>
        private static bool UpdateChannel(string strIndex, ChannelToUpdate Chan, XmlTarget xTarget)
        {
            // grab fetches the detail and subdetail pages. cIndex holds the scrubbed values of the
            // current line and of its detail pages, while cPrevIndex, created with its flag set to
            // true, scrubs the next line to look ahead at its start.
            Grab grab = new Grab(Chan);
            Scrub cIndex = new Scrub(config, Chan, false);
            Scrub cPrevIndex = new Scrub(config, Chan, true);

            // A "|" is used as the value separator by the scrub code, so any "|" in the page is
            // first masked.
            strIndex = strIndex.Replace("|", "!?!?!");
            // Tabs become spaces unless the site ini keeps them; the detail pages below get the
            // same treatment.
            if (!Chan.ScrubStrings.KeepTabs)
            {
                strIndex = strIndex.Replace("\t", " ");
            }
            // Scrubs the index dates, which cIndex.Date holds joined with bars, and the logo,
            // before the text is split into show lines.
            cIndex.ScrubDateAndLogo(strIndex, Chan.ScrubStrings);

            // the start date
            DateTime cstart = System.DateTime.UtcNow.Add(-Chan.ScrubStrings.Offset);
            // cday is the date that the running show belongs to. It starts at the current UTC time
            // shifted back by the site offset, and it moves forward one day at each midnight
            // crossing found below.
            DateTime cday = cstart;
            // fday counts the index days still to be skipped. FirstDay 1 moves cday back one day
            // and leaves fday at 1, so shows are dropped until the first day crossing lowers it to
            // 0.
            int fday = Chan.ScrubStrings.FirstDay;
            cday = cday.Add(System.TimeSpan.FromDays(-fday));

            // dateflag means that the site's own dates are checked against cday. kDate points at
            // the next date in the bar-joined list, where index 0 is the first day.
            bool dateflag = false; //represents start status
            bool forceIndexDate = false;
            bool detailchecked = false;
            if (Chan.ScrubStrings.IndexDate != null)
            {
                // A force value lets an index whose first date is not today still be used, with
                // cday taken from the index.
                forceIndexDate = (Chan.ScrubStrings.IndexDate[0]).Contains("force");
            }
            int kDate = 0;

            // When the index carries dates, the first date must equal today unless the index_date
            // option holds "force"; otherwise the index is emptied so no shows are produced.
            if (cIndex.Date != "") // for those sites that have the date indicated on the index page
            {
                // Any exception in this block, such as an unreadable date, is swallowed. cday and
                // dateflag then keep the values they had when the exception was thrown.
                try
                {
                    // convert the date
                    cday = Convert.ToDateTime(cIndex.Date.Split('|')[0], Chan.ScrubStrings.SiteIniCultureInfo);
                    if ((Chan.ScrubStrings.IndexDate[0]).Contains("debug"))
                    {
                        utils.Log("\ndate conversion with cultureinfo : " + Chan.ScrubStrings.SiteIniCultureInfo);
                        utils.Log("date string scrubbed  : " + cIndex.Date.Split('|')[0]);
                        utils.Log("date after conversion : " + cday.ToShortDateString());
                    }
                    dateflag = true; //now it starts
                    // kDate 1 points at the second site date, the one expected after the first day
                    // crossing.
                    kDate = 1;
                    if (cday.Date != cstart.Date)
                    {
                        if (!forceIndexDate)
                        {
                            utils.Log("grabbing stopped!");
                            utils.Log("this site returns an indexpage for the wrong date");
                            System.Console.WriteLine("\nWrong date in indexpage, grabbing stopped");
                            // Clearing the text leaves SplitIndex nothing to split for this
                            // channel.
                            strIndex = "";
                        }
                        else
                        {
                            utils.Log("index_date 'force' option detected");
                            utils.Log("date in index " + cday.ToShortDateString() + " differs from 'today'");
                            utils.Log("date of first show = " + cday.ToShortDateString());
                        }
                    }
                }
                catch { }

            }

            // create the updated channel object
            UpdatedChannel UpdCh = new UpdatedChannel(Chan.xChannel, utils, cIndex);

            // indexblock holds one text block per show line. A null result means that no shows
            // were found, so only the logo and summary steps below run.
            string[] indexblock = cIndex.SplitIndex(strIndex, Chan.ScrubStrings);

            if (indexblock != null)
            {
                // create the grid from the index page
                DateTime start = cday.Date;
                DateTime stop = cday.Date;
                // A local copy of the one-show-only time. It moves a day forward each time a show
                // starts after it.
                DateTime highnoon = config.TimeOneShowOnly;
                int start_with_show = 0;
                bool start_next_with_next_show = false;
                // day_cross_marker counts the midnight crossings found from detail-page stops, and
                // it is added to every later detail stop of this channel.
                int day_cross_marker = 0;


                // FirstShow of -1 means the index starts with the previous day, so shows are
                // skipped until the first one on the next day.
                if (Chan.ScrubStrings.FirstShow != -1)
                {
                    // A FirstShow value skips that many leading lines of the index.
                    start_with_show = Chan.ScrubStrings.FirstShow;
                }
                else
                {
                    start_next_with_next_show = true;
                }

                // iLine is also moved forward inside the loop to skip overlap shows, and set to
                // the end to stop early.
                for (int iLine = start_with_show; iLine < indexblock.Length; iLine++)
                {
                    // The Scrub is given the line number before the line is scrubbed.
                    cIndex.n = iLine;

                    // create the new show
                    Show show = new Show();

                    // refresh scrub previous values for next index processing
                    SavePrevious(cIndex, cIndex);
                    // show.Lang is the two-letter language of the site culture, or en when there
                    // is no culture. It also selects the title element that stored shows are
                    // compared on.
                    show.Lang = (Chan.ScrubStrings.SiteIniCultureInfo != null) ? Chan.ScrubStrings.SiteIniCultureInfo.TwoLetterISOLanguageName : "en";
                    show.RatingSystem = Chan.ScrubStrings.RatingSystem;
                    show.EpisodeNumSystem = Chan.ScrubStrings.EpisodeNumSystem;
                    show.SubtitlesType = Chan.ScrubStrings.SubtitlesType;

                    bool laststart = false;
                    string skipshowreason = "";
                    bool forcedupdate = false;

                    // The day-first date text for this show, to which the clock times are
                    // appended.
                    string startdateshort = cday.ToString("dd/MM/yyyy", CultureInside);

                    // remember the previous show times
                    DateTime prevstart = start;
                    DateTime prevstop = stop;

                    // detailblock is the index text of the current show line.
                    string detailblock = indexblock[iLine];

                    // Fills cIndex with this line's start, stop, duration, title and other index
                    // values. The lookahead calls further down pass true instead of false.
                    cIndex.ScrubIndexShowDetails(detailblock, Chan.ScrubStrings, false);

                    string startstring = "";
                    string stopstring = "";
                    bool addadditionalshow = false;

                    // A line without a start cannot be placed in time, so it is skipped by setting
                    // laststart.
                    if (cIndex.Start != "")
                    {

                        //parse start from things like "19.30h"
                        string timestring = "";
                        try
                        {
                            // Start is parsed with the site culture and put into a fixed "HH:mm"
                            // form, so later parses only use en-GB.
                            DateTime dtime = DateTime.Parse(cIndex.Start, Chan.ScrubStrings.SiteIniCultureInfo);
                            // A start such as 7:30 pm, parsed under the site culture, becomes
                            // 19:30 here.
                            timestring = dtime.ToString("HH:mm", CultureInside);
                        }
                        catch (Exception e)
                        {
                            utils.Log("\ntime parsing error : " + e.Message);
                            utils.Log("start time scrubbed : " + cIndex.Start);
                            utils.Log("computer date/time format: " + DateTime.Now.ToString());
                            utils.Log("execution stopped");
                            Console.WriteLine("\ninvalid starttime, see log file for details");
                            Console.WriteLine("\ngrabbing stopped!");
                            summaries.SiteIniSummaries[Chan.Site].DateTimeError = 1;
                            // A start that cannot be parsed ends all processing of this channel.
                            break;
                        }

                        // startstring is the day-first date followed by HH:mm. When the show has
                        // no stop or duration, it also serves as the stop text.
                        startstring = startdateshort + " " + timestring;
                        stopstring = startstring;

                        // the stop
                        if (cIndex.Stop != "")
                        {
                            // A scrubbed stop is joined to the same date. A stop that ends up
                            // earlier than the start is handled later by the 4-hour rule.
                            stopstring = startdateshort + " " + cIndex.Stop;
                        }
                        else if (cIndex.Duration != "")
                        {

                            // compute the stop
                            TimeSpan durationTimeSpan = new TimeSpan(0);
                            try
                            {
                                // The TimeSpan is parsed under en-GB, so 01:30 reads as one hour
                                // and thirty minutes.
                                durationTimeSpan = TimeSpan.Parse(cIndex.Duration, CultureInside);
                                stop = DateTime.Parse(startstring, CultureInside).Add(durationTimeSpan);
                                // stopstring becomes the en-GB text of start plus duration. For
                                // example, 23:00 plus 01:30 gives 00:30 on the next date, and the
                                // text is parsed again after these branches.
                                stopstring = stop.ToString(CultureInside);
                            }
                            catch (Exception te)
                            {
                                utils.Log("\ntimeSpan parsing error : " + te.Message);
                                utils.Log("duration scrubbed " + cIndex.Duration);
                                utils.Log("execution stopped");
                                System.Console.WriteLine("\ninvalid duration, see log file for details");
                                System.Console.WriteLine("\ngrabbing stopped!");
                                summaries.SiteIniSummaries[Chan.Site].DateTimeError = 1;
                                iLine = indexblock.Length;
                                break;
                            }

                            // A duration that crosses midnight gets one extra day here.
                            if ((stop.Date - start.Date) == TimeSpan.FromDays(1))
                            {
                                stop += TimeSpan.FromDays(1);
                            }
                        }
                        else if (iLine < indexblock.Length - 1)
                        {
                            // scrub out next startstring
                            SavePrevious(cIndex, cPrevIndex);
                            // Without a stop or duration, the next line's start is used as this
                            // show's end. The current values are first copied as the Previous
                            // fields of cPrevIndex, and the next line is then scrubbed into it.
                            cPrevIndex.ScrubIndexShowDetails(indexblock[iLine + 1], Chan.ScrubStrings, true);

                            if (cPrevIndex.Start != "")
                            {
                                // When the next line has no start, stopstring stays equal to
                                // startstring and the show gets zero length.
                                stopstring = startdateshort + " " + cPrevIndex.Start;
                            }
                            stop = DateTime.Parse(stopstring, CultureInside);
                        }
                        else
                        {
                            // The last line without stop or duration cannot be given an end, so it
                            // is skipped.
                            laststart = true;
                        }

                        // start gets its parsed value only here, so the code above that read start
                        // still saw the previous show's start.
                        start = DateTime.Parse(startstring, CultureInside);
                        try
                        {
                            // A stop text that does not parse ends the processing of this channel,
                            // just like a bad start.
                            stop = DateTime.Parse(stopstring, CultureInside);
                        }
                        catch (Exception e)
                        {
                            utils.Log("\ntime parsing error : " + e.Message);
                            utils.Log("stop time scrubbed : " + cIndex.Stop);
                            utils.Log("execution stopped");
                            System.Console.WriteLine("\ninvalid stoptime, see log file for details");
                            System.Console.WriteLine("\ngrabbing stopped!");
                            summaries.SiteIniSummaries[Chan.Site].DateTimeError = 1;
                            break;
                        }


                    } //end of test if = ""
                    else
                    {
                        laststart = true;
                    }

                    // the start time in utc, as reported in the log
                    string start_utc_string = utils.ConvertToTime(start.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetUtc, false, Chan.ScrubStrings.Zone).ToString();

                    // the date in the index page
                    DateTime cIndexDate = cday;
                    // kDate walks through the list of site dates. Once it runs past the end,
                    // dateflag turns off and no further site date checks are made.
                    if (dateflag && (kDate < cIndex.Date.Split('|').Length))
                    {
                        cIndexDate = Convert.ToDateTime(cIndex.Date.Split('|')[kDate], Chan.ScrubStrings.SiteIniCultureInfo);
                    }
                    else
                    {
                        dateflag = false;
                    }

                    // stop before start
                    if (!laststart && (stop < start))
                    {
                        // Example of the 4-hour rule: a start of 23:30 and a stop of 00:15 on the
                        // same date are 23h15 apart, so the stop moves to the next day and the day
                        // crossing is counted. A start of 20:00 with a stop of 19:00 is only one
                        // hour apart, so the show is skipped as negative.
                        if ((start - stop) > TimeSpan.FromHours(4))
                        {
                            // assume next day
                            stop = stop.Add(TimeSpan.FromDays(1));
                            cday = cday.Add(TimeSpan.FromDays(1));
                            addadditionalshow = true;
                        }
                        else
                        {
                            laststart = true;
                            UpdCh.Crap += 1;
                            skipshowreason = "negative show time! at " + start_utc_string;
                        }
                    }

                    // start before previous stop
                    if (!laststart && (prevstop - start) > TimeSpan.FromHours(0))
                    {
                        // Example: after a show ending at 23:50, a start of 00:10 read on the same
                        // date lies before that stop, so start, stop and cday all move forward a
                        // day and the crossing is counted.
                        start = start.Add(TimeSpan.FromDays(1));
                        stop = stop.Add(TimeSpan.FromDays(1));
                        cday = cday.Add(TimeSpan.FromDays(1));
                        addadditionalshow = true;
                    }

                    if (start_next_with_next_show)
                    {
                        // In skip-first-day mode, shows before tomorrow are dropped. The first one
                        // after that is moved back a day, because the crossing was already counted
                        // for the previous day.
                        if (start < cstart.Date.AddDays(1))
                        {
                            // cstart carries the site offset, so tomorrow is counted from its
                            // date.
                            laststart = true;
                        }
                        else
                        {
                            start = start.AddDays(-1);
                            stop = stop.AddDays(-1);
                            cday = cday.AddDays(-1);
                            // addadditionalshow is cleared, so the day counter and the site date
                            // check below do not run for this crossing.
                            addadditionalshow = false;
                            start_next_with_next_show = false;
                        }
                    }

                    // The last day allowed is the smaller of the site's MaxDays-1 and the
                    // requested days. AllowLastDayOverflow allows one more day. Past that limit
                    // the loop stops.
                    int irDayRange = Chan.ScrubStrings.MaxDays - 1;
                    // Example: MaxDays 7 and config.Days 2 give a range of 2, so the first show
                    // dated after today plus 2 days stops the loop; with AllowLastDayOverflow the
                    // limit is today plus 3.
                    if (config.Days < irDayRange) { irDayRange = config.Days; }

                    if (!Chan.ScrubStrings.AllowLastDayOverflow)
                    {
                        if (start.Date > DateTime.Now.AddDays(irDayRange).Date)
                        {
                            laststart = true;
                            iLine = indexblock.Length; // needs to stop when start date not in range
                        }
                    }
                    else
                    {
                        if (start.Date > DateTime.Now.AddDays(irDayRange + 1).Date)
                        {
                            laststart = true;
                            iLine = indexblock.Length; // needs to stop when start date not in range
                        }
                    }

                    // day marker
                    if (addadditionalshow)
                    {
                        // A crossing advances the channel's day counter and show date, and it uses
                        // up one of the first days still to be skipped.
                        Chan.Day = Chan.Day + 1;
                        Chan.ShowDate = cday.Date;
                        fday--;

                        // check the site date
                        if (dateflag)
                        {
                            // While site dates are checked, the date at kDate must equal the new
                            // cday. A mismatch logs the reason and stops the channel.
                            cIndexDate = Convert.ToDateTime(cIndex.Date.Split('|')[kDate], Chan.ScrubStrings.SiteIniCultureInfo);
                            if (cIndexDate != cday)
                            {
                                laststart = true;
                                skipshowreason = " grabbing, Site error; indexpage for wrong date ( " + cIndexDate.ToString("d") + " should be " + cday.ToString("d") + ") !!";
                                iLine = indexblock.Length;
                            }
                            else
                            {
                                // kDate moves on only while it is still within the list, so the
                                // next crossing compares against the following site date.
                                if (kDate < (cIndex.Date.Split('|').Length)) { kDate++; }
                            }
                        }
                    }

                    // The date text is rebuilt from cday, which may have moved a day, and is used
                    // by the next-show and period checks below.
                    startdateshort = cday.ToString("dd-MM-yyyy");

                    // shows before the first requested day or before today
                    if (fday > 0)
                    {
                        // Shows are dropped while first days remain to be skipped.
                        laststart = true;
                    }
                    // Shows starting before midnight of the machine's current date are dropped as
                    // well.
                    if (start < DateTime.Now.Date)
                    {
                        laststart = true;
                    }

                    // test if we need to correct the stoptime to the next show's starttime
                    string nextdateshort = startdateshort;
                    DateTime nextday = cday.Date;
                    // The stop is checked against the next line's start, which is scrubbed again
                    // into cPrevIndex. The last line has no next line to check against.
                    if (iLine < indexblock.Length - 1)
                    {
                        // scrub out the next starttime
                        cPrevIndex.ScrubIndexShowDetails(indexblock[iLine + 1], Chan.ScrubStrings, true);
                        DateTime tnstart;
                        try
                        {
                            // The next start is read on this show's date; the corrections below
                            // move it when that date is wrong.
                            tnstart = DateTime.Parse(nextdateshort + " " + cPrevIndex.Start, CultureInside);
                        }
                        catch (Exception e)
                        {
                            utils.Log("\ntime parsing error : " + e.Message);
                            utils.Log("while checking the next show");
                            utils.Log("start time scrubbed : " + cPrevIndex.Start);
                            utils.Log("execution stopped");
                            Console.WriteLine("\ninvalid starttime, see log file for details");
                            Console.WriteLine("\ngrabbing stopped!");
                            summaries.SiteIniSummaries[Chan.Site].DateTimeError = 1;
                            // A next start that does not parse also ends the processing of this
                            // channel.
                            break;
                        }

                        // The next show's start is put on the right day with the same 4-hour rule.
                        // A gap of more than 20 hours is taken as a day counted twice, for example
                        // at a zone change, and is moved back a day.
                        if (((start - tnstart) > TimeSpan.FromHours(4)) || ((stop - tnstart) > TimeSpan.FromHours(4)))
                        {
                            // assume next day
                            tnstart = tnstart.Add(System.TimeSpan.FromDays(1));
                            // Example: this start of 23:40 and a next start of 00:05 read on the
                            // same date are 23h35 apart, so the next start moves to the following
                            // day.
                            nextday = nextday.Add(System.TimeSpan.FromDays(1));
                        }
                        else if ((tnstart - start) > TimeSpan.FromHours(20))//triggered on timezone change dayswitch
                        {
                            //special case - missing day
                            tnstart = tnstart.Add(System.TimeSpan.FromDays(-1));
                            // Example: this start of 00:30 and a next start of 23:00 on the same
                            // date are 22h30 apart, which is more than 20 hours, so the next start
                            // moves back a day.
                            nextday = nextday.Add(System.TimeSpan.FromDays(-1));
                        }

                        // tnstart2 holds the next start while the skip loop below walks forward.
                        DateTime tnstart2 = tnstart;

                        // A next start before this start means the listing overlaps earlier
                        // content, so lines are skipped until a start at or after this show, then
                        // this show's stop is worked out again.
                        if ((!Chan.ScrubStrings.NoPageOverlap) && (tnstart < start) && (iLine < indexblock.Length - 2))
                        {
                            // skip the shows that overlap with previous pages
                            do
                            {
                                // Each pass moves iLine past one line, and that line is never
                                // turned into a show. The loop stops at the first next start that
                                // is not earlier than this show's start, or when only two lines
                                // remain.
                                iLine = iLine + 1;
                                SavePrevious(cPrevIndex, cPrevIndex);
                                cPrevIndex.ScrubIndexShowDetails(indexblock[iLine + 1], Chan.ScrubStrings, true);
                                tnstart = tnstart2;
                                // nextday carries the date and is raised by one at each drop of
                                // more than 4 hours, so skipped lines that cross midnight are read
                                // on the right day.
                                tnstart2 = DateTime.Parse(nextday.ToString("dd/MM/yyyy", CultureInside) + " " + cPrevIndex.Start, CultureInside);

                                if ((tnstart - tnstart2) > TimeSpan.FromHours(4))
                                {
                                    // assume next day
                                    tnstart2 = tnstart2.Add(System.TimeSpan.FromDays(1));
                                    nextday = nextday.Add(System.TimeSpan.FromDays(1));
                                }
                            }
                            while ((tnstart2 < start) && (iLine < indexblock.Length - 2));

                            iLine = iLine + 1;

                            // process extra
                            if (cIndex.Stop != "")
                            {
                                // This show's stop is worked out again from its own scrubbed
                                // values, which cIndex still holds; when it has neither stop nor
                                // duration, the line after the new iLine is used.
                                stopstring = startdateshort + " " + cIndex.Stop;
                            }
                            else if (cIndex.Duration != "")
                            {

                                // compute the stop
                                TimeSpan durationTimeSpan = TimeSpan.Parse(cIndex.Duration, CultureInside);
                                stop = DateTime.Parse(startstring, CultureInside).Add(durationTimeSpan);
                                stopstring = stop.ToString();

                                if ((stop.Date - start.Date) == System.TimeSpan.FromDays(1))
                                {
                                    //special case - change day
                                    stop = stop + System.TimeSpan.FromDays(1);
                                }
                            }
                            else if (iLine < indexblock.Length - 1)
                            {
                                // scrub out next startstring
                                SavePrevious(cIndex, cPrevIndex);
                                // cPrevIndex is scrubbed from the line that follows the advanced
                                // iLine.
                                cPrevIndex.ScrubIndexShowDetails(indexblock[iLine + 1], Chan.ScrubStrings, true);

                                if (cPrevIndex.Start != "")
                                {
                                    stopstring = startdateshort + " " + cPrevIndex.Start;
                                }

                                stop = DateTime.Parse(stopstring, CultureInside);
                            }
                            else
                            {
                                laststart = true;
                            }
                            // end process extra
                        }
                        else if ((stop > tnstart) && (start < tnstart))
                        {
                            // Example of an overlap: a show from 20:00 to 21:30 with the next show
                            // at 21:00 gives t1 90 and t2 30, a ratio of 3, so it is skipped. With
                            // the next show at 21:15 the ratio is 6, so the show is kept and only
                            // its stop is cut.
                            skipshowreason = "overlapping show at " + start_utc_string;
                            TimeSpan tspe1 = stop - start;
                            double t1 = tspe1.TotalMinutes;
                            TimeSpan tspe2 = stop - tnstart;
                            double t2 = tspe2.TotalMinutes;
                            if ((t1 / t2) <= 3)
                            {
                                laststart = true;
                            }
                            else
                            {
                                utils.Log("  " + skipshowreason + ", stoptime corrected!");
                            }
                            // In both cases the stop is set to the next start; a skipped show's
                            // reason is logged at the end of the checks.
                            stop = tnstart;
                        }
                    }

                    // requested channel period
                    string periodindicator = "";
                    if (Chan.Period != "")
                    {
                        // The period is two clock times split at the dash, each read on this
                        // show's date text.
                        DateTime startperiod = DateTime.Parse(startdateshort + " " + Chan.Period.Split('-')[0].Trim(), CultureInside);
                        DateTime endperiod = DateTime.Parse(startdateshort + " " + Chan.Period.Split('-')[1].Trim(), CultureInside);
                        // A period like "22:00-02:00" ends after midnight, so the end moves to the
                        // next day.
                        if (endperiod <= startperiod) { endperiod = endperiod.AddDays(1); }
                        // A show must lie wholly inside the period to be kept without changes.
                        if (!((start >= startperiod) && (stop <= endperiod)))
                        {
                            laststart = true;
                            skipshowreason = "; not within requested channel period";
                        }
                        // A show that straddles the period start or end is kept and clipped, which
                        // overrides the skip just set.
                        if ((start < startperiod) && (stop > startperiod))
                        {
                            // The start is cut to the period start, and periodindicator puts a
                            // warning in front of the description.
                            start = startperiod;
                            laststart = false;
                            periodindicator = "WARNING : show starts before " + startperiod.ToString("t") + "!! ";
                            utils.Log("   start time before requested period start (" + startperiod.ToString("t") + "), start time adapted");
                        }
                        if ((start < endperiod) && (stop > endperiod))
                        {
                            stop = endperiod;
                            laststart = false;
                            periodindicator = "WARNING : show ends after " + endperiod.ToString("t") + "!! ";
                            utils.Log("   stop time after requested period end (" + endperiod.ToString("t") + "), stop time adapted");
                        }
                    }

                    // one show only per day mode
                    if (config.OneShowOnly)
                    {
                        // In one-show-only mode only the show that is running at the requested
                        // time is kept; a time already past is moved to the next day. The kept
                        // show is always updated, even when unchanged.
                        TimeSpan tsshow = stop - start;
                        // Example: with the time set to 20:00, a show from 19:30 to 21:00 has a
                        // tsmin of 30 minutes, within its 90 minutes, so it is kept and forced. A
                        // show starting at 21:00 gives a negative tsmin, the time moves to the
                        // next day and tsmin becomes 23 hours, so that show is skipped.
                        TimeSpan tsmin = highnoon - start;
                        if (tsmin < TimeSpan.FromTicks(0))
                        {
                            highnoon = highnoon.Add(System.TimeSpan.FromDays(1));
                            tsmin = tsmin + System.TimeSpan.FromDays(1);
                        }
                        if (tsmin > tsshow)
                        {
                            laststart = true;
                            skipshowreason = "show starting at " + start.ToString() + ",  one-show-only mode!";
                        }
                        else
                        {
                            forcedupdate = true;
                        }
                    }



                    // check for show without title
                    string test_title = cIndex.IndexTitle;
                    // A missing title skips the show and sets the site's no-title flag for the
                    // statistics.
                    if (test_title == "")
                    {
                        laststart = true;
                        UpdCh.Crap += 1;
                        skipshowreason = "show without a title at " + start_utc_string;
                        summaries.SiteIniSummaries[Chan.Site].NoTitle = 1;
                    }

                    // check Excludes
                    if (Chan.Excludes != null)
                    {
                        foreach (string exclude in Chan.Excludes)
                        {
                            // Excludes match anywhere in the title, ignoring case. Each matching
                            // entry adds one to Crap, so a single show can be counted more than
                            // once.
                            if (test_title.ToLower().Contains(exclude.ToLower()))
                            {
                                laststart = true;
                                UpdCh.Crap += 1;
                                skipshowreason = "; showtitle contains " + exclude;
                            }
                        }
                    }
                    // check Includes
                    if (Chan.Includes != null)
                    {
                        foreach (string include in Chan.Includes)
                        {
                            // Every include entry must appear in the title. Each missing entry
                            // adds to Crap and replaces the skip reason.
                            if (!test_title.ToLower().Contains(include.ToLower()))
                            {
                                laststart = true;
                                UpdCh.Crap += 1;
                                skipshowreason = "; showtitle doesn't contain " + include;
                            }
                        }
                    }

                    // check for too short/long shows
                    bool nos;
                    TimeSpan hskip;
                    TimeSpan mskip;


                    // With SkipOverrule, the site's three skip settings replace the global ones as
                    // a set.
                    if (Chan.ScrubStrings.SkipOverrule)
                    {
                        nos = Chan.ScrubStrings.NoSkip;
                        hskip = Chan.ScrubStrings.HourSkip;
                        mskip = Chan.ScrubStrings.MinuteSkip;
                    }
                    else
                    {
                        nos = config.NoSkip;
                        hskip = config.HourSkip;
                        mskip = config.MinuteSkip;
                    }

                    if (!(nos))
                    {

                        // The short-show check is off when mskip is zero. The long-show check has
                        // no such guard, so a zero hskip skips every show.
                        if ((mskip != TimeSpan.FromMinutes(0)) && ((stop - start <= mskip)) && !(laststart))
                        {
                            laststart = true;
                            UpdCh.Crap += 1;
                            skipshowreason = "show shorter than " + mskip.Minutes.ToString() + " minute(s) at " + start_utc_string + " title " + test_title;
                        }
                        // Example: with hskip at 12 hours, a show of exactly 12 hours is skipped,
                        // because the test is greater than or equal. With mskip at 1 minute, a
                        // show of 1 minute is skipped too.
                        if (((stop - start) >= hskip))
                        {
                            laststart = true;
                            UpdCh.Crap += 1;
                            skipshowreason = "show longer than " + hskip.Hours.ToString() + " hour(s) at " + start_utc_string + " title " + test_title;
                        }
                    }

                    // Marked local so the zone transition and DST checks below treat the values as
                    // wall-clock time.
                    start = System.DateTime.SpecifyKind(start, DateTimeKind.Local);
                    stop = System.DateTime.SpecifyKind(stop, DateTimeKind.Local);

                    // check daylight saving in transition
                    if (!laststart)
                    {
                        // InTransition and IsDst are asked of the site zone, not of the machine's
                        // zone.
                        bool stopintr = Chan.ScrubStrings.Zone.InTransition(stop);
                        bool startintr = Chan.ScrubStrings.Zone.InTransition(start);
                        // A stop inside the spring-forward gap is moved to one minute before the
                        // cutover; a start inside it is moved to the first valid time after it; a
                        // show entirely inside the gap is skipped.
                        if ((stopintr) && (!startintr))
                        {
                            // adapt stoptime to first valid time (minus 1 min) of summertime for winter stop times
                            TimeZones.OffsetInfo Infostop = Chan.ScrubStrings.Zone.GetOffsets(stop);
                            if (Chan.ScrubStrings.Zone.IsDst(stop))
                            {
                                // CutoverDate minus one minute is the last valid time before the
                                // change.
                                stop = Infostop.CutoverDate.AddMinutes(-1);
                                utils.Log("Stop time " + stopstring + " is not valid in Daylight Saving Time!");
                                utils.Log("changed to last valid time " + stop.ToString("dd/MM/yyyy hh:mm"));
                                cIndex.IndexDescription += "-- Changed stoptime! -- ";
                            }
                        }
                        if (startintr)
                        {
                            if (!stopintr)
                            {
                                // adapt starttime to first valid time for summertime for winter start times
                                TimeZones.OffsetInfo Infostart = Chan.ScrubStrings.Zone.GetOffsets(start);
                                if (Chan.ScrubStrings.Zone.IsDst(start))
                                {
                                    // The new start is the cutover time plus the zone's DST
                                    // offset.
                                    start = Infostart.CutoverDate.Add(Infostart.DstOffset);
                                    utils.Log("Start time " + startstring + " is not valid in Daylight Saving Time!");
                                    utils.Log("changed to next valid time " + start.ToString("dd/MM/yyyy hh:mm"));
                                    cIndex.IndexDescription += "-- Changed starttime! -- ";
                                }

                            }
                            else
                            {
                                // skip shows wich start and stop in the daylight saving transition
                                laststart = true;
                                skipshowreason = "a show scheduled in the DayLight Saving Time transition period\n      unvalid start at " + start + " and stop at " + stop;
                            }
                        }
                    }

                    if (laststart)
                    {
                        // A skipped show without a reason, such as one out of range or before
                        // today, is not logged.
                        if (skipshowreason != "") { utils.Log("   skipped " + skipshowreason); }
                    }
                    else
                    {
                        // correct starttime for daylight saving time

                        // check if dst correction is needed
                        bool needsdst = true;

                        // process config.mode ( f = freeze dst)
                        foreach (string MODE in config.Mode.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (MODE == "f")
                            {
                                needsdst = false;
                            }
                        }

                        // no correction needed when time diffs are equal
                        if (Chan.ScrubStrings.TimeOffsetDst == Chan.ScrubStrings.TimeOffsetStd)
                        {
                            // When both offsets are equal there is nothing to switch, so the UTC
                            // offset field is appended instead.
                            needsdst = false;
                        }

                        string xml_start;
                        if (needsdst)
                        {
                            // actual correction is constant for all shows
                            if (!Chan.forwardlookingdstswitched)
                            {
                                // start time
                                bool adstart = Chan.ScrubStrings.Zone.IsDst(start);
                                // Start and stop each get the DST or the standard suffix,
                                // according to the zone state at their own time.
                                if (adstart)
                                {
                                    xml_start = start.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetDst;
                                }
                                else
                                {
                                    xml_start = start.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetStd;
                                }

                                // The first time the zone state differs from the stored Dst, the
                                // new suffix, which is everything after the 14 digits, is frozen
                                // in timeoffsetswitched. forwardlookingdstswitched then sends
                                // every later show of this channel to the branch below, without
                                // further zone checks.
                                if (adstart != Chan.ScrubStrings.Dst)
                                {
                                    Chan.ScrubStrings.Dst = adstart;
                                    Chan.forwardlookingdstswitched = true;
                                    // The offset suffix starts after the 14-digit yyyyMMddHHmmss
                                    // time.
                                    Chan.timeoffsetswitched = xml_start.Substring(14);
                                    utils.Log("\ncoming 'Day-Light-Saving-Time' change!");
                                    utils.Log("time-offset change for all shows after starttime " + xml_start);
                                    utils.Log("starting with show : " + test_title + " at local time " + start.ToString("dd/MM/yyyy HH:mm") + "\n");
                                }


                                // end time
                                bool adend = Chan.ScrubStrings.Zone.IsDst(stop);
                                if (adend)
                                {
                                    stopstring = stop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetDst;
                                }
                                else
                                {
                                    stopstring = stop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetStd;
                                }


                                if (adend != Chan.ScrubStrings.Dst)
                                {
                                    Chan.ScrubStrings.Dst = adend;
                                    Chan.forwardlookingdstswitched = true;
                                    Chan.timeoffsetswitched = stopstring.Substring(14);
                                    utils.Log("\ncoming 'Day-Light-Saving-Time' change!");
                                    utils.Log("time-offset change for all shows after stoptime " + stopstring);
                                    utils.Log("starting with show : " + test_title + " at local time " + stop.ToString("dd/MM/yyyy HH:mm") + "\n");
                                }
                            }
                            else
                            {
                                // After a switch, start and stop both take the frozen suffix.
                                xml_start = start.ToString("yyyyMMddHHmmss") + Chan.timeoffsetswitched;
                                stopstring = stop.ToString("yyyyMMddHHmmss") + Chan.timeoffsetswitched;
                            }
                        }
                        else
                        {
                            // no need for dst for start- and endtime
                            xml_start = start.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetUtc;
                            // From here on stopstring holds the stop in the same form as
                            // xml_start.
                            stopstring = stop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetUtc;
                        }

                        // test if the show needs to be updated
                        bool forceinsert = false;
                        // s is the default type; it is replaced by c, g, r or n before a show is
                        // inserted.
                        string type = "s";
                        XmlNodeList schannel;
                        // Without a stop on the detail page the stored show must match both start
                        // and stop; with one only start is compared, since the stop may still
                        // change.
                        if (!Chan.ScrubStrings.HasDetailStop)
                        {
                            // Matches are looked up in the channel's own document, whose root is
                            // channel. Start and stop are compared as full strings, offset suffix
                            // included.
                            schannel = Chan.xChannel.SelectNodes(@"/channel/programme[@start = """ + xml_start + @""" and @stop = """ + stopstring + @"""]");
                        }
                        else
                        {
                            schannel = Chan.xChannel.SelectNodes("/channel/programme[@start = \"" + xml_start + "\"]");
                        }
                        // A stored show at this start counts as already present when its title
                        // matches closely enough.
                        if (schannel.Count >= 1)
                        {
                            // check if multiple entries of this show
                            float match = 0;
                            string strch = "";
                            string lang = show.Lang;
                            // Of several stored shows at the same start, only the best title match
                            // is kept and the others are removed.
                            if (schannel.Count > 1)
                            {
                                utils.Log("multiple entry of a show at " + xml_start);
                                for (int j = 0; j < schannel.Count; j++)
                                {
                                    // Example with stored matches of 0.5, 0.8 and 0.3: the first
                                    // becomes the best, the second beats it so the first is
                                    // removed, and the third is removed as worse.
                                    strch = schannel[j].SelectSingleNode("title[@lang = '" + lang + "']").InnerText;
                                    float m = utils.TitleMatchLev(strch, test_title);
                                    if (m > match)
                                    {
                                        if (j > 0)
                                        {
                                            xTarget.Remove(schannel[j - 1]);

                                        }
                                        match = m;
                                    }
                                    else
                                    {
                                        xTarget.Remove(schannel[j]);

                                    }
                                }
                            }
                            // schannel[0] is read from the query result that was taken before any
                            // removal.
                            strch = schannel[0].SelectSingleNode(@"title[@lang = """ + lang + @"""]").InnerText;

                            // catch epg titles that contain an icon with title length issue
                            string strch2 = strch.Split(':')[0];
                            // Both titles are cut at the first colon, so Film: Part 2 is compared
                            // as Film.
                            test_title = test_title.Split(':')[0];
                            // A (?) or (!) marker in either title forces the update, whatever the
                            // match.
                            if (strch2.Contains("(?)") || strch2.Contains("(!)")) { forcedupdate = true; }
                            if (test_title.Contains("(?)") || test_title.Contains("(!)")) { forcedupdate = true; }
                            match = utils.TitleMatchLev(strch2, test_title);

                            // forceinsert set means the show is already present. It stops the
                            // write below unless forcedupdate is set.
                            if (match >= Chan.ScrubStrings.TitleMatch)
                            {
                                forceinsert = true;
                            }

                        }
                        // Shows with a close title match are left unchanged unless an update is
                        // forced.
                        if ((!(forceinsert)) || (forcedupdate))
                        {
                            // check if it's gap, updated episode or new show
                            if (config.Mode.Contains(@"m"))
                            {
                                utils.recordTimePerUpdate("Start");
                            }

                            string detailsshowurl = cIndex.UrlShow;
                            string subindex = cIndex.IndexUrlSub;

                            // Inside the range already in the guide a show either replaces shows
                            // it overlaps (c) or fills a gap (g, or r inside a repair range);
                            // outside that range it is new (n). Times are compared on the first 12
                            // digits, to the minute.
                            if ((UpdCh.dtLatestTo != UpdCh.dtEarliestFrom) && (start < UpdCh.dtLatestTo) && (stop > UpdCh.dtEarliestFrom))
                            {
                                // In XPath 1.0 the < and > tests turn both sides into numbers, so
                                // the first 12 digits compare as yyyyMMddHHmm values and the
                                // offset suffix is ignored.
                                XmlNodeList nlupd = Chan.xChannel.SelectNodes(@"/channel/programme[substring(@start,1,12) < """ + stopstring.Substring(0, 12) + @""" and substring(@stop,1,12) > """ + xml_start.Substring(0, 12) + @"""]");

                                // A show that overlaps stored shows inside the known range becomes
                                // a change.
                                if (nlupd.Count > 0)
                                {
                                    // replace
                                    type = "c";

                                    // The overlapped shows are removed and one is added, so the
                                    // count goes down by the overlap count less one.
                                    UpdCh.Shows = UpdCh.Shows - nlupd.Count + 1;
                                    // Example: one new show overlapping two stored ones lowers
                                    // Shows by one.
                                    UpdCh.Changed += 1;
                                    summaries.NbrOfUpdates += 1;

                                    int rn = 0;
                                    foreach (XmlNode node1 in nlupd)
                                    {
                                        string rs1 = node1.Attributes["start"].InnerText;
                                        string rs2 = node1.Attributes["stop"].InnerText;
                                        DateTime dt1 = utils.ConvertToTime(rs1, true, null);
                                        DateTime dt2 = utils.ConvertToTime(rs2, true, null);
                                        string pt1 = node1["title"].InnerText;
                                        // A plain channel drops every overlapped show. A combined
                                        // channel keeps partly overlapped shows and trims them to
                                        // this show's edges.
                                        if (!(Chan.CombiChannel))
                                        {
                                            // Replaces entries describe the overlapped shows for
                                            // the correction log.
                                            show.Replaces[rn] = "Replaces ----- start = " + utils.ConvertToTime(rs1, false, Chan.ScrubStrings.Zone).ToString() + " stop = " + utils.ConvertToTime(rs2, false, Chan.ScrubStrings.Zone).ToString() + " title = " + pt1;
                                        }
                                        else if (dt2 <= stop && dt1 >= start) // show covered completely
                                        {
                                            xTarget.Remove(nlupd[rn]);
                                            show.Replaces[rn] = "Replaces ----- start = " + utils.ConvertToTime(rs1, false, Chan.ScrubStrings.Zone).ToString() + " stop = " + utils.ConvertToTime(rs2, false, Chan.ScrubStrings.Zone).ToString() + " title = " + pt1;
                                        }
                                        else if (dt2 > start && dt1 < start)
                                        {
                                            // CorrectShowTime cuts the earlier show's stop to the
                                            // new start.
                                            xTarget.CorrectShowTime(node1, "stop", xml_start, config);
                                            show.Replaces[rn] = "";
                                        }
                                        else if (dt1 < stop && dt2 > stop)
                                        {
                                            xTarget.CorrectShowTime(node1, "start", stopstring, config);
                                            show.Replaces[rn] = "";
                                            // The node's own start is set here as well, after
                                            // CorrectShowTime was given the new stop text.
                                            node1.Attributes["start"].Value = stopstring;
                                        }
                                        else if ((dt1 < prevstart) && (dt2 > stop))
                                        { // new show in the middle
                                            show.Replaces[rn] = "";
                                        }
                                        rn++;
                                    }
                                    // For a plain channel the overlapped shows are removed after
                                    // the loop, once their log text has been built.
                                    if (!Chan.CombiChannel)
                                    {
                                        foreach (XmlNode node1 in nlupd)
                                        {
                                            xTarget.Remove(node1);
                                        }
                                    }
                                }
                                else if (nlupd.Count == 0)
                                { // add == gap btw 2 existing shows

                                    type = "g";
                                    // Repair ranges are 12-digit start and stop values under
                                    // repairs in the channel document. A gap show whose first 12
                                    // digits of start and stop lie inside one range becomes r.
                                    XmlNodeList rnl = Chan.xChannel.SelectNodes("//repairs/repair");
                                    if (rnl.Count > 0)
                                    {
                                        foreach (XmlNode rnode in rnl)
                                        {
                                            long rstart = Int64.Parse(rnode.Attributes["start"].Value);
                                            long rstop = Int64.Parse(rnode.Attributes["stop"].Value);
                                            if (Int64.Parse(xml_start.Substring(0, 12)) >= rstart && Int64.Parse(stopstring.Substring(0, 12)) <= rstop)
                                            {
                                                type = "r";
                                            }
                                        }
                                    }
                                    // The show right after the gap is only used for the log text.
                                    XmlNode node1 = Chan.xChannel.SelectSingleNode(@"/channel/programme[substring(@start,1,12) >= """ + stopstring.Substring(0, 12) + @"""]");
                                    // The times of the show after the gap go through ConvertToTime
                                    // with the site zone, and are used only for the log line.
                                    string rs1 = utils.ConvertToTime(node1.Attributes["start"].InnerText, false, Chan.ScrubStrings.Zone).ToString();
                                    string rs2 = utils.ConvertToTime(node1.Attributes["stop"].InnerText, false, Chan.ScrubStrings.Zone).ToString();
                                    string pt1 = node1["title"].InnerText;
                                    show.Replaces[0] = "Added before - start = " + rs1 + " stop = " + rs2 + " title = " + pt1;

                                    //updates CNT_Changed counter
                                    summaries.NbrOfUpdates += 1;
                                    UpdCh.Gabs += 1;
                                    UpdCh.Shows += 1;
                                }
                            }
                            else
                            {
                                // add, new show

                                if (start >= UpdCh.dtLatestTo) { UpdCh.Added2End += 1; }
                                // A new show at or after the end of the stored range counts as
                                // added to the end, and one at or before its beginning counts as
                                // added to the beginning.
                                if (stop <= UpdCh.dtEarliestFrom) { UpdCh.Added2Begin += 1; }
                                type = "n";
                                summaries.NbrOfNewShows += 1;
                                UpdCh.Shows += 1;
                            }

                            // A forced update is always typed r, whatever the overlap test chose.
                            if (forcedupdate) { type = "r"; }

                            show.Start = xml_start;
                            show.Stop = stopstring;
                            // The channel id comes from the id attribute of the channel document's
                            // root.
                            show.Channel = Chan.xChannel.DocumentElement.Attributes["id"].Value;
                            show.Type = type;

                            // get detail info from the url in the index page

                            bool g = true;

                            // don't grab detailpages when index_only is set
                            if (Chan.ScrubStrings.IndexPageOnly || detailsshowurl == "")
                            {
                                // No detail page is fetched for index-only sites or for lines
                                // without a show url; the type letter is printed directly instead.
                                g = false;
                            }


                            if (g)
                            {
                                string detailblock1 = null;
                                string detailblock2 = "";

                                // show delay
                                int delayshow = config.ShowDelay;
                                if (Chan.ScrubStrings.ShowDelay != 0)
                                {
                                    delayshow = Chan.ScrubStrings.ShowDelay;
                                }
                                // Unlike the channel and index delays, this wait comes before
                                // every detail fetch, the first one included.
                                utils.Wait(delayshow);


                                // check for allowance only once per site
                                if (!config.Mode.Contains("!") && (!detailchecked) && (Chan.Allowed))
                                {
                                    // detailchecked is local to this call, so robots are checked
                                    // at most once per UpdateChannel run, on the first qualifying
                                    // show url. The subindex url is checked only when the show url
                                    // is allowed.
                                    if (detailsshowurl.StartsWith("http") && !(detailsshowurl.Contains("http://localhost")))
                                    {
                                        Chan.Allowed = Chan.ScrubStrings.CheckRobots(detailsshowurl, config);
                                        if ((subindex != "") && (Chan.Allowed))
                                        {
                                            Chan.Allowed = Chan.ScrubStrings.CheckRobots(subindex, config);
                                        }
                                        detailchecked = true;
                                        if (!Chan.Allowed)
                                        {
                                            Console.WriteLine("\n\n  !! -- WARNING : " + Chan.Site + " doesn't allow epg grabbing !!");
                                            Console.WriteLine("it is advised to disable this channel / site from your channel list\n");
                                            utils.Log("\n\n  !! -- WARNING : " + Chan.Site + " doesn't allow epg grabbing !!");
                                            utils.Log("it is advised to disable this channel / site from your channel list\n");
                                            summaries.SiteIniSummaries[Chan.Site].RobotsDisallow = 1;
                                        }
                                    }
                                }



                                // create optional detail url headers
                                string[] urlheaders = null;
                                if ((Chan.ScrubStrings.ShowUrlHeaders) != null)
                                {
                                    // Detail headers are expanded with cIndex, so they can use the
                                    // current line's index and temp values.
                                    urlheaders = new string[(Chan.ScrubStrings.ShowUrlHeaders.Length)];

                                    bool stdebug = false;
                                    try
                                    {
                                        if ((Chan.ScrubStrings.ShowUrl[0]).Contains("debug")) { stdebug = true; }
                                    }
                                    catch { }

                                    if (!stdebug)
                                    {
                                        foreach (String op in Chan.ScrubStrings.Operations.Values)
                                        {
                                            if (op.StartsWith("index_urlshow") && op.Contains("(debug"))
                                            {
                                                stdebug = true;
                                                break;
                                            }
                                        }
                                    }

                                    for (int i = 0; i < Chan.ScrubStrings.ShowUrlHeaders.Length; i++)
                                    {
                                        string hdr = Chan.ScrubStrings.ShowUrlHeaders[i];
                                        if ((hdr).Contains("'index_variable_element'") || (hdr).Contains("'index_temp") || (hdr).Contains("'temp") || (hdr).Contains("config_credentials"))
                                        {
                                            if (stdebug)
                                            {
                                                utils.Log("\nindex_urlshow.header:");
                                                utils.Log(hdr);
                                                utils.Log("\texpanded to :");
                                            }
                                            hdr = cIndex.Compose(hdr, false);
                                            if (stdebug)
                                            {
                                                utils.Log(hdr);
                                            }
                                        }
                                        urlheaders[i] = hdr;
                                        if (hdr.StartsWith("postdata="))
                                        {
                                            // A postdata header is also kept on ScrubStrings for
                                            // the detail request.
                                            Chan.ScrubStrings.ShowUrlPostData = hdr;
                                        }
                                    }
                                }



                                // showurlheaders keeps the detail headers, because urlheaders is
                                // reused for the subdetail headers next. When both subdetail
                                // header sets exist, the later one is what the subdetail fetches
                                // receive.
                                string[] showurlheaders = urlheaders;

                                // create optional index-detail url headers
                                if ((Chan.ScrubStrings.IndexSubdetailUrlHeaders) != null)
                                {
                                    urlheaders = new string[(Chan.ScrubStrings.IndexSubdetailUrlHeaders.Length)];

                                    bool stdebug = false;
                                    try
                                    {
                                        if ((Chan.ScrubStrings.IndexSubdetailUrl[0]).Contains("debug")) { stdebug = true; }
                                    }
                                    catch { }

                                    if (!stdebug)
                                    {
                                        foreach (String op in Chan.ScrubStrings.Operations.Values)
                                        {
                                            if (op.StartsWith("index_urlsubdetail") && op.Contains("(debug"))
                                            {
                                                stdebug = true;
                                                break;
                                            }
                                        }
                                    }

                                    for (int i = 0; i < Chan.ScrubStrings.IndexSubdetailUrlHeaders.Length; i++)
                                    {
                                        string hdr = Chan.ScrubStrings.IndexSubdetailUrlHeaders[i];
                                        if ((hdr).Contains("'index_variable_element'") || (hdr).Contains("'index_temp") || (hdr).Contains("'temp") || (hdr).Contains("'subdetail_temp") || (hdr).Contains("config_credentials"))
                                        {
                                            if (stdebug)
                                            {
                                                utils.Log("\nindex_urlsubdetail.header:");
                                                utils.Log(hdr);
                                                utils.Log("\texpanded to :");
                                            }
                                            hdr = cIndex.Compose(hdr, false);
                                            if (stdebug)
                                            {
                                                utils.Log(hdr);
                                            }
                                        }
                                        urlheaders[i] = hdr;
                                        if (hdr.StartsWith("postdata="))
                                        {
                                            Chan.ScrubStrings.IndexSubdetailUrlPostData = hdr;
                                        }
                                    }
                                }


                                // create optional subdetail url headers
                                if ((Chan.ScrubStrings.SubdetailUrlHeaders) != null)
                                {
                                    urlheaders = new string[(Chan.ScrubStrings.SubdetailUrlHeaders.Length)];

                                    bool stdebug = false;
                                    try
                                    {
                                        if ((Chan.ScrubStrings.SubdetailUrl[0]).Contains("debug")) { stdebug = true; }
                                    }
                                    catch { }

                                    if (!stdebug)
                                    {
                                        foreach (String op in Chan.ScrubStrings.Operations.Values)
                                        {
                                            if (op.StartsWith("urlsubdetail") && op.Contains("(debug"))
                                            {
                                                stdebug = true;
                                                break;
                                            }
                                        }
                                    }

                                    for (int i = 0; i < Chan.ScrubStrings.SubdetailUrlHeaders.Length; i++)
                                    {
                                        string hdr = Chan.ScrubStrings.SubdetailUrlHeaders[i];
                                        if ((hdr).Contains("'index_variable_element'") || (hdr).Contains("'index_temp") || (hdr).Contains("'temp") || (hdr).Contains("'subdetail_temp") || (hdr).Contains("config_credentials"))
                                        {
                                            if (stdebug)
                                            {
                                                utils.Log("\nurlsubdetail.header:");
                                                utils.Log(hdr);
                                                utils.Log("\texpanded to :");
                                            }
                                            hdr = cIndex.Compose(hdr, false);
                                            if (stdebug)
                                            {
                                                utils.Log(hdr);
                                            }
                                        }
                                        urlheaders[i] = hdr;
                                        if (hdr.StartsWith("postdata="))
                                        {
                                            Chan.ScrubStrings.SubdetailUrlPostData = hdr;
                                        }
                                    }
                                }




                                if (!config.Mode.Contains(@"w") && (Chan.ScrubStrings.GrabEngine != "wget"))
                                {
                                    // The detail fetch receives the show's type letter and the
                                    // robots flag. Subdetail pages are fetched only when the
                                    // detail page came back.
                                    detailblock1 = grab.FetchHtmlPage(new string[] { detailsshowurl }, "detail", Chan.ScrubStrings, showurlheaders, show.Type, config, utils, Chan.Allowed);
                                    if (detailblock1 != null)
                                    {
                                        // Subdetail urls from the index are separated by bars.
                                        // Each one is fetched, and the results are joined in
                                        // order.
                                        foreach (string suburl in subindex.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                                        {
                                            detailblock2 = detailblock2 + grab.FetchHtmlPage(new string[] { suburl }, "subdetail", Chan.ScrubStrings, urlheaders, "", config, utils, Chan.Allowed);
                                        }
                                    }
                                }
                                else
                                {
                                    detailblock1 = grab.FetchHtmlPageWithWget(detailsshowurl, false, Chan.ScrubStrings, show.Type, config, "nobat");
                                    if (detailblock1 != null)
                                    {
                                        foreach (string suburl in subindex.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                                        {
                                            detailblock2 = detailblock2 + grab.FetchHtmlPage(new string[] { suburl }, "subdetail", Chan.ScrubStrings, urlheaders, "", config, utils, Chan.Allowed);
                                        }
                                    }
                                }


                                if (detailblock1 != null)
                                {
                                    if (!Chan.ScrubStrings.KeepTabs)
                                    {
                                        // Tabs are handled as for the index text.
                                        detailblock1 = detailblock1.Replace("\t", " ");
                                        detailblock2 = detailblock2.Replace("\t", " ");
                                    }

                                    // Detail pages mask "|" with a marker of their own, different
                                    // from the index one.
                                    detailblock1 = detailblock1.Replace("|", "!??!");
                                    detailblock2 = detailblock2.Replace("|", "!??!");

                                    // ScrubShowDetails fills the detail values, and IndexScrub is
                                    // cleared afterwards.
                                    cIndex.ScrubShowDetails(detailblock1, Chan.ScrubStrings);

                                    cIndex.IndexScrub = false;
                                    // UrlSub is read from the detail page and may name more
                                    // subdetail pages. Their text is appended after the pages
                                    // named by the index.
                                    if (cIndex.UrlSub != "")
                                    {
                                        foreach (String suburl2 in cIndex.UrlSub.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                                        {

                                            if (!config.Mode.Contains(@"w") && (Chan.ScrubStrings.GrabEngine != "wget"))
                                            {
                                                detailblock2 = detailblock2 + grab.FetchHtmlPage(new string[] { suburl2 }, "subdetail", Chan.ScrubStrings, urlheaders, "", config, utils, Chan.Allowed);
                                            }
                                            else
                                            {
                                                detailblock2 = detailblock2 + grab.FetchHtmlPageWithWget(suburl2, false, Chan.ScrubStrings, "", config, "nobat");
                                            }
                                        }
                                    }

                                    // Subdetail values are scrubbed only when some subdetail text
                                    // arrived.
                                    if (detailblock2 != null && detailblock2 != "") { cIndex.ScrubSubDetails(detailblock2, Chan.ScrubStrings); }
                                }
                                else
                                {
                                    // When the detail page fails, only the index data is used for
                                    // the rest of this show.
                                    cIndex.ClearDetails();
                                }
                            }
                            else
                            {
                                Console.Write(show.Type);
                            }

                            // process detail stop when grabbed from detailpage and indicated in scrub strings
                            if (Chan.ScrubStrings.HasDetailStop)
                            {
                                // Sites whose detail page carries a stop or a duration can correct
                                // the index stop here.
                                if ((cIndex.StopAlternative != "") || (cIndex.DurationAlternative != ""))
                                {
                                    DateTime newactualstop = stop;

                                    //get stop variable alternative
                                    if (cIndex.StopAlternative != "")
                                    {
                                        // The alternative stop is parsed with the machine culture,
                                        // and an unreadable value leaves the stop unchanged.
                                        if (!DateTime.TryParse(cIndex.StopAlternative, out newactualstop))
                                        {
                                            newactualstop = stop;
                                        }
                                    }
                                    //get stop variable - alternative2
                                    else if (cIndex.DurationAlternative != "")
                                    {
                                        TimeSpan timespanstop;
                                        // An unreadable duration keeps the current length of the
                                        // show.
                                        if (!(TimeSpan.TryParse(cIndex.DurationAlternative, out timespanstop)))
                                        {
                                            timespanstop = stop - start;
                                        }
                                        newactualstop = start.Add(timespanstop);
                                    }

                                    // account for index time with day modifier
                                    newactualstop = newactualstop + TimeSpan.FromDays(day_cross_marker);

                                    // stop more than 4 hours before start, assume next day
                                    if ((newactualstop < start) && ((start - newactualstop) > TimeSpan.FromHours(4)))
                                    {
                                        // Example: with a start of 23:00 and a detail stop of
                                        // 00:30 on the start's date, the two are 22h30 apart, so
                                        // the stop moves a day and day_cross_marker becomes 1,
                                        // which then adds a day to every later detail stop of this
                                        // channel.
                                        day_cross_marker++;
                                        newactualstop = newactualstop.Add(System.TimeSpan.FromDays(1));
                                    }


                                    // A changed stop rebuilds stopstring with the suffix for the
                                    // zone state at the new stop.
                                    if (newactualstop != stop)
                                    {
                                        stop = newactualstop;

                                        DateTime stoppass;
                                        if (Chan.ScrubStrings.Dst)
                                        {
                                            stoppass = utils.ConvertToTime(stop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetDst, false, Chan.ScrubStrings.Zone);
                                        }
                                        else
                                        {
                                            stoppass = utils.ConvertToTime(stop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetStd, false, Chan.ScrubStrings.Zone);
                                        }
                                        // The DST choice here uses the site zone, as elsewhere.
                                        bool ddst = Chan.ScrubStrings.Zone.IsDst(stop);
                                        if (ddst)
                                        { stopstring = stop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetDst; }
                                        else
                                        { stopstring = stop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetStd; }
                                    }
                                }


                            }

                            string title = "";
                            // The detail title is used when it is not null; otherwise the
                            // subdetail title is used.
                            if (cIndex.Title != null) { title = cIndex.Title; }
                            else { title = cIndex.SubdetailTitle; }
                            // With a detail page but no title from it, the index title is used and
                            // marked "(?)", so a later run will update the show.
                            if (g && (title == "")) { title = cIndex.IndexTitle + " (?)"; }
                            // Without a detail page, the detail values are cleared and the index
                            // title is used.
                            if (!g)
                            {
                                cIndex.ClearDetails();
                                title = cIndex.IndexTitle;
                            }
                            string sTitle = title;
                            // The detail title is cut to the index title length plus 10 before
                            // matching, so a longer detail title can still match.
                            if (sTitle.Length > (cIndex.IndexTitle.Trim().Length + 10)) { sTitle = sTitle.Substring(0, (cIndex.IndexTitle.Trim().Length + 10)); }
                            // Example: for an index title of News, the detail title is cut to 14
                            // characters before TitleMatchLev compares the two.
                            float match = utils.TitleMatchLev(sTitle, cIndex.IndexTitle.Trim());
                            if ((match < Chan.ScrubStrings.TitleMatch) && !(forcedupdate))
                            {

                                // A poor match is only logged, when detail pages were used and a
                                // threshold is set; the show is still written.
                                if (g && (Chan.ScrubStrings.TitleMatch > 0))
                                {
                                    utils.Log("   suspicious      title in index page  = " + cIndex.IndexTitle);
                                    if (title == sTitle) { utils.Log("      differs from title in showdetails = " + title); }
                                    else { utils.Log("      differs from title in showdetails = " + sTitle + "....."); }
                                }
                            }

                            // Characters that are not valid in XML are stripped from the title
                            // before it goes into the target.
                            show.Title = utils.stripNonValidXMLCharacters(title);



                            title = "";
                            // The original title and its language come from the detail page first,
                            // then from the subdetail page, then from the index.
                            if (cIndex.TitleOriginal != "") { title = cIndex.TitleOriginal; show.TitleLanguage = cIndex.TitleLangauge; }
                            else if (cIndex.SubdetailTitleOriginal != "") { title = cIndex.SubdetailTitleOriginal; show.TitleLanguage = cIndex.SubdetailTitleLangauge; }
                            else if (cIndex.IndexTitleOriginal != "") { title = cIndex.IndexTitleOriginal; show.TitleLanguage = cIndex.IndexTitleLangauge; }
                            if (title != "") { show.TitleOriginal = utils.stripNonValidXMLCharacters(title.Replace("|", " ").Trim()); }


                            title = "";
                            if (cIndex.SubTitle != null) { title = cIndex.SubTitle; }
                            else { title = cIndex.SubdetailSubTitle; }
                            if (title != "" || cIndex.IndexSubTitle != "")
                            {

                                string stitle = "";
                                // Example: an index subtitle Part 1 and a detail subtitle The
                                // Start become Part 1. The Start.
                                if (cIndex.IndexSubTitle != "" && title != "") { stitle = cIndex.IndexSubTitle + "|" + title; }
                                else if (cIndex.IndexSubTitle != "" && title == "") { stitle = cIndex.IndexSubTitle; }
                                else { stitle = title; }

                                if (stitle != "") { show.SubTitle = utils.stripNonValidXMLCharacters(stitle.Replace("|", ". ").Trim()); }
                            }

                            // A combined channel always gets a description, so that its site
                            // location can be added.
                            if (cIndex.Description != "" || cIndex.SubdetailDescription != "" || cIndex.IndexDescription != "" || Chan.CombiChannel)
                            {
                                string category = "";
                                // Example: index A., detail B and an empty subdetail give A.|B||,
                                // then A.|B|, then A|B|. The trailing bar is dropped, and the
                                // result is A. B.
                                category = cIndex.IndexDescription + "|" + cIndex.Description + "|" + cIndex.SubdetailDescription + "|";

                                // Parts are joined with "|" and then each separator becomes ". ".
                                // Empty parts and trailing dots are removed first, so no doubled
                                // ". " appears.
                                category = category.Replace(@"||", @"|").Replace(@".|", @"|").Replace(@". |", @"|");
                                if (category.StartsWith("|"))
                                {
                                    category = category.Substring(1, category.Length - 1);
                                }

                                if (category.EndsWith("|"))
                                {
                                    category = category.Substring(0, category.Length - 1);
                                }
                                category = category.Replace("|", ". ").Trim();
                                // Char 133 is the single-character ellipsis in some Windows code
                                // pages, written out as three dots.
                                category = category.Replace((char)133 + "", "...");
                                category = utils.stripNonValidXMLCharacters(category);
                                string siteloc = "";
                                string showtype = "";
                                if (Chan.CombiChannel)
                                {
                                    // The combined channel's site channel and url are appended in
                                    // brackets.
                                    siteloc = " (" + Chan.SiteChannel + Chan.ScrubStrings.SiteUrl + ")";
                                }
                                if (!config.Mode.Contains("n"))
                                {
                                    // The show type letter is appended unless mode n is set.
                                    showtype = " (" + show.Type + ")";
                                }

                                show.Description = periodindicator + category + siteloc + showtype.Trim();
                            }


                            if (cIndex.Category != "" || cIndex.IndexCategory != "" || cIndex.SubdetailCategory != "")
                            {
                                // Categories join the index, detail and subdetail values in that
                                // order, and empty parts are skipped.
                                string[] categories = (cIndex.IndexCategory + "|" + cIndex.Category + "|" + cIndex.SubdetailCategory).Split('|');


                                int ic = 0;
                                int bc = 0;
                                foreach (string category in categories)
                                {
                                    if (category != "")
                                    {
                                        // check if this category already added
                                        bool newone = false;
                                        // Exact duplicate categories from index, detail and
                                        // subdetail are added only once.
                                        if (ic > 0)
                                        {
                                            for (int j = 0; j < show.Category.Count; j++)
                                            {
                                                // exact match
                                                if (category == show.Category[j])
                                                {
                                                    newone = true;
                                                }
                                            }
                                        }
                                        if (!newone)
                                        {
                                            // bc counts the stored categories, while ic counts
                                            // every non-empty one seen, so the duplicate check
                                            // starts with the second category.
                                            show.Category[bc] = utils.stripNonValidXMLCharacters(category.Trim());
                                            bc++;
                                        }
                                        ic++;
                                    }
                                }
                            }

                            if (cIndex.Director != "" || cIndex.IndexDirector != "" || cIndex.SubdetailDirector != "")
                            {
                                // Directors are gathered from the index, detail and subdetail
                                // values in that order, with empty parts dropped. Unlike
                                // categories, duplicates are kept. Actors, presenters, producers,
                                // writers, composers and commentators below follow the same
                                // pattern.
                                string[] directors = (cIndex.IndexDirector + "|" + cIndex.Director + "|" + cIndex.SubdetailDirector).Split('|');

                                int i = 0;
                                foreach (string director in directors)
                                {
                                    if (director != "")
                                    {
                                        show.Directors[i] = utils.stripNonValidXMLCharacters(director.Trim());
                                        i++;
                                    }
                                }
                            }

                            if (cIndex.Actor != "" || cIndex.IndexActor != "" || cIndex.SubdetailActor != "")
                            {
                                string[] actors = (cIndex.IndexActor + "|" + cIndex.Actor + "|" + cIndex.SubdetailActor).Split('|');
                                int i = 0;
                                foreach (string actor in actors)
                                {
                                    if (actor != "")
                                    {
                                        show.Actors[i] = utils.stripNonValidXMLCharacters(actor.Trim());
                                        i++;
                                    }
                                }
                            }

                            if (cIndex.Presenter != "" || cIndex.IndexPresenter != "" || cIndex.SubdetailPresenter != "")
                            {
                                string[] pres = (cIndex.IndexPresenter + "|" + cIndex.Presenter + "|" + cIndex.SubdetailPresenter).Split('|');
                                int i = 0;
                                foreach (string pre in pres)
                                {
                                    if (pre != "")
                                    {
                                        show.Presenters[i] = utils.stripNonValidXMLCharacters(pre.Trim());
                                        i++;
                                    }
                                }
                            }

                            if (cIndex.Producer != "" || cIndex.IndexProducer != "" || cIndex.SubdetailProducer != "")
                            {
                                string[] producers = (cIndex.IndexProducer + "|" + cIndex.Producer + "|" + cIndex.SubdetailProducer).Split('|');
                                int i = 0;
                                foreach (string prod in producers)
                                {
                                    if (prod != "")
                                    {
                                        show.Producers[i] = utils.stripNonValidXMLCharacters(prod.Trim());
                                        i++;
                                    }
                                }
                            }

                            if (cIndex.Writer != "" || cIndex.IndexWriter != "" || cIndex.SubdetailWriter != "")
                            {
                                string[] wr = (cIndex.IndexWriter + "|" + cIndex.Writer + "|" + cIndex.SubdetailWriter).Split('|');
                                int i = 0;
                                foreach (string writer in wr)
                                {
                                    if (writer != "")
                                    {
                                        show.Writers[i] = utils.stripNonValidXMLCharacters(writer.Trim());
                                        i++;
                                    }
                                }
                            }

                            if (cIndex.Composer != "" || cIndex.IndexComposer != "" || cIndex.SubdetailComposer != "")
                            {
                                string[] composers = (cIndex.IndexComposer + "|" + cIndex.Composer + "|" + cIndex.SubdetailComposer).Split('|');
                                int i = 0;
                                foreach (string composer in composers)
                                {
                                    if (composer != "")
                                    {
                                        show.Composers[i] = utils.stripNonValidXMLCharacters(composer.Trim());
                                        i++;
                                    }
                                }
                            }

                            if (cIndex.Commentator != "" || cIndex.IndexCommentator != "" || cIndex.SubdetailCommentator != "")
                            {
                                string[] commr = (cIndex.IndexCommentator + "|" + cIndex.Commentator + "|" + cIndex.SubdetailCommentator).Split('|');
                                int i = 0;
                                foreach (string commentator in commr)
                                {
                                    if (commentator != "")
                                    {
                                        show.Commentators[i] = utils.stripNonValidXMLCharacters(commentator.Trim());
                                        i++;
                                    }
                                }
                            }

                            if (cIndex.Rating != "" || cIndex.IndexRating != "" || cIndex.SubdetailRating != "")
                            {
                                // Example: an empty index rating, a detail rating of 12 and an
                                // empty subdetail rating, with icons empty, i1 and empty, give
                                // RatingValue[0] 12 and RatingIcon[0] i1, because j has already
                                // moved past the empty first rating.
                                string[] rating = (cIndex.IndexRating + "|" + cIndex.Rating + "|" + cIndex.SubdetailRating).Split('|');
                                string[] iconc = (cIndex.IndexRatingIcon + "|" + cIndex.RatingIcon + "|" + cIndex.SubdetailRatingIcon).Split('|');
                                int i = 0;
                                int j = 0;
                                // Icons are matched to ratings by position in the joined list, so
                                // an empty rating still moves the icon index on.
                                foreach (string ratingv in rating)
                                {
                                    if (ratingv != "")
                                    {
                                        show.RatingValue[i] = utils.stripNonValidXMLCharacters(ratingv.Trim());
                                        if (j < iconc.Length) { show.RatingIcon[i] = utils.stripNonValidXMLCharacters(iconc[j].Trim()); }
                                        i++;
                                        j++;
                                    }
                                    else
                                    {
                                        j++;
                                    }
                                }
                            }

                            // Production date, star rating, episode number, icon, aspect and
                            // quality prefer the detail value, then the subdetail value, then the
                            // index value.
                            if (cIndex.ProductionDate != "") { show.ProductionDate = cIndex.ProductionDate; }
                            else if (cIndex.SubdetailProductionDate != "") { show.ProductionDate = cIndex.SubdetailProductionDate; }
                            else if (cIndex.IndexProductionDate != "") { show.ProductionDate = cIndex.IndexProductionDate; }

                            if (cIndex.StarRating != "") { show.StarRating[0] = cIndex.StarRating; }
                            else if (cIndex.SubdetailStarRating != "") { show.StarRating[0] = cIndex.SubdetailStarRating; }
                            else if (cIndex.IndexStarRating != "") { show.StarRating[0] = cIndex.IndexStarRating; }
                            if (show.StarRating != null) { show.StarRatingSystem[0] = ""; }

                            if (cIndex.EpisodeNum != "") { show.EpisodeNum = cIndex.EpisodeNum; }
                            else if (cIndex.SubdetailEpisodeNum != "") { show.EpisodeNum = cIndex.SubdetailEpisodeNum; }
                            else if (cIndex.IndexEpisodeNum != "") { show.EpisodeNum = cIndex.IndexEpisodeNum; }

                            show.EpisodeNum = utils.stripNonValidXMLCharacters(show.EpisodeNum);

                            if (cIndex.ShowIcon != "") { show.ShowIcon = cIndex.ShowIcon; }
                            else if (cIndex.SubdetailShowIcon != "") { show.ShowIcon = cIndex.SubdetailShowIcon; }
                            else if (cIndex.IndexShowIcon != "") { show.ShowIcon = cIndex.IndexShowIcon; }

                            show.ShowIcon = utils.stripNonValidXMLCharacters(show.ShowIcon);

                            if (cIndex.VideoAspect != "") { show.VideoAspect = cIndex.VideoAspect; }
                            else if (cIndex.SubdetailVideoAspect != "") { show.VideoAspect = cIndex.SubdetailVideoAspect; }
                            else if (cIndex.IndexVideoAspect != "") { show.VideoAspect = cIndex.IndexVideoAspect; }

                            show.VideoAspect = utils.stripNonValidXMLCharacters(show.VideoAspect);

                            if (cIndex.VideoQuality != "") { show.VideoQuality = cIndex.VideoQuality; }
                            else if (cIndex.SubdetailVideoQuality != "") { show.VideoQuality = cIndex.SubdetailVideoQuality; }
                            else if (cIndex.IndexVideoQuality != "") { show.VideoQuality = cIndex.IndexVideoQuality; }

                            show.VideoQuality = utils.stripNonValidXMLCharacters(show.VideoQuality);

                            // A flag is set when any of the three sources gives exactly true;
                            // otherwise it stays null.
                            if (cIndex.Subtitles == "true" || cIndex.IndexSubtitles == "true" || cIndex.SubdetailSubtitles == "true") { show.Subtitles = "true"; }
                            else { show.Subtitles = null; }

                            if (cIndex.Premiere == "true" || cIndex.IndexPremiere == "true" || cIndex.SubdetailPremiere == "true") { show.Premiere = "true"; }
                            else { show.Premiere = null; }

                            if (cIndex.PreviousShown == "true" || cIndex.IndexPreviousShown == "true" || cIndex.SubdetailPreviousShown == "true") { show.PreviousShown = "true"; }
                            else { show.PreviousShown = null; }

                            // insert the new show in the xml target document
                            xTarget.Insert(show);
                            if (config.Mode.Contains(@"m"))
                            {
                                utils.recordTimePerUpdate("Stop");
                            }

                            // Shows that are not new are logged as corrections, and forced updates
                            // are logged with their own label.
                            if ((show.Type != "n") && (!forcedupdate))
                            {
                                utils.Log(UpdCh, show, "epg correction : ");
                            }

                            if (forcedupdate)
                            {
                                if (config.OneShowOnly)
                                {
                                    utils.Log(UpdCh, show, "forced update, one-show-only mode : ");
                                }
                                else { utils.Log(UpdCh, show, "forced update : "); }
                            }
                        } //end if(!forceinsert)
                        else
                        { // if forceinsert
                            // A show that is already present prints a dot and counts as unchanged.
                            Console.Write(".");
                            UpdCh.UnChanged += 1;
                        }
                    } //end of laststart=true
                } // end loop while start in range
            }
            else
            {
                utils.Log("Cannot find any shows on the Index Page !");
                Console.WriteLine("\nCannot find any shows on the Index Page !");
            }


            // setup logos and update programme summary
            if (UpdCh.Logo != null)
            {
                // A scrubbed logo is added to the channel in the target.
                xTarget.InsertChannelLogo(UpdCh);
            }

            // update the shows number
            XmlNodeList xmlnodes;
            // A name holding a double quote cannot go inside a double-quoted XPath literal, so
            // single quotes are used.
            if (UpdCh.Name.Contains("\""))
            {
                // With a quote in the name, the whole document is searched with //programme
                // instead of /tv/programme.
                xmlnodes = xTarget.XTarget.SelectNodes(@"//programme[@channel = '" + UpdCh.Name + @"']");
            }
            else
            {
                xmlnodes = xTarget.XTarget.SelectNodes(@"/tv/programme[@channel = """ + UpdCh.Name + @"""]");
            }
            // The show count is taken from the target again, since inserts and removals above
            // changed it.
            UpdCh.Shows = xmlnodes.Count;


            // In mode m the time per update is shown when any update happened, and the timer is
            // then reset.
            if (config.Mode.Contains(@"m"))
            {
                TimeSpan runningtime = utils.tsTimePerUpdate;
                if ((runningtime.TotalSeconds > 0) && (UpdCh.Added2Begin + UpdCh.Added2End + UpdCh.Gabs + UpdCh.Changed > 0))
                {
                    string secs = runningtime.TotalSeconds.ToString();
                    // Example: 1.234567 seconds is shown as 1.23.
                    if (secs.Length > 4) { secs = secs.Substring(0, 4); }
                    Console.WriteLine("\n" + secs + " sec/update");
                    utils.recordTimePerUpdate("Reset");
                }
                else
                {
                    Console.Write("\n");
                }
            }
            else
            {
                Console.Write("\n");
            }

            // print summaries info
            utils.Log(UpdCh, null, "\n   Summary for update of ");
            // A channel counts as inactive when it has no shows at all or its index could not be
            // split.
            if (UpdCh.Shows == 0 || indexblock == null)
            {
                // Shows here is the recounted total, so a channel left with no shows in the target
                // counts as inactive.
                summaries.SiteIniSummaries[Chan.Site].ChannelsInactive += 1;
            }

            // return the update status
            if ((UpdCh.Gabs + UpdCh.Changed + UpdCh.Added2Begin + UpdCh.Added2End) > 0) { return true; }
            else { return false; }
        }
    }
}
