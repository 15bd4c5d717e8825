/*
 * Wraps the XMLTV stereo element as plain text with no attributes, read from an element or given
 * directly.
 */
using System.Xml;

namespace FENRIREL.xmltv
{
    /*
        Stereo model.
    */
    public class Stereo : BaseXmltv_Super
    {
        public Stereo(XmlElement el)
            : base("stereo", null, el)
        {
        }

        public Stereo(string? value = null)
            : base("stereo", null, value, null)
        {
        }
    }
}
