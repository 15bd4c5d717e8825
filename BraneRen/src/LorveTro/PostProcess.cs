/*
 * Runs the post-processing steps named in the process list over an XMLTV guide file and writes the
 * changed guide back out. For each "mdb" entry it loads its config and an optional local database,
 * picks movie and series programmes, and looks each one up first in the local database and then on
 * one or two site definitions, scoring candidate show ids until one reaches the configured
 * minimum. Matched programmes are updated from the scraped data; unmatched ones are queued and
 * later updated without that data. Each "rex" entry updates every programme. The static fields are
 * shared by the nested classes across the whole run.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Web;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Collections.Generic;

namespace LorveTro
{
    internal partial class PostProcess
    {
        /// <summary>
        /// Shared fetcher used for every primary search page in the MDB loop.
        /// </summary>
        public static Grab grab = new Grab();
        /// <summary>
        /// The guide document being processed; replaced by each step through XSource and written
        /// back at the end of that step.
        /// </summary>
        public static XmlDocument Xmltv = new XmlDocument();
        public static string MdbConfigIniLogPath;
        public static string MdbConfigFile;
        /// <summary>
        /// Passed as the config to UpdateXmltv.Update in the MDB step, both for matched programmes
        /// and for those left over.
        /// </summary>
        public static PostProcess.RexConfig mdbrex;
        public static PostProcess.MdbConfig mdbconfig;
        public static SiteIni siteini;
        /// <summary>
        /// Reassigned several times: first a default instance used to build the scrubber, then the
        /// first site ini of each programme, then the next site ini on a retry cycle.
        /// </summary>
        public static PostProcess.MdbIni mdbini;
        /// <summary>
        /// Holds the data scraped for the current programme; a fresh instance is made for each
        /// programme so no values carry over.
        /// </summary>
        public static PostProcess.MdbScrub mdbscrub;
        public static string RexConfigIniLogPath;
        public static string RexConfigFile;
        public static PostProcess.RexConfig rexconfig;
        public static Scrub scrub;
        /// <summary>
        /// Printed in the start banner of the MDB step.
        /// </summary>
        private string version = "1.4";
        /// <summary>
        /// Lookup values read by Expand when a placeholder starts with "mdb-".
        /// </summary>
        private string mdbtitle = "";
        private string mdbstarrating = "";
        private string mdbcommentsummary = "";
        private string mdbreview = "";
        private string mdbplot = "";
        private string mdbdescription = "";
        /// <summary>
        /// Guide values filled by EpgElements and read by Expand; EpgElements leaves any of them
        /// unchanged when the matching element is missing.
        /// </summary>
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
        /// Writer for both the guide and the local database; a true result from its Write is
        /// handled as a failed save.
        /// </summary>
        public XmlTarget xt = new XmlTarget();
        /// <summary>
        /// The local database kept in memory for the whole MDB step; every added match or no-match
        /// record is written back to disk straight away.
        /// </summary>
        public XmlDocument xlmdb = new XmlDocument();

        /// <summary>
        /// Runs each entry of the process list in order; an entry that fails its folder or config
        /// check ends the whole program with exit code 1.
        /// </summary>
        public PostProcess(string[] processes)
        {
            foreach (string postprocess in processes)
            {
                // An entry is split on commas and pipes so the first token is the step type, e.g.
                // "mdb|run=true" gives "mdb".
                string[] pp = postprocess.Split(',', '|');
                string type = pp[0].Trim();
                switch (type)
                {
                    case "mdb":
                        // The step runs only when the entry's text contains "|run=true"; otherwise
                        // the outer loop moves on to the next entry.
                        if (!(type == "mdb" && postprocess.Contains("|run=true"))) continue;
                        // The MDB step keeps its config, site ini files and logs in an "mdb"
                        // subfolder of the main config folder.
                        MdbConfigIniLogPath = Program.config.ConfigIniLogPath + "mdb" + Path.DirectorySeparatorChar;
                        if (!Directory.Exists(MdbConfigIniLogPath))
                        {
                            Console.WriteLine();
                            Console.WriteLine("Folder " + MdbConfigIniLogPath + " doesn't exist!");
                            Console.WriteLine();
                            Console.WriteLine("Cannot run MDB postprocess");
                            Program.utils.Log("Folder " + MdbConfigIniLogPath + " doesn't exist!");
                            Program.utils.Log("Cannot run MDB postprocess");
                            Program.utils.Wait(5);
                            Environment.Exit(1);
                        }
                        MdbConfigFile = MdbConfigIniLogPath + "mdb.config.xml";
                        if (!File.Exists(MdbConfigFile))
                        {
                            Console.WriteLine();
                            Console.WriteLine(MdbConfigFile + " doesn't exist!");
                            Console.WriteLine();
                            Console.WriteLine("Cannot run MDB postprocess");
                            Program.utils.Log(MdbConfigFile + " doesn't exist!");
                            Program.utils.Log("Cannot run MDB postprocess");
                            Program.utils.Wait(5);
                            Environment.Exit(1);
                        }
                        // The config must be read before the ini objects and the scrubber, which
                        // are built from the default ini's encoder and culture.
                        mdbconfig = new MdbConfig(MdbConfigFile);
                        siteini = new SiteIni();
                        mdbini = new MdbIni();
                        ChannelToUpdate chiniup = new ChannelToUpdate(mdbini);
                        scrub = new Scrub(Program.config, chiniup, mdbini.Encoder, mdbini.CultureInfo);
                        //************************
                        //** LOGGING START
                        //************************
                        Console.WriteLine("\nStarting MDB Postprocess .. Version: " + version + "\n");
                        Program.utils.Log("\nStarting MDB Postprocess .. Version: " + version + "\n");
                        // Slot 1 of the site encoder array is set from the ini before any page is
                        // fetched with siteini.
                        siteini.Encoder[1] = mdbini.Encoder;
                        MdbSummary sum = new MdbSummary();
                        LocalMdb lmdb = new LocalMdb();
                        //************************
                        //** KEEP IN MEMORY local MDB **
                        //************************
                        if (mdbconfig.LdbFile != "")
                        {
                            // The local database is loaded only when a file name is configured;
                            // RefreshNoMatch runs only if loading returned a document.
                            xlmdb = lmdb.LMdb(mdbconfig.LdbFile, mdbconfig.LdbUpdate);
                            if (xlmdb != null)
                            {
                                lmdb.RefreshNoMatch(xlmdb);
                            }
                        }
                        //************************
                        //** GET MOVIES & SERIES BY CRITERIA FROM XMLTV EPG **
                        //************************
                        Xmltv = XSource(Program.config.XmltvFile);
                        if (Xmltv != null)
                        {
                            // Select splits the guide into selection groups keyed "movies" and
                            // "series", each keyed by a running index; it also keeps a NotSelected
                            // map that the loop adds unmatched programmes to.
                            PostProcess.Select sel = new PostProcess.Select(Xmltv);
                            sum.SelectedMovies = sel.SelectedMovies.Count;
                            sum.SelectedSeries = sel.SelectedSeries.Count;
                            //*****************************
                            //***** MAIN ITERATION LOOP ***
                            //*****************************
                            Program.utils.recordTimePerUpdate("Reset");
                            foreach (string key1 in sel.Selections.Keys)
                            {
                                // A disabled group is skipped, and the loop moves on to the
                                // next selection group.
                                if ((key1 == "movies" && (mdbconfig.Movies2Select == false || mdbconfig.Movies2Match == false))
                                  ||
                                   (key1 == "series" && (mdbconfig.Series2Select == false || mdbconfig.Series2Match == false))) continue;
                                // These flags are reset for each group, so the array of site ini
                                // files is built once, on the group's first programme, and reused
                                // for the rest.
                                bool series = false;
                                bool movies = false;
                                MdbIni[] mdbinis = null;
                                foreach (int key2 in sel.Selections[key1].Keys)
                                {
                                    Program.utils.recordTimePerUpdate("Start");
                                    string mvs_srs = "";
                                    int matchminimum = 0;
                                    switch (key1)
                                    {
                                        case "movies":
                                            series = false;
                                            mvs_srs = "Movie";
                                            // The minimum score a candidate needs before it counts
                                            // as a match; movies and series have separate
                                            // minimums.
                                            matchminimum = mdbconfig.MovieMatchMinimum;
                                            if (!movies)
                                            {
                                                movies = true;
                                                // One ini per configured movie site; their order
                                                // sets the order in which sites are tried.
                                                mdbinis = new PostProcess.MdbIni[mdbconfig.MdbSiteMovies.Length];
                                                for (int i = 0; i < mdbinis.Length; i++)
                                                {
                                                    mdbinis[i] = new PostProcess.MdbIni(MdbConfigIniLogPath + mdbconfig.MdbSiteMovies[i] + ".ini", Program.utils);
                                                }
                                            } break;
                                        case "series":
                                            movies = false;
                                            mvs_srs = "Serie";
                                            matchminimum = mdbconfig.SerieMatchMinimum;
                                            if (!series)
                                            {
                                                series = true;
                                                mdbinis = new PostProcess.MdbIni[mdbconfig.MdbSiteSeries.Length];
                                                for (int i = 0; i < mdbinis.Length; i++)
                                                {
                                                    mdbinis[i] = new PostProcess.MdbIni(MdbConfigIniLogPath + mdbconfig.MdbSiteSeries[i] + ".ini", Program.utils);
                                                }
                                            } break;
                                    }
                                    mdbscrub = new PostProcess.MdbScrub();
                                    // Every programme starts its search with the first site ini.
                                    mdbini = mdbinis[0];
                                    bool match = false;
                                    int matchnummer = 0;
                                    int attempts = 0;
                                    bool nomatch = false;
                                    // Set when the data comes from the local database; such a
                                    // match is not added to that database again.
                                    bool match_in_lmdb = false;
                                    // Holds the show ids found on the first site so the second
                                    // site's results can exclude them.
                                    string[] previous_shows = null;
                                    PrimarySearch ps = new PrimarySearch();
                                    XmlNode xn = sel.Selections[key1][key2];
                                    // The search string also serves as the key of no-match records
                                    // in the local database; ps.Title and ps.Subtitle are read
                                    // after this call for display.
                                    string searchstring = ps.GetSearchStrings(xn, mdbini, key1);
                                    // Diacritics are removed from the title and subtitle only for
                                    // the console and log lines.
                                    string unititle_utf8_nodia = Program.utils.RemoveDiacritics(ps.Title);
                                    string subtitle_utf8_nodia = Program.utils.RemoveDiacritics(ps.Subtitle);
                                    Program.utils.Log("\n" + mvs_srs + ": " + (key2 + 1) + "/" + sel.Selections[key1].Count);
                                    Console.WriteLine("\n" + mvs_srs + ": " + (key2 + 1) + "/" + sel.Selections[key1].Count + " ..  " + unititle_utf8_nodia);
                                    if (key1 == "series") Console.WriteLine("          Episode Name: " + subtitle_utf8_nodia);

                                    //****************************
                                    //*** LOOK IN LOCAL MDB FIRST*
                                    //****************************
                                    if (mdbconfig.LdbFile != "")
                                    {
                                        // With no show id given, the programme is scored against
                                        // the local database as a whole; reaching the minimum is
                                        // enough to use it without any site lookup.
                                        matchnummer = ps.InLocalMdb(xlmdb, xn, null, key1);
                                        if (matchnummer >= matchminimum) match_in_lmdb = true;
                                        // Counts earlier failed lookups stored for this search
                                        // string.
                                        attempts = ps.NoMatch(xlmdb, searchstring); // Check whether previous attempts in LMDB resulted in "no-matches"
                                    }

                                    // A programme with two or more stored failures is not looked
                                    // up at all, so it falls through as unmatched and its attempt
                                    // count goes up again.
                                    if (attempts < 2) // Don't retry if it resulted in no-match more than once!
                                    {
                                        if (match_in_lmdb)
                                        {
                                            Program.utils.Log(searchstring + " .. found Show_id " + ps.ShowId + "?");
                                            Console.WriteLine("Show_id " + ps.ShowId + "?");
                                            Program.utils.Log("Matching entry found in local MDB, showid = " + ps.ShowId);
                                            Console.WriteLine("Match in local MDB, show_id = " + ps.ShowId);
                                            // ps.XnLmdb is the local-database node found by
                                            // InLocalMdb; its data fills the scrubber directly.
                                            mdbscrub.AddLmdbData(ps.XnLmdb);
                                            match = true;
                                        }
                                        else
                                        {
                                            // One cycle per site ini; a confirmed match sets cycle
                                            // to 1, so the loop's increment moves it to 2 and,
                                            // with two sites, no further site is tried.
                                            for (int cycle = 0; cycle < mdbinis.Length; cycle++)
                                            {
                                                if (cycle > 0) { mdbini = mdbinis[cycle]; }
                                                // Data gathered from the first site is cleared
                                                // before the second site is searched.
                                                if (cycle == 1) { mdbscrub.Refresh(); } // Cleanup previous gathered data
                                                match_in_lmdb = false;
                                                // The primary search URL comes from the current
                                                // site's search template filled in for this
                                                // programme.
                                                mdbscrub.UrlPrimary = ps.GetPrimaryUrl(mdbini.UrlPrimarySearch);
                                                if (mdbini.GrabEngine != "wget")
                                                {
                                                    // The ini's grab engine decides whether the page is
                                                    // fetched with the built-in fetcher or with wget.
                                                    mdbscrub.PrimaryPage = grab.FetchHtmlPage(new string[] { mdbscrub.UrlPrimary }, "mdb", siteini, null, ".", Program.config, Program.utils, true);
                                                }
                                                else
                                                {
                                                    mdbscrub.PrimaryPage = grab.FetchHtmlPageWithWget(mdbscrub.UrlPrimary, false, siteini, ".", Program.config, "f");
                                                }
                                                // Show ids are handled as a pipe-separated list, so
                                                // pipes in the page text are masked before the ids
                                                // are extracted.
                                                mdbscrub.PrimaryPage = mdbscrub.PrimaryPage.Replace("|", "!?!?!");
                                                mdbscrub.GetShowID(mdbini);
                                                // GetShowID fills ShowId and ShowIds from the
                                                // current page; an empty ShowId means the site found
                                                // no candidate.
                                                if (cycle == 0)
                                                  {
                                                    previous_shows = mdbscrub.ShowIds; //remember array
                                                  }
                                                else if (cycle == 1) // on second or later cycle we need to combine the ShowIds from both searches
                                                  {
                                                    // Ids already tried on the first site are removed
                                                    // from the second site's list, e.g. previous
                                                    // ["12","34"] and ShowId "12|56|34" give "|56|34",
                                                    // then "|56|", then "56" after trimming, so ShowIds
                                                    // becomes ["56"].
                                                    foreach (string nomore in previous_shows)
                                                      {
                                                        if (nomore != "") { mdbscrub.ShowId = mdbscrub.ShowId.Replace(nomore, "").Replace("||", "|"); }
                                                      }
                                                    if (mdbscrub.ShowId.StartsWith("|")) { mdbscrub.ShowId = mdbscrub.ShowId.Substring(1); }
                                                    if (mdbscrub.ShowId.EndsWith("|")) { mdbscrub.ShowId = mdbscrub.ShowId.Substring(0, mdbscrub.ShowId.Length - 1); }
                                                    mdbscrub.ShowIds = mdbscrub.ShowId.Split('|');
                                                  }
                                                // The match flag is only set here; it is cleared
                                                // later if no candidate reaches the minimum or the
                                                // elements cannot be read.
                                                if (mdbscrub.ShowId != "") match = true;
                                                // The retry notice is logged only when the first
                                                // site found no id and two sites are configured.
                                                if (!match && cycle == 0 && mdbconfig.MdbSite.Length == 2)
                                                  {
                                                    Console.WriteLine("No showid found ");
                                                    Program.utils.Log(searchstring);
                                                    Program.utils.Log("no showid found with " + mdbconfig.MdbSite[0]);
                                                    Program.utils.Log("retry started with " + mdbconfig.MdbSite[1]);
                                                  }
                                                if (match)
                                                {
                                                    string showids = "";
                                                    // Builds a display list that starts with ", ", e.g.
                                                    // ids "7" and "9" give ", 7, 9".
                                                    foreach (string element in mdbscrub.ShowIds) { showids = showids + ", " + element; }
                                                    Program.utils.Log(searchstring + " .. found Show_id " + showids + "?");
                                                    Console.WriteLine("Show_id " + showids + "?");
                                                    int i = 0;
                                                    // Before fetching anything, each candidate id is
                                                    // scored against the local database, so a show
                                                    // stored earlier under one of these ids needs no
                                                    // site lookup.
                                                    if (mdbconfig.LdbFile != "") // Check for match in local MDB for each ShowId
                                                      {
                                                        do
                                                          {
                                                            matchnummer = 0;
                                                            matchnummer = ps.InLocalMdb(xlmdb, xn, mdbscrub.ShowIds[i], key1);
                                                            i++;
                                                          } while (i < mdbscrub.ShowIds.Length && matchnummer < matchminimum);
                                                        if (matchnummer >= matchminimum) // found matchnummer >= matchminimum !!!
                                                          {
                                                            match_in_lmdb = true;
                                                            // Moving cycle to 1 makes the loop end after this
                                                            // pass, so the second site is not searched.
                                                            if (cycle == 0)
                                                              {
                                                                cycle = 1;
                                                              }
                                                          }
                                                      }
                                                    if (match_in_lmdb)
                                                      {
                                                        Program.utils.Log("Matching entry found in local MDB, showid = " + mdbscrub.ShowIds[i - 1]);
                                                        Console.WriteLine("Match in local MDB, showid = " + mdbscrub.ShowIds[i - 1]);
                                                        mdbscrub.AddLmdbData(ps.XnLmdb);
                                                        match = true;
                                                      }
                                                    else
                                                      {
                                                        // Otherwise each candidate id is checked on the site
                                                        // itself, one at a time, until one scores enough or
                                                        // all have been tried.
                                                        i = 0;
                                                        nomatch = false;
                                                        do
                                                          {
                                                            matchnummer = 0;
                                                            if (i > 0)
                                                              {
                                                                mdbscrub.Refresh(); // Cleanup previous gathered data but retain showid's
                                                              }
                                                            // The candidate index is handed to the scrubber
                                                            // before GetMdbUrls builds the URLs for that id.
                                                            mdbscrub.MdbRun = i;
                                                            mdbscrub.GetMdbUrls(mdbini); // get URL for activesite.ini
                                                            // Optional fields are scored only when the must-have
                                                            // fields scored something; e.g. with a minimum of 3,
                                                            // must-have 0 gives 0, while must-have 2 plus
                                                            // optional 1 gives 3 and ends the loop.
                                                            matchnummer += mdbscrub.GetMusthaveCompare(mdbini, xn, key1);
                                                            if (matchnummer != 0) matchnummer += mdbscrub.GetOptionalCompare(mdbini, xn, key1);
                                                            i++;
                                                            // nomatch only marks that the last id has been
                                                            // scored; that last id can still reach the minimum.
                                                            if (i == mdbscrub.ShowIds.Length) nomatch = true;
                                                          } while (!(matchnummer >= matchminimum || nomatch));
                                                        // Both conditions are needed because the last
                                                        // candidate can set nomatch and still score enough,
                                                        // in which case it is treated as a match.
                                                        if (nomatch && (matchnummer < matchminimum))
                                                          {
                                                            Program.utils.Log("No matching entry found in " + mdbini.SiteUrl + " !!");
                                                            Console.WriteLine("No match in " + mdbini.SiteUrl + " !!");
                                                            if (cycle == 0 && mdbconfig.MdbSite.Length == 2)
                                                              { Program.utils.Log("Retry started with " + mdbconfig.MdbSite[1]); }
                                                            match = false;
                                                          }
                                                        else
                                                          {
                                                            // i is one past the candidate that reached the
                                                            // minimum, so i - 1 is its index.
                                                            Program.utils.Log("Matching entry found in " + mdbini.SiteUrl + ", showid = " + mdbscrub.ShowIds[i - 1]);
                                                            Console.WriteLine("Match in " + mdbini.SiteUrl + ", showid = " + mdbscrub.ShowIds[i - 1]);
                                                            cycle = 1;
                                                            // For series, the episode id is read after the show
                                                            // match and the URLs are rebuilt for that episode
                                                            // before elements are gathered.
                                                            if (key1 == "series")
                                                              {
                                                                mdbscrub.GetEpisodeID(mdbini); // retrieve MDB episodeid
                                                                mdbscrub.GetMdbUrls(mdbini); // get URL for episode in activesite.ini
                                                              }
                                                            // The match holds only if the elements can be read
                                                            // from the site pages.
                                                            if (mdbscrub.GetElements(mdbini, key1))
                                                                match = true;
                                                            else
                                                                match = false;
                                                          }
                                                      }
                                                }
                                            }
                                        }
                                    }
                                    // A matched programme is counted, updated in the guide from
                                    // the scraped data, and, if it came from a site, stored in the
                                    // local database.
                                    if (match)
                                    {
                                        switch (key1)
                                        {
                                            case "movies": sum.MatchedMovies += 1; break;
                                            case "series": sum.MatchedSeries += 1; break;
                                        }
                                        UpdateXmltv upepg = new PostProcess.UpdateXmltv(mdbini);
                                        upepg.Update(xn, mdbscrub, mdbrex);
                                        // Storing requires a local database file and a non-empty
                                        // update setting; a match taken from the local database is
                                        // not stored again.
                                        if ((mdbconfig.LdbFile != "") && (mdbconfig.LdbUpdate != "") && (!match_in_lmdb))
                                        {
                                            lmdb.Add2LocalMdb(xlmdb, xn, mdbscrub, key1);
                                            if (xt.Write(mdbconfig.LdbFile, xlmdb, false))
                                            {
                                                Program.utils.Log("\n     Unable to write to " + mdbconfig.LdbFile);
                                                Program.utils.Log("     File in use by other process? corrupt?");
                                                Program.utils.Log("     channel update not saved");
                                            }
                                        }
                                        // A programme that had failed before and has now matched
                                        // loses its no-match record; this change is saved only
                                        // when the local database is next written.
                                        if (attempts > 0)
                                        {
                                            lmdb.RemoveNoMatch(xlmdb, searchstring);
                                        }
                                    }
                                    else
                                    {
                                        // Unmatched programmes are queued under sequential keys so
                                        // they still get the plain update after the loop.
                                        sel.NotSelected.Add(sel.NotSelected.Count, xn);
                                        sum.AddNoMatch(key1, searchstring);
                                        // No-match records are written only when a local database
                                        // is configured and local updating is enabled.
                                        if ((mdbconfig.LdbFile != "") && (mdbconfig.LdbUpdate != ""))
                                        {
                                            lmdb.AddNoMatch2LocalMdb(xlmdb, xn, searchstring);
                                            if (xt.Write(mdbconfig.LdbFile, xlmdb, false))
                                            {
                                                Program.utils.Log("\n     Unable to write to " + mdbconfig.LdbFile);
                                                Program.utils.Log("     File in use by other process? corrupt?");
                                                Program.utils.Log("     channel update not saved");
                                            }
                                        }
                                        Program.utils.Log(searchstring + " .. no result!");
                                        Console.WriteLine("no result!");
                                    }
                                    Program.utils.recordTimePerUpdate("Stop");
                                    // The time is printed and the clock reset after each
                                    // programme.
                                    if (Program.utils.tsTimePerUpdate.TotalSeconds >= 0)
                                    {
                                        Console.WriteLine("Done in " + Math.Round(Program.utils.tsTimePerUpdate.TotalSeconds, 2).ToString() + " sec");
                                        Program.utils.Log("Done in " + Math.Round(Program.utils.tsTimePerUpdate.TotalSeconds, 2).ToString() + " sec");
                                        Program.utils.recordTimePerUpdate("Reset");
                                    }
                                }
                            }
                            //*****************************
                            //***** END OF MAIN LOOP ******
                            //*****************************

                            foreach (int key3 in sel.NotSelected.Keys)
                            {
                                mdbscrub = new MdbScrub();
                                UpdateXmltv upepg = new UpdateXmltv();
                                XmlNode xn = sel.NotSelected[key3];
                                upepg.Update(xn, null, mdbrex);
                            }
                            // The updated guide is written to the output file named in the config,
                            // which can differ from the file read.
                            if (xt.Write(mdbrex.XmltvFile, Xmltv, false))
                            {
                                Program.utils.Log("\n     Unable to write to " + mdbrex.XmltvFile);
                                Program.utils.Log("     File in use by other process? corrupt?");
                                Program.utils.Log("     channel update not saved");
                            }
                            //*****************************

                        } // Skip if XML invalid !! 
                        //*****************************

                        sum.Report();

                        Console.WriteLine("\n\nFinished Postprocess MDB");
                        Program.utils.Log("\n\nFinished Postprocess MDB");
                        Program.utils.Wait(3);
                        break;

                    //-------------------------------------------------------
                    case "rex":
                        // Like the MDB step, this step runs only when its entry contains
                        // "|run=true", and it uses its own "rex" subfolder and config file.
                        if (!(type == "rex" && postprocess.Contains("|run=true"))) continue;
                        RexConfigIniLogPath = Program.config.ConfigIniLogPath + "rex" + Path.DirectorySeparatorChar;
                        if (!Directory.Exists(RexConfigIniLogPath))
                        {
                            Console.WriteLine();
                            Console.WriteLine("Folder " + RexConfigIniLogPath + " doesn't exist!");
                            Console.WriteLine();
                            Console.WriteLine("Cannot run REX postprocess");
                            Program.utils.Log("Folder " + RexConfigIniLogPath + " doesn't exist!");
                            Program.utils.Log("Cannot run REX postprocess");
                            Program.utils.Wait(5);
                            Environment.Exit(1);
                        }
                        RexConfigFile = RexConfigIniLogPath + "rex.config.xml";
                        if (!File.Exists(RexConfigFile))
                        {
                            Console.WriteLine();
                            Console.WriteLine(RexConfigFile + " doesn't exist!");
                            Console.WriteLine();
                            Console.WriteLine("Cannot run REX postprocess");
                            Program.utils.Log(RexConfigFile + " doesn't exist!");
                            Program.utils.Log("Cannot run REX postprocess");
                            Program.utils.Wait(5);
                            Environment.Exit(1);
                        }
                        rexconfig = new RexConfig(RexConfigFile);
                        //************************
                        //** LOGGING START
                        //************************
                        Console.WriteLine("Starting REX Postprocess\n");
                        Program.utils.Log("Starting REX Postprocess\n");
                        //************************
                        //** READ XMLTV FILE ***
                        //************************
                        Xmltv = XSource(Program.config.XmltvFile);
                        if (Xmltv != null)
                        {
                            // Every programme in the guide is updated, with no selection or lookup
                            // step.
                            XmlNodeList xn = Xmltv.SelectNodes("//programme");
                            foreach (XmlNode xns in xn)
                            {
                                UpdateXmltv upepg = new UpdateXmltv();
                                // A fresh scrubber per programme keeps values from the previous
                                // programme out of the update.
                                mdbscrub = new MdbScrub();
                                upepg.Update(xns, mdbscrub, rexconfig);
                            }
                            // The changed guide goes to the file named in the REX config; a failed
                            // write is only logged.
                            if (xt.Write(rexconfig.XmltvFile, Xmltv, false))
                            {
                                Program.utils.Log("\n     Unable to write to " + rexconfig.XmltvFile);
                                Program.utils.Log("     File in use by other process? corrupt?");
                                Program.utils.Log("     channel update not saved");
                            }
                        } // Skip if XML invalid !!

                        Console.WriteLine("\n\nFinished Postprocess REX");
                        Program.utils.Log("\n\nFinished Postprocess REX");
                        Program.utils.Wait(3);
                        break;

                        //*********************************************************************
                        default: break;
                    //-------------------------------------------------------
                }
            }
        }
        //*********************************************************************
        //*********************************************************************
        public XmlDocument XSource(string Path)
        {
            XmlDocument epgdoc = new XmlDocument();
            bool valid = true;
            Utils ut = Program.utils;
            if (File.Exists(Path))
            {
                try
                {
                    // If loading throws, the document stays empty, so the tv check below fails too
                    // and a second message is logged.
                    epgdoc.Load(Path);
                }
                catch (Exception e)
                {
                    valid = false;
                    ut.Log("Corrupt XMLTV file - " + Path);
                    ut.Log("\n" + e.Message);
                    Console.WriteLine("\nCorrupt XMLTV file - " + Path + "\n");
                }
                // "//tv" finds a tv element anywhere in the document, not only at the root.
                XmlNode xn = epgdoc.SelectSingleNode("//tv");
                if (xn == null)
                {
                    valid = false;
                    ut.Log("XMLTV file - " + Path + " - doesn't contain EPG data");
                    ut.Log("Check file content!");
                    ut.Log("Cannot run MDB postprocessor");
                    Console.WriteLine("\nXMLTV file - " + Path + "\n - doesn't contain EPG data\n");
                    Console.WriteLine("Cannot run MDB postprocessor");
                }
            }
            else
            {
                valid = false;
                ut.Log("XMLTV file - " + Path + " - doesn't exist");
                ut.Log("Check filename and location!");
                ut.Log("Cannot run MDB postprocessor");
                Console.WriteLine("\nXMLTV file - " + Path + " - doesn't exist\n");
                Console.WriteLine("Cannot run MDB postprocessor");
            }
            if (valid)
            {
                return epgdoc;
            }
            else
            {
                return null;
            }
        }
        //*********************************************************************
        //*********************************************************************
        private void EpgElements(XmlNode xn)
        {
            XmlNode xns;
            xns = xn.SelectSingleNode("title");
            if (xns != null)
            {
                epgtitle = xns.InnerText;
            }
            xns = xn.SelectSingleNode("sub-title");
            if (xns != null)
            {
                epgsubtitle = xns.InnerText;
            }
            xns = xn.SelectSingleNode("desc");
            if (xns != null)
            {
                epgdescription = xns.InnerText;
            }
            xns = xn.SelectSingleNode("credits");
            if (xns != null)
            {
                epgcredits = xns.InnerText;
                if (xns.SelectSingleNode("director") != null) { epgdirector = xns.SelectSingleNode("director").InnerText; }
                if (xns.SelectSingleNode("actor") != null) { epgactor = xns.SelectSingleNode("actor").InnerText; }
                if (xns.SelectSingleNode("presenter") != null) { epgpresenter = xns.SelectSingleNode("presenter").InnerText; }
                if (xns.SelectSingleNode("writer") != null) { epgwriter = xns.SelectSingleNode("writer").InnerText; }
                if (xns.SelectSingleNode("composer") != null) { epgcomposer = xns.SelectSingleNode("composer").InnerText; }
                if (xns.SelectSingleNode("commentator") != null) { epgcommentator = xns.SelectSingleNode("commentator").InnerText; }
                if (xns.SelectSingleNode("producer") != null) { epgproducer = xns.SelectSingleNode("producer").InnerText; }
            }
            xns = xn.SelectSingleNode("category");
            if (xns != null)
            {
                epgcategory = xns.InnerText;
            }
            xns = xn.SelectSingleNode("rating");
            if (xns != null)
            {
                epgrating = xns.InnerText;
            }
            xns = xn.SelectSingleNode("star-rating");
            if (xns != null)
            {
                epgstarrating = xns.InnerText;
            }
            xns = xn.SelectSingleNode("date");
            if (xns != null)
            {
                epgproductiondate = xns.InnerText;
            }
            xns = xn.SelectSingleNode("review");
            if (xns != null)
            {
                epgreview = xns.InnerText;
            }
        }
        //*********************************************************************
        //*********************************************************************
        public string Expand(string part)
        {
            string newpart = part;
            switch (part.Replace("'", ""))
            {
                case "mdb-title":
                    newpart = mdbtitle;
                    break;
                case "mdb-starrating":
                    newpart = mdbstarrating;
                    break;
                case "mdb-commentsummary":
                    newpart = mdbcommentsummary;
                    break;
                case "mdb-review":
                    newpart = mdbreview;
                    break;
                case "mdb-plot":
                    newpart = mdbplot;
                    break;
                case "mdb-description":
                    newpart = mdbdescription;
                    break;
                case "title":
                    newpart = epgtitle;
                    break;
                case "subtitle":
                    newpart = epgsubtitle;
                    break;
                case "description":
                    newpart = epgdescription;
                    break;
                case "credits":
                    newpart = epgcredits;
                    break;
                case "director":
                    newpart = epgdirector;
                    break;
                case "actor":
                    newpart = epgactor;
                    break;
                case "presenter":
                    newpart = epgpresenter;
                    break;
                case "writer":
                    newpart = epgwriter;
                    break;
                case "composer":
                    newpart = epgcomposer;
                    break;
                case "commentator":
                    newpart = epgcommentator;
                    break;
                case "producer":
                    newpart = epgproducer;
                    break;
                case "category":
                    newpart = epgcategory;
                    break;
                case "rating":
                    newpart = epgrating;
                    break;
                case "productiondate":
                    newpart = epgproductiondate;
                    break;
                case "starrating":
                    newpart = epgstarrating;
                    break;
                case "review":
                    newpart = epgreview;
                    break;
            }
            return newpart;
        }
        //*********************************************************************
        //*********************************************************************
        private class MdbSummary
        {
            int m_matchedmovies;
            int m_matchedseries;
            int m_selectedmovies;
            int m_selectedseries;
            /// <summary>
            /// Keys run 0, 1, 2 in insertion order because AddNoMatch uses the current count as the
            /// key; Report relies on this to fill an array by key.
            /// </summary>
            Dictionary<int, string> m_nomatchmovies;
            Dictionary<int, string> m_nomatchseries;
            DateTime start;
            TimeSpan elapsed;
            public int MatchedMovies { get { return m_matchedmovies; } set { m_matchedmovies = value; } }
            public int MatchedSeries { get { return m_matchedseries; } set { m_matchedseries = value; } }
            public int SelectedMovies { get { return m_selectedmovies; } set { m_selectedmovies = value; } }
            public int SelectedSeries { get { return m_selectedseries; } set { m_selectedseries = value; } }
            public Dictionary<int, string> NoMatchMovies { get { return m_nomatchmovies; } }
            public Dictionary<int, string> NoMatchSeries { get { return m_nomatchseries; } }
            public MdbSummary()
            {
                m_matchedmovies = 0;
                m_matchedseries = 0;
                m_selectedmovies = 0;
                m_selectedseries = 0;
                m_nomatchmovies = new Dictionary<int, string>();
                m_nomatchseries = new Dictionary<int, string>();
                start = DateTime.Now;
            }
            /// <summary>
            /// Only "movies" and "series" are recorded; any other type is ignored.
            /// </summary>
            public void AddNoMatch(string type, string searchstring)
            {
                switch (type)
                {
                    case "movies": NoMatchMovies.Add(NoMatchMovies.Count, searchstring); break;
                    case "series": NoMatchSeries.Add(NoMatchSeries.Count, searchstring); break;
                }
            }
            /// <summary>
            /// Logs the match counts, the elapsed time, and the distinct unmatched search strings
            /// for each group.
            /// </summary>
            public void Report()
            {
                // Elapsed time is measured from construction to this call.
                elapsed = new TimeSpan(DateTime.Now.Ticks - start.Ticks);
                Program.utils.Log("\n\nMDB Postprocessor result :\n");
                Program.utils.Log("Mdb data found for " + m_matchedmovies + " out of " + m_selectedmovies + " Movies-candidates");
                Program.utils.Log("Mdb data found for " + m_matchedseries + " out of " + m_selectedseries + " Series-candidates");
                double ElapsedTime;
                double MltChTime;
                ElapsedTime = Math.Round(elapsed.TotalSeconds, 2);
                // Average seconds per matched show, e.g. 30 seconds with 4 movies and 2 series
                // matched gives 5; it is printed only when at least one show matched.
                MltChTime = Math.Round(double.Parse(elapsed.TotalSeconds.ToString()) / (m_matchedmovies + m_matchedseries), 2);
                if ((m_matchedmovies + m_matchedseries) > 0)
                {
                    Program.utils.Log("In " + ElapsedTime + " seconds  = " + MltChTime + " seconds/matched-show");
                }
                else
                {
                    Program.utils.Log("In " + elapsed.ToString() + " seconds");
                }

                if (m_nomatchmovies.Count > 0)
                {
                    // The keys are 0 to Count - 1, so each array slot gets exactly one string.
                    string[] m = new string[m_nomatchmovies.Count];
                    foreach (KeyValuePair<int, string> entry in m_nomatchmovies)
                    {
                        m[entry.Key] = entry.Value;
                    }
                    // Duplicate search strings are removed before listing, so the count in the
                    // heading is the number of distinct strings.
                    m = Program.utils.RemoveDuplicates(m, "equal", 100, false, "all");
                    Program.utils.Log("\nNo match found for the following (" + m.Length + ") Movie-candidate(s):");
                    foreach (string t2 in m)
                    {
                        Program.utils.Log("\t" + t2);
                    }
                }
                if (m_nomatchseries.Count > 0)
                {
                    string[] s = new string[m_nomatchseries.Count];
                    foreach (KeyValuePair<int, string> entry in m_nomatchseries)
                    {
                        s[entry.Key] = entry.Value;
                    }
                    s = Program.utils.RemoveDuplicates(s, "equal", 100, false, "all");
                    Program.utils.Log("\nNo match found for the following (" + s.Length + ") Serie-candidate(s):");
                    foreach (string t2 in s)
                    {
                        Program.utils.Log("\t" + t2);
                    }
                }
            }
        }
        //*********************************************************************
        //*********************************************************************
        private partial class LocalMdb
        {
            public LocalMdb()
            {

            }
            /// <summary>
            /// Deletes the no-match record for a search string once that programme has matched.
            /// </summary>
            public void RemoveNoMatch(XmlDocument xlmdb, string searchstring)
            {
                // Quotes are stripped because the string is placed inside a double-quoted XPath
                // literal; records are stored with quotes stripped too, so lookups agree.
                searchstring = searchstring.Replace("\"", "");
                // The record is removed from the root element, which this method expects to be
                // named "shows"; new records are appended to the root element.
                XmlNode xn = xlmdb.SelectSingleNode("shows");
                XmlNode nn = xlmdb.SelectSingleNode("//no-match[searchstring = \"" + searchstring + "\"]");
                if (nn != null)
                {
                    xn.RemoveChild(nn);
                }
            }
            /// <summary>
            /// Gives old blocked search strings another chance: records dated more than a month ago
            /// with more than one attempt get today's date and an attempt count of 1, which passes
            /// the two-failure check again.
            /// </summary>
            public void RefreshNoMatch(XmlDocument xlmdb)
            {
                string xfind = DateTime.Now.AddMonths(-1).Date.ToString("yyyyMMdd");
                // XPath 1.0 compares "<" as numbers, so the yyyyMMdd texts are compared as
                // eight-digit numbers.
                XmlNodeList yn = xlmdb.SelectNodes("//no-match[entry-date < '" + xfind + "' and attempts > 1]");
                foreach (XmlNode zn in yn)
                {
                    // Child 0 is entry-date and child 1 is attempts, the order in which
                    // AddNoMatch2LocalMdb creates them.
                    zn.ChildNodes[0].InnerText = DateTime.Now.Date.ToString("yyyyMMdd");
                    zn.ChildNodes[1].InnerText = "1";
                }
            }
            /// <summary>
            /// Records a failed search: a new record starts with today's date and one attempt, and
            /// a repeat failure raises the stored count by one.
            /// </summary>
            public void AddNoMatch2LocalMdb(XmlDocument xlmdb, XmlNode xn, string searchstring)
            {
                searchstring = searchstring.Replace("\"", "");
                XmlNode nn = xlmdb.SelectSingleNode("//no-match[searchstring = \"" + searchstring + "\"]");
                if (nn == null)
                {
                    XmlElement newelement = xlmdb.CreateElement("no-match");
                    // The record is appended to the root element before its children are added;
                    // the child order entry-date, attempts, searchstring is what RefreshNoMatch
                    // and the increment below index by.
                    xlmdb.DocumentElement.AppendChild(newelement);
                    string start = xn.Attributes["start"].Value.Substring(0, 8);
                    XmlElement date = xlmdb.CreateElement("entry-date");
                    date.InnerText = DateTime.Today.Date.ToString("yyyyMMdd");
                    newelement.AppendChild(date);
                    XmlElement attempts = xlmdb.CreateElement("attempts");
                    attempts.InnerText = "1";
                    newelement.AppendChild(attempts);
                    XmlElement sstring = xlmdb.CreateElement("searchstring");
                    sstring.InnerText = searchstring;
                    newelement.AppendChild(sstring);
                }
                else
                {
                    // Child 1 is the attempts element; e.g. a stored "1" becomes "2", which blocks
                    // the next lookup until RefreshNoMatch resets it.
                    int attempts = int.Parse(nn.ChildNodes[1].InnerText);
                    nn.ChildNodes[1].InnerText = (attempts + 1).ToString();
                }
            }
        }

    }

}
