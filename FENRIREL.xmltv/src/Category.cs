/*
 * Wraps the XMLTV category element, which accepts only a lang attribute. The two-string
 * constructor stores the second argument as lang. The others import an element or take a value and
 * an attribute map.
 */
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// Category element wrapper class.
    /// </summary>
    public class Category : BaseXmltv_ElementWithLang
    {
        // Constructors
        public Category(XmlElement el)
            : base("category", el)
        {
        }

        public Category(string value, string language) 
            : base("category", value, new Dictionary<string, string>() { { "lang", language } }) 
        {
        }

        public Category(string? value = null, Dictionary<string, string>? attrList = null)
            : base("category", value, attrList)
        {
        }
    }
}
