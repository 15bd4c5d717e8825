/*
 * Wraps the XMLTV country element, which accepts only a lang attribute. The two-string constructor
 * stores the second argument as lang. The others import an element or take a value and an
 * attribute map.
 */
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// Country element wrapper class.
    /// </summary>
    public class Country : BaseXmltv_ElementWithLang
    {
        // Constructors
        public Country(System.Xml.XmlElement el)
            : base("country", el)
        {
        }

        public Country(string value, string language)
            : base("country", value, new Dictionary<string, string>() { { "lang", language } })
        {
        }

        public Country(string? value = null, Dictionary<string, string>? attrList = null)
            : base("country", value, attrList)
        {
        }

    }
}
