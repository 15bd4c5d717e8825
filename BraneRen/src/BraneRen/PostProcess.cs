/*
 * Runs post-processing jobs over an XMLTV guide file and writes the result to a new guide file.
 * The constructor starts each job flagged '|run=true'. The MDB job matches selected movie and
 * series programmes against movie-database sites and a local MDB cache document, then copies the
 * found data into the guide. The REX job passes every programme through UpdateXmltv with the REX
 * configuration. Both jobs load their config XML from a subfolder of the program's config folder,
 * ending the process if it is missing, and read the guide through XSource, which returns null for
 * an unusable file. Configs, ini objects and the current MdbScrub live in static fields that the
 * jobs reassign as they go.
 */
namespace BraneRen
{
    using System;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Collections.Generic;
    using System.Xml;
    using FENRIREL.Common;

    partial class PostProcess
    {
        /// <summary>
        /// Printed in the log line that starts the MDB job.
        /// </summary>
        string version = "2.05";
        /// <summary>
        /// Set by PostProcess_MDB to the 'mdb' subfolder of the config folder, which must hold
        /// mdb.config.xml.
        /// </summary>
        public static string MdbConfigIniLogPath;
        public static string MdbConfigFile;
        /// <summary>
        /// Passed to UpdateXmltv.Update for every programme of the MDB job, and its XmltvFile is
        /// where that job writes the finished guide.
        /// </summary>
        public static RexConfig mdbrex;
        public static MdbConfig mdbconfig;
        public static SiteIni siteini;
        /// <summary>
        /// Reassigned often: a default instance at start, then for each programme the first
        /// suitable site ini, then the next one when the search is retried.
        /// </summary>
        public static MdbIni mdbini;
        /// <summary>
        /// Replaced with a new instance for each programme, so data scraped for one programme does
        /// not carry over to the next.
        /// </summary>
        public static MdbScrub mdbscrub;

        public static string RexConfigIniLogPath;
        public static string RexConfigFile;
        /// <summary>
        /// Loaded only by PostProcess_REX; its XmltvFile is the output path of that job.
        /// </summary>
        public static RexConfig rexconfig;

        public static Scrub scrub;

        // MDB variables

        private string mdbtitle = "";
        private string mdbstarrating = "";

        private string mdbcommentsummary = "";
        private string mdbreview = "";
        private string mdbplot = "";

        private string mdbdescription = "";

        // EPG & MDB beide

        private string epgtitle = "";
        private string epgsubtitle = "";
        private string epgdescription = "";
        private string epgcredits = "";
        private string epgdirector = "";
        private string epgactor = "";
        private string epgpresenter = "";
        private string epgwriter = "";
        private string epgcomposer = "";
        private string epgcommentator = "";
        private string epgproducer = "";
        private string epgcategory = "";
        private string epgrating = "";
        private string epgproductiondate = "";
        private string epgstarrating = "";
        private string epgreview = "";

        /// <summary>
        /// Each Write call below treats a true result as a failed write and logs 'Unable to write'
        /// in that branch.
        /// </summary>
        public XmlTarget xt = new XmlTarget();

        /// <summary>
        /// Local MDB document. It stays an empty document unless LdbFile is configured, and is then
        /// replaced by whatever LMdb returns, which can be null.
        /// </summary>
        public XmlDocument xlmdb = new XmlDocument();

        // ********************************************************************************************************
        // Constructor Main PostProcess
        // ********************************************************************************************************

        public PostProcess(string[] processes)
        {
            // Each entry describes one job. Only entries containing '|run=true' are run, in array
            // order, and each one is timed separately.
            foreach (string process in processes)
            {
                if (process.Contains("|run=true"))
                {
                    // The job name is the text before the first ',' or '|', trimmed, so
                    // 'mdb|run=true' gives 'mdb'. The switch is case-sensitive: 'MDB' is logged as
                    // a job but runs nothing.
                    processname = process.Split(new char[] { ',', '|' })[0].Trim();
                    DateTime StartTime = DateTime.Now;
                    Log.LogLine(Log.Lvl.Info, String.Format("Job ({1}) started at {0}", StartTime.ToString(), processname.ToUpper()), true, Log.OutputType.All);
                    switch (processname)
                    {
                        case "mdb":
                            this.PostProcess_MDB();
                            break;
                        case "rex":
                            this.PostProcess_REX();
                            break;
                    }
                    DateTime EndTime = DateTime.Now;
                    TimeSpan tsRunTime = EndTime.Subtract(StartTime);

                    // The duration format grows with the run time. A 42 s run prints '42s'. A 75 s
                    // run has TotalMinutes 1.25 and TotalHours below 1, so it prints '1m 15s'.
                    if (tsRunTime.TotalMinutes < 1)
                    {
                        Log.LogLine(Log.Lvl.Info, String.Format("Job ({2}) finished at {0} done in {1:%s}s", EndTime.ToString(), tsRunTime, processname), true, Log.OutputType.All);
                    }
                    else if (tsRunTime.TotalHours < 1)
                    {
                        Log.LogLine(Log.Lvl.Info, String.Format("Job ({2}) finished at {0} done in {1:%m}m {1:%s}s", EndTime.ToString(), tsRunTime, processname), true, Log.OutputType.All);
                    }
                    else
                    {
                        // Hours come from Math.Floor(TotalHours) rather than from the TimeSpan's
                        // hour component. A run of 25 h 3 m 9 s therefore prints '25h 3m 9s'
                        // instead of losing the whole day.
                        Log.LogLine(Log.Lvl.Info, String.Format("Job ({3}) finished at {0} done in {2}h {1:%m}m {1:%s}s", EndTime.ToString(), tsRunTime, Math.Floor(tsRunTime.TotalHours), processname), true, Log.OutputType.All);
                    }
                }
            }
        }

