/*
 * A language-tagged text element that uses the subtitle element name; its value, lang attribute
 * and XML handling all come from the base class.
 */
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// This class is used for subtitle information
    /// </summary>
    public class SubTitle : BaseXmltv_ElementWithLang
    {
        public SubTitle(XmlElement el)
            : base(Consts.SUB_TILE, el)
        {
        }

        /// <summary>
        /// Builds a one-entry attribute dictionary that holds the language under the lang key.
        /// </summary>
        public SubTitle(string value, string language)
            : base(Consts.SUB_TILE, value, new Dictionary<string, string> { { Consts.ELEMENT_LANG, language } })
        {
        }

        public SubTitle(string value = null, Dictionary<string, string> attrList = null) 
            : base(Consts.SUB_TILE, value, attrList)
        {
        }
    }
}
