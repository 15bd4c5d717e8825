/*
 * Represents an XMLTV premiere element, built from a parsed XmlElement or from an optional value
 * and attribute dictionary.
 */
using System;
using System.Collections.Generic;

namespace FENRIREL.common.xmltv
{
    public class Premiere:BaseXmltv_ElementWithLang
    {
        public Premiere(System.Xml.XmlElement el)
            : base("premiere", el)
        { }
        public Premiere(String value = null, Dictionary<String, String> attrList = null)
            : base("premiere", value, attrList)
        { }
    }
}
