/*
 * Wraps an XMLTV desc element with language handling from its base; the two-string constructor
 * stores the language as the lang attribute.
 */
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.common.xmltv
{
    public class Description : BaseXmltv_ElementWithLang
    {
        public Description(XmlElement el) : base("desc", el) { }

        public Description(string value, string language) : base("desc", value, new Dictionary<string, string> { { "lang", language } }) { }

        public Description(string value = null, Dictionary<string, string> attrList = null) : base("desc", value, attrList) { }


    }
}
