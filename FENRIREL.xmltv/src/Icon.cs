/*
 * Wraps the XMLTV icon element, which carries src, width and height attributes and no text. Value
 * is cleared after construction and again before export. Export returns null when src is missing
 * or empty.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.xmltv
{
    // Icon model.
    public class Icon : BaseXmltv_Super
    {
        public Icon(XmlElement el)
            : base("icon", new List<String> { "src", "width", "height" }, el)
        {
            Value = null;
        }

        public Icon(String src = null, Dictionary<String, String> attrList = null)
            : base("icon", new List<String> { "src", "width", "height" }, null, attrList)
        {
            // A non-null src argument overrides any src in attrList, so Icon("a.png",
            // {src:"b.png"}) keeps a.png. A null argument leaves attrList's src as it is.
            if (attrList != null && !attrList.ContainsKey("src"))
                SetAttribute("src", src);
            else
                if (src != null)
                    SetAttribute("src", src);

            Value = null;
        }

        new public XmlElement Export(XmlDocument iDoc)
        {
            Value = null;
            String src = GetAttribute("src");  // src is a required attibute
            if (src != null)
                return base.Export(iDoc);
            return null;
        }

        new public static List<String> SupportedAttributes()
        {
            return new List<String> { "src", "width", "height" };
        }
    }
}
