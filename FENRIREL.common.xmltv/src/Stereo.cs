/*
 * Wraps the stereo element as text with no allowed attributes; attributes on input are dropped.
 */
using System.Xml;

namespace FENRIREL.common.xmltv
{
     public class Stereo : BaseXmltv_Super
     {
          public Stereo(XmlElement el) : base("stereo", null, el)
          {
          }

          public Stereo(string value = null) : base("stereo", null, value)
          {
          }
     }
}
