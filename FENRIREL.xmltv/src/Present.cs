/*
 * Wraps the XMLTV present element as plain text. Because the attribute list is null, no attributes
 * are imported or exported.
 */
using System;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// Present model.
    /// </summary>
    public class Present : BaseXmltv_Super
    {
        public Present(XmlElement el)
            : base("present", null, el)
        {
        }

        public Present(String? value = null)
            : base("present", null, value, null)
        {
        }
    }
}
