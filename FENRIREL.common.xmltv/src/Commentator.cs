/*
 * Wraps one XMLTV commentator element as text, building it from an element or a string.
 */
using System.Xml;

namespace FENRIREL.common.xmltv
{
    public class Commentator : BaseXmltv_Super
    {
        public Commentator(XmlElement el = null) : base("commentator", null, el)
        {
        }
        public Commentator(string value) : base("commentator", null, value)
        {
        }
    }
}