        /// <summary>
        /// For each selected programme, the local MDB is checked first. Otherwise each suitable
        /// site ini is searched in turn, and every show id found is scored against matchminimum.
        /// The guide node is then updated, and the hit or miss is recorded in the local MDB.
        /// </summary>
        private void PostProcess_MDB()
        {


            // CHECK AND LOAD MDB CONFIGURAION FILE

            MdbConfigIniLogPath = Path.Combine(Program.config.ConfigFolder, "mdb");
            // A missing folder or config file ends the whole process with exit code 1 after a 5
            // second pause. No later job in the constructor's list runs either.
            if (Directory.Exists(MdbConfigIniLogPath))
            {
                MdbConfigFile = Path.Combine(MdbConfigIniLogPath, "mdb.config.xml");
                if (File.Exists(MdbConfigFile))
                {
                    mdbconfig = new MdbConfig(MdbConfigFile);
                }
                else
                {
                    Log.LogLine(Log.Lvl.Error, "", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Error, MdbConfigFile + " doesn't exist!", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Error, "", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Error, "Cannot run MDB postprocess", true, Log.OutputType.All);
                    Utils.Wait(5);
                    Environment.Exit(1);
                }
            }
            else
            {
                Log.LogLine(Log.Lvl.Error, "", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Error, "Folder " + MdbConfigIniLogPath + " doesn't exist!", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Error, "", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Error, "Cannot run MDB postprocess", true, Log.OutputType.All);
                Utils.Wait(5);
                Environment.Exit(1);
            }

            // End Loading configuration

            siteini = new SiteIni();
            mdbini = new MdbIni();
            // scrub is built around the default mdbini, before any site ini has been chosen.
            scrub = new Scrub(new ChannelToUpdate(mdbini), mdbini.Encoder[0], mdbini.CultureInfo);


            Log.LogLine(Log.Lvl.Info, "", true, Log.OutputType.All);
            Log.LogLine(Log.Lvl.Info, "Starting MDB Postprocess .. Version: " + version, true, Log.OutputType.All);
            // Copies the mdb ini's first encoder into siteini's second slot; siteini goes to every
            // FetchHtmlPage call below, and the copy is repeated whenever mdbini changes.
            siteini.Encoder[1] = mdbini.Encoder[0];

            MdbSummary mdbsummary = new MdbSummary();
            LocalMdb locmdb = new LocalMdb();

            // An empty LdbFile turns the local MDB off. xlmdb then stays an empty document and
            // every local lookup below is skipped.
            if (mdbconfig.LdbFile != "")
            {
                xlmdb = locmdb.LMdb(mdbconfig.LdbFile, mdbconfig.LdbUpdate);
                // LMdb can return null, so RefreshNoMatch runs only on a document that actually
                // loaded.
                if (xlmdb != null) locmdb.RefreshNoMatch(xlmdb);
            }

            // When XSource returns null, nothing is matched or written, but the summary is still
            // reported at the end.
            Xmltv = this.XSource(Program.config.XmltvFile);
            // check for  empty xmltv file
            if (Xmltv != null)
            {
                // Selections maps each type to numbered programme nodes. NotSelected collects the
                // nodes that are written back unmatched after the loop.
                Select select = new Select(Xmltv);

                mdbsummary.SelectedMovies = select.SelectedMovies.Count;
                mdbsummary.SelectedSeries = select.SelectedSeries.Count;

                // Starts the per-programme timer from zero before the first programme.
                Program.monitoring.recordTimePerUpdate("Reset");

                foreach (string type in select.Selections.Keys) //only movie & serie-types are possible
                {
                    if (type == "movies")
                    {
                        // The continue skips only this type. Any type listed after this one is
                        // still processed.
                        if (mdbconfig.Movies2Select == false) continue;
                        if (mdbconfig.Movies2Match == false) continue;
                    }
                    if (type == "series")
                    {
                        if (mdbconfig.Series2Select == false) continue;
                        if (mdbconfig.Series2Match == false) continue;
                    }

                    // These four are reset for each type. The list of suitable inis is built at
                    // the first programme of a type and reused for the rest of that type.
                    bool allreadyselected = false;
                    bool foundsuitablemdbini = false;
                    List<MdbIni> suitablemdbini_arr = new List<MdbIni>();
                    bool selectionlistisempty = false;
                    // Keys start at 0, which is why the progress line prints number + 1, for
                    // example 'Movie: 1/12'.
                    foreach (int number in select.Selections[type].Keys)
                    {
                        if (selectionlistisempty) break;
                        Program.monitoring.recordTimePerUpdate("Start");
                        string idsonly = "";
                        int matchminimum = 0;

                        switch (type)
                        {
                            case "movies":
                                allreadyselected = false;
                                idsonly = "Movie";
                                matchminimum = mdbconfig.MovieMatchMinimum;


                                // Once a movie ini has been accepted, later movies skip the
                                // rebuild and reuse suitablemdbini_arr.
                                if (foundsuitablemdbini) break;
                                // Only inis whose MdbIniType is 'movie' or empty are kept, in
                                // MdbSiteMovies order. The first one kept is the first one
                                // searched.
                                for (int j = 0; j < mdbconfig.MdbSiteMovies.Length; j++)
                                {
                                    MdbIni movietest = new MdbIni(mdbconfig.MdbSiteMovies[j]);
                                    switch (movietest.MdbIniType)
                                    {
                                        case "serie":
                                            Log.LogLine(Log.Lvl.Warning, mdbconfig.MdbSiteMovies[j] + ".ini, not suitable for movie matching!!", true, Log.OutputType.All);
                                            Log.LogLine(Log.Lvl.Warning, mdbconfig.MdbSiteMovies[j] + ".ini will not be used, select another!!\n", true, Log.OutputType.All);
                                            break;
                                        case "movie":
                                            suitablemdbini_arr.Add(movietest);
                                            foundsuitablemdbini = true;
                                            break;
                                        case "":
                                            Log.LogLine(Log.Lvl.Warning, mdbconfig.MdbSiteMovies[j] + ".ini, doesn't contain a mdbini type value,", true, Log.OutputType.All);
                                            Log.LogLine(Log.Lvl.Warning, "results may contain errors, upgrade to one of the latest mdbini's!!\n", true, Log.OutputType.All);
                                            suitablemdbini_arr.Add(movietest);
                                            foundsuitablemdbini = true;
                                            break;
                                        default:
                                            Log.LogLine(Log.Lvl.Warning, mdbconfig.MdbSiteMovies[j] + ".ini, not suitable for movie matching!!", true, Log.OutputType.All);
                                            Log.LogLine(Log.Lvl.Warning, mdbconfig.MdbSiteMovies[j] + ".ini will not be used, select another!!\n", true, Log.OutputType.All);
                                            break;
                                    }
                                }
                                break; // end movie

                            case "series":
                                // foundsuitablemdbini plays no part for series; allreadyselected
                                // guards the list instead.
                                foundsuitablemdbini = false;

                                idsonly = "Serie";
                                matchminimum = mdbconfig.SerieMatchMinimum;

                                bool episodenumber = false;

                                // The episode-number pattern is needed only when 'episode-num' is
                                // one of the must-have match fields.
                                foreach (string st in mdbconfig.SerieMatchMust)
                                {
                                    if (st == "episode-num")
                                    {
                                        episodenumber = true;
                                        break;
                                    }
                                }

                                // This runs for every series programme, before the
                                // allreadyselected guard, because the pattern depends on the
                                // programme's channel.
                                if (episodenumber)
                                {
                                    string phone = select.SelectedSeries[number].Attributes["channel"].Value;
                                    foreach (XmlNode x in Xmltv.SelectNodes("/tv/channel"))
                                    {
                                        // Finds the <channel> whose id equals the programme's
                                        // channel attribute and reads that channel's <url> text.
                                        if (x.Attributes["id"].Value == phone)
                                        {
                                            string url = x.SelectSingleNode("url").InnerText;
                                            // There is no break, so when several keys occur in the
                                            // url, the last matching entry wins. With no match,
                                            // episodenum_pattern keeps its previous value.
                                            foreach (KeyValuePair<string, string[]> entry in mdbconfig.Episodenum_Pattern)
                                            {
                                                if (url.Contains(entry.Key))
                                                {
                                                    episodenum_pattern = entry.Value;

                                                }
                                            }

                                        }

                                    }

                                }

                                // Like the movie branch, the series ini list is built only at the
                                // first series programme.
                                if (allreadyselected == true) break;
                                for (int j = 0; j < mdbconfig.MdbSiteSeries.Length; j++)
                                {
                                    MdbIni seriestest = new MdbIni(mdbconfig.MdbSiteSeries[j]);
                                    switch (seriestest.MdbIniType)
                                    {
                                        case "movie":
                                            Log.LogLine(Log.Lvl.Warning, mdbconfig.MdbSiteSeries[j] + ".ini, not suitable for serie matching!!", true, Log.OutputType.All);
                                            Log.LogLine(Log.Lvl.Warning, mdbconfig.MdbSiteSeries[j] + ".ini will not be used, select another!!\n", true, Log.OutputType.All);
                                            break;
                                        case "serie":
                                            suitablemdbini_arr.Add(seriestest);
                                            allreadyselected = true;
                                            break;
                                        case "":
                                            Log.LogLine(Log.Lvl.Warning, mdbconfig.MdbSiteSeries[j] + ".ini, doesn't contain a mdbini type value,", true, Log.OutputType.All);
                                            Log.LogLine(Log.Lvl.Warning, "results may contain errors, upgrade to one of the latest mdbini's!!\n", true, Log.OutputType.All);
                                            suitablemdbini_arr.Add(seriestest);
                                            allreadyselected = true;
                                            break;
                                        default:
                                            Log.LogLine(Log.Lvl.Warning, mdbconfig.MdbSiteSeries[j] + ".ini, not suitable for series matching!!", true, Log.OutputType.All);
                                            Log.LogLine(Log.Lvl.Warning, mdbconfig.MdbSiteSeries[j] + ".ini will not be used, select another!!\n", true, Log.OutputType.All);
                                            break;
                                    }
                                }
                                break; // end serie
                        } // end switch

                        // With no suitable ini, every remaining programme of this type is skipped.
                        // Those programmes are neither matched nor added to NotSelected.
                        if (suitablemdbini_arr.Count == 0)
                        {
                            Log.LogLine(Log.Lvl.Warning, "no suitable mdbini for " + type + ", matching skipped!!\n", true, Log.OutputType.All);
                            selectionlistisempty = true;
                            break;
                        }


                        // mdbini goes back to the first suitable ini, because the retry loop below
                        // may have switched it to another one for the previous programme.
                        mdbscrub = new MdbScrub();
                        mdbini = suitablemdbini_arr[0];
                        bool ismatched = false;
                        int amountoflmdbmatches = 0;
                        int retries = 0;
                        bool skipsecondmdbini = false;
                        bool inlmdb = false;

                        string[] idarray = null;
                        PrimarySearch primarysearch = new PrimarySearch();

                        XmlNode node = select.Selections[type][number];
                        // GetSearchStrings must run first, because it fills the Title, Subtitle
                        // and EpisodeNum read next. Diacritics are stripped only for the log
                        // lines.
                        string SearchString = primarysearch.GetSearchStrings(node, mdbini, type);
                        string title = Utils.RemoveDiacritics(primarysearch.Title);
                        string subtitle = Utils.RemoveDiacritics(primarysearch.Subtitle);
                        string epnumber = Utils.RemoveDiacritics(primarysearch.EpisodeNum);

                        Log.LogLine(Log.Lvl.Info, idsonly + ": " + (number + 1) + "/" + select.Selections[type].Count + " ..  " + title, true, Log.OutputType.All);

                        if (type == "series" && subtitle != "") Log.LogLine(Log.Lvl.Info, "          Episode Name  : " + subtitle, true, Log.OutputType.All);
                        if (type == "series" && epnumber != "") Log.LogLine(Log.Lvl.Info, "          Episode Number: " + epnumber, true, Log.OutputType.All);
                        if (mdbconfig.LdbFile != "")
                        {
                            // This first local lookup passes no show id. Reaching matchminimum
                            // here means no site is searched at all.
                            amountoflmdbmatches = primarysearch.InLocalMdb(xlmdb, node, null, type);
                            if (amountoflmdbmatches >= matchminimum) inlmdb = true;
                            // retries is NoMatch's figure for this search string in the local MDB.
                            // A value of 2 or more skips all searching, so the programme counts as
                            // unmatched; any value above 0 removes the no-match entry if the
                            // programme matches now.
                            retries = primarysearch.NoMatch(xlmdb, SearchString);
                        }

                        if (retries < 2)
                        {
                            if (inlmdb)
                            {
                                Log.LogLine(Log.Lvl.Debug, SearchString + " .. found Show_id " + primarysearch.ShowId + "?", true, Log.OutputType.All);
                                Log.LogLine(Log.Lvl.Info, "Match in local MDB, show_id = " + primarysearch.ShowId, true, Log.OutputType.All);
                                mdbscrub.AddLmdbData(primarysearch.XnLmdb);
                                ismatched = true;
                            }
                            else
                            {
                                // Tries each suitable ini in order. Setting i to 1 inside the loop
                                // makes the next pass i = 2, so the second ini runs only when the
                                // first found no show id or none of its ids reached matchminimum.
                                for (int i = 0; i < suitablemdbini_arr.Count; i++)
                                {
                                    if (i > 0) mdbini = suitablemdbini_arr[i];
                                    // Refresh clears the scrub once, before the second ini reuses
                                    // it.
                                    if (i == 1) mdbscrub.Refresh();
                                    skipsecondmdbini = false;

                                    siteini.Encoder[1] = mdbini.Encoder[0];
                                    mdbscrub.UrlPrimary = primarysearch.GetPrimaryUrl(mdbini.UrlPrimarySearch);
                                    mdbscrub.PrimaryPage = grab.FetchHtmlPage(new string[] { mdbscrub.UrlPrimary }, "mdb", siteini, mdbini.Dict_UrlPrimarySearchHeaders, ".", true);
                                    // Keeps literal pipes out of the page text; ShowId is handled
                                    // below as a '|'-separated list.
                                    mdbscrub.PrimaryPage = mdbscrub.PrimaryPage.Replace("|", "!?!?!");
                                    mdbscrub.GetShowID(mdbini);
                                    if (i == 0)
                                    {
                                        // Remembers the first ini's ids, so that the second pass
                                        // can drop them and test only new ones.
                                        idarray = mdbscrub.ShowIds;
                                    }
                                    else if (i == 1)
                                    {
                                        // Removes the ids the first ini already tried. Example:
                                        // idarray ["11","22"] and ShowId "22|33|11". Removing "11"
                                        // gives "22|33|", removing "22" gives "|33|", and trimming
                                        // the outer pipes gives "33". ShowIds is then ["33"].
                                        foreach (string id in idarray)
                                        {
                                            if (id != "")
                                            {
                                                mdbscrub.ShowId = mdbscrub.ShowId.Replace(id, "").Replace("||", "|");
                                            }
                                        }
                                        if (mdbscrub.ShowId.StartsWith("|")) mdbscrub.ShowId = mdbscrub.ShowId.Substring(1);
                                        if (mdbscrub.ShowId.EndsWith("|")) mdbscrub.ShowId = mdbscrub.ShowId.Substring(0, mdbscrub.ShowId.Length - 1);
                                        mdbscrub.ShowIds = mdbscrub.ShowId.Trim(new Char[] { '|' }).Split(new Char[] { '|' });
                                    }

                                    // At this point ismatched only means that some show id was
                                    // found. The comparisons below decide whether the programme
                                    // really matches.
                                    if (mdbscrub.ShowId != "") ismatched = true;

                                    // Logs the retry only for the first ini and only when MdbSite
                                    // lists exactly two sites.
                                    if (ismatched == false && i == 0 && mdbconfig.MdbSite.Length == 2)
                                    {
                                        Log.LogLine(Log.Lvl.Debug, SearchString, true, Log.OutputType.All);

                                        Log.LogLine(Log.Lvl.Info, "No showid found with " + mdbconfig.MdbSite[0], true, Log.OutputType.All);
                                        Log.LogLine(Log.Lvl.Debug, "retry started with " + mdbconfig.MdbSite[1], true, Log.OutputType.All);
                                    }

                                    if (ismatched == true)
                                    {
                                        string allShowIds = "";
                                        foreach (var ShowId in mdbscrub.ShowIds)
                                        {
                                            allShowIds = allShowIds + ", " + ShowId;
                                        }
                                        Log.LogLine(Log.Lvl.Info, SearchString + " .. found Show_id " + allShowIds + "?", true, Log.OutputType.All);
                                        int x = 0;
                                        if (mdbconfig.LdbFile != "")
                                        {
                                            // Tests each show id against the local MDB until one
                                            // reaches matchminimum or the ids run out. x ends one
                                            // past the last id tried, hence ShowIds[x - 1] below.
                                            do
                                            {
                                                amountoflmdbmatches = 0;
                                                amountoflmdbmatches = primarysearch.InLocalMdb(xlmdb, node, mdbscrub.ShowIds[x], type);
                                                x++;
                                            } while (x < mdbscrub.ShowIds.Length && amountoflmdbmatches < matchminimum);
                                            if (amountoflmdbmatches >= matchminimum)
                                            {
                                                inlmdb = true;
                                                // A local hit found with the first ini skips the
                                                // second ini.
                                                if (i == 0) i = 1;
                                            }
                                        }
                                        if (inlmdb)
                                        {
                                            Log.LogLine(Log.Lvl.Info, "Matching entry found in local MDB, showid = " + mdbscrub.ShowIds[x - 1], true, Log.OutputType.All);
                                            mdbscrub.AddLmdbData(primarysearch.XnLmdb);
                                            ismatched = true;
                                        }
                                        else
                                        {
                                            x = 0;

                                            // Scores each show id in turn until one reaches
                                            // matchminimum. Example: three ids and a minimum of 5,
                                            // where id 0 scores 3 and id 1 scores 6. The loop
                                            // stops with x = 2, and ShowIds[1] is taken.
                                            do
                                            {
                                                amountoflmdbmatches = 0;

                                                // Refresh clears what was scraped for the previous
                                                // id, and MdbRun is set to the index of the id under
                                                // test.
                                                if (x > 0) mdbscrub.Refresh();
                                                mdbscrub.MdbRun = x;
                                                mdbscrub.GetMdbUrls(mdbini);


                                                amountoflmdbmatches += mdbscrub.GetMusthaveCompare(mdbini, node, type);


                                                // Optional fields add points only when at least one
                                                // must-have comparison has scored.
                                                if (amountoflmdbmatches != 0)
                                                    amountoflmdbmatches += mdbscrub.GetOptionalCompare(mdbini, node, type);

                                                x++;
                                                // skipsecondmdbini only records here that the last
                                                // show id has been tried, and that ends the loop.
                                                if (x == mdbscrub.ShowIds.Length) skipsecondmdbini = true;

                                            } while (amountoflmdbmatches < matchminimum && skipsecondmdbini == false);

                                            // A hit on the last id also sets skipsecondmdbini, so
                                            // both conditions are needed to call it a miss.
                                            if (skipsecondmdbini == true && amountoflmdbmatches < matchminimum)
                                            {
                                                Log.LogLine(Log.Lvl.Info, "No match in " + mdbini.SiteUrl + " !!", true, Log.OutputType.All);
                                                if (i == 0 && mdbconfig.MdbSite.Length == 2)
                                                    Log.LogLine(Log.Lvl.Debug, "Retry started with " + mdbconfig.MdbSite[1], true, Log.OutputType.All);
                                                ismatched = false;
                                            }
                                            else
                                            {
                                                Log.LogLine(Log.Lvl.Info, "Matching in " + mdbini.SiteUrl + ", showid = " + mdbscrub.ShowIds[x - 1], true, Log.OutputType.All);
                                                i = 1; // skip another run (2nd site when retrying) if match is found, to avoid scrub.Refresh
                                                // A series with no episode id yet gets one looked
                                                // up, and its urls are rebuilt before the elements
                                                // are scraped.
                                                if (type == "series" & mdbscrub.mdb.episode_id == "")
                                                {
                                                    mdbscrub.GetEpisodeID(mdbini);
                                                    mdbscrub.GetMdbUrls(mdbini);
                                                }

                                                // A show id that passed the scoring still counts as
                                                // unmatched if GetElements fails.
                                                if (mdbscrub.GetElements(mdbini, type))
                                                    ismatched = true;
                                                else
                                                    ismatched = false;
                                            }

                                        } // end lmdb
                                    } // end ismatched
                                }
                            } //end duplicate or unique match
                        }

                        if (ismatched == true)
                        {
                            switch (type)
                            {
                                case "movies":
                                    mdbsummary.MatchedMovies++;
                                    break;
                                case "series":
                                    mdbsummary.MatchedSeries++;
                                    break;
                            }

                            UpdateXmltv updatexmltv = new UpdateXmltv(mdbini);

                            bool writemdbdatatoxml = true;
                            // A movie whose local MDB record marks it as a series is counted as
                            // matched, but its node gets no scraped data.
                            if (type == "movies" && mdbscrub.MovieIsInLdbAsSerie == true) writemdbdatatoxml = false;
                            if (writemdbdatatoxml) updatexmltv.Update(node, mdbscrub, mdbrex);

                            // A match already taken from the local MDB is not added again. The
                            // file is rewritten after every programme, so the work done so far
                            // survives an interrupted run.
                            if (mdbconfig.LdbFile != "" && mdbconfig.LdbUpdate != "" && inlmdb == false)
                            {
                                locmdb.Add2LocalMdb(xlmdb, node, mdbscrub, type);
                                if (xt.Write(mdbconfig.LdbFile, xlmdb, false))
                                {
                                    Log.LogLine(Log.Lvl.Debug, "\n     Unable to write to " + mdbconfig.LdbFile, true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Debug, "     File in use by other process? corrupt?", true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Debug, "     channel update not saved", true, Log.OutputType.All);
                                }
                            }

                            // The programme matched now, so any earlier no-match record for the
                            // same search string is removed.
                            if (retries > 0)
                            {
                                locmdb.RemoveNoMatch(xlmdb, SearchString);
                            }
                        }
                        else
                        {
                            // Keys follow the current count (0, 1, 2, ...), so unmatched
                            // programmes join the nodes that Select already left out.
                            select.NotSelected.Add(select.NotSelected.Count, node);
                            mdbsummary.AddNoMatch(type, SearchString);

                            // A miss is stored whenever LdbUpdate is set, so later runs can see it
                            // through NoMatch.
                            if (mdbconfig.LdbUpdate != "")
                            {
                                locmdb.AddNoMatch2LocalMdb(xlmdb, node, SearchString);
                                if (xt.Write(mdbconfig.LdbFile, xlmdb, false))
                                {
                                    Log.LogLine(Log.Lvl.Debug, "\n     Unable to write to " + mdbconfig.LdbFile, true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Debug, "     File in use by other process? corrupt?", true, Log.OutputType.All);
                                    Log.LogLine(Log.Lvl.Debug, "     channel update not saved", true, Log.OutputType.All);
                                }
                            }

                            Log.LogLine(Log.Lvl.Debug, SearchString + " .. no result!", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Info, "no result!", true, Log.OutputType.All);
                        }

                        Program.monitoring.recordTimePerUpdate("Stop");
                        // The duration is logged and the timer reset only when the measured time
                        // is not negative.
                        if (Program.monitoring.tsTimePerUpdate.TotalSeconds >= 0)
                        {
                            Log.LogLine(Log.Lvl.Info, "Done in " + Math.Round(Program.monitoring.tsTimePerUpdate.TotalSeconds, 2).ToString() + " sec\n", true, Log.OutputType.All);
                            Program.monitoring.recordTimePerUpdate("Reset");
                        }
                    }
                }
                // for each not selected program write it to the new document
                foreach (int number in select.NotSelected.Keys)
                {
                    // Every node in NotSelected, whether unmatched or never selected, is updated
                    // with a null scrub. The shared static mdbscrub is still replaced with a fresh
                    // instance before each node.
                    mdbscrub = new MdbScrub();
                    UpdateXmltv updatexmltv = new UpdateXmltv();
                    XmlNode node = select.NotSelected[number];
                    updatexmltv.Update(node, null, mdbrex);
                }

                // Xmltv is the document whose nodes were handed to Update, and it is what gets
                // saved to mdbrex.XmltvFile.
                if (xt.Write(mdbrex.XmltvFile, Xmltv, false))
                {
                    Log.LogLine(Log.Lvl.Debug, "\n     Unable to write to " + mdbrex.XmltvFile, true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Debug, "     File in use by other process? corrupt?", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Debug, "     channel update not saved", true, Log.OutputType.All);
                }
                else
                {
                    Log.LogLine(Log.Lvl.Info, "     .. done", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Info, "     File written to : ", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Info, mdbrex.XmltvFile, true, Log.OutputType.All);
                }
            }

            // The summary is reported even when the guide could not be loaded and nothing was
            // matched.
            mdbsummary.Report();
            Log.LogLine(Log.Lvl.Always, "", true, Log.OutputType.All);

            Log.LogLine(Log.Lvl.Always, "", true, Log.OutputType.All);
            Log.LogLine(Log.Lvl.Info, "Finished Postprocess MDB", true, Log.OutputType.All);

            Utils.Wait(3);

        }

