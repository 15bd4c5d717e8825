/*
 * Represents the XMLTV previously-shown element, whose data is held only in its start and channel
 * attributes. The typed properties read and write those attributes through the base class
 * accessors, so no separate state is kept.
 */
using System;
using System.Collections.Generic;

namespace FENRIREL.common.xmltv
{
    public class PreviouslyShown : BaseXmltv_Super, IXmlElementBase
    {
        public XmltvDateTime Start
        {
            // Builds a new XmltvDateTime on every read, so changes to the returned object are not
            // stored back.
            get { return new XmltvDateTime(GetAttribute("start")); }
            set { SetAttribute("start", value.ToString(null, null)); }
        }
        public String Channel
        {
            get { return GetAttribute("channel"); }
            set { SetAttribute("channel", value); }
        }
        public PreviouslyShown(System.Xml.XmlElement el=null)
            : base("previously-shown", new List<String>() { "start", "channel" }, el)
        { }
        public PreviouslyShown(Dictionary<String, String> attrList = null)
            : base("previously-shown", new List<String>() { "start", "channel" }, (String)null, attrList)
        { }
        public static new List<String> SupportedAttributes()
        {
            return new List<string>() { "start", "channel" };
        }
    }
}
