using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// Content.Premiere (series or movie)
    /// Premiere information. 
    /// In this way EPG nows when a new series start or a movie is shown on tv for the first time.
    /// </summary>
    public class Premiere : BaseXmltv_ElementWithLang
    {
        /// <summary>
        /// Import funciton
        /// </summary>
        /// <param name="el">the XML element</param>
        public Premiere(XmlElement el) : base(ElementsName.premiere, el) { }

        /// <summary>
        /// Generating funciton
        /// </summary>
        /// <param name="value">Text of Premiere</param>
        /// <param name="attrList">attributes list to be applied for current element</param>
        public Premiere(string? value = null, Dictionary<string, string>? attrList = null) : base(ElementsName.premiere, value, attrList) { }
    }
}
