/*
 * Reads the XML settings for the MDB and REX guide postprocessors and keeps them for later stages.
 * RexConfig resolves the output file named in a REX config, moving it away from the grabber's own
 * xmltv path. It also turns element text from the config into arrays of split strings, and drops
 * values given for elements that may only be removed or kept. MdbConfig's constructor loads the
 * MDB config file, gives its /settings node to a new RexConfig stored in PostProcess.mdbrex, and
 * then fills site, ldb file, excluded channel, selection, matching, episode-pattern and
 * star-rating fields that other code reads through getters. MdbIni holds state for an MDB site ini
 * file, with helpers that rename show and episode id tokens and sort operations into scope lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Globalization;
using FENRIREL.Common;

namespace BraneRen
{
    internal partial class PostProcess
    {


        // =========================================================================
        //   Process the mdb_rex.exe config file. This the XMLTV postprocessor that
        //   adds information to the guide.
        // =========================================================================
        public partial class RexConfig
        {
            // ===================================================================================
            // create the url for xmltv file for merging with xmltv file from grabbing
            // ===================================================================================
            private string XmltvFileName(string subfolder, XmlNode Settings)
            {
                // Resolves the <filename> child of Settings to a full path in three steps: expand
                // environment variables, place a relative name under ConfigFolder and subfolder,
                // and redirect the result if it equals the grabber's own xmltv file.
                string filename = "";

                XmlNode NodeForSettings = Settings.SelectSingleNode("filename");
                // A missing <filename> ends the run: two errors are logged to every output,
                // Utils.Wait(5.0) is called, and the process exits with code 1, so control never
                // reaches the dereference of NodeForSettings below with a null node.
                if (NodeForSettings == null)
                {
                    Log.LogLine(Log.Lvl.Error, "No <filename> specification found.", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Error, "Execution stopped", true, Log.OutputType.All);
                    Utils.Wait(5.0);
                    Environment.Exit(1);
                }
                // InnerXml keeps entity escapes such as &amp; exactly as written in the file;
                // %VAR% references in that text are then replaced from the current environment.
                filename = Environment.ExpandEnvironmentVariables(NodeForSettings.InnerXml);
                if (!Path.IsPathRooted(filename))
                {
                    // A relative name is combined with ConfigFolder and the subfolder, so
                    // subfolder rex, ConfigFolder C:\cfg and out.xml give C:\cfg\rex\out.xml.
                    filename = Path.Combine(Program.config.ConfigFolder, subfolder, filename);
                    // Passing the combined name through Uri and reading LocalPath gives back the
                    // local path form with dot segments resolved, e.g. C:\cfg\rex\..\out.xml
                    // becomes C:\cfg\out.xml.
                    Uri uri = new Uri(filename);
                    filename = uri.LocalPath;
                }

                // to make sure the configfiles can't overwrite the grabber's xmltv file
                if (filename == Program.config.XmltvFile)
                {
                    // The test above is plain string equality, so both paths must match character
                    // for character, including case and separators, before the redirect happens.
                    Log.LogLine(Log.Lvl.Warning, "!! Warning : Target xmltv file must be different from   " + Program.config.XmltvFile + " !!", true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Warning, "             Path of the Target xmltvfile changed to    " + Path.Combine(Program.config.ConfigFolder, subfolder), true, Log.OutputType.All);
                    Log.LogLine(Log.Lvl.Warning, "             Change the <filename> in " + subfolder + ".config.xml", true, Log.OutputType.All);
                    // The replacement keeps the grabber file's name but puts it in
                    // ConfigFolder\subfolder, e.g. grabber file C:\out\guide.xml with subfolder
                    // rex gives C:\cfg\rex\guide.xml.
                    filename = Path.Combine(Program.config.ConfigFolder, subfolder, Path.GetFileName(Program.config.XmltvFile));
                }

                // Rooted names that differ from the grabber file are returned after environment
                // expansion only, without Uri normalisation.
                return filename;
            }

            // ===================================================================================
            // return the content and attributes of xmltv elements in the mdb_rex.config.xml
            //    the .config does not have to contain exactly corresponding xmltv elements
            // ===================================================================================
            private Dictionary<int, string[]> ElementContent(XmlNodeList tryNodes, string argumenttype)
            {
                // Builds one entry per node, keyed 0, 1, 2 in node order. Each entry holds the
                // node text split on apostrophes and curly brackets. Piece 0 is the delimiter
                // taken from the attribute named by argumenttype, a single space by default, and
                // the pieces after it are the values.
                Dictionary<int, string[]> content = new Dictionary<int, string[]>();
                // An empty node list returns the empty dictionary directly and skips
                // EvaluateContent, which reads tryNodes[0].
                if (tryNodes.Count != 0)
                {
                    // content of the element was found
                    int i = 0;
                    foreach (XmlNode mynode in tryNodes)
                    {
                        //split the content
                        string content2split = mynode.InnerText.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\r", "\r").Replace("\\b", "\b");

                        // Before this, the two-character escapes \n, \t, \r and \b typed in the
                        // config become real control characters. Here escaped apostrophes and
                        // brackets become the placeholders sreal, lreal and rreal so the split
                        // below cannot cut on them. This method does not turn those placeholders
                        // back.
                        content2split = content2split.Replace("\\'", "sreal").Replace("\\{", "lreal").Replace("\\}", "rreal");     // deal with escaped apostrophes and curly brackets
                        // Every bare bracket stays inside its piece: a{b}c becomes
                        // a{lcurlbrcurl}c, splits into a, lcurlbrcurl and c, and after the
                        // reinflate loop the middle piece reads {b}.
                        content2split = content2split.Replace("{", "{lcurl").Replace("}", "rcurl}");   // put back double translation bug error chars
                        // Empty text becomes a single space, so the split still gives two pieces,
                        // delimiter and value, and the blanking steps below turn both into empty
                        // strings.
                        if (content2split == "")
                        {
                            content2split = " ";
                        }
                        string delim = " ";
                        // The attribute is looked up by the name passed in argumenttype; when it
                        // is absent the single-space delimiter is used.
                        if (mynode.Attributes[argumenttype] != null)
                        {
                            delim = mynode.Attributes[argumenttype].Value;
                        }

                        // ------------------------------------ Error Correction Band Aid!! -------------------------------------
                        // Avoid splitting in the middle an apostrophe encoded string's open and close apostrophe (fiasco!)
                        // when hits ' determine if open or close and if open char followed by '{text} then put ??? in open and in close } 
                        // therefore the split below will split properly
                        int xoff = 0;
                        // bSingleQuote tells whether the next apostrophe opens (true) or closes a
                        // quoted run. An opening quote gets ?!? inserted after it and a closing
                        // one gets ?!? inserted before it, so 'abc' becomes '?!?abc?!?'. The split
                        // removes the bare apostrophes and the reinflate loop turns each ?!? back
                        // into one, giving the piece 'abc' with its quotes.
                        bool bSingleQuote = true;
                        // The loop ends when IndexOf finds no further apostrophe after xoff. An
                        // odd count of apostrophes leaves the last run opened but not closed.
                        while (xoff != -1)
                        {
                            xoff = content2split.IndexOf("'", xoff);
                            if (xoff != -1)
                            {
                                if (bSingleQuote)
                                {
                                    bSingleQuote = false;
                                    content2split = content2split.Insert(xoff + 1, "?!?");
                                    // The marker was inserted after the quote, so xoff+3 lands on
                                    // the last ? of the marker and the next search starts past
                                    // this quote.
                                    xoff += 3;
                                }
                                else
                                {
                                    bSingleQuote = true;
                                    content2split = content2split.Insert(xoff, "?!?");
                                    // Here the marker sits before the quote, which moved to
                                    // xoff+3, so xoff+4 is the first character after it.
                                    xoff += 4;
                                }
                            }
                        }

                        // restore the lost open quote
                        content2split = delim + "'" + content2split;
                        // ------------------------------------ Error Correction Band Aid (till here) ----------------------------
                        string[] words = content2split.Split(new char[] { '\'', '{', '}' }, StringSplitOptions.RemoveEmptyEntries);
                        // Prefixing delim and an apostrophe makes the delimiter the first piece.
                        // With delim space and text 'abc' 'def', the string becomes " ''?!?abc?!?'
                        // '?!?def?!?'" and splits into " ", "?!?abc?!?", " ", "?!?def?!?". The
                        // loop then gives "", "'abc'", " ", "'def'". Piece 0 is blanked here when
                        // it is only a space.
                        if (words[0] == " ")
                        {
                            words[0] = "";
                        }
                        // Piece 1 is the first value; a lone space there, as produced by empty
                        // node text, also becomes an empty string.
                        if (words[1] == " ")
                        {
                            words[1] = "";
                        }
                        // reinflate my Error Characters                    
                        int j = 0;
                        // Reinflate pass: each ?!? marker becomes an apostrophe and lcurl and
                        // rcurl become brackets again. The array is rewritten in place through the
                        // index j.
                        foreach (string strtemp in words)
                        {
                            words[j] = strtemp.Replace("?!?", "'").Replace("lcurl", "{").Replace("rcurl", "}");
                            j++;
                        }

                        // The key is the node's position in tryNodes, so entry 0 belongs to the
                        // first matching node.
                        content.Add(i, words);
                        i++;
                    }
                    // The finished dictionary goes through EvaluateContent, which may replace it
                    // with an empty one. PostProcess.processname is passed only for the log text.
                    content = EvaluateContent(PostProcess.processname, tryNodes, content);
                }
                return content;
            }
            /// <summary>
            /// Clears the content when the element may only be removed or kept. Only the first
            /// node's name picks the element type and only entry 0 is inspected. ElementContent
            /// calls this only for a non-empty list, so tryNodes[0] exists.
            /// </summary>
            private Dictionary<int, string[]> EvaluateContent(string MdborRex, XmlNodeList tryNodes, Dictionary<int, string[]> Content)
            {
                // remove-/keeponly elements credits and presenters (<presenter>)

                string xn = tryNodes[0].Name;
                bool contentfound = false;
                bool removekeeponlyelement = false;
                // These ten element names (credits, presenter, writer, producer, composer,
                // commentator, rating, date, videoquality, videoaspect) are treated as
                // remove/keep-only. Any other name returns Content unchanged.
                switch (xn)
                {
                    case "credits":
                        removekeeponlyelement = true;
                        break;
                    case "presenter":
                        removekeeponlyelement = true;
                        break;
                    case "writer":
                        removekeeponlyelement = true;
                        break;
                    case "producer":
                        removekeeponlyelement = true;
                        break;
                    case "composer":
                        removekeeponlyelement = true;
                        break;
                    case "commentator":
                        removekeeponlyelement = true;
                        break;
                    case "rating":
                        removekeeponlyelement = true;
                        break;
                    case "date":
                        removekeeponlyelement = true;
                        break;
                    case "videoquality":
                        removekeeponlyelement = true;
                        break;
                    case "videoaspect":
                        removekeeponlyelement = true;
                        break;
                    default:
                        break;
                }
                if (removekeeponlyelement)
                {
                    // Any non-empty piece in entry 0 counts as content. With a single-space
                    // delimiter and empty text, entry 0 is two empty strings, so nothing is found.
                    // A delimiter such as | stays as piece 0 and counts as content on its own.
                    if (Content.Count > 0)
                    {
                        foreach (String strtemp in Content[0])
                        {
                            if (strtemp != "")
                            {
                                contentfound = true;
                            }
                        }
                    }
                    if (contentfound)
                    {
                        // The warnings go only to the log file, beginning with a blank line, and
                        // quote the first node's raw inner text.
                        Log.LogLine(Log.Lvl.None, "", Log.OutputType.LogFile);
                        Log.LogLine(Log.Lvl.Warning, "xmltv element -" + xn + "- is 'remove/keep' only!", Log.OutputType.LogFile);
                        Log.LogLine(Log.Lvl.Warning, "Irregular " + MdborRex + ".config specification: <" + xn + ">" + tryNodes[0].InnerText + "</" + xn + "> , ignored!!", Log.OutputType.LogFile);
                        Log.LogLine(Log.Lvl.Warning, "Element -" + xn + "- will remain unchanged!", Log.OutputType.LogFile);
                        // A fresh empty dictionary discards every entry, not only entry 0, so no
                        // values are returned for this element.
                        Content = new Dictionary<int, string[]>();
                    }
                }
                return Content;
            }
            private enum removekeeponly
            {
                credits, presenters
            };

        }

        // ===================================================================================
        // MDB Configuration
        // ===================================================================================
        public class MdbConfig
        {

            #region Properties
            public float StarRatingMultiply
            {
                get { return m_starratingmultiply; }
            }
            public float StarRatingSubtract
            {
                get { return m_starratingsubtract; }
            }
            public float StarRatingMax
            {
                get { return m_starratingmax; }
            }
            /// <summary>
            /// MdbSite is null when the config has no &lt;site&gt; element. MdbSiteMovies and
            /// MdbSiteSeries stay null when there is no site text and the matching attribute is
            /// missing.
            /// </summary>
            public string[] MdbSite
            {
                get { return m_mdbsite; }
            }
            public string[] MdbSiteMovies
            {
                get { return m_mdbsitemovies; }
            }
            public string[] MdbSiteSeries
            {
                get { return m_mdbsiteseries; }
            }
            public string XmltvFile
            {
                get { return m_xmltvfile; }
            }

            public string LdbFile
            {
                get { return m_ldbfile; }
            }
            /// <summary>
            /// LdbUpdate is i by default and is replaced by the update attribute of
            /// &lt;ldbfilename&gt;. It is set to an empty string when that element is missing.
            /// </summary>
            public string LdbUpdate
            {
                get { return m_ldbupdate; }
            }
            /// <summary>
            /// ExcludedChannels maps consecutive numbers from 0 to xmltv_id values. After a
            /// successful load it is an empty dictionary rather than null when no channel is
            /// excluded.
            /// </summary>
            public Dictionary<int, string> ExcludedChannels
            {
                get { return m_excludedchannels; }
            }
            public bool Movies2Select
            {
                get { return m_movies2select; }
            }
            public int MovieSelectDuration
            {
                get { return m_movieselectduration; }
            }
            public int MovieSelectMinimum
            {
                get { return m_movieselectminimum; }
            }
            /// <summary>
            /// The array getters return the field arrays themselves, not copies. They stay null
            /// when their source attribute is absent, except where a fallback such as title is set
            /// below.
            /// </summary>
            public string[] MovieSelectContains
            {
                get { return m_movieselectcontains; }
            }
            public string[] MovieSelectMustHave
            {
                get { return m_movieselectmusthave; }
            }
            public string[] MovieSelectOptional
            {
                get { return m_movieselectoptional; }
            }
            public string[] MovieUnselect
            {
                get { return m_movieunselect; }
            }
            public string[] MovieSelectAddIf
            {
                get { return m_movieselectaddif; }
            }

            public bool Series2Select
            {
                get { return m_series2select; }
            }
            public int SerieSelectDuration
            {
                get { return m_serieselectduration; }
            }
            public int SerieSelectMinimum
            {
                get { return m_serieselectminimum; }
            }
            public string[] SerieSelectContains
            {
                get { return m_serieselectcontains; }
            }
            public string[] SerieSelectMustHave
            {
                get { return m_serieselectmusthave; }
            }
            public string[] SerieSelectOptional
            {
                get { return m_serieselectoptional; }
            }
            public string[] SerieUnselect
            {
                get { return m_serieunselect; }
            }
            public string[] SerieSelectAddIf
            {
                get { return m_serieselectaddif; }
            }

            public int MovieMatchMinimum
            {
                get { return m_moviematchminimum; }
            }
            public bool Movies2Match
            {
                get { return m_movies2match; }
            }
            public string[] MovieMatchMust
            {
                get { return m_moviematchmust; }
            }
            public string[] MovieMatchOptional
            {
                get { return m_moviematchoptional; }
            }
            public int SerieMatchMinimum
            {
                get { return m_seriematchminimum; }
            }
            public bool Series2Match
            {
                get { return m_series2match; }
            }
            public string[] SerieMatchMust
            {
                get { return m_seriematchmust; }
            }
            public string[] SerieMatchOptional
            {
                get { return m_seriematchoptional; }
            }
            /// <summary>
            /// Keyed by the site attribute of each episodenum_pattern element; each value holds
            /// that element's pattern strings in written order.
            /// </summary>
            public Dictionary<string,string[]> Episodenum_Pattern
            {
                get { return m_episodenum_pattern; }
            }
            #endregion
            #region Privates
            // Site
            private string[] m_mdbsite;
            /// <summary>
            /// The movies and series arrays may be the same instance as m_mdbsite, when the site
            /// text itself lists the sites.
            /// </summary>
            private string[] m_mdbsitemovies;
            private string[] m_mdbsiteseries;

            // Folders / Files
            private string m_xmltvfile = "";
            private string m_ldbfile = "";
            private string m_ldbupdate = "i";

            /// <summary>
            /// Created only when the settings load, so it is null after a failed load.
            /// </summary>
            private Dictionary<int, string> m_excludedchannels;

            // Selection
            // default settings for attributes and elements
            private int m_movieselectduration = 45;
            /// <summary>
            /// The initial duration and minimum values for selection (45 for movies, 25 for series,
            /// minimum 2) stay in force when an attribute is missing or not an integer.
            /// </summary>
            private int m_movieselectminimum = 2;
            private bool m_movies2select;
            private string[] m_movieselectcontains;
            private string[] m_movieselectmusthave;
            private string[] m_movieselectoptional;
            private string[] m_movieunselect;
            private string[] m_movieselectaddif;

            private int m_serieselectduration = 25;
            private int m_serieselectminimum = 2;
            private bool m_series2select;
            private string[] m_serieselectcontains;
            private string[] m_serieselectmusthave;
            private string[] m_serieselectoptional;
            private string[] m_serieunselect;
            private string[] m_serieselectaddif;

            // Match
            // default settings for attributes and elements
            private int m_moviematchminimum = 2;
            /// <summary>
            /// The match flags are set true when &lt;matchmovie&gt; or &lt;matchserie&gt; is
            /// present and false when it is not.
            /// </summary>
            private bool m_movies2match;
            private string[] m_moviematchmust;
            private string[] m_moviematchoptional;

            private int m_seriematchminimum = 2;
            private bool m_series2match;
            private string[] m_seriematchmust;
            private string[] m_seriematchoptional;

            // Episodenum
            private Dictionary<string, string[]> m_episodenum_pattern;

            // Star rating
            private float m_starratingmultiply = 1.0f;
            /// <summary>
            /// Star-rating defaults (multiply 1, subtract 0, max 10) stay when
            /// &lt;mdb-starrating&gt; or one of its attributes is missing or fails to parse.
            /// </summary>
            private float m_starratingsubtract = 0.0f;
            private float m_starratingmax = 10.0f;

            #endregion

            /// <summary>
            /// xmdbconfig holds the loaded file and Settings its /settings node. pass turns false
            /// on any load or lookup failure and gates all parsing after the checks.
            /// </summary>
            private XmlDocument xmdbconfig = new XmlDocument();
            private XmlNode Settings;
            private bool pass = true;
            /// <summary>
            /// All parsing happens in the constructor. It loads and checks the file, then, only
            /// while pass is still true, creates the RexConfig and reads each settings group in a
            /// fixed order. On a missing or bad file, no field beyond the initialised defaults is
            /// set.
            /// </summary>
            public MdbConfig(string Path)
            {
                // The start banner is logged only when Program.runninggrab is false.
                if (!Program.runninggrab)
                {
                    Log.LogLine(Log.Lvl.Info, "---------------- Starting MDB postprocess -------------------", true, Log.OutputType.All);
                }

                if (File.Exists(Path))
                {
                    try
                    {
                        // A parse failure leaves xmdbconfig empty, so the /settings lookup below
                        // also returns null and logs its own errors as well.
                        xmdbconfig.Load(Path);
                    }
                    catch (Exception Exc)
                    {
                        pass = false;
                        Log.LogLine(Log.Lvl.Error, "Corrupt MDB config file - " + Path, true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Error, Exc.Message, true, Log.OutputType.All);
                    }
                    // The XPath is absolute, so the root element must be named settings.
                    Settings = xmdbconfig.SelectSingleNode("/settings");
                    if (Settings == null)
                    {
                        pass = false;
                        Log.LogLine(Log.Lvl.Error, "MDB config file - " + Path + " - doesn't contain the MDB settings", true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Error, "Check file content!", true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Error, "Cannot run MDB postprocessor", true, Log.OutputType.All);
                    }
                }
                else
                {
                    // only report nonexisting config filename when a mdb tag found
                    bool mdbtagissetup = false;
                    // Each PostProcess entry is stripped of spaces and split on run= and |grab, so
                    // split[1] is the run value: "mdb | run=yes | grab=..." gives yes. The mdb
                    // prefix test uses the entry as written, not the stripped copy.
                    foreach (string strtemp in Program.config.PostProcess)
                    {
                        string[] split = strtemp.Replace(" ", "").Split(new string[] { "run=", "|grab" }, StringSplitOptions.None);
                        string RunCheck = split[1];
                        if (strtemp.StartsWith("mdb"))
                        {
                            // Run values starting with y, or equal to true or on, count as
                            // enabled; matching is case-sensitive.
                            if (RunCheck.StartsWith("y") || RunCheck == "true" || RunCheck == "on")
                            {
                                mdbtagissetup = true;
                            }
                        }
                    }
                    // pass is false for a missing file whether or not mdb is enabled. The flag
                    // only decides whether errors are logged, so a missing file is silent when mdb
                    // is not set to run.
                    pass = false;
                    if (mdbtagissetup)
                    {
                        pass = false;
                        Log.LogLine(Log.Lvl.Error, "MDB config file - " + Path + " - doesn't exist", true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Error, "Check filename and location!", true, Log.OutputType.All);
                        Log.LogLine(Log.Lvl.Error, "Cannot run MDB postprocessor", true, Log.OutputType.All);
                    }
                }

                if (pass)
                {
                    // ===================================================================================
                    // configure the Mdb_rex.xml postprocessor that adds values to xmltv lements
                    // ===================================================================================
                    PostProcess.mdbrex = new RexConfig(Settings);

                    // The RexConfig built just before from the same Settings node is stored in
                    // PostProcess.mdbrex before any MDB field is read. Site text is split on
                    // commas after removing spaces, so imdb, tvdb gives [imdb, tvdb].
                    XmlNode nodesite = Settings.SelectSingleNode("site");
                    if (nodesite != null)
                    {
                        m_mdbsite = nodesite.InnerText.Replace(" ", "").Split(new char[] { ',' });
                        // Non-empty site text is shared: movies and series get the same array
                        // instance. Empty text splits to one empty string, which sends the code to
                        // the movies and series attributes instead.
                        if (m_mdbsite[0] != "")
                        {
                            m_mdbsitemovies = m_mdbsite;
                            m_mdbsiteseries = m_mdbsite;
                        }
                        else
                        {
                            //   site movies="ImDB" series="TVDB25" 
                            XmlAttribute attsite = nodesite.Attributes["movies"];
                            // Each attribute is read on its own, so giving only movies leaves the
                            // series array null.
                            if (attsite != null)
                            {
                                m_mdbsitemovies = attsite.InnerText.Replace(" ", "").Split(new char[] { ',' });
                            }
                            attsite = nodesite.Attributes["series"];
                            if (attsite != null)
                            {
                                m_mdbsiteseries = attsite.InnerText.Replace(" ", "").Split(new char[] { ',' });
                            }
                        }
                    }

                    // -------------------- file names and paths ------------------------
                    // ldbfilename (with path)  

                    XmlNode nodeldb = Settings.SelectSingleNode("ldbfilename");
                    if (nodeldb != null)
                    {
                        // As with the xmltv file name, InnerXml is read and %VAR% references are
                        // expanded.
                        m_ldbfile = Environment.ExpandEnvironmentVariables(nodeldb.InnerXml);
                        // A relative ldb name is resolved against PostProcess.MdbConfigIniLogPath,
                        // not ConfigFolder, then normalised through Uri as in XmltvFileName.
                        if (!System.IO.Path.IsPathRooted(m_ldbfile))
                        {
                            m_ldbfile = System.IO.Path.Combine(PostProcess.MdbConfigIniLogPath, m_ldbfile);
                            Uri uri = new Uri(m_ldbfile);
                            m_ldbfile = uri.LocalPath;
                        }
                        // The update attribute value is taken as written, with no case change or
                        // check.
                        XmlAttribute attldb = nodeldb.Attributes["update"];
                        if (attldb != null)
                        {
                            m_ldbupdate = attldb.InnerText;
                        }
                    }
                    else
                    {
                        // Without <ldbfilename>, the update mode is cleared and m_ldbfile keeps
                        // its empty initial value.
                        m_ldbupdate = "";   // no tag in MDBconfig.xml ?? no ldb update, and no ldbfile in  PostProcessor MDB   
                    }



                    // -------------------- exlude channels -------------------
                    XmlNodeList channellist = Settings.SelectNodes("channel");
                    // The dictionary is created even when there are no channel elements.
                    m_excludedchannels = new Dictionary<int, string>();
                    if (channellist.Count != 0)
                    {
                        int chnlnr = 0;
                        for (int i = 0; i < channellist.Count; i++)
                        {
                            // Only channels whose update attribute is empty are excluded; each
                            // channel needs both update and xmltv_id attributes. Keys count only
                            // excluded channels, so with three channels where only the second has
                            // an empty update, the result is {0: the second's xmltv_id}.
                            if (channellist[i].Attributes["update"].Value.ToLower() == "")
                            {
                                m_excludedchannels.Add(chnlnr, channellist[i].Attributes["xmltv_id"].Value);
                                chnlnr++;
                            }
                        }
                    }

                    XmlNode xnd;
                    XmlNodeList xnl;
                    XmlAttribute xna;

                    // --- medium actions ---
                    string strcandidate = "";
                    // splitcandi holds the comma separator used for every list attribute below.
                    // val is reused for every integer parse.
                    string[] splitcandi = new string[] { "," };
                    int val;
                    // --- movies / selection ---------
                    xnd = Settings.SelectSingleNode("selectmovie");
                    // The presence of <selectmovie> alone turns movie selection on. contains and
                    // unselect are read in both default and custom modes, lower-cased.
                    if (xnd != null)
                    {
                        m_movies2select = true;
                        //   duration="45" minimum="2" contains="...,..." unselect="...,..."
                        //   musthave="title" optional="productiondate,actor,director"
                        //   addif="desc"
                        // ---- attribs ----
                        xna = xnd.Attributes["contains"];
                        if (xna != null)
                        {
                            strcandidate = xna.Value.ToLower();
                            // An empty contains value becomes a single space, so the split gives
                            // [" "] rather than an empty array. unselect has no such step, so an
                            // empty value gives an empty array.
                            if (strcandidate == "") { strcandidate = " "; }
                            m_movieselectcontains = strcandidate.Split(splitcandi, StringSplitOptions.RemoveEmptyEntries);
                        }
                        xna = xnd.Attributes["unselect"];
                        if (xna != null)
                        {
                            strcandidate = xna.Value.ToLower();
                            m_movieunselect = strcandidate.Split(splitcandi, StringSplitOptions.RemoveEmptyEntries);
                        }
                        // overrule if contains/default
                        if (xnd.InnerText.ToLower().Contains("default"))
                        {
                            // When the element text contains default in any case, these fixed
                            // values are used and the duration, minimum, musthave, optional and
                            // addif attributes are ignored; addif stays null.
                            m_movieselectduration = 45;
                            m_moviematchminimum = 2;
                            m_movieselectmusthave = new string[] { "title" };
                            m_movieselectoptional = new string[] { "productiondate", "actor", "director" };
                        }
                        else
                        {
                            // use from XML field
                            xna = xnd.Attributes["duration"];
                            // A missing or non-integer attribute keeps the initial value.
                            // int.TryParse accepts a leading sign and surrounding spaces, so -5 is
                            // taken as written.
                            if (xna != null && int.TryParse(xna.Value, out val))
                            { m_movieselectduration = val; }
                            // minimum
                            xna = xnd.Attributes["minimum"];
                            if (xna != null && int.TryParse(xna.Value, out val))
                            { m_movieselectminimum = val; }
                            //  musthave ============== changes element names to same for match selection        
                            xna = xnd.Attributes["musthave"];
                            if (xna != null)
                            {
                                strcandidate = xna.Value.Replace(" ", "");
                                // Names are split on commas with spaces removed and passed through
                                // element(), so productiondate becomes date and Episode becomes
                                // episode-num. Without the attribute, musthave falls back to
                                // title.
                                m_movieselectmusthave = strcandidate.Split(splitcandi, StringSplitOptions.RemoveEmptyEntries);
                                for (int i = 0; i < m_movieselectmusthave.Length; i++)
                                {
                                    m_movieselectmusthave[i] = element(m_movieselectmusthave[i]);
                                }
                            }
                            else { m_movieselectmusthave = new string[] { "title" }; }
                            //  optional  ============== changes element names to same for match selection
                            xna = xnd.Attributes["optional"];
                            // Unlike musthave, the optional and addif arrays stay null when their
                            // attribute is missing.
                            if (xna != null)
                            {
                                strcandidate = xna.Value.Replace(" ", "");
                                // An empty optional value gives an empty array, not null.
                                m_movieselectoptional = strcandidate.Split(splitcandi, StringSplitOptions.RemoveEmptyEntries);
                                for (int i = 0; i < m_movieselectoptional.Length; i++)
                                {
                                    m_movieselectoptional[i] = element(m_movieselectoptional[i]);
                                }
                            }
                            //  addif ============== changes element names to same for match selection
                            xna = xnd.Attributes["addif"];
                            if (xna != null)
                            {
                                strcandidate = xna.Value.Replace(" ", "");
                                m_movieselectaddif = strcandidate.Split(splitcandi, StringSplitOptions.RemoveEmptyEntries);
                                for (int i = 0; i < m_movieselectaddif.Length; i++)
                                {
                                    m_movieselectaddif[i] = element(m_movieselectaddif[i]);
                                }
                            }
                        }
                    }
                    // --- series / selection ------
                    xnd = Settings.SelectSingleNode("selectserie");
                    // Series selection uses the same steps as movie selection, with default
                    // duration 25 and default optional sub-title and episode-num. The same
                    // empty-contains and null-optional rules apply.
                    if (xnd != null)
                    {
                        // determine series to select
                        m_series2select = true;
                        //   duration="25" minimum="2" contains="...,..." unselect="...,..."
                        //   musthave="title,sub-title" optional="productiondate,episode-num,actor,director"
                        //   addif="desc"
                        xna = xnd.Attributes["contains"];
                        if (xna != null)
                        {
                            strcandidate = xna.Value.ToLower();
                            if (strcandidate == "") { strcandidate = " "; }
                            m_serieselectcontains = strcandidate.Split(splitcandi, StringSplitOptions.RemoveEmptyEntries);
                        }
                        xna = xnd.Attributes["unselect"];
                        if (xna != null)
                        {
                            strcandidate = xna.Value.ToLower();
                            m_serieunselect = strcandidate.Split(splitcandi, StringSplitOptions.RemoveEmptyEntries);
                        }

                        // overrule if contains/default
                        if (xnd.InnerText.ToLower().Contains("default"))
                        {
                            // The default branch here resets the series selection minimum,
                            // alongside duration, musthave and optional.
                            m_serieselectduration = 25;
                            m_serieselectminimum = 2;
                            m_serieselectmusthave = new string[] { "title" };
                            m_serieselectoptional = new string[] { "sub-title", "episode-num" };
                        }
                        else
                        {
                            // use from XML fields
                            xna = xnd.Attributes["duration"];
                            if (xna != null && int.TryParse(xna.Value, out val))
                            { m_serieselectduration = val; }
                            // minimum
                            xna = xnd.Attributes["minimum"];
                            if (xna != null && int.TryParse(xna.Value, out val))
                            { m_serieselectminimum = val; }

                            //  musthave 
                            xna = xnd.Attributes["musthave"];
                            // As for movies, series musthave, optional and addif names go through
                            // element() so selection and matching use the same element names.
                            if (xna != null)
                            {      // change the elements here too for prefab types
                                strcandidate = xna.Value.Replace(" ", "");
                                m_serieselectmusthave = strcandidate.Split(splitcandi, StringSplitOptions.RemoveEmptyEntries);
                                for (int i = 0; i < m_serieselectmusthave.Length; i++)
                                {
                                    m_serieselectmusthave[i] = element(m_serieselectmusthave[i]);
                                }
                            }
                            else { m_serieselectmusthave = new string[] { "title" }; }
                            //  optional
                            xna = xnd.Attributes["optional"];
                            if (xna != null)
                            {      // change the elements here too for prefab types
                                strcandidate = xna.Value.Replace(" ", "");
                                m_serieselectoptional = strcandidate.Split(splitcandi, StringSplitOptions.RemoveEmptyEntries);
                                for (int i = 0; i < m_serieselectoptional.Length; i++)
                                {
                                    m_serieselectoptional[i] = element(m_serieselectoptional[i]);
                                }
                            }
                            //  addif
                            xna = xnd.Attributes["addif"];
                            if (xna != null)
                            {      // change the elements here too for prefab types
                                strcandidate = xna.Value.Replace(" ", "");
                                m_serieselectaddif = strcandidate.Split(splitcandi, StringSplitOptions.RemoveEmptyEntries);
                                for (int i = 0; i < m_serieselectaddif.Length; i++)
                                {
                                    m_serieselectaddif[i] = element(m_serieselectaddif[i]);
                                }
                            }
                        }
                    }

                    // --------- matching -------------
                    xnd = Settings.SelectSingleNode("matchmovie");
                    // Movie matching: default mode sets minimum 2, must title and optional
                    // productiondate, actor, director. Custom mustmatch names go through
                    // element(), but optional names only lose their spaces, so an optional
                    // productiondate stays productiondate rather than date.
                    if (xnd != null)
                    {
                        //  minimum="2" mustmatch="title,director" optional="productiondate,actor"
                        // determine  match movies
                        m_movies2match = true;
                        // overrule if contains/default
                        if (xnd.InnerText.ToLower().Contains("default"))
                        {
                            m_moviematchminimum = 2;
                            m_moviematchmust = new string[] { "title" };
                            m_moviematchoptional = new string[] { "productiondate", "actor", "director" };
                        }
                        else
                        {
                            // use from XML fields
                            xna = xnd.Attributes["minimum"];
                            // The minimum attribute is parsed as for selection; a bad value keeps
                            // the earlier value of the match minimum.
                            if (xna != null && int.TryParse(xna.Value, out val))
                            { m_moviematchminimum = val; }
                            xna = xnd.Attributes["mustmatch"];
                            if (xna != null)
                            {
                                strcandidate = xna.Value.Replace(" ", "");
                                m_moviematchmust = strcandidate.Split(splitcandi, StringSplitOptions.RemoveEmptyEntries);
                                // change the elements here too for prefab types 
                                for (int i = 0; i < m_moviematchmust.Length; i++)
                                {
                                    m_moviematchmust[i] = element(m_moviematchmust[i]);
                                }
                            }
                            else { m_moviematchmust = new string[] { "title" }; }
                            xna = xnd.Attributes["optional"];
                            if (xna != null)
                            {
                                strcandidate = xna.Value.Replace(" ", "");
                                m_moviematchoptional = strcandidate.Split(splitcandi, StringSplitOptions.RemoveEmptyEntries);
                            }
                        }
                    }
                    else { m_movies2match = false; }
                    xnd = Settings.SelectSingleNode("matchserie");
                    // Series matching follows the same rules. Its default must list is title,
                    // sub-title and episode-num, and a custom optional list is again left as
                    // written apart from spaces.
                    if (xnd != null)
                    {
                        m_series2match = true;
                        // overrule if contains/default
                        if (xnd.InnerText.ToLower().Contains("default"))
                        {
                            m_seriematchminimum = 2;
                            m_seriematchmust = new string[] { "title", "sub-title", "episode-num" };
                            m_seriematchoptional = new string[] { "productiondate", "actor", "director" };
                        }
                        else
                        {
                            // use from XML fields
                            xna = xnd.Attributes["minimum"];
                            if (xna != null && int.TryParse(xna.Value, out val))
                            { m_seriematchminimum = val; }
                            xna = xnd.Attributes["mustmatch"];
                            if (xna != null)
                            {
                                strcandidate = xna.Value.Replace(" ", "");
                                m_seriematchmust = strcandidate.Split(splitcandi, StringSplitOptions.RemoveEmptyEntries);
                                // change the elements here too for prefab types 
                                for (int i = 0; i < m_seriematchmust.Length; i++)
                                {
                                    m_seriematchmust[i] = element(m_seriematchmust[i]);
                                }
                            }
                            else { m_seriematchmust = new string[] { "title" }; }
                            xna = xnd.Attributes["optional"];
                            if (xna != null)
                            {      // leave the optional elements as they are
                                strcandidate = xna.Value.Replace(" ", "");
                                m_seriematchoptional = strcandidate.Split(splitcandi, StringSplitOptions.RemoveEmptyEntries);
                            }
                        }
                    }
                    else { m_series2match = false; }



                    // ---------------- Special processing -----------------
                    // ----  episode nummerings (plugin - site specific) but possibly usefull gernally
                    xnl = Settings.SelectNodes("episodenum_pattern");
                    // The dictionary is created even when no pattern element exists, so after a
                    // successful load the property is empty rather than null.
                    m_episodenum_pattern = new Dictionary<string, string[]>();
                    if (xnl.Count != 0)
                    {
                        string strsite = "";
                        string[] episodenum_pattern = null;
                        // Each element needs a site attribute, and a second element for the same
                        // site makes Dictionary.Add throw ArgumentException.
                        foreach (XmlNode xn in xnl)
                        {
                            strsite = xn.Attributes["site"].InnerText;
                            // get the pattern strings
                            //<episodenum_pattern site = "nlTvGidsTvGidsdotnl">" ^(\d+)(?:[\.|\/](\d+))?(?:[\.|\/](\d+))?$","^(\d+?)[\/\-]?(?:(\d+)[\/\-])?(\d+)?$","(\d.*)"</episodenum_pattern>
                            string picknode = xn.InnerText.Trim(new char[] { '"' });
                            // The text loses its outer double quotes and is split on "," or "" or
                            // " " between patterns: "a","b" becomes a","b and then [a, b]. Spaces
                            // inside the quotes stay part of the pattern.
                            string[] splitnsep = new string[] { "\",\"", "\"\"", "\" \"" };

                            episodenum_pattern = picknode.Split(splitnsep, StringSplitOptions.None);
                            // Patterns are stored as text; no regular expression is compiled or
                            // checked here.
                            m_episodenum_pattern.Add(strsite, episodenum_pattern);
                        }
                    }



                    // -----   (star-)rating
                    xnd = Settings.SelectSingleNode("mdb-starrating");
                    // Each of subtract, multiply and max replaces its default only when it parses.
                    // NumberStyles.AllowDecimalPoint with the current culture accepts digits and
                    // that culture's decimal separator but no sign or group separator, so -1 is
                    // rejected and the default kept. On a culture that uses a comma, 0.5 fails and
                    // 0,5 parses.
                    if (xnd != null)
                    {
                        xna = xnd.Attributes["subtract"];
                        float val1;
                        if (xna != null)
                        {
                            strcandidate = xna.Value.Replace(" ", "");
                            if (float.TryParse(strcandidate, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out val1))
                            {
                                m_starratingsubtract = val1;
                            }
                        }
                        xna = xnd.Attributes["multiply"];
                        if (xna != null)
                        {
                            strcandidate = xna.Value.Replace(" ", "");
                            if (float.TryParse(strcandidate, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out val1))
                            {
                                m_starratingmultiply = val1;
                            }
                        }
                        xna = xnd.Attributes["max"];
                        if (xna != null)
                        {
                            strcandidate = xna.Value.Replace(" ", "");
                            if (float.TryParse(strcandidate, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out val1))
                            {
                                m_starratingmax = val1;
                            }
                        }
                    }


                }
            }
            /// <summary>
            /// Maps an element name from the config onto the name used for selection and matching,
            /// by substring tests on the lower-cased name. Text containing subtitle (except exactly
            /// subtitles) gives sub-title, any name with date gives date, and any name with episode
            /// gives episode-num.
            /// </summary>
            public string element(string candidate)
            {
                string retelm = candidate;
                candidate = candidate.ToLower();

                // The tests run in sequence and later ones win, so subtitle_date ends as date.
                // sub-title contains no subtitle and is returned unchanged.
                if (candidate.Contains("subtitle") && candidate != "subtitles")
                { retelm = "sub-title"; }

                if (candidate.Contains("date"))
                { retelm = "date"; }

                if (candidate.Contains("episode"))
                { retelm = "episode-num"; }

                // A name that matches no test comes back in its original case, since only the copy
                // used for the tests was lower-cased.
                return retelm;
            }
        }

        // ===================================================================================
        // MDB Site Ini File Configuration
        // ===================================================================================
        public partial class MdbIni
        {
            /// <summary>
            /// Header is created in the constructor. The plain fields from here to the Properties
            /// region have no initialisers and start null, zero or false.
            /// </summary>
            private SiteIniHeader Header;
            private string m_siteurl;
            private string m_mdbinitype;
            private System.Globalization.CultureInfo m_cultureinfo;
            private int m_stringmatch;
            private bool addscope;
            private string m_episodesystem;
            private string[] m_urlprimarysearch;
            private string[] m_urlprimarysearchheaders;
            private Dictionary<int, string[]> m_mdbshowid;
            private string[] m_urlmdbp1;
            private string[] m_urlmdbp2;
            private string[] m_urlmdbp3;
            private string[] m_urlmdbp4;
            private string[] m_urlmdbp5;
            private string[] m_urlmdbp6;
            private string[] m_urlmdbp7;
            private string[] m_urlmdbp8;
            private string[] m_urlmdbheaders;
            private Dictionary<int, string[]> m_mdbvariableelement;
            private Dictionary<string, List<int>> m_scopelist;

            #region Properties
            public string SiteUrl
            {
                get { return m_siteurl; }
            }
            public string MdbIniType
            {
                get { return m_mdbinitype; }
            }
            public System.Globalization.CultureInfo CultureInfo
            {
                get { return m_cultureinfo; }
            }
            /// <summary>
            /// Encoder returns the two-slot array itself, so writing a slot through the getter
            /// changes this instance's encoders. Slot 0 starts as UTF-8 and slot 1 as null.
            /// </summary>
            public Encoding[] Encoder
            {
                get { return m_encoder; }
            }
            /// <summary>
            /// StringMatch is the only property here with a setter.
            /// </summary>
            public int StringMatch
            {
                get { return m_stringmatch; }
                set { m_stringmatch = value; }
            }
            public string EpisodeSystem
            {
                get { return m_episodesystem; }
            }
            public string[] UrlPrimarySearch
            {
                get { return m_urlprimarysearch; }
            }
            public string[] UrlPrimarySearchHeaders
            {
                get { return m_urlprimarysearchheaders; }
            }
            /// <summary>
            /// The Dict_ dictionaries, Mdb and Operations are backed by fields initialised at
            /// declaration, so they are non-null as soon as an instance exists.
            /// </summary>
            public Dictionary<int, string[]> Dict_UrlPrimarySearchHeaders
            {
                get { return m_dict_urlprimarysearchheaders; }
            }
            public Dictionary<int, string[]> MdbShowId
            {
                get { return m_mdbshowid; }
            }
            public string[] UrlMdbP1
            {
                get { return m_urlmdbp1; }
            }
            public string[] UrlMdbP2
            {
                get { return m_urlmdbp2; }
            }
            public string[] UrlMdbP3
            {
                get { return m_urlmdbp3; }
            }
            public string[] UrlMdbP4
            {
                get { return m_urlmdbp4; }
            }
            public string[] UrlMdbP5
            {
                get { return m_urlmdbp5; }
            }
            public string[] UrlMdbP6
            {
                get { return m_urlmdbp6; }
            }
            public string[] UrlMdbP7
            {
                get { return m_urlmdbp7; }
            }
            public string[] UrlMdbP8
            {
                get { return m_urlmdbp8; }
            }
            public string[] UrlMdbHeaders
            {
                get { return m_urlmdbheaders; }
            }
            public Dictionary<int, string[]> Dict_UrlMdbHeaders
            {
                get { return m_dict_urlmdbheaders; }
            }
            public IMdbElements<Dictionary<int, string[]>> Mdb
            {
                get { return m_mdbScrub; }
            }
            public Dictionary<int, string[]> MdbVariable_Element
            {
                get { return m_mdbvariableelement; }
            }
            public Dictionary<int, string> Operations
            {
                get { return m_operations; }
            }
            public Dictionary<string, List<int>> ScopeList
            {
                get { return m_scopelist; }
            }
            #endregion Properties

            // ------------ functions to patch bad lines and evaluate scopes for Mdb ------------
            private string PatchedIniLine(string oldline)
            {
                // regular patch
                //    {show_id}={tvdb_id}-s$1e$2  will become  {mdb_show_id}={tvdb_id}-s$1e$2
                string line4evaluation;
                // Both patterns use a negative lookbehind, so show_id and episode_id get the mdb_
                // prefix only where it is missing. A line that already says mdb_show_id is not
                // turned into mdb_mdb_show_id. Show ids are rewritten before episode ids, through
                // Scrub in regex replace mode.
                line4evaluation = Scrub.IndicesAndRegexOperations(oldline, @"(?<!mdb_)show_id", "mdb_show_id", Scrub.eType.type_regex, Scrub.eMode.mode_replace, false);
                line4evaluation = Scrub.IndicesAndRegexOperations(line4evaluation, @"(?<!mdb_)episode_id", "mdb_episode_id", Scrub.eType.type_regex, Scrub.eMode.mode_replace, false);
                return line4evaluation;
            }
            /// <summary>
            /// Sorts operation keys into scope lists by the text the regex captures after scope=,
            /// which runs lazily up to the first closing parenthesis or whitespace.
            /// </summary>
            public Dictionary<string, List<int>> EvaluateScopes(Dictionary<int, string> ops)
            {
                //    {prime=web(....)|scope=primarysearch[...]
                //    {Match=jmatch(.....)|scope=match[...]
                //    {urlicon=http://thetvdb.com/banners/_cache/posters/$(mdb_show_id_tvdb)-1.jpg|scope=getelements0[1~3%1] 
                //        scope = primarysearch, match, getelements, or none
                // make a dictionary of all scopes (scope lists)
                Dictionary<string, List<int>> scopes = new Dictionary<string, List<int>>();
                string scope;
                // scope lists
                List<int> primarysearch = new List<int>();
                List<int> match = new List<int>();
                List<int> getelements = new List<int>();
                List<int> noscope = new List<int>();
                foreach (KeyValuePair<int, string> opcand in ops)
                {
                    scope = Scrub.IndicesAndRegexOperations(opcand.Value, @"scope=(.+?)(?:\)|\s)", "", Scrub.eType.type_regex, Scrub.eMode.mode_substring, false);
                    // Only the exact names primarysearch, match and getelements are filed. An
                    // empty result goes to noscope. Any other value, such as getelements0[1~3%1],
                    // is skipped.
                    switch (scope)
                    {
                        case "primarysearch":
                            primarysearch.Add(opcand.Key);
                            break;
                        case "match":
                            match.Add(opcand.Key);
                            break;
                        case "getelements":
                            getelements.Add(opcand.Key);
                            break;
                        case "":
                            noscope.Add(opcand.Key);
                            break;
                        default:
                            break; // ignore, meant for other purpose (e.g. getelement0 or etc) for postprocessing
                    }
                }
                // All four keys are added on every call, even with empty lists, so the result can
                // be indexed by primarysearch, match, getelements or noscope without a key check.
                // Keys in each list follow the enumeration order of ops.
                scopes.Add("primarysearch", primarysearch);
                scopes.Add("match", match);
                scopes.Add("getelements", getelements);
                scopes.Add("noscope", noscope);
                return scopes;
            }

            // -------------------------------------- error protected stuff ---------------------------------------
            private Encoding[] m_encoder = new Encoding[2];
            /// <summary>
            /// These fields are built at declaration, before the constructor body runs, and the
            /// getters for them hand out these same instances.
            /// </summary>
            private Dictionary<int, string[]> m_dict_urlprimarysearchheaders = new Dictionary<int, string[]>();
            private Dictionary<int, string[]> m_dict_urlmdbheaders = new Dictionary<int, string[]>();
            private RW_IniMdbElements m_mdbScrub = new RW_IniMdbElements();
            private Dictionary<int, string> m_operations = new Dictionary<int, string>();

            /// <summary>
            /// Sets only the defaults. Slot 0 of the encoder array gets UTF-8 and slot 1 stays
            /// null. The culture becomes the invariant culture, since CultureInfo is built from an
            /// empty name. A new SiteIniHeader is created.
            /// </summary>
            public MdbIni()
            {
                // default encoder used, when not switched by the site ini file
                m_encoder[0] = Encoding.GetEncoding("utf-8");

                // initialise the CultureInfo
                m_cultureinfo = new System.Globalization.CultureInfo("");
                Header = new SiteIniHeader();
            }
        }
    }
}
