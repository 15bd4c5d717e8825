/*
 * Wraps one XMLTV adapter element as text; the element constructor then runs Import on it.
 */
using System.Xml;

namespace FENRIREL.common.xmltv
{
    public class Adapter : BaseXmltv_Super
    {
        public Adapter(XmlElement el = null) : base("adapter", null, el)
        {
            Import(el);
        }

        public Adapter(string value) : base("adapter", null, value)
        {
        }
    }
}
