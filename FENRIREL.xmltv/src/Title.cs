/*
 * A language-tagged text element that uses the title element name; its value, lang attribute,
 * import and export all come from the base class.
 */
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// This class is used for title information
    /// </summary>
    public class Title : BaseXmltv_ElementWithLang
    {
        public Title(XmlElement el)
            : base(Consts.TITLE, el)
        {
        }

        /// <summary>
        /// Puts lang into a one-entry attribute dictionary under the lang key.
        /// </summary>
        public Title(string value, string lang) 
            : base(Consts.TITLE, value, new Dictionary<string, string>{{ Consts.ELEMENT_LANG, lang }})
        {
        }

        public Title(string value = null, Dictionary<string, string> attrList = null) 
            : base(Consts.TITLE, value, attrList)
        {
        }
    }
}