        /// <summary>
        /// Passes every &lt;programme&gt; of the guide through UpdateXmltv with rexconfig, then
        /// writes the guide to rexconfig.XmltvFile. No site is searched and no local MDB is used.
        /// </summary>
        private void PostProcess_REX()
        {
            // CHECK AND LOAD REX CONFIGURAION FILE

            RexConfigIniLogPath = Path.Combine(Program.config.ConfigFolder, "rex");
            // As with MDB, a missing folder or config file ends the whole process with exit code 1
            // after a 5 second pause.
            if (Directory.Exists(RexConfigIniLogPath))
            {
                RexConfigFile = Path.Combine(RexConfigIniLogPath, "rex.config.xml");
                if (File.Exists(RexConfigFile))
                {
                    rexconfig = new RexConfig(RexConfigFile);
                }
                else
                {
                    Log.LogLine(Log.Lvl.Error, "", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Error, RexConfigFile + " doesn't exist!", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Error, "", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Error, "Cannot run REX postprocess", true, Log.OutputType.All);
                    Utils.Wait(5);
                    Environment.Exit(1);
                }
            }
            else
            {
                Log.LogLine(Log.Lvl.Error, "", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Error, "Folder " + RexConfigIniLogPath + " doesn't exist!", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Error, "", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Error, "Cannot run REX postprocess", true, Log.OutputType.All);
                Utils.Wait(5);
                Environment.Exit(1);
            }

            // End Loading configuration
            // REX has no mdb ini: names in the credits are matched as a siteini matches them by default
            mdbini = new MdbIni();
            // Only StringMatch is overwritten; the rest of mdbini keeps the values of a new
            // MdbIni.
            mdbini.StringMatch = new SiteIni().TitleMatch;
            Log.LogLine(Log.Lvl.Info, "Starting REX Postprocess", true, Log.OutputType.All);

            Xmltv = this.XSource(Program.config.XmltvFile);
            // check for  empty xmltv file
            if (Xmltv != null)
            {
                // Each programme gets a fresh UpdateXmltv, and the shared static mdbscrub is
                // replaced, so nothing carries over from the previous node.
                foreach (XmlNode node in Xmltv.SelectNodes("/tv/programme"))
                {
                    UpdateXmltv updatexmltv = new UpdateXmltv();
                    mdbscrub = new MdbScrub();
                    updatexmltv.Update(node, mdbscrub, rexconfig);
                }

                // A true result from Write is the failure case, as in the MDB job.
                if (xt.Write(rexconfig.XmltvFile, Xmltv, false))
                {
                    Log.LogLine(Log.Lvl.Debug, "     Unable to write to " + rexconfig.XmltvFile, true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Debug, "     File in use by other process? corrupt?", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Debug, "     channel update not saved", true, Log.OutputType.All);
                }
                else
                {
                    Log.LogLine(Log.Lvl.Info, "     .. done", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Info, "     File written to : ", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Info, rexconfig.XmltvFile, true, Log.OutputType.All);
                }
            }
            Log.LogLine(Log.Lvl.Info, "", true, Log.OutputType.All);
            Log.LogLine(Log.Lvl.Info, "", true, Log.OutputType.All);

            Log.LogLine(Log.Lvl.Always, "Finished Postprocess REX", true, Log.OutputType.All);

            Utils.Wait(3);
        }


