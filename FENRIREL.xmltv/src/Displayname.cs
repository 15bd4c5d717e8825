/*
 * Wraps the XMLTV display-name element: a text value with an optional lang attribute. Export
 * returns null when the text is empty.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// Displayname model.
    /// </summary>
    public class displayname : BaseXmltv_ElementWithLang
    {
        public displayname(XmlElement el)
            : base("display-name", el)
        {
        }

        public displayname(String value = null, Dictionary<String, String> attrList = null)
            : base("display-name", value, attrList)
        {
        }
    }
}
