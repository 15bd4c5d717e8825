/*
 * Wraps the value element as text with no allowed attributes; attributes on input are dropped.
 */
using System.Xml;

namespace FENRIREL.common.xmltv
{
     public class Value : BaseXmltv_Super
     {
          public Value(XmlElement el) : base("value", null, el)
          {
          }

          public Value(string value = null) : base("value", null, value)
          {
          }
     }
}
