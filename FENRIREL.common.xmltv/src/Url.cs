/*
 * Wraps the url element as text with no allowed attributes; attributes on input are dropped.
 */
using System.Xml;

namespace FENRIREL.common.xmltv
{
     public class Url : BaseXmltv_Super
     {

          public Url(XmlElement el) : base("url", null, el)
          {
          }

          public Url(string value = null) : base("url", null, value)
          {
          }
     }
}
