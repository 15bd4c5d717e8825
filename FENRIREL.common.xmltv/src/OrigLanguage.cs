/*
 * Represents an XMLTV orig-language element, constructed either from a parsed XmlElement or from
 * an optional text value and attribute dictionary.
 */
using System;
using System.Collections.Generic;

namespace FENRIREL.common.xmltv
{
    public class OrigLanguage : BaseXmltv_ElementWithLang
    {
        public OrigLanguage(System.Xml.XmlElement el)
            : base("orig-language", el)
        { }
        public OrigLanguage(String value = null, Dictionary<String, String> attrList = null)
            : base("orig-language", value, attrList)
        { }
    }
}
