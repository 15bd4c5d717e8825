/*
 * Wraps the XMLTV language element, a text element with an optional lang attribute that exports
 * only when its text is non-empty.
 */
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.common.xmltv
{
     public class Language : BaseXmltv_ElementWithLang
     {
          public Language(XmlElement el) : base("language", el)
          {
          }

          public Language(string value = null, Dictionary<string, string> attrList = null) : base("language", value, attrList)
          {
          }
     }
}
