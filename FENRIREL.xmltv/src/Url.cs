/*
 * Wraps the XMLTV url element as plain text. Because the allowed list is null, no attributes are
 * imported or exported.
 */
using System;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// Url model.
    /// </summary>
    public class Url : BaseXmltv_Super
    {
        public Url(XmlElement el)
            : base("url", null, el)
        {
        }

        public Url(String? value = null)
            : base("url", null, value, null)
        {
        }
    }
}
