/*
 * Wraps one XMLTV editor element as text; the element constructor then runs Import on it.
 */
using System.Xml;

namespace FENRIREL.common.xmltv
{
    public class Editor : BaseXmltv_Super
    {
        public Editor(XmlElement el = null) : base("editor", null, el)
        {
            Import(el);
        }
        public Editor(string value) : base("editor", null, value)
        {
        }
    }
}
