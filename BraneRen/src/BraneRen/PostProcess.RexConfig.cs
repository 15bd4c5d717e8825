/*
 * Reads the REX settings, either from an XmlNode the grabber supplies or from an XML file whose
 * root is <settings>. For each programme element it keeps the dictionary that ElementContent
 * builds from the matching nodes, along with the name that XmltvFileName returns. Both
 * constructors run the same extraction. The file-based one first checks the file and clears pass
 * on any failure, in which case nothing is extracted and the properties return null.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using FENRIREL.Common;

namespace BraneRen
{
    partial class PostProcess
    {
        public partial class RexConfig
        {
            #region variables
            /// <summary>
            /// Each dictionary holds what ElementContent returns for one element name. None has an
            /// initialiser, so each stays null until a constructor extracts it.
            /// </summary>
            private System.Collections.Generic.Dictionary<int, string[]> m_xtitle;
            private System.Collections.Generic.Dictionary<int, string[]> m_xsubtitle;
            private System.Collections.Generic.Dictionary<int, string[]> m_xdescription;
            private System.Collections.Generic.Dictionary<int, string[]> m_xcredits;
            private System.Collections.Generic.Dictionary<int, string[]> m_xdirector;
            private System.Collections.Generic.Dictionary<int, string[]> m_xactor;
            private System.Collections.Generic.Dictionary<int, string[]> m_xpresenter;
            private System.Collections.Generic.Dictionary<int, string[]> m_xwriter;
            private System.Collections.Generic.Dictionary<int, string[]> m_xproducer;
            private System.Collections.Generic.Dictionary<int, string[]> m_xcomposer;
            private System.Collections.Generic.Dictionary<int, string[]> m_xcommentator;
            private System.Collections.Generic.Dictionary<int, string[]> m_xrating;
            private System.Collections.Generic.Dictionary<int, string[]> m_xcategory;
            private System.Collections.Generic.Dictionary<int, string[]> m_xproductiondate;
            private System.Collections.Generic.Dictionary<int, string[]> m_xstarrating;
            private System.Collections.Generic.Dictionary<int, string[]> m_xepisode;
            private System.Collections.Generic.Dictionary<int, string[]> m_xshowicon;
            private System.Collections.Generic.Dictionary<int, string[]> m_xreview;
            private System.Collections.Generic.Dictionary<int, string[]> m_xaspect;
            private System.Collections.Generic.Dictionary<int, string[]> m_xquality;
            #endregion
            #region Public methodes

            /// <summary>
            /// The &lt;settings&gt; root used by the file constructor. The XmlNode constructor's
            /// parameter of the same name hides this field, so that constructor leaves it null.
            /// </summary>
            XmlNode Settings;

            public string XmltvFile
            {
                get { return m_xmltvfile; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xTitle
            {
                get { return m_xtitle; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xSubTitle
            {
                get { return m_xsubtitle; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xDescription
            {
                get { return m_xdescription; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xCredits
            {
                get { return m_xcredits; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xDirector
            {
                get { return m_xdirector; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xActor
            {
                get { return m_xactor; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xPresenter
            {
                get { return m_xpresenter; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xWriter
            {
                get { return m_xwriter; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xProducer
            {
                get { return m_xproducer; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xComposer
            {
                get { return m_xcomposer; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xCommentator
            {
                get { return m_xcommentator; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xRating
            {
                get { return m_xrating; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xCategory
            {
                get { return m_xcategory; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xProductionDate
            {
                get { return m_xproductiondate; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xStarRating
            {
                get { return m_xstarrating; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xEpisode
            {
                get { return m_xepisode; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xShowIcon
            {
                get { return m_xshowicon; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xReview
            {
                get { return m_xreview; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xQuality
            {
                get { return m_xquality; }
            }
            public System.Collections.Generic.Dictionary<int, string[]> xAspect
            {
                get { return m_xaspect; }
            }
            #endregion

            /// <summary>
            /// Stays empty when the file constructor fails.
            /// </summary>
            string m_xmltvfile = "";
     
            /// <summary>
            /// Loaded by the file constructor. After a failed Load it holds no nodes, so the
            /// "/settings" lookup fails as well.
            /// </summary>
            XmlDocument xrexconfig = new XmlDocument();
 
            /// <summary>
            /// Cleared by a corrupt file, a missing &lt;settings&gt; root or a missing file; the
            /// file constructor extracts settings only while it is still true.
            /// </summary>
            Boolean pass = true;

            //constructor used when Rex settings comes from Grab
            public RexConfig (XmlNode Settings)
            {
                // Passes "mdb" as the first argument of XmltvFileName, whereas the file
                // constructor passes "rex".
                m_xmltvfile = XmltvFileName("mdb",Settings);
                XmlNodeList xnodecoll;
                // Each element name is paired with the attribute name given to ElementContent.
                // That is "lang" for the text elements, "system" for star-rating and episode-num,
                // "src" for icon and "type" for review, with an empty string elsewhere.
                xnodecoll = Settings.SelectNodes("title");           //for <title>...</title>
                m_xtitle = ElementContent(xnodecoll, "lang");
                xnodecoll = Settings.SelectNodes("sub-title");
                m_xsubtitle = ElementContent(xnodecoll, "lang");
                xnodecoll = Settings.SelectNodes("desc");
                m_xdescription = ElementContent(xnodecoll, "lang");
                xnodecoll = Settings.SelectNodes("credits");
                m_xcredits = ElementContent(xnodecoll, "");
                xnodecoll = Settings.SelectNodes("director");
                m_xdirector = ElementContent(xnodecoll, "");
                xnodecoll = Settings.SelectNodes("actor");
                m_xactor = ElementContent(xnodecoll, "");
                xnodecoll = Settings.SelectNodes("presenter");
                m_xpresenter = ElementContent(xnodecoll, "");
                xnodecoll = Settings.SelectNodes("writer");
                m_xwriter = ElementContent(xnodecoll, "");
                xnodecoll = Settings.SelectNodes("producer");
                m_xproducer = ElementContent(xnodecoll, "");
                xnodecoll = Settings.SelectNodes("composer");
                m_xcomposer = ElementContent(xnodecoll, "");
                xnodecoll = Settings.SelectNodes("commentator");
                m_xcommentator = ElementContent(xnodecoll, "");
                xnodecoll = Settings.SelectNodes("rating");
                m_xrating = ElementContent(xnodecoll, "");
                xnodecoll = Settings.SelectNodes("category");
                m_xcategory = ElementContent(xnodecoll, "lang");
                xnodecoll = Settings.SelectNodes("date");
                m_xproductiondate = ElementContent(xnodecoll, "");
                xnodecoll = Settings.SelectNodes("star-rating");
                m_xstarrating = ElementContent(xnodecoll, "system");
                xnodecoll = Settings.SelectNodes("episode-num");
                m_xepisode = ElementContent(xnodecoll, "system");
                xnodecoll = Settings.SelectNodes("icon");
                m_xshowicon = ElementContent(xnodecoll, "src");
                xnodecoll = Settings.SelectNodes("review");
                m_xreview = ElementContent(xnodecoll, "type");
                xnodecoll = Settings.SelectNodes("videoquality");
                m_xquality = ElementContent(xnodecoll, "");
                xnodecoll = Settings.SelectNodes("videoaspect");
                m_xaspect = ElementContent(xnodecoll, "");
            }

            public RexConfig(string Path)
            {
                // The start banner is logged only when the program is not running the grabber.
                if (!Program.runninggrab)
                {
                    Log.LogLine(Log.Lvl.Info, "---------------- Starting REX postprocess -------------------", true, Log.OutputType.All);
                }

                    if (File.Exists(Path))
                    {
                        try
                        {
                            xrexconfig.Load(Path);
                        }
                        catch (Exception err)
                        {
                            // A failed load still falls through to the settings lookup, which then
                            // also fails and logs its own errors.
                            pass = false;
                            Log.LogLine(Log.Lvl.Error, "Corrupt REX config file - " + Path, true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Error, err.Message, true, Log.OutputType.All);
                        }

                        // Access Rex settings via xml node
                        Settings = xrexconfig.SelectSingleNode("/settings");
                        if (Settings == null)
                        {
                            pass = false;
                            Log.LogLine(Log.Lvl.Error, "REX config file - " + Path + " - doesn't contain the REX settings", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Error, "Check file content!", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Error, "Cannot run REX postprocessor", true, Log.OutputType.All);
                        }
                    }
                    else
                    {
               
                        // A missing file is reported only if some PostProcess entry starting with
                        // "rex" has its run value enabled; otherwise REX simply does not run.
                        Boolean runrex = false; 
                        // log Error message only if PostProcess = REX
                        foreach (string pp in Program.config.PostProcess)
                        {
                            // After spaces are removed, splitting on both "run=" and "|grab"
                            // leaves the run value at index 1. For example, "rex | run = yes |
                            // grab = no" becomes "rex|run=yes|grab=no" and yields "yes". Every
                            // entry is split, and one containing neither separator has no index 1
                            // and throws.
                            string postprocess = pp.Replace(" ", "").Split(new string[] { "run=", "|grab" }, StringSplitOptions.None)[1];

                            if (pp.StartsWith("rex"))
                            {
                                // A value starting with "y", or exactly "true" or "on", counts as
                                // enabled, and the comparison is case-sensitive.
                                if (postprocess.StartsWith("y") || postprocess == "true" || postprocess == "on")
                                {
                                    runrex = true;   
                                }
                            }
                        }
                        
                        // pass is cleared whether or not REX was requested, so a missing file
                        // never leads to extraction.
                        pass = false;
                        if (runrex)
                        {
                            Log.LogLine(Log.Lvl.Error, "REX config file - " + Path + " - doesn't exist", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Error, "Check filename and location!", true, Log.OutputType.All);
                            Log.LogLine(Log.Lvl.Error, "Cannot run REX postprocessor", true, Log.OutputType.All);
                        }
                    }
                
                if (pass)
                {
                    // Runs the same extraction as the XmlNode constructor, against the loaded
                    // <settings> root.
                    m_xmltvfile = XmltvFileName("rex",Settings);
                    XmlNodeList xnodecoll;
                    xnodecoll = Settings.SelectNodes("title");
                    m_xtitle = ElementContent(xnodecoll, "lang");
                    xnodecoll = Settings.SelectNodes("sub-title");
                    m_xsubtitle = ElementContent(xnodecoll, "lang");
                    xnodecoll = Settings.SelectNodes("desc");
                    m_xdescription = ElementContent(xnodecoll, "lang");
                    xnodecoll = Settings.SelectNodes("credits");
                    m_xcredits = ElementContent(xnodecoll, "");
                    xnodecoll = Settings.SelectNodes("director");
                    m_xdirector = ElementContent(xnodecoll, "");
                    xnodecoll = Settings.SelectNodes("actor");
                    m_xactor = ElementContent(xnodecoll, "");
                    xnodecoll = Settings.SelectNodes("presenter");
                    m_xpresenter = ElementContent(xnodecoll, "");
                    xnodecoll = Settings.SelectNodes("writer");
                    m_xwriter = ElementContent(xnodecoll, "");
                    xnodecoll = Settings.SelectNodes("producer");
                    m_xproducer = ElementContent(xnodecoll, "");
                    xnodecoll = Settings.SelectNodes("composer");
                    m_xcomposer = ElementContent(xnodecoll, "");
                    xnodecoll = Settings.SelectNodes("commentator");
                    m_xcommentator = ElementContent(xnodecoll, "");
                    xnodecoll = Settings.SelectNodes("rating");
                    m_xrating = ElementContent(xnodecoll, "");
                    xnodecoll = Settings.SelectNodes("category");
                    m_xcategory = ElementContent(xnodecoll, "lang");
                    xnodecoll = Settings.SelectNodes("date");
                    m_xproductiondate = ElementContent(xnodecoll, "");
                    xnodecoll = Settings.SelectNodes("star-rating");
                    m_xstarrating = ElementContent(xnodecoll, "system");
                    xnodecoll = Settings.SelectNodes("episode-num");
                    m_xepisode = ElementContent(xnodecoll, "system");
                    xnodecoll = Settings.SelectNodes("icon");
                    m_xshowicon = ElementContent(xnodecoll, "src");
                    xnodecoll = Settings.SelectNodes("review");
                    m_xreview = ElementContent(xnodecoll, "type");
                    xnodecoll = Settings.SelectNodes("videoquality");
                    m_xquality = ElementContent(xnodecoll, "");
                    xnodecoll = Settings.SelectNodes("videoaspect");
                    m_xaspect = ElementContent(xnodecoll, "");
                }
            }
        }
    }
}
