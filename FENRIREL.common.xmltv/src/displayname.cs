/*
 * Wraps the display-name element, a text element with an optional lang attribute that exports only
 * when its text is non-empty.
 */
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.common.xmltv
{
     public class displayname : BaseXmltv_ElementWithLang
     {
          public displayname(XmlElement el) : base("display-name", el)
          {
          }

          public displayname(string value = null, Dictionary<string, string> attrList = null) : base("display-name", value, attrList)
          {
          }

     }
}
