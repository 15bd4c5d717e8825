/*
 * Turns the MDB post-process XML configuration into read-only settings and defines helpers around
 * it. The MdbConfig constructor does all the work in one pass: it loads the file and finds the
 * settings node. Only if both succeed, tracked by the pass flag, does it build a RexConfig from
 * that node and fill the site, local database, channel exclusion, select, match and star-rating
 * fields, keeping field defaults for anything absent or unparsable. Name lists are normalised
 * through element. RexConfig.ElementContent splits node text into a name plus literal and brace
 * pieces, and MdbIni is a container whose constructor only sets an encoder and a culture.
 */
namespace LorveTro
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.IO;
    using System.Xml;
    using System.Globalization;

    partial class PostProcess
    {
        public partial class RexConfig
        {
            /// <summary>
            /// Turns each node in tryNodes into a string array keyed by its position in the list
            /// (0, 1, 2...). Element 0 is the value of the attribute named by argumenttype, or ""
            /// when the node lacks it. The elements after it are the node text split into quoted
            /// literals and brace groups, each keeping its quotes or braces. An empty node list
            /// gives an empty dictionary. Example with attribute value title and text 'a'{b}: the
            /// result is title, 'a', {b}, traced below.
            /// </summary>
            private Dictionary<int, string[]> ElementContent(XmlNodeList tryNodes, string argumenttype)
            {
                Dictionary<int, string[]> elementContainer = new Dictionary<int, string[]>();
                //
                if (tryNodes.Count != 0)
                {
                    int j = 0;
                    // For each node, the two-character sequences backslash-n, -t, -r and -b become
                    // real control characters. Escaped quote and braces become the words sreal,
                    // lreal and rreal so the split cannot see them; they are not turned back here,
                    // so returned pieces still contain these words. Every brace then gets a marker
                    // word on its inner side, e.g. {b} becomes {lcurlbrcurl}, so the brace group
                    // survives the split as one piece.
                    foreach (XmlNode n in tryNodes)
                    {
                        // (re-establish) control characters and control commands
                        string rawvalue = n.InnerText.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\r", "\r").Replace("\\b", "\b");
                        // (re-establish) special characters
                        rawvalue = rawvalue.Replace(@"\'", "sreal").Replace(@"\{", "lreal").Replace(@"\}", "rreal");
                        //
                        // handle {'}, {,}, {'}-{'} to be '<{>\',\{<}><{>,\}<}><{>'<}>-<{>'<}>
                        rawvalue = rawvalue.Replace("{", "{lcurl").Replace("}", "rcurl}");
                        // Empty text becomes a single space so the split still yields a text
                        // piece; that piece is cleared to "" again after the split.
                        if (rawvalue == "")
                        {
                            rawvalue = " ";
                        }
                        //
                        string argumentname = " ";      // the name of the variable to be replaced initialized to empty
                        // Without the attribute the name stays a single space, which survives the
                        // split as piece 0 and is then cleared to "". An attribute with an empty
                        // value puts nothing before the joining quote, so piece 0 is then the
                        // first text piece instead.
                        if (n.Attributes[argumenttype] != null)
                        {
                            argumentname = n.Attributes[argumenttype].Value;
                        }
                        // split the string using {,} and ' delimeter
                        // first put delimeter around non-variable elements - everything not in {}
                        // however there could be the ' characters
                        int pos = 0;
                        // sig is true while outside a quoted literal. The loop marks each quote
                        // with ?!? on its inner side: an opening quote gets it after, a closing
                        // quote before, so 'a' becomes '?!?a?!?'. The split removes the quotes
                        // themselves, and the markers turn back into quotes afterwards, keeping
                        // each literal whole with its quotes.
                        bool sig = true;
                        while (pos != -1)
                        {
                            pos = rawvalue.IndexOf("'", pos);
                            if (pos != -1)
                            {
                                if (sig)
                                {
                                    sig = false;
                                    // Inserting behind the quote at pos leaves pos+3 on the last
                                    // inserted question mark, so the next search starts past this
                                    // quote.
                                    rawvalue = rawvalue.Insert(pos+1, "?!?");
                                    pos = pos + 3;
                                }
                                else
                                {
                                    sig = true;
                                    // Inserting before the quote moves it to pos+3, so pos+4
                                    // resumes just after it.
                                    rawvalue = rawvalue.Insert(pos, "?!?");
                                    pos = pos + 4;
                                }
                            }
                        }
                        // The name is joined with a quote so it splits off as its own first piece.
                        // Trace for name title and text 'a'{b}: the string is
                        // title''?!?a?!?'{lcurlbrcurl}, which splits into title, ?!?a?!? and
                        // lcurlbrcurl.
                        rawvalue = argumentname + "'" + rawvalue;
                        // RemoveEmptyEntries drops the empty strings between adjacent delimiters,
                        // such as the one between the two quotes in the trace. With a non-empty
                        // name and non-empty text there are at least two pieces for the checks
                        // that follow.
                        string[] exp = rawvalue.Split(new char[] { '\'', '{', '}' }, StringSplitOptions.RemoveEmptyEntries);
                        // A lone space here means the node had no argumenttype attribute.
                        if (exp[0] == " ")
                        {
                            exp[0] = "";        // remove leading spaces
                        }
                        // A lone space here comes from empty node text.
                        if (exp[1] == " ")
                        {
                            exp[1] = "";        // remove leading spaces
                        }
                        //
                        // adjust special characters
                        pos = 0;
                        // Turns the markers back: ?!? into a quote, lcurl into { and rcurl into },
                        // which finishes the trace as title, 'a', {b}. Writing into exp while
                        // enumerating it only changes array elements, which a foreach over an
                        // array tolerates.
                        foreach (string c in exp)
                        {
                            exp[pos] = c.Replace("?!?", "'").Replace("lcurl", "{").Replace("rcurl", "}");
                            pos++;
                        }
                        // Keys follow node order from 0, so Add never meets a duplicate key.
                        elementContainer.Add(j, exp);
                        j++;
                    }
                }
                return elementContainer;
            }

        }

        /// <summary>
        /// Holds the configuration for the XMLTV / MDB database option, reads the config file from disk
        /// </summary>
        public class MdbConfig
        {
            /// <summary>
            /// Site lists parsed from the site node's text or from its movies and series
            /// attributes; all three stay null when there is no site node.
            /// </summary>
            string[] m_mdbsite;
            string[] m_mdbsitemovies;
            string[] m_mdbsiteseries;
            //
            #region MDB Update and cleanout
            string m_xmltvfile = "";
            /// <summary>
            /// Stays empty when the settings have no ldbfilename node; a bare file name gets
            /// MdbConfigIniLogPath put in front.
            /// </summary>
            string m_ldbfile = "";
            /// <summary>
            /// Keeps "i" when ldbfilename exists without an update attribute, and is set to "" when
            /// there is no ldbfilename node at all.
            /// </summary>
            string m_ldbupdate = "i";
            /// <summary>
            /// Channels whose update attribute is empty, keyed 0, 1, 2... in document order.
            /// </summary>
            Dictionary<int, string> m_excludedchannels;
            #endregion
            //
            #region MDB Inclusion / Exclusion config
            bool m_movies2select = false;
            /// <summary>
            /// These defaults stay when selectmovie is absent or its attributes are missing or not
            /// whole numbers.
            /// </summary>
            int m_movieselectduration = 60;
            int m_movieselectminimum = 2;
            /// <summary>
            /// The movie list fields stay null unless their attribute exists, except the must-have
            /// list, which becomes title when selectmovie is present without musthave.
            /// </summary>
            string[] m_movieselectcontains;
            string[] m_movieselectmusthave;
            string[] m_movieselectoptional;
            string[] m_movieunselect;
            string[] m_movieselectaddif;
            //
            bool m_series2select = false;
            /// <summary>
            /// Series selection uses the same rules as movie selection, with a shorter default
            /// duration.
            /// </summary>
            int m_serieselectduration = 30;
            int m_serieselectminimum = 2;
            string[] m_serieselectcontains;
            string[] m_serieselectmusthave;
            string[] m_serieselectoptional;
            string[] m_serieunselect;
            string[] m_serieselectaddif;
            #endregion
            //
            #region MDB Matching only config
            bool m_movies2match = false;
            /// <summary>
            /// When matchmovie is present, the must list falls back to title; the optional list
            /// stays null without its attribute.
            /// </summary>
            int m_moviematchminimum = 2;
            string[] m_moviematchmust;
            string[] m_moviematchoptional;
            //
            bool m_series2match = false;
            int m_seriematchminimum = 2;
            string[] m_seriematchmust;
            string[] m_seriematchoptional;
            #endregion
            //
            #region MdbRating
            float m_starratingsubtract = 0;
            /// <summary>
            /// Defaults of subtract 0, multiply 1 and max 10 stay when mdb-starrating or an
            /// attribute is missing or does not parse.
            /// </summary>
            float m_starratingmultiply = 1;
            float m_starratingmax = 10;
            #endregion
            //
            public float StarRatingMultiply
            {
                // Every getter returns the field itself; arrays and dictionaries are the live
                // objects, not copies, so a caller that changes an element changes the
                // configuration.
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

            public string[] MdbSite
            {
                get { return m_mdbsite; }
            }
            /// <summary>
            /// When the site text holds a list, MdbSiteMovies and MdbSiteSeries return the very
            /// same array as MdbSite.
            /// </summary>
            public string[] MdbSiteMovies
            {
                get { return m_mdbsitemovies; }
            }
            public string[] MdbSiteSeries
            {
                get { return m_mdbsiteseries; }
            }

            // xmltv file and location
            public string XmltvFile
            {
                get { return m_xmltvfile; }
            }
            public string LdbFile
            {
                get { return m_ldbfile; }
            }
            public string LdbUpdate
            {
                get { return m_ldbupdate; }
            }
            /// <summary>
            /// Created only when parsing runs, so it is null if the constructor found no usable
            /// config.
            /// </summary>
            public Dictionary<int, string> ExcludedChannels
            {
                get { return m_excludedchannels; }
            }

            // lists for inclusion / exclusions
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
            //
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
            //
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
            //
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
            //
            XmlDocument xmdbconfig = new XmlDocument();
            /// <summary>
            /// Settings is the root settings node. pass turns false when the file is missing, fails
            /// to load or lacks that node, and when false it blocks all parsing below.
            /// </summary>
            XmlNode Settings;
            bool pass = true;
            /// <summary>
            /// Shared logger taken from Program when the object is created.
            /// </summary>
            Utils utils = LorveTro.Program.utils;
            //
            #region MdbConfig constructor
            /// <summary>
            /// This is the constructor for the MDBConfig class. This class reads the configuration file
            /// for the post-process and stores the information.
            /// </summary>
            /// <param name="Path">Path and filename to the config file for the MDB</param>
            public MdbConfig(string Path)
            {
                // The heading is printed only when Program.runninggrab is false.
                if (!Program.runninggrab)   // don't write headings as this is done by the MDB class
                {
                    Console.WriteLine("\n\n---------------- Starting MDB postprocess -------------------\n");
                }
                if (File.Exists(Path))
                {
                    try
                    {
                        // A load failure is caught and logged, and execution carries on to the
                        // settings lookup, which never sets pass back to true.
                        xmdbconfig.Load(Path);
                    }
                    catch (Exception ex)
                    {
                        pass = false;
                        utils.Log("\nCorrupt MDB config file - " + Path);
                        utils.Log("\n" + ex.Message);
                        Console.WriteLine("\nCorrupt MDB config file - " + Path + "\n");
                    }
                    //
                    Settings = xmdbconfig.SelectSingleNode("//settings");
                    // The //settings query finds the first settings element at any depth of the
                    // document.
                    if (Settings == null)
                    {
                        pass = false;
                        utils.Log("\nMDB config file - " + Path + " - doesn't contain the MDB settings");
                        utils.Log("Check file content!");
                        utils.Log("Cannot run MDB postprocessor");
                        //
                        Console.WriteLine("\nMDB config file - " + Path + "\n - doesn't contain the MDB settings\n");
                        Console.WriteLine("Cannot run MDB postprocessor");
                    }
                }
                else
                {   // if there is an MDB runset entry but config file doesn't exist - give message
                    bool runset = false;    // a mdb runset is available
                    // Each PostProcess entry has its spaces removed and is split on run= and
                    // |grab, and piece 1 is the run value. Every entry is split, not only the mdb
                    // one, so each needs one of those markers for piece 1 to exist. Example: mdb
                    // run=yes |grab becomes mdbrun=yes|grab, splits into mdb, yes and "", and pr
                    // is yes.
                    foreach (string pp in Program.config.PostProcess)
                    {
                        string pr = pp.Replace(" ", "").Split(new string[] { "run=", "|grab" }, StringSplitOptions.None)[1];
                        // The mdb test looks at the entry as written, spaces included.
                        if (pp.StartsWith("mdb"))    // found the MDB entry
                        {
                            // A value starting with y, or exactly true or on, counts as enabled;
                            // the comparisons are case-sensitive.
                            if (pr.StartsWith("y") || pr == "true" || pr == "on")
                            {
                                runset = true;
                            }
                        }
                    }
                    // A missing file always stops processing; the messages appear only when an
                    // enabled mdb entry exists, so otherwise the constructor ends without output.
                    pass = false;
                    if (runset)
                    {
                        pass = false;
                        utils.Log("\nMDB config file - " + Path + " - doesn't exist");
                        utils.Log("Check filename and location!");
                        utils.Log("Cannot run MDB postprocessor");
                        //
                        Console.WriteLine("\nMDB config file - " + Path + " - doesn't exist\n");
                        Console.WriteLine("Cannot run MDB postprocessor");
                    }
                }
                //
                // processing the config file
                if (pass)
                {
                    #region Setup RexConfig class
                    // RexConfig receives the same settings node and is stored in mdbrex before any
                    // other setting is read.
                    mdbrex = new PostProcess.RexConfig(Settings);
                    #endregion
                    //
                    #region MdbSite settings
                    string setContent = "";
                    // splitter serves every list attribute below, and setContent is reused as
                    // scratch for each attribute.
                    string[] splitter = new string[] { "," };
                    XmlNode X = Settings.SelectSingleNode("site");
                    if (X != null)
                    {
                        // Spaces are removed before splitting, so "a, b" yields a and b. Empty
                        // text splits into a single empty string, which sends control to the
                        // attributes instead.
                        m_mdbsite = X.InnerText.Replace(" ", "").Split(new char[] { ',' });
                        if (m_mdbsite[0] != "")
                        {
                            // Both the movie and series lists now refer to the same array as
                            // m_mdbsite.
                            m_mdbsitemovies = m_mdbsite;
                            m_mdbsiteseries = m_mdbsite;
                        }
                        else
                        {
                            // Either attribute may be missing, leaving that list null.
                            XmlAttribute A = X.Attributes["movies"];
                            if (A != null)
                            {
                                m_mdbsitemovies = A.InnerText.Replace(" ", "").Split(new char[] { ',' });
                            }
                            A = X.Attributes["series"];
                            if (A != null)
                            {
                                m_mdbsiteseries = A.InnerText.Replace(" ", "").Split(new char[] { ',' });
                            }
                        }
                    }
                    #endregion
                    //
                    #region MDB Update and cleanout
                    X = Settings.SelectSingleNode("ldbfilename");
                    if (X != null)
                    {
                        m_ldbfile = X.InnerText;
                        // GetDirectoryName returns "" for a bare file name such as mdb.xml, which
                        // then gets MdbConfigIniLogPath concatenated in front as is.
                        if (System.IO.Path.GetDirectoryName(m_ldbfile) == "")
                        {
                            m_ldbfile = MdbConfigIniLogPath + m_ldbfile;
                        }
                        XmlAttribute A = X.Attributes["update"];
                        if (A != null)
                        {
                            m_ldbupdate = A.InnerText;
                        }
                    }
                    else
                    {
                        // Without ldbfilename both the file name and the update mode are empty.
                        m_ldbupdate = "";
                    }
                    // excluded channel list
                    XmlNodeList n = Settings.SelectNodes("channel");
                    // The dictionary is created here even when there are no channel nodes, so an
                    // empty list means no exclusions.
                    m_excludedchannels = new Dictionary<int, string>();
                    if (n.Count != 0)
                    {
                        int j = 0;
                        for (int i = 0; i < n.Count; i++)
                        {
                            // Every channel node must carry an update attribute, since its Value
                            // is read without a null check. Only an empty value excludes the
                            // channel, and that node must then also carry xmltv_id.
                            string temp = n[i].Attributes["update"].Value.ToLower();
                            if (temp == "")    // take this channel out
                            {
                                m_excludedchannels.Add(j, n[i].Attributes["xmltv_id"].Value);
                                j++;
                            }
                        }
                    }
                    #endregion
                    //
                    #region MDB Selectmovie setup
                    X = Settings.SelectSingleNode("selectmovie");
                    if (X != null)
                    {
                        // The presence of selectmovie alone turns movie selection on.
                        m_movies2select = true;
                        XmlAttribute A = X.Attributes["duration"];
                        int temp;
                        if (A != null)
                        {
                            // A failed TryParse keeps the default, e.g. duration="90min" leaves
                            // 60.
                            if (Int32.TryParse(A.Value, out temp))
                            {
                                m_movieselectduration = temp;
                            }
                        }
                        // The attribute read here is named minumum, while the match sections read
                        // minimum.
                        A = X.Attributes["minumum"];
                        if (A != null)
                        {
                            if (Int32.TryParse(A.Value, out temp))
                            {
                                m_movieselectminimum = temp;
                            }
                        }
                        A = X.Attributes["contains"];
                        if (A != null)
                        {
                            // contains is only lowercased, not stripped of spaces, so "a, b" gives
                            // a and " b". An empty value becomes one space, so the list is a
                            // single " " entry rather than empty.
                            setContent = A.Value.ToLower();
                            if (setContent == "")
                            {
                                setContent = " ";
                            }
                            m_movieselectcontains = setContent.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                        }
                        A = X.Attributes["unselect"];
                        if (A != null)
                        {
                            // An empty unselect value gives an empty array, not null.
                            setContent = A.Value.ToLower();
                            m_movieunselect = setContent.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                        }
                        A = X.Attributes["musthave"];
                        if (A != null)
                        {
                            // Names lose all spaces and each goes through element, so "Sub Title,
                            // episode" becomes sub-title and episode-num.
                            setContent = A.Value.Replace(" ", "");
                            m_movieselectmusthave = setContent.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < m_movieselectmusthave.Length; i++)
                            {
                                m_movieselectmusthave[i] = element(m_movieselectmusthave[i]);
                            }
                        }
                        else
                        {
                            // Without musthave, the title alone is required.
                            m_movieselectmusthave = new string[] { "title" };
                        }
                        A = X.Attributes["optional"];
                        if (A != null)
                        {
                            // optional and addif get the same normalisation as musthave but stay
                            // null when absent.
                            setContent = A.Value.Replace(" ", "");
                            m_movieselectoptional = setContent.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < m_movieselectoptional.Length; i++)
                            {
                                m_movieselectoptional[i] = element(m_movieselectoptional[i]);
                            }
                        }
                        A = X.Attributes["addif"];
                        if (A != null)
                        {
                            setContent = A.Value.Replace(" ", "");
                            m_movieselectaddif = setContent.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < m_movieselectaddif.Length; i++)
                            {
                                m_movieselectaddif[i] = element(m_movieselectaddif[i]);
                            }
                        }
                    }
                    #endregion
                    //
                    #region MDB Selectserie setup
                    X = Settings.SelectSingleNode("selectserie");
                    // Same parsing as selectmovie, written into the series fields, with defaults
                    // of 30 for duration and 2 for the minimum.
                    if (X != null)
                    {
                        m_series2select = true;
                        XmlAttribute A = X.Attributes["duration"];
                        int temp;
                        if (A != null)
                        {
                            if (Int32.TryParse(A.Value, out temp))
                            {
                                m_serieselectduration = temp;
                            }
                        }
                        // The same minumum spelling as in the movie section is read here.
                        A = X.Attributes["minumum"];
                        if (A != null)
                        {
                            if (Int32.TryParse(A.Value, out temp))
                            {
                                m_serieselectminimum = temp;
                            }
                        }
                        A = X.Attributes["contains"];
                        if (A != null)
                        {
                            // As for movies, an empty contains value yields a single " " entry and
                            // spaces after commas are kept.
                            setContent = A.Value.ToLower();
                            if (setContent == "")
                            {
                                setContent = " ";
                            }
                            m_serieselectcontains = setContent.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                        }
                        A = X.Attributes["unselect"];
                        if (A != null)
                        {
                            setContent = A.Value.ToLower();
                            m_serieunselect = setContent.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                        }
                        A = X.Attributes["musthave"];
                        if (A != null)
                        {
                            setContent = A.Value.Replace(" ", "");
                            m_serieselectmusthave = setContent.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < m_serieselectmusthave.Length; i++)
                            {
                                m_serieselectmusthave[i] = element(m_serieselectmusthave[i]);
                            }
                        }
                        else
                        {
                            m_serieselectmusthave = new string[] { "title" };
                        }
                        A = X.Attributes["optional"];
                        if (A != null)
                        {
                            setContent = A.Value.Replace(" ", "");
                            m_serieselectoptional = setContent.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < m_serieselectoptional.Length; i++)
                            {
                                m_serieselectoptional[i] = element(m_serieselectoptional[i]);
                            }
                        }
                        A = X.Attributes["addif"];
                        if (A != null)
                        {
                            setContent = A.Value.Replace(" ", "");
                            m_serieselectaddif = setContent.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < m_serieselectaddif.Length; i++)
                            {
                                m_serieselectaddif[i] = element(m_serieselectaddif[i]);
                            }
                        }
                    }
                    #endregion
                    //
                    #region Movie Match setup
                    X = Settings.SelectSingleNode("matchmovie");
                    // The presence of matchmovie turns movie matching on; its absence sets it to
                    // false explicitly.
                    if (X != null)
                    {
                        m_movies2match = true;
                        // Here the attribute is spelled minimum.
                        XmlAttribute A = X.Attributes["minimum"];
                        int temp;
                        if (A != null)
                        {
                            if (Int32.TryParse(A.Value, out temp))
                            {
                                m_moviematchminimum = temp;
                            }
                        }
                        A = X.Attributes["mustmatch"];
                        if (A != null)
                        {
                            // mustmatch names go through element; without the attribute the list
                            // is just title.
                            setContent = A.Value.Replace(" ", "");
                            m_moviematchmust = setContent.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < m_moviematchmust.Length; i++)
                            {
                                m_moviematchmust[i] = element(m_moviematchmust[i]);
                            }
                        }
                        else
                        {
                            m_moviematchmust = new string[] { "title" };
                        }
                        A = X.Attributes["optional"];
                        if (A != null)
                        {
                            // optional names lose their spaces but are not passed through element,
                            // so they keep the spelling used in the file.
                            setContent = A.Value.Replace(" ", "");
                            m_moviematchoptional = setContent.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                        }
                    }
                    else
                    {
                        m_movies2match = false;
                    }
                    #endregion
                    //
                    #region Serie Match setup
                    X = Settings.SelectSingleNode("matchserie");
                    // Series matching mirrors movie matching, with the same title fallback and the
                    // same unnormalised optional list.
                    if (X != null)
                    {
                        m_series2match = true;
                        XmlAttribute A = X.Attributes["minimum"];
                        int temp;
                        if (A != null)
                        {
                            if (Int32.TryParse(A.Value, out temp))
                            {
                                m_seriematchminimum = temp;
                            }
                        }
                        A = X.Attributes["mustmatch"];
                        if (A != null)
                        {
                            setContent = A.Value.Replace(" ", "");
                            m_seriematchmust = setContent.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < m_seriematchmust.Length; i++)
                            {
                                m_seriematchmust[i] = element(m_seriematchmust[i]);
                            }
                        }
                        else
                        {
                            m_seriematchmust = new string[] { "title" };
                        }
                        A = X.Attributes["optional"];
                        if (A != null)
                        {
                            setContent = A.Value.Replace(" ", "");
                            m_seriematchoptional = setContent.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                        }
                    }
                    else
                    {
                        m_series2match = false;
                    }
                    #endregion
                    //
                    #region VerifyRating Setup
                    X = Settings.SelectSingleNode("mdb-starrating");
                    if (X != null)
                    {
                        XmlAttribute A = X.Attributes["subtract"];
                        if (A != null)
                        {
                            setContent = A.Value.Replace(" ", "");
                            float temp;
                            // Only digits and a decimal point are accepted, read with the
                            // separator of Program.CultureInside, so a sign as in -1 or a
                            // thousands separator makes parsing fail and keeps the default.
                            if (Single.TryParse(setContent, NumberStyles.AllowDecimalPoint, Program.CultureInside, out temp))
                            {
                                m_starratingsubtract = temp;
                            }
                        }
                        A = X.Attributes["multiply"];
                        if (A != null)
                        {
                            setContent = A.Value.Replace(" ", "");
                            float temp;
                            // A failed parse leaves multiply at 1.
                            if (Single.TryParse(setContent, NumberStyles.AllowDecimalPoint, Program.CultureInside, out temp))
                            {
                                m_starratingmultiply = temp;
                            }
                        }
                        A = X.Attributes["max"];
                        if (A != null)
                        {
                            setContent = A.Value.Replace(" ", "");
                            float temp;
                            // A failed parse leaves max at 10.
                            if (Single.TryParse(setContent, NumberStyles.AllowDecimalPoint, Program.CultureInside, out temp))
                            {
                                m_starratingmax = temp;
                            }
                        }
                    }
                    #endregion
                }
            }
            #endregion
            //
            public string element(string candidate)
            {
                // Maps a field name to an element name. The checks run on a lowercased copy, and
                // later matches overwrite earlier ones, so their order sets priority; with no
                // match the original spelling is returned. Examples: SubTitle gives sub-title,
                // Subtitles stays Subtitles, EpisodeDate gives episode-num because the episode
                // check runs last, and sub-title stays as written.
                string result = candidate;
                candidate = candidate.ToLower();
                // Only the exact name subtitles is left alone; any other name containing subtitle
                // maps to sub-title.
                if (candidate.Contains("subtitle") && candidate != "subtitles")
                {
                    result = "sub-title";
                }
                if (candidate.Contains("date"))
                {
                    result = "date";
                }
                if (candidate.Contains("episode"))
                {
                    result = "episode-num";
                }
                return result;
            }
        }
        //
        /// <summary>
        /// This class holds the data retrieved from the online database
        /// </summary>
        public partial class MdbIni
        {
            // this will serve as a container for the data that is extracted from the ini file
            // the data is available to all elements in the class structure
            float m_minswversion;
            /// <summary>
            /// Only the encoder, culture and m_operations get values in this class as shown; the
            /// other fields keep their defaults (null or zero) until assigned.
            /// </summary>
            string m_siteurl;
            CultureInfo m_cultureinfo;
            Encoding m_encoder;
            int m_stringmatch;
            string m_grabengine;
            string m_episodesystem;
            //
            string[] m_urlprimarysearch;
            Dictionary<int, string[]> m_mdbshowid;
            string[] m_urlmdbp1;
            string[] m_urlmdbp2;
            string[] m_urlmdbp3;
            string[] m_urlmdbp4;
            string[] m_urlmdbp5;
            string[] m_urlmdbp6;
            string[] m_urlmdbp7;
            string[] m_urlmdbp8;
            //
            Dictionary<int, string[]> m_mdbtitle;
            Dictionary<int, string[]> m_mdbsubtitle;
            Dictionary<int, string[]> m_mdbepisodeid;
            Dictionary<int, string[]> m_mdbepisode;
            Dictionary<int, string[]> m_mdbproductiondate;
            Dictionary<int, string[]> m_mdbactor;
            Dictionary<int, string[]> m_mdbdirector;
            Dictionary<int, string[]> m_mdbstarrating;
            Dictionary<int, string[]> m_mdbstarratingvotes;
            Dictionary<int, string[]> m_mdbcommentsummary;
            Dictionary<int, string[]> m_mdbreview;
            Dictionary<int, string[]> m_mdbplot;
            Dictionary<int, string[]> m_mdbdescription;
            Dictionary<int, string[]> m_mdbshowicon;
            Dictionary<int, string[]> m_mdbvariableelement;
            Dictionary<int, string[]> m_mdbtemp_1;
            Dictionary<int, string[]> m_mdbtemp_2;
            Dictionary<int, string[]> m_mdbtemp_3;
            Dictionary<int, string[]> m_mdbtemp_4;
            Dictionary<int, string[]> m_mdbtemp_5;
            Dictionary<int, string[]> m_mdbtemp_6;

            /// <summary>
            /// Created together with the object, so Operations is never null, unlike the other
            /// dictionaries.
            /// </summary>
            Dictionary<int, string> m_operations = new Dictionary<int, string>();
            Utils utils = LorveTro.Program.utils;
            //
            public string SiteUrl
            { get { return m_siteurl; } }
            public CultureInfo CultureInfo
            { get { return m_cultureinfo; } }
            public Encoding Encoder
            { get { return m_encoder; } }
            public int StringMatch
            { get { return m_stringmatch; } }
            public string GrabEngine
            { get { return m_grabengine; } }
            public string EpisodeSystem
            { get { return m_episodesystem; } }
            //
            public string[] UrlPrimarySearch
            { get { return m_urlprimarysearch; } }
            //
            public Dictionary<int, string[]> MdbShowId
            { get { return m_mdbshowid; } }
            //
            public string[] UrlMdbP1
            { get { return m_urlmdbp1; } }
            public string[] UrlMdbP2
            { get { return m_urlmdbp2; } }
            public string[] UrlMdbP3
            { get { return m_urlmdbp3; } }
            public string[] UrlMdbP4
            { get { return m_urlmdbp4; } }
            public string[] UrlMdbP5
            { get { return m_urlmdbp5; } }
            public string[] UrlMdbP6
            { get { return m_urlmdbp6; } }
            public string[] UrlMdbP7
            { get { return m_urlmdbp7; } }
            public string[] UrlMdbP8
            { get { return m_urlmdbp8; } }
            //
            public Dictionary<int, string[]> MdbTitle
            { get { return m_mdbtitle; } }
            public Dictionary<int, string[]> MdbSubTitle
            { get { return m_mdbsubtitle; } }
            public Dictionary<int, string[]> MdbEpisodeId
            { get { return m_mdbepisodeid; } }
            public Dictionary<int, string[]> MdbEpisode
            { get { return m_mdbepisode; } }
            public Dictionary<int, string[]> MdbProductionDate
            { get { return m_mdbproductiondate; } }
            public Dictionary<int, string[]> MdbActor
            { get { return m_mdbactor; } }
            public Dictionary<int, string[]> MdbDirector
            { get { return m_mdbdirector; } }
            public Dictionary<int, string[]> MdbStarRating
            { get { return m_mdbstarrating; } }
            public Dictionary<int, string[]> MdbStarRatingVotes
            { get { return m_mdbstarratingvotes; } }
            public Dictionary<int, string[]> MdbCommentSummary
            { get { return m_mdbcommentsummary; } }
            public Dictionary<int, string[]> MdbReview
            { get { return m_mdbreview; } }
            public Dictionary<int, string[]> MdbPlot
            { get { return m_mdbplot; } }
            public Dictionary<int, string[]> MdbDescription
            { get { return m_mdbdescription; } }
            public Dictionary<int, string[]> MdbShowIcon
            { get { return m_mdbshowicon; } }
            public Dictionary<int, string[]> MdbVariable_Element
            { get { return m_mdbvariableelement; } }
            public Dictionary<int, string[]> MdbTemp_1
            { get { return m_mdbtemp_1; } }
            public Dictionary<int, string[]> MdbTemp_2
            { get { return m_mdbtemp_2; } }
            public Dictionary<int, string[]> MdbTemp_3
            { get { return m_mdbtemp_3; } }
            public Dictionary<int, string[]> MdbTemp_4
            { get { return m_mdbtemp_4; } }
            public Dictionary<int, string[]> MdbTemp_5
            { get { return m_mdbtemp_5; } }
            public Dictionary<int, string[]> MdbTemp_6
            { get { return m_mdbtemp_6; } }
            public Dictionary<int, string> Operations
            { get { return m_operations; } }
            
            #region MdbIni - constructor
            public MdbIni()
            {
                // UTF-8 is the starting encoder.
                m_encoder = Encoding.GetEncoding("utf-8");
                // An empty culture name gives the invariant culture.
                m_cultureinfo = new CultureInfo("");
            }
            #endregion
        }
    }
}
