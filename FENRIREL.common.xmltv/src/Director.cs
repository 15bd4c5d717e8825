/*
 * Wraps one XMLTV director element as text; the element constructor then runs Import on it.
 */
using System.Xml;

namespace FENRIREL.common.xmltv
{
    public class Director : BaseXmltv_Super
    {
        public Director(XmlElement el = null) : base("director", null, el)
        {
            Import(el);
        }
        public Director(string value) : base("director", null, value)
        {
        }
    }
}
