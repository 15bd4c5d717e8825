using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// The original spoken language.
    /// </summary>
    public class OrigLanguage : BaseXmltv_ElementWithLang
    {
        /// <summary>
        /// Import funciton
        /// </summary>
        /// <param name="el">the XML element</param>
        public OrigLanguage(XmlElement el) : base(ElementsName.origlanguage, el) { }

        /// <summary>
        /// Generating funciton
        /// </summary>
        /// <param name="value">Language</param>
        /// <param name="attrList">attributes list to be applied for current element</param>
        public OrigLanguage(string? value = null, Dictionary<string, string>? attrList = null) : base(ElementsName.origlanguage, value, attrList) { }
    }
}
