using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.common.xmltv
{
   /// <summary>
   /// Element Base interface
   /// </summary>
   public interface IXmlElementBase
   {
      string Name { get; }
      string Value { get; set; }
      Dictionary<string, string> Attributes { get; set; }

      /// <summary>
      /// Export builds the element inside the given document so the result can be appended to it;
      /// Import reads an existing element.
      /// </summary>
      XmlElement Export(XmlDocument doc);
      void Import(XmlElement el);
   }

   /// <summary>
   /// Element Rating Element interface
   /// </summary>
   public interface IXmlElementRating
   {
      /// <summary>
      /// Rating elements carry a rating system alongside their icons.
      /// </summary>
      string System { get; set; }
      List<Icon> Icons { get; set; }
   }
}
