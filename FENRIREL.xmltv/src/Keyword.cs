using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// A keyword of a programme, carrying its own language like a title or description; the
    /// language is filled from the programme's default language on export when left null.
    /// </summary>
    public class Keyword : BaseXmltv_ElementWithLang
    {
        /// <summary>
        /// Import funciton
        /// </summary>
        /// <param name="el">the XML element</param>
        public Keyword(XmlElement el) : base(ElementsName.kw, el) { }

        /// <summary>
        /// Generating funciton
        /// </summary>
        /// <param name="value">Keyword</param>
        /// <param name="language">language</param>
        public Keyword(string value, string language) : base(ElementsName.kw, value, new Dictionary<string, string> { { AttributesName.language, language } }) { }

        /// <summary>
        /// Generating funciton
        /// </summary>
        /// <param name="value">Keyword</param>
        /// <param name="attrList">List of attributes supported from the Keyword element</param>
        public Keyword(string? value = null, Dictionary<string, string>? attrList = null) : base(ElementsName.kw, value, attrList) { }
    }
}
