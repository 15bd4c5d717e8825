/*
 * Reads and writes a whole XMLTV document. The top-level tv attributes are kept as strings, and
 * programmes are grouped by channel in a list of tv_channel_programmes. Constructing with a path
 * loads the file, makes one group per channel element, then files each programme under the group
 * whose channel id matches, creating a group for an unknown id. Export rebuilds a DOM with the
 * declaration, the tv attributes, all channel elements and then all programme elements; ToString
 * and Save format that DOM. tv_channel_programmes checks that each added programme belongs to its
 * channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using FENRIREL.Common;

namespace FENRIREL.common.xmltv
{
    /// <summary>
    /// Top level Xmltv class, one instance per XML file
    /// </summary>
    public class Tv
    {
        #region members

        /// <summary>
        /// Stored and written back as given; no date parsing happens here.
        /// </summary>
        private String                          mDate;
        private String                          mSourceInfoUrl;
        private String                          mSourceInfoName;
        private String                          mSourceDataUrl;
        private String                          mGeneratorInfoName;
        private String                          mGeneratorInfoUrl;

        /// <summary>
        /// Holds the DOM loaded by LoadFromPath; Export builds its own document instead.
        /// </summary>
        private XmlDocument                     mXmltv;
        private String                          mSavePath;

        /// <summary>
        /// Groups are looked up by Channel.Id, and the first match is used by both AddProgramme and
        /// loading.
        /// </summary>
        private List<tv_channel_programmes>     mChanProgs;

        #endregion

        #region properties

		public String Date                  { get => this.mDate;                    set => this.mDate = value; }
		public String SourceInfoUrl         { get => this.mSourceInfoUrl;           set => this.mSourceInfoUrl = value; }
		public String SourceInfoName        { get => this.mSourceInfoName;          set => this.mSourceInfoName = value; }
		public String SourceDataUrl         { get => this.mSourceDataUrl;           set => this.mSourceDataUrl = value; }
		public String GeneratorInfoName     { get => this.mGeneratorInfoName;       set => this.mGeneratorInfoName = value; }
		public String GeneratorInfoUrl      { get => this.mGeneratorInfoUrl;        set => this.mGeneratorInfoUrl = value; }
        /// <summary>
        /// Returns a read-only wrapper over the live list, so callers cannot add groups but do see
        /// later additions.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<tv_channel_programmes> ChanProgs { get => this.mChanProgs.AsReadOnly(); }
        #endregion // properties

        #region constructors

        ///
        /// default constructor
        /// 
        public Tv()
        {
            // Initialize also runs TimeZones.Initialize, so this happens even for an empty Tv.
            Initialize(null);
        }

        ///
        /// constructor
        /// 
        public Tv(String path)
        {
            Initialize(path);
        }

        #endregion // contructors

        #region methods && protocols object overide

        /// <summary>
        /// Uses two-space indents and CRLF line breaks, unlike Save, which uses tabs and LF.
        /// </summary>
        public override String ToString()
        {
            XmlDocument doc = Export();
            StringBuilder stringBuilder = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                Indent = true,
                IndentChars = "  ",
                NewLineChars = "\r\n",
                NewLineHandling = NewLineHandling.Replace
            };
            using (XmlWriter writer = XmlWriter.Create(stringBuilder, settings))
            {
                doc.Save(writer);
            }

            return stringBuilder.ToString();
        }

        ///
        /// export to a DOM document
        ///
        public XmlDocument Export(XmlDocument iDoc = null)
        {
            XmlDocument doc;
            // With a caller's iDoc the tv element is appended to that document, which must not
            // already have a root element, because XmlDocument allows only one.
            if (null == iDoc)
            {
                doc = new XmlDocument();
            }
            else
            {
                doc = iDoc;
            }
            // add declaration 
            XmlDeclaration docType = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            // For a new document root is null, and InsertBefore with a null reference node
            // appends; the declaration still comes before the tv element added next.
            XmlElement root = doc.DocumentElement;
            doc.InsertBefore(docType, root);

            // create the base tv element
            XmlElement tv = doc.CreateElement("tv");
            doc.AppendChild(tv);

            // set attributes
            if (!String.IsNullOrEmpty(this.Date))
            {
                // Each top-level attribute is written only when non-empty, so both null and ""
                // omit it.
                tv.SetAttribute("date", this.Date);
            }
            //// SourceInfoUrl
            if (!String.IsNullOrEmpty(this.SourceInfoUrl)) //Not required
            {
                tv.SetAttribute("source-info-url", this.SourceInfoUrl);
            }
            ///SourceInfoName
            if (!String.IsNullOrEmpty(this.SourceInfoName)) //Not required
            {
                tv.SetAttribute("source-info-name", this.SourceInfoName);
            }
            ///SourceDataUrl
            if (!String.IsNullOrEmpty(this.SourceDataUrl)) //Not required
            {
                tv.SetAttribute("source-data-url", this.SourceDataUrl);
            }
            ///GeneratorInfoName
            if (!String.IsNullOrEmpty(this.GeneratorInfoName)) //Not required
            {
                tv.SetAttribute("generator-info-name", this.GeneratorInfoName);
            }
            ///GeneratorInfoUrl
            if (!String.IsNullOrEmpty(this.GeneratorInfoUrl)) //Not required
            {
                tv.SetAttribute("generator-info-url", this.GeneratorInfoUrl);
            }

            // All channels are written first, and a second pass writes the programmes, group by
            // group in list order, so every channel element comes before every programme.
            foreach (var chan in this.ChanProgs)
            {
                tv.AppendChild(chan.Channel.Export(doc));
            }
            foreach (var chan in this.ChanProgs)
            {
                foreach (var prog in chan.Programmes)
                {
                    tv.AppendChild(prog.Export(doc));
                }
            }
            return doc;
        }

        ///
        ///  save xmltv settings to path
        /// 
        public void Save(String path)
        {
            XmlDocument doc = Export();

            // write
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                Indent = true,
                IndentChars = "\t",
                NewLineChars = "\n",
            };

            // XmlWriter.Create with a path creates or overwrites that file; with these settings
            // the encoding stays at the default UTF-8.
            using (XmlWriter writer = XmlWriter.Create(path, settings))
            {
                doc.Save(writer);
            }
        }

        /// <summary>
        /// set the time zone of the programmes, of all channels or only of the given channel
        /// </summary>
        /// <param name="zone"></param>
        /// <param name="channel"></param>
        public void SetTimezone(TimeZones.Zone zone, String channel = null)
        {
            foreach (var cp in this.ChanProgs)
            {
                // A null channel matches every group; otherwise only a group whose Channel.Id
                // equals the string exactly is changed.
                if (channel == null || channel == cp.Channel.Id)
                {
                    foreach (var p in cp.Programmes)
                    {
                        p.SetTimezone(zone);
                    }
                }
            }
        }

        ///
        /// add a programme, make the channel if it doesn't exist yet
        /// 
        public void AddProgramme(programme prog)
        {
            // Finds the group by exact channel id. For example, a programme for "c1" with no "c1"
            // group creates a new group whose display name is also "c1".
            var d = this.mChanProgs.Where(cp => cp.Channel.Id == prog.Channel).ToList();
            tv_channel_programmes dh;
            if (d.Count == 0)
            {
                dh = new tv_channel_programmes(new Channel(prog.Channel, new displayname(prog.Channel,null)));
                this.mChanProgs.Add(dh);
            }
            else
            {
                dh = d.First();
            }
            // Add throws MissingMemberException when prog.Channel is null.
            dh.Add(prog);
        }

        ///
        /// load xmltv from path
        ///
        private void LoadFromPath(String path)
        {
            // load the XML
            this.mXmltv = new XmlDocument();
            try
            {
                // A failed load is written to the console and not rethrown, and the code then
                // looks for the tv node in whatever the document holds.
                this.mXmltv.Load(path);
            }
            catch (Exception ex)
            {
                Console.WriteLine("corrupt Xmltv input file");
                Console.WriteLine(ex.Message);
            }

            // Only a root element named tv is read; any other root leaves every field at its
            // default.
            XmlElement node = (XmlElement)this.mXmltv.SelectSingleNode("/tv");
            if (node != null)
            {
                // date
                if (node.HasAttribute("date"))
                {
                    this.Date = node.Attributes["date"].Value;
                }

                // source-info-url
                if (node.HasAttribute("source-info-url"))
                {
                    this.SourceInfoUrl = node.Attributes["source-info-url"].Value;
                }

                // source-info-name
                if (node.HasAttribute("source-info-name"))
                {
                    this.SourceInfoName = node.Attributes["source-info-name"].Value;
                }

                // source-data-url
                if (node.HasAttribute("source-data-url"))
                {
                    this.SourceDataUrl = node.Attributes["source-data-url"].Value;
                }

                // generator-info-name
                if (node.HasAttribute("generator-info-name"))
                {
                    this.GeneratorInfoName = node.Attributes["generator-info-name"].Value;
                }

                // generator-info-url
                if (node.HasAttribute("generator-info-url"))
                {
                    this.GeneratorInfoUrl = node.Attributes["generator-info-url"].Value;
                }

                // channels
                var channels = node.SelectNodes("/tv/channel");
                // Groups are made for the declared channels before any programme is read, so a
                // programme listed before its channel element in the file is still filed under
                // that channel.
                foreach (XmlElement channel in channels)
                {
                    var chn = new Channel(channel);
                    var chlst = new tv_channel_programmes(chn);
                    this.mChanProgs.Add(chlst);
                }

                // programe
                var programs = mXmltv.SelectNodes("/tv/programme");
                foreach (XmlElement program in programs)
                {
                    programme prog = new programme(program);
                    // Takes the first group with a matching id, so if the file declares the same
                    // channel id twice, its programmes go only to the first group.
                    var cp = (from it in (this.mChanProgs) where it.Channel.Id == prog.Channel select it).FirstOrDefault();
                    if (cp == null)
                    {
                        // the programe references a channel that doesn't exist, make a Channel with a displayname
                        cp = new tv_channel_programmes(new Channel(prog.Channel, new displayname(prog.Channel,null)));
                        this.mChanProgs.Add(cp);
                    }
                    cp.Add(prog);
                }
            }
        }

        ///
        ///  initialize the class
        ///  
        private void Initialize(String path)
        {
            // Runs on every construction, before any loading.
            TimeZones.Initialize();

            this.mChanProgs = new List<tv_channel_programmes>();
            this.mSavePath = path;

            if (!String.IsNullOrEmpty(path))
            {
                this.LoadFromPath(path);
            }
        }

        #endregion // methods
    }

    /// <summary>
    /// One channel with its programmes in insertion order. The list is exposed only read-only, so
    /// Add is the only way in and its checks hold for every stored programme.
    /// </summary>
    public class tv_channel_programmes
    {
        private readonly List<programme> mProgrammes;
        private readonly Channel mChannel;

        public System.Collections.ObjectModel.ReadOnlyCollection<programme> Programmes { get => this.mProgrammes.AsReadOnly(); }

        public Channel Channel { get => this.mChannel; }

        //
        // contructors
        //
        public tv_channel_programmes(String ChannelId, String DisplayName)
        {
            // Builds the channel with a display name from the two strings.
            mChannel = new Channel(ChannelId,new displayname(DisplayName,null));
            this.mProgrammes = new List<programme>();
        }

        public tv_channel_programmes(Channel chan)
        {
            mChannel = chan;
            this.mProgrammes = new List<programme>();
        }

        //
        // methods
        //
        public void Add(programme prog)
        {
            // A null programme is ignored without error.
            if (prog == null)
            {
                return;
            }
            if (prog.Channel == null)
            {
                throw new MissingMemberException("The progamme must have a channel defined.");
            }
            // A channel with a null id adopts the id of the first programme added, and later
            // programmes must match it. For example, a null id plus a first programme for "c1"
            // sets the id to "c1", and a later programme for "c2" then throws ArgumentException.
            if (this.Channel.Id != null) {
                if (prog.Channel != this.Channel.Id)
                {
                    throw new ArgumentException(String.Format("The progamme.Channel \"{0}\" doe not match \"{1}\"", prog.Channel, this.Channel.Id));
                }
            }
            else
            {
                this.Channel.Id = prog.Channel;
            }

            this.mProgrammes.Add(prog);
        }
    }
}
