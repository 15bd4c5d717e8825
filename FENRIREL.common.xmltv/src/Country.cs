/*
 * Wraps the XMLTV country element, a text element with an optional lang attribute.
 */
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.common.xmltv
{
     public class Country : BaseXmltv_ElementWithLang
     {
          public Country(XmlElement el) : base("country", el)
          {
          }

          /// <summary>
          /// Always sets lang, even to null; a blank language is not exported.
          /// </summary>
          public Country(string value, string language) : base("country", value, new Dictionary<string, string>() { { "lang", language } })
          {
          }

          public Country(string value = null, Dictionary<string, string> attrList = null) : base("country", value, attrList)
          {
          }
     }
}
