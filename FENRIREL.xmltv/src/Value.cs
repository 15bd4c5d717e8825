/*
 * Wraps the XMLTV value element as plain text. Because the allowed list is null, no attributes are
 * imported or exported.
 */
using System;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// Value model.
    /// </summary>
    public class Value : BaseXmltv_Super
    {
        public Value(XmlElement el)
            : base("value", null, el)
        {
        }

        public Value(String? value = null)
            : base("value", null, value, null)
        {
        }
    }
}
