/*
 * Wraps an XMLTV date element and leaves it out of the output when its value is null or empty.
 */
using System.Xml;

namespace FENRIREL.common.xmltv
{
    public class date : BaseXmltv_Super
    {
        public date(XmlElement el) : base("date", null, el) { }

        public date(string value = null) : base("date", null, value) { }

        /// <summary>
        /// Hides rather than overrides the base Export, so the empty check applies only when called
        /// through a date reference.
        /// </summary>
        public new XmlElement Export(XmlDocument iDoc)
        {
            if (string.IsNullOrEmpty(Value))
                return null;

            return base.Export(iDoc);
        }
    }
}
