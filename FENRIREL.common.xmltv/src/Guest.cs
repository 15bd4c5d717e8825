/*
 * Wraps one XMLTV guest element as text; the element constructor then runs Import on it.
 */
using System.Xml;

namespace FENRIREL.common.xmltv
{
    public class Guest : BaseXmltv_Super
    {
        public Guest(XmlElement el = null) : base("guest", null, el)
        {
            Import(el);
        }
        public Guest(string value) : base("guest", null, value)
        {
        }
    }
}
