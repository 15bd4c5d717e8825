/*
 * Wraps one XMLTV composer element as text; the element constructor then runs Import on it.
 */
using System.Xml;

namespace FENRIREL.common.xmltv
{
    public class Composer : BaseXmltv_Super
    {
        public Composer(XmlElement el = null) : base("composer", null, el)
        {
            Import(el);
        }
        public Composer(string value) : base("composer", null, value)
        {
        }
    }
}
