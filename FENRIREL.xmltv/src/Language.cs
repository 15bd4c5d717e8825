/*
 * Wraps the XMLTV language element: a text value with an optional lang attribute, built from an
 * existing element or from a value and an attribute map.
 */
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// Language model.
    /// </summary>
    public class Language : BaseXmltv_ElementWithLang
    {
        public Language(XmlElement el)
            : base("language", el)
        {
        }

        public Language(string? value = null, Dictionary<string, string>? attrList = null)
            : base("language", value, attrList)
        {
        }
    }
}
