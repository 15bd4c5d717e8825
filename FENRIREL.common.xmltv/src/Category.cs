/*
 * Wraps the XMLTV category element, a text element with an optional lang attribute.
 */
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.common.xmltv
{
     public class Category : BaseXmltv_ElementWithLang
     {
          public Category(XmlElement el) : base("category", el)
          {
          }

          /// <summary>
          /// Always sets lang, even to null. A null or blank language is stored but not exported.
          /// </summary>
          public Category(string value, string language) : base("category", value, new Dictionary<string, string>() { { "lang", language } })
          {
          }

          public Category(string value = null, Dictionary<string, string> attrList = null) : base("category", value, attrList)
          {
          }
     }
}
