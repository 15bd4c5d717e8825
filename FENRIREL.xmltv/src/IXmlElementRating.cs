using System.Collections.Generic;

namespace FENRIREL.xmltv;

// Interface for rating elements
public interface IXmlElementRating {
  // System of the rating
  string System { get; set; }
  // List of icons
  List<Icon> Icons { get; set; }
}
