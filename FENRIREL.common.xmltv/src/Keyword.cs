/*
 * Represents an XMLTV keyword element, built from a parsed XmlElement, from a value plus one
 * language, or from a value plus attribute dictionary.
 */
using System;
using System.Collections.Generic;

namespace FENRIREL.common.xmltv
{
    public class Keyword : BaseXmltv_ElementWithLang
    {
        public Keyword(System.Xml.XmlElement el)
            : base("keyword", el)
        { }
        /// <summary>
        /// Wraps the single language into a lang attribute dictionary.
        /// </summary>
        public Keyword(string value, string language)
            : base("keyword", value, new Dictionary<string, string>() { { "lang", language } })
        { }
        public Keyword(String value = null, Dictionary<String, String> attrList = null)
            : base("keyword", value, attrList)
        { }
    }
}
