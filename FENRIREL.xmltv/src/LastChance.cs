using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// Last chance to see the programme.
    /// </summary>
    public class LastChance : BaseXmltv_ElementWithLang
    {
        /// <summary>
        /// Import funciton
        /// </summary>
        /// <param name="el">the XML element</param>
        public LastChance(XmlElement el) : base(ElementsName.lastchance, el) { }

        /// <summary>
        /// Generating funciton
        /// </summary>
        /// <param name="value">Text of last chance</param>
        /// <param name="attrList">attributes list to be applied for current element</param>
        public LastChance(string? value = null, Dictionary<string, string>? attrList = null) : base( ElementsName.lastchance,  value,  attrList) { }
    }
}
