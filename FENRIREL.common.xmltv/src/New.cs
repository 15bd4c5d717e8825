/*
 * Represents the valueless XMLTV new flag element, built from a parsed XmlElement or created empty
 * without attributes.
 */
using System;
using System.Collections.Generic;

namespace FENRIREL.common.xmltv
{
    public class New : BaseXmltv_Super
    {
        public New(System.Xml.XmlElement el)
            : base("new", (List<String>)null, el)
        { }
        public New()
            : base("new", (List<String>)null, (String)null, (Dictionary<String, String>)null)
        { }
    }
}
