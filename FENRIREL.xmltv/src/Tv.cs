using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using FENRIREL.timezone;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// A wrapper for a collection of channels and programmes
    /// </summary>
	public class Tv
	{
        private string date;
        private string sourceInfoUrl;
        private string sourceInfoName;
        private string sourceDataUrl;
        private string generatorInfoName;
        private string generatorInfoUrl;
        private string filePath;
        private System.Xml.XmlDocument xmlDocument;
        private List<tv_channel_programmes> channelProgrammes;

        /// <summary>
        /// When the listings were produced
        /// </summary>
        public string Date { get { return date; } set { date = value; } }

        /// <summary>
        /// Where the source information can be found
        /// </summary>
        public string SourceInfoUrl { get { return sourceInfoUrl; } set { sourceInfoUrl = value; } }

        /// <summary>
        /// An identifier for the creator of the file
        /// </summary>
        public string SourceInfoName { get { return sourceInfoName; } set { sourceInfoName = value; } }

        /// <summary>
        /// Where the information comes from
        /// </summary>
        public string SourceDataUrl { get { return sourceDataUrl; } set { sourceDataUrl = value; } }

        /// <summary>
        /// The software which created this tv
        /// </summary>
        public string GeneratorInfoName { get { return generatorInfoName; } set { generatorInfoName = value; } }
        
        /// <summary>
        /// Where the software which created this tv can be found
        /// </summary>
        public string GeneratorInfoUrl { get { return generatorInfoUrl; } set { generatorInfoUrl = value; } }

        /// <summary>
        /// Returns a list of tv_channel_programme containers
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<tv_channel_programmes> ChanProgs { get { return channelProgrammes.AsReadOnly(); } }

        public Tv()
        {
            Init(null);
        }

        public Tv(string path)
        {
            Init(path);
        }

        /// <summary>
        /// Returns the tv information contained in a XML string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Each call exports a fresh document, so the cost grows with the number of programmes.
            var iDoc = Export();

            var sb = new System.Text.StringBuilder();
            var settings = new System.Xml.XmlWriterSettings
            {
                Indent = true,
                IndentChars = c.q.fk(),
                NewLineChars = c.q.fl(),
                NewLineHandling = System.Xml.NewLineHandling.Replace
            };

            // The writer must be disposed before reading the builder, so that all output is
            // flushed into it.
            using (var writer = System.Xml.XmlWriter.Create(sb, settings))
                iDoc.Save(writer);

            return sb.ToString();
        }

        /// <summary>
        /// Exports the channels and the programmes as an xml document
        /// </summary>
        /// <param name="iDoc">if this parameter is set the exported document will be added to it</param>
        /// <returns>an xml document</returns>
        public System.Xml.XmlDocument Export(System.Xml.XmlDocument iDoc = null)
        {
            System.Xml.XmlDocument oDoc = null;
            if (iDoc == null) { oDoc = new System.Xml.XmlDocument(); }
            else { oDoc = iDoc; }

            // If iDoc is given, it must not have a root element yet. A document holds only one,
            // and appending a second throws.
            System.Xml.XmlDeclaration xmldecl = oDoc.CreateXmlDeclaration(c.q.fm(), c.q.fn(), null);
            System.Xml.XmlElement root = oDoc.DocumentElement;
            // For a new document the root is null, so the declaration is simply added as the first
            // node.
            oDoc.InsertBefore(xmldecl, root);

            System.Xml.XmlElement CurrentElement = oDoc.CreateElement(c.q.fo());
            oDoc.AppendChild(CurrentElement);
            if (!string.IsNullOrEmpty(Date)) { CurrentElement.SetAttribute(c.q.fp(), Date); }
            if (!string.IsNullOrEmpty(SourceInfoUrl)) { CurrentElement.SetAttribute(c.q.fq(), SourceInfoUrl); }
            if (!string.IsNullOrEmpty(SourceInfoName)) { CurrentElement.SetAttribute(c.q.fr(), SourceInfoName); }
            if (!string.IsNullOrEmpty(SourceDataUrl)) { CurrentElement.SetAttribute(c.q.fs(), SourceDataUrl); }
            if (!string.IsNullOrEmpty(GeneratorInfoName)) { CurrentElement.SetAttribute(c.q.ft(), GeneratorInfoName); }
            if (!string.IsNullOrEmpty(GeneratorInfoUrl)) { CurrentElement.SetAttribute(c.q.fu(), GeneratorInfoUrl); }

            // All channels are written before any programme. Programmes follow channel order, then
            // the order in which each channel holds them.
            foreach (var ChannelProg in channelProgrammes)
            {
                CurrentElement.AppendChild(ChannelProg.Channel.Export(oDoc));
            }

            foreach (var ChannelProg in channelProgrammes)
                foreach (var progs in ChannelProg.Programmes)
                {
                    CurrentElement.AppendChild(progs.Export(oDoc));
                }
            return oDoc;
        }

        /// <summary>
        /// Saves the information in the current object to an xml file
        /// </summary>
        /// <param name="path">the path to save the information to</param>
        public void Save(string path)
        {
            // XmlWriter.Create overwrites an existing file at path.
            var iDoc = Export();

            var settings = new System.Xml.XmlWriterSettings
            {
                Indent = true,
                IndentChars = c.q.fv(),
                NewLineChars = c.q.fw()
            };

            using (var writer = System.Xml.XmlWriter.Create(path, settings))
                iDoc.Save(writer);
        }

        /// <summary>
        /// Updates the time zones of the programmes in this object
        /// </summary>
        /// <param name="zone">the timezone to set</param>
        /// <param name="channel">if given only the timezones of the programs of this channel will be updated</param>
        public void SetTimezone(TimeZones.Zone zone, string channel = null)
        {
            foreach (var ChannelProg in channelProgrammes)
            {
                // A null channel updates every channel. Otherwise only the channel whose id equals
                // the given string exactly is updated.
                if (channel == null || channel == ChannelProg.Channel.Id)
                    foreach (var progs in ChannelProg.Programmes)
                    {
                        progs.SetTimezone(zone);
                    }
            }
        }

        /// <summary>
        /// Adds a programme to the current tv data
        /// </summary>
        /// <param name="prog">the programme to add</param>
        public void AddProgramme(programme prog)
        {
            // Channels are matched by id. An unknown id creates a channel whose display name is
            // the id itself.
            var chanprog = channelProgrammes.Where(a => a.Channel.Id == prog.Channel).ToList();
            tv_channel_programmes chan;
            if (chanprog.Count() == 0)
            {
                chan = new tv_channel_programmes(new Channel(prog.Channel, new displayname(prog.Channel, null)));
                channelProgrammes.Add(chan);
            }
            else
            {
                chan = chanprog.First();
            }

            chan.Add(prog);
        }

        private void ImportXml(string path)
        {
            xmlDocument = new System.Xml.XmlDocument();
            // No external resources are fetched while the file is loaded.
            xmlDocument.XmlResolver = null;

            try
            {
                // A load failure is printed, not thrown. The document then has no root, the lookup
                // below returns null, and this Tv stays empty.
                xmlDocument.Load(path);
            }
            catch (Exception e)
            {
                Console.WriteLine(c.q.fx());
                Console.WriteLine(e.Message);
            }

            System.Xml.XmlElement CurEl = (System.Xml.XmlElement)xmlDocument.SelectSingleNode(c.q.fy());
            if (CurEl != null)
            {
                if (CurEl.HasAttribute(c.q.fp())) { Date = CurEl.Attributes[c.q.fp()].Value; }
                if (CurEl.HasAttribute(c.q.fq())) { SourceInfoUrl = CurEl.Attributes[c.q.fq()].Value; }
                if (CurEl.HasAttribute(c.q.fr())) { SourceInfoName = CurEl.Attributes[c.q.fr()].Value; }
                if (CurEl.HasAttribute(c.q.fs())) { SourceDataUrl = CurEl.Attributes[c.q.fs()].Value; }
                if (CurEl.HasAttribute(c.q.ft())) { GeneratorInfoName = CurEl.Attributes[c.q.ft()].Value; }
                if (CurEl.HasAttribute(c.q.fu())) { GeneratorInfoUrl = CurEl.Attributes[c.q.fu()].Value; }

                // Channels are added before programmes, so programmes attach to the channels the
                // file declares.
                foreach (System.Xml.XmlElement channel in CurEl.SelectNodes(c.q.fz()))
                {
                    channelProgrammes.Add(new tv_channel_programmes(new Channel(channel)));
                }

                // Programmes are queried on the whole document rather than on the root element.
                foreach (System.Xml.XmlElement elProg in xmlDocument.SelectNodes(c.q.ga()))
                {
                    var prog = new programme(elProg);
                    var chan = channelProgrammes.Where(a => a.Channel.Id == prog.Channel).FirstOrDefault();
                    // A programme whose channel was not declared gets a new channel, named after
                    // its id, as in AddProgramme.
                    if (chan == null)
                    {
                        chan = new tv_channel_programmes(new Channel(prog.Channel, new displayname(prog.Channel, null)));
                        channelProgrammes.Add(chan);
                    }

                    chan.Add(prog);
                }
            }
        }

        private void Init(string path)
        {
            // Called with path before anything else, even when path is null.
            TimeZones.Initialize(path);
            channelProgrammes = new List<tv_channel_programmes>();
            filePath = path;

            // A null or empty path gives an empty Tv with nothing imported.
            if (!string.IsNullOrEmpty(path)) { ImportXml(path); }
        }
	}
}
