using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.xmltv;

// Interface for all XMLTV elements
public interface IXmlElementBase {
  // Name of the element
  string Name { get; }
  // Value of the element
  string Value { get; set; }
  // Attributes of the element
  Dictionary<string, string> Attributes { get; set; }
  // Exports the element to an XmlElement
  XmlElement Export(XmlDocument doc);
  // Imports the element from an XmlElement
  void Import(XmlElement el);
}
