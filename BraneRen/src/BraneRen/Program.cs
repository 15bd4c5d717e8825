/*
 * Runs one guide-grabbing job: Main calls ConsoleApplication, maps any escaping exception to an
 * exit code, pauses and exits. ConsoleApplication picks the configuration folder, restarts the
 * log, and loads the configuration and source guide. For every group and channel it fetches index
 * pages, passes their text to UpdateChannel or copies another channel through UpdateAsChannel,
 * then writes the target guide. UpdateChannel turns the index into shows, filters them, compares
 * them with stored shows, fetches details when needed and inserts merged records. The static
 * fields config, settings, monitoring and summaries are shared: config must be loaded, and
 * settings set to the current group, before UpdateChannel runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using System.Globalization;
using System.Text.RegularExpressions;

using FENRIREL.Common;
using FENRIREL.Common.Extentions;


namespace BraneRen
{

    /// <summary>
    /// All members of this class are static and are reached through the class name, so the fields
    /// below act as process-wide state shared by the grabbing loop and the helper methods.
    /// </summary>
    class Program
    {

        /// <summary>
        /// String form of the operating system version. ConsoleApplication searches it for
        /// "Microsoft Windows" to decide whether the default Windows folders are tried, and it is
        /// copied verbatim into every site record of the statistics payload.
        /// </summary>
        private static string os = Convert.ToString(Environment.OSVersion);
        /// <summary>
        /// Runtime version text, written to the log only at debug level when the job starts.
        /// </summary>
        private static string env = Convert.ToString(Environment.Version);

        /// <summary>
        /// Folder that holds the configuration file and the log file; ConsoleApplication sets it
        /// before anything is loaded. File names are concatenated onto it directly, so it is kept
        /// ending in a directory separator. If no folder argument is given on a system without the
        /// Windows marker, it keeps its empty initial value and those names resolve against the
        /// working directory.
        /// </summary>
        public static string ConfigIniLogPath = "";
        public static string SiteIniUserFolderName = "siteini.user";
        public static string SiteIniPackFolderName = "siteini.pack";
        /// <summary>
        /// Taken when the class's static fields are initialised, which happens before any of them
        /// is first read. It is the start time printed when the log file opens and the base for the
        /// elapsed time printed in ConsoleApplication's finally block.
        /// </summary>
        public static DateTime JobStart = DateTime.Now;

        /// <summary>
        /// True while shows are being grabbed; ConsoleApplication clears it after post-processing
        /// has been started.
        /// </summary>
        public static bool runninggrab = true;

        /// <summary>
        /// Per-site counters shared by the whole run and indexed by the channel's site name.
        /// Failure flags such as CookieNotFound, NoIndexPage, RobotsDisallow and NoTitle are
        /// assigned 1 rather than incremented, so each records only whether the failure happened at
        /// least once for that site. The statistics block turns these flags into the errors object
        /// of each site record.
        /// </summary>
        public static Summaries summaries = new Summaries();
        public static SiteIniSummary siteinisummary = new SiteIniSummary();

        /// <summary>
        /// Assembly version converted to ConsoleVersion through that type's explicit conversion;
        /// ConsoleUsage prints it through the Version property.
        /// </summary>
        private static ConsoleVersion version = (ConsoleVersion)Assembly.GetExecutingAssembly().GetName().Version;
        public static ConsoleVersion Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// Configuration loaded from the chosen folder inside ConsoleApplication. It stays null if
        /// the run stops earlier, which Main checks before reading its Mode.
        /// </summary>
        public static Config config;
        /// <summary>
        /// Settings of the channel group being processed. UpdateChannel reads delays and the
        /// one-show-only time from here rather than from its arguments, so ConsoleApplication
        /// assigns it before each group's channels. After grabbing it is left pointing at the first
        /// group's settings.
        /// </summary>
        public static ConfigGroupSettings settings;
        /// <summary>
        /// Timing helper created right after the configuration. When the mode contains "m",
        /// UpdateChannel and UpdateAsChannel start and stop its per-update timer around each
        /// change.
        /// </summary>
        public static Monitoring monitoring;

        /// <summary>
        /// Width used to centre the banner lines, and the length of the dashed rule under them.
        /// </summary>
        private const int DEFAULT_CONSOLE_WIDTH = 80;

        /// <summary>
        /// Entry point. Any exception from ConsoleApplication, including the one it rethrows after
        /// logging the job duration, is mapped here to an exit code. The process always ends
        /// through Environment.Exit, so the code reaches the caller as the errorlevel.
        /// </summary>
        private static void Main(string[] args)
        {
            // Fixes the thread culture to British English so DateTime formatting and parsing
            // follow the day-first order everywhere. UpdateChannel builds period dates as
            // "dd/MM/yyyy" and parses them with CurrentCulture, which relies on this.
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-GB");
            int exitCode = 0;
            try
            {
                // Returns 0 on success and 1 when the folder argument does not exist; every other
                // failure arrives as an exception.
                exitCode = ConsoleApplication(args);
            }
            catch (Exception Ex)
            {
                // InvalidSyntaxException and types derived from it get their own detail logging.
                // The inner tests compare exact types, so a class derived from
                // InvalidConfigException or InvalidSiteIniSyntaxException, rather than one of
                // those two types itself, takes the generic branch with code 2000.
                if (Ex.GetType().IsSubclassOf(typeof(InvalidSyntaxException)) || Ex.GetType() == typeof(InvalidSyntaxException))
                {
                    if (Ex.GetType() == typeof(InvalidConfigException))
                    {
                        exitCode = 3000;  // InvalidConfigException;
                        (Ex as InvalidConfigException).LogExceptionDetails(Log.Lvl.Critical);
                    }
                    else if (Ex.GetType() == typeof(InvalidSiteIniSyntaxException))
                    {
                        exitCode = 4000;  // InvalidSiteIniSyntaxException;
                        (Ex as InvalidSiteIniSyntaxException).LogExceptionDetails(Log.Lvl.Critical);
                    }
                    else
                    {
                        exitCode = 2000;  // InvalidSyntaxException;
                        (Ex as InvalidSyntaxException).LogExceptionDetails(Log.Lvl.Critical);
                    };
                }
                else
                {
                    // Anything outside that family is reported with its message and stack trace on
                    // every output and ends with code 1000.
                    exitCode = 1000;  // Other exception;
                    Log.LogLine(Log.Lvl.Critical, "Unhandled Exception", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Critical, "\r\n" + Ex.Message, true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Critical, "\r\n" + Ex.StackTrace, true, Log.OutputType.All);
                }
            }
            // Any non-zero code, including 1 from a missing folder, adds a pointer to the log file
            // and a stop notice.
            if (exitCode != 0)
            {
                Log.LogLine(Log.Lvl.Critical, "For detailed info, see log file " + Log.getLogFile(), true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Critical, "Execution stopped", true, Log.OutputType.All);
            }

            // wait 5 secs to let user examine at debugging and at errors and when normal operation wait to minimize hammering

            if ((config == null) || (!config.Mode.Contains("~")))
            {
                // Pauses five seconds unless the mode contains "~". When config was never loaded
                // the pause always happens, because the null test comes first and short-circuits
                // the Mode lookup.
                Utils.Wait(5.0);
            }

            // Ends the process immediately with the chosen code; nothing after this runs.
            Environment.Exit(exitCode);
        }

        /// <summary>
        /// Runs the whole job in a fixed order: banner, folder selection, log file reset,
        /// configuration and source load, the channel loop, the duration line, post-processing,
        /// statistics and a final pause. The folder must be known before the log file is named, and
        /// config must be loaded before the loop because both the loop and UpdateChannel read it.
        /// </summary>
        private static int ConsoleApplication(string[] args)
        {
            // ------------------------------------------------------------------

            string strTitle = "";
            // Starts from an empty string, so the result is exactly DEFAULT_CONSOLE_WIDTH dashes.
            strTitle = strTitle.PadRight(DEFAULT_CONSOLE_WIDTH, '-');

            // The identity set here feeds the console title, the banner and the NameVersionAuthor
            // string later handed to WriteChannelListFile.
            ProgramInfo.SetFullName("LorveTro+Plus/w MDB & REX Postprocess");
            ProgramInfo.SetAuthor("Alex Sampleton");
            ProgramInfo.AddCoAuthor("Robin Testwood");
            ProgramInfo.SetVersion((ConsoleVersion)Assembly.GetExecutingAssembly().GetName().Version);

            // store the console title                                
            Console.Title = ProgramInfo.NameVersion + " -- " + ProgramInfo.Author;

            // Banner lines are buffered so they can go to the console now and be replayed into the
            // log file once its path is known, since the folder is chosen only after the banner is
            // shown.
            LogMessageList cout = new LogMessageList();

            cout.LogLine(Log.Lvl.Always, "");
            cout.LogLine(Log.Lvl.Always, ProgramInfo.NameVersion.CenterString(DEFAULT_CONSOLE_WIDTH));
            cout.LogLine(Log.Lvl.Always, "");
            cout.LogLine(Log.Lvl.Always, ProgramInfo.Author.CenterString(DEFAULT_CONSOLE_WIDTH));
            foreach (string coAuthr in ProgramInfo.CoAuthors)
            {
                cout.LogLine(Log.Lvl.Always, coAuthr.CenterString(DEFAULT_CONSOLE_WIDTH));
            };
            cout.LogLine(Log.Lvl.Always, "");
            cout.LogLine(Log.Lvl.Always, "thanks to Casey Demoman and all the contributing users".CenterString(DEFAULT_CONSOLE_WIDTH));
            cout.LogLine(Log.Lvl.Always, strTitle.CenterString(DEFAULT_CONSOLE_WIDTH));
            cout.LogLine(Log.Lvl.Always, "");

            // Written before setLogFile is called, so at this point they only reach the console;
            // the same list is sent again to the log file further down.
            Log.LogMessages(cout, Log.OutputType.All);
            // Logging is enabled for the startup messages; once the configuration is loaded,
            // config.Logging decides.
            Log.Enable = true;

            // ------------------------------------------------------------------

            // parse command line arguments             
            //      path to config folder and config file in that folder may be present as first command-line argument
            //            otherwise default locations: 
            //               %LOCALAPPDATA%/LorveTro+Plus
            //               C:\ProgramData\PrideRa\LorveTro

            if (args.Length == 1)   // only foldername argument allowed
            {
                // Adds a trailing separator so later concatenations such as the log file name
                // produce a path inside the folder; for example D:\epg becomes D:\epg\ before the
                // existence test.
                if (!args[0].EndsWith(Path.DirectorySeparatorChar.ToString())) args[0] += Path.DirectorySeparatorChar;
                // lets see if the argument directory exists
                if (Directory.Exists(args[0]))
                {
                    ConfigIniLogPath = args[0].ToString();
                }
                else
                {
                    Log.LogLine(Log.Lvl.Error, "", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Error, args[0] + " doesn't exist!", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Error, "", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Error, "correct the commandline parameter to match an existing path!", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Error, "", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Error, "Excecution will stop!", true, Log.OutputType.All);
                    // Returns before the log file is set up; Main then prints the log-file pointer
                    // and waits.
                    return 1; // ErrorLevel
                }
            }
            else if (os.Contains("Microsoft Windows"))
            {
                // Picks the first existing folder among two fixed candidates, checked in order.
                // bLogPathFound stops the second from overriding the first, and if neither exists
                // the second path is used anyway.
                bool bLogPathFound = false;
                string strPath = "";
                strPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\LorveTro+Plus\";
                if ((!bLogPathFound) && (Directory.Exists(strPath)))
                {
                    ConfigIniLogPath = strPath;
                    bLogPathFound = true;
                }
                // Second candidate; it is only taken when the folder under LocalApplicationData
                // was not found.
                strPath = @"C:\ProgramData\PrideRa\LorveTro\";
                if ((!bLogPathFound) && (Directory.Exists(strPath)))
                {
                    ConfigIniLogPath = strPath;
                    bLogPathFound = true;
                }
                if (!bLogPathFound) ConfigIniLogPath = @"C:\ProgramData\PrideRa\LorveTro\";
            }
            else
            {
                // Reached when the argument count is not one and the OS string lacks the Windows
                // marker. Usage is printed, but the method goes on with ConfigIniLogPath
                // unchanged.
                ConsoleUsage();
            };

            // prepare the log file
            string strLogFile = ConfigIniLogPath + "LorveTro++.log.txt";
            // The previous run's log is deleted so each run starts a fresh file; File.Delete does
            // not throw when the file is absent.
            File.Delete(strLogFile);
            Log.setLogFile(strLogFile);
            // Debug level is set for the file, so the debug lines written below end up in it.
            Log.setLogLevel(Log.Lvl.Debug);
            // Replays the buffered banner into the new log file only, since the console already
            // shows it.
            Log.LogMessages(cout, Log.OutputType.LogFile);
            Log.LogLine(Log.Lvl.Always, "Job started at " + JobStart.ToString(), true, Log.OutputType.All);

            // ------------------------------------------------------------------
            // this is where the real program action starts

            Exception lastException = null;
            // Exceptions from here on are held in lastException so the finally block can still log
            // the job duration before rethrowing.
            try
            {
                // just some debugging info
                Log.LogLine(Log.Lvl.Debug, "", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Debug, "Running  on: " + os, true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Debug, "Environment: " + env, true, Log.OutputType.All);

                // Type.GetType returns null unless the Mono runtime is loaded. The runtime's
                // display name is read through its non-public static GetDisplayName method,
                // invoked with a null target because it is static.
                Type monoType = Type.GetType("Mono.Runtime");
                if (monoType != null)
                {
                    MethodInfo displayName = monoType.GetMethod("GetDisplayName", BindingFlags.NonPublic | BindingFlags.Static);
                    if (displayName != null) Log.LogLine(Log.Lvl.Debug, "Mono version: " + displayName.Invoke(null, null), true, Log.OutputType.All);
                }

                Log.LogLine(Log.Lvl.Debug, "", true, Log.OutputType.All);

                TimeZones.Initialize();

                // load the configuration file
                config = new Config(Path.Combine(ConfigIniLogPath, "LorveTro++.config.xml"));
                monitoring = new Monitoring();
                // Until grabbing begins, the configuration's logging flag decides whether log
                // output is produced.
                Log.Enable = config.Logging;

                // load the source xmltv guide file
                XmlSource xSource = new XmlSource(config);

                // When the source guide does not pass, the channel loop is skipped entirely, but
                // the post-processing and statistics after the try block still run.
                if (xSource.Pass == true)
                {
                    // The target guide starts from the loaded source document. Every channel
                    // update is applied to it, and it is written to disk after each channel.
                    XmlTarget xTarget = new XmlTarget(xSource.XSource, config);

                    // Grabbing runs when the post-process section is empty (its first entry is
                    // null) or when any entry contains "grab=true". For example, a section holding
                    // only post-processing entries without that text skips the grab, so only
                    // post-processing runs.
                    bool isGrab = false;

                    if (config.PostProcess[0] != null)
                    {
                        foreach (string pP in config.PostProcess)   // check to see if only post processing is requested
                        {
                            if (pP.Contains("grab=true")) { isGrab = true; };
                        }
                    }
                    else isGrab = true;                                              // in case of empty postprocess section default is grab

                    if (isGrab == true)
                    {
                        // for each channelgroup
                        Log.LogLine(Log.Lvl.Info, "", true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Info, "", true, Log.OutputType.All);
                        // Legend for the single characters printed per show on the console: "i"
                        // for index pages, "." for a show left unchanged, and the show type
                        // letters c, g, r and n that UpdateChannel prints or stores.
                        Log.LogLine(Log.Lvl.Info, "      i=index  .=same  c=change  g=gab  r=replace  n=new", true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Info, "", true, Log.OutputType.All);
                        // Logging is forced on for the grabbing output regardless of
                        // config.Logging; LogSpecial still routes to the file only when
                        // config.Logging is false.
                        Log.Enable = true;  // enable log out for the grabbing process

                        // Counts every channel handled, including skipped ones, across all groups.
                        // It gives the "(n/total)" position in the log lines and suppresses the
                        // channel delay before the very first channel of the run.
                        int cnt = 0;

                        foreach (ConfigGroup group in config.ChannelGroups)
                        {

                            Log.LogLine(Log.Lvl.Info, "", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Info, String.Format("Group ({0}) {1}:", group.Number, group.Name), true, Log.OutputType.All);
                            // Timespan counts extra days, so a Timespan of 0 is reported as 1 day
                            // and 2 as 3 days.
                            Log.LogLine(Log.Lvl.Info, "update requested for - " + group.Channels.Count +
                                          " - out of - " + config.TotalChannelCnt + " - channels for " + Convert.ToString(group.Settings.Timespan + 1) + " day(s)", true, Log.OutputType.All);

                            // DateTime.MinValue marks one-show-only mode as off; any other value
                            // is the time of the single show to keep.
                            if (DateTime.MinValue != group.Settings.TimeOneShowOnly)
                            {
                                Log.LogLine(Log.Lvl.Info, "one-show-only mode for show around " + group.Settings.TimeOneShowOnly.ToString("t"), true, Log.OutputType.All);
                            }
                            // get the settings for this channelgroup
                            settings = group.Settings;


                            // for each channel in a group grab the EPG data
                            foreach (ConfigGroupChannel chan in group.Channels)
                            {
                                // Gathers the configuration, the source channel documents and this
                                // group's settings for one channel.
                                ChannelToUpdate Chan = new ChannelToUpdate(config, xSource.XChannels, group, chan);
                                // the siteini is shared by the site's channels: each starts from the zone's current DST state, as at the siteini's load
                                Chan.ScrubStrings.Dst = Chan.ScrubStrings.Zone.IsDst(Chan.ScrubStrings.Zone.Now);
                                // Temporary scrubber for building index URLs, composing header
                                // values and scrubbing post data; UpdateChannel uses its own
                                // separate Scrub for the shows.
                                Scrub tmpscrub = new Scrub(Chan, false);
                                bool cookiefailed = false;
                                // A siteini that names a cookie file but ends up with no loaded
                                // cookies cannot be updated. The channel is skipped with an error,
                                // its site's CookieNotFound flag is set, and the target is still
                                // written at the end of this iteration.
                                if (Chan.ScrubStrings.LoadCookie != null)
                                {
                                    if (Chan.ScrubStrings.Cookies == null)
                                    {
                                        cookiefailed = true;

                                        Log.LogLine(Log.Lvl.Error, "", true, Log.OutputType.All);
                                        Log.LogLine(Log.Lvl.Error, String.Format("({3,4}/{4,-4}) {1} -- chan. (xmltv_id={0}) -- mode {2}",
                                                                Chan.Channel.XmltvId,
                                                                Chan.Channel.Site.ToUpper(),
                                                                Chan.Channel.UpdateT, cnt + 1, config.TotalChannelCnt),
                                                                  true, Log.OutputType.All);

                                        Log.LogLine(Log.Lvl.Error, "cannot find " + ConfigIniLogPath + Chan.ScrubStrings.LoadCookie + " !", true, Log.OutputType.All);
                                        Log.LogLine(Log.Lvl.Error, "loadcookie failed! ... cannot update this channel", true, Log.OutputType.All);

                                        summaries.SiteIniSummaries[Chan.Channel.Site].CookieNotFound = 1;
                                    }
                                }
                                // Only channels with an update type other than None and a usable
                                // cookie are processed. The else branch further down logs the None
                                // case; cookie failures were already logged above.
                                if (Chan.Channel.UpdateT != Config.UpdateType.None && !cookiefailed)
                                {

                                    // The siteini's ChanDelay overrides the group's when non-zero;
                                    // for example, group 5 and siteini 2 gives a 2-second wait. No
                                    // wait happens before the first channel of the run, because
                                    // cnt is still 0 there.
                                    int chanDelay = group.Settings.ChanDelay;
                                    if (Chan.ScrubStrings.ChanDelay != 0) chanDelay = Chan.ScrubStrings.ChanDelay;
                                    if (cnt != 0) Utils.Wait(chanDelay);

                                    Log.LogLine(Log.Lvl.Debug, "", true, Log.OutputType.All);
                                    // An empty AsChannel means the channel is grabbed from its
                                    // site; otherwise it is copied from the named channel by
                                    // UpdateAsChannel.
                                    if (Chan.AsChannel == "")
                                    {
                                        Log.LogLine(Log.Lvl.Info, String.Format("({3,4}/{4,-4}) {1} -- chan. (xmltv_id={0}) -- mode {2}",
                                                                    Chan.Channel.XmltvId,
                                                                    Chan.Channel.Site.ToUpper(),
                                                                    Chan.Channel.UpdateT, cnt + 1, config.TotalChannelCnt),
                                                                      true, Log.OutputType.All);
                                        // For combined channels, the source channel document is
                                        // rebuilt from the target's current programmes before each
                                        // later site adds to it, so it sees what the earlier ones added.
                                        if (Chan.Channel.IsCombiChannel && !Chan.Channel.IsCombiChannelFirst)
                                        {
                                            RefreshXChannel(xSource, xTarget, Chan.Channel.XmltvId);
                                        }


                                        if (Chan.Period != "")
                                        {
                                            Log.LogLine(Log.Lvl.Info, "        for the period " + Chan.Period, true, Log.OutputType.All);
                                        }



                                        // One Grab serves all index fetches of this channel. Its
                                        // Error flag is checked after the loop to decide whether
                                        // the collected index can be used.
                                        Grab g = new Grab(Chan);
                                        int subpage = 0;
                                        string oneIndexPage = "";
                                        // Days to cover: the group's Timespan plus today.
                                        int numberpages = group.Settings.Timespan + 1;
                                        // Accumulates the text of every index page and subpage of
                                        // this channel; the whole buffer is handed to
                                        // UpdateChannel.
                                        StringBuilder indexDBpage = new StringBuilder("");

                                        // When the siteini keeps its index page and an earlier
                                        // channel of the same site already stored one, the stored
                                        // text is reused instead of fetching. One "i" per
                                        // requested day is printed as progress.
                                        if ((Chan.ScrubStrings.KeepIndexPage) && (config.Sites[Chan.Channel.Site].IndexPage != null))
                                        {
                                            indexDBpage.Clear();
                                            indexDBpage.Append(config.Sites[Chan.Channel.Site].IndexPage);
                                            for (int day = 0; day < numberpages; day++)
                                            {
                                                Log.LogRaw(Log.Lvl.Info, "i", Log.OutputType.Console);
                                            }
                                        }
                                        else
                                        {
                                            string substop = "";
                                            // Upper bound on subpages per index page: a non-list
                                            // subpage format keeps 8, a list format uses the list
                                            // length, and without subpages it becomes 1.
                                            int subpages = 8;
                                            bool subpagepresent = (Chan.ScrubStrings.PageFormat != null);
                                            // first handle the subpage aspect
                                            if (subpagepresent && subpage == 0)
                                            {
                                                Chan.ScrubStrings.SubPage(null);
                                                // Non-list formats stop at the siteini's stop
                                                // string. For list formats the stop marker comes
                                                // from Utils.RandomWord, so the loop is bounded by
                                                // the list length rather than by page content.
                                                if (Chan.ScrubStrings.SubPageFormatType != "list") substop = Chan.ScrubStrings.SubPageStopString;
                                                else substop = Utils.RandomWord(24, 36);

                                                if (Chan.ScrubStrings.SubPageFormatType == "list")
                                                    subpages = Chan.ScrubStrings.SubPageList.Length;
                                            }
                                            else
                                            {
                                                // Without a subpage format, each index page is
                                                // fetched once.
                                                subpages = 1;
                                            };
                                            // now handle the day pages

                                            int maxpages = Chan.ScrubStrings.MaxPages;
                                            int maxdays = Chan.ScrubStrings.MaxDays;
                                            // Caps the requested days at the site's MaxDays; for
                                            // example, 7 requested days with MaxDays 3 fetches
                                            // only 3 days.
                                            if (numberpages > maxdays) numberpages = maxdays;  // some sites don't have +2 days page?

                                            int pagefactor = 0;
                                            if (maxdays > 0)
                                            {
                                                // Number of index pages for the days, with the
                                                // multiplication done before integer division.
                                                // MaxPages 7, MaxDays 7 and 3 days gives 1 + 7*2/7 =
                                                // 3 pages. MaxPages 1, MaxDays 7 gives 1 + 2/7 = 1
                                                // page covering all days. With MaxDays 0 the count
                                                // stays 0, so no page is fetched and the index stays
                                                // empty.
                                                pagefactor = 1 + maxpages * (numberpages - 1) / maxdays;
                                            }
                                            Chan.Pages = pagefactor;
                                            // One URL slot per index page and one date slot per
                                            // day.
                                            Chan.UrlIndex = new string[pagefactor];
                                            Chan.UrlDate = new string[numberpages];     // actual url dates for subpages

                                            // subpage counts from 1 for URL building, while
                                            // subsubpage counts passes from 0 for the loop bound.
                                            int subsubpage = 0;    // subcounter for subpages      
                                            for (int page = 0; page < pagefactor; page++)
                                            {
                                                // Only logs the overflow; the loop continues.
                                                if (subsubpage > subpages)
                                                {
                                                    Log.LogLine(Log.Lvl.Error, String.Format("index subpage loop reached maximum number ({0})", subpages), true, Log.OutputType.All);
                                                    Log.LogLine(Log.Lvl.Error, "see log file for details", true, Log.OutputType.All);
                                                    Log.LogLine(Log.Lvl.Debug, "check website index page and subpage test string in siteini file!", true, Log.OutputType.All);
                                                }

                                                subpage = 1;
                                                subsubpage = 0;

                                                string s = "";
                                                // Each pass fetches one subpage of the current index
                                                // page. The stop string in the page, the subpage
                                                // count, or an empty response ends the loop.
                                                do  // loop through the subpages, for those websites that require subpage iteratio.
                                                {
                                                    // --------------------------------------------------------------------------------------------------
                                                    //    this section builds the url index file

                                                    int days = page * Chan.ScrubStrings.MaxDays / Chan.ScrubStrings.MaxPages;
                                                    // The day offset of this page is page * MaxDays /
                                                    // MaxPages; for example, MaxDays 14 and MaxPages 2
                                                    // give offsets 0 and 7. The URL date is today plus
                                                    // that offset.
                                                    Chan.ActualUrlDate = DateTime.Today.AddDays(days);

                                                    // With a variable subpage list, the URL variable is
                                                    // prepared before the first subpage's URL is built.
                                                    if ((subpagepresent) && (subpage == 1) && (Chan.ScrubStrings.SubPageVar))
                                                    {
                                                        tmpscrub.UrlVariable(Chan.ScrubStrings);
                                                    };

                                                    // make the url with all subpages/variables and all dates replaced
                                                    tmpscrub.UrlIndex = Chan.ScrubStrings.UrlBuilder("index", Chan, days, subpage, subpagepresent, tmpscrub);
                                                    // s is the final index URL for this page and
                                                    // subpage.
                                                    s = tmpscrub.ScrubUrlIndexModified(Chan.ScrubStrings);

                                                    //------------------------------------------------------------------------------------------                  
                                                    // only for debugging purposes

                                                    string dateFormat = "";
                                                    // Only for debug logs: joins the date-format entries
                                                    // after the first, each preceded by a pipe; entries
                                                    // "type", "a", "b" give "|a|b".
                                                    for (int i = 1; i < Chan.ScrubStrings.DateFormat.Length; i++)
                                                    { dateFormat = dateFormat + "|" + Chan.ScrubStrings.DateFormat[i]; };

                                                    bool debugging = false;
                                                    // A preload URL, when the siteini defines one, is
                                                    // built with the same day and subpage. A "debug"
                                                    // flag in its first entry logs the entry and the
                                                    // resulting URL.
                                                    if (Chan.ScrubStrings.UrlPreload != null)
                                                    {
                                                        tmpscrub.UrlPreload = Chan.ScrubStrings.UrlBuilder("preload", Chan, days, subpage, subpagepresent, tmpscrub);
                                                        if (Chan.ScrubStrings.UrlPreload[0].Contains("debug"))
                                                        {
                                                            debugging = true;

                                                            Log.LogLine(Log.Lvl.Debug, "debugging information siteini; urlpreload builder", true, Log.OutputType.All);
                                                            Log.LogLine(Log.Lvl.Debug, "siteini entry :", true, Log.OutputType.All);
                                                            string arg = "";
                                                            for (int i = 1; i < Chan.ScrubStrings.UrlPreload.Length; i++)
                                                            { arg = arg + Chan.ScrubStrings.UrlPreload[i] + "|"; };
                                                            Log.LogLine(Log.Lvl.Debug, "url_preload :", true, Log.OutputType.All);
                                                            Log.LogLine(Log.Lvl.Debug, "   " + arg.Trim('|'), true, Log.OutputType.All);
                                                            Log.LogLine(Log.Lvl.Debug, "urldate format type: " + Chan.ScrubStrings.DateFormat[0] + ", value: " + dateFormat, true, Log.OutputType.All);
                                                            Log.LogLine(Log.Lvl.Debug, "url_preload created:", true, Log.OutputType.All);
                                                            Log.LogLine(Log.Lvl.Debug, "   " + tmpscrub.UrlPreload, true, Log.OutputType.All);
                                                        }
                                                    }

                                                    // A UNC path such as \\server\share gets a "file:"
                                                    // prefix so it takes the file-fetch branch below.
                                                    if (s.StartsWith(@"\\")) s = "file:" + s;               // files: // ROOT_DIRECTORY (see RFC 1738)
                                                    // Each subpage overwrites this slot, so after the
                                                    // loop it holds the last subpage's URL of that page.
                                                    Chan.UrlIndex[page] = s;

                                                    // CheckRobots is called once per channel: on the
                                                    // first subpage of the first page, for http URLs
                                                    // other than localhost, and only when the mode lacks
                                                    // "!". Its result stays in Chan.Allowed for all
                                                    // later fetches of this channel.
                                                    if ((!config.Mode.Contains("!")) &&
                                                         s.StartsWith("http") && (!s.Contains("http://localhost") && (page == 0) && (subsubpage == 0)))
                                                    {
                                                        Chan.Allowed = Chan.ScrubStrings.CheckRobots(s, config, group.Settings);
                                                    }
                                                    // The warning repeats on every pass while the
                                                    // channel is not allowed. Fetching still goes on,
                                                    // with Chan.Allowed handed to FetchHtmlPage.
                                                    if (!Chan.Allowed)
                                                    {
                                                        Log.LogLine(Log.Lvl.Warning, "", true, Log.OutputType.All);
                                                        Log.LogLine(Log.Lvl.Warning, "  !! -- WARNING : " + Chan.Channel.Site + " doesn't allow epg grabbing !!", true, Log.OutputType.All);
                                                        Log.LogLine(Log.Lvl.Warning, "it is advised to disable this channel / site from your channel list", true, Log.OutputType.All);
                                                        Log.LogLine(Log.Lvl.Warning, "", true, Log.OutputType.All);
                                                        summaries.SiteIniSummaries[Chan.Channel.Site].RobotsDisallow = 1;
                                                    }


                                                    // --------------------------------------------------------------------------------------------------

                                                    // and now grab the index file 
                                                    if (s != "")
                                                    {
                                                        // With "debug" in the index URL entry, the headings
                                                        // and the date format are logged only on the first
                                                        // page's first subpage. The siteini entry and the
                                                        // URL of every pass are logged after them.
                                                        if (Chan.ScrubStrings.UrlIndex[0].Contains("debug"))
                                                        {
                                                            if ((page == 0) && (subpage < 2))
                                                            {
                                                                Log.LogLine(Log.Lvl.Debug, "debugging information siteini; urlindex builder", true, Log.OutputType.All);
                                                                Log.LogLine(Log.Lvl.Debug, "siteini entry :", true, Log.OutputType.All);
                                                            }
                                                            string arg = "";
                                                            for (int i = 1; i < Chan.ScrubStrings.UrlIndex.Length; i++)
                                                            { arg = arg + Chan.ScrubStrings.UrlIndex[i] + "|"; };
                                                            // Skipped when the preload debug block already
                                                            // printed the same date-format line.
                                                            if (!debugging && (page == 0) && (subpage < 2))
                                                            {
                                                                Log.LogLine(Log.Lvl.Debug, "urldate format type: " + Chan.ScrubStrings.DateFormat[0] + ", value: " + dateFormat, true, Log.OutputType.All);
                                                            }
                                                            Log.LogLine(Log.Lvl.Debug, "   " + arg.Trim('|'), true, Log.OutputType.All);
                                                            if (subpagepresent && (page == 0) && (subpage == 1))
                                                            {
                                                                dateFormat = "";
                                                                for (int i = 1; i < Chan.ScrubStrings.PageFormat.Length; i++)
                                                                { dateFormat = dateFormat + "|" + Chan.ScrubStrings.PageFormat[i]; };
                                                                Log.LogLine(Log.Lvl.Debug, "subpage format type: " + Chan.ScrubStrings.PageFormat[0] + ", value: " + dateFormat, true, Log.OutputType.All);
                                                                if (Chan.ScrubStrings.SubPageList != null)
                                                                {
                                                                    Log.LogLine(Log.Lvl.Debug, "subpage list:", true, Log.OutputType.All);
                                                                    foreach (string argsubpage in Chan.ScrubStrings.SubPageList)
                                                                    {
                                                                        Log.LogLine(Log.Lvl.Debug, argsubpage, true, Log.OutputType.All);
                                                                    }
                                                                }
                                                            }
                                                            if ((page == 0) && (subpage < 2))
                                                            {
                                                                Log.LogLine(Log.Lvl.Debug, "url_index created:", true, Log.OutputType.All);
                                                            }
                                                            Log.LogLine(Log.Lvl.Debug, "   " + s, true, Log.OutputType.All);
                                                        };

                                                        // The site's IndexDelay overrides the group value
                                                        // when non-zero. The wait precedes every pass on
                                                        // pages after the first, including their subpages;
                                                        // passes of the first page do not wait.
                                                        int indexdelay = group.Settings.IndexDelay;
                                                        if (Chan.ScrubStrings.IndexDelay != 0) indexdelay = Chan.ScrubStrings.IndexDelay;
                                                        if (page != 0) Utils.Wait(indexdelay);

                                                        string[] headertype = null;
                                                        Dictionary<int, string[]> headerscoll = null;

                                                        // Number of requests that need header sets: 1, or 2
                                                        // when the scrubber's preload URL is not empty.
                                                        int type = 1;
                                                        if (tmpscrub.UrlPreload != "") type++;
                                                        // Keys are created up front with null values, so
                                                        // FetchHtmlPage finds an entry for each request even
                                                        // when a set has no headers.
                                                        headerscoll = new Dictionary<int, string[]>();
                                                        headerscoll.Add(0, null);
                                                        if (type == 2) headerscoll.Add(1, null);
                                                        // Pass 0 builds the index headers; pass 1 builds the
                                                        // preload headers.
                                                        for (int t = 0; t < type; t++)
                                                        {
                                                            string[] pageheaders = null;
                                                            if (t == 0)
                                                            {
                                                                pageheaders = Chan.ScrubStrings.UrlIndexHeaders;
                                                            }
                                                            else
                                                            {
                                                                pageheaders = Chan.ScrubStrings.UrlPreloadHeaders;
                                                            }

                                                            if (pageheaders != null)
                                                            {
                                                                headertype = new string[pageheaders.Length];
                                                                bool debug = false;
                                                                // The lookup into UrlIndex is wrapped so a missing
                                                                // entry just leaves debug off. An url_index
                                                                // operation containing "(debug" also turns it on.
                                                                try
                                                                {
                                                                    if (Chan.ScrubStrings.UrlIndex[0].Contains("debug")) debug = true;
                                                                }
                                                                catch { };
                                                                if (!debug)
                                                                {
                                                                    foreach (string operation in Chan.ScrubStrings.Operations.Values)
                                                                    {
                                                                        if (operation.StartsWith("url_index"))
                                                                        {
                                                                            if (operation.Contains("(debug"))
                                                                            {
                                                                                debug = true;
                                                                                break;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                for (int i = 0; i < headertype.Length; i++)
                                                                {
                                                                    string headervalue = pageheaders[i];
                                                                    StringBuilder tagevalue = new StringBuilder(headervalue);
                                                                    if (headervalue.StartsWith("postdata"))
                                                                    {
                                                                        // For index requests, a post body prepared on the
                                                                        // channel replaces the siteini's postdata header.
                                                                        if ((t == 0) && (Chan.UrlIndexPostData != null)) headervalue = Chan.UrlIndexPostData;
                                                                        if ((t == 0) & debug)
                                                                        {
                                                                            // On the first page of a postback site, the debug
                                                                            // header lines are not logged.
                                                                            if (!Chan.ScrubStrings.UrlIndexPostBack || (page != 0))
                                                                            {
                                                                                Log.LogLine(Log.Lvl.Debug, "url_index.header postdata:", true, Log.OutputType.All);
                                                                                Log.LogLine(Log.Lvl.Debug, headervalue, true, Log.OutputType.All);
                                                                                Log.LogLine(Log.Lvl.Debug, "\texpanded to :", true, Log.OutputType.All);
                                                                            };
                                                                        };

                                                                        // Fills the placeholders: 'urldate' with the URL
                                                                        // date of this page's day offset, 'channel' with the
                                                                        // site id, and the credential placeholders with the
                                                                        // configured user and password.
                                                                        headervalue = headervalue.Replace("'urldate'", Chan.UrlDate[days]);
                                                                        headervalue = headervalue.Replace("'channel'", Chan.Channel.SiteId);
                                                                        if (headervalue.Contains("'config_credentials")) { headervalue = headervalue.Replace("'config_credentials_user'", Chan.User).Replace("'config_credentials_password'", Chan.Password); }
                                                                        // On postback sites, the variable-element and global
                                                                        // placeholders are left in place here.
                                                                        if (!Chan.ScrubStrings.UrlIndexPostBack)
                                                                        {
                                                                            headervalue = headervalue.Replace("'index_variable_element'", Chan.VariableElement);
                                                                            // Each public property of RW_GlobalElements is
                                                                            // matched by name, so a property Foo replaces the
                                                                            // text 'global_Foo' with its current value on
                                                                            // Chan.Globals.
                                                                            foreach (PropertyInfo pi in typeof(RW_GlobalElements).GetProperties())
                                                                            {
                                                                                headervalue = headervalue.Replace("'global_" + pi.Name + "'",
                                                                                    pi.GetValue(Chan.Globals, null).ToString());
                                                                            }
                                                                        };
                                                                        // Temporary-value placeholders are filled by the
                                                                        // scrubber's Compose.
                                                                        if (headervalue.Contains("'index_temp"))
                                                                        {
                                                                            headervalue = tmpscrub.Compose(headervalue, false);
                                                                        }

                                                                        // 'subpage' is substituted only when a subpage list
                                                                        // exists.
                                                                        if (headervalue.Contains("'subpage'") && (Chan.ScrubStrings.SubPageList != null))
                                                                        {
                                                                            headervalue = headervalue.Replace("'subpage'", Chan.ScrubStrings.SubPageValue);
                                                                        };
                                                                        headertype[i] = headervalue;

                                                                        if (debug) Log.LogLine(Log.Lvl.Debug, headervalue, true, Log.OutputType.All);
                                                                    }
                                                                    else
                                                                    {
                                                                        // A non-postdata header is composed only if it holds
                                                                        // one of these placeholders; otherwise it is copied
                                                                        // unchanged.
                                                                        bool isglobal = false;
                                                                        foreach (PropertyInfo pi in typeof(RW_GlobalElements).GetProperties())
                                                                        {
                                                                            if (headervalue.Contains("'global_" + pi.Name + "'"))
                                                                            {
                                                                                isglobal = true;
                                                                                break;
                                                                            }
                                                                        }

                                                                        if ((headervalue.Contains("'index_variable_element'")) || (headervalue.Contains("'index_temp")) || (headervalue.Contains("config_credentials")) || (headervalue.Contains("'channel'")) || isglobal)
                                                                        {
                                                                            if (debug)
                                                                            {
                                                                                if (!Chan.ScrubStrings.UrlIndexPostBack || (page != 0))
                                                                                {
                                                                                    Log.LogLine(Log.Lvl.Debug, "url_index.header:", true, Log.OutputType.All);
                                                                                    Log.LogLine(Log.Lvl.Debug, headervalue, true, Log.OutputType.All);
                                                                                    Log.LogLine(Log.Lvl.Debug, "\texpanded to :", true, Log.OutputType.All);
                                                                                };
                                                                            };

                                                                            // The channel id is replaced in the copy taken
                                                                            // before any changes, then the rest is composed.
                                                                            tagevalue.Replace("'channel'", Chan.Channel.SiteId);
                                                                            headervalue = tmpscrub.Compose(tagevalue.ToString(), false);

                                                                            if (debug) Log.LogLine(Log.Lvl.Debug, headervalue, true, Log.OutputType.All);
                                                                        };
                                                                        headertype[i] = headervalue;
                                                                    };
                                                                }
                                                            }

                                                            // Storage follows the order of fetchurls. With one
                                                            // request, the index headers sit at key 0. With a
                                                            // preload, the preload URL goes first, so the
                                                            // preload headers move to key 0 and the index
                                                            // headers to key 1.
                                                            int typepos = 0;
                                                            if (type == 2) typepos = 1;
                                                            if (t == 0) headerscoll[typepos] = headertype;
                                                            if (t == 1) headerscoll[0] = headertype;

                                                        }
                                                        // check if we define and need an ASPX or Postback method
                                                        string[] fetchurls;
                                                        // Three fetch patterns: preload then index, a double
                                                        // request for a postback site's first page, or a
                                                        // single request.
                                                        if (Chan.ScrubStrings.UrlPreload != null)
                                                        {
                                                            // use the urlpreload as the source to compose to fetch the urlindex
                                                            fetchurls = new string[2] { tmpscrub.UrlPreload, s };
                                                        }
                                                        else if ((Chan.ScrubStrings.UrlIndexPostBack) && (page == 0) && (subsubpage == 0))
                                                        {
                                                            // A postback site fetches the same URL twice on its
                                                            // first page. The first response supplies the
                                                            // postback state used by the second request.
                                                            // Both requests take the index headers.
                                                            fetchurls = new string[2] { s, s };
                                                            headerscoll[1] = headerscoll[0];
                                                        }
                                                        else
                                                        {
                                                            // Every other case is a single request of the index
                                                            // URL.
                                                            fetchurls = new string[1] { s };
                                                        };

                                                        // The URL scheme chooses the fetcher; a file fetch
                                                        // reads from the site's configured folder.
                                                        if (s.StartsWith("http"))   // start fetching the HTML page
                                                        {
                                                            oneIndexPage = g.FetchHtmlPage(fetchurls, "index", Chan.ScrubStrings, headerscoll, "i", Chan.Allowed);
                                                        }
                                                        else if (s.StartsWith("ftp"))
                                                        {
                                                            oneIndexPage = g.FetchFtpFile(s, "index", Chan.ScrubStrings, "i");
                                                        }
                                                        else if (s.StartsWith("file"))
                                                        {
                                                            oneIndexPage = g.FetchFile(config.Sites[Chan.Channel.Site].Folder, s, Chan.ScrubStrings, "i");
                                                        };
                                                    }

                                                    // A null result is turned into an empty string so
                                                    // the tests below work.
                                                    if (oneIndexPage == null) oneIndexPage = "";
                                                    // An empty page ends the subpage loop and the outer
                                                    // page loop by pushing page to pagefactor, so no
                                                    // later subpages or days are requested.
                                                    if (oneIndexPage == "") page = pagefactor;   // no data, skip loops

                                                    // this passes the first result of a subpagevar through to determine the final subpage list
                                                    if (subpage == 1 && Chan.ScrubStrings.SubPageVar)
                                                    {
                                                        // The first subpage's response is scrubbed for post
                                                        // data, the subpage list is rebuilt from it, and the
                                                        // loop bound follows the new list length.
                                                        tmpscrub.ScrubPostData(oneIndexPage, Chan.ScrubStrings);
                                                        Chan.ScrubStrings.SubPage(tmpscrub);
                                                        subpages = Chan.ScrubStrings.SubPageList.Length;
                                                    }

                                                    // here it needs to check if the page has to be added to the indexpage stringbuilder
                                                    bool pageadded = false;
                                                    // With a non-list subpage format, a page containing
                                                    // the stop string is not appended here; it only ends
                                                    // the loop. List formats and sites without subpages
                                                    // append every page.
                                                    if (subpagepresent && (Chan.ScrubStrings.SubPageFormatType != "list"))
                                                    {
                                                        if (!oneIndexPage.Contains(substop))
                                                        {
                                                            indexDBpage.Append(oneIndexPage);
                                                            pageadded = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        indexDBpage.Append(oneIndexPage);
                                                        pageadded = true;
                                                    };

                                                    // When the siteini scrubs site ids, every page is
                                                    // appended. After the last subpage of the first
                                                    // page, the collected text is scrubbed for channel
                                                    // ids and names and written as a channel list file.
                                                    if (Chan.ScrubStrings.IndexSiteId != null)
                                                    {
                                                        if (!pageadded) indexDBpage.Append(oneIndexPage);
                                                        if ((subpage == subpages) && (page == 0) && (Chan.ScrubStrings.IndexSiteId != null))
                                                        {
                                                            Scrub tmpsiteid = new Scrub(Chan, false);
                                                            // The same pipe and tab handling as the main index
                                                            // is applied, because this block runs before that
                                                            // later step.
                                                            indexDBpage.Replace("|", "!??!");
                                                            if (!Chan.ScrubStrings.KeepTabs) indexDBpage.Replace('\t', ' ');

                                                            tmpsiteid.ScrubSiteIdAndSiteChannel(indexDBpage.ToString(), Chan.ScrubStrings);

                                                            xTarget.WriteChannelListFile(tmpsiteid.IndexSiteChannel, tmpsiteid.IndexSiteId, Chan, ProgramInfo.NameVersionAuthor);
                                                        }
                                                    }
                                                    else if (!subpagepresent && !pageadded)
                                                    {
                                                        indexDBpage.Append(oneIndexPage);
                                                    };

                                                    // The loop ends on the stop string, after the
                                                    // subpage count is reached, or when an empty
                                                    // response pushed page to pagefactor; a list of
                                                    // three subpages gives passes with subsubpage 0, 1
                                                    // and 2.
                                                    subpage++;
                                                    subsubpage++;
                                                }
                                                while (!oneIndexPage.Contains(substop) && (subsubpage < subpages) && (page < pagefactor));
                                                // Cleared per page so the next page starts without
                                                // the previous response; memory is collected after
                                                // each page.
                                                oneIndexPage = "";
                                                System.GC.Collect();
                                            }
                                        }

                                        // ------------------------------------------------------------------------------
                                        // now continue with the original procedure for further handling the index page

                                        try
                                        {
                                            // Pipe characters in the page text are replaced with a
                                            // fixed marker, since this code uses the pipe as a
                                            // separator when joining and splitting scraped values.
                                            // Tabs become spaces unless the siteini keeps them.
                                            indexDBpage.Replace("|", "!??!");
                                            if (!Chan.ScrubStrings.KeepTabs) indexDBpage.Replace('\t', ' ');

                                            // The collected index is only used when it has text
                                            // and no fetch reported an error; otherwise the
                                            // failure branch throws.
                                            if (indexDBpage.Length > 0 && !g.Error)
                                            {
                                                // A siteini that keeps its index page stores the
                                                // text on the site, so later channels of the same
                                                // site skip the fetch. Its url-index operations then
                                                // run on the scrubber.
                                                if (Chan.ScrubStrings.KeepIndexPage)
                                                {
                                                    config.Sites[Chan.Channel.Site].IndexPage = indexDBpage.ToString();
                                                    if (Chan.ScrubStrings.Operations.Count > 0)
                                                    {
                                                        Dictionary<int, string> indexoperations = tmpscrub.SelectedOperations("urlindex", Chan.ScrubStrings.Operations);
                                                        tmpscrub.ScrubOperations(indexoperations, "urlindex", false, false);
                                                    }
                                                }
                                                // now go for the EPG data
                                                bool bdummy = UpdateChannel(indexDBpage.ToString(), Chan, xTarget);       // update the channel in the xmltv document
                                                // In mode "v", after a first pass that changed
                                                // something, the source channel document is
                                                // refreshed from the target and UpdateChannel runs
                                                // again over the same index text.
                                                if ((config.Mode.Contains("v")) & (bdummy == true))
                                                {
                                                    Log.LogLine(Log.Lvl.Info, "Verifying result and performing remaining updates", true, Log.OutputType.All);
                                                    xSource.updatexchannel(xTarget.XTarget, Chan.Channel.XmltvId);
                                                    bdummy = UpdateChannel(indexDBpage.ToString(), Chan, xTarget);       // update the channel in the xmltv document
                                                }
                                            }
                                            else if (indexDBpage.Length == 0 || g.Error)
                                            {
                                                // An empty index adds one to the site's inactive
                                                // channels and sets its NoIndexPage flag. It then
                                                // throws a GrabbingException so the catch below
                                                // restores the channel's earlier data.
                                                LogMessageList Messages = new LogMessageList();
                                                Messages.LogLine(Log.Lvl.Error, "no index page data received from " + Chan.Channel.XmltvId);
                                                Messages.LogLine(Log.Lvl.Error, "unable to update channel, try again later");
                                                SiteIniSummary siteinisummary = summaries.SiteIniSummaries[Chan.Channel.Site];
                                                siteinisummary.ChannelsInactive = siteinisummary.ChannelsInactive + 1;
                                                summaries.SiteIniSummaries[Chan.Channel.Site].NoIndexPage = 1;
                                                throw new GrabbingException(Messages);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any failure while updating one channel is caught
                                            // here, so the run continues with the next channel.
                                            Log.LogLine(Log.Lvl.Error, "Unable to update channel " + Chan.Channel.XmltvId, true, Log.OutputType.All);

                                            // Same exception-family handling as in Main, but
                                            // without ending the run.
                                            if (ex.GetType().IsSubclassOf(typeof(InvalidSyntaxException)) || ex.GetType() == typeof(InvalidSyntaxException))
                                            {
                                                if (ex.GetType() == typeof(InvalidConfigException))
                                                {
                                                    (ex as InvalidConfigException).LogExceptionDetails(Log.Lvl.Critical);
                                                }
                                                else if (ex.GetType() == typeof(InvalidSiteIniSyntaxException))
                                                {
                                                    (ex as InvalidSiteIniSyntaxException).LogExceptionDetails(Log.Lvl.Critical);
                                                }
                                                else
                                                {
                                                    (ex as InvalidSyntaxException).LogExceptionDetails(Log.Lvl.Critical);
                                                }
                                            }
                                            else if (ex.GetType() == typeof(GrabbingException))
                                            {
                                                // GrabbingException carries its own list of log
                                                // messages, which is printed as a whole.
                                                GrabbingException gex = ex as GrabbingException;
                                                Log.LogLine(Log.Lvl.Critical, "Generic syntax exception:", true, Log.OutputType.All);
                                                Log.LogLine(Log.Lvl.Critical, "   message: ", true, Log.OutputType.All);
                                                Log.LogMessages(gex.Messages, Log.OutputType.All);
                                            }
                                            else
                                            {
                                                Log.LogLine(Log.Lvl.Critical, "See log file for details", true, Log.OutputType.All);
                                                Log.LogLine(Log.Lvl.Critical, "Exception.Message: " + ex.Message, true, Log.OutputType.All);
                                                Log.LogLine(Log.Lvl.Critical, "Exception.StackTrace: " + ex.StackTrace, true, Log.OutputType.All);
                                            };

                                            // For out-of-memory failures, total managed memory is
                                            // logged in megabytes before and after a forced
                                            // collection.
                                            if (ex is System.OutOfMemoryException)
                                            {
                                                Log.LogLine(Log.Lvl.Error, String.Format("GC.GetTotalMemory {0}MB before collect", GC.GetTotalMemory(false) / 1024 / 1024), true, Log.OutputType.All);
                                                System.GC.Collect();
                                                Log.LogLine(Log.Lvl.Error, String.Format("GC.GetTotalMemory {0}MB after collect", GC.GetTotalMemory(false) / 1024 / 1024), true, Log.OutputType.All);
                                            }

                                            // Puts the channel's original programmes back into the
                                            // target so a failed update does not leave partial
                                            // data; a failure during the restore is only logged.
                                            try
                                            {
                                                XmlDocument replacechan;
                                                if (xSource.XChannelsOriginal != null && xSource.XChannelsOriginal.ContainsKey(Chan.Channel.XmltvId))
                                                {
                                                    replacechan = xSource.XChannelsOriginal[Chan.Channel.XmltvId];

                                                    if (replacechan != null) xTarget.ReplaceChannel(Chan.Channel.XmltvId, replacechan);


                                                    Log.LogLine(Log.Lvl.Info, "Existing guide data restored!", true, Log.OutputType.All);
                                                }
                                                else
                                                {
                                                    Log.LogLine(Log.Lvl.Info, "No guide data to restore", true, Log.OutputType.All);
                                                };
                                            }
                                            catch (Exception ex2)
                                            {
                                                Log.LogLine(Log.Lvl.Warning, "Attempt to restore existing guide data failed! - no data to restore", true, Log.OutputType.All);
                                                Log.LogLine(Log.Lvl.Warning, "Exception: " + ex2, true, Log.OutputType.All);
                                            }
                                            // The target is written here because continue skips
                                            // the write at the end of the loop body; mode "d"
                                            // writes with the "debug" argument instead.
                                            if (config.Mode.Contains("d"))
                                            {
                                                xTarget.Write("debug");
                                            }
                                            else if (!xTarget.Write())
                                            {
                                                Log.LogLine(Log.Lvl.Error, "     unable to write to " + config.XmltvFile, true, Log.OutputType.All);
                                                Log.LogLine(Log.Lvl.Error, "     file in use by other process? corrupt?", true, Log.OutputType.All);
                                                Log.LogLine(Log.Lvl.Error, "     channel update not saved", true, Log.OutputType.All);
                                            };
                                            // The restored target has already been written above,
                                            // so the normal write at the end of the channel loop
                                            // is skipped; the channel still counts.
                                            cnt++;
                                            continue;  // next channel please
                                        }

                                        // --------------------------------------------------------------------------------------------

                                    }
                                    else
                                    {
                                        // A null Offset means a plain alias; otherwise the other
                                        // channel's shows are copied with a time shift.
                                        if (Chan.Offset == null)
                                        {
                                            Log.LogLine(Log.Lvl.Info, "channel " + Chan.Channel.XmltvId + " same as -- " + Chan.AsChannel, true, Log.OutputType.All);
                                        }
                                        else
                                        {
                                            Log.LogLine(Log.Lvl.Info, "channel " + Chan.Channel.XmltvId + " same as -- " + Chan.AsChannel +
                                                       " -- time offset " + Chan.Offset + " hour(s)", true, Log.OutputType.All);
                                        }
                                        UpdateAsChannel(Chan, xTarget);

                                    }
                                }
                                else if (!cookiefailed)
                                {
                                    Log.LogLine(Log.Lvl.Info, "", true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Info, String.Format("({3,4}/{4,-4}) {1} -- chan. (xmltv_id={0}) -- skipped .. mode {2}",
                                                               Chan.Channel.XmltvId,
                                                               Chan.Channel.Site.ToUpper(),
                                                               Chan.Channel.UpdateT, cnt + 1, config.TotalChannelCnt),
                                                                true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Info, "", true, Log.OutputType.All);
                                }

                                // Written after every channel, so the results of finished channels
                                // are on disk even if a later channel stops the run; mode "d"
                                // writes the debug variant.
                                if (config.Mode.Contains("d"))
                                {
                                    xTarget.Write("debug");
                                }
                                else if (!xTarget.Write())
                                {
                                    Log.LogLine(Log.Lvl.Error, "     unable to write to " + config.XmltvFile, true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Error, "     file in use by other process? corrupt?", true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Error, "     channel update not saved", true, Log.OutputType.All);
                                };

                                // Counts skipped and failed-cookie channels too.
                                cnt++;  // count the processed channels counter
                            }   // end of for each channel in this group
                        }   // end of for each group in all groups

                        Log.LogLine(Log.Lvl.Debug, "", true, Log.OutputType.All);
                        // Totals for the whole target: programme and channel node counts, plus the
                        // update and new-show counters collected in summaries.
                        Log.LogLine(Log.Lvl.Debug, xTarget.XTarget.SelectNodes("/tv/programme").Count + " shows in " +
                                                         xTarget.XTarget.SelectNodes("/tv/channel").Count + " channels",
                                                         true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Debug, Convert.ToString(summaries.NbrOfUpdates) + " updated shows", true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Debug, Convert.ToString(summaries.NbrOfNewShows) + " new shows added", true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Info, "", true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Info, "", true, Log.OutputType.All);
                    }
                    else
                    {
                        // Shown when the post-process section has entries but none asks for
                        // grabbing.
                        Log.LogLine(Log.Lvl.Always, "no epg update requested!", true, Log.OutputType.All);
                    };
                }
            }
            catch (Exception ex)
            {
                // Kept so the finally block can log the duration first.
                lastException = ex;
            }
            finally
            {

                TimeSpan ts = DateTime.Now.Subtract(JobStart);
                // The duration format depends on size, using TimeSpan custom specifiers. 45
                // seconds prints "45s"; 5 min 7 s prints "5m 7s". 1 h 2 min 3 s prints "1h 2m 3s",
                // with the hours taken from Math.Floor of TotalHours.
                if (ts.TotalMinutes < 1)
                {
                    Log.LogLine(Log.Lvl.Always, String.Format("Job finished at {0} done in {1:%s}s", DateTime.Now.ToString(), ts), true, Log.OutputType.All);
                }
                else if (ts.TotalHours < 1)
                {
                    Log.LogLine(Log.Lvl.Always, String.Format("Job finished at {0} done in {1:%m}m {1:%s}s", DateTime.Now.ToString(), ts), true, Log.OutputType.All);
                }
                else
                {
                    Log.LogLine(Log.Lvl.Always, String.Format("Job finished at {0} done in {2}h {1:%m}m {1:%s}s", DateTime.Now.ToString(), ts, Math.Floor(ts.TotalHours)), true, Log.OutputType.All);
                };

                if (lastException != null)
                {
                    // Rethrown from the finally block, so post-processing and statistics below are
                    // skipped and Main maps the exception to an exit code.
                    throw lastException;
                };
            }

            // Leaves the first group's settings in the shared field for whatever runs after
            // grabbing.
            settings = config.ChannelGroups[0].Settings;
            // ------------------------------------------------------------------
            if (config.PostProcess[0] != null)
            {
                // Post-processing runs whenever the section has entries, even if no grab took
                // place or the source did not pass.
                PostProcess postP = new PostProcess(config.PostProcess);
                runninggrab = false;
            }

            // ------------------------------------------------------------------

            Version v2 = Assembly.GetExecutingAssembly().GetName().Version;
            // Revisions 1 to 999 count as a development build; revision 500 is development, while
            // 0 or 1500 are not.
            bool develmode = (v2.Revision < 1000) && (v2.Revision != 0);    // exclude "official" SVN builds

            string devel = "0";
            bool sendstatus = true;
            bool force = false;
            // "#" in the mode turns the upload off, and development builds do not upload by
            // default. Because "##" also contains "#", it first turns the upload off and is then
            // overridden: it forces the upload and marks the data as development.
            if (config.Mode.Contains("#")) sendstatus = false;
            if (develmode) sendstatus = false;
            if (config.Mode.Contains("##"))
            {
                devel = "1";
                sendstatus = true;
                force = true;
            }
            double totalSeconds = 0.0;
            if (sendstatus)
            {
                DateTime dtSuccesRatio = DateTime.Now;
                string postdata = "";
                string servicedata = "\"wgV1\":" + v2.Major + ",\"wgV2\":" + v2.Minor + ",\"wgV3\":" + v2.Build + ",\"wgV4\":" + v2.Revision;

                // One JSON object per site. Each is left open and ending in a comma, then closed
                // either with an errors object or by trimming that comma and adding "},".
                foreach (KeyValuePair<string, SiteIniSummary> KV in summaries.SiteIniSummaries)
                {
                    string siteinititle = "\"siteini_name\":\"" + KV.Key + "\"";
                    string sitechntotal = "\"channels\":" + KV.Value.ChannelsMax;
                    string siteinactive = "\"inactive\":" + KV.Value.ChannelsInactive;
                    string siteiniversion = "\"siteini_version\":" + KV.Value.Version;
                    string developer = "\"devel\":" + devel;
                    postdata = postdata + "{" + servicedata + "," + siteinititle + "," + siteiniversion + "," + sitechntotal + "," + siteinactive + "," + developer + ",\"OS\":\"" + os + "\",";
                    // The errors object is added only when at least one failure counter is above
                    // zero; each member appears only when its counter equals 1.
                    if ((KV.Value.RobotsDisallow + KV.Value.CookieNotFound + KV.Value.NoIndexPage +
                          KV.Value.NoShows + KV.Value.NoTitle + KV.Value.DateTimeError + KV.Value.RunTimeError) > 0)
                    {
                        string errrobots = "";
                        if (KV.Value.RobotsDisallow == 1) errrobots = "\"robots_dissallow\":" + KV.Value.RobotsDisallow + ",";
                        string errcookies = "";
                        if (KV.Value.CookieNotFound == 1) errcookies = "\"cookie_not_found\":" + KV.Value.CookieNotFound + ",";
                        string errindex = "";
                        if (KV.Value.NoIndexPage == 1) errindex = "\"no_indexpage\":" + KV.Value.NoIndexPage + ",";
                        string errnoshows = "";
                        if (KV.Value.NoShows == 1) errnoshows = "\"no_shows\":" + KV.Value.NoShows + ",";
                        string errdttimes = "";
                        if (KV.Value.DateTimeError == 1) errdttimes = "\"datetime_error\":" + KV.Value.DateTimeError + ",";
                        string errtitle = "";
                        if (KV.Value.NoTitle == 1) errtitle = "\"no_title\":" + KV.Value.NoTitle + ",";
                        string errruntime = "";
                        if (KV.Value.RunTimeError == 1) errruntime = "\"runtime_error\":" + KV.Value.RunTimeError + ",";

                        string error = "\"errors\":{" + errrobots + errcookies + errindex + errnoshows + errdttimes + errtitle + errruntime;
                        // The trailing comma of the last error member is trimmed, then "}}" closes
                        // both the errors object and the site record, as in
                        // "errors":{"no_indexpage":1}}.
                        error = error.TrimEnd(',') + "}}";
                        postdata = postdata + error + ",";
                    }
                    else
                    {
                        // Without errors, the record's trailing comma is removed before the record
                        // is closed, and a comma is added as separator for the next one.
                        postdata = postdata.TrimEnd(',') + "},";
                    }
                }
                // Records are wrapped in a JSON array, with the last separator comma removed, and
                // sent as the value of a form field named data.
                postdata = "data=[" + postdata.TrimEnd(',') + "]";

                // Send environment parameters and list of siteinis lorvetro tried to download
                Grab poststatistics = new Grab();
                // The force flag from "##" is handed to UploadStatistics; the time the upload
                // takes is measured for the pause below.
                poststatistics.UploadStatistics(postdata, force);
                totalSeconds = (DateTime.Now - dtSuccesRatio).TotalSeconds;
            }

            if (!config.Mode.Contains("~")) // testmode ~ will run the executable in no-wait, nice for automatic testing
            {
                // try to downtime the infopage requests to minimize 
                // hammering on the infopage (requests are few seconds apart)

                double waitSeconds = 3.0 - totalSeconds;
                // Pause of 3 seconds minus the upload time, never negative: an upload taking 1.2 s
                // leaves 1.8 s, one taking 4 s leaves no pause. Main adds its own 5-second pause
                // afterwards under the same "~" rule.
                if (waitSeconds < 0.0) waitSeconds = 0.0;
                Utils.Wait(waitSeconds);
            }

            // Zero becomes the process exit code in Main.
            return 0; // OK / zero ErrorLevel
        }

        /// <summary>
        /// Prints the version and the accepted command line; it does not stop the program.
        /// </summary>
        static void ConsoleUsage()
        {
            Log.LogLine(Log.Lvl.Always, "LorveTro+Plus " + Version, true, Log.OutputType.All);
            Log.LogLine(Log.Lvl.Always, "", true, Log.OutputType.All);
            Log.LogLine(Log.Lvl.Always, "Usage: LorveTro+Plus [OPTIONS...] [CONFIG_FOLDER]", true, Log.OutputType.All);
            Log.LogLine(Log.Lvl.Always, "OPTIONS:", true, Log.OutputType.All);
            Log.LogLine(Log.Lvl.Always, "", true, Log.OutputType.All);
            Log.LogLine(Log.Lvl.Always, "CONFIG_FOLDER:", true, Log.OutputType.All);
            Log.LogLine(Log.Lvl.Always, "  This is the absolute path to the configuration folder.", true, Log.OutputType.All);
            Log.LogLine(Log.Lvl.Always, "  The configuration folder must contain at least a LorveTro++.config.xml file.", true, Log.OutputType.All);
            Log.LogLine(Log.Lvl.Always, "", true, Log.OutputType.All);
        }

        /// <summary>
        /// Rebuilds the source channel document of a combined channel: its programme nodes are
        /// removed, then copies of every programme the target now holds for that xmltv id are
        /// appended. A later site of the combination thus compares its shows with what earlier
        /// sites already added.
        /// </summary>
        static void RefreshXChannel(XmlSource xsource, XmlTarget xtarget, string xmltv_id)
        {
            // first read the existing channel file

            XmlDocument xDocument = xsource.XChannels[xmltv_id];

            // --- clean out programme data, this is used to combine all programmes with the same xmltv id, on the same xmltv_id

            XmlNode additional;
            // Removal iterates over the Isolator built from the selection rather than over the
            // XmlNodeList returned by SelectNodes.
            foreach (XmlNode node in new Isolator(xDocument.SelectNodes("/channel/programme")))
                node.ParentNode.RemoveChild(node);

            xDocument.SelectNodes("/channel/programme");

            // --- select all programmes from the xtarget for this channel ! and add them to the channel doc, in /channel/programmes
            foreach (XmlNode node in xtarget.XTarget.SelectNodes("/tv/programme[@channel = \"" + xmltv_id + "\"]"))
            {
                // The nodes belong to the target document, so they are imported into this document
                // before they can be appended.
                additional = xDocument.ImportNode(node, true);
                xDocument.DocumentElement.AppendChild(additional);
            };

            xDocument.SelectNodes("/channel/programme");

            // --- write back the combined file

            xsource.XChannels[xmltv_id] = xDocument;
        }

        /// <summary>
        /// Copies the current show's start, duration and stop into the target's previous-show
        /// fields before the next show is scrubbed. When the current start is empty nothing is
        /// copied, so the previous values stay those of the last show that had a start.
        /// UpdateChannel calls it with the same Scrub as source and target.
        /// </summary>
        public static void SavePrevious(Scrub source, Scrub target)
        {
            if (source.Start != "")
            {
                target.PreviousStart = source.Start;
                target.PreviousDuration = source.Duration;
                target.PreviousStop = source.Stop;
                target.SavePrevious(source);    // save last run unprocessed times
            }
        }

        /// <summary>
        /// Copies another channel's data into this one. Without Offset, this channel's name is
        /// added as an extra display name on the other channel and its own channel node is removed,
        /// so both names share one set of shows. With Offset, this channel's programmes are
        /// replaced by shifted copies of the other channel's programmes.
        /// </summary>
        private static bool UpdateAsChannel(ChannelToUpdate Chan, XmlTarget xTarget)
        {
            UpdatedChannel currentupdate = new UpdatedChannel(Chan.xChannel, null);

            // Mode "m" times the whole copy as one update.
            if (config.Mode.Contains("m")) monitoring.recordTimePerUpdate("Start");

            if (Chan.Offset == null)
            {
                // add the additional name as display-name at position
                XmlNode chanNode = xTarget.XTarget.DocumentElement.SelectSingleNode("/tv/channel[@id = \"" + Chan.AsChannel + "\"]");
                // The first display-name is cloned so its attributes carry over. The clone is
                // placed after the last one, so existing names keep their order.
                XmlNodeList displaynames = chanNode.SelectNodes("display-name");
                XmlNode previousChild = displaynames[0];
                XmlNode ourChild = displaynames[displaynames.Count - 1];    // last element, insert after last

                XmlNode newChild = previousChild.Clone();
                newChild.InnerText = Chan.Channel.Name;

                chanNode.InsertAfter(newChild, ourChild);

                // delete this channel node
                XmlNode oldChild = xTarget.XTarget.DocumentElement.SelectSingleNode("/tv");
                // This channel's own channel node is removed from /tv, leaving only the alias name
                // on the other channel.
                XmlNode parentElement = xTarget.XTarget.DocumentElement.SelectSingleNode("/tv/channel[@id = \"" + Chan.Channel.XmltvId + "\"]");
                oldChild.RemoveChild(parentElement);
            }
            else
            {
                // Existing programmes of this channel are removed first, so repeated runs do not
                // duplicate the copies.
                xTarget.Remove(Chan.Channel.XmltvId); // remove all programs

                // get all programs from the target channels list where channel id = Xmltv_id
                XmlNodeList nodes = xTarget.XTarget.SelectNodes("/tv/programme[@channel = \"" + Chan.AsChannel + "\"]");
                // for each
                XmlNode newNode;
                string dst = "";
                for (int i = 0; i < nodes.Count; i++)
                {
                    newNode = nodes[i].Clone();

                    string sTime = newNode.Attributes["start"].Value;
                    // Programme times are 14 digits, optionally followed by a space and an offset.
                    // That suffix, such as " +0100", is taken from the start and appended to both
                    // the new start and the new stop; a start without a space keeps the suffix of
                    // the previous programme.
                    if (sTime.Contains(" ")) dst = " " + sTime.Split(' ')[1];
                    DateTime start = Utils.ConvertToTime(sTime, true, null);
                    // Offset is parsed as hours with the current culture, so "1.5" adds an hour
                    // and a half and "-1" moves a show from 20:00 to 19:00; the stop is shifted by
                    // the same amount.
                    start = start.AddHours(Double.Parse(Chan.Offset));

                    // calc the new stop timestamp, and set it in the program
                    sTime = newNode.Attributes["stop"].Value;
                    DateTime stop = Utils.ConvertToTime(sTime, true, null);
                    stop = stop.AddHours(Double.Parse(Chan.Offset));

                    //  set the channel id with the new  value
                    sTime = start.ToString("yyyyMMddHHmmss") + dst;
                    string eTime = stop.ToString("yyyyMMddHHmmss") + dst;
                    newNode.Attributes["start"].Value = sTime;
                    newNode.Attributes["stop"].Value = eTime;

                    // The copy is reassigned to this channel's id before insertion, so the other
                    // channel's shows are left untouched.
                    newNode.Attributes["channel"].Value = Chan.Channel.XmltvId;
                    // and insert them into the current target xml for this channel
                    xTarget.Insert(newNode);

                    // Each copied show counts both as changed and as one of the channel's shows in
                    // the summary.
                    currentupdate.Changed++; currentupdate.Shows++;

                    Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                }
            }

            if (config.Mode.Contains("m")) monitoring.recordTimePerUpdate("Stop");

            // The summary uses the counts set above and the time held by monitoring.
            LogChannelUpdateSummary(currentupdate, "   Summary for update of       ", monitoring.tsTimePerUpdate);

            // always succeeds
            return true;
        }

        /// <summary>
        /// Turns the collected index text into shows for one channel and merges them into the
        /// target. For each show it works out the times and drops shows outside the period, the
        /// one-show-only window, the title filters or the length limits. It then looks for an
        /// existing show at the same time, and only for new, changed or forced shows fetches detail
        /// pages and inserts a merged record. Returns true when any show was added or changed.
        /// </summary>
        private static bool UpdateChannel(string strIndex, ChannelToUpdate Chan, XmlTarget xTarget)
        {
            // collect total memory garbage 
            System.GC.Collect();

            // A new Grab is used for the detail fetches, separate from the one used for the index.
            Grab g = new Grab(Chan);
            Scrub sc = new Scrub(Chan, false);

            // Date and channel logo come from the whole index before it is split into shows.
            sc.ScrubDateAndLogo(strIndex, Chan.ScrubStrings);

            // The starting date is the current UTC time minus the siteini's Offset, and the time
            // tracker starts on that day.
            DateTime date = DateTime.UtcNow.Add(-Chan.ScrubStrings.Offset);
            Scrub.Times times = new Scrub.Times(date.Date, Chan);

            // CheckRobots is called for the detail URL at most once per call.
            bool robotschecked = false;

            // this channelvariable is used to compare with the start/stop times in the target xml
            string xChannel_id = Chan.xChannel.DocumentElement.Attributes["id"].Value;

            // this UpdatedChannel instance collects all results from the elaration of the index page in an UpdatedChannel
            UpdatedChannel currentupdate = new UpdatedChannel(Chan.xChannel, sc);

            // Do the parsing of the index to seperate the shows and add them later in the xmltv document
            string[] sShows = sc.SplitIndex(strIndex, Chan.ScrubStrings);

            // A null split means no show was found; the show loop is skipped and an error line is
            // logged.
            if (sShows != null)
            {
                // Local copy of the one-show-only time, because it may be moved a day ahead for
                // the remaining shows.
                DateTime LimitShowsAfter = settings.TimeOneShowOnly;

                int firstShow = 0;
                // A FirstShow of -1 leaves processing to start at the first entry.
                if (Chan.ScrubStrings.FirstShow != -1)   // process only one show
                {
                    firstShow = Chan.ScrubStrings.FirstShow;
                }

                // prevShow keeps the record of the previous iteration. When start times come from
                // detail pages, a show's stop is only known once the next show's start is, so each
                // record is inserted one iteration late.
                Show thisShow = new Show();      // the loop creates two show records:  thisShow and prevShow made by ping pong method
                Show prevShow = new Show();


                // #########################################################
                // this loop makes the show records from the show index file
                for (int n = firstShow; n < sShows.Length; n++)
                {
                    // The scrubber needs the index of the show it is working on.
                    sc.n = n;

                    prevShow = thisShow;
                    thisShow = new Show();
                    // Saves the previous show's times before the new one is scrubbed.
                    SavePrevious(sc, sc);
                    // The language is the siteini culture's two-letter code, otherwise "en"; it
                    // also selects the title element when matching existing shows.
                    if (Chan.ScrubStrings.SiteIniCultureInfo != null)
                    {
                        thisShow.Lang = Chan.ScrubStrings.SiteIniCultureInfo.TwoLetterISOLanguageName;
                    }
                    else
                    {
                        // xmltv default language short name for channel description
                        thisShow.Lang = "en";
                    }

                    thisShow.RatingSystem = Chan.ScrubStrings.RatingSystem;
                    thisShow.EpisodeNumSystem = Chan.ScrubStrings.EpisodeNumSystem;
                    thisShow.SubtitlesType = Chan.ScrubStrings.SubtitlesType;

                    // --------------------------------------------------------------------------------
                    // by default, we will ADD the show. if we come across a valid reason to IGNORE, Crap will be done=true
                    //        
                    string SkipReason = "";
                    // DoOnlyThis forces a show to be updated even when an equal show already
                    // exists.
                    bool DoOnlyThis = false;
                    string strShow = sShows[n];

                    // this one does the actual scrubbing of the show index and stores all element into the fiel SHOW, which we continue to use still.
                    sc.ScrubIndexShowDetails(strShow, Chan.ScrubStrings, false);

                    // now do the station shifting if we have starttimes known in index
                    if ((sc.Start != "") && (!Chan.ScrubStrings.TimesFromDetail))
                    {
                        // GetTimes may consume several entries. When it reports the last one, n is
                        // set to the array length so the loop ends after this show; otherwise the
                        // loop resumes from its N.
                        times.GetTimes(n, sShows, sc, Chan, currentupdate);
                        if (times.Last)
                        {
                            n = sShows.Length;
                        }
                        else
                        {
                            n = times.N;
                        }
                    }

                    // now show is added
                    string logStart = times.LogStart;
                    date = times.Date;
                    // the channel period is laid on the day this show starts, or the day before (below)
                    string Date = times.Start.ToString("dd/MM/yyyy", CultureInfo.CurrentCulture);
                    // Crap marks a show to skip and SkipReason explains why; the checks below may
                    // set, clear or overwrite both.
                    bool Crap = times.Crap; SkipReason = times.strCrap;

                    String start = "";
                    String stop = "";
                    string prev_end = "";

                    // Chan.Period is a "from-to" time range whose ends are parsed on the show's
                    // day. With "18:00-23:00", a show from 17:30 to 18:30 is first marked skipped,
                    // then trimmed to start at 18:00 and kept with a warning. A show from 23:30 to
                    // 00:30 stays skipped.
                    if (Chan.Period != "")
                    {
                        DateTime xPeriodStart = DateTime.Parse(Date + " " + Chan.Period.Split('-')[0].Trim(), CultureInfo.CurrentCulture);
                        DateTime xPeriodEnd = DateTime.Parse(Date + " " + Chan.Period.Split('-')[1].Trim(), CultureInfo.CurrentCulture);
                        // A period such as "22:00-02:00" crosses midnight, so its end moves to the
                        // next day; a show that starts before the end time on its own day belongs to
                        // the period that opened the evening before, so its start moves back a day.
                        if (xPeriodEnd <= xPeriodStart && times.Start < xPeriodEnd) xPeriodStart = xPeriodStart.AddDays(-1);
                        else if (xPeriodEnd <= xPeriodStart) xPeriodEnd = xPeriodEnd.AddDays(1);
                        // A show that reaches outside the period on either side is marked skipped
                        // here; the two trims below may keep it.
                        if ((times.Start < xPeriodStart) || (times.Stop > xPeriodEnd))
                        {
                            Crap = true;
                            SkipReason = "; not within requested channel period";
                        };
                        // A trimmed show keeps a warning text that is later put in front of its
                        // description.
                        if ((times.Start < xPeriodStart) && (times.Stop > xPeriodStart))
                        {
                            times.Start = xPeriodStart;
                            Crap = false;
                            prev_end = "WARNING : show starts before " + xPeriodStart.ToString("t") + "!! ";
                            Log.LogLine(Log.Lvl.Debug, "   start time before requested period start (" + xPeriodStart.ToString("t") + "), start time adapted", true, Log.OutputType.All);
                        }
                        if ((times.Start < xPeriodEnd) && (times.Stop > xPeriodEnd))
                        {
                            times.Stop = xPeriodEnd;
                            Crap = false;
                            prev_end = "WARNING : show ends after " + xPeriodEnd.ToString("t") + "!! ";
                            Log.LogLine(Log.Lvl.Debug, "   stop time after requested period end (" + xPeriodEnd.ToString("t") + "), stop time adapted", true, Log.OutputType.All);
                        }
                    };

                    // In one-show-only mode, timediff is the requested time minus the show's
                    // start; a negative value moves the requested time a day later for this and
                    // all later shows. With 20:00 requested, a show from 19:30 to 20:30 gives 30
                    // minutes, shorter than its 60-minute length, so it is forced. A show from
                    // 18:00 to 19:00 gives 2 hours and is skipped.
                    if (DateTime.MinValue != LimitShowsAfter)
                    {
                        TimeSpan showlength = times.Stop - times.Start;
                        TimeSpan timediff = LimitShowsAfter - times.Start;
                        if (timediff < TimeSpan.FromTicks(0))
                        {
                            LimitShowsAfter = LimitShowsAfter.Add(TimeSpan.FromDays(1));
                            timediff = timediff + TimeSpan.FromDays(1);
                        };

                        // Only the show running at the requested time is kept. A show that ends at
                        // or before that time is skipped.
                        if (timediff >= showlength)
                        {
                            Crap = true;
                            SkipReason = "show starting at " + times.Start + ",  one-show-only mode!";
                        }
                        else
                        {
                            DoOnlyThis = true;
                        };

                    };


                    // A show with no title in the index is skipped and sets the site's NoTitle
                    // flag.
                    string title = sc.index.title;
                    if (title == "")
                    {
                        Crap = true;
                        currentupdate.Crap++;
                        SkipReason = "show without a title at " + logStart;
                        summaries.SiteIniSummaries[Chan.Channel.Site].NoTitle = 1;
                    }

                    // do we need to exclude this title from our list?
                    if (Chan.Excludes != null)
                    {
                        // Excludes are case-insensitive substrings; each matching term adds to the
                        // skip counter.
                        foreach (string val in Chan.Excludes)
                        {
                            if (title.ToLower().Contains(val.ToLower()))
                            {
                                Crap = true;
                                currentupdate.Crap++;
                                SkipReason = "; showtitle contains " + val;
                            }
                        }
                    }

                    // do we need to include only this titles into our list?
                    if (Chan.Includes != null)
                    {
                        // Every include term must occur in the title; with terms "news" and
                        // "sport", a title containing only "news" is skipped.
                        foreach (string val in Chan.Includes)
                        {
                            if (!title.ToLower().Contains(val.ToLower()))
                            {
                                Crap = true;
                                currentupdate.Crap++;
                                SkipReason = "; showtitle doesn't contain " + val;
                            }
                        }
                    }

                    bool noskip;
                    TimeSpan hourskip;
                    TimeSpan minuteskip;
                    // The siteini's skip limits replace the configuration's when SkipOverrule is
                    // set.
                    if (Chan.ScrubStrings.SkipOverrule)
                    {
                        noskip = Chan.ScrubStrings.NoSkip;
                        hourskip = Chan.ScrubStrings.HourSkip;
                        minuteskip = Chan.ScrubStrings.MinuteSkip;
                    }
                    else
                    {
                        noskip = config.NoSkip;
                        hourskip = config.HourSkip;
                        minuteskip = config.MinuteSkip;
                    }


                    if (!noskip)
                    {
                        // Shows lasting the minute limit or less are skipped unless already
                        // skipped, and a zero minute limit turns this check off. The log prints
                        // only the Minutes part of the limit.
                        if ((minuteskip != TimeSpan.FromMinutes(0.0)) && (times.Stop - times.Start <= minuteskip) && (!Crap))
                        {
                            Crap = true;
                            currentupdate.Crap++;
                            SkipReason = "show shorter than " + minuteskip.Minutes + " minute(s) at " + logStart + " title " + title;
                        }

                        // Shows lasting the hour limit or more are skipped even if already
                        // skipped; the log prints only the Hours part of the limit.
                        if (times.Stop - times.Start >= hourskip)
                        {
                            Crap = true;
                            currentupdate.Crap++;
                            SkipReason = "show longer than " + hourskip.Hours + " hour(s) at " + logStart + " title " + title;
                        }
                    }

                    // SpecifyKind only relabels the values as local time; the clock values stay
                    // the same.
                    times.Start = DateTime.SpecifyKind(times.Start, DateTimeKind.Local);
                    times.Stop = DateTime.SpecifyKind(times.Stop, DateTimeKind.Local);

                    if (!Crap)
                    {
                        // --------------------------
                        // only if the times are not crapped

                        bool stop_intransition = Chan.ScrubStrings.Zone.InTransition(times.Stop);
                        bool start_intransition = Chan.ScrubStrings.Zone.InTransition(times.Start);

                        // A stop inside a DST transition, while the start is valid, is moved to
                        // one minute before the cutover when the zone reports DST at that stop,
                        // and the description is marked.
                        if (stop_intransition && !start_intransition)
                        {
                            TimeZones.OffsetInfo duckey = Chan.ScrubStrings.Zone.GetOffsets(times.Stop);
                            if (Chan.ScrubStrings.Zone.IsDst(times.Stop))
                            {
                                times.Stop = duckey.CutoverDate.AddMinutes(-1);
                                Log.LogLine(Log.Lvl.Debug, "Stop time " + stop + " is not valid in Daylight Saving Time!", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Debug, "changed to last valid time " + times.Stop.ToString("dd/MM/yyyy HH:mm"), true, Log.OutputType.All);
                                sc.index.description += "-- Changed stoptime! -- ";
                            }
                        }
                        // A start inside a transition moves to the cutover plus the DST offset
                        // when the zone reports DST. If both start and stop are inside a
                        // transition, the show is skipped.
                        if (start_intransition)
                        {
                            if (!stop_intransition)
                            {
                                TimeZones.OffsetInfo duckey = Chan.ScrubStrings.Zone.GetOffsets(times.Start);
                                if (Chan.ScrubStrings.Zone.IsDst(times.Start))
                                {
                                    times.Start = duckey.CutoverDate.Add(duckey.DstOffset);
                                    Log.LogLine(Log.Lvl.Debug, "Start time " + start + " is not valid in Daylight Saving Time!", true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Debug, "changed to next valid time " + times.Start.ToString("dd/MM/yyyy HH:mm"), true, Log.OutputType.All);
                                    sc.index.description += "-- Changed starttime! -- ";
                                }
                            }
                            else
                            {
                                Crap = true;
                                SkipReason = "a show scheduled in the DayLight Saving Time transition period"
                                           + "\n      unvalid start at " + times.Start + " and stop at " + times.Stop;
                            }
                        }

                    };

                    if (Crap)
                    {
                        if (SkipReason != "")
                        {
                            Log.LogLine(Log.Lvl.Debug, "   skipped " + SkipReason, true, Log.OutputType.All);
                        }
                    }
                    else
                    {
                        DateTime tmpTime;
                        bool bHandleAsNormalDST = true;
                        // Mode item "f" turns off per-show DST handling, and so does a siteini
                        // whose DST and standard offsets are equal; both cases append
                        // TimeOffsetUtc instead.
                        foreach (string modeitem in config.Mode.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (modeitem == "f") bHandleAsNormalDST = false;
                        }
                        if (Chan.ScrubStrings.TimeOffsetDst == Chan.ScrubStrings.TimeOffsetStd) bHandleAsNormalDST = false;
                        if (bHandleAsNormalDST)
                        {
                            // Until a DST change is detected, each start and stop gets the offset
                            // matching the zone's DST state at that moment.
                            if (!Chan.forwardlookingdstswitched)   // there is no flag in the channel that timeoffset needs to be changed
                            {
                                bool local_dst = Chan.ScrubStrings.Zone.IsDst(times.Start);
                                if (local_dst)
                                {
                                    // The result is the 14-digit local time yyyyMMddHHmmss
                                    // followed by the offset text, so Substring(14) below yields
                                    // just that offset.
                                    start = times.Start.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetDst;
                                }
                                else
                                {
                                    start = times.Start.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetStd;
                                }
                                // When a show's DST state differs from the channel's stored state,
                                // the state flips and the channel latches the new offset. All
                                // later shows of the channel then use it without asking the zone
                                // again.
                                if (local_dst != Chan.ScrubStrings.Dst)
                                {
                                    Chan.ScrubStrings.Dst = local_dst;
                                    Chan.forwardlookingdstswitched = true;
                                    Chan.timeoffsetswitched = start.Substring(14);
                                    Log.LogLine(Log.Lvl.Debug, "coming 'Day-Light-Saving-Time' change!", true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Debug, "time-offset change for all shows after starttime " + start, true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Debug, "starting with show : " + title + " at local time " + times.Start.ToString("dd/MM/yyyy HH:mm"), true, Log.OutputType.All);
                                }

                                // The stop is tested separately, so a change that falls inside a
                                // show is detected at its stop.
                                local_dst = Chan.ScrubStrings.Zone.IsDst(times.Stop);
                                if (local_dst)
                                {
                                    stop = times.Stop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetDst;
                                }
                                else
                                {
                                    stop = times.Stop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetStd;
                                }
                                if (local_dst != Chan.ScrubStrings.Dst)
                                {
                                    Chan.ScrubStrings.Dst = local_dst;
                                    Chan.forwardlookingdstswitched = true;
                                    Chan.timeoffsetswitched = stop.Substring(14);
                                    Log.LogLine(Log.Lvl.Debug, "coming 'Day-Light-Saving-Time' change!", true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Debug, "time-offset change for all shows after stoptime " + stop, true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Debug, "starting with show : " + title + " at local time " + times.Stop.ToString("dd/MM/yyyy HH:mm"), true, Log.OutputType.All);
                                }
                            }
                            else
                            {
                                // After the latch, both times use the stored offset.
                                start = times.Start.ToString("yyyyMMddHHmmss") + Chan.timeoffsetswitched;
                                stop = times.Stop.ToString("yyyyMMddHHmmss") + Chan.timeoffsetswitched;

                            }

                        }
                        else
                        {
                            // UTC offset text for both times when DST handling is off.
                            start = times.Start.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetUtc;
                            stop = times.Stop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetUtc;
                        };

                        if (Chan.ScrubStrings.IndexStart != null)
                        {
                            if (Chan.ScrubStrings.IndexStart[0].Contains("debug"))
                            {
                                Log.LogLine(Log.Lvl.Debug, "xmltv starttime string:\n" + start, true, Log.OutputType.All);
                            }
                        }
                        if (Chan.ScrubStrings.IndexStop != null)
                        {
                            if (Chan.ScrubStrings.IndexStop[0].Contains("debug"))
                            {
                                Log.LogLine(Log.Lvl.Debug, "xmltv stoptime string:\n" + stop, true, Log.OutputType.All);
                            }
                        }

                        bool skip = false;
                        string type = "s";
                        XmlNodeList nFoundShows = null;
                        // Existing shows are looked up in the source channel document by exact
                        // start and stop strings. A siteini with HasDetailStop matches on start
                        // alone, since its stop may still change after the detail page.
                        if (!Chan.ScrubStrings.NoStartinIndex)
                        {
                            if (!Chan.ScrubStrings.HasDetailStop)
                            {
                                nFoundShows = Chan.xChannel.SelectNodes("/channel/programme[@start = \"" + start + "\" and @stop = \"" + stop + "\"]");
                            }
                            else if (Chan.ScrubStrings != null)
                            {
                                nFoundShows = Chan.xChannel.SelectNodes("/channel/programme[@start = \"" + start + "\"]");
                            }
                        }
                        else if (Chan.ScrubStrings.TimesFromDetail)
                        {
                            string sTime = "";
                            nFoundShows = Chan.xChannel.SelectNodes("/channel/programme[@start = \"" + sTime + "\"]");
                        }

                        // if a show is found, move down: from a channel level we need to be one level deeper, down to the programme node below it
                        if ((nFoundShows != null) && (nFoundShows.Count >= 1))
                        {
                            float f = 0.0F;
                            string FoundTitle = "";
                            string Lang = thisShow.Lang;
                            // With several stored shows at one start, each stored title is scored
                            // against the scraped one with Utils.TitleMatchLev. A score above the
                            // best so far removes the entry just before it from the target; a
                            // score not above it removes that entry.
                            if (nFoundShows.Count > 1)
                            {
                                Log.LogLine(Log.Lvl.Debug, "multiple entry of a show at " + start, true, Log.OutputType.All);
                                for (int j = 0; j < nFoundShows.Count; j++)
                                {
                                    FoundTitle = nFoundShows[j].SelectSingleNode("title[@lang = '" + Lang + "']").InnerText;
                                    float fx = Utils.TitleMatchLev(FoundTitle, title);
                                    if (fx > f)
                                    {
                                        if (j > 0) xTarget.Remove(nFoundShows[j - 1]);
                                        f = fx;
                                    }
                                    else
                                    {
                                        xTarget.Remove(nFoundShows[j]);
                                    };
                                }
                            }

                            // Only the text before the first colon of each title is compared, so
                            // "News: Evening" and "News" both become "News".
                            FoundTitle = nFoundShows[0].SelectSingleNode("title[@lang = \"" + Lang + "\"]").InnerText;
                            FoundTitle = FoundTitle.Split(':')[0];
                            title = title.Split(':')[0];

                            // A "(?)" or "(!)" marker on either title forces the update. This
                            // method appends "(?)" when a detail page gave no title, so a stored
                            // show carrying that marker is updated again when it is met later.
                            if (FoundTitle.Contains("(?)") || FoundTitle.Contains("(!)"))
                            {
                                DoOnlyThis = true;
                            };
                            if (title.Contains("(?)") || title.Contains("(!)"))
                            {
                                DoOnlyThis = true;
                            };

                            f = Utils.TitleMatchLev(FoundTitle, title);

                            // A stored show whose title scores at least the siteini's TitleMatch
                            // counts as already present.
                            if (f >= Chan.ScrubStrings.TitleMatch)
                            {
                                // If show already exists, we don't do anything with it
                                skip = true;
                            }
                        }

                        // now the fun begins
                        if (!skip | DoOnlyThis)
                        {
                            // Reached for shows that are new or differ from the stored one, and
                            // for forced shows.
                            if (config.Mode.Contains("m")) monitoring.recordTimePerUpdate("Start");
                            string urlDetail = sc.UrlShow;
                            string indexUrlSub = sc.IndexUrlSub;
                            bool bDetailInternet;

                            // Overlap handling applies only when the update's earliest and latest
                            // stored times differ and this show lies between them; other shows are
                            // counted as new.
                            if (currentupdate.dtLatestTo != currentupdate.dtEarliestFrom && times.Start < currentupdate.dtLatestTo && times.Stop > currentupdate.dtEarliestFrom)
                            {
                                // Check if there are shows that would be replaced by this one, rather than blindly deleting everything
                                XmlNodeList Overlapping;
                                // Compares the first 12 characters, yyyyMMddHHmm, dropping seconds
                                // and offset; XPath 1.0 turns these strings into numbers for < and
                                // >. A stored show overlaps when it starts before the new stop and
                                // ends after the new start, so 19:30-20:30 overlaps a new
                                // 20:00-21:00 show while 21:00-22:00 does not.
                                Overlapping = Chan.xChannel.SelectNodes("/channel/programme[substring(@start,1,12) < \"" + stop.Substring(0, 12) + "\" and substring(@stop,1,12) > \"" + start.Substring(0, 12) + "\"]"); ;
                                if (Overlapping.Count > 0)
                                {
                                    type = "c";       // updated from phisical file
                                    // The overlapped shows are replaced by this one, so the tally
                                    // drops by their number and rises by one.
                                    currentupdate.Shows = currentupdate.Shows - Overlapping.Count + 1;
                                    currentupdate.Changed++;
                                    summaries.NbrOfUpdates++;
                                    int x = 0;
                                    foreach (XmlNode node in Overlapping)
                                    {
                                        string d1 = node.Attributes["start"].InnerText;
                                        string d2 = node.Attributes["stop"].InnerText;
                                        DateTime start2 = Utils.ConvertToTime(d1, true, null);
                                        DateTime stop2 = Utils.ConvertToTime(d2, true, null);
                                        string title2 = node["title"].InnerText;

                                        // For ordinary channels, every overlapping show is listed
                                        // as replaced and removed after the loop. For combined
                                        // channels, only shows lying wholly inside the new one are
                                        // removed; a show starting earlier is cut to end at the
                                        // new start, and one ending later is moved to start at the
                                        // new stop.
                                        if (!Chan.Channel.IsCombiChannel)
                                        {
                                            thisShow.Replaces[x] = "Replaces ----- start = " + Utils.ConvertToTime(d1, false, Chan.ScrubStrings.Zone)
                                                                 + " stop = " + Utils.ConvertToTime(d2, false, Chan.ScrubStrings.Zone) + " title = " + title2;
                                        }
                                        else if (stop2 <= times.Stop && start2 >= times.Start)
                                        {
                                            xTarget.Remove((Overlapping)[x]);
                                            thisShow.Replaces[x] = "Replaces ----- start = " + Utils.ConvertToTime(d1, false, Chan.ScrubStrings.Zone)
                                                                 + " stop = " + Utils.ConvertToTime(d2, false, Chan.ScrubStrings.Zone) + " title = " + title2;
                                        }
                                        else if (stop2 > times.Start && start2 < times.Start)
                                        {
                                            xTarget.CorrectShowTime(node, "stop", start, config);
                                            thisShow.Replaces[x] = "";
                                        }
                                        else if (start2 < times.Stop && stop2 > times.Stop)
                                        {
                                            xTarget.CorrectShowTime(node, "start", stop, config);
                                            thisShow.Replaces[x] = "";
                                            node.Attributes["start"].Value = stop;
                                        }
                                        else if (start2 < times.PrevStart && stop2 > times.Stop)
                                        {
                                            thisShow.Replaces[x] = "";
                                        }
                                        x++;
                                    }
                                    // Removal happens after the loop, so the overlap list is not
                                    // changed while it is walked.
                                    if (!Chan.Channel.IsCombiChannel) foreach (XmlNode node in Overlapping) xTarget.Remove(node);
                                }
                                else if (Overlapping.Count == 0)
                                {
                                    // No overlap inside the known range means a gap is being
                                    // filled.
                                    type = "g";
                                    XmlNodeList repairslist = Chan.xChannel.SelectNodes("//repairs/repair");

                                    if (repairslist.Count > 0)
                                    {
                                        foreach (XmlNode node in repairslist)
                                        {
                                            // Repair windows hold 12-digit yyyyMMddHHmm bounds; a
                                            // show lying entirely inside one is typed "r" instead
                                            // of "g".
                                            long xstart = Int64.Parse(node.Attributes["start"].Value);
                                            long xstop = Int64.Parse(node.Attributes["stop"].Value);
                                            if ((Int64.Parse(start.Substring(0, 12)) >= xstart) && (Int64.Parse(stop.Substring(0, 12)) <= xstop))
                                            {
                                                type = "r";   // in this case the rex_repair file replaces the source xmltv files shows by rex_repair file shows. 
                                            }
                                        }
                                    }

                                    // The first stored show starting at or after the new stop is
                                    // named in the log as the show this one was added before.
                                    XmlNode NextShow = Chan.xChannel.SelectSingleNode("/channel/programme[substring(@start,1,12) >= \"" + stop.Substring(0, 12) + "\"]");
                                    DateTime NextShowStart = Utils.ConvertToTime(NextShow.Attributes["start"].InnerText, false, Chan.ScrubStrings.Zone);
                                    DateTime NextShowEnd = Utils.ConvertToTime(NextShow.Attributes["stop"].InnerText, false, Chan.ScrubStrings.Zone);
                                    string tmpstart = NextShowStart.ToString();
                                    string tmpstop = NextShowEnd.ToString();
                                    string tmptitle = NextShow["title"].InnerText;
                                    thisShow.Replaces[0] = "Added before - start = " +
                                                tmpstart + " stop = " + tmpstop + " title = " + tmptitle;
                                    summaries.NbrOfUpdates++;
                                    currentupdate.Gabs++;
                                    currentupdate.Shows++;
                                }
                            }
                            else
                            {
                                // With an index start defined in the siteini, each show after the
                                // first counts as added at the beginning. Otherwise a show at or
                                // after the latest stored stop counts as added at the end, and one
                                // ending at or before the earliest start as added at the
                                // beginning.
                                if (Chan.ScrubStrings.Start != null)
                                {
                                    if (n > 0)
                                    {
                                        currentupdate.Added2Begin++;
                                        summaries.NbrOfNewShows++;
                                        currentupdate.Shows++;
                                    };
                                }
                                else
                                {
                                    if (times.Start >= currentupdate.dtLatestTo) currentupdate.Added2End++;
                                    if (times.Stop <= currentupdate.dtEarliestFrom) currentupdate.Added2Begin++;
                                    summaries.NbrOfNewShows++;
                                    currentupdate.Shows++;
                                };

                                type = "n";         // new from site	
                            };

                            // Forced shows are always typed "r".
                            if (DoOnlyThis) type = "r";  // no xmltv show replacement but new show (one show only mode, forced renewal etc)

                            thisShow.Channel = xChannel_id;
                            thisShow.Type = type;

                            bDetailInternet = true;

                            // Detail pages are fetched only when the siteini does not restrict
                            // itself to the index page and the show has a detail URL.
                            if (Chan.ScrubStrings.IndexPageOnly || urlDetail == "")
                            {
                                bDetailInternet = false;
                            }

                            if (bDetailInternet)
                            {
                                string strDetail_HTML = null;
                                string strSubDetail_HTML = "";

                                // A non-zero siteini ShowDelay overrides the group's; the wait
                                // precedes every detail fetch.
                                int showdelay = settings.ShowDelay;
                                if (Chan.ScrubStrings.ShowDelay != 0) showdelay = Chan.ScrubStrings.ShowDelay;
                                Utils.Wait(showdelay);

                                if (!config.Mode.Contains("!"))
                                {
                                    // The first detail fetch of the call checks the detail URL,
                                    // and also the index sub-URL when one is present and the first
                                    // check allowed it. The result stays in Chan.Allowed.
                                    if (!robotschecked && Chan.Allowed && urlDetail.StartsWith("http") && !urlDetail.Contains("http://localhost"))
                                    {
                                        Chan.Allowed = Chan.ScrubStrings.CheckRobots(urlDetail, config, settings);
                                        if (indexUrlSub != "")
                                        {
                                            if (Chan.Allowed) Chan.Allowed = Chan.ScrubStrings.CheckRobots(indexUrlSub, config, settings);
                                        }
                                        robotschecked = true;
                                        if (!Chan.Allowed)
                                        {
                                            Log.LogLine(Log.Lvl.Warning, "", true, Log.OutputType.All);
                                            Log.LogLine(Log.Lvl.Warning, "  !! -- WARNING : " + Chan.Channel.Site + " doesn't allow epg grabbing !!", true, Log.OutputType.All);
                                            Log.LogLine(Log.Lvl.Warning, "it is advised to disable this channel / site from your channel list", true, Log.OutputType.All);
                                            Log.LogLine(Log.Lvl.Warning, "", true, Log.OutputType.All);
                                            summaries.SiteIniSummaries[Chan.Channel.Site].RobotsDisallow = 1;
                                        }
                                    }
                                }

                                // Detail headers are built like the index headers. The postdata
                                // entry is swapped for the channel's prepared body when one
                                // exists, and entries with placeholders are composed through this
                                // call's scrubber, so per-show values are filled in.
                                string[] headertype = null;
                                Dictionary<int, string[]> headerscoll = new Dictionary<int, string[]>();
                                if (Chan.ScrubStrings.ShowUrlHeaders != null)
                                {
                                    headertype = new string[Chan.ScrubStrings.ShowUrlHeaders.Length];
                                    bool debug = false;
                                    try
                                    {
                                        if (Chan.ScrubStrings.ShowUrl[0].Contains("debug")) debug = true;
                                    }
                                    catch { };
                                    foreach (string operation in Chan.ScrubStrings.Operations.Values)
                                    {
                                        if (operation.StartsWith("index_urlshow"))
                                        {
                                            if (operation.Contains("(debug"))
                                            {
                                                debug = true;
                                                break;
                                            }
                                        }
                                    }

                                    for (int i = 0; i < Chan.ScrubStrings.ShowUrlHeaders.Length; i++)
                                    {
                                        string headervalue = Chan.ScrubStrings.ShowUrlHeaders[i];
                                        if ((headervalue.StartsWith("postdata=")) && (Chan.UrlShowPostData != null)) headervalue = Chan.UrlShowPostData;

                                        bool isglobal = false;
                                        // Global property names come from the runtime type of
                                        // Chan.Globals.
                                        foreach (PropertyInfo pi in Chan.Globals.GetType().GetProperties())
                                        {
                                            if (headervalue.Contains("'global_" + pi.Name + "'"))
                                            {
                                                isglobal = true;
                                                break;
                                            }
                                        }

                                        if ((headervalue.Contains("'index_variable_element'")) || (headervalue.Contains("'index_temp"))
                                             || (headervalue.Contains("'temp")) || (headervalue.Contains("config_credentials")) || isglobal)
                                        {
                                            if (debug)
                                            {
                                                Log.LogLine(Log.Lvl.Debug, "index_urlshow.header:", true, Log.OutputType.All);
                                                Log.LogLine(Log.Lvl.Debug, headervalue, true, Log.OutputType.All);
                                                Log.LogLine(Log.Lvl.Debug, "\texpanded to :", true, Log.OutputType.All);
                                            };
                                            headervalue = sc.Compose(headervalue, false);

                                            if (debug) Log.LogLine(Log.Lvl.Debug, headervalue, true, Log.OutputType.All);
                                        };
                                        headertype[i] = headervalue;
                                    }
                                    headerscoll.Add(0, headertype);
                                }
                                else if (headerscoll.Keys.Count == 0)
                                {
                                    // Without detail headers, key 0 holds null so the fetcher
                                    // still finds an entry.
                                    headerscoll[0] = null;
                                }

                                string[] headerssubdetail = null;
                                Dictionary<int, string[]> headerscollsub = new Dictionary<int, string[]>();
                                // Headers from the siteini's index sub-detail entry. When the
                                // sub-detail entry below also has headers they replace these at
                                // key 0, and one set serves every sub-detail fetch.
                                if (Chan.ScrubStrings.IndexSubdetailUrlHeaders != null)
                                {
                                    headerssubdetail = new string[Chan.ScrubStrings.IndexSubdetailUrlHeaders.Length];
                                    bool debug = false;
                                    try
                                    {
                                        if (Chan.ScrubStrings.IndexSubdetailUrl[0].Contains("debug")) debug = true;
                                    }
                                    catch { };
                                    if (!debug)
                                    {
                                        foreach (string operation in Chan.ScrubStrings.Operations.Values)
                                        {
                                            if (operation.StartsWith("index_urlsubdetail"))
                                            {
                                                if (operation.Contains("(debug"))
                                                {
                                                    debug = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    for (int i = 0; i < Chan.ScrubStrings.IndexSubdetailUrlHeaders.Length; i++)
                                    {
                                        string headervalue = Chan.ScrubStrings.IndexSubdetailUrlHeaders[i];
                                        if ((headervalue.StartsWith("postdata=")) && (Chan.UrlSubdetailPostData != null)) headervalue = Chan.UrlSubdetailPostData;

                                        bool isglobal = false;
                                        foreach (PropertyInfo pi in Chan.Globals.GetType().GetProperties())
                                        {
                                            if (headervalue.Contains("'global_" + pi.Name + "'"))
                                            {
                                                isglobal = true;
                                                break;
                                            }
                                        }

                                        if ((headervalue.Contains("'index_variable_element'")) || (headervalue.Contains("'index_temp"))
                                             || (headervalue.Contains("'temp")) || (headervalue.Contains("'subdetail_temp"))
                                             || (headervalue.Contains("config_credentials")) || isglobal)
                                        {
                                            if (debug)
                                            {
                                                Log.LogLine(Log.Lvl.Debug, "index_urlsubdetail.header:", true, Log.OutputType.All);
                                                Log.LogLine(Log.Lvl.Debug, headervalue, true, Log.OutputType.All);
                                                Log.LogLine(Log.Lvl.Debug, "\texpanded to :", true, Log.OutputType.All);
                                            };
                                            headervalue = sc.Compose(headervalue, false);

                                            if (debug) Log.LogLine(Log.Lvl.Debug, headervalue, true, Log.OutputType.All);
                                        };
                                        headerssubdetail[i] = headervalue;
                                    }
                                    headerscollsub.Add(0, headerssubdetail);
                                }
                                // When both header sets exist, this one is stored last and wins.
                                if (Chan.ScrubStrings.SubdetailUrlHeaders != null)
                                {
                                    headerssubdetail = new string[Chan.ScrubStrings.SubdetailUrlHeaders.Length];
                                    bool debug = false;
                                    try
                                    {
                                        if (Chan.ScrubStrings.SubdetailUrl[0].Contains("debug")) debug = true;
                                    }
                                    catch { };

                                    if (!debug)
                                    {
                                        foreach (string operation in Chan.ScrubStrings.Operations.Values)
                                        {
                                            if (operation.StartsWith("urlsubdetail"))
                                            {
                                                if (operation.Contains("(debug"))
                                                {
                                                    debug = true;
                                                    break;
                                                }
                                            }
                                        }

                                    }

                                    for (int i = 0; i < Chan.ScrubStrings.SubdetailUrlHeaders.Length; i++)
                                    {
                                        string headervalue = Chan.ScrubStrings.SubdetailUrlHeaders[i];
                                        if ((headervalue.StartsWith("postdata")) && (Chan.UrlSubdetailPostData != null)) headervalue = Chan.UrlSubdetailPostData;

                                        bool isglobal = false;
                                        foreach (PropertyInfo pi in Chan.Globals.GetType().GetProperties())
                                        {
                                            if (headervalue.Contains("'global_" + pi.Name + "'"))
                                            {
                                                isglobal = true;
                                                break;
                                            }
                                        }

                                        if ((headervalue.Contains("'index_variable_element'")) || (headervalue.Contains("'index_temp"))
                                             || (headervalue.Contains("'temp")) || (headervalue.Contains("'subdetail_temp"))
                                             || (headervalue.Contains("config_credentials")) || isglobal)
                                        {
                                            if (debug)
                                            {
                                                Log.LogLine(Log.Lvl.Debug, "urlsubdetail.header:", true, Log.OutputType.All);
                                                Log.LogLine(Log.Lvl.Debug, headervalue, true, Log.OutputType.All);
                                                Log.LogLine(Log.Lvl.Debug, "\texpanded to :", true, Log.OutputType.All);
                                            };
                                            headervalue = sc.Compose(headervalue, false);

                                            if (debug) Log.LogLine(Log.Lvl.Debug, headervalue, true, Log.OutputType.All);
                                        };
                                        headerssubdetail[i] = headervalue;
                                    }
                                    headerscollsub[0] = headerssubdetail;
                                }
                                // An empty collection still gets key 0 with a null value.
                                if (headerscollsub.Count == 0) headerscollsub[0] = null;


                                // Only http and file URLs are fetched; any other scheme leaves the
                                // detail text null.
                                if (urlDetail.StartsWith("http"))   // start fetxhing the HTML page
                                {
                                    strDetail_HTML = g.FetchHtmlPage(new string[1] { urlDetail }, "detail", Chan.ScrubStrings, headerscoll, thisShow.Type, Chan.Allowed);
                                }
                                else if (urlDetail.StartsWith("file"))
                                {
                                    strDetail_HTML = g.FetchFile(config.Sites[Chan.Channel.Site].Folder, urlDetail, Chan.ScrubStrings, thisShow.Type);
                                }
                                // The pipe-separated URLs in sc.IndexUrlSub are fetched only after
                                // the detail page succeeded, and their texts are concatenated.
                                if (strDetail_HTML != null)
                                {
                                    foreach (string suburl in indexUrlSub.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))   // start fetching the SubPage
                                    {
                                        strSubDetail_HTML = strSubDetail_HTML + g.FetchHtmlPage(new string[1] { suburl }, "subdetail", Chan.ScrubStrings, headerscollsub, "", Chan.Allowed);
                                    }
                                }

                                // Detail and sub-detail texts get the same tab and pipe handling
                                // as the index before scrubbing.
                                if (strDetail_HTML != null)
                                {
                                    if (!Chan.ScrubStrings.KeepTabs)
                                    {
                                        strDetail_HTML = strDetail_HTML.Replace("\t", " ");
                                        strSubDetail_HTML = strSubDetail_HTML.Replace("\t", " ");
                                    }
                                    strDetail_HTML = strDetail_HTML.Replace("|", "!??!");
                                    strSubDetail_HTML = strSubDetail_HTML.Replace("|", "!??!");
                                    sc.ScrubShowDetails(strDetail_HTML, Chan.ScrubStrings);
                                    sc.IndexScrub = false;   // only this instance: now overrule possible scrubbing of empty shows in index file;

                                    // Sub-detail URLs found on the detail page are fetched after
                                    // those from the index and appended to the same text.
                                    if (sc.UrlSub != "")
                                    {
                                        foreach (string suburl in sc.UrlSub.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))   // start fetching the SubPage
                                        {
                                            strSubDetail_HTML = strSubDetail_HTML + g.FetchHtmlPage(new string[1] { suburl }, "subdetail", Chan.ScrubStrings, headerscollsub, "", Chan.Allowed);
                                        }
                                    }
                                    // Sub-detail fields are scrubbed from the combined text, or
                                    // cleared when nothing was fetched.
                                    if ((strSubDetail_HTML != null) && (strSubDetail_HTML != ""))
                                    {
                                        sc.ScrubSubDetails(strSubDetail_HTML, Chan.ScrubStrings);
                                    }
                                    else
                                    {
                                        sc.ClearSubDetails();
                                    }

                                }
                                else
                                {
                                    // A failed detail fetch clears the detail fields, so they
                                    // come out empty. The title then ends up as the index
                                    // title plus "(?)".
                                    sc.ClearDetails();
                                }
                            }
                            else
                            {
                                // Without a detail fetch, the show's type letter is printed as
                                // progress.
                                Log.LogRaw(Log.Lvl.Info, thisShow.Type, Log.OutputType.Console);
                            }

                            // here we see if we need to double-check the start and stop times from the detail page. if needed do it;

                            if ((Chan.ScrubStrings.TimesFromDetail) || (Chan.ScrubStrings.HasDetailStop))
                            {
                                // The time tracker takes the stop from the detail scrub when an
                                // alternative stop or duration was found, and the start when an
                                // alternative start was found.
                                if (Chan.ScrubStrings.HasDetailStop)
                                {
                                    if (sc.StopAlternative != "" || sc.DurationAlternative != "")
                                    {
                                        times.GetStopFromDetail(sc, Chan);
                                    }
                                }
                                if ((Chan.ScrubStrings.TimesFromDetail) && (sc.StartAlternative != ""))
                                {
                                    times.GetTimesFromDetail(sc, Chan);
                                }


                                // Times taken from the detail page get their offset suffix
                                // recomputed from the site's zone at that moment.
                                if (times.StartFromDetail)
                                {
                                    if (Chan.ScrubStrings.Dst)
                                    {
                                        tmpTime = Utils.ConvertToTime(times.Start.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetDst, false, Chan.ScrubStrings.Zone);
                                    }
                                    else
                                    {
                                        tmpTime = Utils.ConvertToTime(times.Start.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetStd, false, Chan.ScrubStrings.Zone);
                                    }

                                    // This tests the site's zone, as elsewhere.
                                    if (Chan.ScrubStrings.Zone.IsDst(times.Start))
                                    {
                                        start = times.Start.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetDst;
                                    }
                                    else
                                    {
                                        start = times.Start.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetStd;
                                    }

                                }

                                if (times.StopFromDetail)
                                {
                                    if (Chan.ScrubStrings.Dst)
                                    {
                                        tmpTime = Utils.ConvertToTime(times.Stop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetDst, false, Chan.ScrubStrings.Zone);
                                    }
                                    else
                                    {
                                        tmpTime = Utils.ConvertToTime(times.Stop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetStd, false, Chan.ScrubStrings.Zone);
                                    }

                                    if (Chan.ScrubStrings.Zone.IsDst(times.Stop))
                                    {
                                        stop = times.Stop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetDst;
                                    }
                                    else
                                    {
                                        stop = times.Stop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetStd;
                                    }
                                }
                            }

                            thisShow.Start = start;
                            date = times.Date;

                            // With start times only, the previous record ends where this one
                            // starts. This record's stop is a placeholder that the next show
                            // corrects.
                            if (times.StartFromDetail && times.StartOnly)
                            {
                                prevShow.Stop = start;
                                thisShow.Stop = start;
                            }
                            else if (times.StartFromDetail && !times.StartOnly)
                            {
                                // With a stop from the detail page, the previous record is
                                // shortened when it would end after this show starts; a previous
                                // stop of 21:15 and a start of 21:00 set the previous stop to
                                // 21:00. Parse errors leave it unchanged.
                                thisShow.Stop = stop;
                                //   this if sentence prevents errors caused by multiple startonly exactly the same
                                try
                                {
                                    if (n > 0 && long.Parse(thisShow.Start.Split(' ')[0]) < long.Parse(prevShow.Stop.Split(' ')[0]))
                                        prevShow.Stop = thisShow.Start;
                                }
                                catch (Exception)
                                { }
                            }
                            else
                            {
                                thisShow.Stop = stop;
                            };

                            // ---------------------------------------------------
                            // preparation of subtitle

                            string strTemp = "";
                            // Title priority is detail, then sub-detail. If a detail page was
                            // fetched but gave no title, the index title with " (?)" is used;
                            // without a detail fetch the detail fields are cleared and the index
                            // title is used.
                            if (sc.detail.title != "")
                            {
                                strTemp = sc.detail.title;
                            }
                            else
                            {
                                strTemp = sc.subdetail.title;
                            }
                            if ((bDetailInternet) && (strTemp == ""))
                                strTemp = sc.index.title + " (?)";
                            if (!bDetailInternet)
                            {
                                sc.ClearDetails();
                                strTemp = sc.index.title;
                            }
                            strTemp = strTemp.Trim();
                            // ---------------------------------------------------
                            // this part checks if the showtitle in the detail HTML is confusing
                            string sCompName = strTemp;
                            // The detail title is compared with the index title over at most the
                            // index title's length plus 10 characters; a 4-character index title
                            // compares the first 14. A mismatch is only logged, and the detail
                            // title is still used.
                            try
                            {
                                if (sCompName.Length > sc.index.title.Trim().Length + 10)
                                    sCompName = sCompName.Substring(0, sc.index.title.Trim().Length + 10);
                            }
                            catch { }
                            if (((Utils.TitleMatchLev(sCompName, sc.index.title.Trim()) < Chan.ScrubStrings.TitleMatch) && (!DoOnlyThis)) && bDetailInternet && (Chan.ScrubStrings.TitleMatch > 0))
                            {
                                Log.LogLine(Log.Lvl.Debug, "   suspicious      title in index page  = " + sc.index.title, true, Log.OutputType.All);
                                if (strTemp == sCompName)
                                {
                                    Log.LogLine(Log.Lvl.Debug, "      differs from title in showdetails = " + strTemp, true, Log.OutputType.All);
                                }
                                else
                                {
                                    Log.LogLine(Log.Lvl.Debug, "      differs from title in showdetails = " + sCompName + ".....", true, Log.OutputType.All);
                                }
                            }
                            // ---------------------------------------------------

                            thisShow.Title = Utils.stripNonValidXMLCharacters(strTemp);

                            // ---------------------------------------------------
                            // fetch the OriginalTitle

                            strTemp = "";

                            // The original title and its language come from the first source that
                            // has one: detail, sub-detail, then index.
                            if (sc.detail.titleoriginal != "")
                            {
                                strTemp = sc.detail.titleoriginal;
                                thisShow.TitleLanguage = sc.detail.titlelanguage;
                            }
                            else if (sc.subdetail.titleoriginal != "")
                            {
                                strTemp = sc.subdetail.titleoriginal;
                                thisShow.TitleLanguage = sc.subdetail.titlelanguage;
                            }
                            else if (sc.index.titleoriginal != "")
                            {
                                strTemp = sc.index.titleoriginal;
                                thisShow.TitleLanguage = sc.index.titlelanguage;
                            }

                            if (strTemp != "")
                            {
                                // Pipes inside the original title become spaces.
                                thisShow.TitleOriginal = Utils.stripNonValidXMLCharacters(strTemp.Replace("|", " ").Trim());
                            }

                            // ---------------------------------------------------
                            // fetch the SubTitle

                            strTemp = "";
                            if (sc.detail.subtitle != "")
                            {
                                strTemp = sc.detail.subtitle;
                            }
                            else
                            {
                                strTemp = sc.subdetail.subtitle;
                            }
                            // Index and detail subtitles are joined with ". ", so "Part 1" and
                            // "Pilot" give "Part 1. Pilot".
                            if ((strTemp != "") || (sc.index.subtitle != ""))
                            {
                                string strT = "";
                                if ((sc.index.subtitle != "") && (strTemp != ""))
                                {
                                    strT = sc.index.subtitle + "|" + strTemp;
                                }
                                else if ((sc.index.subtitle != "") && (strTemp == ""))
                                {
                                    strT = sc.index.subtitle;
                                }
                                else
                                {
                                    strT = strTemp;
                                }
                                if (strT != "")
                                {
                                    thisShow.SubTitle = Utils.stripNonValidXMLCharacters(strT.Replace("|", ". ").Trim());
                                }
                            }

                            // ---------------------------------------------------
                            // fetch the Description

                            if ((sc.detail.description != "") || (sc.subdetail.description != "") || (sc.index.description != "") || Chan.Channel.IsCombiChannel)
                            {
                                // Index, detail and sub-detail descriptions are joined with pipes
                                // and cleaned. "Intro." and "More" with an empty third part give
                                // "Intro.|More||", then "Intro|More" after the replacements and
                                // trimming, and finally "Intro. More".
                                string strDesc = "";
                                strDesc = sc.index.description + "|" + sc.detail.description + "|" + sc.subdetail.description + "|";
                                strDesc = strDesc.Replace("||", "|").Replace(".|", "|").Replace(". |", "|");
                                strDesc = strDesc.Trim('|');
                                if (strDesc != "")
                                {
                                    strDesc = strDesc.Replace("|", ". ").Trim();
                                    strDesc = strDesc.Replace(Convert.ToChar(133).ToString(), "...");       // character ellipses causes mono error, so we need to replace;
                                    strDesc = Utils.stripNonValidXMLCharacters(strDesc);                    // remove all non-XML conform characters

                                    string sourcesites = "";
                                    string sourcecode = "";
                                    // Combined channels append their source as " (site
                                    // channel/site url)", dropping empty parts, and dropping the
                                    // whole suffix when both are empty.
                                    if (Chan.Channel.IsCombiChannel)
                                    {
                                        sourcesites = " (";
                                        if ("" != Chan.Channel.SiteChannel)
                                        {
                                            sourcesites += Chan.Channel.SiteChannel;
                                            if ("" != Chan.ScrubStrings.SiteUrl) sourcesites += "/";
                                        }
                                        sourcesites = sourcesites + Chan.ScrubStrings.SiteUrl + ")";
                                        if (" ()" == sourcesites) sourcesites = "";
                                    }

                                    // Unless the mode contains "n", the show type letter is
                                    // appended, such as " (n)" for a new show.
                                    if (!config.Mode.Contains("n"))
                                    {
                                        sourcecode = " (" + thisShow.Type + ")";
                                    };

                                    // prev_end holds the period-trim warning, so it leads the
                                    // description.
                                    thisShow.Description = prev_end + strDesc + sourcesites + sourcecode;
                                };
                            }

                            // ---------------------------------------------------
                            // fetch the Category
                            //
                            if ((sc.detail.category != "") || (sc.index.category != "") || (sc.subdetail.category != ""))
                            {
                                // Categories from all sources are merged in the order index,
                                // detail, sub-detail, trimmed, with exact repeats skipped; index
                                // "Drama|News" and detail "News" give Drama and News.
                                string[] sCategoryS = (sc.index.category + "|" + sc.detail.category + "|" + sc.subdetail.category).Split('|');

                                int m = 0;
                                int l = 0;

                                foreach (string category in sCategoryS)
                                {
                                    if (category != "")
                                    {
                                        bool doubled = false;

                                        if (m > 0)
                                        {
                                            for (int n2 = 0; n2 < thisShow.Category.Count; n2++)
                                            {
                                                if (category == thisShow.Category[n2]) doubled = true;
                                            }
                                        }

                                        if (!doubled)
                                        {
                                            thisShow.Category[l] = Utils.stripNonValidXMLCharacters(category.Trim());
                                            l++;
                                        }
                                        m++;
                                    }
                                }
                            }

                            // ---------------------------------------------------
                            // fetch the extended Xmltv detail fields
                            //
                            if ((sc.detail.director != "") || (sc.index.director != "") || (sc.subdetail.director != ""))
                            {
                                // Directors from all three sources are merged in order without
                                // removing repeats, so a name present in both index and detail
                                // appears twice. The actor, presenter, producer, writer, composer
                                // and commentator blocks below follow the same rule.
                                string[] sDirectorS = (sc.index.director + "|" + sc.detail.director + "|" + sc.subdetail.director).Split('|');

                                int l = 0;

                                foreach (string Director in sDirectorS)
                                {
                                    if (Director != "")
                                    {
                                        thisShow.Directors[l] = Utils.stripNonValidXMLCharacters(Director.Trim());
                                        l++;
                                    }
                                }
                            }

                            if ((sc.detail.actor != "") || (sc.index.actor != "") || (sc.subdetail.actor != ""))
                            {
                                string[] sActorS = (sc.index.actor + "|" + sc.detail.actor + "|" + sc.subdetail.actor).Split('|');

                                int l = 0;

                                foreach (string Actor in sActorS)
                                {
                                    if (Actor != "")
                                    {
                                        thisShow.Actors[l] = Utils.stripNonValidXMLCharacters(Actor.Trim());
                                        l++;
                                    }
                                }
                            }

                            if ((sc.detail.presenter != "") || (sc.index.presenter != "") || (sc.subdetail.presenter != ""))
                            {
                                string[] sPresenterS = (sc.index.presenter + "|" + sc.detail.presenter + "|" + sc.subdetail.presenter).Split('|');

                                int l = 0;
                                foreach (string presenter in sPresenterS)
                                {
                                    if (presenter != "")
                                    {
                                        thisShow.Presenters[l] = Utils.stripNonValidXMLCharacters(presenter.Trim());
                                        l++;
                                    }
                                }
                            }

                            if ((sc.detail.producer != "") || (sc.index.producer != "") || (sc.subdetail.producer != ""))
                            {
                                string[] sProducerS = (sc.index.producer + "|" + sc.detail.producer + "|" + sc.subdetail.producer).Split('|');

                                int l = 0;
                                foreach (string producer in sProducerS)
                                {
                                    if (producer != "")
                                    {
                                        thisShow.Producers[l] = Utils.stripNonValidXMLCharacters(producer.Trim());
                                        l++;
                                    }
                                }
                            }

                            if ((sc.detail.writer != "") || (sc.index.writer != "") || (sc.subdetail.writer != ""))
                            {
                                string[] sWriterS = (sc.index.writer + "|" + sc.detail.writer + "|" + sc.subdetail.writer).Split('|');

                                int l = 0;
                                foreach (string writer in sWriterS)
                                {
                                    if (writer != "")
                                    {
                                        thisShow.Writers[l] = Utils.stripNonValidXMLCharacters(writer.Trim());
                                        l++;
                                    }
                                }
                            }

                            if ((sc.detail.composer != "") || (sc.index.composer != "") || (sc.subdetail.composer != ""))
                            {
                                string[] sComposerS = (sc.index.composer + "|" + sc.detail.composer + "|" + sc.subdetail.composer).Split('|');

                                int l = 0;
                                foreach (string composer in sComposerS)
                                {
                                    if (composer != "")
                                    {
                                        thisShow.Composers[l] = Utils.stripNonValidXMLCharacters(composer.Trim());
                                        l++;
                                    }
                                }
                            }

                            if ((sc.detail.commentator != "") || (sc.index.commentator != "") || (sc.subdetail.commentator != ""))
                            {
                                string[] sCommentatorS = (sc.index.commentator + "|" + sc.detail.commentator + "|" + sc.subdetail.commentator).Split('|');

                                int l = 0;
                                foreach (string commentator in sCommentatorS)
                                {
                                    if (commentator != "")
                                    {
                                        thisShow.Commentators[l] = Utils.stripNonValidXMLCharacters(commentator.Trim());
                                        l++;
                                    }
                                }
                            }

                            if ((sc.detail.rating != "") || (sc.index.rating != "") || (sc.subdetail.rating != ""))
                            {
                                // Ratings and icons are paired by position in their merged lists,
                                // and an empty rating still advances the icon position. With
                                // ratings "", "12", "" and icons "", "ic", "", rating 12 gets icon
                                // ic.
                                string[] sRatingValueS = (sc.index.rating + "|" + sc.detail.rating + "|" + sc.subdetail.rating).Split('|');
                                string[] sRatingIconS = (sc.index.ratingicon + "|" + sc.detail.ratingicon + "|" + sc.subdetail.ratingicon).Split('|');

                                int l = 0;
                                int r = 0;

                                foreach (string ratingvalue in sRatingValueS)
                                {
                                    if (ratingvalue != "")
                                    {
                                        thisShow.RatingValue[l] = Utils.stripNonValidXMLCharacters(ratingvalue.Trim());
                                        if (r < sRatingIconS.Length)
                                        {
                                            thisShow.RatingIcon[l] = Utils.stripNonValidXMLCharacters(sRatingIconS[r].Trim());
                                        };
                                        l++;
                                        r++;
                                    }
                                    else r++;
                                }
                            }

                            // Single-valued fields such as production date, star rating, episode,
                            // icon, aspect and quality take the first non-empty value in the order
                            // detail, sub-detail, index, unlike the merged lists above.
                            if (sc.detail.productiondate != "")
                            {
                                thisShow.ProductionDate = sc.detail.productiondate;
                            }
                            else if (sc.subdetail.productiondate != "")
                            {
                                thisShow.ProductionDate = sc.subdetail.productiondate;
                            }
                            else if (sc.index.productiondate != "")
                            {
                                thisShow.ProductionDate = sc.index.productiondate;
                            }

                            if (sc.detail.starrating != "")
                            {
                                thisShow.StarRating[0] = sc.detail.starrating;
                            }
                            else if (sc.subdetail.starrating != "")
                            {
                                thisShow.StarRating[0] = sc.subdetail.starrating;
                            }
                            else if (sc.index.starrating != "")
                            {
                                thisShow.StarRating[0] = sc.index.starrating;
                            }
                            if (thisShow.StarRating != null)
                            {
                                thisShow.StarRatingSystem[0] = "";
                            }

                            if (sc.detail.episode != "")
                            {
                                thisShow.EpisodeNum = sc.detail.episode;
                            }
                            else if (sc.subdetail.episode != "")
                            {
                                thisShow.EpisodeNum = sc.subdetail.episode;
                            }
                            else if (sc.index.episode != "")
                            {
                                thisShow.EpisodeNum = sc.index.episode;
                            }
                            // The chosen episode value is stripped of characters not valid in XML,
                            // as are the icon, aspect and quality below.
                            thisShow.EpisodeNum = Utils.stripNonValidXMLCharacters(thisShow.EpisodeNum);

                            if (sc.detail.showicon != "")
                            {
                                thisShow.ShowIcon = sc.detail.showicon;
                            }
                            else if (sc.subdetail.showicon != "")
                            {
                                thisShow.ShowIcon = sc.subdetail.showicon;
                            }
                            else if (sc.index.showicon != "")
                            {
                                thisShow.ShowIcon = sc.index.showicon;
                            }
                            thisShow.ShowIcon = Utils.stripNonValidXMLCharacters(thisShow.ShowIcon);

                            if ((sc.detail.url != "") || (sc.index.url != "") || (sc.subdetail.url != ""))
                            {
                                string[] sUrls = (sc.index.url + "|" + sc.detail.url + "|" + sc.subdetail.url).Split('|');
                                int m = 0;
                                foreach (string url in sUrls)
                                {
                                    if ("" != url)
                                    {
                                        thisShow.ProgUrl[m] = Utils.stripNonValidXMLCharacters(url.Trim());
                                        m++;
                                    }
                                }
                            }

                            if ((sc.detail.country != "") || (sc.index.country != "") || (sc.subdetail.country != ""))
                            {
                                string[] sCountrys = (sc.index.country + "|" + sc.detail.country + "|" + sc.subdetail.country).Split('|');
                                int m = 0;
                                foreach (string country in sCountrys)
                                {
                                    if ("" != country)
                                    {
                                        thisShow.Country[m] = Utils.stripNonValidXMLCharacters(country.Trim());
                                        m++;
                                    }
                                }
                            }

                            if (sc.detail.videoaspect != "")
                            {
                                thisShow.VideoAspect = sc.detail.videoaspect;
                            }
                            else if (sc.subdetail.videoaspect != "")
                            {
                                thisShow.VideoAspect = sc.subdetail.videoaspect;
                            }
                            else if (sc.index.videoaspect != "")
                            {
                                thisShow.VideoAspect = sc.index.videoaspect;
                            }
                            thisShow.VideoAspect = Utils.stripNonValidXMLCharacters(thisShow.VideoAspect);

                            if (sc.detail.videoquality != "")
                            {
                                thisShow.VideoQuality = sc.detail.videoquality;
                            }
                            else if (sc.subdetail.videoquality != "")
                            {
                                thisShow.VideoQuality = sc.subdetail.videoquality;
                            }
                            else if (sc.index.videoquality != "")
                            {
                                thisShow.VideoQuality = sc.index.videoquality;
                            }
                            thisShow.VideoQuality = Utils.stripNonValidXMLCharacters(thisShow.VideoQuality);

                            // Each flag is "true" when any source says "true", otherwise null.
                            if (sc.detail.subtitles == "true" || sc.index.subtitles == "true" || sc.subdetail.subtitles == "true")
                            {
                                thisShow.Subtitles = "true";
                            }
                            else
                            {
                                thisShow.Subtitles = null;
                            }

                            if (sc.detail.premiere == "true" || sc.index.premiere == "true" || sc.subdetail.premiere == "true")
                            {
                                thisShow.Premiere = "true";
                            }
                            else
                            {
                                thisShow.Premiere = null;
                            }

                            if (sc.detail.previousshown == "true" || sc.index.previousshown == "true" || sc.subdetail.previousshown == "true")
                            {
                                thisShow.PreviousShown = "true";
                            }
                            else
                            {
                                thisShow.PreviousShown = null;
                            }

                            // start
                            if (times.StartFromDetail)
                            {
                                // With times from detail pages, the previous record is inserted
                                // now that its stop is settled. The last show is inserted only
                                // when it has its own stop, so with start times only it is never
                                // inserted.
                                if (n > 0)
                                {
                                    xTarget.Insert(prevShow);
                                }

                                if (!times.StartOnly && n == sShows.Length - 1)
                                {
                                    xTarget.Insert(thisShow);
                                }
                            }
                            else
                            {
                                xTarget.Insert(thisShow);
                            }
                            if (config.Mode.Contains("m")) monitoring.recordTimePerUpdate("Stop");

                            // Corrections and forced updates are logged in detail; new shows are
                            // not.
                            if (thisShow.Type != "n" && !DoOnlyThis)
                            {
                                LogSpecial(thisShow, "epg correction : ", monitoring.tsTimePerUpdate);
                            }

                            if (DoOnlyThis)
                            {
                                if (DateTime.MinValue != settings.TimeOneShowOnly)
                                {
                                    LogSpecial(thisShow, "forced update, one-show-only mode : ", monitoring.tsTimePerUpdate);
                                }
                                else
                                {
                                    LogSpecial(thisShow, "forced update : ", monitoring.tsTimePerUpdate);
                                };
                            }
                            // end
                        }
                        else
                        {
                            // Unchanged shows print "." and count as inspected.
                            Log.LogRaw(Log.Lvl.Info, ".", Log.OutputType.Console);
                            currentupdate.UnChanged++;
                        }
                    }
                }
            }
            else
            {
                Log.LogLine(Log.Lvl.Error, "Cannot find any shows on the Index Page !", true, Log.OutputType.All);
            }

            // ---------------------------------------------------
            // Updating the channel with its logo


            if (currentupdate.Logo != null)
            {
                // The logo found in the index is set on the channel.
                xTarget.InsertChannelLogo(currentupdate.Name, currentupdate.Logo);
            }

            // ---------------------------------------------------
            // Updating the channel with its shows
            XmlNodeList its;
            // A channel name containing a double quote is put in single quotes in the XPath
            // literal; otherwise double quotes are used.
            if (currentupdate.Name.Contains("\"")) { its = xTarget.XTarget.SelectNodes("/tv/programme[@channel = '" + currentupdate.Name + "']"); }
            else { its = xTarget.XTarget.SelectNodes("/tv/programme[@channel = \"" + currentupdate.Name + "\"]"); };

            // The show total is recounted from the target, replacing the tally kept during the
            // loop.
            currentupdate.Shows = its.Count; ;


            bool monitorlogged = false;
            if (config.Mode.Contains("m"))
            {
                // but display monitoring data, if enabled
                if (monitoring.tsTimePerUpdate.TotalSeconds > 0 && currentupdate.Added2Begin + currentupdate.Added2End +
                    currentupdate.Gabs + currentupdate.Changed > 0)
                {
                    // The first four characters of the seconds value are printed, so 1.23456
                    // prints as 1.23, and the timer is then reset.
                    Log.LogLine(Log.Lvl.Info, monitoring.tsTimePerUpdate.TotalSeconds.ToString().Substring(0, 4) + " sec/update", true, Log.OutputType.All);
                    monitoring.recordTimePerUpdate("Reset");
                    monitorlogged = true;
                }
            };
            if (!monitorlogged)
            {
                Log.LogLine(Log.Lvl.Info, "", true, Log.OutputType.All);
            }

            LogChannelUpdateSummary(currentupdate, "   Summary for update of       ", monitoring.tsTimePerUpdate);

            // A channel with no shows left, or with none found in the index, counts as inactive
            // for its site.
            if (currentupdate.Shows == 0 || sShows == null)
            {
                SiteIniSummary siteinisummary = summaries.SiteIniSummaries[Chan.Channel.Site];
                siteinisummary.ChannelsInactive = siteinisummary.ChannelsInactive + 1;
            };

            // True when anything was added, filled in or changed; ConsoleApplication uses this to
            // decide on the second pass in mode "v".
            return (currentupdate.Gabs + currentupdate.Changed + currentupdate.Added2Begin + currentupdate.Added2End > 0);
        }

        /// <summary>
        /// Logs one changed or forced show with its type, times and the shows it replaced. Output
        /// goes to the console and the file, or only to the file when config.Logging is off;
        /// nothing is written while logging is disabled.
        /// </summary>
        public static void LogSpecial(Show show, string text, TimeSpan m_timePerUpdate)
        {
            Log.OutputType OutputTo = Log.OutputType.All;
            if (!config.Logging) OutputTo = Log.OutputType.LogFile;

            if (Log.Enable)
            {
                if (text != null) Log.LogLine(Log.Lvl.Info, "   " + text, OutputTo);

                if (show.Type == "g") Log.LogLine(Log.Lvl.Info, " MISSING show added,", OutputTo);
                if (show.Type == "r") Log.LogLine(Log.Lvl.Info, " show REPLACED (forced update / overlap or timeorder error in EPG", OutputTo);
                if (show.Type == "c") Log.LogLine(Log.Lvl.Info, " CHANGED show corrected,", OutputTo);
                if (show.Type == "n") Log.LogLine(Log.Lvl.Info, " NEW show added,", OutputTo);

                // The start and stop strings are turned back into times for the log line.
                Log.LogLine(Log.Lvl.Info, "      show with ---- start = " + Utils.ConvertToTime(show.Start, true, null)
                      + " stop = " + Utils.ConvertToTime(show.Stop, true, null) + " title = " + show.Title, OutputTo);

                // Replaces entries that were blanked for trimmed overlaps are left out.
                for (int i = 0; i < show.Replaces.Count; i++)
                {
                    if (show.Replaces[i] != "") Log.LogLine(Log.Lvl.Info, "      " + show.Replaces[i], OutputTo);
                }
            }
        }

        /// <summary>
        /// Logs the per-channel counts. When nothing was added, filled or changed, a single line
        /// replaces the three counts; the time per update is shown only when something changed and
        /// the time is positive.
        /// </summary>
        public static void LogChannelUpdateSummary(UpdatedChannel chan, string text, TimeSpan m_timePerUpdate)
        {
            if (Log.Enable)
            {
                Log.LogLine(Log.Lvl.Info, text + chan.Name, true, Log.OutputType.All);

                if (chan.Gabs + chan.Changed + chan.Added2Begin + chan.Added2End == 0)
                {
                    Log.LogLine(Log.Lvl.Info, "     no changes, no update necessary !", true, Log.OutputType.All);
                }
                else
                {
                    Log.LogLine(Log.Lvl.Info, "     missing shows added       " + chan.Gabs, true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Info, "     changed shows updated     " + chan.Changed, true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Info, "     new shows added           " + (chan.Added2Begin + chan.Added2End), true, Log.OutputType.All);
                };

                Log.LogLine(Log.Lvl.Info, "     unchanged shows inspected " + chan.UnChanged, true, Log.OutputType.All);

                Log.LogLine(Log.Lvl.Info, "     total after update        " + chan.Shows + "\n", true, Log.OutputType.All);

                if (chan.Added2Begin + chan.Added2End + chan.Changed + chan.Gabs > 0 && m_timePerUpdate.TotalSeconds > 0)
                {
                    string tmpStr = m_timePerUpdate.TotalSeconds.ToString("F2");
                    Log.LogLine(Log.Lvl.Info, "     elapstime / updated show  " + tmpStr + " seconds", true, Log.OutputType.All);
                }
            }
        }

    }
}
