/*
 * Wraps one XMLTV presenter element as text, building it from an element or a string.
 */
using System.Xml;

namespace FENRIREL.common.xmltv
{
    public class Presenter : BaseXmltv_Super
    {
        public Presenter(XmlElement el = null) : base("presenter", null, el)
        {
        }
        public Presenter(string value) : base("presenter", null, value)
        {
        }
    }
}
