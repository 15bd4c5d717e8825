/*
 * Wraps one XMLTV writer element as text; the element constructor then runs Import on it.
 */
using System.Xml;

namespace FENRIREL.common.xmltv
{
    public class Writer : BaseXmltv_Super
    {
        public Writer(XmlElement el = null) : base("writer", null, el)
        {
            Import(el);
        }
        public Writer(string value) : base("writer", null, value)
        {
        }
    }
}
