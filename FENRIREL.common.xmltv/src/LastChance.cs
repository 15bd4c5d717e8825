/*
 * Represents an XMLTV last-chance element, built from a parsed XmlElement or from an optional
 * value and attribute dictionary.
 */
using System;
using System.Collections.Generic;

namespace FENRIREL.common.xmltv
{
    public class LastChance : BaseXmltv_ElementWithLang
    {
        public LastChance(System.Xml.XmlElement el)
            : base("last-chance", el)
        { }
        public LastChance(String value = null, Dictionary<String, String> attrList = null)
            : base("last-chance", value, attrList)
        { }
    }
}