        /// <summary>
        /// Returns the given name unchanged; no lookup or path resolution is made.
        /// </summary>
        public string LocateMdbIni(string mdbininame)
        {
            return mdbininame;
        }

        // Source Xml validating

        public XmlDocument XSource(String Path)
        {
            // Returns the parsed guide, or null when the file is missing, cannot be parsed, or has
            // no root <tv> element. The reason is logged in each case.
            XmlDocument doc = new XmlDocument();
            Boolean valid = true;

            if (File.Exists(Path))
            {
                try
                {
                    // A parse failure is caught and only logged, so a corrupt file does not stop
                    // the process here.
                    doc.Load(Path);
                }
                catch (Exception ex)
                {
                    valid = false;
                    Log.LogLine(Log.Lvl.Error, "Corrupt XMLTV file - " + Path, true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Error, ex.Message, true, Log.OutputType.All);
                }
                // This check runs even after a failed Load, so a corrupt file can log both the
                // parse error and the missing-EPG message.
                if (doc.SelectSingleNode("/tv") == null)
                {
                    valid = false;
                    Log.LogLine(Log.Lvl.Error, "XMLTV file - " + Path + " - doesn't contain EPG data", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Error, "Check file content!", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Error, "Cannot run MDB postprocessor", true, Log.OutputType.All);
                }
            }
            else
            {
                valid = false;
                Log.LogLine(Log.Lvl.Error, "XMLTV file - " + Path + " - doesn't exist", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Error, "Check filename and location!", true, Log.OutputType.All);
                Log.LogLine(Log.Lvl.Error, "Cannot run MDB postprocessor", true, Log.OutputType.All);
            }

            // Any one failure clears valid, and the callers then skip all processing.
            if (valid) return doc;

            return null;
        }

    }
}
