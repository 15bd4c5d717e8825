/*
 * Converts one XMLTV programme element to an object and back. Import reads the start, stop,
 * channel and optional attributes, plus the desc, episode-num and credits child elements. Export
 * writes them into a new programme element of the given document. Both constructors go through
 * Import; the parameterless one passes null, so the lists start empty and no attributes are read.
 * The desc, episodenum and credits objects read and write their own elements; this class only
 * collects them.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.common.xmltv
{
         public class programme : BaseXmltv_Element
        {
            // Public members
            // ================================================================
            public xmltvDateTime start { get; set; }
            public xmltvDateTime stop { get; set; }
            public string pdc_start { get; set; }
            public string vps_start { get; set; }
            public string showview { get; set; }
            public string videoplus { get; set; }
            public string channel { get; set; }
            public string clumpidx { get; set; }
            /// <summary>
            /// Import fills these in document order, and Export iterates them with no null check,
            /// so they must not be set to null before exporting.
            /// </summary>
            public List<desc> descs;
            public List<episodenum> episodenums;
            /// <summary>
            /// Stays null when the source has no credits element; if there are several, only the
            /// last one read is kept.
            /// </summary>
            public credits credits;

            // Constructors
            // ================================================================
            public programme()
            {
                Import(null);
            }

            public programme(XmlElement source)
                : base(source)
            {
                Import(source);
            }

            /// <summary>
            /// The lists and credits are reset before the null check, so importing again replaces
            /// earlier children rather than adding to them.
            /// </summary>
            public override void Import(XmlElement source)
            {
                // Call base class
                base.Import(source);
                // init
                this.descs = new List<desc>();
                this.episodenums = new List<episodenum>();
                this.credits = null;
                if (source == null)
                    return;
                // Import now
                this.start = new xmltvDateTime(source.Attributes["start"].Value);
                this.stop = new xmltvDateTime(source.GetAttribute("stop"));
                this.pdc_start = source.GetAttribute("pdc_start");
                this.vps_start = source.GetAttribute("vps_start");
                this.showview = source.GetAttribute("showview");
                this.videoplus = source.GetAttribute("videoplus");
                this.channel = source.Attributes["channel"].Value;
                this.clumpidx = source.GetAttribute("clumpidx");
                // A bare element name in SelectNodes matches direct children only, not deeper
                // descendants.
                foreach (XmlElement el in source.SelectNodes("desc"))
                {
                    descs.Add(new desc(el));
                };
                foreach (XmlElement el in source.SelectNodes("episode-num"))
                {
                    this.episodenums.Add(new episodenum(el));
                };
                foreach (XmlElement el in source.SelectNodes("credits"))
                {
                    this.credits = new credits(el);
                };

            }
            public override XmlElement Export(XmlDocument doc)
            {
                XmlElement el = doc.CreateElement("programme");
                // Attributes
                el.SetAttribute("start", this.start.ToString());
                // Stop is optional: left out when null (never set) or empty.
                if (this.stop != null && !String.IsNullOrEmpty(this.stop.ToString())) el.SetAttribute("stop", this.stop.ToString());
                // Null or empty optional attributes are omitted, so an attribute that GetAttribute
                // read as empty is not written back.
                if (!String.IsNullOrEmpty(this.pdc_start)) el.SetAttribute("pdc_start", this.pdc_start);
                if (!String.IsNullOrEmpty(this.vps_start)) el.SetAttribute("vps_start", this.vps_start);
                if (!String.IsNullOrEmpty(this.showview)) el.SetAttribute("showview", this.showview);
                if (!String.IsNullOrEmpty(this.videoplus)) el.SetAttribute("videoplus", this.videoplus);
                // channel is written without any emptiness check, unlike the optional attributes.
                el.SetAttribute("channel", this.channel);
                if (!String.IsNullOrEmpty(clumpidx)) el.SetAttribute("clumpidx", this.clumpidx);
 
                // Children are always written as desc, then credits, then episode-num, whatever
                // their order in the source.
                foreach (desc o in this.descs)
                {                    
                    el.AppendChild(o.Export(doc));
                }
                if (this.credits != null)
                {
                    el.AppendChild(this.credits.Export(doc));
                }
                foreach (episodenum o in this.episodenums)
                {
                    el.AppendChild(o.Export(doc));
                }
                return el;
             }
        };

}
