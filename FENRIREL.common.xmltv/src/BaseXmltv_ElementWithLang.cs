/*
 * Base for text elements whose only allowed attribute is lang. Subclasses pass their element name
 * and get the non-empty export rule and the Lang accessor.
 */
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.common.xmltv
{
     public abstract class BaseXmltv_ElementWithLang : BaseXmltv_ElementNonEmpty
     {

          #region Properties
          /// <summary>
          /// Reads null both when lang is absent and when it is an empty string. Setting null
          /// stores null, which Export then skips.
          /// </summary>
          public string Lang
          {
               get
               {
                    return GetAttribute("lang");
               }
               set
               {
                    SetAttribute("lang", value);
               }
          }
          #endregion Properties

          #region Methods

          protected BaseXmltv_ElementWithLang(string name, XmlElement el) : base(name, new List<string>() { "lang" }, el)
          {
          }

          protected BaseXmltv_ElementWithLang(string name, string value = null, Dictionary<string, string> attrList = null) : base(name, new List<string>() { "lang" }, value, attrList)
          {
          }

          /// <summary>
          /// Returns a new list on each call, so callers may change it without affecting any
          /// instance.
          /// </summary>
          public static List<string> SupportedAttributes()
          {
               return new List<string>() { "lang" };
          }
          #endregion Methods
     }
}
