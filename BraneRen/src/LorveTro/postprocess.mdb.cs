/*
 * Reads an MDB ini text file and turns it into the settings and command lists used by the MDB
 * post-processor, all inside the MdbIni constructor. Each line is cut at its last '}'. Lines
 * starting with '*' are header lines: the first revision line is logged, and a minimum-version
 * line is compared with the running program's version, giving a warning when the program is older.
 * Every other line is split on '|' after its '{'. The 'site' line fills scalar settings, plain url
 * lines replace a parameter array, '.scrub' lines are appended to per-field dictionaries, and
 * '.modify', 'loop' and 'end_loop' lines are queued in file order in m_operations. After the whole
 * file is read, that queue is handed to PostProcess.siteini for loop-end handling (only when
 * needed) and then for conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Web;
using System.IO.Compression;
using System.Globalization;

namespace LorveTro
{
    partial class PostProcess
    {
        #region MdbIni

        public partial class MdbIni
        {
            /// <summary>
            /// Parses everything in one pass, so every field is fully set once the constructor
            /// returns. Fields with no matching line stay at their defaults: the per-field scrub
            /// dictionaries stay null, and the url arrays and site settings stay unset. A missing
            /// file takes the else branch, so only utils and the empty m_operations are set.
            /// </summary>
            public MdbIni(string Path, Utils u)
            {
                // Kept as a field because the site-parameter error handler and the missing-file
                // branch log through it, and it is passed to the siteini helpers at the end.
                this.utils = u;
                // Created before the file check, so m_operations is never null, even when the file
                // is missing. Its keys are always 0..Count-1 in the order lines were read, because
                // every insert below uses Count as the next key.
                this.m_operations = new Dictionary<int, string>();

                if (File.Exists(Path))
                {
                    // The whole file is read into memory and then walked line by line with a
                    // StringReader. A file that exists but is empty produces no lines, so no
                    // fields are set, and the empty operations queue still goes through
                    // ConvertIniCommands.
                    string mdbison = File.ReadAllText(Path);
                    // Makes sure only the first revision header in the file is logged; later
                    // revision lines are ignored.
                    bool bRevision = false;
                    string sLine;
                    // Set when any 'loop' line ends with '|end'. It decides after the read loop
                    // whether CalcLoopEnd must run.
                    bool mLoop = false;

                    StringReader Source = new StringReader(mdbison);
                    while (((sLine = Source.ReadLine()) != null))
                    {
                        // Everything from the last '}' onward is dropped, which removes the
                        // closing brace and any trailing text. For example, 'url_mdb_p1 {a|b}
                        // note' becomes 'url_mdb_p1 {a|b'. A line without '}' is kept whole.
                        int commentIndex = sLine.LastIndexOf("}");
                        if (commentIndex != -1)
                            sLine = sLine.Substring(0, commentIndex);

                        if (!bRevision)
                        {
                            // Both spacings of the tag are accepted. The logged label is the text
                            // before the first '-', with '*' and '@' removed and trimmed, so '*
                            // @Revision 3 -- x' is logged as 'Revision 3'.
                            if ((sLine.StartsWith("* @Revision")) || (sLine.StartsWith("*@Revision")))
                            {
                                bRevision = true;
                                u.Log("reading " + Path + " -- " + sLine.Split('-')[0].Replace("*", "").Replace("@", "").Trim());
                            }
                        }

                        // Runs for every line, not just the first match, so each minimum-version
                        // header in the file repeats the check and overwrites m_minswversion.
                        if ((sLine.StartsWith("* @MinSWversion")) || (sLine.StartsWith("*@MinSWversion")) ||
                            (sLine.StartsWith("* @MinVersion")) || (sLine.StartsWith("* @MinSWversion")))
                        {
                            String computeMinVersion = "";
                            // Defaults to "0" when the line has no ':'. That later parses as 0,
                            // and a minimum of 0 cannot trip the warning for a non-negative
                            // running version.
                            string minVersion = "0";

                            // Takes only the text between the first and second ':'.
                            if(sLine.Contains(":"))
                                minVersion = sLine.Split(':')[1];

                            // An empty value after the colon sets the minimum to 0 and skips the
                            // version comparison entirely.
                            if (minVersion == "")
                            {
                                this.m_minswversion = 0;
                            }
                            else
                            {
                                // Turns the written version into a number by dropping 'V'/'v' and
                                // dots and turning '/' into a decimal point. For example, '
                                // V1.2/3' becomes '12.3', and 'V2.1.0' becomes '210'.
                                computeMinVersion = minVersion.Replace("V", "").Replace("v", "").Replace(".", "").Replace("/", ".").Trim();
                                // Pads 1- and 2-character values to three digits so short and long
                                // spellings compare alike. 'V2' becomes '2' and then '200', and
                                // 'V2.1' becomes '21' and then '210', which matches 'V2.1.0'.
                                // Values of three or more characters, and "0" itself, are left as
                                // they are.
                                if ((computeMinVersion != "0") & (computeMinVersion.Length < 3))
                                {
                                    if (computeMinVersion.Length == 1)
                                        computeMinVersion = computeMinVersion + "00";
                                    if (computeMinVersion.Length == 2)
                                        computeMinVersion = computeMinVersion + "0";
                                }

                                // If the text does not parse as a number, the minimum falls back
                                // to 0, so the compatibility check that follows cannot warn.
                                if (!Single.TryParse(computeMinVersion, out this.m_minswversion))
                                    this.m_minswversion = 0;

                                // Takes the text after the first '--' in Program.NameVersion as
                                // the running program's version text.
                                string computeActualVersion = Program.NameVersion.Split(new string[] { "--" }, StringSplitOptions.None)[1];
                                // Normalises the running version the same way as the minimum, then
                                // keeps the first space-separated token. It drops 'version', dots,
                                // 'pre' and every 'p', and turns '/' into a decimal point. For
                                // example, ' version 2.1.0 x' becomes '210'.
                                computeActualVersion = computeActualVersion.Replace("version", "").Replace(".", "").Replace("/", ".").Replace("pre", "").Replace("p", "").Trim().Split(new string[] { " " }, StringSplitOptions.None)[0];
                                Single ActualVersion;
                                // An unparseable running version becomes 1000, so it counts as new
                                // enough for any minimum up to 1000.
                                if (!Single.TryParse(computeActualVersion, out ActualVersion))
                                    ActualVersion = 1000f;

                                // Warns only when the running version is strictly lower than the
                                // minimum. For example, running '210' against a minimum of 'V2.2'
                                // ('220') warns, while running '220' does not. Parsing continues
                                // afterwards, so the file is still loaded despite the warning.
                                if (ActualVersion < this.m_minswversion)
                                {
                                    u.Log("\nWARNING !! Incompatible version of " + Path);
                                    u.Log("Upgrade your Lorvetro+Plus version to " + minVersion + " or higher!!");
                                    u.Log("@ http://www.epg-tools.example/download");
                                    Console.Write("\nWARNING !! Incompatible version of " + Path);
                                    // The console gets a short notice pointing to the log, while
                                    // the fuller upgrade text goes to the log only.
                                    Console.Write("\n          see logfile for details!!\n\n");
                                    // Wait(5) is called after the warning is written, before
                                    // parsing continues.
                                    u.Wait(5);
                                }
                            }
                        }

                        // Header lines starting with '*' never reach command parsing, even when
                        // they are not revision or version lines.
                        if (!sLine.StartsWith("*"))
                        {
                            // An escaped pipe '\|' is swapped for a placeholder token first, so
                            // the split on '|' below keeps it inside one parameter. The
                            // placeholder stays in the stored parameters and raw lines.
                            sLine = sLine.Replace(@"\|", "!??!");
                            // The parameters are whatever follows the first '{'. When there is no
                            // '{', IndexOf returns -1 and the whole line is used. For example,
                            // 'url_mdb_p1 {a|b' gives 'a|b' and then ["a", "b"].
                            string prms = sLine.Substring(sLine.IndexOf("{") + 1);
                            string[] aParams = prms.Split('|');
                            // An empty parameter text splits into one empty element. The condition
                            // is therefore false only when nothing follows the '{', and such lines
                            // are ignored whatever their keyword.
                            if (aParams.Length > 1 || prms != "")
                            {
                                // parse params
                                if (sLine.StartsWith("site"))
                                {
                                    foreach (String para in aParams)
                                    {
                                        // The try wraps a single parameter, so a bad value is
                                        // logged and the remaining parameters of the same line are
                                        // still applied.
                                        try
                                        {
                                            if (para.ToLower().Contains("url="))
                                                this.m_siteurl = para.Split('=')[1];
                                            if (para.ToLower().Contains("cultureinfo="))
                                                this.m_cultureinfo = new CultureInfo(para.Split('=')[1]);
                                            if (para.ToLower().Contains("charset="))
                                                this.m_encoder = System.Text.Encoding.GetEncoding(para.Split('=')[1]);
                                            if (para.ToLower().Contains("matchfactor="))
                                                this.m_stringmatch = int.Parse(para.Split('=')[1]);
                                            if (para.ToLower().Contains("grabengine="))
                                                this.m_grabengine = para.Split('=')[1];
                                            if (para.ToLower().Contains("episodesystem"))
                                                this.m_episodesystem = para.Split('=')[1];
                                        }
                                        catch (Exception e)
                                        {
                                            // The '}' removed earlier is added back so the logged
                                            // line looks as it was written.
                                            utils.Log("the line " + sLine + "} contains errors");
                                            utils.Log(e.Message);
                                        }
                                    }
                                }
                                // parse site commands
                                if (sLine.StartsWith("url_primarysearch"))
                                {
                                    // A plain url_primarysearch line replaces the stored parameter
                                    // array, so the last such line wins. A '.modify' variant is
                                    // not parsed here; the whole raw line is queued in
                                    // m_operations at the next index, keeping its place relative
                                    // to other operations.
                                    if (!sLine.StartsWith("url_primarysearch.modify"))
                                        this.m_urlprimarysearch = aParams;
                                    else
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                // The eight url_mdb_p1 to url_mdb_p8 blocks below follow the same
                                // rule as url_primarysearch. Each plain line replaces its array,
                                // and its '.modify' line is queued as raw text in m_operations.
                                if (sLine.StartsWith("url_mdb_p1"))
                                {
                                    if (!sLine.StartsWith("url_mdb_p1.modify"))
                                        this.m_urlmdbp1 = aParams;
                                    else
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("url_mdb_p2"))
                                {
                                    if (!sLine.StartsWith("url_mdb_p2.modify"))
                                        this.m_urlmdbp2 = aParams;
                                    else
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("url_mdb_p3"))
                                {
                                    if (!sLine.StartsWith("url_mdb_p3.modify"))
                                        this.m_urlmdbp3 = aParams;
                                    else
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("url_mdb_p4"))
                                {
                                    if (!sLine.StartsWith("url_mdb_p4.modify"))
                                        this.m_urlmdbp4 = aParams;
                                    else
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("url_mdb_p5"))
                                {
                                    if (!sLine.StartsWith("url_mdb_p5.modify"))
                                        this.m_urlmdbp5 = aParams;
                                    else
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("url_mdb_p6"))
                                {
                                    if (!sLine.StartsWith("url_mdb_p6.modify"))
                                        this.m_urlmdbp6 = aParams;
                                    else
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("url_mdb_p7"))
                                {
                                    if (!sLine.StartsWith("url_mdb_p7.modify"))
                                        this.m_urlmdbp7 = aParams;
                                    else
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("url_mdb_p8"))
                                {
                                    if (!sLine.StartsWith("url_mdb_p8.modify"))
                                        this.m_urlmdbp8 = aParams;
                                    else
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }

                                // From here on, each field keyword takes two forms. A '.scrub'
                                // line appends its parameter array to that field's dictionary, and
                                // a '.modify' line queues the raw line in m_operations. A line
                                // with the bare keyword or another suffix matches neither and is
                                // dropped.
                                if (sLine.StartsWith("show_id"))
                                {
                                    if (sLine.StartsWith("show_id.scrub"))
                                    {
                                        // The dictionary is created on the first scrub line, so
                                        // null means the file had no scrub for this field. Keys
                                        // run 0, 1, 2… in file order because each append uses
                                        // Count, and every field dictionary below follows the same
                                        // rule.
                                        if (this.m_mdbshowid == null)
                                        {
                                            this.m_mdbshowid = new Dictionary<int, string[]>();
                                            this.m_mdbshowid[0] = aParams;
                                        }
                                        else
                                            this.m_mdbshowid[this.m_mdbshowid.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("show_id.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("mdb_title"))
                                {
                                    if (sLine.StartsWith("mdb_title.scrub"))
                                    {
                                        if (this.m_mdbtitle == null)
                                        {
                                            this.m_mdbtitle = new Dictionary<int, string[]>();
                                            this.m_mdbtitle[0] = aParams;
                                        }
                                        else
                                            this.m_mdbtitle[this.m_mdbtitle.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_title.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("mdb_subtitle"))
                                {
                                    if (sLine.StartsWith("mdb_subtitle.scrub"))
                                    {
                                        if (this.m_mdbsubtitle == null)
                                        {
                                            this.m_mdbsubtitle = new Dictionary<int, string[]>();
                                            this.m_mdbsubtitle[0] = aParams;
                                        }
                                        else
                                            this.m_mdbsubtitle[this.m_mdbsubtitle.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_subtitle.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("mdb_episode_id"))
                                {
                                    if (sLine.StartsWith("mdb_episode_id.scrub"))
                                    {
                                        if (this.m_mdbepisodeid == null)
                                        {
                                            this.m_mdbepisodeid = new Dictionary<int, string[]>();
                                            this.m_mdbepisodeid[0] = aParams;
                                        }
                                        else
                                            this.m_mdbepisodeid[this.m_mdbepisodeid.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_episode_id.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                // 'mdb_episode_id' lines also start with 'mdb_episode', so they
                                // are excluded here. This keeps them out of the episode
                                // dictionary; they are already handled by the block above.
                                if (sLine.StartsWith("mdb_episode") & !sLine.StartsWith("mdb_episode_id"))
                                {
                                    if (sLine.StartsWith("mdb_episode.scrub"))
                                    {
                                        if (this.m_mdbepisode == null)
                                        {
                                            this.m_mdbepisode = new Dictionary<int, string[]>();
                                            this.m_mdbepisode[0] = aParams;
                                        }
                                        else
                                            this.m_mdbepisode[this.m_mdbepisode.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_episode.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("mdb_productiondate"))
                                {
                                    if (sLine.StartsWith("mdb_productiondate.scrub"))
                                    {
                                        if (this.m_mdbproductiondate == null)
                                        {
                                            this.m_mdbproductiondate = new Dictionary<int, string[]>();
                                            this.m_mdbproductiondate[0] = aParams;
                                        }
                                        else
                                            this.m_mdbproductiondate[this.m_mdbproductiondate.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_productiondate.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                // 'mdb_starratingvotes' lines also start with 'mdb_starrating'.
                                // Excluding any line that contains 'votes' routes them only to the
                                // next block.
                                if (sLine.StartsWith("mdb_starrating") && !sLine.Contains("votes"))
                                {
                                    if (sLine.StartsWith("mdb_starrating.scrub"))
                                    {
                                        if (this.m_mdbstarrating == null)
                                        {
                                            this.m_mdbstarrating = new Dictionary<int, string[]>();
                                            this.m_mdbstarrating[0] = aParams;
                                        }
                                        else
                                            this.m_mdbstarrating[this.m_mdbstarrating.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_starrating.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("mdb_starratingvotes"))
                                {
                                    if (sLine.StartsWith("mdb_starratingvotes.scrub"))
                                    {
                                        if (this.m_mdbstarratingvotes == null)
                                        {
                                            this.m_mdbstarratingvotes = new Dictionary<int, string[]>();
                                            this.m_mdbstarratingvotes[0] = aParams;
                                        }
                                        else
                                            this.m_mdbstarratingvotes[this.m_mdbstarratingvotes.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_starratingvotes.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                // Actor and director scrubs each collect into their own
                                // dictionary. Several scrub lines for one field are all kept, in
                                // order, rather than replacing one another.
                                if (sLine.StartsWith("mdb_actor"))
                                {
                                    if (sLine.StartsWith("mdb_actor.scrub"))
                                    {
                                        if (this.m_mdbactor == null)
                                        {
                                            this.m_mdbactor = new Dictionary<int, string[]>();
                                            this.m_mdbactor[0] = aParams;
                                        }
                                        else
                                            this.m_mdbactor[this.m_mdbactor.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_actor.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("mdb_director"))
                                {
                                    if (sLine.StartsWith("mdb_director.scrub"))
                                    {
                                        if (this.m_mdbdirector == null)
                                        {
                                            this.m_mdbdirector = new Dictionary<int, string[]>();
                                            this.m_mdbdirector[0] = aParams;
                                        }
                                        else
                                            this.m_mdbdirector[this.m_mdbdirector.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_director.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                // The comment summary, review, plot and description blocks follow
                                // the same scrub and modify pattern, each with its own dictionary.
                                if (sLine.StartsWith("mdb_commentsummary"))
                                {
                                    if (sLine.StartsWith("mdb_commentsummary.scrub"))
                                    {
                                        if (this.m_mdbcommentsummary == null)
                                        {
                                            this.m_mdbcommentsummary = new Dictionary<int, string[]>();
                                            this.m_mdbcommentsummary[0] = aParams;
                                        }
                                        else
                                            this.m_mdbcommentsummary[this.m_mdbcommentsummary.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_commentsummary.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("mdb_review"))
                                {
                                    if (sLine.StartsWith("mdb_review.scrub"))
                                    {
                                        if (this.m_mdbreview == null)
                                        {
                                            this.m_mdbreview = new Dictionary<int, string[]>();
                                            this.m_mdbreview[0] = aParams;
                                        }
                                        else
                                            this.m_mdbreview[this.m_mdbreview.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_review.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("mdb_plot"))
                                {
                                    if (sLine.StartsWith("mdb_plot.scrub"))
                                    {
                                        if (this.m_mdbplot == null)
                                        {
                                            this.m_mdbplot = new Dictionary<int, string[]>();
                                            this.m_mdbplot[0] = aParams;
                                        }
                                        else
                                            this.m_mdbplot[this.m_mdbplot.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_plot.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("mdb_description"))
                                {
                                    if (sLine.StartsWith("mdb_description.scrub"))
                                    {
                                        if (this.m_mdbdescription == null)
                                        {
                                            this.m_mdbdescription = new Dictionary<int, string[]>();
                                            this.m_mdbdescription[0] = aParams;
                                        }
                                        else
                                            this.m_mdbdescription[this.m_mdbdescription.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_description.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("mdb_showicon"))
                                {
                                    if (sLine.StartsWith("mdb_showicon.scrub"))
                                    {
                                        if (this.m_mdbshowicon == null)
                                        {
                                            this.m_mdbshowicon = new Dictionary<int, string[]>();
                                            this.m_mdbshowicon[0] = aParams;
                                        }
                                        else
                                            this.m_mdbshowicon[this.m_mdbshowicon.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_showicon.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                // Variable-element scrubs are stored like any other field here.
                                // Any later use of them depends on code outside this constructor.
                                if (sLine.StartsWith("mdb_variable_element"))
                                {
                                    if (sLine.StartsWith("mdb_variable_element.scrub"))
                                    {
                                        if (this.m_mdbvariableelement == null)
                                        {
                                            this.m_mdbvariableelement = new Dictionary<int, string[]>();
                                            this.m_mdbvariableelement[0] = aParams;
                                        }
                                        else
                                            this.m_mdbvariableelement[this.m_mdbvariableelement.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_variable_element.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                // The six mdb_temp_N blocks follow the same pattern. Each keeps
                                // its own dictionary, and its '.modify' lines join the shared
                                // operations queue in file order.
                                if (sLine.StartsWith("mdb_temp_1"))
                                {
                                    if (sLine.StartsWith("mdb_temp_1.scrub"))
                                    {
                                        if (this.m_mdbtemp_1 == null)
                                        {
                                            this.m_mdbtemp_1 = new Dictionary<int, string[]>();
                                            this.m_mdbtemp_1[0] = aParams;
                                        }
                                        else
                                            this.m_mdbtemp_1[this.m_mdbtemp_1.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_temp_1.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("mdb_temp_2"))
                                {
                                    if (sLine.StartsWith("mdb_temp_2.scrub"))
                                    {
                                        if (this.m_mdbtemp_2 == null)
                                        {
                                            this.m_mdbtemp_2 = new Dictionary<int, string[]>();
                                            this.m_mdbtemp_2[0] = aParams;
                                        }
                                        else
                                            this.m_mdbtemp_2[this.m_mdbtemp_2.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_temp_2.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("mdb_temp_3"))
                                {
                                    if (sLine.StartsWith("mdb_temp_3.scrub"))
                                    {
                                        if (this.m_mdbtemp_3 == null)
                                        {
                                            this.m_mdbtemp_3 = new Dictionary<int, string[]>();
                                            this.m_mdbtemp_3[0] = aParams;
                                        }
                                        else
                                            this.m_mdbtemp_3[this.m_mdbtemp_3.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_temp_3.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("mdb_temp_4"))
                                {
                                    if (sLine.StartsWith("mdb_temp_4.scrub"))
                                    {
                                        if (this.m_mdbtemp_4 == null)
                                        {
                                            this.m_mdbtemp_4 = new Dictionary<int, string[]>();
                                            this.m_mdbtemp_4[0] = aParams;
                                        }
                                        else
                                            this.m_mdbtemp_4[this.m_mdbtemp_4.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_temp_4.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("mdb_temp_5"))
                                {
                                    if (sLine.StartsWith("mdb_temp_5.scrub"))
                                    {
                                        if (this.m_mdbtemp_5 == null)
                                        {
                                            this.m_mdbtemp_5 = new Dictionary<int, string[]>();
                                            this.m_mdbtemp_5[0] = aParams;
                                        }
                                        else
                                            this.m_mdbtemp_5[this.m_mdbtemp_5.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_temp_5.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                if (sLine.StartsWith("mdb_temp_6"))
                                {
                                    if (sLine.StartsWith("mdb_temp_6.scrub"))
                                    {
                                        if (this.m_mdbtemp_6 == null)
                                        {
                                            this.m_mdbtemp_6 = new Dictionary<int, string[]>();
                                            this.m_mdbtemp_6[0] = aParams;
                                        }
                                        else
                                            this.m_mdbtemp_6[this.m_mdbtemp_6.Count] = aParams;
                                    }
                                    if (sLine.StartsWith("mdb_temp_6.modify"))
                                        this.m_operations[this.m_operations.Count] = sLine;
                                }
                                // Loop lines are queued raw alongside the modify lines, so loop
                                // boundaries keep their position among the operations. Only a loop
                                // line ending exactly with '|end' sets mLoop, because the text
                                // after the last '}' was already cut off.
                                if (sLine.StartsWith("loop"))
                                {
                                    this.m_operations[this.m_operations.Count] = sLine;
                                    if (sLine.EndsWith("|end"))
                                        mLoop = true;
                                }
                                // The end_loop marker is also queued raw, in order, so the loop
                                // body is the set of operations queued between the loop line and
                                // this marker.
                                if (sLine.StartsWith("end_loop"))
                                    this.m_operations[this.m_operations.Count] = sLine;
                            }
                        }
                    }

                    // Runs only after every line is read, because it is given the complete
                    // operations queue together with the file path and utils. It is skipped when
                    // no loop line ended with '|end'.
                    if (mLoop)
                        PostProcess.siteini.CalcLoopEnd(this.m_operations, Path, utils);

                    // The raw queued lines are replaced by the result of ConvertIniCommands. This
                    // runs after CalcLoopEnd, so the loop handling sees the raw lines before
                    // conversion.
                    this.m_operations = PostProcess.siteini.ConvertIniCommands(this.m_operations, utils);
                }
                else
                {
                    // When the file is missing, the failure is written to both the log and the
                    // console, and the constructor returns. m_operations is left as the empty
                    // dictionary and every other setting stays unset.
                    utils.Log("\nMDB ini file - " + Path + " - doesn't exist");
                    utils.Log("Check filename and location!");
                    utils.Log("Cannot run MDB postprocessor");
                    Console.WriteLine("\nMDB ini file - " + Path + " - doesn't exist\n");
                    Console.WriteLine("Cannot run MDB postprocessor");
                }
            }
        }
        #endregion
    }
}
