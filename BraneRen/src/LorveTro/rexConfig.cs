/*
 * Loads the REX post-process settings, either from a settings node passed in directly or from an
 * XML file whose first //settings node is located first. It exposes one dictionary per xmltv
 * element plus the target xmltv file name. Each dictionary comes from Settings.SelectNodes with
 * the element name, passed to ElementContent together with a second string that differs per
 * element. The path constructor keeps a pass flag that any load or lookup failure clears; while it
 * is false nothing is filled, so XmltvFile stays empty and every dictionary property returns null.
 * XmltvFileName keeps the output path apart from the main xmltv file and places bare file names in
 * the mdb config folder.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace LorveTro
{
    partial class PostProcess {
        public partial class RexConfig
        {
            /// <summary>
            /// Empty until a constructor fills it, and it stays empty when the path constructor
            /// fails.
            /// </summary>
            private String m_xmltvfile = "";
            /// <summary>
            /// This and the other element dictionaries stay null unless the settings were read, so
            /// callers must expect null after a failed load.
            /// </summary>
            private Dictionary<int, string[]> m_xtitle = null;
            private Dictionary<int, string[]> m_xsubtitle = null;
            private Dictionary<int, string[]> m_xdescription = null;
            private Dictionary<int, string[]> m_xcredits = null;
            private Dictionary<int, string[]> m_xdirector = null;
            private Dictionary<int, string[]> m_xactor = null;
            private Dictionary<int, string[]> m_xpresenter = null;
            private Dictionary<int, string[]> m_xwriter = null;
            private Dictionary<int, string[]> m_xproducer = null;
            private Dictionary<int, string[]> m_xcomposer = null;
            private Dictionary<int, string[]> m_xcommentator = null;
            private Dictionary<int, string[]> m_xrating = null;
            private Dictionary<int, string[]> m_xcategory = null;
            private Dictionary<int, string[]> m_xproductiondate = null;
            private Dictionary<int, string[]> m_xstarrating = null;
            private Dictionary<int, string[]> m_xepisode = null;
            private Dictionary<int, string[]> m_xshowicon = null;
            private Dictionary<int, string[]> m_xreview = null;
            private Dictionary<int, string[]> m_xquality = null;
            private Dictionary<int, string[]> m_xaspect = null;

            /// <summary>
            /// Only the path constructor loads this document; the node constructor never uses it.
            /// </summary>
            private XmlDocument xrexconfig = new XmlDocument();
            /// <summary>
            /// Starts true. The path constructor clears it on a missing file, an exception while
            /// loading, or a missing settings node, and it fills the fields only while the flag is
            /// still true.
            /// </summary>
            private bool pass = true;
            /// <summary>
            /// Captured from Program.utils when the instance is created, so it holds whatever
            /// Program.utils was at that moment.
            /// </summary>
            private Utils utils = Program.utils;
            
            /// <summary>
            /// Set only by the path constructor from //settings. The node constructor's parameter
            /// of the same name shadows it, so there the field stays null.
            /// </summary>
            private XmlNode Settings;
            
            public String XmltvFile { get { return m_xmltvfile; } }
            public Dictionary<int, string[]> xTitle { get { return m_xtitle; } }
            public Dictionary<int, string[]> xSubTitle { get { return m_xsubtitle; } }
            public Dictionary<int, string[]> xDescription { get { return m_xdescription; } }
            public Dictionary<int, string[]> xCredits { get { return m_xcredits; } }
            public Dictionary<int, string[]> xDirector { get { return m_xdirector; } }
            public Dictionary<int, string[]> xActor { get { return m_xactor; } }
            public Dictionary<int, string[]> xPresenter { get { return m_xpresenter; } }
            public Dictionary<int, string[]> xWriter { get { return m_xwriter; } }
            public Dictionary<int, string[]> xProducer { get { return m_xproducer; } }
            public Dictionary<int, string[]> xComposer { get { return m_xcomposer; } }
            public Dictionary<int, string[]> xCommentator { get { return m_xcommentator; } }
            public Dictionary<int, string[]> xRating { get { return m_xrating; } }
            public Dictionary<int, string[]> xCategory { get { return m_xcategory; } }
            public Dictionary<int, string[]> xProductionDate { get { return m_xproductiondate; } }
            public Dictionary<int, string[]> xStarRating { get { return m_xstarrating; } }
            public Dictionary<int, string[]> xEpisode { get { return m_xepisode; } }
            public Dictionary<int, string[]> xShowIcon { get { return m_xshowicon; } }
            public Dictionary<int, string[]> xReview { get { return m_xreview; } }
            public Dictionary<int, string[]> xQuality { get { return m_xquality; } }
            public Dictionary<int, string[]> xAspect { get { return m_xaspect; } }

            /// <summary>
            /// Fills every element from the given settings node. Unlike the path constructor, this
            /// one does no null or file checks.
            /// </summary>
            public RexConfig(System.Xml.XmlNode Settings)
            {
                //constructor that accepts XmlNode from the mdb.config.xml !!
                m_xmltvfile = XmltvFileName(Settings);
                // Same reading sequence as the pass branch of the path constructor; the two lists
                // must be changed together to keep both constructors in step.
                XmlNodeList scrub = Settings.SelectNodes("title");
                m_xtitle = ElementContent(scrub, "lang");
                scrub = Settings.SelectNodes("sub-title");
                m_xsubtitle = ElementContent(scrub, "lang");
                scrub = Settings.SelectNodes("desc");
                m_xdescription = ElementContent(scrub, "lang");
                scrub = Settings.SelectNodes("credits");
                m_xcredits = ElementContent(scrub, "");
                scrub = Settings.SelectNodes("director");
                m_xdirector = ElementContent(scrub, "");
                scrub = Settings.SelectNodes("actor");
                m_xactor = ElementContent(scrub, "");
                scrub = Settings.SelectNodes("presenter");
                m_xpresenter = ElementContent(scrub, "");
                scrub = Settings.SelectNodes("writer");
                m_xwriter = ElementContent(scrub, "");
                scrub = Settings.SelectNodes("producer");
                m_xproducer = ElementContent(scrub, "");
                scrub = Settings.SelectNodes("composer");
                m_xcomposer = ElementContent(scrub, "");
                scrub = Settings.SelectNodes("commentator");
                m_xcommentator = ElementContent(scrub, "");
                scrub = Settings.SelectNodes("rating");
                m_xrating = ElementContent(scrub, "");
                scrub = Settings.SelectNodes("category");
                m_xcategory = ElementContent(scrub, "lang");
                scrub = Settings.SelectNodes("date");
                m_xproductiondate = ElementContent(scrub, "");
                scrub = Settings.SelectNodes("star-rating");
                m_xstarrating = ElementContent(scrub, "system");
                scrub = Settings.SelectNodes("episode-num");
                m_xepisode = ElementContent(scrub, "system");
                scrub = Settings.SelectNodes("icon");
                m_xshowicon = ElementContent(scrub, "src");
                scrub = Settings.SelectNodes("review");
                m_xreview = ElementContent(scrub, "type");
                scrub = Settings.SelectNodes("videoquality");
                m_xquality = ElementContent(scrub, "");
                scrub = Settings.SelectNodes("videoaspect");
                m_xaspect = ElementContent(scrub, "");
            }//constructor

            /// <summary>
            /// Loads Path as XML and reads the same elements as the node constructor from the first
            /// //settings node anywhere in the document. An exception from Load is caught and
            /// reported to the log and console instead of leaving the constructor.
            /// </summary>
            public RexConfig(String Path)
            {
                //constructor that accepts config file and retrieves XmlNode from it!!
                if (!Program.runninggrab) { Console.WriteLine("\n\n---------------- Starting REX postprocess -------------------\n"); }
                if (File.Exists(Path))
                {
                    try
                    {
                        xrexconfig.Load(Path);
                    }
                    catch (Exception e)
                    {
                        pass = false;
                        utils.Log("Corrupt REX config file - " + Path);
                        utils.Log("\n" + e.Message);
                        Console.WriteLine("\nCorrupt REX config file - " + Path + "\n");
                    }
                    // The lookup runs even after a failed load. Since pass is already false by
                    // then, no elements are read either way.
                    Settings = xrexconfig.SelectSingleNode("//settings");

                    if (Settings == null)
                    {
                        pass = false;
                        utils.Log("\nREX config file - " + Path + " - doesn't contain the REX settings");
                        utils.Log("Check file content!");
                        utils.Log("Cannot run REX postprocessor");
                        Console.WriteLine("\nREX config file - " + Path + "\n - doesn't contain the REX settings\n");
                        Console.WriteLine("Cannot run REX postprocessor");
                    }
                }//File.exists
                else
                {
                    // A missing file is reported only when the main config asks for REX to run.
                    // Either way pass becomes false and the object stays unfilled.
                    bool rexrequested = false;
                    foreach (String pp in Program.config.PostProcess)
                    {
                        // Spaces are removed, and rb is the text between "run=" and "|grab".
                        // Example: "rex | run=yes | grab=no" becomes "rex|run=yes|grab=no", which
                        // splits into {"rex|", "yes", "=no"}, so rb is "yes".
                        String rb = pp.Replace(" ", "").Split(new String[] {"run=","|grab"}, StringSplitOptions.None)[1];
                        // Only entries whose text starts with "rex" count. A value starting with
                        // "y", or exactly "true" or "on", marks REX as requested.
                        if (pp.StartsWith("rex")) { if (rb.StartsWith("y") || rb == "true" || rb == "on") { rexrequested = true; } }
                    }
                    pass = false;
                    if (rexrequested)
                    {
                        utils.Log("\nREX config file - " + Path + " - doesn't exist");
                        utils.Log("Check filename and location!");
                        utils.Log("Cannot run REX postprocessor");
                        Console.WriteLine("\nREX config file - " + Path + " - doesn't exist\n");
                        Console.WriteLine("Cannot run REX postprocessor");
                    }
                }

                // Settings is non-null here, because every path that leaves it null also cleared
                // pass.
                if (pass)
                {
                    m_xmltvfile = XmltvFileName(Settings);
                    XmlNodeList scrub = Settings.SelectNodes("title");
                    m_xtitle = ElementContent(scrub, "lang");
                    scrub = Settings.SelectNodes("sub-title");
                    m_xsubtitle = ElementContent(scrub, "lang");
                    scrub = Settings.SelectNodes("desc");
                    m_xdescription = ElementContent(scrub, "lang");
                    scrub = Settings.SelectNodes("credits");
                    m_xcredits = ElementContent(scrub, "");
                    scrub = Settings.SelectNodes("director");
                    m_xdirector = ElementContent(scrub, "");
                    scrub = Settings.SelectNodes("actor");
                    m_xactor = ElementContent(scrub, "");
                    scrub = Settings.SelectNodes("presenter");
                    m_xpresenter = ElementContent(scrub, "");
                    scrub = Settings.SelectNodes("writer");
                    m_xwriter = ElementContent(scrub, "");
                    scrub = Settings.SelectNodes("producer");
                    m_xproducer = ElementContent(scrub, "");
                    scrub = Settings.SelectNodes("composer");
                    m_xcomposer = ElementContent(scrub, "");
                    scrub = Settings.SelectNodes("commentator");
                    m_xcommentator = ElementContent(scrub, "");
                    scrub = Settings.SelectNodes("rating");
                    m_xrating = ElementContent(scrub, "");
                    scrub = Settings.SelectNodes("category");
                    m_xcategory = ElementContent(scrub, "lang");
                    scrub = Settings.SelectNodes("date");
                    m_xproductiondate = ElementContent(scrub, "");
                    scrub = Settings.SelectNodes("star-rating");
                    m_xstarrating = ElementContent(scrub, "system");
                    scrub = Settings.SelectNodes("episode-num");
                    m_xepisode = ElementContent(scrub, "system");
                    scrub = Settings.SelectNodes("icon");
                    m_xshowicon = ElementContent(scrub, "src");
                    scrub = Settings.SelectNodes("review");
                    m_xreview = ElementContent(scrub, "type");
                    scrub = Settings.SelectNodes("videoquality");
                    m_xquality = ElementContent(scrub, "");
                    scrub = Settings.SelectNodes("videoaspect");
                    m_xaspect = ElementContent(scrub, "");
                }//pass
            }//constructor
            /// <summary>
            /// Returns the REX output file path taken from the &lt;filename&gt; child. A missing
            /// tag, or a name equal to the main xmltv file, falls back to the main file's name
            /// under PostProcess.MdbConfigIniLogPath, and only the equal case logs a warning. A
            /// name that includes a directory part is returned unchanged.
            /// </summary>
            private String XmltvFileName(XmlNode Settings) 
            {
                String tempstring = "";
                XmlNode NameTag = Settings.SelectSingleNode("filename");
                if (NameTag != null) { tempstring = NameTag.InnerText; }
                // The check is an exact, case-sensitive string comparison against
                // Program.config.XmltvFile.
                if (NameTag == null || tempstring == Program.config.XmltvFile)
                {
                    if (tempstring == Program.config.XmltvFile)
                    {
                        utils.Log("!! Warning : Target xmltv file must be different from   " + Program.config.XmltvFile + " !!");
                        utils.Log("             Path of the Target xmltvfile changed to    " + Program.config.ConfigIniLogPath + "mdb" + Path.DirectorySeparatorChar);
                        utils.Log("             Change the <filename> in mdb.config.xml");
                        Console.WriteLine("\n!! Warning :");
                        Console.WriteLine("xmltv filename " + Program.config.XmltvFile + " not allowed!!");
                        Console.WriteLine("See logfile for details!");
                    }
                    // Substring starts at the last separator, so the separator is kept. With '/'
                    // as separator, a main file "/data/guide.xml" gives "/guide.xml", and the
                    // result is MdbConfigIniLogPath + "/guide.xml".
                    String filename = Program.config.XmltvFile.Substring(Program.config.XmltvFile.LastIndexOf("" + Path.DirectorySeparatorChar));
                    tempstring = PostProcess.MdbConfigIniLogPath + filename;
                }
                // No directory given in the filename: place the file in the mdb config folder.
                else if (Path.GetDirectoryName(tempstring) == "")
                {
                    // Path.GetDirectoryName returns an empty string for a bare name, so
                    // "guide.xml" becomes MdbConfigIniLogPath + "guide.xml".
                    tempstring = PostProcess.MdbConfigIniLogPath + tempstring;
                }
                return tempstring;
            }//XmltvFileName
        }//RexConfig
    }
}
