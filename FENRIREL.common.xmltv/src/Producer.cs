/*
 * Wraps one XMLTV producer element as text; the element constructor then runs Import on it.
 */
using System.Xml;

namespace FENRIREL.common.xmltv
{
    public class Producer : BaseXmltv_Super
    {
        public Producer(XmlElement el = null) : base("producer", null, el)
        {
            Import(el);
        }
        public Producer(string value) : base("producer", null, value)
        {
        }
    }
}
