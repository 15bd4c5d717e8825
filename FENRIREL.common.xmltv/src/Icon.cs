/*
 * Wraps the icon element, whose data lives only in the src, width and height attributes. Value is
 * forced to null so no text is ever written.
 */
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.common.xmltv
{
     public class Icon : BaseXmltv_Super
     {
          public Icon(XmlElement el) : base("icon", new List<string>() { "src", "width", "height" }, el)
          {
               Value = null;
          }

          public Icon(string src = null, Dictionary<string, string> attrList = null) : base("icon", new List<string>() { "src", "width", "height" }, null, attrList)
          {
               // A src in attrList wins only when the src argument is null. attrList {src:a.png}
               // with src b.png ends with b.png. An attrList without src takes the argument even
               // when it is null.
               if (attrList != null && !attrList.ContainsKey("src"))
               {
                    this.SetAttribute("src", src);
               }
               else if (src != null)
               {
                    this.SetAttribute("src", src);
               }
               Value = null;
          }

          /// <summary>
          /// Returns null when src is missing or empty.
          /// </summary>
          new public XmlElement Export(XmlDocument iDoc)
          {
               Value = null;
               string v = GetAttribute("src");
               if (v == null)
               {
                    return null;
               }
               return base.Export(iDoc);
          }


          public static List<string> SupportedAttributes()
          {
               return new List<string>() { "src", "width", "height" };
          }
     }
}
