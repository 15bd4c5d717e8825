/*
 * Wraps the present element as text with no allowed attributes; attributes on input are dropped.
 */
using System.Xml;

namespace FENRIREL.common.xmltv
{
     public class Present : BaseXmltv_Super
     {
          public Present(XmlElement el) : base("present", null, el)
          {
          }

          public Present(string value = null) : base("present", null, value)
          {
          }
     }
}
