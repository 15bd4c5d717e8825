/*
 * Sits between the base wrapper and text elements. It hides Export so that an element whose Value
 * is null or empty exports as null, while ExportBool still writes it. These methods hide rather
 * than override, so calls made through a BaseXmltv_Super reference reach the base Export and skip
 * the check.
 */
using System.Collections.Generic;
using System.Xml;


namespace FENRIREL.common.xmltv
{
     public abstract class BaseXmltv_ElementNonEmpty : BaseXmltv_Super
     {

          protected BaseXmltv_ElementNonEmpty(string name, List<string> validAttrs, XmlElement el) : base(name, validAttrs, el)
          {
          }

          protected BaseXmltv_ElementNonEmpty(string name, List<string> validAttrs, string value = null, Dictionary<string, string> attrList = null) : base(name, validAttrs, value, attrList)
          {
          }

          public new XmlElement Export(XmlDocument doc = null)
          {
               if (string.IsNullOrEmpty(Value))
               {
                    return null;
               }
               return base.Export(doc);
          }

          /// <summary>
          /// Skips the empty-value check, so an empty Value gives an element with no text but with
          /// its allowed attributes.
          /// </summary>
          public XmlElement ExportBool(XmlDocument doc = null)
          {
               return base.Export(doc);
          }

          public new XmlElement Export(XmlDocument doc, List<string> validAttrs)
          {
               if (string.IsNullOrEmpty(Value))
               {
                    return null;
               }
               return base.Export(doc, validAttrs);
          }
     }
}
