using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// New tag for new programs.
    /// </summary>
    public class New : BaseXmltv_Super
    {
        /// <summary>
        /// Import funciton
        /// </summary>
        /// <param name="el">the XML element</param>
        public New(XmlElement el) : base(ElementsName.newx, (List<string>?)null, el) { }

        /// <summary>
        /// Generating funciton
        /// </summary>
        public New() : base(ElementsName.newx) { }
    }
}
